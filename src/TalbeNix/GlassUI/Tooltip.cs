/*
 * Shows a shared tooltip beside a UI element while the pointer hovers over it. Start caches the
 * tooltip's half-size plus margin, pointer entry turns the chosen side into an offset from the
 * element's position, and pointer exit or disabling hides the shared instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TalbeNix.GlassUI
{
    public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Direction tooltipPosition;
        public float margin;
        public string title;
        public string text;

        private RectTransform rectTransform;
        private float calculatedMarginWidth;
        private float calculatedMarginHeight;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            // Half the shared tooltip's size plus margin puts the tooltip's center far enough out
            // that its edge sits margin away from the element; the tooltip size is read only here,
            // at Start.
            calculatedMarginWidth = margin + TooltipObject.Instance.rectTransform.rect.width / 2;
            calculatedMarginHeight = margin + TooltipObject.Instance.rectTransform.rect.height / 2;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {

            // A direction not matched below leaves the tooltip centered on the element.
            Vector2 tooltipOffset = Vector2.zero;

            switch (tooltipPosition)
            {
                case Direction.Top:
                    // For example, an element height of 40, tooltip height of 60 and margin of 10
                    // give an upward offset of 20 + 40 = 60.
                    tooltipOffset = new Vector2(0, rectTransform.rect.height / 2 + calculatedMarginHeight);
                    break;
                case Direction.Bottom:
                    tooltipOffset = new Vector2(0, rectTransform.rect.height / -2 - calculatedMarginHeight);
                    break;
                case Direction.Left:
                    tooltipOffset = new Vector2(rectTransform.rect.width / -2 - calculatedMarginWidth, 0);
                    break;
                case Direction.Right:
                    tooltipOffset = new Vector2(rectTransform.rect.width / 2 + calculatedMarginWidth, 0);
                    break;
            }

            TooltipObject.Instance.ShowTooltip(title, text, rectTransform.position, tooltipOffset);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            TooltipObject.Instance.HideTooltip();
        }

        private void OnDisable()
        {
            // Hides the tooltip when this element is disabled, so it does not stay visible after
            // the element goes away.
            TooltipObject.Instance.HideTooltip();
        }
    }
}
