/*
 * Holds the title, body text, severity, style and two button callbacks that describe one blackout
 * popup.
 */
using UnityEngine.Events;

namespace TalbeNix.GlassUI.Custom
{
    public struct BlackoutPopupContent
    {
        public string title;
        public string content;
        public BlackoutPopupSeverity severity;
        public BlackoutPopupStyle style;
        public UnityAction onButtonOne;
        public UnityAction onButtonTwo;
    }
}
