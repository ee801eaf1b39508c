/*
 * Moves the player's restart point to each tutorial segment as it is reached, and shows that
 * segment's popup with the game frozen. The index passed to ShowSegment selects a child of
 * segmentParent.
 */
using TalbeNix.GlassUI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class TutorialManager : MonoBehaviour
{
    public Showable popup;
    public TextMeshProUGUI popupTitle;
    public TextMeshProUGUI popupText;
    public Transform segmentParent;
    public Player player;
    
    public bool disable;

    int lastSegmentIndex;

    public void ShowSegment(int index, string title, string text, Speed speed, bool changeMusicSpeed)
    {
        // An index lower than the last one shown is ignored, while an equal index runs again.
        if (index < lastSegmentIndex) return;
        lastSegmentIndex = index;
        
        // The restart point sits at x 0, at the segment's height, and 5 units before the segment
        // on z.
        player.startPosition = new Vector3(0, segmentParent.GetChild(index).position.y, segmentParent.GetChild(index).position.z - 5); // player start position

        popupTitle.text = title;
        popupText.text = text;

        player.ChangeSpeed(speed, changeMusicSpeed);

        if (disable) return;
        
        ShowPopup();
    }

    public void ShowPopup()
    {
        popup.Show();
        // A timeScale of 0 halts the game while the popup is open, and HidePopup sets it back to
        // 1.
        Time.timeScale = 0;
    }

    public void HidePopup()
    {
        popup.Hide();
        Time.timeScale = 1;
    }
}
