/*
 * Drives the menu's settings page, its widgets and the tutorial scene through Host, reading
 * results from the widgets, PlayerPrefs and GlobalManager. Each SettingsTests case resets Host and
 * marks the UI mode uninitialised, so the next menu load picks desktop or mobile again.
 * OpenSettings clicks through to a section, SetSlider points the mouse at a screen x and clicks,
 * and Key presses and releases over two frames. A restart is modelled by resetting Engine and
 * SceneManager while keeping PlayerPrefs, so values saved in the menu are read back on the next
 * load. TutorialTests walks the tutorial's popups, triggers, retry point and end screens.
 */
using System;
using System.Linq;
using GamePlayer;
using TalbeNix.GlassUI;
using TalbeNix.GlassUI.Custom;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Slider = TalbeNix.GlassUI.Slider;

/// <summary>The menu's settings page and the GlassUI widgets it is made of, as the player builds and joins them.</summary>
public class SettingsTests : IDisposable
{
    public SettingsTests()
    {
        Host.Reset();
        // LoadedUIMode is static; without this a mode chosen earlier, such as Mobile, would carry
        // into the next load.
        GlassUIBase.LoadedUIMode = GlassUIBase.UIMode.Uninitialised;
    }

    /// <summary>
    /// Puts back the platform that AndroidGetsTheMobileUiWithTheMobileDefaults changes.
    /// </summary>
    public void Dispose() => Application.platform = RuntimePlatform.LinuxPlayer;

    internal static void OpenSettings(string section = null)
    {
        // Each half-second run lets a popup finish showing before the next click lands on it.
        Host.Load("GlassUI");
        Host.Run(0.5f);
        UserView.Click("Settings");
        Host.Run(0.5f);
        if (section != null) { UserView.Click(section); Host.Run(0.5f); }
    }

    /// <summary>Points at screen x on the slider's bar (460..1460) and clicks it.</summary>
    static void SetSlider(string name, float x)
    {
        // The bar runs from x 460 to 1460, so the fill is (x - 460) / 1000: x 760 gives 0.3 and x
        // 1210 gives 0.75.
        InputControls.MoveMouse(x, 540);
        UserView.Click(name);
    }

    /// <summary>
    /// Press and release fall in separate frames so the input is seen as one full key press.
    /// </summary>
    static void Key(string control) { InputControls.Press(control); Host.Step(); InputControls.Release(control); Host.Step(); }

    static Popup PopupNamed(string name) => Host.Find<Popup>(name);

    [Fact]
    public void SettingsChangedInTheMenuAreKeptAndReadByGlobalManagerOnTheNextStart()
    {
        OpenSettings();
        // The theme changes on the click itself, with no frames run.
        UserView.Click("Dark theme");
        Assert.Equal(Theme.Dark, GlassUIManager.Instance.Theme);
        UserView.Click("Sound");
        Host.Run(0.5f);
        SetSlider("Music volume", 760);
        // x 760 gives fill 0.3, and music volume maps one to one, so the volume is 0.3.
        Assert.Equal(0.3f, AudioManager.Instance.musicSource.volume, 3);
        UserView.Click("Controls");
        Host.Run(0.5f);
        // x 1210 gives fill 0.75; with a sensitivity range of 0 to 2 (1.8 at fill 0.9 below) this
        // is 1.5.
        SetSlider("Sensitivity", 1210);

        // The next start: everything rebuilt, GlobalManager's fields as a new process has them.
        Engine.Reset();
        // PlayerPrefs is not cleared here, so the saved settings survive the restart.
        SceneManager.Reset();
        (GlobalManager.PlayerSensitivity, GlobalManager.UITheme) = (0, GlobalManager.uiTheme.Light);
        // Loading the tutorial must read the saved values back into GlobalManager and the UI.
        Host.Load("Tutorial");
        Host.Step();
        Assert.Equal(1.5f, GlobalManager.PlayerSensitivity, 3);
        Assert.Equal(GlobalManager.uiTheme.Dark, GlobalManager.UITheme);
        Assert.Equal(Theme.Dark, GlassUIManager.Instance.Theme);
        Assert.Equal(0.3f, AudioManager.Instance.musicSource.volume, 3);
        var player = Host.Find<Player>();
        // Holding "d" for 0.3 seconds at sensitivity 1.5 must steer the runner past x 1.
        InputControls.Press("d");
        Host.Run(0.3f);
        InputControls.Release("d");
        Assert.True(player.transform.position.x > 1, $"steered to {player.transform.position}");
    }

