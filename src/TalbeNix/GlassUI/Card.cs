/*
 * Fills a card's title, body, date text and icon from the values given to SetContent, without any
 * formatting of its own. All four references must be assigned before the call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalbeNix.GlassUI
{
    public class Card : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI contentText;
        public TextMeshProUGUI dateText;
        public Image iconImage;

        public void SetContent(string title, string content, string date, Sprite icon)
        {
            titleText.text = title;
            contentText.text = content;
            dateText.text = date;
            iconImage.sprite = icon;
        }
    }
}
