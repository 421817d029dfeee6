/// <summary>
/// The monopoly fairy's animations; each name is the animation's name.
/// </summary>
public enum MonopolyMonsterState
{
    still,
    happy,
    worried,
}