    [Fact]
    public void EachLevelsPageKeepsItsOwnSortAndFilters()
    {
        Host.Load("GlassUI");
        Host.Run(0.5f);
        T Widget<T>(string page, string name) where T : Component => Host.Find<LevelBrowser>(page).transform.Find(name).GetComponent<T>();
        // Only the WIP page's Reverse box is ticked; after the restart it must stay ticked while
        // the Levels page keeps its defaults.
        Widget<Checkbox>("WIP Levels Page", "Reverse").OnClick();

        Engine.Reset();
        SceneManager.Reset();
        Host.Load("GlassUI");
        Host.Run(0.5f);
        Assert.True(Widget<Checkbox>("WIP Levels Page", "Reverse").Value);
        Assert.Equal((0, false, false), (Widget<Dropdown>("Levels Page", "Sort").SelectedIndex,
            Widget<Checkbox>("Levels Page", "Reverse").Value, Widget<Checkbox>("Levels Page", "Mobile Friendly Only").Value));
    }

    [Fact]
    public void TheTutorialPlaysAtTheSettingsSavedInTheMenu()
    {
        OpenSettings("Controls");
        // x 1360 gives fill 0.9, which at a range of 0 to 2 is 1.8.
        SetSlider("Sensitivity", 1360);
        // The tutorial loads straight from the menu with no restart, so the value must already be
        // in GlobalManager.
        SceneManager.LoadSceneAsync("Tutorial");
        Host.Run(0.2f);
        Assert.Equal(1.8f, GlobalManager.PlayerSensitivity, 3);
    }

    [Fact]
    public void DarkThemeRepaintsThemeableImagesAndTextsAndTheOppositeModeTheOtherWay()
    {
        OpenSettings();
        var manager = GlassUIManager.Instance;
        var page = PopupNamed("Settings Page").transform;
        var background = page.Find("Background").GetComponent<Image>();
        var title = page.Find("Title").GetComponent<TextMeshProUGUI>();
        // In light mode the background takes the light colour and the text the dark one; dark mode
        // swaps them.
        Assert.Equal((manager.lightColour, manager.darkColour), (background.color, title.color));

        UserView.Click("Dark theme");
        // The long run lets the colour transition finish.
        Host.Run(20);
        Assert.Equal((manager.darkColour, manager.lightColour), (background.color, title.color));
        // Dark mode is saved to PlayerPrefs as 1 under "UITheme".
        Assert.Equal(1, PlayerPrefs.GetInt("UITheme"));

        // With time stopped, switching back must still repaint, so the transition cannot depend on
        // scaled time.
        Time.timeScale = 0;   // as a pause does
        UserView.Click("Dark theme");
        Host.Run(20);
        Assert.Equal((manager.lightColour, manager.darkColour), (background.color, title.color));
    }

    [Fact]
    public void DropdownLabelsDefaultStoredAndOutOfRangeIndex()
    {
        // A stored index past the end of the list must fall back to the default, here index 1
        // (FXAA), and the fallback is written back.
        PlayerPrefs.SetInt("AntialiasingType", 9);
        OpenSettings("Video");
        var dropdown = Host.Find<Dropdown>("Antialiasing Dropdown");
        Assert.Equal((1, "FXAA", 1), (dropdown.SelectedIndex, dropdown.labelText.text, PlayerPrefs.GetInt("AntialiasingType")));

        UserView.Click("Antialiasing");
        Host.Run(0.3f);
        // The list shows full labels, while the closed dropdown shows the short name.
        Assert.Contains("SMAA High (subpixel, best)", dropdown.listParent.GetComponentsInChildren<DropdownItem>().Select(i => i.labelText.text));
        UserView.Click("SMAA High");
        // Choosing an item sets the index and short label and closes the list.
        Assert.Equal((3, "SMAA High", false), (dropdown.SelectedIndex, dropdown.labelText.text, dropdown.dropdownObject.activeSelf));

        OpenSettings("Video");
        dropdown = Host.Find<Dropdown>("Antialiasing Dropdown");
        Assert.Equal(3, dropdown.SelectedIndex);
        // Setting index 9 after changing the default leaves the index and label as they were.
        dropdown.defaultSelectedIndexDesktop = 9;
        dropdown.SelectedIndex = 9;
        Assert.Equal((3, "SMAA High"), (dropdown.SelectedIndex, dropdown.labelText.text));
    }

