using System;
using System.Collections;
using System.Collections.Generic;
using TalbeNix.GlassUI;
using UnityEngine;
using UnityEngine.Networking;

namespace TalbeNix.GlassUI.Custom
{
    /// <summary>
    /// Loads news from the server, builds one card per item, then refreshes theming and transitions
    /// before optionally sliding the panel in.
    /// </summary>
    public class NewsFeed : MonoBehaviour
    {
        public GameObject newsCardPrefab;
        public Transform newsList;
        public NewsTypeIcon[] newsTypeIcons;

        Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();
        public bool showPanelOnLoad = true;

        [Serializable]
        public struct NewsTypeIcon
        {
            public string newsType;
            public Sprite icon;
        }

        void Start()
        {
            foreach (NewsTypeIcon i in newsTypeIcons)
            {
                // A later entry with the same newsType overwrites an earlier one.
                icons[i.newsType] = i.icon;
            }

            StartCoroutine(LoadNews());
        }

        IEnumerator LoadNews()
        {
            using UnityWebRequest www = UnityWebRequest.Get(GlobalManager.ServerNewsPHP);
            yield return www.SendWebRequest();

            // Items are separated by "<br>"; empty entries are dropped, so a trailing separator
            // adds no card. A failed request adds none either.
            string[] news = www.isNetworkError || www.isHttpError ? new string[0] : www.downloadHandler.text.Trim().Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < news.Length; i++)
            {
                // Each item needs at least four '|' fields (date, type, then two card fields), and
                // its type must be a key in icons.
                string[] fields = news[i].Split('|');
                GameObject card = Instantiate(newsCardPrefab, newsList);

                DateTime dt;
                // An unparseable date leaves dt at DateTime.MinValue.
                DateTime.TryParse(fields[0], out dt);

                // "g" gives the short date plus short time in the current culture.
                string formattedDate = dt.ToString("g");
                card.GetComponent<TalbeNix.GlassUI.Card>().SetContent(fields[2], fields[3], formattedDate, icons[fields[1]]);
            }

            // wait for our card prefabs to initialise before updating theme info
            // otherwise they will override the stuff we set through code
            yield return new WaitForEndOfFrame();

            GlassUIManager.Instance.UpdateThemeableElementList();

            // since our panel is dynamic, we need to wait for it to be updated
            // before currectly grabbing it's transitionable elements
            GetComponent<TalbeNix.GlassUI.Panel>().GetTransitionableElements();

            // second after we've loaded our news feed, open ourselves
            if (showPanelOnLoad)
            {
                GetComponent<TalbeNix.GlassUI.Panel>().SlideIn(0.25f);
            }
        }
    }
}
