/*
 * Single on-screen tooltip. ShowTooltip fills the title and body, moves the tooltip to a position
 * and shifts it by an offset in anchored units. It then keeps the tooltip horizontally inside the
 * canvas minus edgePadding, brings it in front of its siblings and activates it. Start hides the
 * shared instance.
 */
using TMPro;
using UnityEngine;

namespace TalbeNix.GlassUI
{
    public class TooltipObject : MonoBehaviour
    {
        public float edgePadding = 50f;
        
        public static TooltipObject Instance;

        public RectTransform canvasRectTransform;
        
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI textText;

        public RectTransform rectTransform;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }

            rectTransform = GetComponent<RectTransform>();
        }

        void Start()
        {
            // Duplicates skip hiding, and only the shared instance hides itself at startup.
            if (Instance != this)
            {
                return;
            }
            
            HideTooltip();
        }

        public void ShowTooltip(string title, string text, Vector3 position, Vector2 offset)
        {
            titleText.text = title;
            textText.text = text;

            // World x and y come from position, then local z is zeroed so the tooltip lies on its
            // parent's plane.
            transform.position = new Vector3(position.x, position.y, transform.position.z);
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,0f);
            transform.localScale = Vector3.one;

            var newPosition = new Vector2(rectTransform.anchoredPosition.x + offset.x, rectTransform.anchoredPosition.y + offset.y);

            // For a 1000-wide canvas, a 200-wide tooltip and padding 50, an x below -350 is pushed
            // up to -350. In the check below, an x above 350 is pulled down to 350. Only x is
            // clamped.
            if (newPosition.x - (rectTransform.rect.width / 2f) < -canvasRectTransform.rect.width / 2f + edgePadding)
            {
                newPosition.x = (rectTransform.rect.width / 2f) - (canvasRectTransform.rect.width / 2f) + edgePadding;
            }

            if (newPosition.x + (rectTransform.rect.width / 2f) > canvasRectTransform.rect.width / 2f - edgePadding)
            {
                newPosition.x = -rectTransform.rect.width / 2f + (canvasRectTransform.rect.width / 2f) - edgePadding;
            }
            
            rectTransform.anchoredPosition = newPosition;
            // As the last sibling it draws above the others under the same parent.
            transform.SetAsLastSibling();
            gameObject.SetActive(true);
        }

        public void HideTooltip()
        {
            // Failsafe can happen if was never initialized before gets destroyed
            try
            {
                gameObject.SetActive(false);
            }
            catch
            {
                //Nothing
            }
        }
    }
}
