/*
 * Shows cash, hearts and the heart timer in a panel registered in UIManager's global cache. Show
 * and Hide move a counter, and the panel is active only while that counter is above zero, so each
 * Show needs its own matching Hide. Each time the active state flips, the panel raises
 * UserInfoActive, which UserBar uses to hide itself. Cash and energy model changes redraw the
 * panel, and the unlimited-tip prop is bound only while it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;
using QuabeRex;

public class UserInfo : MonoBehaviour, UICacheInfo
{
    public Text diamondNum;
    public Text heartNum;
    public Text heartCoolDown;

    public GameObject unLimitEnergyIcon;

    UIHolderType UICacheInfo.HolderType()
    {
        return UIHolderType.Info;
    }
    bool UICacheInfo.GlobalCache()
    {
        return true;
    }
    GameObject UICacheInfo.CacheGameObject()
    {
        return gameObject;
    }

    public static UserInfo Current
    {
        get
        {
            // Returns the instance held in UIManager's cache, or null when no UIManager exists.
            if (UIManager.Instance)
                return UIManager.Instance.GetCacheGameObject<UserInfo>();
            return null;
        }
    }

    /// <summary>
    /// Counts outstanding Show calls. For example, Show, Show, Hide leaves 1, so the panel stays
    /// visible; a Hide with no Show drops the counter to -1, so one later Show still leaves the
    /// panel hidden.
    /// </summary>
    int count = 0;
    public void Show()
    {
        count++;
        UpdateView();
    }

    public void Hide()
    {
        count--;
        UpdateView();
    }

    void Awake()
    {
        // If cache registration fails, the component returns without drawing or binding any model
        // props.
        if (!UIManager.Instance.AddCacheGameObject<UserInfo>(this)) return;

        // 初始化
        UpdateView();

        ModelBinder.BindProp(ModelPropKey.UserCash.ToString(), OnInfoChanged);
        ModelBinder.BindProp(ModelPropKey.UserEnergy.ToString(), OnInfoChanged);
        ModelBinder.BindProp(ModelPropKey.OnResetUnLimitedEnergy.ToString(), OnInfoChanged);
        ModelBinder.BindProp(ModelPropKey.OnUnLimitedEnergyChanged.ToString(), OnInfoChanged);
    }

    void OnEnable()
    {
        // Binds UserBar's static handler, the same one UserBar binds, for the tip prop.
        ModelBinder.BindProp(ModelPropKey.NeedShowUnlimitTip.ToString(), UserBar.OnNeedShowUnlimitTip);
    }

    void OnDisable()
    {
        ModelBinder.UnbindProp(ModelPropKey.NeedShowUnlimitTip.ToString(), UserBar.OnNeedShowUnlimitTip); 
    }

    void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.UserCash.ToString(), OnInfoChanged);
        ModelBinder.UnbindProp(ModelPropKey.UserEnergy.ToString(), OnInfoChanged);
        ModelBinder.UnbindProp(ModelPropKey.OnResetUnLimitedEnergy.ToString(), OnInfoChanged);
		ModelBinder.UnbindProp(ModelPropKey.OnUnLimitedEnergyChanged.ToString(), OnInfoChanged);
	}

    public void OnInfoChanged(object changeValue)
    {
        UpdateView();
    }

    private void UpdateView()
    {
        bool active = count > 0;
        // The event fires only on a real change and before SetActive; for example, the counter
        // going from 1 to 2 raises nothing.
        if (active != gameObject.activeSelf)
        {
            ModelBinder.OnPropChanged(ModelPropKey.UserInfoActive.ToString(), active);
        }
        gameObject.SetActive(active);

        // A hidden panel skips the text updates, and the next Show redraws it.
        if (!active) return;

        GameManager gameMgr = GameManager.Instance;
        if (gameMgr == null)
            return;

        //现金值的更新。

        UserModel user = gameMgr.User;
        if (user == null)
            return;

        if (diamondNum != null)
        {
            diamondNum.text = string.Format("{0}", user.Cash);
        }

        //心型的更新。
        if (heartNum != null)
        {
            heartNum.text = string.Format("{0}", user.EnergyStatus.Energy);
        }

        //倒计时的更新。
        if (heartCoolDown != null)
        {
            if (user.EnergyStatus.UnLimitEnergyRemainTime > 0)
            {
                heartNum.text = string.Empty;
                unLimitEnergyIcon.SetActive(true);
                var remainTime = GameManager.Instance.User.EnergyStatus.UnLimitEnergyRemainTime;
                heartCoolDown.text = TimeUtil.FormatTime(remainTime);

                // Uses the same trimming rule as UserBar: for remaining times of 3600 to 35999
                // seconds, the first character of the formatted text is dropped.
                if (remainTime >= 3600 && remainTime < 36000)
                    heartCoolDown.text = heartCoolDown.text.Substring(1);
            }
            else
            {
                if (user.EnergyStatus.IsFull)
                {
                    unLimitEnergyIcon.SetActive(false);
                    // When energy is full, the timer label shows the localized full text instead
                    // of a countdown.
                    heartCoolDown.text = LangConfig.Current.GetLangByKey("fullHeart.full.num", null);
                }

                else
                {
                    unLimitEnergyIcon.SetActive(false);
                    heartCoolDown.text = TimeUtil.FormatTime(user.EnergyStatus.lastEnergyCount);
                }
            }
        }
    }
}
