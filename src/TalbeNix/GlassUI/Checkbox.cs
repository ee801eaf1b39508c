/*
 * Implements a toggle whose state is stored in PlayerPrefs under playerPrefsKey, shown by the
 * icon's active state, and announced through onValueChanged. Start loads the saved value, or a
 * platform-dependent default, and then records the resting positions of the text and icon at the
 * end of that frame. The normal, hover and press animations tween those objects relative to the
 * recorded positions. When a press tween finishes, it returns the control to hover or normal
 * depending on mouseIsOver.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace TalbeNix.GlassUI
{
    [Serializable]
    public class CheckboxEvent : UnityEvent<bool> { }
    
    public class Checkbox : InteractableElement
    {
        public string playerPrefsKey;
        
        /// <summary>
        /// Android and iPhone players get defaultValueMobile, and every other platform, the editor
        /// included, gets defaultValueDesktop.
        /// </summary>
        public bool DefaultValue
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return defaultValueMobile;
                } else return defaultValueDesktop;
            }
        }
        
        /// <summary>
        /// FormerlySerializedAs lets values serialized under the name defaultValue load into this
        /// field.
        /// </summary>
        [FormerlySerializedAs("defaultValue")] public bool defaultValueDesktop;
        public bool defaultValueMobile;

        public GameObject icon;
        public GameObject text;

        public CheckboxEvent onValueChanged;

        private bool value;
        
        /// <summary>
        /// Every set writes the key, saves PlayerPrefs, toggles the icon and fires onValueChanged.
        /// This includes the set in Start, so listeners also receive the loaded value.
        /// </summary>
        public bool Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                
                // playerpref value
                PlayerPrefs.SetInt(playerPrefsKey, this.value ? 1 : 0);
                PlayerPrefs.Save();
                
                icon.SetActive(value);
                onValueChanged.Invoke(value);
            }
        } 

        public float iconHoverAmount;
        public float iconDownAmount;
        
        public float textHoverAmount;
        public float textDownAmount;

        private float textX;
        private float iconY;

        void Start()
        {
            // A stored 1 means checked. When no key exists yet, the default is turned into 1 or 0,
            // so the comparison returns that default unchanged.
            Value = PlayerPrefs.GetInt(playerPrefsKey, DefaultValue ? 1 : 0) == 1;
            StartCoroutine(OnLoad());
        }

        System.Collections.IEnumerator OnLoad()
        {
            // Waiting until the end of the frame lets layout settle before the rest positions are
            // read. Until then textX and iconY are 0, and any animation uses 0 as the rest
            // position.
            yield return new WaitForEndOfFrame();

            textX = text.transform.localPosition.x;
            iconY = icon.transform.localPosition.y;
        }

        public override void OnClick()
        {
            Value = !Value;
        }

        public override void AnimateNormal()
        {
            LeanTween.cancel(text);
            LeanTween.cancel(icon);
            
            // When animations are off in GlassUIManager, the duration is 0 and the object moves to
            // its target at once.
            LeanTween.moveLocalX(text, textX, GlassUIManager.Instance.Animations ? properties.duration : 0).setEase(properties.showEase);
            
            LeanTween.moveLocalY(icon, iconY, GlassUIManager.Instance.Animations ? properties.duration : 0).setEase(properties.showEase);
        }

        public override void AnimateHover()
        {
            LeanTween.cancel(text);
            
            LeanTween.moveLocalX(text, textX + textHoverAmount, GlassUIManager.Instance.Animations ? properties.duration : 0).setEase(properties.showEase);
            
            LeanTween.moveLocalY(icon, iconY + iconHoverAmount, GlassUIManager.Instance.Animations ? properties.duration : 0).setEase(properties.showEase);
        }

        public override void AnimateDown()
        {
            LeanTween.cancel(text);
            
            // With textX at 10 and textDownAmount at 4, the text moves to 6. If the pointer is
            // still over the control it then goes to 10 plus textHoverAmount, and otherwise back
            // to 10.
            LeanTween.moveLocalX(text, textX - textDownAmount, GlassUIManager.Instance.Animations ? properties.duration : 0).setEase(properties.showEase).setOnComplete(() =>
            {
                if (mouseIsOver)
                {
                    AnimateHover();
                } else
                {
                    AnimateNormal();
                }
            });
            
            LeanTween.moveLocalY(icon, iconY - iconDownAmount, GlassUIManager.Instance.Animations ? properties.duration : 0).setEase(properties.showEase).setOnComplete(() =>
            {
                if (mouseIsOver)
                {
                    AnimateHover();
                } else
                {
                    AnimateNormal();
                }
            });
        }
    }
}
