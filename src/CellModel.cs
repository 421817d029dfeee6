using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

/// <summary>
/// One board cell: what it holds (element, obstacle, addition, jam, rug, conveyor, road node,
/// collection), where its content falls (direction, prev/next in its fall chain) and whether it
/// can take an element now (receive mode). Row 0 is the bottom row; direction is (col, row).
/// </summary>
public class CellModel
{
    enum ReceiveMode { Allow, Wait, Forbid }

    private GridPosition _pos;
    private ReceiveMode _mode = ReceiveMode.Allow;

    public ElementModel element;
    public ObstacleModel obstacle;
    public AdditionModel addition;
    public Conveyor conveyor;
    public DyeRug dyeRug;
    public RoadNodeModel roadNodeModel;
    public CollectionModel collectionModel;
    public bool hasJam;

    public bool enable = true;
    public bool isExit;
    public bool isShaft;
    public int generatorId;
    public bool generatorEnable = true;
    public int teleporterId;
    public bool couldBeCross;
    public bool isDropLocked;
    public bool hasSoundFlag;

    /// <summary>
    /// Direction the content falls, as (col, row) steps; rawDirection is the one the level set,
    /// zero when it set none. inDirection is the way a crossing element leaves an exit cell.
    /// </summary>
    public Vector2 direction = Vector2.down;
    public Vector2 rawDirection = Vector2.zero;
    public Vector2 inDirection = Vector2.zero;

    public CellModel prev;
    public CellModel next;
    public List<CellModel> sidePrevs;
    /// <summary>
    /// The last cell of this cell's fall chain; posWeight counts the cells from it (the root is 0).
    /// </summary>
    public CellModel root;
    public int posWeight;

    public CellModel(int row, int col)
    {
        _pos = new GridPosition(row, col);
        root = this;
    }

    public GridPosition pos { get { return _pos; } }
    public int row { get { return _pos.row; } }
    public int col { get { return _pos.col; } }

    public bool isInTeleporter { get { return teleporterId > 0 && teleporterId % 2 == 1; } }
    public bool isOutTeleporter { get { return teleporterId > 0 && teleporterId % 2 == 0; } }

    #region receive mode
    public bool isAllowReceive { get { return enable && !isShaft && _mode == ReceiveMode.Allow; } }
    public bool isWaitReceive { get { return _mode == ReceiveMode.Wait; } }
    public bool isForbidReceive { get { return _mode == ReceiveMode.Forbid; } }

    public void AllowToReceive() { _mode = ReceiveMode.Allow; }
    public void WaitToReceive() { _mode = ReceiveMode.Wait; }
    public void ForbidToReceive() { _mode = ReceiveMode.Forbid; }

    /// <summary>
    /// After the board settles an empty cell waits for content and a filled one refuses more.
    /// </summary>
    public void ResetCellReceiveModeOnStable()
    {
        if (element == null && obstacle == null) AllowToReceive();
        else ForbidToReceive();
    }
    #endregion

    #region content queries
    public bool HasElement()
    {
        return element != null;
    }

    /// <summary>
    /// None stands for any element.
    /// </summary>
    public bool HasElement(ElementType type)
    {
        return element != null && (type == ElementType.None || element.type == type);
    }

    public bool HasObstacle() { return obstacle != null; }
    public bool HasAddition() { return addition != null; }
    public bool HasConveyor() { return conveyor != null; }
    public bool HasDyeRug() { return dyeRug != null; }
    public bool HasRoadNode() { return roadNodeModel != null; }
    public bool HasCollection() { return collectionModel != null; }
    public bool HasGenerator() { return generatorId > 0; }
    public bool HasComplexElement() { return element != null && element.isComplex; }
    public bool HasBubble { get { return obstacle != null && obstacle.type == ObstacleType.Bubble; } }

    public bool isEmpty { get { return enable && !isShaft && element == null && obstacle == null; } }

    public bool available { get { return enable && !isShaft; } }

    /// <summary>
    /// The element sits still in the cell: it is not on its way and nothing more is coming.
    /// </summary>
    public bool HasStableElement()
    {
        return element != null && !element.isMoving && !element.isDead && isForbidReceive;
    }

    /// <summary>
    /// Colour the player sees here; an obstacle that covers colour hides it.
    /// </summary>
    public ElementColor showedColor
    {
        get
        {
            if (element == null || (obstacle != null && obstacle.isCoverColor)) return ElementColor.None;
            return element.color;
        }
    }

    /// <summary>
    /// The content can fall on: a live, movable, resting element not held by a fixed obstacle.
    /// </summary>
    public bool moveable
    {
        get
        {
            return available && element != null && element.isMovable && !element.isMoving && !element.isDead &&
                !element.isElimLocked && (obstacle == null || obstacle.isMovable);
        }
    }

    /// <summary>
    /// The cell holds something that will never fall (a rising bubble neither), so what is above
    /// it must go round it.
    /// </summary>
    public bool isBlockMove
    {
        get
        {
            if (!enable || Reverse) return true;
            if (obstacle != null && !obstacle.isMovable) return true;
            return element != null && !element.isDead && !element.isMovable && !element.isAllowElementPass;
        }
    }

    public bool isAllowElementPass { get { return element != null && element.isAllowElementPass; } }

    public bool Reverse { get { return obstacle != null && obstacle.isReverse; } }

    public bool matchable
    {
        get
        {
            return available && element != null && element.isMatchElement && !element.isMoving && !element.isDead &&
                element.color != ElementColor.None && (obstacle == null || !obstacle.isCoverColor);
        }
    }

    public bool CanMatch(ElementType type, ElementColor color)
    {
        return matchable && color != ElementColor.None && element.color == color;
    }

