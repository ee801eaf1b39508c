/*
 * Drives the game end to end through Host: each PlayTests case starts from Host.Reset and a new
 * ServerProcess seeded with sample data, then loads scenes, clicks through UserView and steps
 * frames until the expected state shows. Level cases go through Play, which writes a Level into
 * the downloaded-levels folder and sets Generator's static fields before the Game scene loads, so
 * that configuration must come first. OnlineManagerRequestTests answers requests from an
 * in-process HttpListener instead: a background loop stores the last posted form in received and
 * replies with whatever reply holds. Dispose puts the platform back and ends the server so later
 * cases start clean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GamePlayer;
using TalbeNix.GlassUI;
using TalbeNix.GlassUI.Custom;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Starting the game, browsing the server's levels and playing one, as the player joins the scripts.</summary>
public class PlayTests : IDisposable
{
    /// <summary>
    /// Owned by one test instance; its constructor points the game at the server's URL, and Dispose
    /// stops it.
    /// </summary>
    readonly ServerProcess server;

    public PlayTests()
    {
        // Reset comes first so the case starts signed out, with empty preferences and data folder,
        // before the server is started and the game is pointed at it.
        Host.Reset();
        server = new ServerProcess(ServerProcess.SampleData);
    }

    /// <summary>
    /// Application.platform is static, so a case that sets Android would otherwise leak the mobile
    /// path into the next case.
    /// </summary>
    public void Dispose() { Application.platform = RuntimePlatform.LinuxPlayer; server.Dispose(); }

    /// <summary>
    /// Text of every active TextMeshProUGUI in Engine.AllObjects order; objects without that
    /// component are skipped.
    /// </summary>
    static List<string> Texts() => Engine.AllObjects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<TextMeshProUGUI>()).Where(t => t != null).Select(t => t.text).ToList();

    /// <summary>
    /// The half-second run lets the menu settle before the click; the wait for two rows matches the
    /// two levels in the sample data, "The Wall" and "Side Steps", and also waits for the loading
    /// overlay to hide.
    /// </summary>
    static LevelBrowser OpenLevels()
    {
        Host.Load("GlassUI");
        Host.Run(0.5f);
        UserView.Click("Levels");
        var browser = Host.Find<LevelBrowser>();
        Host.RunUntil(() => browser.list.childCount == 2 && !browser.loadingOverlay.activeSelf);
        return browser;
    }

    static List<string> Listed(LevelBrowser browser) =>
        browser.list.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<LevelBrowserItem>().levelNameText.text).ToList();

    [Fact]
    public void BrowserMergesServerRowsWithLocalDatabaseAndDownloadsTheChosenLevelBeforeLoadingGame()
    {
        // Level 1 is on the server and level 99 is not; the browser is expected to drop 99 from
        // this database once the server's rows arrive.
        DataStructures.SerializeDownloadedLevels(new DownloadedLevelDatabase { levels = new List<BrowserLevel> {
            new BrowserLevel { id = 1, name = "Side Steps", username = "maker" }, new BrowserLevel { id = 99, name = "Gone", username = "x" } } }, GlobalManager.DownloadedLevelsDB);
        // Copies the server's file for level 1 so that level counts as downloaded locally; The
        // Wall (id 2) has no local file yet.
        File.WriteAllBytes(Path.Combine(GlobalManager.DownloadedLevelsPath, "1.level"), File.ReadAllBytes(Path.Combine(server.Data, "levels", "1.level")));

        var browser = OpenLevels();
        Assert.Equal(new[] { "The Wall", "Side Steps" }, Listed(browser));
        var items = browser.list.Cast<Transform>().Select(t => t.GetComponent<LevelBrowserItem>()).ToList();
        // Only Side Steps, the second row, shows the downloaded icon.
        Assert.Equal(new[] { false, true }, items.Select(i => i.downloadedIcon.activeSelf));
        Assert.Equal(new[] { 1 }, DataStructures.DeserializeDownloadedLevels(GlobalManager.DownloadedLevelsDB).levels.Select(l => l.id));

        // Clicking a row that is not downloaded must fetch 2.level and record it before the Game
        // scene opens.
        UserView.Click("The Wall");
        Host.RunUntil(() => SceneManager.GetActiveScene().name == "Game");
        Assert.True(File.Exists(Path.Combine(GlobalManager.DownloadedLevelsPath, "2.level")));
        Assert.Equal(new[] { 1, 2 }, DataStructures.DeserializeDownloadedLevels(GlobalManager.DownloadedLevelsDB).levels.Select(l => l.id).OrderBy(i => i));
        // The chosen row's id and engine are handed to Generator: The Wall is level 2, played with
        // the Indev engine.
        Assert.Equal((2, LevelSerializationEngine.Indev), (Generator.CurrentLevelID, Generator.Engine));
    }

    [Fact]
    public void ServerErrorShowsTheBlackoutPopup()
    {
        // Nothing listens on port 9 here, so the request fails; -1000 is the code OnlineManager
        // reports when the server can't be reached, as ReplyIsSplitAtTheFirstColon shows.
        GamePlayer.Program.PointServerAt("http://127.0.0.1:9");
        Host.Load("GlassUI");
        Host.Run(0.5f);
        UserView.Click("Levels");
        var popup = GlassUIManager.Instance.blackoutPopup;
        Host.RunUntil(() => popup.currentState == State.Shown);
        Assert.Equal("Server Error", popup.titleText.text);
        Assert.Contains("-1000", popup.contentText.text);
        // The error popup offers a single button, and the loading overlay must be hidden so the
        // page is not left blocked.
        Assert.False(popup.buttonTwo.gameObject.activeSelf);
        Assert.False(Host.Find<LevelBrowser>("Levels Page").loadingOverlay.activeSelf);

        // The same failure on the My Levels page ("WIP Levels Page") shows its own message
        // mentioning your levels.
        Host.Load("GlassUI");
        Host.Run(0.5f);
        UserView.Click("My Levels");
        popup = GlassUIManager.Instance.blackoutPopup;
        Host.RunUntil(() => popup.currentState == State.Shown && popup.contentText.text.Contains("your levels"));
        Assert.False(Host.Find<LevelBrowser>("WIP Levels Page").loadingOverlay.activeSelf);
    }

    [Fact]
    public void ADatabaseWithoutAListStillListsAndAFailedDownloadShowsAnErrorAndRecordsNothing()
    {
        // A database serialized without setting levels; the browser must still list the server
        // rows and must not fail on it.
        DataStructures.SerializeDownloadedLevels(new DownloadedLevelDatabase(), GlobalManager.DownloadedLevelsDB);
        var browser = OpenLevels();
        Assert.Equal(new[] { "The Wall", "Side Steps" }, Listed(browser));

        // Removing The Wall's file on the server makes its download fail.
        File.Delete(Path.Combine(server.Data, "levels", "2.level"));
        UserView.Click("The Wall");
        var popup = GlassUIManager.Instance.blackoutPopup;
        Host.RunUntil(() => popup.currentState == State.Shown);
        // The extra half second checks that no Game scene load follows the error: the menu stays
        // active and the database stays empty.
        Host.Run(0.5f);
        Assert.Equal(("Download Error", "GlassUI"), (popup.titleText.text, SceneManager.GetActiveScene().name));
        Assert.Empty(DataStructures.DeserializeDownloadedLevels(GlobalManager.DownloadedLevelsDB).levels);
    }

    [Fact]
    public void FilterSortAndSearch()
    {
        var browser = OpenLevels();
        // Sort index 1 orders by difficulty ascending, so Side Steps (2) comes before The Wall
        // (3); each Update call only takes effect after FilterLevels.
        browser.UpdateLevelFilterSortBy(1); // difficulty: Side Steps 2, The Wall 3
        browser.FilterLevels();
        Assert.Equal(new[] { "Side Steps", "The Wall" }, Listed(browser));
        browser.UpdateLevelFilterReverse(true);
        browser.FilterLevels();
        Assert.Equal(new[] { "The Wall", "Side Steps" }, Listed(browser));
        browser.UpdateLevelFilterSearchQuery("RUNNER"); // matches the author too
        browser.FilterLevels();
        Assert.Equal(new[] { "The Wall" }, Listed(browser));
        // The counter reads shown over total: one of the two levels matches the search.
        Assert.Equal("1 / 2 levels", browser.filterResultsText.text);
        browser.UpdateLevelFilterSearchQuery("");
        // Clearing the query before the mobile filter leaves only the mobile-friendly level, Side
        // Steps.
        browser.UpdateLevelFilterMobileFriendlyOnly(true);
        browser.FilterLevels();
        Assert.Equal(new[] { "Side Steps" }, Listed(browser));
    }

    static Player Play(int levelId, LevelSerializationEngine engine, Level level = null)
    {
        // With a level given, it is written as "<id>.level"; without one, a file already copied
        // into the folder is used, as FinishedLevelPostsGamePlayedWithItsGems does.
        Directory.CreateDirectory(GlobalManager.DownloadedLevelsPath);
        var path = Path.Combine(GlobalManager.DownloadedLevelsPath, levelId + ".level");
        if (level != null) DataStructures.SerializeLevel(level, path);
        // Generator's statics are read when the Game scene loads, so they are all set before
        // Host.Load; OnExit sends the player back to the menu scene.
        Generator.IsEditorPreview = false;
        Generator.CurrentLevelID = levelId;
        Generator.Engine = engine;
        Generator.OnExit = () => SceneManager.LoadSceneAsync("GlassUI");
        Host.Load("Game");
        Host.Step();
        return Host.Find<Player>();
    }

    [Fact]
    public void GeneratedLevelHoldsChunksUnmergeablesWithBehavioursAndGemsOnlyWhenLoggedIn()
    {
        // Two plain blocks (id 0) at z 5 and z 25, plus a teleporter, a speed changer and a light
        // controller, each with its settings in the tile data.
        var level = new Level { theme = 0, audioStyle = 0, length = 40, jumping = true, tiles = new[] {
            new LevelTile(0, 3, 0, 5, null), new LevelTile(0, 4, 0, 25, null),
            new LevelTile(13, 2, 0, 10, new Dictionary<string, byte> { ["TPid"] = 4, ["TPtype"] = 1 }),
            new LevelTile(14, -2, 0, 12, new Dictionary<string, byte> { ["SPspeed"] = 4 }),
            new LevelTile(16, -3, 0, 14, new Dictionary<string, byte> { ["LClevel"] = 0 }) } };
        Play(5, LevelSerializationEngine.Lightning, level);
        var generator = Host.Find<Generator>();
        var chunks = generator.GetComponent<ChunkUpdater>().chunks;
        // The two plain blocks merge into separate chunks, numbered 1 and 3, and a chunk carries a
        // MeshCollider.
        Assert.Equal(new[] { (0, 1), (0, 3) }, chunks.Select(c => ((int)c.blockID, c.chunkNumber)));
        Assert.True(chunks[0].gameObject.GetComponent<MeshCollider>() != null);
        // Tile data maps onto behaviours: TPid 4 and TPtype 1 give exit teleporter 4, SPspeed 4
        // gives VeryFast, LClevel 0 gives Dim.
        Assert.Equal(4, Host.Find<Teleporter>().teleporterID);
        Assert.Equal(Teleporter.TeleporterType.Exit, Host.Find<Teleporter>().teleporterType);
        Assert.Equal(Speed.VeryFast, Host.Find<SpeedChanger>().speed);
        Assert.Equal(LightLevel.Dim, Host.Find<LightController>().lightLevel);
        Assert.True(Host.Find<Teleporter>().GetComponent<BoxCollider>().isTrigger);
        // Signed out, the level gets no gems; the replay below signs in and expects some.
        Assert.Equal(0, generator.gemParent.childCount);

        // Reset clears every object and the data folder, so Play writes the level again.
        Host.Reset();
        GlobalManager.UserID = 7;
        GlobalManager.IsLoggedIn = true;
        Play(5, LevelSerializationEngine.Lightning, level);
        Assert.NotEqual(0, Host.Find<Generator>().gemParent.childCount);
    }

    [Fact]
    public void KillBlockFailsAndFinishCompletesEachOnce()
    {
        // The counters are shared by both runs, so the second assertion (1, 1) also proves the
        // kill-block run failed once and no more.
        int fails = 0, wins = 0;
        // A kill block (id 12) straight ahead at z 15 in a 40-long level with jumping off.
        var wall = new Level { theme = 1, audioStyle = 1, length = 40, jumping = false, tiles = new[] { new LevelTile(12, 0, 0, 15, null) } };
        Play(6, LevelSerializationEngine.Lightning, wall);
        var events = Host.Find<GameEvents>();
        events.onFail.AddListener(() => fails++);
        events.onWin.AddListener(() => wins++);
        Host.Run(4);
        Assert.Equal((1, 0), (fails, wins));

        Host.Reset();
        // An empty 40-long level: the runner must reach the finish and win once, ending past z 45.
        Play(6, LevelSerializationEngine.Lightning, new Level { theme = 0, length = 40, jumping = true, tiles = new LevelTile[0] });
        events = Host.Find<GameEvents>();
        events.onFail.AddListener(() => fails++);
        events.onWin.AddListener(() => wins++);
        Host.Run(5);
        Assert.Equal((1, 1), (fails, wins));
        Assert.True(Host.Find<Player>().transform.position.z > 45);
    }

    /// <summary>
    /// Builds the tile data from key-value pairs; with no pairs it gives an empty dictionary rather
    /// than null, and a repeated key makes ToDictionary throw.
    /// </summary>
    static LevelTile Tile(byte id, sbyte x, byte y, short z, params (string key, byte value)[] data) => new LevelTile(id, x, y, z, data.ToDictionary(d => d.key, d => d.value));

    [Fact]
    public void RunnerMeetsEachLevelBlockAndFeelsItsEffect()
    {
        int fails = 0;
        // First run: a speed changer at z 0, a light controller at z 3, an entry teleporter at z 6
        // paired by TPid 1 with an exit at z 40, then a crusher over a stopper block.
        var player = Play(7, LevelSerializationEngine.Lightning, new Level { length = 100, tiles = new[] {
            Tile(14, 0, 0, 0, ("SPspeed", 0)), Tile(16, 0, 0, 3, ("LClevel", 0)),
            Tile(13, 0, 0, 6, ("TPid", 1), ("TPtype", 0)), Tile(13, 0, 0, 40, ("TPid", 1), ("TPtype", 1)),
            Tile(3, 0, 2, 45), Tile(0, 0, 0, 46) } });      // a crusher above the runner, stopped by a block
        Host.Find<GameEvents>().onFail.AddListener(() => fails++);
        Host.RunUntil(() => player.transform.position.z > 4);
        // SPspeed 0 is very slow: 600 × fixedDeltaTime of 0.02 gives a velocity of 12 along z.
        Assert.Equal(12, player.GetComponent<Rigidbody>().velocity.z, 3);     // very slow: 600 * fixedDeltaTime
        Assert.Equal(0.15f, EnvironmentManager.Instance.light.intensity);      // dim
        Host.RunUntil(() => player.transform.position.z > 7);
        // Passing z 7 means the entry teleporter at z 6 has fired, so the runner is already past
        // the exit at z 40.
        Assert.True(player.transform.position.z > 39);
        Host.Run(3);
        Assert.Equal(1, fails);

        Host.Reset();
        // Second run: a gravity block (id 7) at z 13 turns gravity upward, and the runner is held
        // by the block above; fails reaches 2 and gravity ends at +9.81.
        Play(7, LevelSerializationEngine.Lightning, new Level { length = 100, tiles = new[] {
            Tile(7, 0, 0, 13), Tile(2, -5, 0, 14), Tile(0, 0, 1, 14), Tile(0, 0, 0, 15) } });   // a block above and ahead holds the runner
        Host.Find<GameEvents>().onFail.AddListener(() => fails++);
        Host.Run(3);
        Assert.Equal((2, new Vector3(0, 9.81f, 0)), (fails, Physics.gravity));
    }

    [Fact]
    public void AJumpUnderInvertedGravityReachesTheHeightOfANormalOne()
    {
        // A ceiling of 160 blocks at height 6 covers the whole stretch the runner reaches,
        // including past the gravity block at z 60.
        var ceiling = Enumerable.Range(0, 160).Select(z => Tile(0, 0, 6, (short)z));    // the runner rests under it once gravity turns
        var player = Play(9, LevelSerializationEngine.Lightning, new Level { length = 200, jumping = true,
            tiles = ceiling.Append(Tile(7, 0, 0, 60)).ToArray() });
        float Jump()
        {
            // The jump height is the largest distance from the resting height over 90 frames,
            // taken as an absolute value so up and down jumps compare equally.
            float rest = player.transform.position.y, furthest = 0;
            UnityEngine.InputSystem.InputControls.Press("space");
            // Holding space for 0.03 seconds is two frames, since both 0 and 1/60 are below 0.03.
            Host.Run(0.03f);
            UnityEngine.InputSystem.InputControls.Release("space");
            for (int i = 0; i < 90; i++) { Host.Step(); furthest = Mathf.Max(furthest, Mathf.Abs(player.transform.position.y - rest)); }
            return furthest;
        }
        // The short run lets the runner settle on the floor before the first jump is measured.
        Host.Run(0.2f);
        float normal = Jump();
        // Past z 95 the gravity block at z 60 has fired and the runner rests under the ceiling.
        Host.RunUntil(() => player.transform.position.z > 95);
        Assert.Equal(new Vector3(0, 9.81f, 0), Physics.gravity);
        // The inverted jump must match the normal one to one decimal place.
        Assert.Equal(normal, Jump(), 1);
    }

    [Fact]
    public void LevelGeneratorResetsAShortLevelManyTimesWhileLoggedIn()
    {
        // Gems are only placed when signed in, so this run needs a user.
        GlobalManager.UserID = 7;
        GlobalManager.IsLoggedIn = true;
        Play(10, LevelSerializationEngine.Lightning, new Level { length = 40, tiles = new[] { Tile(0, 0, 0, 5), Tile(0, 0, 0, 6) } });
        var generator = Host.Find<Generator>();
        (LevelGenerator.CurrentLevelID, LevelGenerator.Engine, LevelGenerator.IsEditorPreview) = (10, LevelSerializationEngine.Lightning, false);
        var levelGenerator = new GameObject("Level Generator").AddComponent<LevelGenerator>();
        // Takes prefabs and scene references from the running Generator so the new LevelGenerator
        // has everything it needs to build a level.
        levelGenerator.floorSlice100 = generator.floorSlice100;
        (levelGenerator.finishLine, levelGenerator.fireworksPrefab, levelGenerator.gem) = (generator.finishLine, generator.fireworksPrefab, generator.gem);
        (levelGenerator.player, levelGenerator.cam) = (generator.player, generator.camera);
        (levelGenerator.titleLevelTitleText, levelGenerator.titleLevelAuthorText) = (generator.loadPopupTitle, generator.loadPopupAuthor);
        Host.Step();
        // One gem a generation on 21 cells (one z, x -10 to 10): a reset frees the cells of the gems it destroys.
        var resets = Task.Run(() => { for (int i = 0; i < 25; i++) levelGenerator.Reset(); });
        // The ten-second wait fails the case rather than hanging it if the resets never finish.
        Assert.True(resets.Wait(TimeSpan.FromSeconds(10)));
        // One more frame so the count reflects the last reset's destroys; a single gem must
        // remain.
        Host.Step();
        Assert.Equal(1, levelGenerator.transform.Find("Gems").childCount);
    }

    [Fact]
    public void OnATouchscreenASecondFingerJumps()
    {
        // Android selects the touch controls; Dispose puts the platform back.
        Application.platform = RuntimePlatform.Android;
        var player = Play(6, LevelSerializationEngine.Lightning, new Level { theme = 0, length = 40, jumping = true, tiles = new LevelTile[0] });
        Host.Run(0.5f);
        // Finger index 1 is the second touch; holding it must lift the runner above 0.5.
        UnityEngine.InputSystem.Touchscreen.current.Hold(1);
        Host.Run(0.2f);
        Assert.True(player.transform.position.y > 0.5f);
    }

    [Fact]
    public void FinishedLevelPostsGamePlayedWithItsGems()
    {
        // Only a signed-in user's finished game is posted, so user 8 signs in.
        GlobalManager.UserID = 8;
        GlobalManager.IsLoggedIn = true;
        Directory.CreateDirectory(GlobalManager.DownloadedLevelsPath);
        // The server's own file for level 2 is copied, so Play is called without a Level and loads
        // it with the Indev engine.
        File.Copy(Path.Combine(server.Data, "levels", "2.level"), Path.Combine(GlobalManager.DownloadedLevelsPath, "2.level"));
        var player = Play(2, LevelSerializationEngine.Indev);
        var games = Path.Combine(server.Data, "games.txt");
        // The server appends played games to games.txt; the wait allows 15 seconds for the level
        // to finish and the post to arrive.
        Host.RunUntil(() => File.Exists(games) && File.ReadAllText(games).Trim() != "", 15);
        var record = File.ReadAllText(games).Trim().Split('|');
        // The record starts with user id, a 0 field, the runner's gem count and the level id,
        // separated by '|'.
        Assert.Equal(new[] { "8", "0", player.gemCount.ToString(), "2" }, record.Take(4));
    }

    [Fact]
    public void AdvertShowsOnceEveryGamesPerAdvertGames()
    {
        Host.Load("Splash");
        var ads = Host.Find<AdvertManager>();
        var output = new StringWriter();
        var console = Console.Out;
        // AdvertManager reports an advert on the console, so output is captured to count them.
        Console.SetOut(output);
        try
        {
            for (int game = 0; game < 5; game++) { ads.CheckCounterAndShowAd(); Host.Run(0.3f); }
        }
        finally { Console.SetOut(console); }
        // Start counted one game already; GamesPerAdvert is 3 in the remote config.
        Assert.Equal(2, output.ToString().Split("showing video").Length - 1);
    }
}

/// <summary>OnlineManager's requests, seen by a listener that records them and answers as told.</summary>
public class OnlineManagerRequestTests : IDisposable
{
    /// <summary>
    /// Listens on the free port found in the constructor; Dispose closes it, which ends the request
    /// loop.
    /// </summary>
    readonly HttpListener listener = new HttpListener();
    readonly string url;
    /// <summary>
    /// The text sent back to every request; each case sets it before sending.
    /// </summary>
    string reply = "";
    /// <summary>
    /// The form of the latest request, written by the background loop and read by the cases after
    /// Send returns.
    /// </summary>
    Dictionary<string, string> received;

    public OnlineManagerRequestTests()
    {
        Host.Reset();
        // Binding port 0 lets the OS pick a free loopback port, which is read and released so the
        // listener can take it.
        var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        port.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(async () =>
        {
            // Each request body is read as a form: split on '&' into pairs, each pair split on '='
            // and both sides URL-decoded.
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                received = body.Split('&').Select(p => p.Split('=')).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
                var bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        });
        // OnlineManager posts to GlobalManager.ServerPHP, so it is pointed at the listener.
        GlobalManager.ServerPHP = url + "server.php";
    }

    public void Dispose() => listener.Close();

    (string, string) Send(string action, string targets, Dictionary<string, string> data)
    {
        (string, string) result = default;
        // Set by the callback; RunUntil steps frames until it flips, so the coroutine keeps
        // running while the real request is in flight.
        bool done = false;
        // A new object for each call only hosts the coroutine.
        var runner = new GameObject("Runner").AddComponent<OnlineManager>();
        runner.StartCoroutine(Wrap(OnlineManager.SendWebRequest(r => { result = r; done = true; }, action, targets, data)));
        Host.RunUntil(() => done);
        return result;
    }

    /// <summary>
    /// Yields the inner enumerator so the request runs as a nested coroutine inside the one
    /// StartCoroutine starts.
    /// </summary>
    static IEnumerator Wrap(IEnumerator inner) { yield return inner; }

    [Fact]
    public void RequestCarriesFixedFieldsAndAHashOverTheTargetedFieldsOnly()
    {
        reply = "1:";
        // The caller's own "client" value is replaced: the request goes out with "game", plus a
        // versioncode and the action and hash target.
        Send("getwiplevels", "userid", new Dictionary<string, string> { ["userid"] = "7", ["note"] = "a", ["client"] = "mine" });
        var first = received;
        Assert.Equal(("game", "30", "getwiplevels", "userid", "7"), (first["client"], first["versioncode"], first["action"], first["cmdhashtarget"], first["userid"]));
        // cmdhash is 64 lowercase hex digits.
        Assert.Matches("^[0-9a-f]{64}$", first["cmdhash"]);
        // Changing "note", which is not targeted, keeps the hash; changing the targeted userid
        // changes it, so the hash covers only fields named in targets.
        Send("getwiplevels", "userid", new Dictionary<string, string> { ["userid"] = "7", ["note"] = "b" });
        Assert.Equal(first["cmdhash"], received["cmdhash"]);
        Send("getwiplevels", "userid", new Dictionary<string, string> { ["userid"] = "8" });
        Assert.NotEqual(first["cmdhash"], received["cmdhash"]);
    }

    [Fact]
    public void ReplyIsSplitAtTheFirstColon()
    {
        // The reply is trimmed, then split at the first colon only: " 3:ok:x \n" gives ("3",
        // "ok:x").
        reply = " 3:ok:x \n";
        Assert.Equal(("3", "ok:x"), Send("getlevels", "action", null));
        reply = "no colon";
        // A reply without a colon gives ("0", "").
        Assert.Equal(("0", ""), Send("getlevels", "action", null));
        GlobalManager.ServerPHP = "http://127.0.0.1:9/server.php";
        // With nothing listening on port 9, the first part is -1000.
        Assert.Equal("-1000", Send("getlevels", "action", null).Item1);
    }
}
