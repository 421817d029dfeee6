/// <summary>
/// An event level won and not yet shown on the map (UserModel.actResult, saved as a number).
/// </summary>
public enum ActivityResult
{
    None = 0,
    CircusSucc = 1,
    HalloweenSucc = 2,
    ChristmasSucc = 3,
}
