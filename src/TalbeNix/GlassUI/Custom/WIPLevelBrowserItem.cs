/*
 * A Button for one work-in-progress level in a list. Repaint writes the name, the length, the
 * edit-date text and the completable icon. The animation overrides tween the name along X from the
 * resting position saved in Awake: hover moves it 15 units right, a press 5 units left, and the
 * normal state back to rest.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalbeNix.GlassUI.Custom
{
    public class WIPLevelBrowserItem : Button
    {
        public TextMeshProUGUI levelNameText, levelLengthText, dateEditedText;
        public GameObject completableIcon;

        private float defaultNameTextPosition;

        private void Awake()
        {
            this.defaultNameTextPosition = levelNameText.transform.localPosition.x;
        }

        public void Repaint(string name, int length, string dateText, bool completable)
        {
            levelNameText.text = name;
            // The length gets an "m" suffix, e.g. 300 shows as "300m".
            levelLengthText.text = length + "m";
            dateEditedText.text = dateText;
            completableIcon.SetActive(completable);
        }

        #region Button Animations
        public override void AnimateNormal()
        {
            // Each state cancels any tween still running on the name first, so only the newest
            // movement plays.
            LeanTween.cancel(levelNameText.gameObject);
            LeanTween.moveLocalX(levelNameText.gameObject, this.defaultNameTextPosition, base.properties.duration).setEase(base.properties.showEase);
        }

        public override void AnimateHover()
        {
            LeanTween.cancel(levelNameText.gameObject);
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
