/*
 * Represents one row of a Dropdown list: pressing it sets the owning dropdown's SelectedIndex to
 * this row's index and closes the list. Hover slides the label right and enlarges the check icon.
 * A press shrinks the icon and nudges the label, then returns to hover or rest when the tween
 * ends.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TalbeNix.GlassUI
{
	public class DropdownItem : InteractableElement
	{
		public int index;
		public GameObject checkIcon;
		public TextMeshProUGUI labelText;
		private GameObject label;
		private float labelX;
		private Dropdown dropdown;

		void Awake()
		{
			// The owning Dropdown must sit exactly four levels above this row in the hierarchy;
			// putting the row template at another depth makes this lookup find nothing.
			dropdown = transform.parent.parent.parent.parent.GetComponent<Dropdown>();
			label = labelText.gameObject;
		}
		void Start()
		{
			StartCoroutine(OnLoad());
		}
		IEnumerator OnLoad()
		{
			yield return new WaitForEndOfFrame();
			// Waiting until the end of the first frame lets layout place the label before its
			// resting X is recorded.
			labelX = label.transform.localPosition.x;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			// Selecting before closing means onSelectedItemChanged listeners run while the list is
			// still open.
			dropdown.SelectedIndex = index;
			dropdown.CloseDropdown();
		}

		public override void AnimateNormal()
		{
			LeanTween.cancel(checkIcon, false);
			LeanTween.cancel(label, false);
			LeanTween.scale(checkIcon, Vector3.one, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase);
			LeanTween.moveLocalX(label, labelX, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase);

		}

		public override void AnimateHover()
		{
			LeanTween.cancel(checkIcon, false);
			LeanTween.cancel(label, false);
			LeanTween.scale(checkIcon, Vector3.one * 1.25f, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase);
			// Hover pushes the label 15 units right of its resting X, while a press pulls it 2
			// units left.
			LeanTween.moveLocalX(label, labelX + 15f, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase);
		}

		public override void AnimateDown()
		{
			LeanTween.cancel(checkIcon, false);
			LeanTween.cancel(label, false);
			LeanTween.scale(checkIcon, Vector3.one * 0.95f, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase).setOnComplete(() =>
				   {
					   if (mouseIsOver)
					   {
						   AnimateHover();
					   }
					   else
					   {
						   AnimateNormal();
					   }
				   });
			LeanTween.moveLocalX(label, labelX - 2f, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase).setOnComplete(() =>
				   {
					   if (mouseIsOver)
					   {
						   AnimateHover();
					   }
					   else
					   {
						   AnimateNormal();
					   }
				   });
		}
	}
}
