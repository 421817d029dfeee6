/// <summary>
/// The Christmas event: opened by the server's function info; its levels cost bells, which
/// recover over time or can be bought.
/// </summary>
public class ChristmasManager : TimedEventManager<ChristmasManager>
{
    /// <summary>Set once the server's copy of the event data has been merged after a login.</summary>
    public bool HadSyncActivityDataFromServer;

    protected override FunctionType Function { get { return FunctionType.Christmas; } }
    protected override int EnergyMax { get { return ChristmasConfig.christmasBellsMax; } }
    protected override int EnergyRecoverSeconds { get { return ChristmasConfig.christmasBellsRecoverInterval; } }
    protected override TTEvent StartEvent { get { return TTEvent.OnChristmasStart; } }
    protected override TTEvent EndEvent { get { return TTEvent.OnChristmasEnd; } }

    private ChristmasDataModel Data
    {
        get { return User.GetDataModel<ChristmasDataModel>(); }
    }

    public ActivityModel ChristmasActivityModel
    {
        get { return EventActivityModel; }
    }

    public EnergyModel ChristmasEnergyModel
    {
        get { return EventEnergyModel; }
    }

    protected override int LastOpenedActivityId
    {
        get { return Data.LastOpenedActivityId; }
        set { Data.LastOpenedActivityId = value; }
    }

    protected override void ResetProgress()
    {
        Data.Reset();
    }

    /// <summary>
    /// Plays the next Christmas level for one bell; with no bell left the bell shop opens instead.
    /// </summary>
    public void PlayLevel()
    {
        ChristmasLevelConfigItem item = ChristmasLevelConfig.Instance.Get(Data.MaxLevel);
        EnergyModel bells = ChristmasEnergyModel;
        if (item == null || bells == null || !IsOpen) return;
        if (bells.CurEnergy <= 0)
        {
            PopupPanelManager.Current.ShowChristmasEnergyBuyBox();
            return;
        }
        bells.ChangeEnergy(-1);
        QuabeRex.Singleton<GameManager>.Instance.GotoLevelScene(item.level, LevelLaunchSource.Christmas);
    }

    public bool IsResReady()
    {
        return ResReady();
    }

    public void AddEnergy(int num, TrackChristmasBellGainSource source, bool notification)
    {
        AddEnergy(num, notification);
    }

    public void AddEnergy(int num, AwardGainType source, bool notification)
    {
        AddEnergy(num, notification);
    }

    /// <summary>Bells go to the running event only; without one they are lost. The energy model
    /// itself tells its listeners.</summary>
    private void AddEnergy(int num, bool notification)
    {
        EnergyModel model = ChristmasEnergyModel;
        if (model != null) model.ChangeEnergy(num);
    }

    protected override void Awake()
    {
        base.Awake();
        QuabeRex.EventManager.RegisterEvent<bool>(TTEvent.OnSyncUserData.ToString(), OnSyncUserData);
        QuabeRex.EventManager.RegisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
    }

    protected override void OnDestroy()
    {
        QuabeRex.EventManager.UnregisterEvent<bool>(TTEvent.OnSyncUserData.ToString(), OnSyncUserData);
        QuabeRex.EventManager.UnregisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        base.OnDestroy();
    }

    /// <summary>The start box shows again on the first map visit of each day.</summary>
    private void OnNewDayStart()
    {
        Data.TodayFirstEnter = true;
    }

    private void OnSyncUserData(bool sync)
    {
        if (sync) HadSyncActivityDataFromServer = true;
    }
}
