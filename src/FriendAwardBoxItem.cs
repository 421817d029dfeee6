/*
 * Shows one friend-count reward tier as a row. Its status is worked out by comparing friendRate
 * times the user's friend count with the tier's number, and by checking whether the claimed limit
 * already covers it. InitView must run first, because it stores the tier that UpdateStatus and
 * GotAward read. GotAward grants each reward and then raises the user's claimed limit to this
 * tier.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
/// <summary>
/// FriendAwardBox中的列表选项
/// </summary>
public class FriendAwardBoxItem : MonoBehaviour
{
    public GameObject[] icons;
    public static int friendRate = 1; // 好友邀请奖励数量，也是好友奖励宝箱所以好友数量消耗倍率
    public Text des;
    public Text text;//  进度左下角 " 6 / 50 " 
    public Image progress; // 进度
    public GameObject gotView; // 领取奖励按钮 已领取状态
    public Image awardView; // 领取奖励按钮
    private FriendAwardBoxItemStatus _status;

    private FriendCountAwardConfigItem _itemConfig; // 当前奖励道具的信息


    public FriendAwardBoxItemStatus Status
    {
        get { return _status; }
    }

    public void InitView(FriendCountAwardConfigItem config)
    {
        _itemConfig = config;
        for (int i = 0; i < this.icons.Length; i++)
        {
            // Only the icon whose GameObject name matches the config icon stays visible.
            icons[i].SetActive(icons[i].name == _itemConfig.icon);
        }
        awardView.sprite = AssetUtility.CreateImage(_itemConfig.awardImage); // 领取奖励按钮
        // A tier of exactly one friend uses the singular text key.
        string desKey = _itemConfig.num == 1 ? "friendAwardItem.des.1" : "friendAwardItem.des.2";
        des.text = LangConfig.Current.GetLangByKeyFormat(desKey, _itemConfig.num);
        UpdateStatus();
    }

    public void GotAward()
    {
        var user = GameManager.Instance.User;
        for (int i = 0; i < _itemConfig.awardItems.Count; i++)
        {
            SystemAwardItem item = _itemConfig.awardItems[i];
            // Each award is routed to the GetAward overload matching its type, with the
            // friend-count source. Props, energy and diamonds also fly from this row; unlimited
            // energy and other types don't.
            if (item.type == SysteItemType.Prop || item.type == SysteItemType.StartProp)
            {
                user.GetAward(item, GotPropSourceType.FriendCountAward, true, 1);
                FlyPropsManager.current.FlyProps(item.type, item.subType, transform.position, item.num, 3);
            }
            else if (item.type == SysteItemType.Energy)
            {
                user.GetAward(item, EnergyGainType.FriendCountAward, true,1);
                FlyPropsManager.current.FlyProps(item.type, item.subType, transform.position, item.num, 3);
            }
            else if (item.type == SysteItemType.Diamond)
            {
                user.GetAward(item, GotCashSourceType.FriendCountAward, true, 1);
                FlyPropsManager.current.FlyProps(item.type, item.subType, transform.position, item.num, 3);
            }
            else if (item.type == SysteItemType.UnlimitEnergy)
            {
               
                user.GetAward(item, UnLimitEnergyGainType.FriendCountAward, true, 1);
                
            } 
            else
            {
                user.GetAward(item, null, true,1);
            }
        }
        // Storing this tier's number marks it and every lower tier as claimed. After claiming 10,
        // a 5-friend tier reads Finish, while a 20-friend tier is unaffected.
        user.FriendCountAwardLimit = _itemConfig.num;
    }

    public void UpdateStatus()
    {
        var user = GameManager.Instance.User;
        int friendRateCount = friendRate*user.FriendCount;
        bool isGotAward = false;
        // With friendRate 1, 6 friends and a tier of 50, the row shows "6/50", fill 0.12 and
        // Progress. Past the tier, fill goes above 1 and Unity clamps it.
        if (friendRateCount >= _itemConfig.num)
        {
            text.text = string.Format("{0}/{1}", friendRateCount, _itemConfig.num);
            progress.fillAmount = (float)friendRateCount / _itemConfig.num;
            // Reaching the count alone gives Award; the row is Finish only once the claimed limit
            // covers this tier.
            if (user.FriendCountAwardLimit >= _itemConfig.num)
            {
                _status = FriendAwardBoxItemStatus.Finish;
                isGotAward = true;
            }
            else
            {
                _status = FriendAwardBoxItemStatus.Award;
            }
        }
        else
        {
            _status = FriendAwardBoxItemStatus.Progress;
            text.text = string.Format("{0}/{1}", friendRateCount, _itemConfig.num);
            progress.fillAmount = (float)friendRateCount / _itemConfig.num;
        }
        // The claimed marker and the claim button image are mutually exclusive and follow the
        // Finish status.
        gotView.SetActive(isGotAward);
        awardView.gameObject.SetActive(!isGotAward);
    }
}