    [Fact]
    public void SliderMapsItsRangeToTheFillAndBack()
    {
        // A stored 1.25 shows as fill 0.75 on a 0.5 to 1.5 range and is applied to the URP asset
        // on load.
        PlayerPrefs.SetFloat("RenderScale", 1.25f);
        OpenSettings();
        var slider = Host.Find<Slider>("Render scale Slider");
        var urp = GlassUIManager.Instance.urpAsset;
        Assert.Equal((0.75f, 1.25f), (slider.fillImage.fillAmount, urp.renderScale));

        // x 560 gives fill 0.1, which is 0.5 + 0.1 × 1.0 = 0.6, saved to PlayerPrefs and applied
        // to the URP asset.
        SetSlider("Render scale", 560);
        Assert.Equal(0.1f, slider.fillImage.fillAmount, 3);
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("RenderScale"), 3);
        Assert.Equal(0.6f, urp.renderScale, 3);
        // Points outside the bar clamp: x 100 gives the minimum 0.5 and x 1900 the maximum 1.5.
        SetSlider("Render scale", 100);
        Assert.Equal(0.5f, slider.Value, 3);
        SetSlider("Render scale", 1900);
        Assert.Equal(1.5f, slider.Value, 3);
    }

    [Fact]
    public void TabShiftTabAndEnterWalkTheNavigationalElements()
    {
        OpenSettings();
        // A page is taken as shown when it is anchored at the origin.
        bool Shown(string page) => Host.Find<Page>(page + " Page").GetComponent<RectTransform>().anchoredPosition == Vector2.zero;
        // Two tabs from the start reach the Controls button, and enter opens its page.
        Key("tab");
        Key("tab");
        Key("enter");
        Host.Run(0.5f);
        Assert.True(Shown("Controls") && !Shown("General"));

        // Shift is held across the whole Key call so the tab goes backwards, one element back to
        // Sound.
        InputControls.Press("leftShift");
        Key("tab");
        InputControls.Release("leftShift");
        Key("enter");
        Host.Run(0.5f);
        Assert.True(Shown("Sound") && !Shown("Controls"));

        for (int i = 0; i < 5; i++) Key("tab");   // past the last element it stays there: Back
        Key("enter");
        Host.Run(0.5f);
        // Back returns to the Main Menu and hides the Settings page.
        Assert.Equal((State.Shown, State.Hidden), (PopupNamed("Main Menu").currentState, PopupNamed("Settings Page").currentState));
    }

    [Fact]
    public void ASingleShowPopupClosesTheOthers()
    {
        Host.Load("GlassUI");
        Host.Run(0.5f);
        UserView.Click("Levels");
        Host.Run(0.5f);
        // Showing one popup while the Levels page is up must hide both the Main Menu and the
        // Levels page.
        PopupNamed("Settings Page").Show();
        Host.Run(0.5f);
        Assert.Equal(new[] { State.Hidden, State.Hidden, State.Shown },
            new[] { "Main Menu", "Levels Page", "Settings Page" }.Select(n => PopupNamed(n).currentState));
    }

    [Fact]
    public void AndroidGetsTheMobileUiWithTheMobileDefaults()
    {
        Application.platform = RuntimePlatform.Android;
        OpenSettings("Video");
        Assert.Equal(GlassUIBase.UIMode.Mobile, GlassUIBase.LoadedUIMode);
        // The mobile UI object is the one built, and its defaults turn reduced graphics on, motion
        // blur off and the dropdown to index 0, with no advanced shaders checkbox and a render
        // scale of 0.75.
        Assert.Equal("Mobile UI", Host.Find<GlassUIEvents>().name);
        Assert.Equal((true, false, 0), (Host.Find<Checkbox>("Reduced graphics Checkbox").Value, Host.Find<Checkbox>("Motion blur Checkbox").Value, Host.Find<Dropdown>().SelectedIndex));
        Assert.Null(Host.Find<Checkbox>("Advanced shaders Checkbox"));
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("RenderScale"));
    }
}

