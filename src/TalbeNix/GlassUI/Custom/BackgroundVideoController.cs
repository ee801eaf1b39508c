/*
 * Plays a looping background video behind the UI, drawn from a local cache of files downloaded
 * from a server list, and shows a splash video once per run. Start runs InitSequence, which reads
 * the cache folder, fetches the remote list, deletes cached files no longer listed and works out
 * which listed videos are not cached yet. PlayVideo then plays a random cached file, or the
 * player's own clip when the cache is empty, and starts at most one download. Every loop end calls
 * PlayVideo again, so uncached videos arrive one per loop. Cache files are named by the MD5 hex of
 * their URL plus its extension, so the lists can be compared by file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TalbeNix.GlassUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Video;

namespace TalbeNix.GlassUI.Custom
{
    public class BackgroundVideoController : MonoBehaviour
    {
        /// <summary>
        /// Static, so it outlives scene reloads: the splash plays only while it is true, and
        /// StopSplash clears it, so later loads go straight to the background video.
        /// </summary>
        public static bool IsFirstTime = true;

        public bool enableBackgroundVideo;
        
        public VideoPlayer player;

        public VideoPlayer splashPlayer;

        public GameObject quad;

        public GameObject splashQuad;

        public UnityEvent onSplashCompleteDesktop;
        
        public UnityEvent onSplashCompleteMobile;

        public float runCompleteAfter;
        
        public float forceStopSplashAfter;

        private DateTime startSplashTime;

        /// <summary>
        /// Runs once at startup, after the first scene loads, so each run of the app begins with
        /// the splash enabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Init() {
            IsFirstTime = true;
        }

        /// <summary>
        /// Both the splash end and the forced-stop timer call this; the IsFirstTime check makes the
        /// later caller return, so the background video is started only once.
        /// </summary>
        private void StopSplash() {
            if (!IsFirstTime) {
                return;
            }

            IsFirstTime = false;
            splashPlayer.Stop();
            splashPlayer.enabled = false;
            splashQuad.SetActive(false);
            quad.SetActive(true);
            PlayVideo();
        }

        /// <summary>
        /// Set only after the remote list downloads. While it is false, pruning, the new-video
        /// search and downloads all do nothing, so an offline start keeps and plays the existing
        /// cache.
        /// </summary>
        private bool hasRemoteConnection = false;

        void Start()
        {
            if (enableBackgroundVideo)
            {
                StartCoroutine(InitSequence());
                return;
            }

            StartCoroutine(DisabledInitSequence());
        }

        /// <summary>
        /// With background video off, both players are disabled, and only the completion event for
        /// the loaded UI mode is raised after a short wait.
        /// </summary>
        private IEnumerator DisabledInitSequence()
        {
            yield return new WaitForSeconds(.1f);
            player.enabled = false;
            splashPlayer.enabled = false;
            if (GlassUIBase.LoadedUIMode == GlassUIBase.UIMode.Desktop)
                onSplashCompleteDesktop.Invoke();
            else
                onSplashCompleteMobile.Invoke();
        }
        
        private IEnumerator DoSplashTimings() {
            yield return new WaitForSeconds(runCompleteAfter);

            if (GlassUIBase.LoadedUIMode == GlassUIBase.UIMode.Desktop)
                onSplashCompleteDesktop.Invoke();
            else
                onSplashCompleteMobile.Invoke();
            
            // With runCompleteAfter 2 and forceStopSplashAfter 5, the event fires at 2 s and this
            // waits 3 s more, so the splash is forced off 5 s after it began.
            yield return new WaitForSeconds(forceStopSplashAfter - runCompleteAfter);
            
            StopSplash();
        }

        private IEnumerator InitSequence()
        {
            // The cache folder must exist before LoadLocalVideoList enumerates it.
            if (!Directory.Exists(GlobalManager.BackgroundVideoCachePath))
                Directory.CreateDirectory(GlobalManager.BackgroundVideoCachePath);

            LoadLocalVideoList();

            // The remote list is awaited here because pruning and the new-video search compare
            // against both lists.
            yield return StartCoroutine(LoadRemoteVideoList());
            
            RemoveUnusedLocalCache();
            FindNewVideos();
            
            // Each time a background clip ends, another is chosen and a pending download may
            // start.
            player.loopPointReached += _ => PlayVideo();

            yield return null;
            
            // Only the first load in a run shows the splash; later loads raise the completion
            // event at once.
            if (IsFirstTime)
            {
                splashQuad.SetActive(true);
                quad.SetActive(false);
                splashPlayer.Play();
                startSplashTime = DateTime.Now;
                StartCoroutine(DoSplashTimings());
                // Whichever comes first, the splash ending or the forced stop in DoSplashTimings,
                // switches to the background quad.
                splashPlayer.loopPointReached += _ => StopSplash();
            }
            else
            {
                splashQuad.SetActive(false);
                quad.SetActive(true);
                if (GlassUIBase.LoadedUIMode == GlassUIBase.UIMode.Desktop)
                    onSplashCompleteDesktop.Invoke();
                else
                    onSplashCompleteMobile.Invoke();
                print("Not first time!");
                PlayVideo();
            }
        }

        /// <summary>
        /// Holds full paths as Directory.EnumerateFiles returns them; the other methods build paths
        /// with Path.Combine on the same folder so that the strings match.
        /// </summary>
        private List<string> localVideos = new List<string>();

        private void LoadLocalVideoList()
        {
            localVideos.Clear();
            foreach (string video in Directory.EnumerateFiles(GlobalManager.BackgroundVideoCachePath))
            {
                print("Video is locally stored : " + video);
                localVideos.Add(video);
            }
        }

        private List<string> remoteVideos = new List<string>();

        private IEnumerator LoadRemoteVideoList()
        {
            // Skips the fetch when offline or on mobile data, which leaves hasRemoteConnection
            // false.
            if (Application.internetReachability == NetworkReachability.NotReachable ||
                Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                yield break;
            }

            using UnityWebRequest request =
                UnityWebRequest.Get(GlobalManager.ServerBackgroundVideosPHP);

            yield return request.SendWebRequest();

            if (request.isHttpError || request.isNetworkError)
            {
                yield break;
            }

            // The response is read as URLs separated by <br>; empty pieces are dropped, so a
            // trailing separator adds nothing.
            string[] remoteVideoUrls = request.downloadHandler.text.Trim().Split(new[] { "<br>" }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string vid in remoteVideoUrls)
                remoteVideos.Add(vid);
            
            hasRemoteConnection = true;
        }

        private void RemoveUnusedLocalCache()
        {
            if (!hasRemoteConnection)
                return;

            // Expected cache file names, one per remote URL.
            List<string> validLocalVideos = new List<string>();
            for (int x = 0; x < remoteVideos.Count; x++)
            {
                string url = remoteVideos[x];
                using (MD5 md5Hash = MD5.Create())
                    validLocalVideos.Add($"{GetMd5Hash(md5Hash, url)}{GetCacheExtension(url)}");
            }

            for (int i = 0; i < localVideos.Count; i++)
            {
                bool isValid = false;
                for (int x = 0; x < validLocalVideos.Count; x++)
                {
                    if (Path.Combine(GlobalManager.BackgroundVideoCachePath, validLocalVideos[x]) ==
                        localVideos[i])
                    {
                        isValid = true;
                        break;
                    }
                }
                
                // A cached file whose path matches no listed URL is deleted. localVideos still
                // lists it, and PlayRandomVideo drops such entries when it picks one.
                if (!isValid)
                    File.Delete(localVideos[i]);
            }
        }

        private List<string> newVideos = new List<string>();

        private void FindNewVideos()
        {
            if (!hasRemoteConnection)
                return;

            newVideos.Clear();
            
            // Keys are the indexes 0 to n-1 of remoteVideos, so cacheFileNames[i] names the file
            // for remoteVideos[i].
            Dictionary<int, string> cacheFileNames = new Dictionary<int, string>();
            
            for (int x = 0; x < remoteVideos.Count; x++)
            {
                string url = remoteVideos[x];
                using (MD5 md5Hash = MD5.Create())
                    cacheFileNames[x] = $"{GetMd5Hash(md5Hash, url)}{GetCacheExtension(url)}";
            }

            for (int i = 0; i < cacheFileNames.Values.Count; i++)
            {
                // A URL counts as new when its expected cache path is not among the local paths.
                if (!localVideos.Contains(Path.Combine(GlobalManager.BackgroundVideoCachePath, cacheFileNames[i])))
                    newVideos.Add(remoteVideos[i]);
            }
        }

        private void PlayVideo(VideoPlayer player = null)
        {
            // With an empty cache, the player falls back to its VideoClip source.
            if (localVideos.Count == 0)
            {
                print("Playing default clip");
                this.player.source = VideoSource.VideoClip;
                this.player.Play();
            }
            else
            {
                print("Playing random video");
                PlayRandomVideo();
            }

            if (!isDownloading) // Make it so we only download one video at a time
            {
                if (newVideos.Count > 0)
                {
                    // Only the first pending URL is taken. DownloadRemoteVideo refreshes newVideos
                    // when it finishes, so a later call moves on to the next one.
                    string url = newVideos[0];
                    print("Caching a new video : " + url);
                    StartCoroutine(DownloadRemoteVideo(url));
                }
            }
        }

        private void PlayRandomVideo()
        {
            int rnd = UnityEngine.Random.Range(0, localVideos.Count);
            string path = localVideos[rnd];
            print($"Playing random video #{rnd} : {path}");
            if (File.Exists(path))
            {
                this.player.url = path;
                this.player.source = VideoSource.Url;
                this.player.Play();
            }
            else
            {
                // A picked path whose file is gone is removed from the list, and PlayVideo tries
                // again, falling back to the clip once the list is empty.
                localVideos.RemoveAt(rnd);
                PlayVideo();
            }
        }

        /// <summary>
        /// Allows one download at a time; it is set when a download starts and cleared after the
        /// lists are refreshed.
        /// </summary>
        private bool isDownloading = false;

        /// <summary>
        /// Download the video asynchronously and optionally play it once it is stored.
        /// </summary>
        private IEnumerator DownloadRemoteVideo(string url, bool playInstantlyOnComplete = false)
        {
            if (!hasRemoteConnection)
                yield break;

            if (isDownloading)
                yield break;
            
            isDownloading = true;
            
            using (MD5 md5Hash = MD5.Create())
            {
                string hashedInput = GetMd5Hash(md5Hash, url);
                string fileExtention = GetCacheExtension(url);
                string path = Path.Combine(GlobalManager.BackgroundVideoCachePath, hashedInput + fileExtention);
                if (File.Exists(path))
                {
                    yield break;
                }

                using UnityWebRequest request =
                    UnityWebRequest.Get(url);
                // DownloadHandlerFile writes the response body straight to the cache path rather
                // than keeping it in memory.
                request.downloadHandler = new DownloadHandlerFile(path);

                yield return request.SendWebRequest();

                // A failed download is no video: drop what it wrote, so it is not played and stays to be downloaded
                if (request.isHttpError || request.isNetworkError)
                    File.Delete(path);
            }
            
            print("Video download finished : " + url);
            
            LoadLocalVideoList(); //Refresh local video list
            FindNewVideos(); //Refresh new videos list
            
            isDownloading = false;

            if (playInstantlyOnComplete)
                PlayVideo();
        }

        /// <summary>
        /// Takes the URL text from its last dot, so a URL ending in clip.mp4 gives .mp4. If that
        /// text holds any character not allowed in a file name, such as a slash when the last dot
        /// lies earlier in the URL, no extension is used.
        /// </summary>
        private string GetCacheExtension(string url)
        {
            int dot = url.LastIndexOf('.');
            if (dot < 0)
                return string.Empty;

            string extension = url.Substring(dot);
            return extension.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? string.Empty : extension;
        }

        private string GetMd5Hash(MD5 md5Hash, string input)
        {
            // The 16-byte MD5 of the input's UTF-8 bytes becomes 32 lowercase hex characters, two
            // per byte through the x2 format.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));

            return sBuilder.ToString();
        }
    }
}
