using System.IO;
using Example;
using UnityEngine;
using Xunit;

public class StartTests
{
    // Main -> launcher -> config pack -> new user saved -> LaunchComplete with the launcher's buttons;
    // the shipped sheets agree with the code that reads them: no config error is logged.
    [Fact]
    public void FirstStartMakesAndSavesAUserAndShowsTheLauncher() => Isolated.Run(GetType(), nameof(FirstStart), GameRun.NewFolder());

    public static string FirstStart(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            Assert.True(run.Game.NewInstallUser);
            Assert.Contains(QuabeRex.AssetBundleConfig.Current.items, i => i.name == "weekrace.ab" && i.dependencies.Contains("common.ab")); // the served index
            Assert.True(run.RunUntil(() => GameStart.LauncherButtons().Length > 0 && File.Exists(Path.Combine(folder, "user.db"))));
            Assert.Contains(GameStart.LauncherButtons(), b => b.button == "guest" && b.text == "Play as Guest");
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Error"));
            return run.Game.User.devId;
        }
    }

    // A second start reads user.db (XXTEA) back instead of making a new user.
    [Fact]
    public void SecondStartLoadsTheSavedUser()
    {
        string folder = GameRun.NewFolder();
        string devId = (string)Isolated.Run(GetType(), nameof(FirstStart), folder);
        Assert.Equal(devId, Isolated.Run(GetType(), nameof(LoadedUser), folder));
    }

    public static string LoadedUser(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            Assert.False(run.Game.NewInstallUser);
            return run.Game.User.devId;
        }
    }

    // Quitting the app saves the user at once (OnApplicationQuit).
    [Fact]
    public void QuitSavesTheUser() => Isolated.Run(GetType(), nameof(Quit), GameRun.NewFolder());

    public static void Quit(string folder)
    {
        using (var run = new GameRun(folder).Launch())
        {
            Assert.True(run.RunUntil(() => File.Exists(Path.Combine(folder, "user.db"))));
            File.Delete(Path.Combine(folder, "user.db"));
            EngineHost.ApplicationQuit();
            Assert.True(File.Exists(Path.Combine(folder, "user.db")));
        }
    }

    // With no assets server the bundle index can't be had: Init answers a failure code, and Main's error
    // branch leaves the downloaders as they were and never loads the launcher.
    [Fact]
    public void NoAssetsServerStopsTheBoot() => Isolated.Run(GetType(), nameof(NoAssetsServer));

    public static void NoAssetsServer()
    {
        using (var run = new GameRun())
        {
            Servers.AssetServer.Stop();
            UnityEngine.EngineHost.Start(GameStart.FirstScene);
            run.RunUntil(() => false, 60);
            Assert.Contains(run.Log, l => l.StartsWith("Error: [AssetBundle] no bundle index at " + ServerSettings.AssetsUrl));
            Assert.Equal(3, QuabeRex.AssetBundleManager.Instance.maxAssetDownloaders);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Launcher>());
        }
    }

    // A sheet the pack does not hold is reported as GameConfig reports it.
    [Fact]
    public void AMissingSheetIsReported() => Isolated.Run(GetType(), nameof(MissingSheet));

    public static void MissingSheet()
    {
        using (var run = new GameRun().Launch())
        {
            Assert.Null(QuabeRex.Singleton<GameConfig>.Instance.GetConfig("noSuchSheet"));
            Assert.Contains(run.Log, l => l.Contains("Get config(noSuchSheet) failed!"));
        }
    }
}
