/*
 * Ease and duration settings shared by the UI tweens, where the duration applies only while
 * animations are on.
 */
using UnityEngine;

namespace TalbeNix.GlassUI
{
    public class TweenProperties : ScriptableObject
    {
        public LeanTweenType showEase;
        public LeanTweenType hideEase;
        public float duration;
    }
}
