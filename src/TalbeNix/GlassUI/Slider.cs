/*
 * Horizontal slider whose value is loaded from and saved to PlayerPrefs. Pointer down and drags
 * set the fill image from the pointer's x and move a value popup along the slider. Only pointer up
 * turns the fill into Value, which saves it, updates the fill and raises onValueChanged. The
 * inherited scale animations are disabled, but clicks still reach the base OnClick haptic.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using Image = UnityEngine.UI.Image;

namespace TalbeNix.GlassUI
{
    [Serializable]
	public class SliderEvent : UnityEvent<float>
	{ }
    
    public class Slider : InteractableElement, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public string playerPrefsKey;
        
        public Image fillImage;

        
        [FormerlySerializedAs("defaultStartingValue")]
        public float defaultStartingValueDesktop;
        public float defaultStartingValueMobile;

        /// <summary>
        /// Android and iPhone players use the mobile default, and every other platform uses the
        /// desktop one.
        /// </summary>
        public float DefaultStartingValue
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return defaultStartingValueMobile;
                }
                else
                {
                    return defaultStartingValueDesktop;
                }
            }
        }

        /// <summary>
        /// Value is stored in these units, while the fill image holds the 0 to 1 fraction of this
        /// range.
        /// </summary>
        public Vector2 range = new Vector2(0f, 1f);

        public RectTransform valuePopup;
        public TextMeshProUGUI valueLabel;

        public SliderEvent onValueChanged;
        
        private float value;
        public float Value
        {
            get => this.value;
            set
            {
                this.value = value;
                
                PlayerPrefs.SetFloat(playerPrefsKey, Value);

                fillImage.fillAmount = ValueOutRange(Value);

                onValueChanged.Invoke(Value);
            }
        }

        private float valuePopupY;

        private RectTransform rectTransform;

        private Camera camera;

        private void Awake()
        {
            camera = Camera.main;
            rectTransform = GetComponent<RectTransform>();

            // Stores the popup's resting height so ActivateValuePopup(false) can put it back after
            // a drag.
            valuePopupY = valuePopup.anchoredPosition.y;
            ActivateValuePopup(false);

            Value = PlayerPrefs.GetFloat(playerPrefsKey, DefaultStartingValue);
        }

        private float ValueInRange(float rawValue)
        {
            // Maps a 0 to 1 fraction into range. With range (0.5, 2), a fraction of 0.4 gives 0.5
            // + 1.5 * 0.4 = 1.1.
            return range.x + (range.y - range.x) * rawValue;
        }

        private float ValueOutRange(float rangeValue)
        {
            // Inverse of ValueInRange: for the same example, (0.5 - 1.1) / (0.5 - 2) = 0.4.
            return (range.x - rangeValue) / (range.x - range.y);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            CalculateFillAmount(eventData.position, true);
            UpdateValuePopup();
            ActivateValuePopup(true);
            
            AudioManager.Instance.PlayUIPress();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            ActivateValuePopup(false);
            // Commits whatever fill the press or drag left, so listeners and PlayerPrefs see one
            // change per gesture.
            Value = ValueInRange(fillImage.fillAmount);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            AudioManager.Instance.PlayUIHover();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            //Nothing
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            //Nothing
        }

        public void OnDrag(PointerEventData eventData)
        {
            CalculateFillAmount(eventData.position, false);
            UpdateValuePopup();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            CalculateFillAmount(eventData.position, false);
            UpdateValuePopup();
        }

        void CalculateFillAmount(Vector2 mousePosition, bool amplify = false)
        {
            Vector2 local;
            // If the point cannot be mapped into the slider's plane, the fill keeps its previous
            // amount.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, mousePosition, camera, out local))
                return;

            // Subtracting rect.position, the lower-left corner, measures x from the left edge.
            // With width 200, x = 50.5 gives (50.5 - 0.5) / 200 = 0.25, and the result is clamped
            // to 0 to 1.
            local -= rectTransform.rect.position;

            fillImage.fillAmount = Mathf.Clamp01((local.x - 0.5f) / rectTransform.rect.size.x);
        }

        void UpdateValuePopup()
        {
            Vector3 popupPosition = rectTransform.InverseTransformPoint(valuePopup.position);
            // x is set relative to the slider's pivot. Fill 0 puts the popup half a width to the
            // left, and fill 0.5 puts it at the pivot.
            popupPosition.x = (fillImage.fillAmount - 0.5f) * rectTransform.sizeDelta.x;
            valuePopup.position = rectTransform.TransformPoint(popupPosition);
            // Shows the mapped value times 100 with no decimals, so range (0, 1) with fill 0.734
            // shows 73.
            valueLabel.text = ((range.x + (range.y - range.x) * fillImage.fillAmount) * 100f).ToString("F0");
        }

        void ActivateValuePopup(bool isActive)
        {
            if (isActive)
            {
                valuePopup.gameObject.SetActive(true);
                // While shown, the popup is reparented to the root. localScale is reset because
                // SetParent keeps the world scale.
                valuePopup.SetParent(transform.root);
                valuePopup.localScale = Vector3.one;
            }
            else
            {
                valuePopup.gameObject.SetActive(false);
                // Back under the slider, the saved height is restored while x stays where the drag
                // left it.
                valuePopup.SetParent(transform);

                valuePopup.anchoredPosition = new Vector2(valuePopup.anchoredPosition.x, valuePopupY);
            }
        }

        public override void AnimateNormal()
        {
            //Nothing
        }

        public override void AnimateHover()
        {
            //Nothing
        }

        public override void AnimateDown()
        {
            //Nothing
        }
    }
}
