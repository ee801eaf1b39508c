/*
 * Runs the level editor scene. It loads the work-in-progress level or creates a new one, fills the
 * block drawer and the theme and soundtrack pickers, and handles the toolbar actions. Level
 * settings are kept in static fields so they survive the scene loads into the game preview and
 * back. Placed blocks live in placement.objects, keyed by world position. Every save goes through
 * SaveLevelToFile, which writes the blocks to the local WIP file and then uploads it. Exit,
 * preview and theme changes run their next step only after the server answers without an error.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using TMPro;

namespace TalbeNix.GlassUI.Custom
{
    public class LevelBuilder : MonoBehaviour
    {
        public LevelBuilderPlacement placement;
        public LineRenderer playerTrack;
        public Transform floor, grid;
        [Space]
        public GameObject drawerItemPrefab;
        public RectTransform parentList;
        public Transform blocksList;
        public Transform decorationList;
        public Transform otherList;
        public Panel drawerPanel;
        [Space]
        public TMP_InputField levelNameField;
        public TMP_InputField levelLengthField;
        public ToggleButton jumpingToggleButton;
        [Space]
        public Popup themePopup;
        public Transform themeList;
        public GameObject themeItemPrefab;
        [Space]
        public Sprite soundtrackSprite;
        public Popup soundtrackPopup;
        public Transform soundtrackList;
        public GameObject soundtrackItemPrefab;
        [Space]
        public TextMeshProUGUI currentPlacingText;
        public Image currentPlacingIcon;

        public bool allAxisPlace = false, dragPlace = false;
        /// <summary>
        /// A value of -1 means the level has no server id yet. The first successful upload replaces
        /// it with the id the server returns.
        /// </summary>
        public static int WIPLevelID = -1;
        public static string LevelName; public static int LevelLength = 0;
        public static bool EnableJumping;
        public static byte LevelTheme = 0, LevelSoundtrack = 0;
        /// <summary>
        /// CreateNewLevel tells Start to build a fresh level instead of loading the file.
        /// IsCompletable must be true before an upload is allowed.
        /// </summary>
        public static bool CreateNewLevel = false, IsCompletable = false;
        public static LevelSerializationEngine LevelSerializationEngine;
        /// <summary>
        /// This is set only for new levels, and upload is refused while it is true.
        /// </summary>
        private bool hasChanged = false;
        /// <summary>
        /// Holds the pending length from the text field, already clamped. It becomes LevelLength
        /// only in CommitLevelLength.
        /// </summary>
        private int newLevelLength;

        private byte selectedBlockID = 0;
        /// <summary>
        /// Setting the id also updates the "currently placing" label and icon from the block type
        /// with the matching id.
        /// </summary>
        public byte SelectedBlockID { 
            get => selectedBlockID;
            set {
                selectedBlockID = value;
                currentPlacingText.text = ResourceManager.BlockTypes.Where(b => b.id == value).FirstOrDefault().name;
                currentPlacingIcon.sprite = ResourceManager.BlockTypes.Where(b => b.id == value).FirstOrDefault().icon;
            }
        }

        private void Start()
        {
            // Assigning through the property makes the label and icon show block 0 from the start.
            SelectedBlockID = 0;

            if (CreateNewLevel)
            {
                // A new level starts unsaved and not completable, so it cannot be uploaded before
                // it is previewed. Its defaults are a random name, length 100, theme 0 and
                // soundtrack 0.
                IsCompletable = false;
                hasChanged = true;
                WIPLevelID = -1;
                LevelName = GenerateRandomLevelName();
                levelNameField.text = LevelName;
                LevelLength = 100;
                levelLengthField.text = "100";
                LevelTheme = 0; GlobalManager.CurrentThemeID = LevelTheme;
                LevelSoundtrack = 0;
            }
            else
            {
                // Loading uses LevelName and LevelSerializationEngine as already stored in the
                // statics, so both must be set before the scene opens.
                LoadLevelFromFile();
            }

            // Draws the path recorded by the last play session, if there is one, as a line over
            // the level.
            if (PlayerTracker.LatestPositions != null && PlayerTracker.LatestPositions.Length > 0)
            {
                playerTrack.positionCount = PlayerTracker.LatestPositions.Length;
                playerTrack.SetPositions(PlayerTracker.LatestPositions);
            }

            // Turns off the vertex displacement shader keyword globally while the editor is open.
            Shader.DisableKeyword("VERTEX_DISPLACEMENT_ON");
            UpdateBuilderThemeElements();
        }

        /// <summary>
        /// Removes every block from placement.objects and destroys its GameObject. Destroy only
        /// takes effect at the end of the frame, so the method then waits frame by frame until the
        /// container has no children. onComplete runs only once the container is empty, so a reload
        /// never builds on top of the old blocks.
        /// </summary>
        private IEnumerator DeconstructLevel(System.Action onComplete)
        {
            foreach (Transform tile in placement.levelContainer)
            {
                placement.objects.Remove(tile.position);
                Destroy(tile.gameObject);
            }
            while (placement.levelContainer.childCount > 0)
            {
                print(string.Format("Waiting... {0}", placement.levelContainer.childCount));
                yield return null;
            }

            onComplete();
        }

        private string GenerateRandomLevelName()
        {
            // Random.Range with ints excludes its maximum, so names run from "Level 1000000" to
            // "Level 9999998".
            var random = Random.Range(1000000, 9999999);
            return string.Format("Level {0}", random);
        }

        private Transform GetDrawerList(BlockType blockType)
        {
            // The Other category and any unlisted category both go to otherList.
            switch (blockType.category)
            {
                case GlobalManager.BlockCategory.Block:       return this.blocksList;
                case GlobalManager.BlockCategory.Decoration:  return this.decorationList;
                case GlobalManager.BlockCategory.Other:
                default:                                      return this.otherList;
            }
        }

        public void PopulateDrawer()
        {
            // Sorting by id keeps the drawer order stable, whatever order ResourceManager lists
            // the types in.
            foreach (var blockType in ResourceManager.BlockTypes.OrderBy(x => x.id))
            {
                GameObject drawerItemObj = Instantiate(drawerItemPrefab, this.GetDrawerList(blockType));
                // The second Image found in the item's hierarchy receives the icon, so the prefab
                // must keep that order.
                Image drawerItemImage = drawerItemObj.GetComponentsInChildren<Image>()[1];

                // The lambda captures this iteration's blockType, because foreach variables are
                // per-iteration, so each item selects its own id.
                drawerItemObj.GetComponent<Button>().onClick.AddListener(delegate {
                    this.SelectedBlockID = blockType.id;
                });

                drawerItemImage.sprite = blockType.icon;
                Tooltip tooltip = drawerItemObj.GetComponent<Tooltip>();
                tooltip.title = blockType.name; tooltip.text = blockType.description;
            }

            // This is called after the items exist, so the panel can find them.
            drawerPanel.GetTransitionableElements();
            LayoutRebuilder.ForceRebuildLayoutImmediate(parentList); LayoutRebuilder.ForceRebuildLayoutImmediate(parentList); LayoutRebuilder.ForceRebuildLayoutImmediate(parentList);
        }

        public void PopulateThemes()
        {
            foreach (var theme in ResourceManager.Themes)
            {
                GameObject themeObj = Instantiate(themeItemPrefab, themeList);
                TextButton themeButton = themeObj.GetComponent<TextButton>();
                // Clearing first leaves only the handler added below, even if the prefab already
                // had one.
                themeButton.onClick.RemoveAllListeners();
                themeButton.onClick.AddListener(delegate {
                    print("Selected theme " + theme.name);
                    // The new theme id is stored before saving, so the saved file and the reload
                    // both use it.
                    LevelTheme = theme.id; GlobalManager.CurrentThemeID = LevelTheme;
                    // The order matters: save and upload, then remove the blocks, then rebuild
                    // them from the file, hide the popup and repaint the floor and grid. If the
                    // upload fails, the chain stops at the error popup and the old blocks stay in
                    // the scene.
                    this.SaveLevelToFile(() =>
                    {
                        StartCoroutine(DeconstructLevel(new System.Action(() =>
                        {
                            this.LoadLevelFromFile();
                            themePopup.Hide();

                            UpdateBuilderThemeElements();
                        })));
                    });
                });

                themeButton.SetContent(theme.name, theme.icon);
                Tooltip tooltip = themeObj.AddComponent<Tooltip>();
                tooltip.title = theme.name; tooltip.text = theme.description;
            }

            themePopup.GetTransitionableElements();
        }

        public void PopulateSoundtracks()
        {
            foreach (var audio in ResourceManager.Audios)
            {
                GameObject soundtrackObj = Instantiate(soundtrackItemPrefab, soundtrackList);
                TextButton soundtrackButton = soundtrackObj.GetComponent<TextButton>();
                soundtrackButton.onClick.RemoveAllListeners();
                soundtrackButton.onClick.AddListener(delegate {
                    print("Selected soundtrack " + audio.name);
                    // Only the id is recorded here. It reaches the file with the next save.
                    LevelSoundtrack = audio.id;
                    soundtrackPopup.Hide();
                });

                soundtrackButton.SetContent(audio.name, soundtrackSprite);
                Tooltip tooltip = soundtrackObj.AddComponent<Tooltip>();
                tooltip.title = audio.name; tooltip.text = audio.description;
            }

            soundtrackPopup.GetTransitionableElements();
        }

        public void SetDragPlace(int state)
        {
            // UI toggles send 1 for on, and any other value means off.
            dragPlace = state == 1;
        }

        public void SetPlaceAxis(int state)
        {
            allAxisPlace = state == 1;
        }

        public void SetLevelName(string name)
        {
            LevelName = name;
        }

        public void SetLevelLength(string rawLength)
        {
            // Empty or non-numeric input is ignored and leaves the pending length unchanged.
            if (string.IsNullOrEmpty(rawLength))
                return;

            if (!int.TryParse(rawLength, out int parsed))
                return;
            // The value is clamped to 100–5000, e.g. "50" becomes 100 and "9000" becomes 5000.
            newLevelLength = Mathf.Clamp(parsed, 100, 5000);

            // UpdateFloor reads the committed LevelLength, not newLevelLength.
            UpdateFloor();
        }

        public void CommitLevelLength()
        {
            // If placement reports that no block would be lost at the new length, the length is
            // applied directly. Otherwise the user must confirm in a Yes/No warning.
            if (placement.CanRegenerateSafely(newLevelLength))
            {
                levelLengthField.text = newLevelLength.ToString();
                LevelLength = newLevelLength;

                UpdateFloor();
            }
            else
            {
                print("Cannot regenerate level safely, showing popup!");

                GlassUIManager.Instance.blackoutPopup.SetContent("Warning", $"Changing the level length will remove any blocks past {newLevelLength} blocks. Do you want to continue? This action is irreversible.", BlackoutPopupSeverity.Warning, BlackoutPopupStyle.YesNo, 
                    new UnityAction(() =>
                    {
                        GlassUIManager.Instance.blackoutPopup.Hide();

                        levelLengthField.text = newLevelLength.ToString();
                        LevelLength = newLevelLength;

                        UpdateFloor();

                        // Blocks beyond the new length are deleted only after LevelLength and the
                        // floor have been updated.
                        placement.DeleteAllExtraneousBlocks();
                    }),
                    new UnityAction(() =>
                    {
                        GlassUIManager.Instance.blackoutPopup.Hide();

                        // Choosing No puts the committed length back into the field.
                        // newLevelLength keeps the rejected value.
                        levelLengthField.text = LevelLength.ToString(); // Reset level length to originally stored.

                        UpdateFloor();
                    })
                );
                GlassUIManager.Instance.blackoutPopup.Show();
            }
        }

        public void SetJumping(int state)
        {
            EnableJumping = state == 1;
        }

        public void SaveAndExit()
        {
            this.SaveLevelToFile(() =>
            {
                // The scene changes only after the WIP upload succeeds.
                SceneManager.LoadSceneAsync("GlassUI");
            });
        }

        public void SaveAndPreview()
        {
            this.SaveLevelToFile(() =>
            {
                // LevelGenerator and Generator both receive the same preview settings. The id is
                // -1 because the preview plays the local WIP file, with the current name and the
                // user's name as author.
                LevelGenerator.IsEditorPreview = true;
                Generator.IsEditorPreview = true;
                LevelGenerator.CurrentLevelID = -1;  Generator.CurrentLevelID = -1;
                LevelGenerator.CurrentLevelName = LevelName;  Generator.CurrentLevelName = LevelName;
                LevelGenerator.CurrentLevelAuthor = GlobalManager.Username;  Generator.CurrentLevelAuthor = GlobalManager.Username;
                LevelGenerator.Engine = LevelSerializationEngine.Lightning;  Generator.Engine = LevelSerializationEngine.Lightning;
                LevelGenerator.IsJumpingEnabled = EnableJumping;
                // This is cleared so that returning to the builder through OnExit loads the saved
                // file instead of starting a new level.
                CreateNewLevel = false;
                Generator.OnExit = new System.Action(() =>
                {
                    SceneManager.LoadSceneAsync("LevelBuilder");
                });
                SceneManager.LoadSceneAsync("Game");
            });
        }

        public void SaveAndUpload()
        {
            // Upload needs a level that is marked completable and has no unsaved changes. New
            // levels always fail here, because Start sets hasChanged for them.
            if (hasChanged || !IsCompletable)
            {
                print("HAS CHANGED OR NOT COMPLETABLE!");
                GlassUIManager.Instance.blackoutPopup.SetContent("Upload Level", "You need to complete your level before uploading it. Use the <b>Save & Preview</b> option in the toolbar.", BlackoutPopupSeverity.Error, BlackoutPopupStyle.Ok, 
                    new UnityAction(() => {
                        GlassUIManager.Instance.blackoutPopup.Hide();
                    }), null);
                GlassUIManager.Instance.blackoutPopup.Show();
                return;
            }

            // Verification is checked after completability, so an unverified user with an
            // incomplete level sees only the first message.
            if (!GlobalManager.UserIsVerified)
            {
                print("NOT VERIFIED!");
                GlassUIManager.Instance.blackoutPopup.SetContent("Upload Level", "You need to verify your account before uploading. Exit the level builder and click the <b>Account</b> icon in the main menu.", BlackoutPopupSeverity.Error, BlackoutPopupStyle.Ok,
                    new UnityAction(() => {
                        GlassUIManager.Instance.blackoutPopup.Hide();
                    }), null);
                GlassUIManager.Instance.blackoutPopup.Show();
                return;
            }

            print("Uploading...");
            // This sends the WIP file already on disk and does not save the scene first.
            this.StartCoroutine(UploadLevel(new System.Action(() => {
                SceneManager.LoadSceneAsync("GlassUI");
            })));
        }

        private void SaveLevelToFile(System.Action onComplete)
        {
            // Builds a Level from the static settings and every entry in placement.objects.
            Level levelData = new Level();
            List<LevelTile> levelTiles = new List<LevelTile>();

            levelData.theme = LevelTheme;
            levelData.audioStyle = LevelSoundtrack;
            // When set through the field, LevelLength stays within 100–5000, so it fits in a
            // short.
            levelData.length = (short)LevelLength;
            levelData.jumping = EnableJumping;
            foreach (var tileObj in placement.objects)
            {
                // Positions are rounded to whole cells and narrowed: x must lie in -128..127, y in
                // 0..255 and z in the short range for the stored tile to match the scene.
                sbyte posX = (sbyte)Mathf.RoundToInt(tileObj.Value.transform.position.x);
                byte posY = (byte)Mathf.RoundToInt(tileObj.Value.transform.position.y);
                short posZ = (short)Mathf.RoundToInt(tileObj.Value.transform.position.z);
                var tileComponent = tileObj.Value.GetComponent<BuilderBlock>();
                byte tileBlockID = tileComponent.blockID;
                var data = tileComponent.data;
                if (data != null)
                    levelTiles.Add(new LevelTile(tileBlockID, posX, posY, posZ, data));
                else
                    levelTiles.Add(new LevelTile(tileBlockID, posX, posY, posZ, null));
            }
            levelData.tiles = levelTiles.ToArray();

            // The level is written to the local WIP path first, because the upload below reads
            // that file back.
            DataStructures.SerializeLevel(levelData, GlobalManager.CurrentWIPLevel);
            // Files saved here use the Lightning format, so the next load in this session reads
            // them with that engine.
            LevelSerializationEngine = LevelSerializationEngine.Lightning;

            // onComplete runs only if the upload succeeds.
            this.StartCoroutine(this.UploadWIPLevel(onComplete));
        }

        private void LoadLevelFromFile()
        {
            Level levelData = DataStructures.DeserializeLevel(GlobalManager.CurrentWIPLevel, LevelSerializationEngine);

            LevelTheme = levelData.theme;
            LevelSoundtrack = levelData.audioStyle;
            LevelLength = levelData.length;
            EnableJumping = levelData.jumping;
            // The name is not read from the file. The field shows the name already held in the
            // static.
            levelNameField.text = LevelName;
            levelLengthField.text = LevelLength.ToString();
            jumpingToggleButton.State = (EnableJumping ? 1 : 0);
            print($"Jumping toggle state is {jumpingToggleButton.State}, because jumping is {EnableJumping}");

            // The floor is resized and CurrentThemeID is set before any block is built.
            this.UpdateFloor();
            GlobalManager.CurrentThemeID = LevelTheme;
            foreach (var tile in levelData.tiles)
            {
                // Each tile becomes a plain GameObject under the level container, named by its id.
                // It gets a mesh, a material, a box collider, and a BuilderBlock holding the id
                // and any extra data.
                GameObject holder = new GameObject();
                holder.name = $"[{tile.id}]";
                holder.transform.parent = placement.levelContainer;

                // The integer tile coordinates become the world position, which is also the
                // dictionary key. Two tiles at the same position would make Add throw.
                Vector3 position = new Vector3Int(tile.x, tile.y, tile.z);
                holder.transform.position = position;

                holder.AddComponent<MeshFilter>().mesh = GlobalManager.GetObjectMesh(tile.id);
                holder.AddComponent<MeshRenderer>().material = GlobalManager.GetObjectMaterial(tile.id);

                holder.AddComponent<BoxCollider>();
                BuilderBlock blockData = holder.AddComponent<BuilderBlock>();
                blockData.blockID = tile.id;
                if (tile.data != null)
                    blockData.data = tile.data;

                placement.objects.Add(position, holder);
            }
        }

        private void UpdateFloor()
        {
            // The floor and grid are 21 units wide and LevelLength units deep, e.g. length 300
            // gives a scale of (21, 1, 300).
            floor.localScale = new Vector3(21, 1, LevelLength);
            grid.localScale = new Vector3(21, 1, LevelLength);
        }

        private void UpdateBuilderThemeElements()
        {
            floor.GetComponent<Renderer>().material = GlobalManager.GetThemeMaterial(LevelTheme);
            // Themes is indexed directly by LevelTheme, so a theme's id must equal its position in
            // the list.
            grid.GetComponent<Renderer>().material.SetColor("GridColour", ResourceManager.Themes[LevelTheme].editorGridColour);
        }

        private IEnumerator UploadWIPLevel(System.Action onComplete)
        {
            (string, string) data = ("-", "null");
            // Sends "uploadwiplevel" while there is no id and "modifywiplevel" once there is one.
            // The field list names the dictionary keys to send, and the WIP file is attached as
            // "levelfile".
            yield return OnlineManager.SendWebRequestWithBinaryData(result => data = result, (WIPLevelID == -1) ? "uploadwiplevel" : "modifywiplevel",
                  "userid,wiplevelid,levelname,levellength,leveliscompletable,levelengine",
                  new Dictionary<string, string>() { ["userid"]            = GlobalManager.UserID.ToString(),
                                                     ["wiplevelid"]        = WIPLevelID.ToString(),
                                                     ["levelname"]         = LevelName,
                                                     ["levellength"]       = LevelLength.ToString(),
                                                     ["leveliscompletable"] = (IsCompletable ? "1" : "0"),
                                                     ["levelengine"]       = "1" },
                  ("levelfile", File.ReadAllBytes(GlobalManager.CurrentWIPLevel)));

            // A first element starting with "-" is treated as an error code. The method stops here
            // without calling onComplete.
            if (data.Item1.StartsWith("-"))
            {
                print($"Error {data.Item1} : {data.Item2}");
                GlassUIManager.Instance.blackoutPopup.SetContent("Server Error", "There was an error saving the level to the server. Error code: " + data.Item1, BlackoutPopupSeverity.Error, BlackoutPopupStyle.Ok,
                    new UnityAction(() => {
                        GlassUIManager.Instance.blackoutPopup.Hide();
                    }), null);
                GlassUIManager.Instance.blackoutPopup.Show();
                yield break;
            }

            if (WIPLevelID == -1)
                WIPLevelID = int.Parse(data.Item2.Split('|')[0]);

            onComplete();
        }

        private IEnumerator UploadLevel(System.Action onComplete)
        {
            (string, string) data = ("-", "null");
            yield return OnlineManager.SendWebRequestWithBinaryData(result => data = result, "uploadlevel", 
                "userid,wiplevelid,levelname,levellength,levelengine",
                new Dictionary<string, string>() { ["userid"]      = GlobalManager.UserID.ToString(),
                                                   ["wiplevelid"]  = WIPLevelID.ToString(),
                                                   ["levelname"]   = LevelName,
                                                   ["levellength"] = LevelLength.ToString(),
                                                   ["levelengine"] = "1" },
                ("levelfile", File.ReadAllBytes(GlobalManager.CurrentWIPLevel)));

            // As with the WIP upload, an error code shows a popup, and onComplete (the return to
            // the menu) runs only on success.
            if (data.Item1.StartsWith("-"))
            {
                print($"Error {data.Item1} : {data.Item2}");
                GlassUIManager.Instance.blackoutPopup.SetContent("Server Error", "There was an error uploading the level to the server. Error code: " + data.Item1, BlackoutPopupSeverity.Error, BlackoutPopupStyle.Ok,
                    new UnityAction(() => {
                        GlassUIManager.Instance.blackoutPopup.Hide();
                    }), null);
                GlassUIManager.Instance.blackoutPopup.Show();
                yield break;
            }

            onComplete();
        }
    }
}
