/*
 * Holds app-wide UI settings in a scene singleton: theme, blur transparency, animations on or off,
 * and URP render scale. Awake sizes the blur, collects every ThemeableElement under the canvas and
 * applies the theme and transparency held in GlobalManager. It then repaints all of them
 * instantly. Setting Theme repaints only the elements already collected, so elements created later
 * must be registered through UpdateThemeableElementList.
 */
using System.Collections.Generic;
using System.Linq;
using TalbeNix.GlassUI.Custom;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Video;

namespace TalbeNix.GlassUI
{
	public class GlassUIManager : MonoBehaviour
	{
		public static GlassUIManager Instance;
		public bool Animations { get; set; } = true;
		private List<ThemeableElement> themeableElements;
		private Theme theme;
		private bool transparencyEffects;
		private float renderScale;

		public float themeTransitionTime;
		public Color lightColour;
		public Color darkColour;
		public Canvas canvas;
		public KawaseBlur blur;
		public UniversalRenderPipelineAsset urpAsset;
		public VideoPlayer videoPlayer;
		public List<Popup> singleShowPopups;
		public BlackoutPopup blackoutPopup;

		void Awake()
		{
			//If an instance of this class doesn't exist, set it
			if (Instance == null)
			{
				Instance = this;
			}
			else if (Instance != this)
			{
				//Delete scene-local instances
				Destroy(gameObject);
				// A duplicate destroys itself and skips the setup below, so only the first
				// instance configures the UI.
				return;
			}
			SetBlurDownsampleAmount();
			// The list must exist before the Theme setter below runs, because that setter repaints
			// from it.
			UpdateThemeableElementList();
			Theme = (Theme)GlobalManager.UITheme;
			TransparencyEffects = GlobalManager.UITransparencyEffects;
			RepaintAllThemeables(true);
			LeanTween.reset();
		}

		private void SetBlurDownsampleAmount()
		{
			if (blur == null)
			{
				return;
			}
			int screenWidth = Screen.currentResolution.width;
			int screenHeight = Screen.currentResolution.height;
			// The shorter screen side picks the downsample: 1920x1080 gives 1080, above 720, so 4;
			// 1280x720 gives exactly 720, so 3.
			if (Mathf.Min(screenWidth, screenHeight) > 720)
			{
				blur.settings.downsample = 4;
			}
			else
			{
				blur.settings.downsample = 3;
			}

			blur.Create();
		}

		public Theme Theme
		{
			get { return theme; }
			set
			{
				this.theme = value;
				RepaintAllThemeables();
			}
		}
		public bool TransparencyEffects
		{
			get { return transparencyEffects; }
			set
			{
				if (blur != null)
				{
					blur.SetActive(value);
				}
				transparencyEffects = value;

			}
		}
		public float RenderScale
		{
			get { return renderScale; }
			set
			{
				renderScale = value;
				urpAsset.renderScale = renderScale;
			}
		}
		public void CloseAllSingleShowPopups(params Showable[] except)
		{
			singleShowPopups.ForEach(p =>
			{
				// Popups in except are skipped, and a popup whose Hide throws is logged while the
				// rest are still hidden.
				if (!except.Contains(p))
				{
					try
					{
						p.Hide();
					}
					catch (System.Exception e)
					{
						print($"Could not hide {p.gameObject.name} due to : {e}");
					}
				}
			});
		}

		public void UpdateThemeableElementList()
		{
			// Inactive children are included too, so hidden panels are also repainted on theme
			// changes.
			themeableElements = canvas.GetComponentsInChildren<ThemeableElement>(true).ToList();
		}
		public void RepaintAllThemeables(bool instant = false)
		{
			themeableElements.ForEach(t => t.Repaint(instant));
		}

		#region " External Calls "
		public void SetDarkTheme(bool isOn)
		{
			Theme = isOn ? Theme.Dark : Theme.Light;
		}
		public void SetTransparencyEffects(bool isOn)
		{
			TransparencyEffects = isOn;
		}
		public void SetAnimations(bool isOn)
		{
			Animations = isOn;
		}
		public void SetRenderScale(float value)
		{
			RenderScale = value;

		}
		#endregion


	}
}
