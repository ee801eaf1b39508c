/*
 * Builds a scrolling list of either published levels or the user's work-in-progress levels. It
 * clears the list, then a coroutine fetches records from the server (published levels are merged
 * with a local database of downloaded levels), creates one card or compact item per level, and
 * indexes the items by level id. FilterLevels or FilterWIPLevels then shows, hides and reorders
 * those items. The filter setter methods only store settings, so a filter method must run
 * afterwards. Clicking an item downloads the level file, sets static state on the game or builder
 * classes, and loads a scene.
 */
using MessagePack;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

namespace TalbeNix.GlassUI.Custom
{
    public class LevelBrowser : MonoBehaviour
    {
        /// <summary>
        /// Tint per difficulty, indexed directly by difficultyRating, so ratings 0 to 5 each map to
        /// one entry; every tint has alpha 0.1.
        /// </summary>
        public static Color[] DifficultyColours = new Color[]
        {
            new Color(0f, 0f, 0f, 0.1f),
            new Color(0f, 0.99216f, 0.41961f, 0.1f),
            new Color(0f, 0.86667f, 1f, 0.1f),
            new Color(1f, 0.80784f, 0.09412f, 0.1f),
            new Color(1f, 0.29412f, 0.09412f, 0.1f),
            new Color(0.74902f, 0.12549f, 0.1451f, 0.1f)
        };

        /// <summary>
        /// Loaded from GlobalManager.DownloadedLevelsDB on each server refresh; DownloadLevel reads
        /// its levels list to decide whether a file is needed, then appends to it and writes it
        /// back.
        /// </summary>
        public DownloadedLevelDatabase downloadedLevelDatabase;

        public Transform list;
        public VerticalLayoutGroup layout;
        public GameObject loadingOverlay;

        public GameObject cardPrefab;
        public GameObject compactPrefab;
        public int cardLayoutSpacing;
        public int compactLayoutSpacing;

        public RectOffset cardLayoutPadding;
        public RectOffset compactLayoutPadding;

        /// <summary>
        /// Selects both the prefab used for new items and the layout spacing and padding;
        /// levelItems keeps a separate slot for each mode.
        /// </summary>
        public DisplayMode displayMode = DisplayMode.Card;
        public enum DisplayMode { Card, Compact }

        public LevelsSource levelsSource = LevelsSource.Levels;
        public enum LevelsSource { Levels, WIPLevels }

        public TextMeshProUGUI filterResultsText;

        /// <summary>
        /// When true, clicking a WIP level previews it in the Game scene; when false, it opens the
        /// level in the LevelBuilder scene.
        /// </summary>
        public bool wipPreviewOnClick;
        /// <summary>
        /// The create item is only added when both this and wipCreateItemCompact are assigned.
        /// </summary>
        public GameObject wipCreateItemCard;
        public GameObject wipCreateItemCompact;

        /// <summary>
        /// Applies the layout for the inspector-chosen mode; SetDisplayMode repeats this whenever
        /// the mode changes later.
        /// </summary>
        void Start()
        {
            if (displayMode == DisplayMode.Card)
            {
                layout.spacing = cardLayoutSpacing;
                layout.padding = cardLayoutPadding;
            }
            else if (displayMode == DisplayMode.Compact)
            {
                layout.spacing = compactLayoutSpacing;
                layout.padding = compactLayoutPadding;
            }
        }

        /// <summary>
        /// A state of 1 selects Compact; any other value, including 0 or 2, selects Card.
        /// </summary>
        public void SetDisplayMode(int state)
        {
            if (state == 1)
            {
                displayMode = DisplayMode.Compact;
                layout.spacing = compactLayoutSpacing;
                layout.padding = compactLayoutPadding;
            }
            else
            {
                displayMode = DisplayMode.Card;
                layout.spacing = cardLayoutSpacing;
                layout.padding = cardLayoutPadding;
            }

            // Passing false rebuilds the items from the cached allLevels or allWipLevels lists
            // without a network request, so switching modes swaps the prefabs only.
            RefreshLevels(false);
        }

