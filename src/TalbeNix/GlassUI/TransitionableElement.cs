/*
 * Child element that vanishes to zero scale one frame after Start and grows back to full scale,
 * after an optional delay, when AnimateIn is called. Popup calls AnimateIn on its children,
 * staggered, on its first show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalbeNix.GlassUI
{
    public class TransitionableElement : MonoBehaviour
    {
        public TweenProperties properties;
        
        void Start()
        {
            StartCoroutine(OnLoad());
        }

        private IEnumerator OnLoad()
        {
            yield return null;
            
            Vanish();
        }

        public void AnimateIn(float delay = 0f)
        {
            // Cancelling without completions lets a new entrance replace one in progress.
            LeanTween.cancel(gameObject, false);

            LeanTween.scale(gameObject, Vector3.one,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setDelay(delay)
                .setIgnoreTimeScale(true);
        }

        public void Vanish()
        {
            transform.localScale = Vector3.zero;
        }
    }
}
