/*
 * Connects a Unity game to Android Java helper classes for rewarded-video and interstitial ads,
 * and to a channel class that supplies a user id. Start stores the Unity activity and the Java
 * class handles in static fields, records this GameObject's name, and initializes both ad helpers
 * on the Android UI thread, passing them that name. The private On… handlers each take one string,
 * log the call and pass the string on to the matching public static callback. The static query,
 * show and user-id methods use the cached handles, so they only work after Start has run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 这个类是对 Avidly 广告的封装
/// </summary>
public class AvidlyAdsManager : MonoBehaviour
{
    /// <summary>
    /// Filled from gameObject.name in Start and passed to every helper Init call; it stays empty
    /// until Start runs.
    /// </summary>
    private static string objectName = string.Empty;
    public static string rewardVideoAdSlot = "reward_video";
    public static string rewardVideoAdSlot_GetEnergy = "get_energy";
    public static string rewardVideoAdSlot_DailyBonus = "daily_bonus";
    public static string rewardVideoAdSlot_WeekRaceChance = "week_race_chance";
    public static string rewardVideoAdSlot_LevelFail = "level_fail";
    public static string rewardVideoAdSlot_FreeGift = "free_gift";

    public static string gamePassInterstitialAdSlot = "game_pass";

    /// <summary>
    /// The value parameter defaults to an empty string. Because the callbacks are static multicast
    /// delegates, subscribers attach with += and stay attached independent of any instance.
    /// </summary>
    public delegate void AdCallback(string value = "");

    /// <summary>
    /// These stay null until something subscribes, and the handlers use ?.Invoke, so an event with
    /// no listener is only logged.
    /// </summary>
    public static AdCallback onRewardVideoAdClicked;
    public static AdCallback onRewardVideoAdClosed;
    public static AdCallback onRewardVideoAdDisplayed;
    public static AdCallback onRewardVideoAdReward;
    public static AdCallback onRewardVideoAdDontReward;

    public static AdCallback onInterstitialAdClicked;
    public static AdCallback onInterstitialAdClosed;
    public static AdCallback onInterstitialAdDisplayed;

    /// <summary>
    /// All of these are null until Start runs, so calling any static method earlier throws
    /// NullReferenceException.
    /// </summary>
    private static AndroidJavaClass unityPlayer = null;
    private static AndroidJavaClass rewardVideoAdHelperClass = null;
    private static AndroidJavaClass interstitialAdHelperClass = null;
    private static AndroidJavaClass channelSClass = null;
    private static AndroidJavaObject currentActivity = null;

    /// <summary>
    /// Nothing in this class calls these handlers. Each one logs and then forwards its string
    /// argument unchanged.
    /// </summary>
    void OnRewardVideoAdClicked(string param)
    {
        Debug.LogFormat("[{0}] {1} invoked", nameof(AvidlyAdsManager), nameof(OnRewardVideoAdClicked));
        onRewardVideoAdClicked?.Invoke(param);
    }

    void OnRewardVideoAdClosed(string param)
    {
        Debug.LogFormat("[{0}] {1} invoked", nameof(AvidlyAdsManager), nameof(OnRewardVideoAdClosed));
        onRewardVideoAdClosed?.Invoke(param);
    }

    void OnRewardVideoAdDisplayed(string param)
    {
        Debug.LogFormat("[{0}] {1} invoked", nameof(AvidlyAdsManager), nameof(OnRewardVideoAdDisplayed));
        onRewardVideoAdDisplayed?.Invoke(param);
    }

    void OnRewardVideoAdReward(string param)
    {
        Debug.LogFormat("[{0}] {1} invoked", nameof(AvidlyAdsManager), nameof(OnRewardVideoAdReward));
        onRewardVideoAdReward?.Invoke(param);
    }

    void OnRewardVideoAdDontReward(string param)
    {
        // This is the only handler whose log line includes the param value.
        Debug.LogFormat("[{0}] {1} invoked param = {2}", nameof(AvidlyAdsManager), nameof(OnRewardVideoAdDontReward), param);
        onRewardVideoAdDontReward?.Invoke(param);
    }

    void OnInterstitialAdClicked(string param)
    {
        Debug.LogFormat("[{0}] {1} invoked", nameof(AvidlyAdsManager), nameof(OnInterstitialAdClicked));
        onInterstitialAdClicked?.Invoke(param);
    }

    void OnInterstitialAdClosed(string param)
    {
        Debug.LogFormat("[{0}] {1} invoked", nameof(AvidlyAdsManager), nameof(OnInterstitialAdClosed));
        onInterstitialAdClosed?.Invoke(param);
    }

    void OnInterstitialAdDisplayed(string param)
    {
        Debug.LogFormat("[{0}] {1} invoked", nameof(AvidlyAdsManager), nameof(OnInterstitialAdDisplayed));
        onInterstitialAdDisplayed?.Invoke(param);
    }

    // Use this for initialization
    void Start()
    {
        // objectName is set before the Init calls so that both helpers receive the real name
        // instead of an empty string.
        objectName = gameObject.name;
        unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        rewardVideoAdHelperClass = new AndroidJavaClass("com.galroro.fruitmatch.casual.AvidlyRewardVideoAdHelper");
        interstitialAdHelperClass = new AndroidJavaClass("com.galroro.fruitmatch.casual.AvidlyInterstitialAdHelper");
        channelSClass = new AndroidJavaClass("com.statistics.channel.ChannelS");

        InitRewardVideoAd();
        // Only the game_pass slot is initialized for interstitials here. Other slots must be set
        // up through InitInterstitialAd before use.
        InitInterstitialAd(gamePassInterstitialAdSlot);
    }

    /// <summary>
    /// [必须] 初始化激励视频
    /// </summary>
    public static void InitRewardVideoAd()
    {
        // The lambda reads the static fields when the runnable runs on the UI thread, not when it
        // is queued.
        AndroidJavaRunnable mk = () =>
        {
            rewardVideoAdHelperClass.CallStatic("Init", currentActivity, objectName);
        };
        currentActivity.Call("runOnUiThread", mk);
    }

    /// <summary>
    /// 激励视频是否已经准备好了
    /// </summary>
    /// <returns></returns>
    public static bool IsRewardVideoAdReady()
    {
        // Unlike Init, this call runs directly on the calling thread rather than through
        // runOnUiThread.
        return rewardVideoAdHelperClass.CallStatic<bool>("IsReady");
    }

    /// <summary>
    /// 播放激励视频，返回是否成功播放
    /// </summary>
    /// <returns></returns>
    public static bool PlayRewardVideoAd(string adSlot)
    {
        // Returns only the boolean from the Java Show call. Events such as reward or close arrive
        // separately through the handlers above.
        return rewardVideoAdHelperClass.CallStatic<bool>("Show", adSlot);
    }

    public static void InitInterstitialAd(string adSlot)
    {
        AndroidJavaRunnable mk = () =>
        {
            // Captures adSlot, so each queued runnable initializes the slot it was created with.
            interstitialAdHelperClass.CallStatic("Init", currentActivity, objectName, adSlot);
        };
        currentActivity.Call("runOnUiThread", mk);
    }

    public static bool IsInterstitialAdReady(string adSlot)
    {
        return interstitialAdHelperClass.CallStatic<bool>("IsReady", adSlot);
    }

    public static bool PlayInterstitialAd(string adSlot)
    {
        return interstitialAdHelperClass.CallStatic<bool>("Show", adSlot);
    }

    public static string GetUserId()
    {
        // The instance is fetched again on every call and is not cached.
        var channelClass = channelSClass.CallStatic<AndroidJavaObject>("getInstance");
        return channelClass.Call<string>("getUserId", currentActivity);
    }
}
