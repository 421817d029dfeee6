/// <summary>
/// Score display levels for collected items (EffectController.ShowElimScore power).
/// </summary>
public static class CollectScoreController
{
    public static class ContractActionType
    {
        public const int Jamming = 2;
    }
}
