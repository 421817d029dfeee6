/*
 * Types for the level editor: its operation kinds, a serializable camera direction, a listener
 * called when a menu item is clicked, and the selection modes a menu controller can use.
 */
using System;

namespace LevelEditor
{
    /// <summary>
    /// This has the same name as the global OperationType, and inside LevelEditor this one hides
    /// the global one.
    /// </summary>
    public enum OperationType
    {
        None,
        Undo,
        Redo,
        Layers,
        Draw,
        Copy,
        Delete,
        SetGrid,//网格模式
        Validate,
    }

    [Serializable]
    public enum CameraDirection
    {
        /// <summary>
        /// Same numbers as QuabeRex.Utils.Direction, except 0 is Center here and not None.
        /// </summary>
        Center = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
        LeftUp = 5,
        RightUp = 6,
        LeftDown = 7,
        RightDown = 8,
    }

    public interface MenuControllerListener
    {

        void OnMenuItemViewClick(MenuController menuController, MenuItemView menuItemView);


    }
    //选择类型

    public enum MenuControllerSelectType
    {
        None,
        OnlyOne,
        Multiple,
        MustOne,
    }
}
