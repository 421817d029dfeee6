/*
 * Enumerations for the editor tool: the element kinds a generator can produce, the direction a
 * generator faces, and camera directions that include diagonals.
 */
namespace EditorTool
{
    public enum GeneratorElementType
    {
        None = 0,
        Jelly = 1,
        Bomb = 2,
        CupCake = 3,
        Waffle = 4,
        HoneyJar = 5,
        MusicNote = 6,
        /// <summary>
        /// JamJar, PopcornBucket and BubbleNozzle get the implicit values 7, 8 and 9, counting on
        /// from MusicNote = 6.
        /// </summary>
        JamJar,
        PopcornBucket,
        BubbleNozzle,
        FireWork = 99,
        Gift = 101,//gift是101开始后面不能添加
        Fish = 102,
        Bottle = 103,
        BearBobble = 104,
        FlyMob = 105,
        Mob = 106,

        /// <summary>
        /// Bomb variants start at 10000, well clear of the base kinds below 107.
        /// </summary>
        Bomb_Horizontal = 10000,
        Bomb_Vertical = 10001,
        Bomb_Square = 10002,
        Bomb_Color = 10003,
        Bomb_Dye = 10004,
        Bomb_Cross = 10005,
    }

    public enum GeneratorDirection
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
    }

    public enum CameraDirection
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
        LeftUp = 5,
        RightUp = 6,
        LeftDown = 7,
        RightDown = 8,
    }

}
