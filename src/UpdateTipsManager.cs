/*
 * Decides once per run whether to offer an update. Init registers the handler for the
 * function-info result, guarded so repeated calls register it only once.
 */
using QuabeRex;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UpdateTipsManager
{
    public static bool isShown = false;
    private static bool _inited = false;

    public static void Init()
    {
        if(!_inited) {
            _inited = true;
            EventManager.RegisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
        }

    }

    static Action aay = null;
    private static void OnFunctionInfoResult()
    {
        // isShown is set before any check, so a closed feature or missing config ends the check
        // for good. A result that arrives outside the launch scene leaves it unset, so a later
        // result can still trigger the check.
        if(!isShown && GameManager.Instance.isLaunchScene()) {
            isShown = true;

             FunctionStatusInfo functionState = GameManager.Instance.User.FunctionStatus;    

            if (functionState.IsOpen(FunctionType.UpdateTips)) {
                var config = functionState.GetFunctionConfig(FunctionType.UpdateTips);
                if (config != null) {
                    string avVersionCache = null;
                    string acVersionConfig = null;
                    {
                        avVersionCache = PlayerSettingsConfig.BundleVersion_Android;
                        acVersionConfig = config.GetString("androidVersion", string.Empty);
                    } 
                    if (!String.IsNullOrEmpty(acVersionConfig)) {
                        bool isNeedUpdate = true;
                        // androidVersion lists the builds that need no prompt. For example,
                        // "1.2.0,1.2.1" with the app on 1.2.1 shows nothing, while 1.1.9 shows the
                        // box with androidUrl.
                        var versions = acVersionConfig.Split(',');
                        for (int i = 0; i < versions.Length; ++i) {
                            // Entries are compared as exact strings without trimming, so a space
                            // after a comma becomes part of the next entry.
                            if (avVersionCache == versions[i]) {
                                isNeedUpdate = false;
                                break;
                            }
                        }
                        if (isNeedUpdate) {
                            PopupPanelManager.Current.ShowUpdateTipsBox(config.GetString("androidUrl", string.Empty));
                        }
                    }
                }
            }
        }
    }
}