        /// <summary>
        /// Entry point for a normal refresh; published levels get a click handler that downloads
        /// and plays the level.
        /// </summary>
        public void RefreshLevels(bool getLevelsFromServer = true)
        {
            // Destroy is deferred to the end of the frame, so enumerating the transform while
            // destroying its children does not skip any of them.
            foreach (Transform child in list)
            {
                Destroy(child.gameObject);
            }

            if (levelsSource == LevelsSource.Levels)
            {
                StartCoroutine(GetLevels((BrowserLevel level) => 
                {
                    StartCoroutine(DownloadLevel(level));
                }, getLevelsFromServer));
            }
            else if (levelsSource == LevelsSource.WIPLevels)
            {
                StartCoroutine(GetWIPLevels(getLevelsFromServer));
            }
        }

        /// <summary>
        /// Same as RefreshLevels, but the caller supplies the click action for published levels,
        /// and data is always fetched from the server.
        /// </summary>
        public void RefreshLevelsManually(UnityAction<BrowserLevel> onClick)
        {
            foreach (Transform child in list)
            {
                Destroy(child.gameObject);
            }

            if (levelsSource == LevelsSource.Levels)
            {
                StartCoroutine(GetLevels(onClick, true));
            }
            else if (levelsSource == LevelsSource.WIPLevels)
            {
                StartCoroutine(GetWIPLevels(true));
            }
        }

