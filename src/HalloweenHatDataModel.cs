using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// How many hat level lotteries have been played; it picks the next lottery configuration.
/// </summary>
public class HalloweenHatDataModel
{
    private int _playHatLotteryCount;

    public int PlayHatLotteryCount
    {
        get { return _playHatLotteryCount; }
        set { _playHatLotteryCount = value; Singleton<GameManager>.Instance.MarkUserDataIsDirty(); }
    }

    public void Reset()
    {
        _playHatLotteryCount = 0;
    }

    public MTJSONObject SerializeToJson(bool syncToServer)
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        json.Add("playHatLotteryCount", _playHatLotteryCount);
        return json;
    }

    public void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        if (!json.isDict) return;
        int count = json.GetInt("playHatLotteryCount", _playHatLotteryCount);
        // A server copy never lowers the local count.
        _playHatLotteryCount = syncFromServer ? System.Math.Max(count, _playHatLotteryCount) : count;
    }
}
