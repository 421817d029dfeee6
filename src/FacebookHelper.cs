/*
 * Wraps the Facebook SDK and caches what it fetches: friend lists, display names by id, and square
 * pictures as sprites. A login result updates the user model, starts a friend refresh and a server
 * sync, and is announced through ModelBinder. Later lookups read the caches, which
 * AddDownloadNameId and AddDownloadPictureId fill in the background, announcing each new entry
 * with its id. Every share story goes through one private method, so the public share calls differ
 * only in title and text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using QuabeRex;

/// <summary>
/// The game's side of the Facebook sign-in: login and logout, the friend lists, names and
/// pictures, app requests (gifts, invites) and the share stories. Results come back through
/// ModelBinder (FacebookLoginLogout, FacebookShare, UserFriends, Picture, FacebookName).
/// </summary>
public class FacebookHelper : MonoBehaviour
{
    /// <summary>
    /// Points at the instance whose Awake ran last.
    /// </summary>
    public static FacebookHelper Instance { get; private set; }

    public bool debugInfo;
    /// <summary>
    /// Link that every share story points to; the Uri constructor throws on a value that is not an
    /// absolute URI.
    /// </summary>
    public string appLikeUrl = "https://www.facebook.com/";
    private static readonly string[] ReadPermissions = { "public_profile", "user_friends" };
    /// <summary>
    /// Caches keyed by Facebook user id; LogOut leaves both in place and replaces only the friend
    /// lists.
    /// </summary>
    private readonly Dictionary<string, Sprite> _pictures = new Dictionary<string, Sprite>();
    private readonly Dictionary<string, string> _names = new Dictionary<string, string>();
    /// <summary>
    /// Filled from /me/invitable_friends, while _gameFriends comes from /me/friends; each refresh
    /// swaps in a new dictionary rather than editing the old one.
    /// </summary>
    private Dictionary<string, FacebookFriend> _allFriends = new Dictionary<string, FacebookFriend>();
    private Dictionary<string, FacebookFriend> _gameFriends = new Dictionary<string, FacebookFriend>();

    public bool Active
    {
        get { return FB.IsInitialized; }
    }

    public bool IsLoggedIn
    {
        get { return FB.IsLoggedIn; }
    }

    public string CurrFacebookId
    {
        // Empty, not null, when logged out or when there is no access token.
        get { return FB.IsLoggedIn && AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : string.Empty; }
    }

    public Dictionary<string, FacebookFriend> AllFriends
    {
        get { return _allFriends; }
    }

    public Dictionary<string, FacebookFriend> GameFriends
    {
        get { return _gameFriends; }
    }

    void Awake()
    {
        Instance = this;
        // Init runs only when the SDK is not yet initialized, so a second helper does not start it
        // again.
        if (!FB.IsInitialized)
            FB.Init();
    }

    public void LogIn(FacebookLoginSourceType source)
    {
        // The result arrives later through OnLogIn, together with the source that started the
        // login.
        FB.LogInWithReadPermissions(ReadPermissions, result => OnLogIn(source, result));
    }

    private void OnLogIn(FacebookLoginSourceType source, ILoginResult result)
    {
        GameManager game = GameManager.Instance;
        // Success needs all three: the SDK reports a session, the user did not cancel, and there
        // is no error text.
        bool succ = FB.IsLoggedIn && !result.Cancelled && string.IsNullOrEmpty(result.Error);
        if (debugInfo)
            Debug.Log("[Facebook] login from " + source + ": " + (succ ? "ok" : result.Cancelled ? "cancelled" : result.Error));
        if (succ)
        {
            // The Facebook id becomes the user's uid before the server sync below, so that sync
            // goes out under this id.
            game.User.uid = CurrFacebookId;
            game.User.LoginPlatform = PlatformType.Facebook;
            if (source == FacebookLoginSourceType.FacebookConnectAwardBox)
                game.connectFacebookAwardStatus = FacebookConnectAwardStatus.Succ;
            RefreshFriends();
            GameServerHelper.Instance.SyncCurrUserData();
            GameManager.Instance.EvtelorHelper.LoginSuccess(0, game.User.uid, game.User.devId);
        }
        else
        {
            if (source == FacebookLoginSourceType.FacebookConnectAwardBox)
                game.connectFacebookAwardStatus = FacebookConnectAwardStatus.Failed;
            // The failure box appears only for errors: a cancel shows nothing, and a login the
            // game started on its own (Auto) fails silently.
            if (!result.Cancelled && source != FacebookLoginSourceType.Auto)
                PopupPanelManager.Current.ShowFacebookLoginLogoutBox(FacebookLoginLogoutType.loginFailed);
        }
        // Announced on success and on failure alike, with the outcome as the value.
        ModelBinder.OnPropChanged(ModelPropKey.FacebookLoginLogout.ToString(), succ);
    }

    public void LogOut()
    {
        FB.LogOut();
        // New empty dictionaries rather than Clear, so a caller still holding the old ones from
        // AllFriends keeps their old contents.
        _allFriends = new Dictionary<string, FacebookFriend>();
        _gameFriends = new Dictionary<string, FacebookFriend>();
        GameManager.Instance.User.LoginPlatform = PlatformType.None;
        ModelBinder.OnPropChanged(ModelPropKey.FacebookLoginLogout.ToString(), false);
    }

    public void AskEmailPermission()
    {
        FB.LogInWithReadPermissions(new string[] { "email" }, result =>
        {
            // Declining, an error or a lost session all end at the failure panel; only a granted
            // permission goes on to read the address.
            if (!FB.IsLoggedIn || result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                EmailManager.Instance.ShowFailedToGetEmailPanel();
                return;
            }
            FB.API("/me?fields=email", HttpMethod.GET, r =>
            {
                object email;
                // The address is uploaded only when the Graph answer has an email field; an answer
                // without one also shows the failure panel.
                if (string.IsNullOrEmpty(r.Error) && r.ResultDictionary != null && r.ResultDictionary.TryGetValue("email", out email))
                    GameServerHelper.Instance.UploadInputMail(email.ToString());
                else
                    EmailManager.Instance.ShowFailedToGetEmailPanel();
            });
        });
    }

    /// <summary>Checks a Graph object (a friend or a request); the callback gets the error, or null.</summary>
    public void API(string id, Action<string> callBack)
    {
        if (!IsLoggedIn)
        {
            // When offline, the callback runs at once with this non-empty text, just as a failed
            // Graph call would report an error.
            callBack("Facebook is not connected");
            return;
        }
        FB.API("/" + id, HttpMethod.GET, r => callBack(r.Error));
    }

    private void RefreshFriends()
    {
        // Both requests run at once and each answers on its own; both announce the same
        // UserFriends key, so listeners hear it twice per refresh.
        FB.API("/me/friends?fields=id,name", HttpMethod.GET, r => _gameFriends = ReadFriends(r, ModelPropKey.UserFriends));
        FB.API("/me/invitable_friends?fields=id,name", HttpMethod.GET, r => _allFriends = ReadFriends(r, ModelPropKey.UserFriends));
    }

    private Dictionary<string, FacebookFriend> ReadFriends(IGraphResult r, ModelPropKey key)
    {
        Dictionary<string, FacebookFriend> friends = new Dictionary<string, FacebookFriend>();
        object data;
        // On an error, or an answer without a data list, the result is an empty dictionary and the
        // change is still announced, so the list it replaces is emptied.
        if (string.IsNullOrEmpty(r.Error) && r.ResultDictionary != null && r.ResultDictionary.TryGetValue("data", out data) && data is List<object>)
        {
            foreach (object o in (List<object>)data)
            {
                Dictionary<string, object> f = o as Dictionary<string, object>;
                if (f == null || !f.ContainsKey("id"))
                    continue;
                // A friend without a name is listed under its id; every name read here also fills
                // the shared name cache.
                string id = f["id"].ToString(), name = f.ContainsKey("name") ? f["name"].ToString() : id;
                friends[id] = new FacebookFriend(id, name);
                _names[id] = name;
            }
        }
        ModelBinder.OnPropChanged(key.ToString());
        return friends;
    }

    public string GetNameById(string id)
    {
        string name;
        return _names.TryGetValue(id, out name) ? name : null;
    }

    public void AddDownloadNameId(string id)
    {
        // Only the cache is checked, so calls for the same id made before the first answer each
        // send a request; a failed request stores nothing, so the next call tries again.
        if (!IsLoggedIn || _names.ContainsKey(id))
            return;
        FB.API("/" + id + "?fields=name", HttpMethod.GET, r =>
        {
            object name;
            if (string.IsNullOrEmpty(r.Error) && r.ResultDictionary != null && r.ResultDictionary.TryGetValue("name", out name))
            {
                _names[id] = name.ToString();
                ModelBinder.OnPropChanged(ModelPropKey.FacebookName.ToString(), id);
            }
        });
    }

    public Sprite GetPictureById(string id)
    {
        Sprite sprite;
        return _pictures.TryGetValue(id, out sprite) ? sprite : null;
    }

    public void SetPictureById(string id, Sprite sprite)
    {
        _pictures[id] = sprite;
    }

    public void AddDownloadPictureId(string id)
    {
        if (!IsLoggedIn || _pictures.ContainsKey(id))
            return;
        FB.API("/" + id + "/picture?type=square", HttpMethod.GET, r =>
        {
            Texture2D t = r.Texture;
            if (!string.IsNullOrEmpty(r.Error) || t == null)
                return;
            // The sprite covers the whole texture with a centred pivot at 100 pixels per unit, so
            // a 50×50 picture is half a unit wide.
            SetPictureById(id, Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100f));
            ModelBinder.OnPropChanged(ModelPropKey.Picture.ToString(), id);
        });
    }

    public void InviteByRequest(List<string> ids, object data)
    {
        // No callback is passed, so whether the invite went out is not reported.
        FB.AppRequest("Come and play with me!", ids, null, null, null, data != null ? data.ToString() : string.Empty, "Invite", null);
    }

    /// <summary>Sends an app request (a gift or an ask) to the friends; the callback tells whether it went out.</summary>
    public void RequestFriends(List<string> ids, string key, Action<bool> callBack = null)
    {
        if (!IsLoggedIn)
        {
            if (callBack != null)
                callBack(false);
            return;
        }
        FB.AppRequest("A gift for you!", ids, null, null, null, key, "Gift", r =>
        {
            if (callBack != null)
                callBack(!r.Cancelled && string.IsNullOrEmpty(r.Error) && !string.IsNullOrEmpty(r.RequestID));
        });
    }

    public void TrackPay(float amount, string currency)
    {
        FB.LogPurchase(amount, currency);
    }

    /// <summary>Whether a share is offered now: only to a connected player.</summary>
    public bool ShareByOrder()
    {
        // Depends on nothing but the login state.
        return IsLoggedIn;
    }

    private void Share(FacebookShareSourceType source, string title, string description)
    {
        if (debugInfo)
            Debug.Log("[Facebook] share " + title + " from " + source);
        // The FacebookShare change carries true only for a share that was neither cancelled nor
        // failed.
        FB.ShareLink(new Uri(appLikeUrl), title, description, null, r =>
            ModelBinder.OnPropChanged(ModelPropKey.FacebookShare.ToString(), !r.Cancelled && string.IsNullOrEmpty(r.Error)));
    }

    /// <summary>
    /// Example: level 12 with 3 stars and 5000 points gives the title "Level 12 passed" and the
    /// text "3 stars, 5000 points".
    /// </summary>
    public void SharePassLevel(FacebookShareSourceType source, LevelSuccInfo info) { Share(source, "Level " + info.level + " passed", info.stars + " stars, " + info.score + " points"); }
    /// <summary>
    /// Each ...New method forwards to its plain twin, so both post the same story.
    /// </summary>
    public void SharePassLevelNew(FacebookShareSourceType source, LevelSuccInfo info) { SharePassLevel(source, info); }
    public void ShareHalloweenPassLevelNew(FacebookShareSourceType source) { Share(source, "Halloween level passed", string.Empty); }
    public void BeatFriends(FacebookShareSourceType source, string name) { Share(source, "I beat " + name + "!", string.Empty); }
    public void BeatFriendsNew(FacebookShareSourceType source, string name) { BeatFriends(source, name); }
    public void SurpassFriends(FacebookShareSourceType source, string name, int level) { Share(source, "I passed " + name + " at level " + level + "!", string.Empty); }
    public void SurpassFriendsNew(FacebookShareSourceType source, string name, int level) { SurpassFriends(source, name, level); }
    public void GotAward(FacebookShareSourceType source, string award, string desc) { Share(source, award, desc); }
    public void GotAwardNew(FacebookShareSourceType source, string award, string desc) { GotAward(source, award, desc); }
    public void BombMaker(FacebookShareSourceType source) { Share(source, "Bomb maker", string.Empty); }
    public void BombMakerNew(FacebookShareSourceType source) { BombMaker(source); }
    public void ColorBombTrigger(FacebookShareSourceType source) { Share(source, "Colour bomb!", string.Empty); }
    public void ColorBombTriggerNew(FacebookShareSourceType source) { ColorBombTrigger(source); }
    public void LuckyBaby(FacebookShareSourceType source) { Share(source, "Lucky baby", string.Empty); }
    public void LuckyBabyNew(FacebookShareSourceType source) { LuckyBaby(source); }
    public void NeverGiveUp(FacebookShareSourceType source) { Share(source, "Never give up", string.Empty); }
    public void NeverGiveUpNew(FacebookShareSourceType source) { NeverGiveUp(source); }
    public void ThrillingPass(FacebookShareSourceType source) { Share(source, "A thrilling pass", string.Empty); }
    public void ThrillingPassNew(FacebookShareSourceType source) { ThrillingPass(source); }
    public void WeekRaceEndReward(int rank, FacebookShareSourceType source) { Share(source, "Week race: rank " + rank, string.Empty); }
    public void WeekRaceEndRewardNew(int rank, FacebookShareSourceType source) { WeekRaceEndReward(rank, source); }
    public void WeekRaceFirstGetLemon(int num, FacebookShareSourceType source) { Share(source, "Week race: " + num + " lemons", string.Empty); }
    public void WeekRaceFirstGetLemonNew(int num, FacebookShareSourceType source) { WeekRaceFirstGetLemon(num, source); }
    public void WeekRaceFirstSurpassSelf(int score, FacebookShareSourceType source) { Share(source, "Week race: new best " + score, string.Empty); }
    public void WeekRaceFirstSurpassSelfNew(int score, FacebookShareSourceType source) { WeekRaceFirstSurpassSelf(score, source); }
    public void WeekRaceLevelEnd(int score, FacebookShareSourceType source) { Share(source, "Week race: " + score + " points", string.Empty); }
    public void WeekRaceLevelEndNew(int score, FacebookShareSourceType source) { WeekRaceLevelEnd(score, source); }
    public void WeekRaceStageReward(FacebookShareSourceType source) { Share(source, "Week race stage reward", string.Empty); }
    public void WeekRaceStageRewardNew(FacebookShareSourceType source) { WeekRaceStageReward(source); }
}