        /// <summary>
        /// When getLevelsFromServer is false, only the item-building part runs, using the allLevels
        /// left by the last fetch.
        /// </summary>
        private IEnumerator GetLevels(UnityAction<BrowserLevel> onClick, bool getLevelsFromServer = true)
        {
            if (getLevelsFromServer)
            {
                // Get levels from server
                loadingOverlay.SetActive(true);
                // The cache is cleared before any request, so a server error leaves only the local
                // levels in allLevels.
                allLevels.Clear();

                // Get Local Levels
                if (File.Exists(GlobalManager.DownloadedLevelsDB))
                {
                    // Local levels are added first and marked downloaded, so they are still listed
                    // when the device is offline.
                    downloadedLevelDatabase = DataStructures.DeserializeDownloadedLevels(GlobalManager.DownloadedLevelsDB);
                    // A database whose levels list is null gets an empty list, which the lookups
                    // below and DownloadLevel rely on.
                    if (downloadedLevelDatabase.levels != null)
                    {
                        foreach (BrowserLevel level in downloadedLevelDatabase.levels)
                        {
                            level.downloaded = true;
                            allLevels.Add(level);
                        }
                    }
                    else downloadedLevelDatabase.levels = new List<BrowserLevel>();
                }

                // When there is no reachability, the server step is skipped and allLevels holds
                // only the local entries.
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    // The default starts with "-", so if the callback never assigns a result, the
                    // check below treats it as an error.
                    var data = ("-", "null");
                    // A UserID of -1 sends the request with "action" and no parameters; any other
                    // id is sent as the userid parameter.
                    if (GlobalManager.UserID == -1)
                    {
                        yield return StartCoroutine(OnlineManager.SendWebRequest(r =>
                        {
                            data = r;
                        }, "getlevels", "action", null));
                    }
                    else
                    {
                        yield return StartCoroutine(OnlineManager.SendWebRequest(r =>
                        {
                            data = r;
                        }, "getlevels", "userid", new Dictionary<string, string>()
                        {
                            ["userid"] = GlobalManager.UserID.ToString()
                        }));
                    }

                    // An Item1 starting with "-" is an error code. The coroutine ends before
                    // building items, so the cleared list stays empty.
                    if (data.Item1.StartsWith("-"))
                    {
                        BlackoutPopupContent content = new BlackoutPopupContent()
                        {
                            title = "Server Error",
                            content = "There was an error retrieving levels from the server. Error code: " + data.Item1,
                            style = BlackoutPopupStyle.Ok,
                            severity = BlackoutPopupSeverity.Error,
                            onButtonOne = () =>
                            {
                                GlassUIManager.Instance.blackoutPopup.Hide();
                            }
                        };
                        GlassUIManager.Instance.blackoutPopup.SetContent(content);
                        GlassUIManager.Instance.blackoutPopup.Show();
                        loadingOverlay.SetActive(false);

                        yield break;
                    }

                    // Records are separated by ';' and fields by '|'. For example,
                    // "12|3|Cave|90|1|0|sam|2|0|1;" parses to id 12, userID 3, name Cave, length
                    // 90, certified, not mobile friendly, username sam, rating 2, not completed,
                    // engine 1. The empty string after the trailing ';' is skipped.
                    string[] levels = data.Item2.Split(';');

                    List<BrowserLevel> serverLevels = new List<BrowserLevel>();

                    // Parse levels correctly
                    foreach (string levelString in levels)
                    {
                        if (!string.IsNullOrWhiteSpace(levelString))
                        {
                            // Ten fields are read by position, 0 to 9. int.Parse throws on a
                            // non-numeric field, which ends the coroutine.
                            string[] levelData = levelString.Split('|');

                            BrowserLevel level = new BrowserLevel()
                            {
                                id = int.Parse(levelData[0]),
                                userID = int.Parse(levelData[1]),
                                name = levelData[2],
                                length = int.Parse(levelData[3]),
                                certified = levelData[4] == "1",
                                mobileFriendly = levelData[5] == "1",
                                username = levelData[6],
                                difficultyRating = int.Parse(levelData[7]),
                                completed = levelData[8] == "1",
                                engine = int.Parse(levelData[9]),
                                downloaded = false
                            };

                            serverLevels.Add(level);

                            // Check local levels
                            BrowserLevel localLevel = downloadedLevelDatabase.levels.FirstOrDefault(l => l.Equals(level));
                            // A server level that matches a stored entry under BrowserLevel's
                            // Equals is marked downloaded. The local copy is removed from
                            // allLevels so the server copy added later is the only one listed.
                            if (localLevel != null)
                            {
                                level.downloaded = true;
                                allLevels.Remove(level);
                            }
                        }
                    }

                    // Check for levels not in any server
                    List<BrowserLevel> levelsToRemove = new List<BrowserLevel>();
                    // What remains in allLevels are local entries without an Equals match. Any of
                    // them with no server level equal under == is dropped from the database and
                    // the list.
                    foreach (BrowserLevel level in allLevels)
                    {
                        if (!serverLevels.Any(l => l == level))
                        {
                            print(level.name + " is invalid!");
                            downloadedLevelDatabase.levels.Remove(level);
                            levelsToRemove.Add(level);
                            continue;
                        }
                    }

                    // Removal happens after the loop because changing allLevels while enumerating
                    // it would throw InvalidOperationException.
                    foreach (BrowserLevel level in levelsToRemove)
                    {
                        allLevels.Remove(level);
                    }

                    // Save database
                    DataStructures.SerializeDownloadedLevels(downloadedLevelDatabase, GlobalManager.DownloadedLevelsDB);

                    // Now add new levels
                    allLevels.AddRange(serverLevels);
                }

                // Reached both after a successful fetch and when offline.
                loadingOverlay.SetActive(false);
            }

            // Each refresh creates new items; the old ones were destroyed by the caller.
            foreach (BrowserLevel level in allLevels)
            {
                GameObject newItem = Instantiate(displayMode == DisplayMode.Card ? cardPrefab : compactPrefab, list);

                // Each id maps to a pair: Item1 is the card item and Item2 the compact item. Only
                // the slot for the current mode is replaced, so the other slot keeps whatever it
                // held from an earlier refresh.
                if (!levelItems.ContainsKey(level.id))
                {
                    levelItems.Add(level.id, (null, null));
                }

                // Add to dictionary
                if (displayMode == DisplayMode.Card)
                {
                    levelItems[level.id] = (newItem, levelItems[level.id].Item2);
                }
                else
                {
                    levelItems[level.id] = (levelItems[level.id].Item1, newItem);
                }

                LevelBrowserItem newItemScript = newItem.GetComponent<LevelBrowserItem>();
                // The item's background tint comes from DifficultyColours using the level's
                // rating.
                newItemScript.SetContent(DifficultyColours[level.difficultyRating], level.name, level.username, level.length, level.completed, level.certified, level.downloaded, level.mobileFriendly);
                // The foreach variable is a fresh variable per iteration, so each listener
                // captures its own level.
                newItemScript.onClick.AddListener(() => 
                {
                    onClick.Invoke(level);
                });
            }

