/*
 * Slides a UI page in from, or out to, one screen edge with LeanTween, offsetting its
 * RectTransform by its own height or width. SlideIn and SlideOut record a shown or hidden state so
 * that a repeated call does nothing, and each cancels any running tween on the rect first. The
 * first SlideIn also fires a one-time event, which Awake wires to a staggered entrance of the
 * child TransitionableElements. Vanish snaps the page offscreen without a tween.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;


namespace TalbeNix.GlassUI

{
    public class Page : MonoBehaviour
    {

        public TweenProperties properties;
        public string id;
        public UnityEvent onShowFirstTimeAdditional;

        public UnityEvent onShow;

        public bool showBackButton;


        public float childAnimationDelay;
        public float childAnimationGap;

        /// <summary>
        /// Lets SlideIn and SlideOut ignore a call that would repeat the current state.
        /// </summary>
        private State currentState;

        private RectTransform rectTransform;

        private List<TransitionableElement> transitionableElements;

        private bool isFirstTime = true;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Children are gathered once here, so elements added after Awake are not part of the
            // staggered entrance.
            transitionableElements = GetComponentsInChildren<TransitionableElement>().ToList();
            onShowFirstTimeAdditional.AddListener(
                () =>
                {
                    AnimateChildrenIn();
                });
        }

        private void AnimateChildrenIn()
        {
            for (int i = 0; i < transitionableElements.Count; i++)
            {
                transitionableElements[i].Vanish();

                // Each element starts after the base delay plus one gap per index; with a delay of
                // 0.2 and a gap of 0.1, elements 0, 1 and 2 start at 0.2, 0.3 and 0.4.
                transitionableElements[i].AnimateIn(i * childAnimationGap + childAnimationDelay);
            }
        }

        public void SlideIn(Direction from)
        {
            if (currentState == State.Shown)
            {
                return;
            }

            currentState = State.Shown;

            // Stops a slide still in progress so it cannot keep moving the page after the new
            // start position is set.
            LeanTween.cancel(rectTransform);

            Vector2 startingPosition = Vector2.zero;
            // A direction other than these four leaves the offset at zero, so the page moves from
            // its resting place to its resting place.
            if (from == Direction.Top) startingPosition = new Vector2(0, rectTransform.rect.height);
            else if (from == Direction.Bottom) startingPosition = new Vector2(0, -rectTransform.rect.height);
            else if (from == Direction.Left) startingPosition = new Vector2(-rectTransform.rect.width, 0);
            else if (from == Direction.Right) startingPosition = new Vector2(rectTransform.rect.width, 0);


            if (isFirstTime)
            {
                isFirstTime = false;

                // This runs before the page is placed offscreen, so the children are reset and
                // start their delays as the slide begins.
                onShowFirstTimeAdditional.Invoke();
            }
            onShow.Invoke();

            rectTransform.anchoredPosition = startingPosition;

            // When animations are off the duration is zero, so the move has no visible travel.
            LeanTween.move(rectTransform, Vector2.zero, GlassUIManager.Instance.Animations ? properties.duration : 0).setEase(properties.showEase);

            // Moving the page to the end of its parent's children makes it draw over its siblings.
            transform.SetAsLastSibling();
        }


        public void SlideOut(Direction to)
        {
            if (currentState == State.Hidden)
            {
                return;
            }

            currentState = State.Hidden;

            LeanTween.cancel(rectTransform);

            Vector2 startingPosition = Vector2.zero;
            if (to == Direction.Top) startingPosition = new Vector2(0, rectTransform.rect.height);
            else if (to == Direction.Bottom) startingPosition = new Vector2(0, -rectTransform.rect.height);
            else if (to == Direction.Left) startingPosition = new Vector2(-rectTransform.rect.width, 0);
            else if (to == Direction.Right) startingPosition = new Vector2(rectTransform.rect.width, 0);

            // Snaps back to the resting place first, so a slide cancelled midway still leaves from
            // the center.
            rectTransform.anchoredPosition = Vector2.zero;

            LeanTween.move(rectTransform, startingPosition, GlassUIManager.Instance.Animations ? properties.duration : 0).setEase(properties.hideEase);
        }

        /// <summary>
        /// This neither changes the recorded state nor cancels a running tween.
        /// </summary>
        public void Vanish(Direction to)
        {
            Vector2 startingPosition = Vector2.zero;
            if (to == Direction.Top) startingPosition = new Vector2(0, rectTransform.rect.height);
            else if (to == Direction.Bottom) startingPosition = new Vector2(0, -rectTransform.rect.height);
            else if (to == Direction.Left) startingPosition = new Vector2(-rectTransform.rect.width, 0);
            else if (to == Direction.Right) startingPosition = new Vector2(rectTransform.rect.width, 0);

            rectTransform.anchoredPosition = startingPosition;
        }
    }
}
