// Stand-in for UnityEngine.Video: a VideoPlayer keeps its source and prints what it plays. Nothing is decoded: a video
// plays for its clip's length, or for UrlVideoLength (5 s, a placeholder) from a URL or file, in game time while its
// object is active, then stops and raises loopPointReached.
namespace UnityEngine.Video {
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object {
        public double length { get; set; }
    }

    public class VideoPlayer : Behaviour {
        public delegate void EventHandler(VideoPlayer source);
        const double UrlVideoLength = 5;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get; set; } = "";
        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }
        double time;

        public event EventHandler loopPointReached;

        public void Play() {
            time = 0;
            isPlaying = true;
            var what = source == VideoSource.Url ? url : (clip != null ? clip.name : "(no clip)");
            Debug.Log($"[Video] playing {what}");
        }

        public void Stop() => isPlaying = false;

        void Update() {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < (source == VideoSource.Url ? UrlVideoLength : clip != null ? clip.length : double.MaxValue)) return;
            Stop();
            loopPointReached?.Invoke(this);
        }
    }
}
