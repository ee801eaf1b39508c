/*
 * Declares a serializable UnityEvent with an int argument, so listeners can be assigned in the
 * Inspector.
 */
using UnityEngine.Events;

namespace TalbeNix.GlassUI
{
    [System.Serializable]
    public class DropdownEvent : UnityEvent<int>
    {
        
    }
}
