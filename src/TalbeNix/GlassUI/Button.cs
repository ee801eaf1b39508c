/*
 * Button whose click runs the inherited haptic feedback and then invokes the onClick listeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace TalbeNix.GlassUI
{
	public class Button : InteractableElement {

		public UnityEvent onClick;
		
		public override void OnClick()
		{
			base.OnClick();
			onClick.Invoke();
		}
	}
}
