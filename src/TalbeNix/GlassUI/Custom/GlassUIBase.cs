/*
 * Chooses between the desktop and mobile UI roots when the scene wakes, applies matching
 * frame-rate and canvas-scaling settings, and records the choice in the static LoadedUIMode, which
 * other scripts read. The first choice in a run sticks, because later instances adopt LoadedUIMode
 * in place of their own uiMode. After the frame ends, GlassUIEvents.Instance is set from the
 * active root.
 */
using System.Collections;
using TalbeNix.GlassUI;
using UnityEngine;
using UnityEngine.UI;

namespace TalbeNix.GlassUI.Custom
{
    public class GlassUIBase : MonoBehaviour
    {
        public UIMode uiMode;

        public GameObject desktopUI;

        public GameObject mobileUI;

        public CanvasScaler canvasScaler;

        /// <summary>
        /// Reset to Uninitialised before the first scene loads, so the first GlassUIBase in a run
        /// makes the choice.
        /// </summary>
        public static UIMode LoadedUIMode = UIMode.Uninitialised;

        public enum UIMode
        {
            Auto,
            Desktop,
            Mobile,
            Uninitialised
        }
        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Init()
        {
            LoadedUIMode = UIMode.Uninitialised;
        }

        private void Awake()
        {
            DoPlatformSelection();
        }

        private void DoPlatformSelection()
        {
            if (LoadedUIMode != UIMode.Uninitialised) {
                uiMode = LoadedUIMode;
            }

            // Auto picks Mobile on Android and Desktop elsewhere; any uiMode other than Auto or
            // Desktop, including Uninitialised, ends up as Mobile.
            if (uiMode == UIMode.Auto)
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    Mobile();
                }
                else
                {
                    Desktop();
                }
            }
            else if (uiMode == UIMode.Desktop)
            {
                Desktop();
            }
            else
            {
                Mobile();
            }

            StartCoroutine(SetInstance());
        }

        private void Mobile()
        {
            // Turns vsync off with a target of 300 frames per second; matchWidthOrHeight 1 scales
            // the canvas by screen height.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 300;
            canvasScaler.matchWidthOrHeight = 1;
            uiMode = UIMode.Mobile;
            LoadedUIMode = UIMode.Mobile;
            mobileUI.SetActive(true);
            desktopUI.SetActive(false);
        }

        private void Desktop()
        {
            // Turns vsync on; matchWidthOrHeight 0 scales the canvas by screen width.
            QualitySettings.vSyncCount = 1;
            canvasScaler.matchWidthOrHeight = 0;
            uiMode = UIMode.Desktop;
            LoadedUIMode = UIMode.Desktop;
            mobileUI.SetActive(false);
            desktopUI.SetActive(true);
        }

        private IEnumerator SetInstance()
        {
            yield return new WaitForEndOfFrame();
            
            if (LoadedUIMode == UIMode.Mobile)
                GlassUIEvents.Instance = mobileUI.GetComponent<GlassUIEvents>();
            else
                GlassUIEvents.Instance = desktopUI.GetComponent<GlassUIEvents>();


        }
    }
}
