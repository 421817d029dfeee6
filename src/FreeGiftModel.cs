/*
 * Decides once per level whether a free gift is offered, on which step, how many diamonds it holds
 * and whether a video ad plays with it. InitLevelFreeGift must run before ShouldShowLevelFreeGift
 * gives a meaningful answer.
 */
using UnityEngine;
using QuabeRex.Actions;

public class FreeGiftModel
{
    private bool _currentLevelShowGift;

    private int _giftStep;

    private int _diamond;

    private bool _playVideoAd;

    public bool CouldGainLevelFreeGift;

    public FreeGiftModel()
    {

    }

    public bool CurrentLevelNeedShowGift {
        get {
            return _currentLevelShowGift;
        }
    }

    public int Diamond {
        get {
            return _diamond;
        }
    }

    public bool NeedPlayVideoAd {
        get {
            return _playVideoAd;
        }
    }

    public bool ShouldShowLevelFreeGift(int step)
    {
        if (!_currentLevelShowGift)
        {
            return false;
        }

        if (_giftStep == step)
        {
            return true;
        }

        return false;
    }

    public void InitLevelFreeGift()
    {
        bool canPlay = QuabeRex.Singleton<AdManager>.Instance.CanPlay(AdEntry.rewardVideoAd_FreeGift_Level_Watch);

        if (!canPlay)
        {
            _currentLevelShowGift = false;
            // Returning early leaves the gift step, diamonds and ad flag from the previous
            // initialization untouched.
            return;
        }

        AdConfig config = QuabeRex.Singleton<AdManager>.Instance.GetAdConfig(AdSlot.level);
        _giftStep = config.Steps;

        int rate = MTRandom.GetRandomInt(1, 100);
        // AdProbability acts as a percent chance against the 1 to 100 roll, so a value of 30 plays
        // the video when the roll is 30 or less.
        if (rate <= config.AdProbability)
        {
            _playVideoAd = true;
        }
        else
        {
            _playVideoAd = false;
        }
        DebugEx.Log("KWT", "PlayVideo for freeGift : " + _playVideoAd, Color.green);

        _diamond = config.Diamonds;

        _currentLevelShowGift = true;
    }
}