    public bool swapable
    {
        get
        {
            return available && element != null && element.isSwappable && !element.isMoving && !element.isDead &&
                !element.isElimLocked && !isDropLocked && (obstacle == null || obstacle.isSwappable) && isForbidReceive;
        }
    }

    public bool isSwappable { get { return swapable; } }

    public bool eliminateable
    {
        get
        {
            return available && ((element != null && element.CanElim()) || (obstacle != null && obstacle.CanElim()));
        }
    }

    public bool isElimByBomb
    {
        get { return element != null && element.isElimByBomb && (obstacle == null || obstacle.isElimByBomb || obstacle.isPassElim); }
    }

    public bool isSideElimByMatch
    {
        get
        {
            if (obstacle != null) return obstacle.isSideElimByMatch;
            return element != null && element.isSideElimByMatch;
        }
    }

    public bool isSideElimByPoint
    {
        get
        {
            if (obstacle != null) return obstacle.isSideElimByPoint;
            return element != null && element.isSideElimByPoint;
        }
    }

    public bool isSideElimByPointFromBomb
    {
        get
        {
            if (obstacle != null) return obstacle.isSideElimByBomb;
            return element != null && element.isSideElimByBomb;
        }
    }

    /// <summary>
    /// A striped blast stops at a shaft or a disabled cell.
    /// </summary>
    public bool isBlockStripedBomb { get { return !enable || isShaft; } }

    public bool CanBubbled
    {
        get { return available && obstacle == null && element != null && element.CanBubbleWrapped() && HasStableElement(); }
    }

    /// <summary>
    /// A bubble breaks when it cannot rise any further: nothing movable sits in the cell above.
    /// </summary>
    public bool CanBreakBubble()
    {
        if (!HasBubble) return false;
        return prev == null || prev.HasBubble || !prev.moveable;
    }

    public bool CanHoney
    {
        get { return available && (addition == null || !addition.isHoney) && (element == null || !element.isHoneyJar); }
    }

    public bool CanJam { get { return available && !hasJam; } }

    public bool CanUseProp(PropsType prop)
    {
        if (!available) return false;
        if (prop == PropsType.Spoon) return eliminateable;
        return element != null || obstacle != null;
    }

    public bool flyMobTarget
    {
        get { return HasStableElement() && obstacle == null && (element.isJelly || element.isBomb) && element.color != ElementColor.None; }
    }

    public bool honeyJarTarget
    {
        get { return HasStableElement() && obstacle == null && (element.isJelly || element.isBomb); }
    }

    /// <summary>
    /// An element may slide diagonally into this cell from a cell that falls the same way.
    /// </summary>
    public bool HasValidDirectionTobeSlideBy(CellModel from)
    {
        return from != null && from.available && from.direction == direction;
    }
    #endregion

    #region content changes
    /// <summary>
    /// A landed element: the cell holds it and takes nothing more.
    /// </summary>
    public void AddElement(ElementModel e)
    {
        element = e;
        if (e != null) e.SetPosition(row, col);
        ForbidToReceive();
    }

    public void ReplaceElement(ElementModel e)
    {
        element = e;
    }

    public void RemoveElement()
    {
        element = null;
    }

    public void RemoveObstacle()
    {
        obstacle = null;
    }

    /// <summary>
    /// One hit on the element; bombs hit double-by-bomb items twice. A dead element leaves the cell.
    /// </summary>
    public void EliminateElement(bool fromBomb = false, int damage = 1)
    {
        if (element == null) return;
        if (fromBomb && element.isDoubleByBomb) damage *= 2;
        element.hp = element.hp - (damage < 1 ? 1 : damage);
        if (element.isDead) element = null;
    }

    /// <summary>
    /// Breaks the obstacle by damage; what the obstacle did not absorb is left in damage.
    /// </summary>
    public void BreakObstacle(ref int damage)
    {
        if (obstacle == null) return;
        int before = obstacle.hp;
        int hit = damage < 1 ? 1 : damage;
        obstacle.hp = before - hit;
        damage = hit - before;
        if (damage < 0) damage = 0;
        if (obstacle.isDead) obstacle = null;
    }

    public void CrushAddition()
    {
        CrushAddition(1);
    }

    public void CrushAddition(int damage)
    {
        if (addition == null) return;
        addition.hp = addition.hp - damage;
        if (addition.isDead)
        {
            if (collectionModel != null) collectionModel.CleanAddition(this);
            addition = null;
        }
    }

    /// <summary>
    /// Puts a new addition of the type here and returns the one it replaced; an addition of the
    /// same type is kept and returned.
    /// </summary>
    public AdditionModel AddAddition(AdditionType type, int hp)
    {
        AdditionModel old = addition;
        if (old != null && old.type == type)
        {
            old.hp = hp > old.hp ? hp : old.hp;
            return old;
        }
        addition = new AdditionModel(type, hp);
        addition.SetPosition(row, col);
        addition.cellModel = this;
        return old;
    }
    #endregion

    #region filters
    public static Engine.CellFilter VerifySpawnPopcorn = cell =>
        cell.HasStableElement() && cell.obstacle == null && cell.element.isJelly && !cell.element.isPopcorn &&
        !cell.element.isElimLocked;

    public static Engine.CellFilter VerifySpawnBomb = cell =>
        cell.HasStableElement() && cell.obstacle == null && cell.element.isJelly && !cell.element.isElimLocked &&
        cell.element.color != ElementColor.None && cell.element.color != ElementColor.Popcorn;

    public static Engine.CellFilter VerifyBubbleWrapped = cell => cell.CanBubbled;

    public static Engine.CellFilter VerifyHasDyeRug = cell => cell.HasDyeRug();
    #endregion

    public override string ToString()
    {
        return "Cell" + _pos;
    }
}
