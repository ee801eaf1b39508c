/*
 * Pointer enter and exit only set a target alpha and toggle an optional blur object and an
 * optional image's raycast target; Update then eases the CanvasGroup's alpha toward that target
 * each frame, dimming it to minAlpha while hovered.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class MouseOverFade : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public float minAlpha;
    public float speed;
    public GameObject blur;
    private float desiredAlpha = 1f;

    private CanvasGroup canvasGroup;
    public Image raycastableImage;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        desiredAlpha = minAlpha;
        if (blur != null)
        {
            blur.SetActive(false);
        }
        if (raycastableImage != null)
        {
            raycastableImage.raycastTarget = false;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        desiredAlpha = 1f;
        if (blur != null)
        {
            blur.SetActive(true);
        }
        if (raycastableImage != null)
        {
            raycastableImage.raycastTarget = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame closes a fraction deltaTime*speed of the remaining gap, e.g. speed 5 at 0.02
        // s closes 10%; Mathf.Lerp clamps that fraction, so values of 1 or more snap straight to
        // the target.
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, desiredAlpha, Time.deltaTime * speed);
    }
}
