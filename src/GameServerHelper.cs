using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// Talks to the game server: one signed POST per GameServerRequestCmd (body from
/// GameServerRequestItem.GetMessage, header sign = md5(body + signKey)); each answer is a JSON
/// object whose "ret" is 0 on success. Without a reachable server every callback gets ret -1 and
/// the game goes on offline.
/// </summary>
public class GameServerHelper : MonoBehaviour
{
    public const int NetError = -1;
    public static GameServerHelper Instance { get; private set; }
    /// <summary>
    /// Set once a full sync, load and then save, has been answered.
    /// </summary>
    public static bool HadSyncByServer;

    public string signKey = string.Empty;
    public bool CanSync = true;
    /// <summary>
    /// True while a sync request is out, so a second SyncCurrUserData call returns at once.
    /// </summary>
    private bool _syncing;

    void Awake()
    {
        Instance = this;
    }

    public string GetUrl()
    {
        return ServerSettings.GameServerUrl;
    }

    private static MTJSONObject Msg(UserModel user)
    {
        MTJSONObject msg = MTJSONObject.CreateDict();
        // A null user means the current one; with no current user, both ids are sent empty.
        if (user == null)
            user = GameManager.Instance.User;
        msg.Set("uid", user != null ? user.uid : string.Empty);
        msg.Set("devId", user != null ? user.devId : string.Empty);
        return msg;
    }

    private void Send(GameServerRequestCmd cmd, MTJSONObject msg, GameServerRequestItem.ItemRequestResult callBack)
    {
        // msg is turned into text here, so fields set on it afterwards are not sent.
        GameServerRequestItem item = new GameServerRequestItem(new GameServerRequestBaseItem(cmd, msg.ToString()));
        item.callBack = callBack;
        StartCoroutine(Post(item));
    }

    private IEnumerator Post(GameServerRequestItem item)
    {
        string body = item.GetMessage();
        Dictionary<string, string> headers = new Dictionary<string, string>();
        // The signature is the MD5 of the exact body followed by signKey, so the body must not
        // change after this line.
        headers["sign"] = MTSecurity.Md5Sum(body + signKey);
        headers["Content-Type"] = "application/json";
        // The request goes to the server URL plus "api"; giving WWW a body makes it a POST.
        WWW www = new WWW(GetUrl() + "api", Encoding.UTF8.GetBytes(body), headers);
        yield return www;
        // Stays -1 on a transport error, on an answer that is not a JSON object, or on an object
        // without "ret". So ret 0 always comes with a parsed answer, which lets callbacks read res
        // once ret is 0.
        int ret = NetError;
        MTJSONObject res = null;
        if (string.IsNullOrEmpty(www.error))
        {
            res = MTJSON.Deserialize(www.text, true);
            if (res != null && res.isDict)
                ret = res.GetInt("ret", NetError);
        }
        // The callback runs for failures too; res is null unless the answer parsed.
        if (item.callBack != null)
            item.callBack(ret, item, res);
    }

    private IEnumerator Get(string path, Action<WWW> callBack)
    {
        UserModel user = GameManager.Instance.User;
        // devId is joined with & when the path already has a query, so "time/user/set?offset=5"
        // becomes "...?offset=5&devId=...".
        WWW www = new WWW(GetUrl() + path + (path.Contains("?") ? "&" : "?") + "devId=" + WWW.EscapeURL(user != null ? user.devId : string.Empty));
        yield return www;
        // The WWW is handed over whether or not it failed.
        if (callBack != null)
            callBack(www);
    }

    /// <summary>
    /// Merges the server's copy of the user into the local one, then saves the merged user back;
    /// the local variations sent are folded into the bases once the save is answered.
    /// </summary>
    public void SyncCurrUserData()
    {
        UserModel user = GameManager.Instance.User;
        // Nothing is sent while syncing is off, when there is no user, or while a sync is already
        // running.
        if (!CanSync || user == null || _syncing)
            return;
        _syncing = true;
        Send(GameServerRequestCmd.user, Msg(user), (ret, req, res) =>
        {
            _syncing = false;
            // The merge is dropped on failure, and also when the player changed while the request
            // was out, so one user's data never lands on another.
            if (ret != 0 || user != GameManager.Instance.User)
                return;
            MTJSONObject saved = res.Get("user");
            if (saved != null && saved.isDict)
                user.DeserializeFromJson(saved, false, true);
            // Busy again during the save, so the guard above covers both requests.
            _syncing = true;
            // The server variation is cached before serializing, and local variations are cleared
            // only after a successful save, so a failed save leaves them for the next sync.
            user.CacheServerVariation();
            MTJSONObject msg = Msg(user);
            msg.Set("user", user.SerializeToJson(true));
            Send(GameServerRequestCmd.save, msg, (ret2, req2, res2) =>
            {
                _syncing = false;
                if (ret2 != 0)
                    return;
                // Only a successful save clears the local variations and marks the user data
                // dirty.
                user.ClearLocalVariationValues();
                HadSyncByServer = true;
                GameManager.Instance.MarkUserDataIsDirty();
            });
        });
    }

