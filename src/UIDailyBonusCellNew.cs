/*
 * Displays one day of the bonus grid. SetConfig binds a config item, restores any stored chosen
 * item, and sets the background, day and gift sprites from UIDailyBonus.Current, revealing the
 * reward directly for past days. SetState passes the state to the Animator and toggles the day,
 * received and tomorrow markers. It fires triggers for the two animated states and a Spine opening
 * animation for the open state. SetConfig must run before SetState, because SetConfig fetches the
 * Animator.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class UIDailyBonusCellNew : MonoBehaviour
{

    /// <summary>
    /// Passed to the Animator as integers, so the declaration order must match the values the
    /// controller's State parameter expects.
    /// </summary>
    public enum State
    {
        Empty,
        PlayRewardOpenEffect,
        ShowAwardRecievedAnimation,
        ShowGetTomorrowAnimation,
        RewardRecieved,
        GetItTomorrow
    }

    [HideInInspector]
    public DailyBonusConfigItem config;

    [SerializeField]
    public Image bonusTexture;

    [SerializeField]
    public UIElementEffect effect;

    [SerializeField]
    public Image bonusBgTexture;

    [SerializeField]
    Image collectedTagTexture;

    [SerializeField]
    Image collectTomorrowTexture;

    [SerializeField]
    Image dayIndexTexture1;

    [SerializeField]
    Image dayIndexTexture2;

    [SerializeField]
    Image iconCountTexture;

    [SerializeField]
    Image bgTexture;

    [SerializeField]
    Spine.Unity.SkeletonGraphic openEffect;


    [SerializeField]
    Sprite bgNormal;

    [SerializeField]
    Sprite bgSpecial;

    private State state;
    private Animator animator;

    [SerializeField]
    GameObject vip;
    public void SetConfig(DailyBonusConfigItem config, bool collected = false)
    {
        this.config = config;
        // Restores the item stored for this day's slot, which may be null when nothing was saved.
        config.curItem = GameManager.Instance.User.GetDailyBonusSubItem(config.dayIndex - 1);
        animator = GetComponent<Animator>();
        // Only the final configured day uses the special background and hides the bonus
        // background.
        if (config.dayIndex < DailyBonusConfig.Current.items.Count)
        {
            bgTexture.sprite = bgNormal;
            bonusBgTexture.enabled = true;
        }
        else
        {
            bgTexture.sprite = bgSpecial;
            bonusBgTexture.enabled = false;
        }
        dayIndexTexture1.sprite = UIDailyBonus.Current.dayIndex1[config.dayIndex - 1];
        dayIndexTexture2.sprite = UIDailyBonus.Current.dayIndex2[config.dayIndex - 1];
        // Today and later days show the gift sprite until revealed. Earlier days show their
        // reward, using the old config's item for the day when nothing was stored.
        if (config.dayIndex >= UIDailyBonusEntry.model.todayIndex)
        {

            bonusTexture.sprite = UIDailyBonus.Current.giftSprites[config.dayIndex - 1];
        }
        else
        {
            if (config.curItem == null)
            {
                config.curItem = OldDailyBonusConfig.Current.items[config.dayIndex - 1];
            }
            ShowReward();
        }
    }

    public void UpdateVIP()
    {
        vip.SetActive(SubscribeMgr.IsSub);
    }

    public void SetState(State s)
    {
        state = s;
        // The Animator's State integer is written for every value; the switch below only sets
        // marker visibility and triggers.
        animator.SetInteger("State", (int)s);
        switch (state)
        {
            case State.RewardRecieved:
            {
                dayIndexTexture1.gameObject.SetActive(true);

                dayIndexTexture2.gameObject.SetActive(false);
                collectedTagTexture.gameObject.SetActive(true);
                collectTomorrowTexture.gameObject.SetActive(false);
                break;
            }
            case State.GetItTomorrow:
            {
                dayIndexTexture1.gameObject.SetActive(false);
                dayIndexTexture2.gameObject.SetActive(true);
                collectedTagTexture.gameObject.SetActive(false);
                collectTomorrowTexture.gameObject.SetActive(true);
                break;
            }
            case State.Empty:
            {
                dayIndexTexture1.gameObject.SetActive(false);
                dayIndexTexture2.gameObject.SetActive(true);
                collectedTagTexture.gameObject.SetActive(false);
                collectTomorrowTexture.gameObject.SetActive(false);
                break;
            }
            case State.ShowAwardRecievedAnimation:
            {
                dayIndexTexture1.gameObject.SetActive(true);
                dayIndexTexture2.gameObject.SetActive(false);

                collectedTagTexture.gameObject.SetActive(true);
                collectTomorrowTexture.gameObject.SetActive(false);
                animator.SetTrigger("ShowAwardAni");
                break;
            }
            case State.ShowGetTomorrowAnimation:
            {
                dayIndexTexture1.gameObject.SetActive(false);
                dayIndexTexture2.gameObject.SetActive(true);
                collectedTagTexture.gameObject.SetActive(false);
                collectTomorrowTexture.gameObject.SetActive(true);
                animator.SetTrigger("ShowGetTomorrowAni");
                break;
            }
            case State.PlayRewardOpenEffect:
                {
                    // Resets the element effect to Notice and then hides it while the Spine
                    // opening plays.
                    effect.StopEffect();
                    effect.effectInfo.normalEffect = UIElementNormalEffectType.Notice;
                    effect.ShowNormalAnim();
                    effect.gameObject.SetActive(false);

                    // The skin name is "gift0" followed by the day, for example gift03 for day 3,
                    // so the Spine data needs one such skin per day.
                    openEffect.initialSkinName = "gift0"+config.dayIndex;
                    openEffect.Initialize(true);
                    ShowAnim("animation");
                    break;
                }
        }
    }

    public void ShowAnim(string animName, bool loop = false, float startTime = 0)
    {
        if (openEffect == null)
        {
            return;
        }
        // A missing animation only logs a warning and leaves the Spine object as it was.
        var state = openEffect.Skeleton.Data.FindAnimation(animName);
        if (state == null)
        {
            Debug.LogWarning("Cant Find AnimName:" + animName);
            return;
        }
        openEffect.gameObject.SetActive(true);
        openEffect.AnimationState.SetAnimation(0, animName, loop);
        openEffect.Update();
    }

    public void ShowReward()
    {
        // The effect is shown now and switched to no animation 2.5 s later by DelayHideEffect.
        effect.gameObject.SetActive(true);
        StartCoroutine(DelayHideEffect());
        // Types other than diamond, prop and start prop keep the current sprite.
        switch (config.curItem.type)
        {
            case SysteItemType.Diamond:
                {
                    bonusTexture.sprite = AssetUtility.CreateDiamondImage(2);
                    bonusTexture.SetNativeSize();
                    break;
                }

            case SysteItemType.Prop:
                {
                    bonusTexture.sprite = AssetUtility.CreateGamePropImage((PropsType)config.curItem.subType);
                    break;
                }

            case SysteItemType.StartProp:
                {
                    bonusTexture.sprite = AssetUtility.CreateStartPropImage((StartPropType)config.curItem.subType);
                    break;
                }
        }
    }

    IEnumerator DelayHideEffect()
    {
        yield return new WaitForSeconds(2.5f);
        effect.SetNormalEffectAnim(UIElementNormalEffectType.None);
    }
}
