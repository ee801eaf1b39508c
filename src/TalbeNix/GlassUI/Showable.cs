/*
 * Abstract show, hide and toggle contract that Popup implements, with an optional delay or an
 * extra Showable passed on to single-show closing.
 */
using UnityEngine;

namespace TalbeNix.GlassUI
{
    public abstract class Showable : MonoBehaviour
    {
        public abstract void Show();
        public abstract void Show(float delay);
        public abstract void Show(Showable ignoreSingleCloseAdditional);
        public abstract void Hide();
        public abstract void Hide(float delay);
        public abstract void Toggle();
    }
}
