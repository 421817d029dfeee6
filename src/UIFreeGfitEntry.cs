/*
 * Runs the free gift entry button: it sets the label text, reacts to the gift-received model
 * event, and opens the free gift box on click.
 */
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class UIFreeGfitEntry : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null while no instance exists.
    /// </summary>
    public static UIFreeGfitEntry Current;

    public GameObject button;
    public Text entryText;

    private void Awake()
    {
        SetVisiable();
        entryText.text = LangConfig.Current.GetLangByKey("freeGift.entry");

        ModelBinder.BindProp(ModelPropKey.OnGotFreeGift.ToString(),OnGotFreeGift);

        Current = this;
    }

    private void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.OnGotFreeGift.ToString(), OnGotFreeGift);
        Current = null;
    }

    public void SetVisiable()
    {
    }

    public void OnClick()
    {
        // Ignores clicks while another box is on screen; the ad tracking is sent only when the box
        // opens.
        if (!UIBoxOverlay.HasBox())
        {
            PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam( FreeGiftGainType.MapEntry,null));

            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ClickEntry, AdEntry.rewardVideoAd_DailyBonus, 0, 0, TrackAdsLoseCause.None);

        }
    }

    public void OnGotFreeGift(object changeValue)
    {
        SetVisiable();
    }
}
