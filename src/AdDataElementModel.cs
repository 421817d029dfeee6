/*
 * Holds the play count, last show time and remaining level interval for one ad slot, and
 * round-trips them through an MTJSONObject dictionary under the keys adPlayTimes, lastShowTime and
 * adShowLevelInterval. When built for the current user, every property setter, including those run
 * by Reset and DeserializeFromJson, asks GameManager to mark user data dirty, so loading or
 * resetting that user's data also marks it dirty.
 */
using QuabeRex.Utils;

/// <summary>
/// 每个AD类型所要保存的数据实体
/// </summary>
public class AdDataElementModel {
    private bool curUser;
    private int adPlayTimes;
    private long lastShowTime;
    private int adShowLevelInterval;

    /// <summary>
    /// curUser is fixed here; when false, changes stay local and no dirty marking happens.
    /// </summary>
    public AdDataElementModel(bool curUser) {
        this.curUser = curUser;
    }

    /// <summary>
    ///-- 广告游玩次数
    /// </summary>
    public int AdPlayTimes {
        get {
            return this.adPlayTimes;
        }

        set {
            this.adPlayTimes = value;
            if(this.curUser) {
                QuabeRex.Singleton<GameManager>.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// -- 上次显示广告的时间
    /// </summary>
    public long LastShowTime {
        get {
            return this.lastShowTime;
        }

        set {
            this.lastShowTime = value;
            if(this.curUser) {
                QuabeRex.Singleton<GameManager>.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// -- 广告展示的关卡间隔
    /// </summary>
    public int AdShowLevelInterval {
        get {
            return this.adShowLevelInterval;
        }

        set {
            this.adShowLevelInterval = value;
            if(this.curUser) {
                QuabeRex.Singleton<GameManager>.Instance.MarkUserDataIsDirty();
            }
        }
    }

    // 重置AD类型数据
    public void Reset() {
        // Assigns through the properties rather than the fields, so a current-user model marks
        // data dirty on each of the three assignments.
        this.AdPlayTimes = 0;
        this.LastShowTime = 0;
        this.AdShowLevelInterval = 0;
    }

    public void DeserializeFromJson(MTJSONObject json, bool sync) {
        if(json != null && json.count > 0 && json.isDict) {
            // A missing key keeps the property's current value; for example, a stored
            // {adPlayTimes:3} sets AdPlayTimes to 3 and leaves the other two as they were. An
            // empty or non-dict object zeroes all three through Reset.
            this.AdPlayTimes = json.GetInt("adPlayTimes", this.AdPlayTimes);
            this.LastShowTime = json.GetLong("lastShowTime", this.LastShowTime);
            this.AdShowLevelInterval = json.GetInt("adShowLevelInterval", this.AdShowLevelInterval);
        } else {
            // 初始化
            this.Reset();
        }
    }

    public MTJSONObject SerializeToJson(bool justSyncData) {
        MTJSONObject json = MTJSONObject.CreateDict();
        // These key names must match the ones DeserializeFromJson reads, or the values are not
        // restored on reload.
        json.Add("adPlayTimes", this.AdPlayTimes);
        json.Add("lastShowTime", this.LastShowTime);
        json.Add("adShowLevelInterval", this.AdShowLevelInterval);

        return json;
    }
}
