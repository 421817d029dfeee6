/*
 * Popup that, when shown, writes the configured mail diamond reward count as "x" and the number,
 * and closes itself with an OK result on confirm.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using Random = UnityEngine.Random;

public class MailBonusReward : PopupPanel {

    [SerializeField]
     private Text content;

     protected override void OnShowEffectStart()
     {
         base.OnShowEffectStart();
         int count = CommonConfig.MailRewardDamiondsCount;

         content.text = "x" + count;
     }

     public void OnConfirm()
     {
         PopupPanelManager.Current.HideMailReward(this, PopupPanelCloseType.OK);
     }
     
    

}
