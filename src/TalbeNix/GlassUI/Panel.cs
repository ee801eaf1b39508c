/*
 * Slides a panel on and off screen from the edge named by panelSide, tweening its anchored
 * position between zero and an offset of its own width or height. Start hides it instantly, then
 * slides it in one frame later if defaultState is Shown. The first show also starts a staggered
 * entrance for every TransitionableElement child. currentState stops a show or hide from
 * repeating, and the optional Canvas is enabled before showing and disabled once hidden.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TalbeNix.GlassUI
{
	public class Panel : Showable
	{
		public TweenProperties properties;
		public Direction panelSide = Direction.Top;
		public State defaultState;
		private State currentState;
		public float startDelay;
		public float childAnimationDelay;
		public float childAnimationGap;
		private bool isFirstTime = true;
		public UnityEvent onShowFirstTimeAdditional;
		public UnityEvent onShow;
		private Canvas canvas;
		private RectTransform rectTransform;
		/// <summary>
		/// Collected once in Awake; call GetTransitionableElements again after adding children so
		/// they join the entrance animation.
		/// </summary>
		private List<TransitionableElement> transitionableElements;

		void Awake()
		{
			canvas = GetComponent<Canvas>();
			rectTransform = GetComponent<RectTransform>();
			GetTransitionableElements();
			onShowFirstTimeAdditional.AddListener(AnimateChildrenIn);
		}
		void Start()
		{
			StartCoroutine(OnLoad());
		}
		IEnumerator OnLoad()
		{
			// Vanish runs before the first yield, so the panel is already off screen, with its
			// canvas off, by the end of Start.
			Vanish();
			yield return new WaitForEndOfFrame();
			if (defaultState == State.Shown)
			{
				SlideIn(startDelay);
			}
		}
		void AnimateChildrenIn()
		{

			for (int i = 0; i < transitionableElements.Count; i++)
			{
				// Delays grow linearly with index: with delay 0.2 and gap 0.1, children start at
				// 0.2, 0.3, 0.4 and so on.
				transitionableElements[i].AnimateIn(i * childAnimationGap + childAnimationDelay);
			}
		}
		public void SlideIn(float delay = 0)
		{
			Show(delay);
		}
		public void SlideOut(float delay = 0)
		{
			Hide(delay);
		}
		public void Vanish()
		{
			// Top moves the panel up by its height, Bottom down, and Left or Right by its width;
			// any other direction leaves it at zero.
			Vector2 destination = Vector2.zero;
			if (panelSide == Direction.Top)
			{
				destination = new Vector2(0, rectTransform.rect.height);
			}
			else if (panelSide == Direction.Bottom)
			{
				destination = new Vector2(0, -rectTransform.rect.height);

			}
			else if (panelSide == Direction.Left)
			{
				destination = new Vector2(-rectTransform.rect.width, 0);
			}
			else if (panelSide == Direction.Right)
			{
				destination = new Vector2(rectTransform.rect.width, 0);
			}
			rectTransform.anchoredPosition = destination;
			if (canvas != null)
			{
				canvas.enabled = false;
			}

		}
		public void GetTransitionableElements()
		{
			transitionableElements = GetComponentsInChildren<TransitionableElement>().ToList();
		}

		public override void Show()
		{
			ShowSelf(0);

		}
		public override void Show(float delay)
		{
			ShowSelf(delay);
		}

		public override void Show(Showable _)
		{
			throw new System.NotImplementedException("Panel doesn't implement ignore single close additional");
		}
		private void ShowSelf(float delay, Showable _ = null)
		{
			if (currentState == State.Shown)
			{
				return;
			}
			// An inactive panel returns before its state changes, so a later Show can still run
			// once it is active.
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			if (canvas != null)
			{
				canvas.enabled = true;
			}
			currentState = State.Shown;
			LeanTween.cancel(rectTransform);
			Vector2 destination = Vector2.zero;
			if (panelSide == Direction.Top)
			{
				destination = new Vector2(0, rectTransform.rect.height);
			}
			else if (panelSide == Direction.Bottom)
			{
				destination = new Vector2(0, -rectTransform.rect.height);

			}
			else if (panelSide == Direction.Left)
			{
				destination = new Vector2(-rectTransform.rect.width, 0);
			}
			else if (panelSide == Direction.Right)
			{
				destination = new Vector2(rectTransform.rect.width, 0);
			}
			// First-show listeners, including AnimateChildrenIn added in Awake, run before onShow
			// and before the slide starts.
			if (isFirstTime)
			{
				isFirstTime = false;
				onShowFirstTimeAdditional.Invoke();
			}
			onShow.Invoke();
			// The panel snaps to its off-screen offset and then tweens to zero, so every show
			// starts from the edge.
			rectTransform.anchoredPosition = destination;
			LeanTween.move(rectTransform, Vector2.zero, GlassUIManager.Instance.Animations ? properties.duration : 0f).setEase(properties.showEase).setDelay(delay).setIgnoreTimeScale(true);

		}
		public override void Hide()
		{
			HideSelf(0);
		}
		public override void Hide(float delay)
		{
			HideSelf(delay);
		}
		private void HideSelf(float delay)
		{
			if (currentState == State.Hidden)
			{
				return;
			}

			currentState = State.Hidden;
			LeanTween.cancel(rectTransform);

			Vector2 destination = Vector2.zero;
			if (panelSide == Direction.Top)
			{
				destination = new Vector2(0, rectTransform.rect.height);
			}
			else if (panelSide == Direction.Bottom)
			{
				destination = new Vector2(0, -rectTransform.rect.height);

			}
			else if (panelSide == Direction.Left)
			{
				destination = new Vector2(-rectTransform.rect.width, 0);
			}
			else if (panelSide == Direction.Right)
			{
				destination = new Vector2(rectTransform.rect.width, 0);
			}
			// Hide snaps to zero first, so it slides out from the fully shown position even if a
			// show was mid-tween; the canvas turns off only once the tween completes.
			rectTransform.anchoredPosition = Vector3.zero;
			LeanTween.move(rectTransform, destination, GlassUIManager.Instance.Animations ? properties.duration : 0f).setEase(properties.hideEase).setDelay(delay).setIgnoreTimeScale(true).setOnComplete(() =>
			{
				if (canvas != null)
				{
					canvas.enabled = false;
				}
			});

		}

		public override void Toggle()
		{
			if (currentState == State.Shown)
			{
				SlideOut();
			}
			else
			{
				SlideIn();
			}
		}
	}
}