            // Applies the stored filter right away so the new items start out sorted and hidden as
            // the filter says.
            FilterLevels();
        }

        /// <summary>
        /// Downloads the .level file if needed, then starts the Game scene with this level.
        /// </summary>
        private IEnumerator DownloadLevel(BrowserLevel level)
        {
            bool needsNewDownload = true;
            // Downloading is skipped only when the database has this id and the file exists. For
            // id 12 with 12.level present, nothing is fetched.
            if (downloadedLevelDatabase.levels.Any(l => l.id == level.id))
            {
                needsNewDownload = !File.Exists(Path.Combine(GlobalManager.DownloadedLevelsPath, level.id + ".level"));
            }

            if (needsNewDownload)
            {
                // Download
                string serverLevelPath = Path.Combine(GlobalManager.ServerLevelsFolder, level.id + ".level");
                string clientLevelPath = Path.Combine(GlobalManager.DownloadedLevelsPath, level.id + ".level");
                using UnityWebRequest request = UnityWebRequest.Get(serverLevelPath);
                // DownloadHandlerFile writes the response body straight to the client path.
                request.downloadHandler = new DownloadHandlerFile(clientLevelPath);
                yield return request.SendWebRequest();
                // On failure a popup is shown, the database is left unchanged, and no scene is
                // loaded.
                if (request.isNetworkError || request.isHttpError)
                {
                    print("Network error: " + request.error);
                    GlassUIManager.Instance.blackoutPopup.SetContent("Download Error", "There was an error downloading the level. Error: " + request.error, BlackoutPopupSeverity.Error, BlackoutPopupStyle.Ok, () => GlassUIManager.Instance.blackoutPopup.Hide(), null);
                    GlassUIManager.Instance.blackoutPopup.Show();
                    yield break;
                }

                // Removing before adding (matched by Equals) keeps one entry per level and stores
                // the latest metadata before the database is written.
                if (downloadedLevelDatabase.levels.Contains(level))
                {
                    downloadedLevelDatabase.levels.Remove(level);
                }

                downloadedLevelDatabase.levels.Add(level);
                DataStructures.SerializeDownloadedLevels(downloadedLevelDatabase, GlobalManager.DownloadedLevelsDB);
            }

            // A scene load takes no arguments, so the level is passed through these static fields,
            // set identically on LevelGenerator and Generator.
            LevelGenerator.IsEditorPreview = false;
            Generator.IsEditorPreview = false;
            LevelGenerator.CurrentLevelID = level.id;
            Generator.CurrentLevelID = level.id;
            LevelGenerator.CurrentLevelName = level.name;
            Generator.CurrentLevelName = level.name;
            LevelGenerator.CurrentLevelAuthor = level.username;
            Generator.CurrentLevelAuthor = level.username;
            LevelGenerator.Engine = (LevelSerializationEngine)level.engine;
            Generator.Engine = (LevelSerializationEngine)level.engine;
            // Leaving the game loads the GlassUI scene.
            Generator.OnExit = () =>
            {
                SceneManager.LoadSceneAsync("GlassUI");
            };
            SceneManager.LoadSceneAsync("Game");
        }



        // Level Filters

        private List<BrowserLevel> allLevels = new List<BrowserLevel>();
        /// <summary>
        /// Keyed by level id; filtering looks up the item for the current display mode here.
        /// </summary>
        private Dictionary<int, (GameObject, GameObject)> levelItems = new Dictionary<int, (GameObject, GameObject)>();

