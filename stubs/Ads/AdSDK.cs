// Stand-in for the ad mediation SDK's engine component (AdSDK with its Avidly* callbacks): no ad is
// ever ready. Only a test's own call (TestMakeRewardReady / TestMakeInterstitialReady) makes one
// ready; showing it then plays it through its callbacks, run by the AdSDK component: open (show) on
// the next frame, and on the frame after, for a rewarded video given or abandoned, then close.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdSDK : MonoBehaviour
{
    public static Action<string, string> AvidlyRewardDidOpenCallback;
    public static Action<string, string> AvidlyRewardDidClickCallback;
    public static Action<string, string> AvidlyRewardDidGivenCallback;
    public static Action<string, string> AvidlyRewardDidAbandonCallback;
    public static Action<string, string> AvidlyRewardDidCloseCallback;
    public static Action<string, string> AvidlyInterstitialDidShowCallback;
    public static Action<string, string> AvidlyInterstitialDidClickCallback;
    public static Action<string, string> AvidlyInterstitialDidCloseCallback;

    sealed class Showing { public string placeId; public bool reward, watched, opened; }

    static readonly Queue<bool> readyRewards = new Queue<bool>();
    static readonly List<string> readyInterstitials = new List<string>();
    static readonly Queue<Showing> showing = new Queue<Showing>();

    public static void initPolyAdSDK() { }
    public static void setManifestPackageName(string packageName) { }

    public static bool isRewardReady() => readyRewards.Count > 0;
    public static bool isInterstitialReady(string placeId) => readyInterstitials.Contains(placeId);

    public static void showRewardAd(string placeId)
    {
        if (readyRewards.Count > 0) showing.Enqueue(new Showing { placeId = placeId, reward = true, watched = readyRewards.Dequeue() });
    }

    public static void showIntersitialAd(string placeId)
    {
        if (readyInterstitials.Remove(placeId)) showing.Enqueue(new Showing { placeId = placeId });
    }

    /// <summary>For tests only: one rewarded video becomes ready; when shown it is watched to the end (reward given) or abandoned.</summary>
    public static void TestMakeRewardReady(bool watchedToEnd = true) => readyRewards.Enqueue(watchedToEnd);

    /// <summary>For tests only: one interstitial becomes ready for this placement.</summary>
    public static void TestMakeInterstitialReady(string placeId) => readyInterstitials.Add(placeId);

    void Update()
    {
        if (showing.Count == 0) return;
        var ad = showing.Peek();
        if (!ad.opened)
        {
            ad.opened = true;
            (ad.reward ? AvidlyRewardDidOpenCallback : AvidlyInterstitialDidShowCallback)?.Invoke(ad.placeId, string.Empty);
            return;
        }
        showing.Dequeue();
        if (ad.reward)
        {
            (ad.watched ? AvidlyRewardDidGivenCallback : AvidlyRewardDidAbandonCallback)?.Invoke(ad.placeId, string.Empty);
            AvidlyRewardDidCloseCallback?.Invoke(ad.placeId, string.Empty);
        }
        else AvidlyInterstitialDidCloseCallback?.Invoke(ad.placeId, string.Empty);
    }
}
