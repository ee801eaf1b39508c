/*
 * Fills a blackout-style popup with title and body text, a tint coloured by severity, and one or
 * two buttons with their click actions. The BlackoutPopupContent overload passes its fields on to
 * the full SetContent.
 */
using TalbeNix.GlassUI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalbeNix.GlassUI.Custom
{
    public class BlackoutPopup : Popup
    {
        public Image fullscreenTintImage;
        public Image tintImage;
        public Sprite yesIcon;
        public Sprite noIcon;
        public Sprite okIcon;
        public float fullscreenAlpha;
        public float alpha;
        public Color defaultColour;
        public Color warningColour;
        public Color errorColour;
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI contentText;
        public TextButton buttonOne;
        public TextButton buttonTwo;

        public void SetContent(BlackoutPopupContent content)
        {
            SetContent(content.title, content.content, content.severity, content.style, content.onButtonOne,
                content.onButtonTwo);
        }

        public void SetContent(string title, string content, BlackoutPopupSeverity severity, BlackoutPopupStyle style,
            UnityAction onButtonOne, UnityAction onButtonTwo)
        {
            titleText.text = title;
            contentText.text = content;
            Color col;
            // Warning and Error pick their own colours; Default and any other value use
            // defaultColour.
            switch (severity)
            {
                case BlackoutPopupSeverity.Warning:
                    col = warningColour;
                    break;
                case BlackoutPopupSeverity.Error:
                    col = errorColour;
                    break;
                default:
                case BlackoutPopupSeverity.Default:
                    col = defaultColour;
                    break;
            }

            // Both tints share the severity colour's RGB but keep separate alphas, so the
            // full-screen layer and the popup backing can differ in strength.
            fullscreenTintImage.color = new Color(col.r, col.g, col.b, fullscreenAlpha);
            tintImage.color = new Color(col.r, col.g, col.b, alpha);

            // The Ok style shows a single Ok button; every other style shows Yes and No.
            if (style == BlackoutPopupStyle.Ok)
            {
                buttonOne.gameObject.SetActive(true);
                buttonTwo.gameObject.SetActive(false);
                buttonOne.SetContent("Ok", okIcon);
            }
            else
            {
                buttonOne.gameObject.SetActive(true);
                buttonTwo.gameObject.SetActive(true);
                buttonOne.SetContent("Yes", yesIcon);
                buttonTwo.SetContent("No", noIcon);
            }


            // Old listeners are removed first, so a reused popup does not fire handlers from
            // earlier content; a null action leaves that button with no listener.
            buttonOne.onClick.RemoveAllListeners();
            buttonTwo.onClick.RemoveAllListeners();
            
            if (onButtonOne != null)
                buttonOne.onClick.AddListener(onButtonOne);
            
            if (onButtonTwo != null)
                buttonTwo.onClick.AddListener(onButtonTwo);
        }
    }
}
