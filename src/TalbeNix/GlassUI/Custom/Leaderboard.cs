/*
 * Rebuilds an on-screen ranking list from a web response. RefreshLeaderboard clears existing rows
 * except a child named Header, then runs GetLeaderboardData, which requests the data, parses it
 * and creates one prefab item per row, numbering ranks by row order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.Networking;

namespace TalbeNix.GlassUI.Custom
{
    public class Leaderboard : MonoBehaviour
    {
        public GameObject itemPrefab;
        public Transform itemList;
        public Color gold, silver, bronze;

        public void RefreshLeaderboard() {
            foreach (Transform child in itemList) {
                if (child.gameObject.name == "Header") continue;
                Destroy(child.gameObject);
            }

            StartCoroutine(GetLeaderboardData());
        }

        private IEnumerator GetLeaderboardData() {
            // The default counts as an error, so if the callback never assigns data the method
            // stops instead of parsing.
            var data = ("-", "null");
            yield return StartCoroutine(OnlineManager.SendWebRequest(r => data = r, "getleaderboard", "action", null));

            if(data.Item1.StartsWith("-")) {
                print("Error " + data.Item1 + " : " + data.Item2);
                yield break;
            }

            // Rows are separated by ';' and fields by '|'; field 0 is not read, 1 and 2 are parsed
            // as numbers, 3 and 4 are passed on as text, and 5 is the username.
            var rows = data.Item2.Split(';');
            var c = 1;

            foreach (var item in rows) {
                if (string.IsNullOrEmpty(item)) continue;

                var itemData = item.Split('|');
                var leaderboardItem = Instantiate(itemPrefab, itemList).GetComponent<LeaderboardItem>();

                // Only non-empty rows advance the rank, so the first row shown is rank 1.
                var pos = c++;
                var posString = GetOrdinal(pos);
                var gamesPlayed = int.Parse(itemData[1]);
                var gamesWon = int.Parse(itemData[2]);
                var col = Color.red;

                if (pos == 1) col = gold;
                else if (pos == 2) col = silver;
                else if (pos == 3) col = bronze;

                var username = itemData[5];
                leaderboardItem.SetContent(username == GlobalManager.Username, pos, posString, col, username, gamesPlayed, gamesWon, itemData[3], itemData[4]);
            }
        }

        private string GetOrdinal(int num)
        {
            if( num <= 0 ) return "";

            // Checked first so 11, 12, 13 and 112 get "th", while 22 falls through to "nd".
            switch(num % 100)
            {
                case 11:
                case 12:
                case 13:
                    return "th";
            }

            switch(num % 10)
            {
                case 1:
                    return "st";
                case 2:
                    return "nd";
                case 3:
                    return "rd";
                default:
                    return "th";
            }
        }
    }
}
