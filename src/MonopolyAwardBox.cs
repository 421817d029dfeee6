/*
 * Shows the summed diamonds of all pending monopoly end rewards and, on claim, grants each of
 * them, announces the new cash and closes the box.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// The end rewards of finished monopoly events (lastAwardDic: activity id to diamonds), all
/// granted on claim.
/// </summary>
public class MonopolyAwardBox : PopupPanel
{
    [SerializeField] private Text _descText;
    [SerializeField] private Text _diamondText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        // The total is the sum of every activity's diamonds; with no pending rewards it shows 0.
        int total = 0;
        foreach (var p in Singleton<GameManager>.Instance.User.monopolyModel.lastAwardDic) total += p.Value;
        _descText.text = LangConfig.Current.GetLangByKey("monopoly.mail.desc");
        _diamondText.text = total.ToString();
    }

    public void OnClaim()
    {
        MonopolyDataModel model = Singleton<GameManager>.Instance.User.monopolyModel;
        // The keys are copied to a list first, so the loop keeps working even if granting an award
        // changes lastAwardDic.
        foreach (int id in new List<int>(model.lastAwardDic.Keys)) model.GainActivityAward(id);
        ModelBinder.OnPropChanged("UserCash", Singleton<GameManager>.Instance.User.Cash);
        PopupPanelManager.Current.HideMonopolyAwardBox(this, PopupPanelCloseType.OK);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideMonopolyAwardBox(this, PopupPanelCloseType.Close);
    }
}
