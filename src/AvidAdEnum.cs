/// <summary>
/// 与AVID后台的广告类型相对应，用于判断播放广告
/// </summary>
public enum AvidAdEnum
{
    /// <summary>
    /// Each name is read as a key of the fetched config's data.
    /// </summary>
    pass,
    dailyBonusReward,
    storeReward,
    weekCompetition,
	level_fail,
	free_gift
}