/// <summary>The tutorial scene: its course of segments, popup, checkpoints and end screens.</summary>
public class TutorialTests
{
    /// <summary>
    /// No shared state to clean up, so a Host reset is all each case needs.
    /// </summary>
    public TutorialTests() => Host.Reset();

    static Popup Popup(string name) => Host.Find<Popup>(name);

    [Fact]
    public void TheCourseShowsEachSegmentInTurnAndEndsOnTheWinScreenWithAWayBackToTheMenu()
    {
        Host.Load("Tutorial");
        var titles = new System.Collections.Generic.List<string>();
        var popup = Popup("Tutorial Popup");
        var win = Popup("Win Screen");
        // Collects each popup title in turn; the break covers the win screen showing while the
        // popup waits, so the loop never clicks Continue on a hidden popup.
        while (win.currentState != State.Shown)
        {
            Host.RunUntil(() => popup.currentState == State.Shown || win.currentState == State.Shown);
            if (popup.currentState != State.Shown) break;
            titles.Add(Host.Find<TutorialEvents>().tutorialPopupTitle.text);
            // The short run lets the popup finish showing before Continue is clicked.
            Host.Run(0.3f);
            UserView.Click("Continue");
        }
        Host.RunUntil(() => win.currentState == State.Shown);
        // Titles must match the tutorial's segments, in order and with none skipped.
        Assert.Equal(Scenes.TutorialSegments.Select(s => s.title), titles);

        Host.Run(0.3f);
        UserView.Click("Back to menu");
        // Back to menu returns to the menu scene with the Levels page shown; Popup returns null
        // until that page exists, hence the ?. check.
        Host.RunUntil(() => SceneManager.GetActiveScene().name == "GlassUI" && Popup("Levels Page")?.currentState == State.Shown);
    }

    [Fact]
    public void ATriggerShowsItsSegmentSetsTheRetryPointAndSpeedAndEarlierSegmentsAreIgnored()
    {
        Host.Load("Tutorial");
        Host.Step();
        var player = Host.Find<Player>();
        var events = Host.Find<TutorialEvents>();
        var popup = Popup("Tutorial Popup");
        // Moves the runner to a z and runs a few frames so the trigger there can fire.
        void RunFrom(float z) { player.transform.position = new Vector3(0, 0, z); Host.Run(0.2f); }

        RunFrom(163);
        // z 163 hits the Speed segment, index 3: time stops while the popup shows, the retry point
        // moves to z 160 and the music pitch rises to 1.25.
        Assert.Equal((State.Shown, "Speed", 0f), (popup.currentState, events.tutorialPopupTitle.text, Time.timeScale));
        Assert.Equal(Scenes.TutorialSegments[3].desktop, events.tutorialPopupText.text);
        Assert.Equal(new Vector3(0, 0, 160), player.startPosition);
        Assert.Equal(1.25f, AudioManager.Instance.musicSource.pitch, 3);
        UserView.Click("Continue");
        // Continue restarts time at once.
        Assert.Equal(1f, Time.timeScale);

        Host.Run(0.5f);
        // z 43 is an earlier segment: its trigger is ignored, so no popup shows and the retry
        // point stays at z 160.
        RunFrom(43);
        Assert.Equal((State.Hidden, "Speed", new Vector3(0, 0, 160)), (popup.currentState, events.tutorialPopupTitle.text, player.startPosition));

        player.InduceKill();
        Host.RunUntil(() => Popup("Fail Screen").currentState == State.Shown);
        Host.Run(0.3f);
        // Retrying starts the runner from z 160, so it meets the Speed trigger at z 163 again and
        // the popup shows.
        UserView.Click("Retry");
        Host.RunUntil(() => popup.currentState == State.Shown);
        Assert.Equal("Speed", events.tutorialPopupTitle.text);
        Assert.InRange(player.transform.position.z, 160, 165);
    }
}