    /// <summary>Saves a user that is being logged out, so its progress stays on the server.</summary>
    public void AddOfflineSyncUser(UserModel user)
    {
        // Sent without a callback and outside the _syncing and CanSync checks, so it goes out even
        // during a running sync.
        MTJSONObject msg = Msg(user);
        msg.Set("user", user.SerializeToJson(true));
        Send(GameServerRequestCmd.save, msg, null);
    }

    public void GetFunctionInfo()
    {
        Send(GameServerRequestCmd.getFunctionInfo, Msg(null), (ret, req, res) =>
        {
            UserModel user = GameManager.Instance.User;
            if (ret != 0 || user == null)
                return;
            // The whole answer object is read into FunctionStatus, then the result event fires.
            user.FunctionStatus.DeserializeFromJson(res, false);
            GameManager.Instance.MarkUserDataIsDirty();
            EventManager.ExecuteEvent(TTEvent.OnFunctionInfoResult.ToString());
        });
    }

    public void GetDailyBonusInfo(GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.getContinuousLoginInfo, Msg(null), callBack);
    }

    public void TellServerDailyBonusSuc()
    {
        // With no callback, the game does not learn whether the server recorded the bonus.
        Send(GameServerRequestCmd.getTodayBonus, Msg(null), null);
    }

    public void GetLevelActivityInfo(GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.getLevelActivityInfo, Msg(null), callBack);
    }

    public void GetBuyDiamondActivityInfo(GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.getBuyDiamondActivityInfo, Msg(null), callBack);
    }

    public void RequestAdConfig(GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.getAdConfig, Msg(null), callBack);
    }

    public void RequestDeepLinkReward(int id, string key)
    {
        MTJSONObject msg = Msg(null);
        msg.Set("id", id);
        // A null key is sent as an empty string.
        msg.Set("key", key ?? string.Empty);
        Send(GameServerRequestCmd.getDeeplinkReward, msg, (ret, req, res) =>
        {
            // Any non-zero ret, from the network or from the server, is reported as
            // FailedConnentNet with no award.
            if (ret == 0)
                Singleton<DeepLinkRewardHelper>.Instance.HandleRequestResult(res.GetInt("type", 0), res.GetString("award", string.Empty));
            else
                Singleton<DeepLinkRewardHelper>.Instance.HandleRequestResult((int)DeepLinkRewardType.FailedConnentNet, string.Empty);
        });
    }

    public void AddNotifyToken()
    {
        MTJSONObject msg = Msg(null);
        // The token is read from PlayerPrefs at send time; when none is stored, an empty string is
        // sent.
        msg.Set("token", PlayerPrefs.GetString("NotifyToken", string.Empty));
        Send(GameServerRequestCmd.addNotifyToken, msg, null);
    }

    public void CurrUserSendGift(int type, string uid, List<string> ids)
    {
        MTJSONObject msg = Msg(null);
        msg.Set("type", type);
        msg.Set("actionType", (int)FriendActionType.Accept); // what the receivers can do with it
        MTJSONObject friends = MTJSONObject.CreateList();
        foreach (string id in ids)
            friends.Add(id);
        msg.Set("friends", friends);
        Send(GameServerRequestCmd.sendGift, msg, null);
    }

    public void CurrUserAcceptGift(MessageInfo info)
    {
        MTJSONObject msg = Msg(null);
        msg.Set("id", info.id);
        msg.Set("type", info.type);
        Send(GameServerRequestCmd.acceptGift, msg, null);
    }

    /// <summary>Fetches the inbox and hands each kind of message to the user model.</summary>
    public void GetCurrUserInboxMessages()
    {
        Send(GameServerRequestCmd.getInboxMessages, Msg(null), (ret, req, res) =>
        {
            UserModel user = GameManager.Instance.User;
            // A failed request, or an answer without a messages list, changes nothing.
            MTJSONObject list = ret == 0 ? res.Get("messages") : null;
            if (user == null || list == null || !list.isList)
                return;
            Dictionary<FriendActionType, List<MessageInfo>> byType = new Dictionary<FriendActionType, List<MessageInfo>>();
            // The Accept list exists from the start, so UpdateFriendsByType runs for Accept even
            // when no such message came; other types are passed only when present.
            byType[FriendActionType.Accept] = new List<MessageInfo>();
            foreach (MTJSONObject m in list.list)
            {
                // A message without actionType counts as type 0.
                FriendActionType t = (FriendActionType)m.GetInt("actionType", 0);
                if (!byType.ContainsKey(t))
                    byType[t] = new List<MessageInfo>();
                byType[t].Add(new MessageInfo(m.GetString("id", string.Empty), t, m.GetInt("type", 0), m.GetInt("time", 0)));
            }
            foreach (var pair in byType)
                user.UpdateFriendsByType(pair.Key, pair.Value);
        });
    }

    public void UpdateCurrUserFriendsInfo()
    {
        MTJSONObject msg = Msg(null);
        msg.Set("friends", GameManager.Instance.User.GetFriendModelsJson());
        // Passes level -1 so OnFriends skips the per-level bookkeeping.
        Send(GameServerRequestCmd.friends, msg, (ret, req, res) => OnFriends(ret, res, ModelPropKey.UserFriends, -1));
    }

    public void UpdateCurrUserFriendsLevelScores(int level)
    {
        MTJSONObject msg = Msg(null);
        msg.Set("level", level);
        msg.Set("friends", GameManager.Instance.User.GetFriendModelsJson());
        Send(GameServerRequestCmd.levelScores, msg, (ret, req, res) => OnFriends(ret, res, ModelPropKey.FriendsLevelInfo, level));
    }

    private void OnFriends(int ret, MTJSONObject res, ModelPropKey key, int level)
    {
        UserModel user = GameManager.Instance.User;
        // A failed call, or an answer without a friends object, leaves all friend models as they
        // were.
        MTJSONObject friends = ret == 0 ? res.Get("friends") : null;
        if (user == null || friends == null || !friends.isDict)
            return;
        foreach (var pair in friends.dict)
            user.GetFriendModel(pair.Key, true).DeserializeFromJson(pair.Value, true);
        // Only UpdateCurrUserFriendsLevelScores passes a positive level, which is recorded as
        // updated.
        if (level > 0)
            user.AddUpdateScoresLevel(level);
        GameManager.Instance.MarkUserDataIsDirty();
        // Listeners get the level, or -1 for the plain friends update.
        ModelBinder.OnPropChanged(key.ToString(), level);
    }

    public void GetUserMailInfo(GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.getEmailInfo, Msg(null), callBack);
    }

    public void UploadInputMail(string email)
    {
        MTJSONObject msg = Msg(null);
        msg.Set("email", email);
        Send(GameServerRequestCmd.saveEmail, msg, null);
    }

    public void GetMailResult()
    {
        Send(GameServerRequestCmd.getMailResult, Msg(null), (ret, req, res) =>
        {
            if (ret == 0)
                EmailManager.Instance.SetUserEmailInfo(true, res.GetBool("hasGotEmail", false), res.GetBool("hasGotBonus", false));
        });
    }

    public void GetWeekRaceActivityInfo(GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.getWeekRaceActivityInfo, Msg(null), callBack);
    }

    private MTJSONObject RaceMsg(int id, int cycle)
    {
        MTJSONObject msg = Msg(null);
        msg.Set("id", id);
        // Week race requests name the race by its id and cycle index.
        msg.Set("cycleIndex", cycle);
        return msg;
    }

    public void JoinWeekRace(int id, int cycle, GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.joinWeekRace, RaceMsg(id, cycle), callBack);
    }

    public void UpdateWeekRaceScore(int id, int cycle, int score, GameServerRequestItem.ItemRequestResult callBack)
    {
        MTJSONObject msg = RaceMsg(id, cycle);
        msg.Set("score", score);
        Send(GameServerRequestCmd.updateWeekRaceScore, msg, callBack);
    }

    public void ClaimWeekRaceTotalScoreReward(int rewardId, GameServerRequestItem.ItemRequestResult callBack)
    {
        MTJSONObject msg = Msg(null);
        msg.Set("rewardId", rewardId);
        Send(GameServerRequestCmd.claimWeekRaceTotalScoreReward, msg, callBack);
    }

    public void ClaimWeekRaceEndReward(GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.claimWeekRaceEndReward, Msg(null), callBack);
    }

    public void GetWeekRaceGroupRankList(int id, int cycle, GameServerRequestItem.ItemRequestResult callBack)
    {
        Send(GameServerRequestCmd.getWeekRaceGroupRankList, RaceMsg(id, cycle), callBack);
    }

    public void confirmLastWeekRaceEndReward(int id, int cycle)
    {
        Send(GameServerRequestCmd.confirmLastWeekRaceEndReward, RaceMsg(id, cycle), null);
    }

    public void GetRealTime(Action<WWW> callBack)
    {
        // The time requests are plain GETs with devId in the query and no signature.
        StartCoroutine(Get("time/real", callBack));
    }

    public void GetUserTime(Action<WWW> callBack)
    {
        StartCoroutine(Get("time/user", callBack));
    }

    public void SetUserTimeOffset(int offset, Action<WWW> callBack)
    {
        // The offset already opens the query, so Get adds devId after &.
        StartCoroutine(Get("time/user/set?offset=" + offset, callBack));
    }

    public void ResetUserTime(Action<WWW> callBack)
    {
        StartCoroutine(Get("time/user/reset", callBack));
    }
}
