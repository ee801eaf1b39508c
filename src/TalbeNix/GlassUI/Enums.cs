/*
 * Declares the GlassUI enums for panel state, directions, and blackout popup severity and button
 * style.
 */
using UnityEngine;
using TMPro;
using TalbeNix.GlassUI.Custom;

namespace TalbeNix.GlassUI
{
    public enum State { Uninitialised, Shown, Hidden }
    public enum Direction { Top, Bottom, Left, Right }
    public enum BlackoutPopupSeverity { Default, Warning, Error }
    public enum BlackoutPopupStyle { YesNo, Ok }
}
