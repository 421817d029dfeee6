/*
 * One prop button in the bottom bar. UpdateView draws its state from config and user data: locked,
 * owned count, a plus icon when none is owned, and the free ad icon, which Update also re-checks
 * about once a second. A click is ignored when the item is hidden, when the level is not operable
 * or a win is playing, or when the prop is locked. With none owned, a click opens the buy box;
 * otherwise it hands the item to LevelBottomBar.Press.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelBottomBarItem : MonoBehaviour
{
    public GameObject lockFrame;
    public GameObject numBg;
    public Text numText;
    public GameObject plusIcon;
    public GameObject freeIcon;
    public Image daojuImage;
    public GameObject prop_lock;

    public PropsType type;
    public UIElementEffect buttonEffect;

    private float passTime;
    private bool _show;

    /// <summary>
    /// Write-only; each set redraws the view, and OnCliked ignores clicks while it is false.
    /// </summary>
    public bool Show { set { _show = value; UpdateView(); } }

    void Update()
    {
        passTime += Time.deltaTime;
        if (passTime > 1)
        {
            // Resets to 0 instead of subtracting, so the check runs roughly every second and never
            // catches up on missed time.
            passTime = 0;
            freeIcon.SetActive(AdManager.Instance.CanPlay(AdEntry.rewardVideoAd_AddEquipment));
        }
    }

    public void UpdateView()
    {
        bool unlock = CommonConfig.Instance.IsPropUnlock(type, GameManager.Instance.User.CurrMaxLevel);
        int num = GameManager.Instance.User.GetProp(type);

        if (!unlock)
        {
            lockFrame.SetActive(true);
            prop_lock.SetActive(true);
            daojuImage.gameObject.SetActive(false);
            numBg.SetActive(false);
            plusIcon.SetActive(false);
            if (buttonEffect != null)
            {
                buttonEffect.SetNormalEffectAnim(UIElementNormalEffectType.None);
                buttonEffect.SetClickEffectAnim(UIElementClickEffectType.None);
            }
        }
        else
        {
            lockFrame.SetActive(false);
            prop_lock.SetActive(false);
            daojuImage.gameObject.SetActive(true);
            daojuImage.color = Color.white;

            // A count of 3 shows "3"; zero or less shows the plus icon instead.
            if (num > 0)
            {
                plusIcon.SetActive(false);
                numBg.SetActive(true);
                numText.text = num.ToString();
            }
            else
            {
                numBg.SetActive(false);
                plusIcon.SetActive(true);
            }
            if (buttonEffect != null)
            {
                buttonEffect.SetNormalEffectAnim(UIElementNormalEffectType.Breath);
                buttonEffect.SetClickEffectAnim(UIElementClickEffectType.Scale);
            }
        }

        // Ad availability is shown whether or not the prop is locked.
        freeIcon.SetActive(AdManager.Instance.CanPlay(AdEntry.rewardVideoAd_AddEquipment));
    }

    public void OnCliked()
    {
        if (!_show)
            return;

        LevelController levelCtrl = LevelController.Current;

        // Without a live LevelController these checks are skipped.
        if (levelCtrl != null)
        {
            if (!levelCtrl.IsOperatable() ||
                levelCtrl.isWinAnimPlaying ||
                levelCtrl.isWinningPlayed)
            {
                return;
            }
        }

        if (!CommonConfig.Instance.IsPropUnlock(type, GameManager.Instance.User.CurrMaxLevel))
            return;

        //弹出购买窗口
        if (GameManager.Instance.User.GetProp(type) <= 0)
        { 
            PopupPanelManager.Current.ShowPropBuyBox(new PropBuyInfo((int)type, (int)PropBuyFrom.LEVEL, null));
            QuabeRex.Singleton<TutorManager>.Instance.TutoDone();
        }
        else
        {
            //主动加五步
            if (type == PropsType.Add5Moves)
            {
                // Add5Moves takes effect at once: five moves are added and one prop is spent
                // before Press arms it like any other prop.
                LevelController.Current.level.moves += 5;
                GameManager.Instance.User.ReduceProp(PropsType.Add5Moves, 1);
            }
            else
            {
                QuabeRex.Singleton<TutorManager>.Instance.TutoDone();
            }

            LevelBottomBar.Current.Press(this);
        }
    }
}
