// The scenes as the host builds them: only the objects, prefabs and inspector fields that their scripts read,
// with the events wired as the scene wires them. Prefabs sit under an inactive holder, as assets outside the scene.
using System.Collections.Generic;
using TalbeNix.GlassUI;
using TalbeNix.GlassUI.Custom;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using static GamePlayer.Kit;

namespace GamePlayer
{
    public static partial class Scenes
    {
        /// <summary>The project's layers (Tags and Layers settings).</summary>
        public const int NonStationaryLayer = 8, BuildableLayer = 9;

        public static void Register()
        {
            if (SceneManager.BuildList.Count > 0) return;
            LayerMask.Layers["NonStationary"] = NonStationaryLayer;
            LayerMask.Layers["Buildable"] = BuildableLayer;
            SceneManager.BuildList.AddRange(new[] { "Splash", "GlassUI", "Game", "LevelBuilder", "Tutorial" });
            SceneManager.RegisterBuilder("Splash", Splash);
            SceneManager.RegisterBuilder("GlassUI", GlassUI);
            SceneManager.RegisterBuilder("Game", Game);
            RegisterLevelBuilder();
            RegisterTutorial();
        }

        static partial void RegisterLevelBuilder();
        static partial void RegisterTutorial();
        /// <summary>The menu's further pages, each built into one UI root beside the main menu.</summary>
        static partial void WipPage(GameObject root, Popup main, GlassUIManager manager, GlassUIEvents events, Transform prefabs);
        static partial void NewsAndLeaderboard(GameObject root, Popup main, GlassUIManager manager, Transform prefabs);
        static partial void SettingsPage(GameObject root, Popup main, GlassUIManager manager, Transform prefabs);

        /// <summary>Holds a scene's prefabs: inactive, so that nothing in them wakes until it is instantiated.</summary>
        static Transform PrefabHolder() { var holder = Obj("Prefabs (assets)"); holder.SetActive(false); return holder.transform; }

        // The game data are assets: read once from src/Data and shared by every scene's managers object.
        static readonly List<BlockType> BlockTypes = Load<BlockType>("BlockTypes.json", b => { b.mesh = Cube; b.icon = BlankSprite; });
        static readonly List<ThemeScrObj> Themes = Load<ThemeScrObj>("Themes.json", t =>
        {
            t.icon = BlankSprite;
            t.basicMaterialMap = BlankMaterial(t.name); t.basicMaterialMapTransparent = BlankMaterial(t.name + " (transparent)");
            t.advancedMaterialMap = BlankMaterial(t.name + " (advanced)"); t.advancedMaterialMapTransparent = BlankMaterial(t.name + " (advanced, transparent)");
        });
        /// <summary>The project's one render pipeline asset, as Unity's graphics settings hold it for every scene.</summary>
        static readonly UniversalRenderPipelineAsset RenderPipelineAsset = Make<UniversalRenderPipelineAsset>();
        static readonly List<AudioScrObj> Audios = Load<AudioScrObj>("Soundtracks.json", a => { a.music = Clip(a.name); a.winSfx = Clip(a.name + " win"); a.loseSfx = Clip(a.name + " lose"); });

        /// <summary>The managers object that each scene holds: the first one is kept by the project's DontDestroyOnLoad
        /// component, and a later scene's copy destroys itself after its Awake (GlobalManager re-reads the settings).</summary>
        static void Persistent()
        {
            var go = Obj("Managers");
            Add<DontDestroyOnLoad>(go);
            Add<GlobalManager>(go);
            Add<ResourceManager>(go, r => { r.blockTypes = BlockTypes; r.themes = Themes; r.audios = Audios; });
            Add<AudioManager>(go, a =>
            {
                a.uiSource = Add<AudioSource>(Obj("UI Audio", go.transform));
                a.musicSource = Add<AudioSource>(Obj("Music", go.transform));
                a.sfxSource = Add<AudioSource>(Obj("SFX", go.transform));
                a.uiHoverClips = new[] { Clip("hover") };
                a.uiPressClips = new[] { Clip("press") };
                a.gemSfx = Clip("gem");
            });
            Add<RemoteConfigManager>(go);
            Add<AdvertManager>(go);
            Add<DiscordController>(go);
        }

        static void Splash()
        {
            Persistent();
            Text("Splash Text", UI("Splash Canvas", null).transform, "Loading...");
            Add<SplashTransition>(Obj("Splash"), s => s.delay = 1f);
        }

        /// <summary>The scene's GlassUIManager with its blur, render asset and canvas; BlurManager beside it.</summary>
        static GlassUIManager Manager(Canvas canvas, VideoPlayer video)
        {
            var go = Obj("GlassUI Manager");
            Add<BlurManager>(go);
            return Add<GlassUIManager>(go, m =>
            {
                m.canvas = canvas;
                m.blur = Make<KawaseBlur>();
                m.urpAsset = RenderPipelineAsset;
                m.videoPlayer = video;
                m.themeTransitionTime = 10f;
                m.lightColour = new Color(1, 1, 1, 0.6f);
                m.darkColour = new Color(0.1f, 0.1f, 0.1f, 0.6f);
            });
        }

