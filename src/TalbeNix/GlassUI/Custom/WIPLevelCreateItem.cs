/*
 * A Button whose only behaviour is animating its text object. Awake stores the text's resting
 * local X. The normal, hover and pressed states tween the text back to that point, 15 units right
 * of it, or 5 units left of it. Each state cancels the previous tween first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalbeNix.GlassUI.Custom
{
    public class WIPLevelCreateItem : Button
    {
        public GameObject text;

        private float defaultTextPosition;

        private void Awake()
        {
            this.defaultTextPosition = text.transform.localPosition.x;
        }

        #region Button Animations
        public override void AnimateNormal()
        {
            LeanTween.cancel(text);
            LeanTween.moveLocalX(text, this.defaultTextPosition, base.properties.duration).setEase(base.properties.showEase);
        }

        public override void AnimateHover()
        {
            LeanTween.cancel(text);
            LeanTween.moveLocalX(text, this.defaultTextPosition + 15f, base.properties.duration).setEase(base.properties.showEase);
        }

        public override void AnimateDown()
        {
            LeanTween.cancel(text);
            LeanTween.moveLocalX(text, this.defaultTextPosition - 5f, base.properties.duration).setEase(base.properties.showEase);
        }
        #endregion
    }
}
