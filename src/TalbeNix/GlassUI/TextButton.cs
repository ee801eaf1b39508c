/*
 * Button variant that animates its parts rather than itself: hover and press slide the icon along
 * local x and scale the text. The base click still invokes onClick. The icon's resting x is read
 * one frame after Start, and every pose is measured from it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalbeNix.GlassUI
{
    public class TextButton : Button
    {
        public Image icon;
        public TextMeshProUGUI text;
        
        /// <summary>
        /// Icon amounts are local x offsets, while text amounts are scale factors: 1 leaves the
        /// text unchanged and 1.05 makes it 5% larger.
        /// </summary>
        public float iconHoverAmount;
        public float iconDownAmount;

        public float textHoverAmount;
        public float textDownAmount;

        private float iconX;

        private void Start()
        {
            StartCoroutine(OnLoad());
        }

        private IEnumerator OnLoad()
        {
            // Waiting until the end of the first frame reads the icon position after that frame's
            // updates rather than in Start.
            yield return new WaitForEndOfFrame();
            
            iconX = icon.transform.localPosition.x;
        }

        public void SetContent(string text, Sprite icon)
        {
            this.text.text = text;
            this.icon.sprite = icon;
        }
        
        public override void AnimateNormal()
        {
            // Both parts' tweens are cancelled so the new pose replaces any press or hover in
            // progress.
            LeanTween.cancel(icon.gameObject);
            LeanTween.cancel(text.gameObject);

            LeanTween.moveLocalX(icon.gameObject, iconX,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setIgnoreTimeScale(true);
            
            LeanTween.scale(text.gameObject, Vector3.one,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setIgnoreTimeScale(true);
        }

        public override void AnimateHover()
        {
            LeanTween.cancel(icon.gameObject);
            LeanTween.cancel(text.gameObject);

            // Moves the icon by iconHoverAmount from its resting x, and a negative amount moves it
            // the other way.
            LeanTween.moveLocalX(icon.gameObject, iconX + iconHoverAmount,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setIgnoreTimeScale(true);
            
            LeanTween.scale(text.gameObject, Vector3.one * textHoverAmount,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setIgnoreTimeScale(true);
        }

        public override void AnimateDown()
        {
            LeanTween.cancel(icon.gameObject);
            LeanTween.cancel(text.gameObject);
            
            // The icon moves back by iconDownAmount while the text scales to textDownAmount. Both
            // tweens carry the same completion, so whichever finishes first settles into hover or
            // normal, and that call cancels the other part's tween.
            LeanTween.moveLocalX(icon.gameObject, iconX - iconDownAmount,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setOnComplete(() =>
                {
                    if (mouseIsOver)
                    {
                        AnimateHover();
                    }
                    else
                    {
                        AnimateNormal();
                    }
                })
                .setIgnoreTimeScale(true);
            
            LeanTween.scale(text.gameObject, Vector3.one * textDownAmount,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setOnComplete(() =>
                {
                    if (mouseIsOver)
                    {
                        AnimateHover();
                    }
                    else
                    {
                        AnimateNormal();
                    }
                })
                .setIgnoreTimeScale(true);
        }
    }
}
