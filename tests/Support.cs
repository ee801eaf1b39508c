/*
 * Runs the game for tests with time under test control: a module initializer creates one temporary
 * data folder, points persistentDataPath at it and registers the scenes before any test runs.
 * Reset empties that folder and PlayerPrefs and clears objects, input, tweens, gravity, time scale
 * and sign-in statics. Frames advance only through Step at 1/60 second: Run steps a fixed number
 * of frames and RunUntil steps until a condition holds or a wall-clock timeout passes.
 * ServerProcess starts Server.dll under dotnet on a free port with its own copied data, waits
 * until it answers, and points the game at it; Dispose kills it and deletes its folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using GamePlayer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>Runs the game as the player does, for tests: one data folder for the process (GlobalManager reads
/// its paths once), scenes built by the player's builders, frames stepped by hand.</summary>
public static class Host
{
    public static string Data { get; private set; }

    [ModuleInitializer]
    internal static void Init()
    {
        // Created once per process; Reset empties it but keeps the folder, so the path read at
        // start stays valid.
        Data = Directory.CreateTempSubdirectory("game-data").FullName;
        Application.persistentDataPath = Data;
        Scenes.Register();
    }

    /// <summary>A fresh start: no objects, an empty data folder and preferences, a signed-out user.</summary>
    public static void Reset()
    {
        Engine.Reset();
        SceneManager.Reset();
        InputControls.Reset();
        LeanTween.reset();
        foreach (var entry in new DirectoryInfo(Data).GetFileSystemInfos())
            if (entry is DirectoryInfo d) d.Delete(true); else entry.Delete();
        PlayerPrefs.DeleteAll();
        // Gravity goes back to pointing down, since a gravity block turns it upward.
        Physics.gravity = new Vector3(0, -9.81f, 0);
        Time.timeScale = 1;
        GlobalManager.UserID = -1;
        GlobalManager.Username = "NULL";
        GlobalManager.IsLoggedIn = false;
        GlobalManager.UserIsVerified = false;
    }

    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Step();
    }

    public static void Step() => Engine.Step(1f / 60f);

    public static void Run(float seconds)
    {
        // About 60 frames per second of game time: Run(0.5f) is about 30 frames and Run(0.03f) is
        // 2.
        for (float t = 0; t < seconds; t += 1f / 60f) Step();
    }

    /// <summary>Steps frames until the condition holds; network replies arrive in real time.</summary>
    public static void RunUntil(Func<bool> condition, float timeoutSeconds = 10)
    {
        var clock = Stopwatch.StartNew();
        // The condition is checked before each frame, so one already met steps nothing; the
        // timeout counts real time, not game time.
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > timeoutSeconds) throw new TimeoutException("condition not met");
            Step();
            // The short sleep gives real time for replies from the server or listener to arrive
            // between frames.
            Thread.Sleep(1);
        }
    }

    public static T Find<T>(string name = null) where T : Component
    {
        foreach (var go in Engine.AllObjects)
            if (go.activeInHierarchy && (name == null || go.name == name) && go.GetComponent<T>() is T c) return c;
        return null;
    }
}

/// <summary>The server stand-in, started as a separate process on a free port with its own data folder.</summary>
public sealed class ServerProcess : IDisposable
{
    readonly Process process;
    public string Url { get; }
    public string Data { get; }

    public ServerProcess(string sampleData = null)
    {
        Data = Directory.CreateTempSubdirectory("server-data").FullName;
        // Sample data is copied so the server can change its data without touching the shared
        // sample folder.
        if (sampleData != null) CopyAll(sampleData, Data);
        Url = $"http://127.0.0.1:{FreePort()}";
        var dll = Path.Combine(AppContext.BaseDirectory, "Server.dll");
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --data \"{Data}\"") { RedirectStandardOutput = true, UseShellExecute = false });
        // An empty handler drains the redirected output so the server is not blocked by a full
        // pipe.
        process.OutputDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        using var client = new HttpClient();
        var clock = Stopwatch.StartNew();
        while (true)
        {
            // Polls every 100 ms until the news feed answers; once 20 seconds pass the filter no
            // longer matches and the error escapes.
            try { client.GetStringAsync(Url + "/content/getnewsfeed.php").Wait(); break; }
            catch when (clock.Elapsed.TotalSeconds < 20) { Thread.Sleep(100); }
        }
        // The game is pointed at the server only once it is answering.
        GamePlayer.Program.PointServerAt(Url);
    }

    /// <summary>A loopback port that nothing listens on now.</summary>
    public static int FreePort()
    {
        // Port 0 lets the OS pick; the port is read and released before it is returned.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string SampleData => Path.Combine(AppContext.BaseDirectory, "sample-data");

    static void CopyAll(string from, string to)
    {
        // Folders are made before files are copied into them; each path is mapped by replacing the
        // source prefix with the target, and existing files are overwritten.
        foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(dir.Replace(from, to));
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(file, file.Replace(from, to), true);
    }

    public void Dispose()
    {
        // Each step catches its own error, so a failed kill still lets the folder be deleted.
        try { process.Kill(true); } catch { }
        try { Directory.Delete(Data, true); } catch { }
    }
}
