/*
 * Fades a blur out in steps: it lowers GlassUIManager's blur passes, then its downsample, and
 * calls Create() after each change. When the fade ends it restores the starting values. Those
 * values are cached in Start, so FadeOut must only be called after Start has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalbeNix.GlassUI.Custom
{
    public class BlurManager : MonoBehaviour
    {
        /// <summary>
        /// The first instance to wake becomes the shared one, and any later copy destroys its own
        /// GameObject.
        /// </summary>
        public static BlurManager Instance;

        private int defaultBlurPasses;
        private int defaultDownsample;
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            defaultBlurPasses = GlassUIManager.Instance.blur.settings.blurPasses;
            defaultDownsample = GlassUIManager.Instance.blur.settings.downsample;
        }

        /// <summary>
        /// The step count is the passes above 2 plus the downsample above 1. For example, 6 passes
        /// and downsample 3 give 4 + 2 = 6 steps, so a 1.2 s fade waits 0.2 s per step.
        /// </summary>
        public void FadeOut(float totalDuration, System.Action onComplete)
        {
            var numberOfSteps = Mathf.Max(0, GlassUIManager.Instance.blur.settings.blurPasses - 2) + Mathf.Max(0, GlassUIManager.Instance.blur.settings.downsample - 1);
            var individualDuration = totalDuration / numberOfSteps;
            
            StartCoroutine(FadeBlurOut(individualDuration, onComplete));
        }

        IEnumerator FadeBlurOut(float individualDuration, System.Action onComplete)
        {
            while (GlassUIManager.Instance.blur.settings.blurPasses > 2)
            {
                GlassUIManager.Instance.blur.settings.blurPasses--;
                GlassUIManager.Instance.blur.Create();

                yield return new WaitForSeconds(individualDuration);
            }

            while (GlassUIManager.Instance.blur.settings.downsample > 1)
            {
                GlassUIManager.Instance.blur.settings.downsample--;
                GlassUIManager.Instance.blur.Create();

                yield return new WaitForSeconds(individualDuration);
            }
            
            // The callback runs while the blur is still reduced, and the values cached in Start
            // are restored only after it.
            onComplete();
            
            GlassUIManager.Instance.blur.settings.blurPasses = defaultBlurPasses;
            GlassUIManager.Instance.blur.settings.downsample = defaultDownsample;
            GlassUIManager.Instance.blur.Create();
        }
    }
}
