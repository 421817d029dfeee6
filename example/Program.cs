// The start: does only the engine's part. Packs the config, sets the folders, names the scenes' root
// classes and the screens' prefabs, starts the server stand-ins, loads the first scene (Main) and runs
// frames, printing what the game logs, until the game waits for the player, asks to quit or has run the
// frames given; then quits the app (OnApplicationQuit: the game's quit save).
// Usage: dotnet run --project example [persistent-data-folder] [frames]
using System;
using System.IO;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        const int QuietFrames = 90, MaxFrames = 3000;

        public static int Main(string[] args)
        {
            string persistent = null; int frames = 0;
            foreach (string a in args) { if (int.TryParse(a, out int n)) frames = n; else persistent = a; }
            persistent ??= Path.Combine(Path.GetTempPath(), "game-persistent-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string streaming = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

            GameStart.SetFolders(streaming, persistent);
            Console.WriteLine("streaming assets: " + EngineHost.StreamingAssetsPath + " (config packed from " + ConfigPack.DataFolder() + ")");
            Console.WriteLine("persistent data:  " + EngineHost.PersistentDataPath);
            GameStart.Register();
            LocalServers.Start(Path.Combine(AppContext.BaseDirectory, "versions"));
            Console.WriteLine("game server:      " + ServerSettings.GameServerUrl + " (and the other stand-ins, on 127.0.0.1)");
            GameStart.ServeAssets();

            EngineHost.ConsoleLog = false;
            int lastLog = 0, frame = 0, limit = frames > 0 ? frames : MaxFrames;
            EngineHost.Log += (type, text) => { lastLog = frame; Console.WriteLine("[" + frame + "] " + type + ": " + text); };
            EngineHost.Start(GameStart.FirstScene);
            while (frame < limit)
            {
                frame++;
                EngineHost.Step();
                // Waiting for the player: launched, the launcher's buttons shown, and nothing logged for a while.
                if (frames == 0 && GameStart.Launched && GameStart.LauncherButtons().Length > 0 && frame - lastLog >= QuietFrames) break;
                if (EngineHost.QuitRequested) break; // the game asked to quit (Application.Quit)
            }
            EngineHost.ApplicationQuit(); // the player quits: the game saves the user

            Console.WriteLine((GameStart.Launched ? "launched" : "not launched") + "; frames run: " + frame);
            var user = GameStart.GameManager?.User;
            if (user != null)
                Console.WriteLine("user " + user.devId + (GameStart.GameManager.NewInstallUser ? ": new, saved to " : ": loaded from ") + Path.Combine(EngineHost.PersistentDataPath, "user.db"));
            foreach (var (button, text) in GameStart.LauncherButtons()) Console.WriteLine("shown: " + button + " button \"" + text + "\"");
            return GameStart.Launched ? 0 : 1;
        }
    }
}
