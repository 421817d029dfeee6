/// <summary>
/// The circus event: opened by the server's function info, played on the circus screen.
/// </summary>
public class TastyCircusManager : TimedEventManager<TastyCircusManager>
{
    /// <summary>True while the circus screen is shown on the map.</summary>
    public static bool isInTastyCircusUI;

    /// <summary>Set when a circus win still has to light its level on the circus screen.</summary>
    public bool shouldSupplyLevelProgress;

    protected override FunctionType Function { get { return FunctionType.TastyCircus; } }
    protected override int EnergyMax { get { return TastyCircusConfig.tastyCircusTicketsMax; } }
    protected override int EnergyRecoverSeconds { get { return 1800; } }
    protected override TTEvent StartEvent { get { return TTEvent.OnTastyCircusStart; } }
    protected override TTEvent EndEvent { get { return TTEvent.OnTastyCircusEnd; } }

    protected override int LastOpenedActivityId
    {
        get { return User.TastyCircus.LastOpenedActivityId; }
        set { User.TastyCircus.LastOpenedActivityId = value; }
    }

    protected override void ResetProgress()
    {
        User.TastyCircus.Reset();
    }

    /// <summary>Coins left when the event ends are exchanged for diamonds on the map.</summary>
    protected override void OnClosed()
    {
        User.TastyCircus.NeedPopupActivityAwardBox = true;
    }

    public bool IsAbResourcesReady()
    {
        return ResReady();
    }
}
