/*
 * Adds keyboard navigation over linked NavigationalElements. Tab and Left Shift+Tab move the
 * EventSystem selection along each element's next or previous link. Return invokes the onClick of
 * the element's onEnter button. Nothing happens until some element has been selected and reported
 * itself through SelectElement.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TalbeNix.GlassUI
{
	public class NavigationController : MonoBehaviour
	{
		NavigationalElement selectedElement;
		EventSystem eventSystem;
		public static NavigationController Instance;
		void Awake()
		{
			//If an instance of this class doesn't exist, set it
			if (Instance == null)
			{
				Instance = this;
			}
			else if (Instance != this)
			{
				//Delete scene-local instances
				Destroy(gameObject);
			}
			eventSystem = EventSystem.current;
		}

		void Update()
		{
			// Shift+Tab is tested first because the plain Tab branch below would also match it;
			// only the left Shift key counts.
			if (Input.GetKeyDown(KeyCode.Tab) && Input.GetKey(KeyCode.LeftShift))
			{
				if (selectedElement == null)
				{
					return;
				}
				if (selectedElement.previous == null)
				{
					return;
				}
				selectedElement = selectedElement.previous;
				eventSystem.SetSelectedGameObject(selectedElement.gameObject);

			}
			else if (Input.GetKeyDown(KeyCode.Tab))
			{
				if (selectedElement == null)
				{
					return;
				}
				if (selectedElement.next == null)
				{
					return;
				}
				selectedElement = selectedElement.next;
				eventSystem.SetSelectedGameObject(selectedElement.gameObject);
			}
			else if (Input.GetKeyDown(KeyCode.Return))
			{
				if (selectedElement == null)
				{
					return;
				}
				if (selectedElement.onEnter == null)
				{
					return;
				}
				selectedElement.onEnter.onClick.Invoke();
			}
		}

		public void SelectElement(NavigationalElement element)
		{

			selectedElement = element;
		}

	}
}
