/*
 * Extends LevelGroupEventModel with the Halloween parts: the sheet values and events the base
 * class uses for coins, tickets and level changes, the group list from HalloweenLevelGroupConfig,
 * and four more fields. Each setter marks the model dirty so the change is saved, while Reset and
 * DeserializeFromJson write the fields directly. The four fields go only into local saves:
 * SerializeToJson leaves them out when syncing to the server, and DeserializeFromJson ignores them
 * in a server copy. A server sync therefore leaves the guide flags and the diamond count as they
 * were.
 */
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// The Halloween event's saved state (UserModel.Halloween, saved under "halloweenData"), with the
/// guide flags and the map spider's diamond count.
/// </summary>
public class HalloweenModel : LevelGroupEventModel
{
    private bool _firstEnterHalloween = true;
    private bool _hasShowGuide;
    private string _lastDiamondTime = string.Empty;
    private int _spiderDiamondCount;

    public HalloweenModel(bool currUser) : base(currUser)
    {
    }

    protected override FunctionType Function { get { return FunctionType.Halloween; } }
    /// <summary>
    /// Comes from the sheet; when the sheet lacks the key it stays int.MaxValue.
    /// </summary>
    protected override int LotteryAutoCoin { get { return HalloweenConfig.halloweenLotteryAutoCoin; } }
    protected override TTEvent CoinChangeEvent { get { return TTEvent.OnHalloweenCoinChange; } }
    protected override TTEvent TicketChangeEvent { get { return TTEvent.OnHalloweenEnergyChange; } }
    protected override TTEvent NewLevelEvent { get { return TTEvent.OnHalloweenNewLevel; } }
    protected override TTEvent ResetLevelEvent { get { return TTEvent.OnHalloweenResetLevel; } }

    /// <summary>The group just finished, for the pass award box.</summary>
    public HalloweenLevelGroupConfigItem lastLevelGroupConfigItem;

    public bool FirstEnterHalloween
    {
        get { return _firstEnterHalloween; }
        set { _firstEnterHalloween = value; MarkDirty(); }
    }

    public bool HasShowGuide
    {
        get { return _hasShowGuide; }
        set { _hasShowGuide = value; MarkDirty(); }
    }

    public string LastDiamondTime
    {
        get { return _lastDiamondTime; }
        set { _lastDiamondTime = value; MarkDirty(); }
    }

    public int SpiderDiamondCount
    {
        get { return _spiderDiamondCount; }
        set { _spiderDiamondCount = value; MarkDirty(); }
    }

    public HalloweenLevelGroupConfigItem GetCurrentLevelGroupConfigItem()
    {
        // Reads the static HalloweenLevelGroupConfig.levelGroup, so that config's Init has to run
        // first. The result may be null, which NewGroup checks.
        return GroupItem(HalloweenLevelGroupConfig.levelGroup);
    }

    /// <summary>
    /// The gain type only picks the overload; both add the coins through AddCoin.
    /// </summary>
    public void ChangeCoin(int num, bool notification, HalloweenCoinGainType type)
    {
        AddCoin(num, notification);
    }

    public void ChangeCoin(int num, bool notification, AwardGainType type)
    {
        AddCoin(num, notification);
    }

    /// <summary>
    /// As with coins, the gain type is not passed on; both overloads add through AddTicket.
    /// </summary>
    public void ChangeTicket(int num, HalloweenTicketGainType type, bool notification)
    {
        AddTicket(num, notification);
    }

    public void ChangeTicket(int num, AwardGainType type, bool notification)
    {
        AddTicket(num, notification);
    }

    /// <summary>
    /// The current group is won and the next one starts at its first level. With notification the
    /// new-group event (which queues the pass award box) is raised at once; the Halloween screen
    /// raises it itself after its animation.
    /// </summary>
    public void NewGroup(bool notification)
    {
        // Taken before GroupCount moves on, so the event carries the group just won, not the next
        // one.
        HalloweenLevelGroupConfigItem last = GetCurrentLevelGroupConfigItem();
        GroupCount++;
        CurrentLevelIndex = 0;
        // With no current group no event is raised, though GroupCount and the level index have
        // already changed.
        if (notification && last != null)
        {
            EventManager.ExecuteEvent(TTEvent.OnHalloweenNewGroup.ToString(), last);
        }
    }

    public override void Reset()
    {
        // Resets the base state first, then the Halloween fields.
        base.Reset();
        lastLevelGroupConfigItem = null;
        // The first-entry and guide flags return to their start values. LastDiamondTime and
        // SpiderDiamondCount are not cleared here, so they carry over a reset.
        _firstEnterHalloween = true;
        _hasShowGuide = false;
    }

    public override MTJSONObject SerializeToJson(bool syncToServer)
    {
        MTJSONObject json = base.SerializeToJson(syncToServer);
        // Only local saves get these keys.
        if (!syncToServer)
        {
            json.Add("FirstEnterHalloween", _firstEnterHalloween);
            json.Add("HasShowGuide", _hasShowGuide);
            json.Add("LastDiamondTime", _lastDiamondTime);
            json.Add("SpiderDiamondCount", _spiderDiamondCount);
        }
        return json;
    }

    public override void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        base.DeserializeFromJson(json, syncFromServer);
        // Base data is read even from a server copy. A missing key keeps the field's present
        // value, since that value is passed as the fallback.
        if (syncFromServer || !json.isDict) return;
        _firstEnterHalloween = json.GetBool("FirstEnterHalloween", _firstEnterHalloween);
        _hasShowGuide = json.GetBool("HasShowGuide", _hasShowGuide);
        _lastDiamondTime = json.GetString("LastDiamondTime", _lastDiamondTime);
        _spiderDiamondCount = json.GetInt("SpiderDiamondCount", _spiderDiamondCount);
    }
}
