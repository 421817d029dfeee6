using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Example;
using Servers;
using UnityEngine;
using Xunit;

// The social jobs on the map, with the game server stand-in and the Facebook stand-in
// (never logged in unless the scenario logs in itself; every request, share and login ends cancelled).
public class SocialTests
{
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>Starts the game server stand-in (set up by <paramref name="server"/>), changes the common
    /// config, launches until the user is synced, optionally logs in to Facebook, and goes to the map.</summary>
    internal static GameRun ToMap(Action<JsonNode> conf = null, Action<GameServer> server = null, bool facebook = false, Action<GameRun> before = null)
    {
        int port = LocalServers.FreePort();
        ServerSettings.GameServerUrl = GameServer.Start(port);
        server?.Invoke(GameServer.Current);
        var run = new GameRun();
        if (conf != null)
        {
            var sheets = ConfigPack.Sheets(ConfigPack.DataFolder());
            var c = JsonNode.Parse(sheets["CommonConf"]);
            conf(c["CommonConf"]);
            sheets["CommonConf"] = c.ToJsonString();
            File.WriteAllBytes(Path.Combine(EngineHost.StreamingAssetsPath, "config0.dat"), ConfigPack.Pack(sheets));
        }
        run.Launch();
        Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
        if (facebook) Facebook.Unity.AccessToken.TestLogIn("fb-me");
        before?.Invoke(run);
        run.Game.GotoMapScene();
        MainLoopTests.ToMap(run);
        return run;
    }

    static T Box<T>(GameRun run) where T : PopupPanel
    {
        if (!run.RunUntil(() => Find<T>() != null, 900))
            throw new Exception("no " + typeof(T).Name + ": " + string.Join(",", UnityEngine.Object.FindObjectsOfType<PopupPanel>().Select(p => p.GetType().Name)));
        run.RunUntil(() => false, 30);
        return Find<T>();
    }

    static void Gone<T>(GameRun run) where T : PopupPanel => Assert.True(run.RunUntil(() => Find<T>() == null));

    static void Open(FunctionType f) => GameServer.Current.FunctionSwitches[((int)f).ToString()] = true;

    static void Run(string scenario) => Isolated.Run(typeof(SocialTests), nameof(Scenario), scenario);

    public static void Scenario(string name)
    {
        try { typeof(SocialTests).GetMethod(name).Invoke(null, null); }
        catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        finally { GameServer.Stop(); }
    }

    // At the first map entry at the connect level the map offers the connect box by itself; its
    // Facebook button's login ends cancelled: still a guest, no diamonds, no award box.
    [Fact]
    public void FacebookConnectBoxGivesNothingWhenTheLoginIsCancelled() => Run(nameof(ConnectBox));

    public static void ConnectBox()
    {
        using (var run = ToMap(c => c["facebookConnectBoxAutoLevel"]["value"] = new JsonArray(0)))
        {
            var user = run.Game.User;
            int cash = user.Cash;
            Box<FacebookConnectAwardBox>(run).OnFacebook();
            Gone<FacebookConnectAwardBox>(run);
            Assert.Equal(FacebookConnectAwardStatus.Failed, run.Game.connectFacebookAwardStatus);
            run.RunUntil(() => false, 120);
            Assert.Null(Find<FacebookConnectAwardBox>());
            Assert.Equal((PlatformType.None, false, cash), (user.LoginPlatform, user.Got1stFbConnGift, user.Cash));
        }
    }

    // With the like function open at the like level the map offers the like box once; Like opens
    // the page and the award view, whose claim pays the like award once: the entry is then gone.
    [Fact]
    public void LikeBoxOpensThePageAndPaysOnce() => Run(nameof(Like));