        /// <summary>
        /// Default state: sortMode UploadDate (the first enum value), no search, reverse off,
        /// mobile-friendly filter off.
        /// </summary>
        private LevelFilter levelFilter;
        /// <summary>
        /// Sorts, then searches, then filters the cached levels. Items for levels that pass are
        /// shown and moved to their sorted position; the rest are hidden.
        /// </summary>
        public void FilterLevels()
        {
            List<BrowserLevel> sortedLevels;

            // Sorting
            switch (levelFilter.sortMode)
            {
                case LevelFilter.SortMode.DifficultyRating:
                    // Ascending by rating, or descending when reverse is set.
                    sortedLevels = allLevels.OrderBy(l => l.difficultyRating).ToList();
                    if (levelFilter.reverse)
                        sortedLevels.Reverse();
                    break;
                case LevelFilter.SortMode.LevelName:
                    sortedLevels = allLevels.OrderBy(l => l.name).ToList();
                    if (levelFilter.reverse)
                        sortedLevels.Reverse();
                    break;
                case LevelFilter.SortMode.UploadDate:
                default:
                    // Upload-date order uses id and is reversed unless reverse is set, so by
                    // default the highest id comes first.
                    sortedLevels = allLevels.OrderBy(l => l.id).ToList();
                    if (!levelFilter.reverse)
                        sortedLevels.Reverse();
                    break;
            }

            // Searching
            if (!string.IsNullOrEmpty(levelFilter.searchQuery))
            {
                // Case-insensitive substring match on name or username; the query "ice" matches
                // the name "Ice Cave" and the username "nicer".
                sortedLevels = sortedLevels.Where(l => l.name.IndexOf(levelFilter.searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0 || l.username.IndexOf(levelFilter.searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList();
            }

            // Applied after the search, so the count below reflects both.
            if (levelFilter.mobileFriendlyOnly)
            {
                sortedLevels.RemoveAll(l => !l.mobileFriendly);
            }

            // Visibility is decided with List.Contains, which compares levels with BrowserLevel's
            // Equals.
            foreach (BrowserLevel level in allLevels)
            {
                if (displayMode == DisplayMode.Card)
                {
                    levelItems[level.id].Item1.SetActive(sortedLevels.Contains(level));
                }
                else
                {
                    levelItems[level.id].Item2.SetActive(sortedLevels.Contains(level));
                }
            }

            // Sort
            foreach (BrowserLevel level in sortedLevels)
            {
                if (displayMode == DisplayMode.Card)
                {
                    // Working through sortedLevels in order moves each item to its index, so
                    // visible items end up in sorted order from the top.
                    levelItems[level.id].Item1.transform.SetSiblingIndex(sortedLevels.IndexOf(level));
                }
                else
                {
                    levelItems[level.id].Item2.transform.SetSiblingIndex(sortedLevels.IndexOf(level));
                }
            }

            // Shows matches over the total, for example "3 / 10 levels".
            filterResultsText.text = $"{sortedLevels.Count} / {allLevels.Count} levels";
        }

        /// <summary>
        /// The index follows the enum order: 0 UploadDate, 1 DifficultyRating, 2 LevelName. Like
        /// the other setters, it takes effect only on the next FilterLevels call.
        /// </summary>
        public void UpdateLevelFilterSortBy(int index)
        {
            levelFilter.sortMode = (LevelFilter.SortMode)index;
        }

        public void UpdateLevelFilterReverse(bool isOn)
        {
            levelFilter.reverse = isOn;
        }

        public void UpdateLevelFilterMobileFriendlyOnly(bool isOn)
        {
            levelFilter.mobileFriendlyOnly = isOn;
        }

        // Called on every change of the search field
        public void UpdateLevelFilterSearchQuery(string query)
        {
            levelFilter.searchQuery = query;
        }

        /// <summary>
        /// Holds the current settings for published levels; it is a struct, so the setters change
        /// the field in place.
        /// </summary>
        private struct LevelFilter
        {
            public SortMode sortMode;
            public enum SortMode { UploadDate, DifficultyRating, LevelName }
            public string searchQuery;
            public bool reverse;
            public bool mobileFriendlyOnly;
        }



        // WIP Levels
        private List<WIPBrowserLevel> allWipLevels = new List<WIPBrowserLevel>();
        /// <summary>
        /// Same pair layout as levelItems, for WIP items.
        /// </summary>
        private Dictionary<int, (GameObject, GameObject)> wipLevelItems = new Dictionary<int, (GameObject, GameObject)>();

        /// <summary>
        /// Unlike GetLevels, this has no local database and no reachability check, and it always
        /// sends the user id.
        /// </summary>
        private IEnumerator GetWIPLevels(bool getLevelsFromServer = true)
        {
            if (getLevelsFromServer)
            {
                // Get levels from server
                loadingOverlay.SetActive(true);

                // Get Server Levels
                var data = ("-", "null");
                yield return StartCoroutine(OnlineManager.SendWebRequest(r =>
                {
                    data = r;
                }, "getwiplevels", "userid", new Dictionary<string, string>()
                {
                    ["userid"] = GlobalManager.UserID.ToString()
                }));

                // As with published levels, an Item1 starting with "-" is an error; the popup's
                // button only hides it.
                if (data.Item1.StartsWith("-"))
                {
                    print("ERROR!");
                    GlassUIManager.Instance.blackoutPopup.SetContent("Server Error", "There was an error retrieving your levels from the server. Error code: " + data.Item1, BlackoutPopupSeverity.Error, BlackoutPopupStyle.Ok, () => GlassUIManager.Instance.blackoutPopup.Hide(), null);
                    GlassUIManager.Instance.blackoutPopup.Show();
                    loadingOverlay.SetActive(false);
                    yield break;
                }
                // Each record holds six fields: id, name, length, completable, last-edited time
                // and engine.
                string[] wipLevels = data.Item2.Split(';');

                // The cache is cleared only after a successful response, so on an error the
                // previous WIP list is kept.
                allWipLevels.Clear();

                // Parse levels correctly
                foreach (string levelString in wipLevels)
                {
                    // Only empty records are skipped, such as the one after a trailing ';'.
                    if (!string.IsNullOrEmpty(levelString))
                    {
                        string[] levelData = levelString.Split('|');

                        WIPBrowserLevel level = new WIPBrowserLevel()
                        {
                            id = int.Parse(levelData[0]),
                            name = levelData[1],
                            length = int.Parse(levelData[2]),
                            completable = int.Parse(levelData[3]),
                            engine = int.Parse(levelData[5])
                        };

                        // TryParse uses the current culture. On success the time is shown in local
                        // time as day/month/year and hours:minutes. On failure lastEditedRaw keeps
                        // its default, so the level sorts as the oldest under EditDate.
                        if (DateTime.TryParse(levelData[4], out DateTime lastEditedTime))
                        {
                            level.lastEditedText = string.Format("Last edited {0:dd/MM/yyy HH:mm}", lastEditedTime.ToLocalTime());
                            level.lastEditedRaw = lastEditedTime;
                        }
                        else
                            level.lastEditedText = "Last edited a long time ago in a galaxy far, far away";

                        allWipLevels.Add(level);
                    }
                }

                loadingOverlay.SetActive(false);
            }

            // The same pair bookkeeping as for published levels, but against wipLevelItems.
            foreach (WIPBrowserLevel level in allWipLevels)
            {
                GameObject newItem = Instantiate(displayMode == DisplayMode.Card ? cardPrefab : compactPrefab, list);
                if (!wipLevelItems.ContainsKey(level.id))
                {
                    wipLevelItems.Add(level.id, (null, null));
                }

                // Add to dictionary
                if (displayMode == DisplayMode.Card)
                {
                    wipLevelItems[level.id] = (newItem, wipLevelItems[level.id].Item2);
                }
                else
                {
                    wipLevelItems[level.id] = (wipLevelItems[level.id].Item1, newItem);
                }

                WIPLevelBrowserItem newItemScript = newItem.GetComponent<WIPLevelBrowserItem>();
                newItemScript.Repaint(level.name, level.length, level.lastEditedText, level.completable == 1);
                // Both click paths download the level file first and run their scene setup only
                // once the download succeeds.
                if (wipPreviewOnClick)
                {
                    newItemScript.onClick.AddListener(() =>
                    {
                        StartCoroutine(DownloadWIPLevel(level, () =>
                        {
                            // A preview sets only Generator's fields, and uses -1 as the level id.
                            Generator.IsEditorPreview = true;
                            Generator.CurrentLevelID = -1;
                            Generator.CurrentLevelName = level.name;
                            Generator.CurrentLevelAuthor = GlobalManager.Username;
                            Generator.Engine = (LevelSerializationEngine)level.engine;
                            Generator.OnExit = () =>
                            {
                                SceneManager.LoadSceneAsync("GlassUI");
                            };
                            SceneManager.LoadSceneAsync("Game");
                        }));
                    });
                }
                else
                {
                    newItemScript.onClick.AddListener(() =>
                    {
                        StartCoroutine(DownloadWIPLevel(level, () =>
                        {
                            // Opens the existing WIP level in the builder. CreateNewLevel false
                            // and the cleared PlayerTracker positions are set before the scene
                            // loads.
                            LevelBuilder.WIPLevelID = level.id;
                            LevelBuilder.LevelName = level.name;
                            LevelBuilder.LevelSerializationEngine = (LevelSerializationEngine)level.engine;
                            LevelBuilder.CreateNewLevel = false;
                            LevelBuilder.IsCompletable = level.completable == 1;
                            PlayerTracker.LatestPositions = null;
                            SceneManager.LoadSceneAsync("LevelBuilder");
                        }));
                    });
                }
            }

            // Filter
            FilterWIPLevels();

            // The create item is added after filtering and is not in wipLevelItems, so the filter
            // neither hides nor reorders it; SetAsFirstSibling puts it at the top.
            if (wipCreateItemCard != null && wipCreateItemCompact != null)
            {
                GameObject newItem = Instantiate(displayMode == DisplayMode.Card ? wipCreateItemCard : wipCreateItemCompact, list);
                WIPLevelCreateItem newItemScript = newItem.GetComponent<WIPLevelCreateItem>();
                newItemScript.onClick.AddListener(() =>
                {
                    // CreateNewLevel true makes the builder start a new level instead of loading
                    // CurrentWIPLevel.
                    LevelBuilder.CreateNewLevel = true;
                    PlayerTracker.LatestPositions = null;
                    SceneManager.LoadSceneAsync("LevelBuilder");
                });

                newItem.transform.SetAsFirstSibling();
            }

            // Resets the list's vertical position to 0 after a WIP rebuild.
            list.localPosition = new Vector2(list.localPosition.x, 0f);
        }

        /// <summary>
        /// When offline, nothing is downloaded and onComplete is never called.
        /// </summary>
        private IEnumerator DownloadWIPLevel(WIPBrowserLevel level, Action onComplete)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                // Server files are named from the user id and level id, for example user 7 and
                // level 3 give "7-3.level"; all WIP downloads share the single CurrentWIPLevel
                // path.
                string serverWipLevelPath = Path.Combine(GlobalManager.ServerWipLevelsFolder, $"{GlobalManager.UserID}-{level.id}.level");
                string clientWipLevelPath = GlobalManager.CurrentWIPLevel;
                // The old file is deleted before the request, so a failed download does not leave
                // the previous level there.
                if (File.Exists(clientWipLevelPath)) File.Delete(clientWipLevelPath);

                using UnityWebRequest request = UnityWebRequest.Get(serverWipLevelPath);
                request.downloadHandler = new DownloadHandlerFile(clientWipLevelPath);
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    print("Network error: " + request.error);
                    GlassUIManager.Instance.blackoutPopup.SetContent("Download Error", "There was an error downloading the level. Error: " + request.error, BlackoutPopupSeverity.Error, BlackoutPopupStyle.Ok, () => GlassUIManager.Instance.blackoutPopup.Hide(), null);
                    GlassUIManager.Instance.blackoutPopup.Show();
                    yield break;
                }

                // Runs only after a successful download.
                onComplete.Invoke();
            }
        }

