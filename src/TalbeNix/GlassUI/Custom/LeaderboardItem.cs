/*
 * Fills one leaderboard row's four TextMeshPro fields from the values passed to SetContent. TMP
 * rich-text tags set the sizes and the bold weight. The row keeps no state of its own beyond the
 * text components assigned to it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalbeNix.GlassUI.Custom
{
    public class LeaderboardItem : MonoBehaviour
    {
        public TextMeshProUGUI placeText;
        public TextMeshProUGUI usernameText;
        public TextMeshProUGUI statsLeftText;
        public TextMeshProUGUI statsRightText;

        public void SetContent(bool isMe, int placeNumber, string placeExtra, Color placeColour, string username, int gamesPlayed, int gamesWon, string gems, string levelsUploaded)
        {
            // The place number is shown at normal size and the suffix at size 24, e.g. 1 and "st"
            // give "1<size=24>st</size>".
            placeText.text = $"{placeNumber}<size=24>{placeExtra}</size>";
            // Pure red works as a marker. Instead of getting a fixed colour, the text gets a
            // ThemeableElement that paints it opposite to the current theme.
            if (placeColour == Color.red) // On-theme
            {
                ThemeableElement placeColourable = placeText.gameObject.AddComponent<ThemeableElement>();
                placeColourable.themeType = ThemeableElement.ThemeType.ColourChangeCustomAlpha;
                placeColourable.themeMode = ThemeableElement.ThemeMode.OppositeToTheme;
                placeColourable.Repaint(false);
            }
            else
                placeText.color = placeColour;
            // The viewer's own row shows the username at weight 700.
            usernameText.text = isMe ? $"<font-weight=700>{username}</font-weight>" : username;

            // This guards against division by zero. For example, 3 won of 4 played gives 75, which
            // the F0 format shows as "75%"; 0 played gives 0%.
            float percentageWon = gamesPlayed > 0 ? ((float)gamesWon / gamesPlayed) * 100 : 0f;
            statsLeftText.text = string.Format("<size=20>played</size> <font-weight=700>{0}</font-weight> <size=20>games</size>", gamesPlayed) +
                                 string.Format("\n<size=20>won</size> <font-weight=700>{0}</font-weight> <size=20>games</size> (<font-weight=700>{1:F0}%</font-weight>)", gamesWon, percentageWon);

            statsRightText.text = $"<size=20>collected</size> <font-weight=700>{gems}</font-weight> <size=20>gems</size>\n" +
                                  $"<size=20>uploaded</size> <font-weight=700>{levelsUploaded}</font-weight> <size=20>levels</size>";
        }
    }
}
