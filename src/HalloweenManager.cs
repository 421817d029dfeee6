/// <summary>
/// The Halloween event: opened by the server's function info, played on the Halloween screen.
/// </summary>
public class HalloweenManager : TimedEventManager<HalloweenManager>
{
    /// <summary>Set when a Halloween win still has to light its level on the Halloween screen.</summary>
    public bool shouldSupplyLevelProgress;

    /// <summary>Holds back the other Halloween boxes while a pass award may still open.</summary>
    public bool isCheckingPassAwardBox;

    protected override FunctionType Function { get { return FunctionType.Halloween; } }
    protected override int EnergyMax { get { return HalloweenConfig.halloweenTicketsMax; } }
    protected override int EnergyRecoverSeconds { get { return 1800; } }
    protected override TTEvent StartEvent { get { return TTEvent.OnHalloweenStart; } }
    protected override TTEvent EndEvent { get { return TTEvent.OnHalloweenEnd; } }

    public ActivityModel HalloweenActivityModel
    {
        get { return EventActivityModel; }
    }

    public EnergyModel HalloweenEnergyModel
    {
        get { return EventEnergyModel; }
    }

    protected override int LastOpenedActivityId
    {
        get { return User.Halloween.LastOpenedActivityId; }
        set { User.Halloween.LastOpenedActivityId = value; }
    }

    protected override void ResetProgress()
    {
        User.Halloween.Reset();
    }

    protected override void OnClosed()
    {
        User.Halloween.NeedPopupActivityAwardBox = true;
    }

    public bool IsAbResourcesReady()
    {
        return ResReady();
    }
}