    public static void Like()
    {
        using (var run = ToMap(c => c["facebookLikeEnableLevel"]["value"] = 0, s => Open(FunctionType.FacekBookLike)))
        {
            var user = run.Game.User;
            int cash = user.Cash;
            Box<FacebookLikeBox>(run).OnFacebookLike();
            Assert.Contains(FacebookHelper.Instance.appLikeUrl, EngineHost.OpenedUrls);
            Assert.True(run.RunUntil(() => Find<FacebookLikeBox>() != null && Find<FacebookLikeBox>().awardView.activeSelf, 900));
            run.RunUntil(() => false, 30);
            Find<FacebookLikeBox>().OnGetAward();
            Assert.Equal((cash + CommonConfig.facebookLikeAward, true), (user.Cash, user.IsFacebookLiked));
            Assert.False(FacebookLikeEntry.Current.NeedShow);
            Assert.False(FacebookLikeEntry.Current.TryAutoShowLikePanel());
        }
    }

    // A guest's "ask" on the lives box asks for the login, which ends cancelled; logged in (with no
    // friends) it opens the friends box, whose Send sends to no one: the request ends cancelled, the
    // server gets no gift and the lives box comes back.
    [Fact]
    public void SendingLivesToNoFriendsSendsNothing() => Run(nameof(SendLives));

    public static void SendLives()
    {
        using (var run = ToMap())
        {
            PopupPanelManager.Current.ShowEnergyBox(new EnergyBoxInfo());
            object loggedIn = null;
            QuabeRex.ModelBinder.BindProp(ModelPropKey.FacebookLoginLogout.ToString(), v => loggedIn = v);
            Box<EnergyBox>(run).OnAskFriends();
            Assert.Equal(false, loggedIn);
            run.RunUntil(() => false, 90);
            Assert.Null(Find<SendMessageBox>());
            Facebook.Unity.AccessToken.TestLogIn("fb-me");
            Find<EnergyBox>().OnAskFriends();
            var box = Box<SendMessageBox>(run);
            Assert.Empty(FacebookHelper.Instance.AllFriends);
            box.OnSend();
            Box<EnergyBox>(run);
            run.RunUntil(() => false, 60);
            Assert.DoesNotContain("sendGift", GameServer.Current.Commands);
        }
    }

    // A friend's life in the server inbox reaches a logged-in player's messages on the map; it is
    // refused while the lives are full; then accepting it adds a life, sends one back and takes it out of
    // the inbox.
    [Fact]
    public void AFriendsGiftIsAcceptedForALife() => Run(nameof(AcceptLife));

    public static void AcceptLife()
    {
        int energy = UserModel.GetSystemId(SysteItemType.Energy, 0);
        using (var run = ToMap(server: s => { Open(FunctionType.MessageCenter); s.FunctionConfigs[((int)FunctionType.MessageCenter).ToString()] = new JsonObject { ["maxAccepted"] = 5 }; }, facebook: true,
            before: r =>
            {
                var user = r.Game.User;
                var gift = new JsonObject { ["cmd"] = "sendGift", ["uid"] = "friend", ["devId"] = "friend", ["type"] = energy, ["actionType"] = (int)FriendActionType.Accept,
                    ["friends"] = new JsonArray(string.IsNullOrEmpty(user.uid) ? user.devId : user.uid) };
                using (var http = new System.Net.Http.HttpClient())
                    http.PostAsync(ServerSettings.GameServerUrl + "api", new System.Net.Http.StringContent(gift.ToJsonString())).Wait();
            }))
        {
            var user = run.Game.User;
            Assert.True(run.RunUntil(() => user.HaveFriendsByType(FriendActionType.Accept)));
            var msg = user.GetFriendsByType(FriendActionType.Accept).Single();
            Assert.Equal(("friend", energy), (msg.id, msg.type));
            Assert.True(user.EnergyStatus.IsFull);
            Assert.False(user.AcceptGift(msg, "message")); // refused while the lives are full
            Assert.True(user.HaveFriendsByType(FriendActionType.Accept));
            user.EnergyStatus.ReduceEnergy(1);
            int lives = user.EnergyStatus.Energy;
            user.ClickHead(msg.id, msg, "message", false); // the message row's button (the example's side bar has no message panel)
            Assert.Equal(lives + 1, user.EnergyStatus.Energy);
            Assert.False(user.HaveFriendsByType(FriendActionType.Accept));
            Assert.True(run.RunUntil(() => GameServer.Current.Commands.Contains("acceptGift")));
            Assert.Equal(2, GameServer.Current.Commands.Count(c => c == "sendGift")); // the friend's and the one sent back
        }
    }

