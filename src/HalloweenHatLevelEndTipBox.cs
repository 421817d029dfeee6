/*
 * Shows the tip after a Halloween hat level is lost, using the backType passed in through the
 * popup data. Closing hides the box and tells LevelController. Continuing hides the box and
 * reopens the add-five box only when the tip came from AddFiveStep.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using System;
using QuabeRex.Utils;
using Spine.Unity;
using Spine;

public class HalloweenHatLevelEndTipBox : PopupPanel
{
    System.Type _backType;
    [SerializeField] private UnityEngine.UI.Text _title;
    [SerializeField] private UnityEngine.UI.Text _desc;
    [SerializeField] private UnityEngine.UI.Text _continue;
    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        // The popup data must be a HalloweenHatLevelEndTipBoxParam; any other type gives null and
        // a failure on the next line.
        HalloweenHatLevelEndTipBoxParam param = _popupPanelAnimInfo.data as HalloweenHatLevelEndTipBoxParam;
        _backType = param.backType;
        _title.text = LangConfig.Current.GetLangByKey("witchPitch.levelLose.title");
        _desc.text = LangConfig.Current.GetLangByKey("witchPitch.levelLose.desc");
        _continue.text = LangConfig.Current.GetLangByKey("witchPitch.levelLose.button");
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
            return false;
        this.OnClose();
        return true;
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideHalloweenHatLevelEndTipBox(this, PopupPanelCloseType.Close);
       // Close and escape both notify LevelController, while Continue does not.
       LevelController.Current.OnAddFiveLevelHide();
    }

    public void OnContinue()
    {
        PopupPanelManager.Current.HideHalloweenHatLevelEndTipBox(this, PopupPanelCloseType.Close);
        // For any other origin, Continue only hides the tip.
        if (_backType == typeof(AddFiveStep))
        {
            PopupPanelManager.Current.ShowAdd5Box();
        }
    }
    
}
