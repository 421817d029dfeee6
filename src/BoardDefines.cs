/// <summary>
/// Sub type of a bomb element. The values follow ExplodeType (5 is skipped there too); Line and
/// Wrapped are the names older level data used for the striped and square bombs.
/// </summary>
public enum BombType
{
    None = 0,
    Horizontal = 1,
    Vertical = 2,
    Square = 3,
    Color = 4,
    Dye = 6,
    Cross = 7,
    Line = Horizontal,
    Wrapped = Square,
}

public enum AdditionType
{
    None = 0,
    IceLayer = 1,
    Cloud = 2,
    Honey = 3,
}

public enum CollectionType
{
    None = 0,
    ToyDuck = 1,
    ToyUnicorn = 2,
    Rabbit = 3,
    Duck = 4,
    Unicorn = 5,
}

/// <summary>
/// Moves an add-step item gives; the value is the number of moves.
/// </summary>
public enum AddStepType
{
    None = 0,
    One = 1,
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5,
}

public enum CameraTrackType
{
    None = 0,
    Normal = 1,
    TargetCompelete = 2,
}

/// <summary>
/// Size level of the score shown over an elimination (EffectController.ShowElimScore power).
/// </summary>
public static class BubbleType
{
    public const int NORMAL = 1;
    public const int SINGLE_SQUARE = 3;
}

/// <summary>
/// Sub type of a candy (gift) element; it names the drop table the candy opens into.
/// </summary>
public enum CandyType
{
    None = 0,
    Gift1 = 1,
    Gift2 = 2,
    Gift3 = 3,
}

/// <summary>
/// State of one colour of a multi-colour bomb: 0 still to clear, 1 cleared.
/// </summary>
public enum EState
{
    Prepared = 0,
    Eliminated = 1,
}

/// <summary>
/// Board layers drawn under the grid border, back to front.
/// </summary>
public enum BelowGridBorderType
{
    Titles,
    Cells,
    Road,
    DyeRug,
    BelowConveyors0,
    BelowConveyors1,
    Conveyors,
    Additions,
    Jams,
    Borders,
}

/// <summary>
/// Board layers drawn over the grid border.
/// </summary>
public enum AboveGridBorderType
{
    Cells,
    OutElements,
    Guides,
}
