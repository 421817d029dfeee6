/*
 * Turns game events into named log calls. Log joins the arguments with dots into one string and
 * sends it, or sends the key alone when there are no arguments. Every bridge call is guarded by
 * OnAndroid, so off Android nothing is sent. Init also logs open_app. One lazily made instance is
 * shared by all callers.
 */
using UnityEngine;

/// <summary>
/// The game's analytics and login reports to the Holaverse/Evtelor bridge (GameManager hands it
/// out as both HolaverseHelper and EvtelorHelper). On Android each report goes to the bridge; other
/// platforms have no bridge, so the reports are dropped.
/// </summary>
public class HolaverseHelper
{
    private const string ProductId = "YOUR_PRODUCT_ID", ChannelId = "default";
    private static HolaverseHelper _instance;
    public static HolaverseHelper Instance
    {
        get { return _instance ?? (_instance = new HolaverseHelper()); }
    }

    private static bool OnAndroid
    {
        get { return Application.platform == RuntimePlatform.Android; }
    }

    private void Log(string key, params object[] values)
    {
        if (!OnAndroid)
            return;
        // A null argument becomes an empty string, so the arguments 12 and 1 send "12.1", and null
        // with 3 sends ".3".
        string value = string.Join(".", System.Array.ConvertAll(values, v => v == null ? string.Empty : v.ToString()));
        // With no arguments the joined string would be empty, so the key-only call is used
        // instead.
        if (values.Length == 0)
            Holaverse.Log(key);
        else
            Holaverse.LogString(key, value);
    }

    public void Init()
    {
        if (OnAndroid)
            Holaverse.Init(ProductId, ChannelId);
        // Init reports open_app itself, so also calling OpenApp reports it twice.
        OpenApp();
    }

    /// <summary>type 0 is a Facebook login (uid), 1 a guest (devId).</summary>
    public void LoginSuccess(int type, string uid, string devId)
    {
        // Every login type is logged; only type 0 also passes the uid and device id to the
        // bridge's Facebook login.
        Log("login_success", type, uid, devId);
        if (OnAndroid && type == 0)
            Holaverse.FacebookLogin(ProductId, uid, devId);
    }

    public void GuessLogin()
    {
        Log("guest_login");
        // Besides the log, calls the bridge's GuessLogin with the product id alone.
        if (OnAndroid)
            Holaverse.GuessLogin(ProductId);
    }

    public void OpenApp() { Log("open_app"); }
    public void LoginSelect(int type) { Log("login_select", type); }
    /// <summary>
    /// Logs under login_succ with only the type, a key separate from LoginSuccess's login_success.
    /// </summary>
    public void LoginSucc(int type) { Log("login_succ", type); }
    public void UseItem(int itemId) { Log("use_item", itemId); }
    public void GetEnergy(int source, int num) { Log("get_energy", source, num); }
    public void StartLevel(int level) { Log("start_level", level); }
    public void LevelEnd(LevelLog log) { Log("level_end", log.level, log.result); }
    public void FirstThreeStar(int level) { Log("first_three_star", level); }
    public void UseDiamond(int type, int id, int num, int price) { Log("use_diamond", type, id, num, price); }
    public void PurchaseBoxOpen(string source) { Log("purchase_box_open", source); }
    public void PurchaseStartBuy(string source, string iapKey) { Log("purchase_start_buy", source, iapKey); }
    public void TutorEnd(int tutorId) { Log("tutor_end", tutorId); }
    public void SendFriendsInvitation(string uid) { Log("send_friends_invitation", uid); }
    public void GoToInviteFriends(string uid) { Log("go_to_invite_friends", uid); }
    public void ExitGame(int energy, int cash) { Log("exit_game", energy, cash); }
    public void Duration(int seconds) { Log("duration", seconds); }
    public void DailySign() { Log("daily_sign"); }
    public void ClickLevelButton(int level) { Log("click_level_button", level); }
    public void ClickIcon(int icon) { Log("click_icon", icon); }
    /// <summary>
    /// The enum overloads pass the enum's integer value, so both forms log the same number.
    /// </summary>
    public void ClickIcon(BULogType icon) { ClickIcon((int)icon); }
    public void AdTrack(int type) { Log("ad_track", type); }
    public void AdTrack(EHolaAdType type) { AdTrack((int)type); }
}
