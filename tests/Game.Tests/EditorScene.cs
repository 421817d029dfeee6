// The level editor's sign-in: the level server stand-in with a designer, the editor scene (the start's
// EditorLayout) entered from the launched game, login and version.
using System;
using Example;
using LevelEditor;
using Servers;
using UnityEngine;

public static class EditorScene
{
    /// <summary>Starts the level server stand-in with designer alice (version 7), enters the editor scene
    /// from the launched game, signs in and opens version 7 (declining to pull all levels).</summary>
    public static LevelEditorController Open(GameRun run)
    {
        ServerSettings.LevelServerUrl = LevelServer.Start(LocalServers.FreePort());
        LevelServer.Current.AddUser("alice", "pw");
        LevelServer.Current.AddVersion(7);
        run.Game.GotoLevelEditorScene();
        if (!run.RunUntil(() => LELoginAndVersionSelect.current != null && LevelEditorController.current != null, 300)) throw new Exception("no editor:\n" + string.Join("\n", run.Log));
        EngineHost.RunFrames(3);
        var login = LELoginAndVersionSelect.current;
        login.inputUsername.text = "alice"; login.inputPassword.text = "pw";
        login.OnButtonLoginClick(); EngineHost.RunFrames(5);
        login.OnButtonVersionOKClick(); EngineHost.RunFrames(5);
        LEAlertPanel.current.buttonNo.onClick.Invoke(); EngineHost.RunFrames(5);
        return LevelEditorController.current;
    }


    public static string Alert => LEAlertPanel.current != null && LEAlertPanel.current.panel.activeSelf ? LEAlertPanel.current.textMessage.text : null;
}
