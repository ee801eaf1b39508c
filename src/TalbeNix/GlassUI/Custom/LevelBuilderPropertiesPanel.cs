/*
 * Shows and edits the per-block settings of one BuilderBlock at a time. SetContent, called by the
 * placement component, stores the block and fills the type and position labels. It then reveals
 * only the control group for the given properties type and loads its widgets from the block's data
 * dictionary, or from their defaults. The public Update methods are value-change handlers that
 * write widget values back into that same block's data as single bytes, each guarded by the block
 * ID that owns its keys.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalbeNix.GlassUI.Custom
{
    public class LevelBuilderPropertiesPanel : MonoBehaviour
    {
        public enum PropertiesType
        {
            Standard,
            Teleporter,
            SpeedChanger,
            LightController
        }

        /// <summary>
        /// The block being edited; it stays null until the first SetContent, and every value
        /// callback checks for that.
        /// </summary>
        private BuilderBlock currentBlock;

        public GameObject teleporterItems;
        public Dropdown teleporterTypeDropdown;
        public TMP_InputField teleporterIDField;
        public GameObject speedChangerItems;
        public Dropdown speedChangerSpeedDropdown;
        public Checkbox speedChangerChangeMusicSpeedCheckbox;
        public GameObject lightControllerItems;
        public Dropdown lightControllerLightLevelDropdown;
        public TextMeshProUGUI blockTypeText;
        public TextMeshProUGUI positionText;

        private void Start()
        {
            // All groups start visible; the first SetContent hides them and re-enables only the
            // one it needs.
            EnableAllItems();
        }

        public void SetContent(PropertiesType type, BuilderBlock block, Vector3 position)
        {
            // Hiding every group first means the Standard type shows only the two labels.
            DisableAllItems();
            currentBlock = block;

            // Finds the display name by matching the block ID in ResourceManager.BlockTypes.
            blockTypeText.text = ResourceManager.BlockTypes.Where(b => b.id == block.blockID).FirstOrDefault().name;
            positionText.text = position.ToString();

            switch (type)
            {
                case PropertiesType.Teleporter:
                    // A missing key means the value was never written, so the widgets fall back to
                    // their defaults and the ID field to 0.
                    teleporterItems.SetActive(true);
                    // TeleporterType.
                    if (block.data.ContainsKey("TPtype"))
                        teleporterTypeDropdown.SelectedIndex = block.data["TPtype"];
                    else
                        teleporterTypeDropdown.SelectedIndex = teleporterTypeDropdown.DefaultSelectedIndex;
                    // TeleporterID.
                    if (block.data.ContainsKey("TPid"))
                        teleporterIDField.text = block.data["TPid"].ToString();
                    else
                        teleporterIDField.text = "0";
                    break;

                case PropertiesType.SpeedChanger:
                    // SPmusic is stored as 1 or 0 and read back as a bool by comparing it to 1.
                    speedChangerItems.SetActive(true);
                    // SpeedChangeSpeed.
                    if (block.data.ContainsKey("SPspeed"))
                        speedChangerSpeedDropdown.SelectedIndex = block.data["SPspeed"];
                    else
                        speedChangerSpeedDropdown.SelectedIndex = speedChangerSpeedDropdown.DefaultSelectedIndex;
                    // SpeedChangeChangeMusicSpeed.
                    if (block.data.ContainsKey("SPmusic"))
                        speedChangerChangeMusicSpeedCheckbox.Value = block.data["SPmusic"] == 1;
                    else
                        speedChangerChangeMusicSpeedCheckbox.Value = speedChangerChangeMusicSpeedCheckbox.DefaultValue;
                    break;

                case PropertiesType.LightController:
                    lightControllerItems.SetActive(true);
                    // LightControllerLightLevel.
                    if (block.data.ContainsKey("LClevel"))
                        lightControllerLightLevelDropdown.SelectedIndex = block.data["LClevel"];
                    else
                        lightControllerLightLevelDropdown.SelectedIndex = lightControllerLightLevelDropdown.DefaultSelectedIndex;
                    break;
            }
        }

        #region Value change callbacks

        // Teleporter.
        public void UpdateTeleporterType(int selectedIndex)
        {
            // Both guards keep a change event from writing when no block is loaded or when the
            // loaded block is not ID 13, so other blocks never get teleporter keys.
            if (currentBlock == null)
                return;

            if (currentBlock.blockID != 13)
                return;

            // The value is stored as a byte; the indexer and Add branches write the same value for
            // an existing or a new key.
            if (currentBlock.data.ContainsKey("TPtype"))
                currentBlock.data["TPtype"] = (byte)selectedIndex;
            else
                currentBlock.data.Add("TPtype", (byte)selectedIndex);
        }

        public void UpdateTeleporterID(string id)
        {
            if (currentBlock == null)
                return;

            if (currentBlock.blockID != 13)
                return;

            // Non-numbers become 0 and numbers are held to 0 to 100, so 250 gives 100 and abc
            // gives 0. The field is rewritten with the result so it shows what is stored.
            if (int.TryParse(id, out int validatedId))
                validatedId = Mathf.Clamp(validatedId, 0, 100);
            else
                validatedId = 0;
            teleporterIDField.text = validatedId.ToString();

            if (currentBlock.data.ContainsKey("TPid"))
                currentBlock.data["TPid"] = (byte)validatedId;
            else
                currentBlock.data.Add("TPid", (byte)validatedId);
        }

        // Speed changer.
        public void UpdateSpeedChangerSpeed(int selectedIndex)
        {
            if (currentBlock == null)
                return;

            // Only ID 14 blocks accept SPspeed.
            if (currentBlock.blockID != 14)
                return;

            if (currentBlock.data.ContainsKey("SPspeed"))
                currentBlock.data["SPspeed"] = (byte)selectedIndex;
            else
                currentBlock.data.Add("SPspeed", (byte)selectedIndex);
        }

        public void UpdateSpeedChangerChangeMusicSpeed(bool changeMusicSpeed)
        {
            if (currentBlock == null)
                return;

            if (currentBlock.blockID != 14)
                return;

            // The bool is stored as 1 or 0, which SetContent turns back into a bool with == 1.
            if (currentBlock.data.ContainsKey("SPmusic"))
                currentBlock.data["SPmusic"] = changeMusicSpeed ? (byte)1 : (byte)0;
            else
                currentBlock.data.Add("SPmusic", changeMusicSpeed ? (byte)1 : (byte)0);
        }

        // Light controller.
        public void UpdateLightControllerLightLevel(int selectedIndex)
        {
            if (currentBlock == null)
                return;

            // Only ID 16 blocks accept LClevel.
            if (currentBlock.blockID != 16)
                return;

            if (currentBlock.data.ContainsKey("LClevel"))
                currentBlock.data["LClevel"] = (byte)selectedIndex;
            else
                currentBlock.data.Add("LClevel", (byte)selectedIndex);
        }

        #endregion

        private void DisableAllItems()
        {
            ChangeAllItemsState(false);
        }

        private void EnableAllItems()
        {
            ChangeAllItemsState(true);
        }

        /// <summary>
        /// Shared by Start and SetContent; only these three groups are toggled, so the labels stay
        /// visible.
        /// </summary>
        private void ChangeAllItemsState(bool state)
        {
            teleporterItems.SetActive(state);
            speedChangerItems.SetActive(state);
            lightControllerItems.SetActive(state);
        }
    }
}