    // The friend-count box lists its tiers but offers none to a player without friends; Invite asks for the login,
    // which ends cancelled: nothing is granted.
    [Fact]
    public void FriendCountBoxInviteNeedsALogin() => Run(nameof(FriendCount));

    public static void FriendCount()
    {
        using (var run = ToMap(c => c["friendCountAwardEnableLevel"]["value"] = 0))
        {
            var user = run.Game.User;
            int cash = user.Cash;
            Assert.True(Find<FriendCountBoxEnter>().effect.gameObject.activeSelf);
            Find<FriendCountBoxEnter>().OnClick();
            var box = Box<FriendAwardBox>(run);
            Assert.Equal(FriendCountAwardConfig.Current.items.Count, box.items.Count(i => i.gameObject.activeSelf)); // a row per tier
            object loggedIn = null;
            QuabeRex.ModelBinder.BindProp(ModelPropKey.FacebookLoginLogout.ToString(), v => loggedIn = v);
            box.OnInvite();
            Assert.Equal(false, loggedIn);
            Assert.Null(Find<SendMessageBox>());
            Assert.Equal((0, 0, cash), (user.FriendCount, user.FriendCountAwardLimit, user.Cash));
        }
    }

    // A logged-in player's start box shows the rank bar, which asks the server for the friends'
    // scores of that level: only the player is ranked, on the bar's first row; the answer has the bar
    // redraw its list (it passed no level, and the bar's check of it threw).
    [Fact]
    public void StartBoxAsksForFriendsScores() => Run(nameof(FriendsScores));

    public static void FriendsScores()
    {
        using (var run = ToMap(facebook: true))
        {
            UnityEngine.Object.FindObjectsOfType<LevelButton>().First(b => b.Level == 1).OnClick();
            Box<LevelStart>(run);
            Assert.True(run.RunUntil(() => run.Game.User.HasUpdateScoresByLevel(1)));
            Assert.Contains("levelScores", GameServer.Current.Commands);
            Assert.Single(run.Game.User.GetRankItemsByLevel(1));
            var row = RankBar.Current._items[0].GetComponent<RankItem>(); // the start's row template, the player on it
            Assert.True(run.RunUntil(() => row.gameObject.activeSelf && row.indexText.text == "1"));
            Assert.DoesNotContain(run.Log, l => l.StartsWith("Exception")); // the answer marks the bar's level for a redraw
        }
    }

    // A pending share is offered on the map to a logged-in player; the share ends cancelled and
    // grants nothing. A guest's pending share is dropped unoffered.
    [Fact]
    public void ShareBoxShareEndsCancelled()
    {
        Run(nameof(Share));
        Run(nameof(GuestShare));
    }

    public static void GuestShare()
    {
        using (var run = ToMap(before: r => r.Game.shareType = ShareType.NeverGiveUp))
        {
            Assert.True(run.RunUntil(() => run.Game.shareType == ShareType.None));
            run.RunUntil(() => false, 60);
            Assert.Null(Find<ShareBox>());
        }
    }

    public static void Share()
    {
        using (var run = ToMap(facebook: true, before: r => r.Game.shareType = ShareType.NeverGiveUp))
        {
            var user = run.Game.User;
            int cash = user.Cash;
            object shared = null;
            QuabeRex.ModelBinder.BindProp(ModelPropKey.FacebookShare.ToString(), v => shared = v);
            Box<ShareBox>(run).OnShare();
            Assert.Equal(false, shared);
            Gone<ShareBox>(run);
            Assert.Equal((ShareType.None, cash), (run.Game.shareType, user.Cash));
        }
    }

    // At the e-mail level the map offers the e-mail box: a guest types an address, which the server
    // keeps; once the server reports it, a logged-in player's e-mail entry pays the reward. The Facebook
    // and auto panels open through their own calls.
    [Fact]
    public void AnEmailAddressIsGivenForTheReward() => Run(nameof(Email));

