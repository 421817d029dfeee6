using System;
using System.Collections.Generic;
using System.IO;
using Example;
using UnityEngine;

/// <summary>Starts the game as the example does (the engine's part), in fresh folders, and runs its frames.</summary>
public sealed class GameRun : IDisposable
{
    public readonly string Persistent;
    public readonly List<string> Log = new List<string>();

    public GameRun(string persistent = null)
    {
        Persistent = persistent ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        EngineHost.Reset();
        // The streaming folder is a sibling named after the persistent one plus "-streaming", e.g.
        // game-test-ab12 gives game-test-ab12-streaming.
        GameStart.SetFolders(Path.Combine(Persistent, "..", Path.GetFileName(Persistent) + "-streaming"), Persistent);
        GameStart.Register();
        GameStart.ServeAssets();
        EngineHost.ConsoleLog = false;
        // Each line is stored as "type: text", which is what the tests' StartsWith("Exception")
        // checks match.
        EngineHost.Log += (type, text) => Log.Add(type + ": " + text);
    }

    public static string NewFolder() => Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>Main.Start, through the launcher, until LaunchComplete.</summary>
    public GameRun Launch()
    {
        EngineHost.Start(GameStart.FirstScene);
        // Throws after 600 frames without a launch, with the collected log in the message.
        if (!EngineHost.RunUntil(() => GameStart.Launched, 600))
            throw new Exception("not launched:\n" + string.Join("\n", Log));
        return this;
    }

    public GameManager Game => GameStart.GameManager;

    public bool RunUntil(Func<bool> cond, int frames = 600) => EngineHost.RunUntil(cond, frames);

    public void Dispose() { EngineHost.Reset(); Servers.AssetServer.Stop(); }
}
