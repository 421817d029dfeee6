/*
 * A popup that sells the magic lamp's wishes. Showing it hides the tip and fills the texts for the
 * current tier. Update refreshes the countdown about once a second. OnWish re-checks the tier and
 * the countdown, swaps diamonds, advances LampLevel and redraws through UpdateView. Closing by
 * button or by escape goes through OnClose.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// The magic lamp: each wish of the current tier (CommonConfig.magicLampWishList[LampLevel]) costs
/// its diamonds and gives back its larger amount, then the lamp moves to the next tier until the
/// list or the lamp's time runs out.
/// </summary>
public class MagicLampBox : PopupPanel
{
    [SerializeField] private Text _costText;
    [SerializeField] private Text _getText;
    [SerializeField] private Text _countDownText;
    [SerializeField] private Text _tipText;
    [SerializeField] private Button _wishButton;

    /// <summary>
    /// Starts at 1 so the first Update shows the countdown at once instead of one second later.
    /// </summary>
    private float _lastTime = 1f;

    private UserModel user
    {
        get { return Singleton<GameManager>.Instance.User; }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _tipText.gameObject.SetActive(false);
        UpdateView();
    }

    void Update()
    {
        _lastTime += Time.deltaTime;
        if (_lastTime >= 1f)
        {
            // The timer resets to zero rather than subtracting 1, so a long frame causes one
            // refresh, not several catch-up refreshes; a negative countdown is shown as 0.
            _lastTime = 0f;
            int countdown = Singleton<MagicLampManager>.Instance.CountDownTime;
            _countDownText.text = QuabeRex.Utils.TimeUtil.Format(Mathf.Max(0, countdown));
        }
    }

    private MagicLampWishItem CurrentWish
    {
        get
        {
            int level = user.MagicLamp.LampLevel;
            // A LampLevel past the end of the list gives null, which hides the wish button and
            // blanks both amounts in UpdateView.
            return level >= 0 && level < CommonConfig.magicLampWishList.Count ? CommonConfig.magicLampWishList[level] : null;
        }
    }

    private void UpdateView()
    {
        MagicLampWishItem wish = CurrentWish;
        // The button is shown only when a tier exists and time is left.
        _wishButton.gameObject.SetActive(wish != null && Singleton<MagicLampManager>.Instance.CountDownTime > 0);
        _costText.text = wish == null ? string.Empty : wish.costCash.ToString();
        _getText.text = wish == null ? string.Empty : wish.getCash.ToString();
    }

    public void OnWish()
    {
        MagicLampWishItem wish = CurrentWish;
        // The same two conditions as the button's visibility, checked again at click time.
        if (wish == null || Singleton<MagicLampManager>.Instance.CountDownTime <= 0) return;
        // With too few diamonds only the tip is shown; nothing is spent and the level stays.
        if (user.Cash < wish.costCash)
        {
            _tipText.text = LangConfig.Current.GetLangByKey("magicLamp.noDiamond");
            _tipText.gameObject.SetActive(true);
            return;
        }
        // Both tracking calls get the level before the increment. Example: with 20 diamonds and a
        // tier costing 10 that gives 15, cash ends at 25 and the level goes from 0 to 1.
        Tracker.Instance.TrackVow(TrackMagicLampWishState.Start, user.MagicLamp.LampLevel);
        user.ReduceCash(wish.costCash, true, UseCashType.MagicLamp);
        user.AddCash(wish.getCash, true, GotCashSourceType.MagicLamp);
        Tracker.Instance.TrackVow(TrackMagicLampWishState.Success, user.MagicLamp.LampLevel);
        user.MagicLamp.LampLevel++;
        // The new total is announced under "UserCash" after both cash changes are done.
        ModelBinder.OnPropChanged("UserCash", user.Cash);
        UpdateView();
    }

    public void OnClose()
    {
        // HasTriggerUI is set before the panel is hidden.
        user.MagicLamp.HasTriggerUI = true;
        PopupPanelManager.Current.HideMagicLampBox(this, PopupPanelCloseType.Close);
    }

    public override bool CanEscape()
    {
        // Escape closes through OnClose, so it also sets HasTriggerUI.
        if (!base.CanEscape()) return false;
        OnClose();
        return true;
    }
}
