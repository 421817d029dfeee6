/*
 * Popup that grants the awards listed in CommonConfig.newVersionMailAwards. Start localizes the
 * texts and parses the list. Confirming, or escaping when the base class allows it, credits every
 * award and then closes the box by sliding it down.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;
using QuabeRex;
using UnityEngine.UI;

public class UpdateRewardBox : PopupPanel
{
    [SerializeField]
    private Text _confirmText;
    [SerializeField]
    private Button _confirmBtn;

    [SerializeField]
    private Text _descText1;
    [SerializeField]
    private Text _descText2;
    [SerializeField]
    private Text _descText3;
    [SerializeField]
    private Text _numText;
    private List<SystemAwardItem> _items = new List<SystemAwardItem>();

    void Start()
    {
        Init();
        InitRewardCount(CommonConfig.newVersionMailAwards);
    }

    void Init()
    {
        _confirmBtn.onClick.AddListener(OnConfirm);
        _confirmText.text = LangConfig.Current.GetLangByKey("newVersionMail.claim.button");
        _descText1.text = LangConfig.Current.GetLangByKey("newVersionMail.title1.desc");
        _descText2.text = LangConfig.Current.GetLangByKey("newVersionMail.title2.desc");
        _descText3.text = LangConfig.Current.GetLangByKey("newVersionMail.title3.desc");
    }

    void OnConfirm()
    {
        AddReward(_items);
        PopupPanelManager.Current.HideGeneralBox<UpdateRewardBox>(this, PopupPanelWayType.SLIDE_DOWN, PopupPanelCloseType.Close);
    }

    /// <summary>
    /// Escaping claims the awards too, so they are never lost by leaving through the back path.
    /// </summary>
    public override bool CanEscape()
    {
        if (base.CanEscape()) {
            OnConfirm();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each JSON entry becomes a SystemAwardItem. The count text shows the diamond amount, and if
    /// there are several diamond entries, the last one wins. A null list leaves the box with no
    /// items.
    /// </summary>
    void InitRewardCount(List<MTJSONObject> json)
    {
        if(json == null)    return;
        for(var i = 0; i < json.Count; i++) {
            SystemAwardItem item = new SystemAwardItem(json[i]);
            _items.Add(item);
            if (item.type == SysteItemType.Diamond) {
                _numText.text = string.Format("{0}", item.num.ToString());
            }
        }
    }

    /// <summary>
    /// Each award is credited with a NewVersionAward source that matches its type. Types outside
    /// the four listed are skipped.
    /// </summary>
    void AddReward(List<SystemAwardItem> items)
    {
        if(items == null)   return;

        for(var i = 0; i < items.Count; i++) {
            SystemAwardItem item = items[i];
            if (item.type == SysteItemType.Diamond) {
                GameManager.Instance.User.GetAward(item, GotCashSourceType.NewVersionAward);
            } else if (item.type == SysteItemType.Energy) {
                GameManager.Instance.User.GetAward(item, EnergyGainType.NewVersionAward);
            } else if (item.type == SysteItemType.StartProp || item.type == SysteItemType.Prop){
                GameManager.Instance.User.GetAward(item, GotPropSourceType.NewVersionAward);
            } else if(item.type == SysteItemType.UnlimitEnergy) {
                GameManager.Instance.User.GetAward(item, UnLimitEnergyGainType.NewVersionAward);
            }
        }
    }
}
