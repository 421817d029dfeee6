/*
 * Drives the side entry icon that opens the friend-count reward popup. The icon is visible only
 * when social features are on, server sync is done, the level requirement is met and not every
 * tier has been claimed. It plays a notice animation while any tier is claimable, and refreshes on
 * level, friend and claimed-limit changes.
 */
using UnityEngine;
using QuabeRex;

public class FriendCountBoxEnter : LeftIconEntry
{
    public UIElementEffect effect;
    private bool _needShow;

    public void OnClick()
    {
        PopupPanelManager.Current.ShowFriendAward();
    }

    void Awake()
    {
        // Sets the initial state before the bindings begin delivering changes.
        UpdateView();

        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserLevel.ToString(), OnConditionChanged);
        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserFriends.ToString(), OnConditionChanged);
        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserFriendCountAwardLimit.ToString(), OnConditionChanged);
    }

    void OnDestroy()
    {
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserLevel.ToString(), OnConditionChanged);
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserFriends.ToString(), OnConditionChanged);
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserFriendCountAwardLimit.ToString(), OnConditionChanged);
    }

    public void OnConditionChanged(object changeValue)
    {
        UpdateView();
    }

    void UpdateView()
    {
        UserModel user = GameManager.Instance.User;
        // Once the claimed limit reaches the config's maxNum, every tier is claimed and the icon
        // hides.
        _needShow = CommonConfig.socialAble&& GameServerHelper.HadSyncByServer && user.CurrMaxLevel >= CommonConfig.friendCountAwardEnableLevel && user.FriendCountAwardLimit < FriendCountAwardConfig.Current.maxNum;
        effect.gameObject.SetActive(_needShow);
        if (_needShow)
        {
            bool canGetAward = false;
            var friendCountAwardConfig = FriendCountAwardConfig.Current;
            for (int i = 0; i < friendCountAwardConfig.items.Count; i++)
            {
                var item = friendCountAwardConfig.items[i];
                // A tier is claimable when FriendCount reaches its num and the claimed limit is
                // below it. With 12 friends, a limit of 5 and tiers 5, 10 and 20, tier 10
                // qualifies.
                if (user.FriendCount >= item.num && user.FriendCountAwardLimit < item.num)
                {
                    canGetAward = true;
                    break;
                }
            }
            // The effect is stopped before its type changes, and then restarted, so the notice
            // animation switches on or off right away.
            effect.StopEffect();
            effect.effectInfo.normalEffect = canGetAward ? UIElementNormalEffectType.Notice : UIElementNormalEffectType.None;
            effect.ShowNormalAnim();

        }
       
    }
}
