/*
 * Holds static state for the level-fail ad offer and picks a free starting prop for the current
 * level; Reset returns every field to its initial value.
 */
using QuabeRex;
using QuabeRex.Utils;

public static class LevelFailAdMgr
{
    public static int continueFailTimes = 0;
    public static int failCount = 0;
    public static bool firstPassed = false;//首次点击广告

    public static StartPropType freeStartProp = StartPropType.None;

    public static void Reset()
    {
        freeStartProp = StartPropType.None;
        continueFailTimes = 0;
        failCount = 0;
        firstPassed = false;
    }

    public static bool NeedShow
    {
        get
        {
            return false;
        }
    }

    public static StartPropType GetProp()
    {
        LevelFailAdItem item = LevelFailAdConfig.Current.GetItem(GameManager.Instance.currLevel);
        if (item != null)
        {
            // The weighted index is shifted by one, so index 0 maps to enum value 1.
            return (StartPropType)(MathUtil.RandomByWeight(item.propRate) + 1);
        }
        return StartPropType.None;
    }
}
