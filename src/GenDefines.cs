/// <summary>
/// Declares grid cell and item kinds, where ItemType leaves 6 unused and puts SuperBomb at 1000,
/// plus a generation condition interface.
/// </summary>
public enum GridCellType
{
    Element = 0,
    Obstacle, // 1
}

public enum ItemType
{
    None,
    Collection,
    Addition,
    Element,
    Obstacle,
    OutElement,
    Jam = 7,
    SuperBomb = 1000,
}

public interface IGenerateCondition
{
    bool IsConditionMet();
    int GetPriority();
    ElementPrototype GenerateElementPrototype();
    void OnDestroy();
}
