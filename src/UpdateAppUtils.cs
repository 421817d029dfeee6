using QuabeRex;

/// <summary>
/// Notices the first map visit after an app update and offers the new-version reward then, when the
/// config switches it on (newVersionmail) and the player has reached newVersionmailEnableLevel.
/// </summary>
public static class UpdateAppUtils
{
    public static void CheckUpdataApp()
    {
        UserModel user = Singleton<GameManager>.Instance.User;
        string version = PlayerSettingsConfig.BundleVersion_Android;
        string old = user.UpdateReward.OldVersionNumAndroid;
        if (old == version)
            return;
        user.UpdateReward.OldVersionNumAndroid = version;
        if (user.IsUpdateApp && CommonConfig.newVersionMail != 0 && user.CurrMaxLevel >= CommonConfig.newVersionMailEnableLevel
            && CommonConfig.newVersionMailAwards != null && CommonConfig.newVersionMailAwards.Count > 0)
            PopupPanelManager.Current.ShowGeneralBox<UpdateRewardBox>();
    }
}
