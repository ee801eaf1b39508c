/*
 * Implements a dropdown control: a label and chevron that open a list of option rows, each a
 * DropdownItem cloned from a template. Unless options are generated at runtime, Start builds the
 * rows and restores the selection from PlayerPrefs. Start then hides the list and creates the
 * blocker. Clicking toggles the list together with the blocker. Choosing a row sets SelectedIndex,
 * which moves the check icon, updates the label, raises onSelectedItemChanged and can save the
 * index. With runtime options, the caller fills options, then calls Repaint before
 * SelectStoredValue, because the setter indexes the built rows.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace TalbeNix.GlassUI
{
	public class Dropdown : InteractableElement
	{
		public string playerPrefsKey;
		public bool optionsGeneratedAtRuntime;
		public List<string> options;
		[FormerlySerializedAs("defaultSelectedIndex")]
		public int defaultSelectedIndexDesktop = 0;
		public int defaultSelectedIndexMobile = 0;

		/// <summary>
		/// Android and iOS players use the mobile default; every other platform, the editor
		/// included, uses the desktop one.
		/// </summary>
		public int DefaultSelectedIndex
		{
			get
			{
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
				{
					return defaultSelectedIndexMobile;
				}
				return defaultSelectedIndexDesktop;
			}
		}
		public TextMeshProUGUI labelText;
		public GameObject chevronIcon;
		public GameObject dropdownObject;
		public Transform listParent;
		public GameObject templateItem;
		public float iconHoverAmount;
		public float iconDownAmount;
		public float textHoverAmount;
		public float textDownAmount;
		/// <summary>
		/// Resting local Y of the chevron, recorded one frame after Start; the hover and press
		/// offsets are applied relative to it.
		/// </summary>
		private float iconY;
		public GameObject blockerPrefab;
		private GameObject blocker;
		public bool saveToPlayerPrefs = true;
		public DropdownEvent onSelectedItemChanged;
		/// <summary>
		/// Rows built by Repaint, in the same order as options, so items[i] belongs to options[i].
		/// </summary>
		private List<DropdownItem> items = new List<DropdownItem>();
		private int selectedIndex = 0;

		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				// An index past the end, such as a saved 5 with three options, falls back to the
				// platform default by setting the property once more; if the default is out of
				// range too, nothing changes.
				if (value >= options.Count)
				{
					if (DefaultSelectedIndex < options.Count)
					{
						SelectedIndex = DefaultSelectedIndex;
					}
					return;
				}
				selectedIndex = value;
				items.ForEach(i => i.checkIcon.SetActive(false));
				items[value].checkIcon.SetActive(true);
				// Only the text before the first '|' becomes the label: for "Ultra|(slow)" the
				// label reads "Ultra" while its row reads "Ultra (slow)".
				if (options[value].Contains("|"))
				{
					labelText.text = options[value].Substring(0, options[value].IndexOf('|'));
				}
				else
				{
					labelText.text = options[value];
				}

				// Listeners run even when the index did not change, and before the value is saved.
				onSelectedItemChanged.Invoke(value);

				if (saveToPlayerPrefs)
				{
					PlayerPrefs.SetInt(playerPrefsKey, value);
				}
			}
		}

		void Start()
		{
			templateItem.SetActive(false);

			if (!optionsGeneratedAtRuntime)
			{
				Repaint();
				SelectStoredValue(DefaultSelectedIndex);
			}

			dropdownObject.SetActive(false);
			SetupBlocker();
			StartCoroutine(OnLoad());
		}
		IEnumerator OnLoad()
		{
			yield return new WaitForEndOfFrame();
			iconY = chevronIcon.transform.localPosition.y;
		}
		public void SelectStoredValue(int indexIfNotStored)
		{
			// A stored value takes priority over the fallback; a result of -1, whether stored or
			// passed in, leaves the selection as it is.
			int newIndex = PlayerPrefs.GetInt(playerPrefsKey, indexIfNotStored);
			if (newIndex != -1)
			{
				SelectedIndex = newIndex;
			}
		}
		void SetupBlocker()
		{
			// The blocker starts as a hidden child, shifted 50 units down and as tall as the list.
			// EnableBlocker moves it to the root as the last sibling so it draws above the rest,
			// and DisableBlocker moves it back.
			blocker = Instantiate(blockerPrefab, transform);
			blocker.transform.localPosition = new Vector2(blocker.transform.localPosition.x, -50f);
			blocker.GetComponent<RectTransform>().sizeDelta = new Vector2(blocker.GetComponent<RectTransform>().sizeDelta.x, dropdownObject.GetComponent<RectTransform>().sizeDelta.y);
			blocker.SetActive(false);

		}
		void EnableBlocker()
		{
			blocker.transform.SetParent(transform.root);
			blocker.transform.SetAsLastSibling();
			blocker.SetActive(true);
		}
		void DisableBlocker()
		{
			blocker.transform.SetParent(transform);
			blocker.SetActive(false);
		}
		public void Repaint()
		{
			// Counting down to 1 destroys every child except the first. Destroy completes at frame
			// end, so the old rows still exist while the new ones are added.
			for (int i = listParent.childCount - 1; i > 0; i--)
			{
				Destroy(listParent.GetChild(i).gameObject);
			}
			items.Clear();
			for (int i = 0; i < options.Count; i++)
			{
				GameObject dropdownItem = Instantiate(templateItem, listParent);
				DropdownItem item = dropdownItem.GetComponent<DropdownItem>();
				// SelectedIndex still holds the previous selection here, so a rebuilt list keeps
				// its check mark at the same position.
				item.checkIcon.SetActive(SelectedIndex == i);
				item.labelText.text = options[i].Replace('|', ' ');
				item.index = i;
				items.Add(item);
				dropdownItem.SetActive(true);
			}
			// Recollects the manager's themeable elements so any in the new rows are included in
			// later theme repaints.
			GlassUIManager.Instance.UpdateThemeableElementList();
		}

		public void CloseDropdown()
		{
			dropdownObject.SetActive(false);
			DisableBlocker();
		}

		public override void OnClick()
		{
			// The blocker follows the list's state, and closing through a row or CloseDropdown
			// also returns the blocker to this object.
			dropdownObject.SetActive(!dropdownObject.activeSelf);
			blocker.SetActive(dropdownObject.activeSelf);
			if (dropdownObject.activeSelf)
			{
				EnableBlocker();
			}
			else
			{
				DisableBlocker();
			}
		}

		public override void AnimateNormal()
		{
			LeanTween.cancel(chevronIcon, false);
			LeanTween.cancel(labelText.gameObject, false);
			// With animations off, a zero duration snaps the chevron and label straight to their
			// resting pose.
			LeanTween.moveLocalY(chevronIcon, iconY, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase);
			LeanTween.scale(labelText.gameObject, Vector3.one, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase);

		}

		public override void AnimateHover()
		{
			LeanTween.cancel(chevronIcon, false);
			LeanTween.cancel(labelText.gameObject, false);
			LeanTween.moveLocalY(chevronIcon, iconY + iconHoverAmount, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			   .setEase(properties.showEase);
			LeanTween.scale(labelText.gameObject, Vector3.one * textHoverAmount, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase);
		}

		public override void AnimateDown()
		{
			LeanTween.cancel(chevronIcon, false);
			LeanTween.cancel(labelText.gameObject, false);
			// When each press tween completes, it returns to the hover or resting pose, depending
			// on whether the pointer is still over the control.
			LeanTween.moveLocalY(chevronIcon, iconY - iconDownAmount, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase).setOnComplete(() =>
				   {
					   if (mouseIsOver)
					   {
						   AnimateHover();
					   }
					   else
					   {
						   AnimateNormal();
					   }
				   });
			LeanTween.scale(labelText.gameObject, Vector3.one * textDownAmount, GlassUIManager.Instance.Animations ? properties.duration : 0f)
			  .setEase(properties.showEase).setOnComplete(() =>
				   {
					   if (mouseIsOver)
					   {
						   AnimateHover();
					   }
					   else
					   {
						   AnimateNormal();
					   }
				   });
		}

	}
}