    public static void Email()
    {
        using (var run = ToMap(c => c["emailUnlocklevel"]["value"] = new JsonArray(0, 20)))
        {
            var user = run.Game.User;
            var input = Box<AskForEmailByInputPanel>(run);
            var field = (UnityEngine.UI.InputField)typeof(AskForEmailByInputPanel).GetField("_input", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(input);
            field.text = "not an address";
            input.OnOK();
            Assert.NotNull(Find<AskForEmailByInputPanel>());
            field.text = "player@mail.com";
            input.OnOK();
            Gone<AskForEmailByInputPanel>(run);
            Assert.True(run.RunUntil(() => GameServer.Current.Commands.Contains("saveEmail")));
            Facebook.Unity.AccessToken.TestLogIn("fb-me");
            run.Game.GotoMapScene(); // the next map entry's e-mail entry asks the server again
            MainLoopTests.ToMap(run);
            Assert.True(run.RunUntil(() => GameServer.Current.Commands.Count(c => c == "getEmailInfo") == 2));
            run.RunUntil(() => false, 60);
            int cash = user.Cash;
            UIEmailBonusEntry.current.OnIconClicked();
            Assert.Equal(cash + CommonConfig.MailRewardDamiondsCount, user.Cash);
            Box<MailBonusReward>(run).OnConfirm();
            Gone<MailBonusReward>(run);
            PopupPanelManager.Current.ShowAskForEmailFB();
            Box<AskForEmailByFaceBookPanel>(run).OnOK(); // the e-mail permission's login ends cancelled: the failure alert
            Gone<AskForEmailByFaceBookPanel>(run);
            Box<Alert>(run);
            PopupPanelManager.Current.ShowAskForEmailAuto();
            Box<AskForEmailByAutoPanel>(run).OnOK();
            Gone<AskForEmailByAutoPanel>(run);
            // the bonus is paid once: the entry the failed permission shows again only asks for the e-mail again
            Box<Alert>(run).OnEnsureClick();
            Gone<Alert>(run);
            int paid = user.Cash;
            UIEmailBonusEntry.current.OnIconClicked();
            Assert.Equal(paid, user.Cash);
            Box<AskForEmailByFaceBookPanel>(run);
        }
    }

    // A week race ended with a rank leaves a reward mail: the mail entry shows and opens the
    // week race reward box.
    [Fact]
    public void AWeekRaceRankLeavesARewardMail() => Run(nameof(AwardMail));

    public static void AwardMail()
    {
        using (var run = ToMap(before: r => r.Game.User.WeekRaceData.lastEndRank = 1))
        {
            var user = run.Game.User;
            Assert.True(UIAwardEmailEntry.current.button.activeSelf);
            UIAwardEmailEntry.current.OnClick();
            var awards = WeekRaceConfig.Instance.GetAwardBySettlementRewardItems(1);
            var award = awards.Single(); // this pack's first rank: 50 diamonds
            Assert.Equal(SysteItemType.Diamond, award.type);
            int cash = user.Cash;
            Box<WeekRaceRewardBox>(run).OnClick();
            Assert.Equal(0, user.WeekRaceData.lastEndRank);
            Assert.False(UIAwardEmailEntry.current.button.activeSelf);
            Assert.Equal(cash + award.num, user.Cash);
        }
    }

    // Back on the map after winning level 24 at the frontier, the rate box opens; OK opens the
    // store page.
    [Fact]
    public void RateBoxOpensTheStorePage() => Run(nameof(Rate));

    public static void Rate()
    {
        using (var run = ToMap(before: r => { r.Game.currLevel = 24; r.Game.lastLevelResult = LevelResult.Win; r.Game.lastLevelIsClosed = true; }))
        {
            Box<EvaluationBox>(run).OnConfirm();
            Gone<EvaluationBox>(run);
            Assert.Single(EngineHost.OpenedUrls);
        }
    }
}
