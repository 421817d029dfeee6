using QuabeRex;

/// <summary>
/// The circus event's saved state (UserModel.TastyCircus, saved under "circusData").
/// </summary>
public class TastyCircusModel : LevelGroupEventModel
{
    public TastyCircusModel(bool currUser) : base(currUser)
    {
    }

    protected override FunctionType Function { get { return FunctionType.TastyCircus; } }
    protected override int LotteryAutoCoin { get { return TastyCircusConfig.tastyCircusLotteryAutoCoin; } }
    protected override TTEvent CoinChangeEvent { get { return TTEvent.OnTastyCircusCoinChange; } }
    protected override TTEvent TicketChangeEvent { get { return TTEvent.OnTastyCircusEnergyChange; } }
    protected override TTEvent NewLevelEvent { get { return TTEvent.OnTastyCircusNewLevel; } }
    protected override TTEvent ResetLevelEvent { get { return TTEvent.OnTastyCircusResetLevel; } }

    /// <summary>The group just finished, for the pass award box.</summary>
    public TastyCircusLevelGroupConfigItem lastGroupConfigItem;

    public TastyCircusLevelGroupConfigItem GetCurrentLevelGroupConfigItem()
    {
        return GroupItem(TastyCircusLevelGroupConfig.levelGroup);
    }

    public void ChangeCoin(int num, bool notification, TastyCircusCoinGainType type)
    {
        AddCoin(num, notification);
    }

    public void ChangeCoin(int num, bool notification, AwardGainType type)
    {
        AddCoin(num, notification);
    }

    public void ChangeTicket(int num, TastyCircusTicketGainType type, bool notification)
    {
        AddTicket(num, notification);
    }

    public void ChangeTicket(int num, AwardGainType type, bool notification)
    {
        AddTicket(num, notification);
    }

    /// <summary>
    /// The current group is won: its rewards wait in the pass award box and the next group starts
    /// at its first level.
    /// </summary>
    public void NewGroup()
    {
        lastGroupConfigItem = GetCurrentLevelGroupConfigItem();
        NeedPopupPassAwardBox = lastGroupConfigItem != null;
        GroupCount++;
        CurrentLevelIndex = 0;
        EventManager.ExecuteEvent(TTEvent.OnTastyCircusNewGroup.ToString(), lastGroupConfigItem);
    }

    public override void Reset()
    {
        base.Reset();
        lastGroupConfigItem = null;
    }
}