        // Filter
        private WIPLevelFilter wipLevelFilter;
        /// <summary>
        /// Mirrors FilterLevels for WIP levels, using edit time, length and name.
        /// </summary>
        public void FilterWIPLevels()
        {
            List<WIPBrowserLevel> sortedLevels;

            // Sorting
            switch (wipLevelFilter.sortMode)
            {
                case WIPLevelFilter.SortMode.LevelLength:
                    sortedLevels = allWipLevels.OrderBy(l => l.length).ToList();
                    if (wipLevelFilter.reverse)
                        sortedLevels.Reverse();
                    break;
                case WIPLevelFilter.SortMode.LevelName:
                    sortedLevels = allWipLevels.OrderBy(l => l.name).ToList();
                    if (wipLevelFilter.reverse)
                        sortedLevels.Reverse();
                    break;
                case WIPLevelFilter.SortMode.EditDate:
                default:
                    // By default the newest edit comes first; reverse lists the oldest first.
                    sortedLevels = allWipLevels.OrderBy(l => l.lastEditedRaw).ToList();
                    if (!wipLevelFilter.reverse)
                        sortedLevels.Reverse();
                    break;
            }

            // Searching
            if (!string.IsNullOrEmpty(wipLevelFilter.searchQuery))
            {
                // Only the level name is searched, since WIP levels all belong to the current
                // user.
                sortedLevels = sortedLevels.Where(l => l.name.IndexOf(wipLevelFilter.searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList();
            }

            if (wipLevelFilter.completableOnly)
            {
                // Keeps only levels whose completable value is exactly 1.
                sortedLevels.RemoveAll(l => l.completable != 1);
            }

            foreach (WIPBrowserLevel level in allWipLevels)
            {
                if (displayMode == DisplayMode.Card)
                {
                    wipLevelItems[level.id].Item1.SetActive(sortedLevels.Contains(level));
                }
                else
                {
                    wipLevelItems[level.id].Item2.SetActive(sortedLevels.Contains(level));
                }
            }

            // Sort
            foreach (WIPBrowserLevel level in sortedLevels)
            {
                if (displayMode == DisplayMode.Card)
                {
                    wipLevelItems[level.id].Item1.transform.SetSiblingIndex(sortedLevels.IndexOf(level));
                }
                else
                {
                    wipLevelItems[level.id].Item2.transform.SetSiblingIndex(sortedLevels.IndexOf(level));
                }
            }

            // Reports matches over the WIP total in the same form as FilterLevels.
            filterResultsText.text = $"{sortedLevels.Count} / {allWipLevels.Count} levels";
        }

        /// <summary>
        /// The index follows the enum order: 0 EditDate, 1 LevelLength, 2 LevelName.
        /// </summary>
        public void UpdateWIPLevelFilterSortBy(int index)
        {
            wipLevelFilter.sortMode = (WIPLevelFilter.SortMode)index;
        }

        public void UpdateWIPLevelFilterReverse(bool isOn)
        {
            wipLevelFilter.reverse = isOn;
        }

        public void UpdateWIPLevelFilterCompletableOnly(bool isOn)
        {
            wipLevelFilter.completableOnly = isOn;
        }

        // Called on every change of the search field
        public void UpdateWIPLevelFilterSearchQuery(string query)
        {
            wipLevelFilter.searchQuery = query;
        }

        /// <summary>
        /// Default state: sortMode EditDate, no search, reverse off, completable-only off.
        /// </summary>
        private struct WIPLevelFilter
        {
            public SortMode sortMode;
            public enum SortMode { EditDate, LevelLength, LevelName }
            public string searchQuery;
            public bool reverse;
            public bool completableOnly;
        }
    }
}
