/*
 * Scales a popup in and out with LeanTween, and keeps its Canvas enabled only while it is visible.
 * On load it vanishes instantly and, after the first frame ends, shows itself if defaultState is
 * Shown. The first show also animates its TransitionableElement children in, staggered, through
 * onShowFirstTimeAdditional. Single-show popups pass themselves to
 * GlassUIManager.CloseAllSingleShowPopups each time they show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace TalbeNix.GlassUI
{
    public class Popup : Showable
    {
        public bool isSingleShowPopup = true;

        public TweenProperties properties;

        public State defaultState;
        public State currentState;

        public float startDelay;
        public float childAnimationDelay;
        public float childAnimationGap;

        public UnityEvent onShowFirstTimeAdditional;
        public UnityEvent onShow;

        /// <summary>
        /// Cleared on the first successful show, so the first-time event, and with it the child
        /// animation, fires once.
        /// </summary>
        bool isFirstTime = true;

        private Canvas canvas;
        
        private RectTransform rectTransform;

        /// <summary>
        /// Collected in Awake. Call GetTransitionableElements again if children are added later, or
        /// those children will not animate in.
        /// </summary>
        private List<TransitionableElement> transitionableElements;
        
        private void Awake()
        {
            GetTransitionableElements();
            
            // Wires the child entrance animation to the first show.
            onShowFirstTimeAdditional.AddListener(AnimateChildrenIn);

            canvas = GetComponent<Canvas>();
        }

        public void GetTransitionableElements()
        {
            transitionableElements = GetComponentsInChildren<TransitionableElement>().ToList();
        }

        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();

            StartCoroutine(OnLoad());
        }

        private IEnumerator OnLoad()
        {
            // Forcing Hidden first also lets the Show below go ahead even if currentState was
            // saved as Shown, because ShowSelf returns early on Shown.
            Vanish();
            yield return new WaitForEndOfFrame();
            
            if (defaultState == State.Shown)
            {
                Show(startDelay);
            }
        }

        void AnimateChildrenIn()
        {
            for (int i = 0; i < transitionableElements.Count; i++)
            {
                // Each child waits childAnimationDelay plus its index times childAnimationGap.
                // With delay 0.2 and gap 0.1, the children start at 0.2, 0.3 and 0.4 s.
                transitionableElements[i].AnimateIn((i * childAnimationGap) + childAnimationDelay);
            }
        }

        /// <summary>
        /// Instant hide that cancels tweens, zeroes the scale and disables the canvas without
        /// animating.
        /// </summary>
        public void Vanish()
        {
            currentState = State.Hidden;
            
            LeanTween.cancel(rectTransform);

            transform.localScale = Vector3.zero;
            
            if (canvas != null)
            {
                canvas.enabled = false;
            }
        }

        public override void Show()
        {
            ShowSelf(0f, null);
        }

        public override void Show(float delay)
        {
            ShowSelf(delay, null);
        }

        public override void Show(Showable ignoreSingleCloseAdditional)
        {
            ShowSelf(0f, ignoreSingleCloseAdditional);
        }

        private void ShowSelf(float delay, Showable ignoreSingleCloseAdditional)
        {
            // Repeated shows, and shows while the GameObject is inactive in the hierarchy, are
            // ignored and leave the state untouched.
            if (currentState == State.Shown)
            {
                return;
            }
            
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // The canvas is enabled before the tween so the grow animation is visible.
            if (canvas != null)
            {
                canvas.enabled = true;
            }

            currentState = State.Shown;
            
            LeanTween.cancel(rectTransform);

            if (isFirstTime)
            {
                isFirstTime = false;
                
                onShowFirstTimeAdditional.Invoke();
            }
            
            onShow.Invoke();

            // The extra Showable is passed along when one is given, and a null one uses the
            // single-argument overload.
            if (isSingleShowPopup)
            {
                if (ignoreSingleCloseAdditional == null)
                {
                    GlassUIManager.Instance.CloseAllSingleShowPopups(this);
                }
                else
                {
                    GlassUIManager.Instance.CloseAllSingleShowPopups(this, ignoreSingleCloseAdditional);
                }
            }

            // Always starts from zero scale, so the tween grows from nothing even if a hide tween
            // was partway through.
            transform.localScale = Vector3.zero;
            
            LeanTween.scale(rectTransform, Vector3.one,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.showEase)
                .setDelay(delay)
                .setIgnoreTimeScale(true);
        }
        
        public override void Hide()
        {
            HideSelf(0f);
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

            // Hide always shrinks from full scale, and the canvas is disabled only once the shrink
            // completes.
            transform.localScale = Vector3.one;
            
            LeanTween.scale(rectTransform, Vector3.zero,
                    GlassUIManager.Instance.Animations ? properties.duration : 0f)
                .setEase(properties.hideEase)
                .setDelay(delay)
                .setIgnoreTimeScale(true)
                .setOnComplete(() =>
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
                Hide();
            }
            else
            {
                Show();
            }
        }
    }
}
