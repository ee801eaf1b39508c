/*
 * Holds the text components for one leaderboard row's place, username, games played, games won,
 * win rate, gems and levels created.
 */
using TMPro;
using UnityEngine;

public class LeaderboardItem : MonoBehaviour
{
    public TextMeshProUGUI placeText;
    public TextMeshProUGUI usernameText;
    public TextMeshProUGUI gamesPlayedText;
    public TextMeshProUGUI gamesWonText;
    public TextMeshProUGUI winRateText;
    public TextMeshProUGUI gemsText;
    public TextMeshProUGUI levelsCreatedText;
}
