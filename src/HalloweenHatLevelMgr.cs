using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// Witch hat levels: normal levels that the server's WitchPitch function info lists under "levels"
/// while that function is open. Winning one for the first time opens the hat lottery.
/// </summary>
public static class HalloweenHatLevelMgr
{
    public enum HatLevelJudgmentType
    {
        /// <summary>On the map: a listed level not passed yet.</summary>
        Map,
        /// <summary>In a level: a listed level played from the map.</summary>
        Level,
        /// <summary>After a win: a listed level played from the map or the week race.</summary>
        Success,
    }

    public static bool IsHatLevel(int level, HatLevelJudgmentType type)
    {
        GameManager game = Singleton<GameManager>.Instance;
        UserModel user = game.User;
        if (user == null || user.FunctionStatus == null || !user.FunctionStatus.IsOpen(FunctionType.WitchPitch)) return false;
        if (WitchPitchConfig.Instance.items == null || WitchPitchConfig.Instance.items.Count == 0) return false;
        MTJSONObject data = user.FunctionStatus.GetFunctionConfig(FunctionType.WitchPitch);
        MTJSONObject levels = data == null ? null : data.Get("levels");
        if (levels == null || !levels.isList) return false;
        bool listed = false;
        for (int i = 0; i < levels.list.Count && !listed; i++) listed = levels.list[i].i == level;
        if (!listed) return false;
        switch (type)
        {
            case HatLevelJudgmentType.Map:
                return level > user.CurrMaxLevel;
            case HatLevelJudgmentType.Level:
                return game.levelPlaySource == LevelLaunchSource.Normal;
            default:
                return game.levelPlaySource == LevelLaunchSource.Normal || game.levelPlaySource == LevelLaunchSource.Weeks;
        }
    }
}
