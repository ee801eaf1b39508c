/*
 * Button that cycles through stateIcons on each click and shows the icon for the current state. It
 * can store the state in PlayerPrefs, and it raises onStateChanged with the new index. Hover and
 * press move the icon along local y from a resting height read one frame after Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace TalbeNix.GlassUI
{
	[Serializable]
	public class ToggleButtonEvent : UnityEvent<int>
	{ }
	
	public class ToggleButton : InteractableElement
	{
		public bool saveToPlayerPrefs = true;
		public string playerPrefsKey;
		public bool hasDefaultState = true;
		public int defaultState;

		public bool isInteractable = true;

		public Image icon;

		public List<Sprite> stateIcons;

		public float iconHoverAmount;
		public float iconDownAmount;

		public ToggleButtonEvent onStateChanged;
		
		private int state;
		public int State
		{
			get => state;
			set
			{
				// Values past the last icon wrap to 0. With three icons, clicking in state 2 gives
				// 3, which becomes 0.
				if (value >= stateIcons.Count)
				{
					value = 0;
				}

				state = value;
				
				icon.sprite = stateIcons[value];
				
				if (saveToPlayerPrefs)
				{
					PlayerPrefs.SetInt(playerPrefsKey, value);
				}
				
				// Listener exceptions are logged against this object instead of propagating, and
				// by then the icon and the saved value are already updated.
				try
				{
					onStateChanged.Invoke(State);
				}
				catch (Exception e)
				{
					Debug.LogError(e, gameObject);
				}
			}
		}

		private float iconY;

		private void Start()
		{
			StartCoroutine(OnLoad());
			
			// With PlayerPrefs saving on, the stored value wins over defaultState. With both
			// saving and hasDefaultState off, Start sets no state and the icon stays as assigned.
			if (saveToPlayerPrefs)
			{
				State = PlayerPrefs.GetInt(playerPrefsKey, defaultState);
			}
			else if (hasDefaultState)
			{
				State = defaultState;
			}
		}

		private IEnumerator OnLoad()
		{
			yield return new WaitForEndOfFrame();
			
			iconY = icon.transform.localPosition.y;
		}

		/// <summary>
		/// Replaces the base OnClick, so no haptic feedback plays, and a non-interactable button
		/// ignores the click.
		/// </summary>
		public override void OnClick()
		{
			if (!isInteractable)
			{
				return;
			}
			
			State += 1;
		}
		
		public override void AnimateNormal()
		{
			LeanTween.cancel(icon.gameObject);

			// These tweens do not ignore time scale, so unlike the other elements they follow
			// Time.timeScale.
			LeanTween.moveLocalY(icon.gameObject, iconY,
					GlassUIManager.Instance.Animations ? properties.duration : 0f)
				.setEase(properties.showEase);
		}

		public override void AnimateHover()
		{
			LeanTween.cancel(icon.gameObject);
			
			LeanTween.moveLocalY(icon.gameObject, iconY + iconHoverAmount,
					GlassUIManager.Instance.Animations ? properties.duration : 0f)
				.setEase(properties.showEase);
		}

		public override void AnimateDown()
		{
			LeanTween.cancel(icon.gameObject);
			
			LeanTween.moveLocalY(icon.gameObject, iconY - iconDownAmount,
					GlassUIManager.Instance.Animations ? properties.duration : 0f)
				.setEase(properties.showEase)
				.setOnComplete(() =>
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
