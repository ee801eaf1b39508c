/*
 * A Button for one level entry in a browser list. SetContent fills in the tint, name, author,
 * length and four status icons. The overridden animation hooks slide the name text sideways when
 * the button is hovered or pressed. Awake records the name's resting local X, so every tween is
 * measured from that fixed point rather than from wherever a running tween left the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalbeNix.GlassUI.Custom
{
    public class LevelBrowserItem : Button
    {
        public Image tintImage;
        public TextMeshProUGUI levelNameText;
        public TextMeshProUGUI levelAuthorText;
        public TextMeshProUGUI levelLengthText;
        public GameObject completedIcon, certifiedIcon, downloadedIcon, mobileFriendlyIcon;

        private float defaultNameTextPosition;

        private void Awake()
        {
            // This is read once, before any animation runs, and all later tweens use it as the
            // origin.
            this.defaultNameTextPosition = levelNameText.transform.localPosition.x;
        }

        public void SetContent(Color tintColour, string name, string author, int length, bool completed, bool certified, bool downloaded, bool mobileFriendly)
        {
            tintImage.color = tintColour;
            levelNameText.text = name;
            levelAuthorText.text = author;
            // The length gets an "m" suffix, e.g. 120 becomes "120m".
            levelLengthText.text = length + "m";
            completedIcon.SetActive(completed);
            certifiedIcon.SetActive(certified);
            downloadedIcon.SetActive(downloaded);
            mobileFriendlyIcon.SetActive(mobileFriendly);
        }

        #region Button Animations
        public override void AnimateNormal()
        {
            // Cancelling first stops a half-finished hover or press tween from competing with the
            // new one on the same object.
            LeanTween.cancel(levelNameText.gameObject);
            LeanTween.moveLocalX(levelNameText.gameObject, this.defaultNameTextPosition, base.properties.duration).setEase(base.properties.showEase);
        }

        public override void AnimateHover()
        {
            LeanTween.cancel(levelNameText.gameObject);
            // Hover moves the name 15 units right of its resting point. A press moves it 5 units
            // left, and the normal state returns it to rest.
            LeanTween.moveLocalX(levelNameText.gameObject, this.defaultNameTextPosition + 15f, base.properties.duration).setEase(base.properties.showEase);
        }

        public override void AnimateDown()
        {
            LeanTween.cancel(levelNameText.gameObject);
            LeanTween.moveLocalX(levelNameText.gameObject, this.defaultNameTextPosition - 5f, base.properties.duration).setEase(base.properties.showEase);
        }
        #endregion
    }
}
