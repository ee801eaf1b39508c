// Stand-in for UnityEngine.EventSystems (EventSystem, event data, pointer/drag/select handler interfaces): whether the mouse is over UI, no other raycasting.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        // Over UI when the mouse is inside a live raycast target Graphic, laid out as the player places UI (there is no
        // layout engine): its rect (sizeDelta about its pivot) at the screen's centre, moved by its own and its parents'
        // localPosition and anchoredPosition, so a panel slid out by its size is off the screen. A zero scale or a disabled
        // Canvas on the way hides it (a hidden popup), and one that nothing on the way has moved has no place on the screen:
        // it sits at the centre only because nothing laid it out.
        public bool IsPointerOverGameObject() => Engine.AllObjects.Any(go => go.TryGetComponent(out UI.Graphic graphic)
            && graphic.isActiveAndEnabled && graphic.raycastTarget && Covers(go.transform, InputControls.MousePosition));

        static bool Covers(Transform element, Vector2 point)
        {
            if (!(element is RectTransform rect)) return false;
            var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            bool placed = false;
            for (var t = element; t != null; t = t.parent)
            {
                if (t.localScale.x == 0 || (t.TryGetComponent(out Canvas canvas) && !canvas.enabled)) return false;
                if (!(t is RectTransform r)) continue;
                var offset = (Vector2)t.localPosition + r.anchoredPosition;
                placed |= offset != Vector2.zero;
                centre += offset;
            }
            return placed && new Rect(centre + rect.rect.position, rect.rect.size).Contains(point);
        }

        // As in Unity: the newly selected object's enabled ISelectHandler components get OnSelect.
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            currentSelectedGameObject = selected;
            if (selected == null) return;
            var data = new BaseEventData(this);
            foreach (var handler in selected.GetComponents<ISelectHandler>())
                if (!(handler is Behaviour b) || b.isActiveAndEnabled) handler.OnSelect(data);
        }

        protected virtual void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        protected virtual void OnDisable() { systems.Remove(this); }
        protected virtual void OnDestroy() { systems.Remove(this); }
    }
}
