/*
 * Base for pressable UI elements, where pointer events drive scale tweens, hover and press sounds,
 * and a haptic tick on click. Enter and exit keep mouseIsOver current, and the press animation
 * reads it when it finishes to settle back into the hover or normal scale. Subclasses override the
 * Animate methods to change what moves, and OnClick to change what a click does.
 */
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TalbeNix.GlassUI
{
    public class InteractableElement : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerUpHandler,
        IPointerClickHandler,
        IPointerDownHandler
    {
        public TweenProperties properties;
        /// <summary>
        /// Set by enter and exit, and read by AnimateDown's completion to choose the resting pose.
        /// </summary>
        public bool mouseIsOver;

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            mouseIsOver = true;
            
            AnimateHover();
            AudioManager.Instance.PlayUIHover();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            mouseIsOver = false;
            
            AnimateNormal();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            //Nothing
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            AnimateDown();
            AudioManager.Instance.PlayUIPress();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            OnClick();
        }

        public virtual void OnClick()
        {
            MMVibrationManager.Haptic(HapticTypes.Selection);
        }

        public virtual void AnimateNormal()
        {
            // Cancelling without running completions stops an earlier press tween from calling
            // back and overriding this pose.
            LeanTween.cancel(gameObject, false);
            
            // The duration drops to 0 when GlassUIManager.Animations is off, so the scale jumps at
            // once. Ignoring time scale keeps the tween running while Time.timeScale is 0.
            LeanTween.scale(gameObject, Vector3.one,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setIgnoreTimeScale(true);
        }

        public virtual void AnimateHover()
        {
            LeanTween.cancel(gameObject, false);
            
            LeanTween.scale(gameObject, Vector3.one * 1.1f,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setIgnoreTimeScale(true);
        }

        public virtual void AnimateDown()
        {
            LeanTween.cancel(gameObject, false);
            
            // Shrinks to 95%, then returns to 110% if the pointer is still over the element, or to
            // 100% otherwise.
            LeanTween.scale(gameObject, Vector3.one * 0.95f,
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
