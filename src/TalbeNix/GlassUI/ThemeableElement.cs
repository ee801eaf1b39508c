/*
 * Recolours an Image or a TextMeshProUGUI on the same GameObject from GlassUIManager's light and
 * dark colours and its current Theme. Start applies the colour instantly, and later Repaint calls
 * fade towards it through a coroutine for each component. A fade requested while the object is
 * inactive is remembered and replayed from OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalbeNix.GlassUI
{
    public class ThemeableElement : MonoBehaviour
    {
        /// <summary>
        /// None leaves colours alone. ColourChangeManagedAlpha also takes the theme colour's alpha,
        /// while ColourChangeCustomAlpha keeps the component's current alpha.
        /// </summary>
        public ThemeType themeType;
        public ThemeMode themeMode;

        public enum ThemeType
        {
            None,
            ColourChangeManagedAlpha,
            ColourChangeCustomAlpha
        }

        public enum ThemeMode
        {
            SameAsTheme,
            OppositeToTheme
        }

        /// <summary>
        /// Set when a fade could not start because the object was inactive, so that OnEnable
        /// repaints with a fade.
        /// </summary>
        private bool isDirty;
        
        private Image image;
        private TextMeshProUGUI text;

        /// <summary>
        /// Kept so that a new tint can stop the previous fade before the two fight over the same
        /// colour.
        /// </summary>
        private Coroutine imageLerpRoutine, textLerpRoutine;

        void Awake()
        {
            image = GetComponent<Image>();
            text = GetComponent<TextMeshProUGUI>();
        }
        
        /// <summary>
        /// The instant first paint avoids a visible fade when the UI appears.
        /// </summary>
        void Start()
        {
            Repaint(true);
        }

        /// <summary>
        /// Runs only after a deferred tint, and the repaint works out the colour again from the
        /// current theme rather than replaying the old target.
        /// </summary>
        private void OnEnable()
        {
            if (isDirty)
            {
                Repaint();
            }
        }

        /// <summary>
        /// Either component may be missing, and only the ones found in Awake are recoloured, by the
        /// same rules.
        /// </summary>
        public void Repaint(bool instant = false)
        {
            if (image != null)
            {
                switch (themeType)
                {
                    case ThemeType.None:
                        //No changes
                        break;
                    case ThemeType.ColourChangeCustomAlpha:
                    {
                        // Light theme with SameAsTheme, or any other theme with OppositeToTheme,
                        // picks lightColour, and the two remaining combinations pick darkColour.
                        var col = GlassUIManager.Instance.Theme == Theme.Light ?
                            themeMode == ThemeMode.SameAsTheme ? GlassUIManager.Instance.lightColour : GlassUIManager.Instance.darkColour
                            : themeMode == ThemeMode.SameAsTheme ? GlassUIManager.Instance.darkColour : GlassUIManager.Instance.lightColour;

                        // Keeps the alpha the image already has, so fades change only its RGB.
                        col.a = image.color.a;
                        
                        ImageColourTint(col, instant);
                        
                        break;
                    }

                    case ThemeType.ColourChangeManagedAlpha:
                    {
                        var col = GlassUIManager.Instance.Theme == Theme.Light ?
                            themeMode == ThemeMode.SameAsTheme ? GlassUIManager.Instance.lightColour : GlassUIManager.Instance.darkColour
                            : themeMode == ThemeMode.SameAsTheme ? GlassUIManager.Instance.darkColour : GlassUIManager.Instance.lightColour;

                        ImageColourTint(col, instant);
                        
                        break;
                    }
                    default:
                        break;
                }
            }
            
            if(text != null)
            {
                switch (themeType)
                {
                    case ThemeType.None:
                        //No changes
                        break;
                    case ThemeType.ColourChangeCustomAlpha:
                    {
                        var col = GlassUIManager.Instance.Theme == Theme.Light ?
                            themeMode == ThemeMode.SameAsTheme ? GlassUIManager.Instance.lightColour : GlassUIManager.Instance.darkColour
                            : themeMode == ThemeMode.SameAsTheme ? GlassUIManager.Instance.darkColour : GlassUIManager.Instance.lightColour;

                        col.a = text.color.a;
                        
                        TextColourTint(col, instant);
                        
                        break;
                    }

                    case ThemeType.ColourChangeManagedAlpha:
                    {
                        var col = GlassUIManager.Instance.Theme == Theme.Light ?
                            themeMode == ThemeMode.SameAsTheme ? GlassUIManager.Instance.lightColour : GlassUIManager.Instance.darkColour
                            : themeMode == ThemeMode.SameAsTheme ? GlassUIManager.Instance.darkColour : GlassUIManager.Instance.lightColour;

                        TextColourTint(col, instant);
                        
                        break;
                    }
                    default:
                        break;
                }
            }
        }

        private void ImageColourTint(Color colour, bool instant = false)
        {
            if (imageLerpRoutine != null)
            {
                StopCoroutine(imageLerpRoutine);
            }

            if (instant)
            {
                image.color = colour;
            }
            else
            {
                // Coroutines cannot start on an inactive GameObject, so the fade is deferred to
                // OnEnable through isDirty.
                if (gameObject.activeInHierarchy)
                {
                    imageLerpRoutine = StartCoroutine(ImageLerpColour(colour));
                }
                else
                {
                    isDirty = true;
                }
            }
        }
        
        IEnumerator ImageLerpColour(Color colour)
        {
            while (!ColoursAreSimilar(colour, image.color))
            {
                // Each frame moves unscaledDeltaTime * themeTransitionTime of the remaining
                // distance, so a larger themeTransitionTime is faster. At 0.016 s and 5 that is 8%
                // per frame, and a product of 1 or more lands in one step.
                image.color = Color.Lerp(image.color, colour, Time.unscaledDeltaTime * GlassUIManager.Instance.themeTransitionTime);
                yield return new WaitForEndOfFrame();
            }

            // Snaps to the exact target once close, which also sets the alpha because the loop
            // compares only RGB.
            image.color = colour;
        }
        
        private void TextColourTint(Color colour, bool instant = false)
        {
            if (textLerpRoutine != null)
            {
                StopCoroutine(textLerpRoutine);
            }

            if (instant)
            {
                text.color = colour;
            }
            else
            {
                if (gameObject.activeInHierarchy)
                {
                    textLerpRoutine =  StartCoroutine(TextLerpColour(colour));
                }
                else
                {
                    isDirty = true;
                }
            }
        }
        
        IEnumerator TextLerpColour(Color colour)
        {
            while (!ColoursAreSimilar(colour, text.color))
            {
                text.color = Color.Lerp(text.color, colour, Time.unscaledDeltaTime * GlassUIManager.Instance.themeTransitionTime);
                yield return new WaitForEndOfFrame();
            }

            text.color = colour;
        }

        bool ColoursAreSimilar(Color a, Color b)
        {
            // Each RGB channel must differ by less than 0.05, and alpha is ignored.
            return Mathf.Abs(a.r - b.r) < 0.05f && Mathf.Abs(a.g - b.g) < 0.05f && Mathf.Abs(a.b - b.b) < 0.05f;
        }
    }
}