        static (Canvas canvas, GameObject desktop, GameObject mobile) UIRoots(GlassUIManager manager)
        {
            Add<EventSystem>(Obj("EventSystem"));
            var canvasGo = UI("Canvas", null);
            var canvas = Add<Canvas>(canvasGo);
            var scaler = Add<CanvasScaler>(canvasGo);
            var tooltip = UI("Tooltip", canvasGo.transform, 300, 100);
            Add<TooltipObject>(tooltip, t =>
            {
                t.canvasRectTransform = (RectTransform)canvasGo.transform;
                t.rectTransform = (RectTransform)tooltip.transform;
                t.titleText = Text("Title", tooltip.transform);
                t.textText = Text("Text", tooltip.transform);
            });
            var desktop = UI("Desktop UI", canvasGo.transform);
            var mobile = UI("Mobile UI", canvasGo.transform);
            Add<GlassUIBase>(Obj("GlassUI Base"), b => { b.uiMode = GlassUIBase.UIMode.Auto; b.desktopUI = desktop; b.mobileUI = mobile; b.canvasScaler = scaler; });
            return (canvas, desktop, mobile);
        }

        /// <summary>Whether GlassUIBase will pick this UI root on this platform; only its popups take part in closing each other.</summary>
        static bool Live(GameObject root) => root.name.StartsWith(Application.platform == RuntimePlatform.Android ? "Mobile" : "Desktop");

        static BlackoutPopup Blackout(Transform parent)
        {
            var popup = Popup<BlackoutPopup>("Blackout Popup", parent);
            popup.isSingleShowPopup = false;
            popup.fullscreenTintImage = Image("Fullscreen Tint", popup.transform);
            popup.tintImage = Image("Tint", popup.transform);
            popup.yesIcon = popup.noIcon = popup.okIcon = BlankSprite;
            popup.fullscreenAlpha = 0.5f;
            popup.alpha = 0.8f;
            popup.defaultColour = Color.white;
            popup.warningColour = new Color(1f, 0.8f, 0.1f);
            popup.errorColour = new Color(1f, 0.3f, 0.3f);
            popup.titleText = Text("Title", popup.transform);
            popup.contentText = Text("Content", popup.transform);
            popup.buttonOne = Button("Button One", popup.transform, "Ok");
            popup.buttonTwo = Button("Button Two", popup.transform, "No");
            return popup;
        }

        /// <summary>A GlassUI dropdown in the shape its scripts walk: dropdown, list object, viewport, list, items.</summary>
        public static Dropdown Dropdown(string name, Transform parent, Transform prefabs, List<string> options, string playerPrefsKey = "")
        {
            var go = UI(name, parent, 300, 60);
            var dropdown = Add<Dropdown>(go, d => { d.properties = Tween; d.options = options; d.playerPrefsKey = playerPrefsKey; d.saveToPlayerPrefs = playerPrefsKey != ""; });
            dropdown.labelText = Text("Label", go.transform);
            dropdown.chevronIcon = Image("Chevron", go.transform).gameObject;
            dropdown.dropdownObject = UI("Options", go.transform, 300, 300);
            dropdown.listParent = UI("List", UI("Viewport", dropdown.dropdownObject.transform).transform).transform;
            var template = UI("Option", dropdown.listParent, 300, 50);
            Add<DropdownItem>(template, i => { i.properties = Tween; i.checkIcon = Image("Check", template.transform).gameObject; i.labelText = Text("Label", template.transform); });
            dropdown.templateItem = template;
            dropdown.blockerPrefab = UI(name + " Blocker", prefabs);
            return dropdown;
        }

        public static Checkbox Checkbox(string name, Transform parent, string label, string playerPrefsKey = "")
        {
            var go = UI(name, parent, 300, 60);
            return Add<Checkbox>(go, c =>
            {
                c.properties = Tween;
                c.playerPrefsKey = playerPrefsKey;
                c.icon = Image("Check", go.transform).gameObject;
                c.text = Text("Label", go.transform, label).gameObject;
            });
        }

        public static ToggleButton Toggle(string name, Transform parent, int states, string playerPrefsKey = "")
        {
            var go = UI(name, parent, 60, 60);
            return Add<ToggleButton>(go, t =>
            {
                t.properties = Tween;
                t.playerPrefsKey = playerPrefsKey;
                t.saveToPlayerPrefs = playerPrefsKey != "";
                t.icon = Image("Icon", go.transform);
                for (int i = 0; i < states; i++) t.stateIcons.Add(BlankSprite);
            });
        }
    }
}
