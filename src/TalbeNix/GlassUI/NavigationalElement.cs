/*
 * Reports itself to NavigationController whenever the EventSystem selects it, and holds the links
 * that the controller follows.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TalbeNix.GlassUI
{
    public class NavigationalElement : MonoBehaviour, ISelectHandler
    {
        public NavigationalElement previous;
        public NavigationalElement next;
        public Button onEnter;

        public void OnSelect(BaseEventData eventData)
        {
            NavigationController.Instance.SelectElement(this);
        }
    }
}
