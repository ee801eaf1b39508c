// The "Tutorial" scene: a fixed course whose segments (trigger zones under the segment parent) each show a hint in
// the tutorial popup, the runner and its camera rig, and the desktop and mobile TutorialEvents with their win, fail
// and pause screens and the way back to the menu.
using TalbeNix.GlassUI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using static GamePlayer.Kit;

namespace GamePlayer
{
    public static partial class Scenes
    {
        /// <summary>The course's segments: where each starts, its hint for desktop and mobile, and its speed.</summary>
        public static readonly (float z, string title, string desktop, string mobile, Speed speed)[] TutorialSegments =
        {
            (45, "Steering", "Hold A or D (or the arrow keys) to move left and right.", "Touch the left or right side of the screen to move that way.", Speed.Regular),
            (85, "Obstacles", "Blocks end your run when you touch them. Keep to the clear lane between them.", "", Speed.Regular),
            (125, "Jumping", "Press Space to jump. Jump to collect the gems floating above the track.", "Tap with a second finger to jump. Jump to collect the gems above the track.", Speed.Regular),
            (165, "Speed", "Some stretches run faster. This one does: look ahead and react early.", "", Speed.Fast),
            (205, "Finish", "Cross the finish line ahead to complete the tutorial.", "", Speed.Regular),
        };
        public const float TutorialFinishZ = 235;

        static partial void RegisterTutorial() => SceneManager.RegisterBuilder("Tutorial", Tutorial);

        static void Tutorial()
        {
            // Started first: the managers wake and start in a frame of their own, as they do behind the splash
            // (ResourceManager fills its lists in Start), and the tutorial loads after it. Later, as in every scene,
            // the scene's copy re-reads the settings and destroys itself.
            bool first = DontDestroyOnLoad.Instance == null;
            Persistent();
            if (first) { SceneManager.LoadSceneAsync("Tutorial"); return; }
            var prefabs = PrefabHolder();
            var (sun, camera, rig) = World();
            var manager = Manager(null, null);
            var (canvas, desktop, mobile) = UIRoots(manager);
            manager.canvas = canvas;
            Add<RuntimeCanvasPositioner>(canvas.gameObject, r => r.planeDistance = 1);

            var player = Runner(camera, rig, null, prefabs);
            rig.target = player.transform;
            Add<ObjectStartupAligner>(rig.gameObject, a => a.alignTo = player.transform);
            Add<GameSettingsUpdater>(Obj("Game Settings"), s =>
            {
                s.volume = Add<Volume>(s.gameObject, v => { v.sharedProfile = Make<VolumeProfile>(); v.sharedProfile.Add<MotionBlur>(); });
                s.camData = camera.GetComponent<UniversalAdditionalCameraData>();
                s.light = sun;
            });

            // The course: a floor, blocks either side of the centre lane, gems above it, the finish line.
            Block("Floor", new Vector3(0, -1, 120), new Vector3(20, 1, 300)).tag = "Ground";
            foreach (float x in new[] { -5f, 5f }) Add<KillOnContact>(Block("Block", new Vector3(x, 0.5f, 100), new Vector3(5, 2, 2)));
            for (int i = 0; i < 5; i++)
            {
                var gem = Obj("Gem", null, new Vector3(0, 2.5f, 136 + 3 * i));
                gem.tag = "Gem";
                Add<BoxCollider>(gem, c => { c.isTrigger = true; c.size = Vector3.one * 1.5f; });
            }
            Object.Instantiate(FinishLine(prefabs), new Vector3(0, 0, TutorialFinishZ), Quaternion.identity);

            var segments = Obj("Segments").transform;
            var runner = player.GetComponent<Player>();
            var tutorial = Add<TutorialManager>(Obj("Tutorial Manager"), t => { t.segmentParent = segments; t.player = runner; });
            foreach (var s in TutorialSegments)
            {
                var zone = Obj(s.title + " Segment", segments, new Vector3(0, 0, s.z));
                Add<BoxCollider>(zone, c => { c.isTrigger = true; c.center = new Vector3(0, 5, 0); c.size = new Vector3(20, 12, 1); });
                Add<TutorialTrigger>(zone, t => { t.tutorialManager = tutorial; t.title = s.title; t.textDesktop = s.desktop; t.textMobile = s.mobile; t.speed = s.speed; t.changeMusicSpeed = s.speed != Speed.Regular; });
            }
            runner.tutorialEventsDesktop = TutorialUI(desktop, manager, tutorial, runner);
            runner.tutorialEventsMobile = TutorialUI(mobile, manager, tutorial, runner);
        }

        static GameObject Block(string name, Vector3 position, Vector3 size)
        {
            var go = Obj(name, null, position);
            Add<MeshFilter>(go, f => f.mesh = Cube);
            Add<MeshRenderer>(go);
            Add<BoxCollider>(go, c => c.size = size);
            return go;
        }

        /// <summary>One UI root's TutorialEvents, load screen, tutorial popup and win, fail and pause screens.</summary>
        static TutorialEvents TutorialUI(GameObject root, GlassUIManager manager, TutorialManager tutorial, Player player)
        {
            var events = Add<TutorialEvents>(root, e => { e.player = player; e.tutorialManager = tutorial; });
            var load = UI("Load Screen", root.transform);
            Text("Title", load.transform, "Tutorial");
            events.loadScreen = load;
            events.loadScreenCanvasGroup = Add<CanvasGroup>(load);

            var popup = Popup<Popup>("Tutorial Popup", root.transform);
            events.tutorialPopup = popup;
            events.tutorialPopupTitle = Text("Title", popup.transform);
            events.tutorialPopupText = Text("Text", popup.transform);
            Button("Continue Button", popup.transform, "Continue", tutorial.HidePopup);

            var win = Popup<Popup>("Win Screen", root.transform);
            Text("Title", win.transform, "Tutorial Complete");
            Button("Retry Button", win.transform, "Retry", () => events.Retry(true), win.Hide);
            Button("Back Button", win.transform, "Back to menu", events.GoBack);
            On(events.onWin, win.Show);

            var fail = Popup<Popup>("Fail Screen", root.transform);
            Text("Title", fail.transform, "You crashed");
            Button("Retry Button", fail.transform, "Retry", () => events.Retry(false), fail.Hide);
            Button("Back Button", fail.transform, "Back to menu", events.GoBack);
            On(events.onFail, fail.Show);

            var pause = Popup<Popup>("Pause Screen", root.transform);
            Text("Title", pause.transform, "Paused");
            Button("Resume Button", pause.transform, "Resume", events.Unpause, pause.Hide);
            Button("Back Button", pause.transform, "Back to menu", events.GoBack);
            Button("Pause Button", root.transform, "Pause", events.Pause, pause.Show);

            if (Live(root)) manager.singleShowPopups.AddRange(new[] { popup, win, fail, pause });
            return events;
        }
    }
}
