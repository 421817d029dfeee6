/*
 * Keeps the hearts and cash bar in step with the user model. Awake binds the cash, energy and
 * unlimited-energy model props to a redraw, and subscribes to an event that plays a counting cash
 * tween; OnDestroy removes that same set. The unlimited-tip prop is bound only while the bar is
 * enabled. Each enable redraws the bar and resets the unlimited timer after a fixed-update wait.
 * The bar's visibility follows the UserInfoActive prop, which UserInfo raises whenever its own
 * visibility flips.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using QuabeRex.Utils;
using QuabeRex;
using DG.Tweening;

/// <summary>
/// 主界面上角色生命,金币,宝石条
/// </summary>
public class UserBar : MonoBehaviour
{
    [SerializeField]
    private GameObject hpBar;

    [SerializeField]
    private Button btAddHp;

    [SerializeField]
    private Text txtHpNum;

    [SerializeField]
    private Text txtHpTime;

    [SerializeField]
    private Text txtHpFull;

	[SerializeField]
    private GameObject addHpIcon;	
	
	[SerializeField]
    private GameObject moneyBar;	
	
    [SerializeField]
    private Button btAddMoney;

    [SerializeField]
    private Text txtMoneyNum;

    [SerializeField]
    private GameObject unLimitEnergyIcon;
	
    private void Awake()
    {
        // These are bound in Awake, not OnEnable, so they stay bound while the bar is hidden;
        // UpdateView then returns early until the bar is re-enabled.
        ModelBinder.BindProp(ModelPropKey.UserInfoActive.ToString(), OnUserInfoActiveChanged);
		ModelBinder.BindProp(ModelPropKey.UserCash.ToString(), OnInfoChanged);
		ModelBinder.BindProp(ModelPropKey.UserEnergy.ToString(), OnInfoChanged);
        ModelBinder.BindProp(ModelPropKey.OnResetUnLimitedEnergy.ToString(), OnInfoChanged);
        ModelBinder.BindProp(ModelPropKey.OnUnLimitedEnergyChanged.ToString(), OnInfoChanged);
        // The full-hearts label text is set once here, and UpdateView only toggles its visibility.
        txtHpFull.text = LangConfig.Current.GetLangByKey("fullHeart.full.num", null);

        EventManager.RegisterEvent<float, float>(TTEvent.OnPlayCashRefreshAnim.ToString(), OnPlayCashRefreshAnim);
    }
    private void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.UserInfoActive.ToString(), OnUserInfoActiveChanged);
		ModelBinder.UnbindProp(ModelPropKey.UserCash.ToString(), OnInfoChanged);
		ModelBinder.UnbindProp(ModelPropKey.UserEnergy.ToString(), OnInfoChanged);
        ModelBinder.UnbindProp(ModelPropKey.OnResetUnLimitedEnergy.ToString(), OnInfoChanged);
        ModelBinder.UnbindProp(ModelPropKey.OnUnLimitedEnergyChanged.ToString(), OnInfoChanged);

        EventManager.UnregisterEvent<float, float>(TTEvent.OnPlayCashRefreshAnim.ToString(), OnPlayCashRefreshAnim);
    }

    void OnEnable()
    {
        // The coroutine yields before it resets the timer, so by the time the reset runs, the
        // NeedShowUnlimitTip binding below is already in place.
        StartCoroutine(DelayShowUnlimitTip());

        ModelBinder.BindProp(ModelPropKey.NeedShowUnlimitTip.ToString(), OnNeedShowUnlimitTip);

        UpdateView();
    }

    void OnDisable()
    {
        ModelBinder.UnbindProp(ModelPropKey.NeedShowUnlimitTip.ToString(), OnNeedShowUnlimitTip);
    }

    /// <summary>
    /// Counts the label from the number it currently shows up to the model cash, over duration
    /// seconds after delay seconds; for example, a label of 100 and cash of 250 tick up to 250.
    /// </summary>
    void OnPlayCashRefreshAnim(float delay, float duration)
    {
        int value = int.Parse(txtMoneyNum.text);
        DOTween.To(() => value, (x) => { txtMoneyNum.text = x.ToString(); }, GameManager.Instance.User.Cash, duration).SetDelay(delay);
    }

    IEnumerator DelayShowUnlimitTip()
    {
        yield return new WaitForFixedUpdate();
        GameManager.Instance.User.EnergyStatus.ReSetUnLimtTime(true);
    }
    public void OnUserInfoActiveChanged(object data)
    {
        // Outside the map scene, or in a zone that is not an instance zone, the bar hides while
        // UserInfo is shown (data true) and comes back when it hides; inside instance zones the
        // bar keeps its current state.
        if (GameManager.Instance.CurrSceneType != SceneType.MapScene || !MapController.current.currZone.IsInstanceZone)
            gameObject.SetActive(!(bool)data);
    }

    /// <summary>
    /// This handler is static so UserInfo can bind the same handler. Its data parameter defaults to
    /// null so it can also be called directly. It returns when no user is loaded.
    /// </summary>
    public static void OnNeedShowUnlimitTip(object data = null)
    {
        if (GameManager.Instance.User == null)
            return;

        if (GameManager.Instance.User.EnergyStatus.NeedShowUnLimitTimeTips())
            GetUnLimitEnergyTipBox.current.Show();
    }

    public void OnInfoChanged(object data)
    {        
        UpdateView();
    }

	public void UpdateView()
	{
        // If the bar is inactive or there is no GameManager, nothing is drawn; because OnEnable
        // redraws, changes made while the bar was hidden appear when it is re-enabled.
        if (!gameObject.activeSelf || !GameManager.Instance) return;

        if (GameManager.Instance.User.EnergyStatus.UnLimitEnergyRemainTime > 0)
		{
			txtHpNum.text = string.Empty;
            unLimitEnergyIcon.SetActive(true);
            txtHpTime.gameObject.SetActive(true);
            var remainTime = GameManager.Instance.User.EnergyStatus.UnLimitEnergyRemainTime;
            txtHpTime.text = TimeUtil.FormatTime(remainTime);
            // The first character of the formatted time is dropped for remaining times from 3600
            // to 35999; for example, 7200 is trimmed, while 1800 and 36000 keep the full text.
            if (remainTime >= 3600 && remainTime < 36000)
                txtHpTime.text = txtHpTime.text.Substring(1);

            txtHpFull.gameObject.SetActive(false);
			addHpIcon.SetActive(false);
		}
		else
		{
			// With no unlimited energy, the count is shown; the timer shows lastEnergyCount unless
			// energy is full, in which case the full label replaces it.
			txtHpNum.text = GameManager.Instance.User.EnergyStatus.Energy + string.Empty;

            unLimitEnergyIcon.SetActive(false);

            addHpIcon.SetActive(true);
			if (GameManager.Instance.User.EnergyStatus.IsFull)
			{
				txtHpTime.gameObject.SetActive(false);
                txtHpFull.gameObject.SetActive(true);
            }
			else
			{
                txtHpTime.text = TimeUtil.FormatTime(GameManager.Instance.User.EnergyStatus.lastEnergyCount);
				txtHpTime.gameObject.SetActive(true);
				txtHpFull.gameObject.SetActive(false);
				addHpIcon.SetActive(true);
			}
		}

        // Cash is written as a plain integer so that OnPlayCashRefreshAnim can parse it back as
        // the starting value of its tween.
        txtMoneyNum.text = GameManager.Instance.User.Cash + string.Empty;
	}

    /// <summary>
    /// Without unlimited energy, a heart click is logged and the energy box opens; with unlimited
    /// energy, only OnClickUnlimitEnergy is raised for other listeners.
    /// </summary>
    public void onBtAddHpClick(string url)
    {
        if (!GameManager.Instance.User.EnergyStatus.IsUnLimitEnergy)
        {
            GameManager.Instance.EvtelorHelper.ClickIcon(BULogType.Heart);
            PopupPanelManager.Current.ShowEnergyBox(new EnergyBoxInfo(null), PopupPanelWayType.Normal);
        }
        else if (GameManager.Instance.User.EnergyStatus.IsUnLimitEnergy)
            ModelBinder.OnPropChanged(ModelPropKey.OnClickUnlimitEnergy.ToString(), null);
    }

	public void onBtAddMoneyClick()
    {
        // Logs a cash click and opens the diamond shop, with UserBar as the pay source.
        GameManager.Instance.EvtelorHelper.ClickIcon(BULogType.Cash);
        PopupPanelManager.Current.ShowDiamondShopBox(new DiamondShopBoxInfo(PaySourceVia.UserBar, null, null, null));
    }
}
