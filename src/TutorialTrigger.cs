/*
 * When an object tagged Player enters this trigger, passes the segment's title, text and speed
 * settings to TutorialManager. The trigger's own sibling index serves as the segment index.
 */
using MoreMountains.NiceVibrations;
using TalbeNix.GlassUI.Custom;
using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
    public TutorialManager tutorialManager;
    [Space] public string title;
    public string textDesktop;
    public string textMobile;
    public Speed speed = Speed.Regular;
    public bool changeMusicSpeed = false;

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            string text = "";
            
            // An empty mobile text falls back to the desktop text in every UI mode. Otherwise the
            // loaded UI mode decides which text is shown.
            if (string.IsNullOrEmpty(textMobile)) // null check
            {
                text = textDesktop;
            }
            else if (GlassUIBase.LoadedUIMode == GlassUIBase.UIMode.Desktop)
            {
                text = textDesktop;
            } else
            {
                text = textMobile;
            }
            
            tutorialManager.ShowSegment(transform.GetSiblingIndex(), title, text, speed, changeMusicSpeed);
        }
    }
}
