/*
 * Generation rule for one fixed prototype. It blocks the prototype after an element of that kind
 * loses hp in the current switch and also enforces round, total and on-board caps. Match events
 * collect affected elements: matched cells, their side neighbours and, with continuesElimStop,
 * side-eliminated cells. A successful switch then decides from those elements whether the
 * prototype was eliminated. With continuesElimStop the collected set survives until the grid is
 * stable, so a whole cascade counts as one round. OnDestroy must be called to unbind the four
 * handlers.
 */
using System.Collections.Generic;
using QuabeRex;
using UnityEngine;
using UnityEngine.Assertions;
/// <summary>
/// sub class of GenerateCondition
/// 连续消除N次前，最多出现N个
/// </summary>
public class GenerateConditionElim : IGenerateCondition
{
    /// <summary>
    /// Property keys passed to ModelBinder, shared by whoever raises these events.
    /// </summary>
    public const string ON_SWITCH_MATCH = "OnSwitchMatch";
    public const string ON_GRID_STABLE = "OnGridStable";
    public const string ON_START_SIDE_ELIM = "OnStartSideEliminate";

    private ElementPrototype _prototype;
    public int maxGenerateCountPerRound;
    public int maxGenerateCountTotal;
    public int maxOnBoardCount;

    public bool continuesElimStop; //连续清除直到游戏稳定化，present的逻辑会清除一次后就解除亮灯状态

    private ItemGenerateCounter _counter;
    /// <summary>
    /// Set when a matching element lost hp; generation stays blocked until OnSuccessfulSwitch
    /// computes it again.
    /// </summary>
    private bool _prototypeEliminatedThisRound;
    /// <summary>
    /// A set, so an element reached by several matches or neighbours is stored and checked once.
    /// </summary>
    HashSet<ElementModel> _affectedElements;

    public GenerateConditionElim(ElementPrototype proto,
                                ItemGenerateCounter counter,
                                int maxPerRound,
                                int maxTotal,
                                int maxOnBoard,
                                bool contiStop)
    {
        _prototype = proto;
        _counter = counter;
        maxGenerateCountPerRound = maxPerRound;
        maxGenerateCountTotal = maxTotal;
        maxOnBoardCount = maxOnBoard;
        continuesElimStop = contiStop;

        _prototypeEliminatedThisRound = false;
        _affectedElements = new HashSet<ElementModel>();
        // Without a counter nothing is registered, yet IsConditionMet reads _counter directly, so
        // a counter is needed before conditions are checked.
        if (_counter != null)
        {
            _counter.RegisterCountsOnBoard(proto);
        }

        // OnDestroy undoes each of these four bindings.
        ModelBinder.BindProp(ON_SWITCH_MATCH, OnNormalSwitchBegan); //step 1
        ModelBinder.BindProp(ON_START_SIDE_ELIM, OnStartSideEliminate);//step 4 or step 6
        ModelBinder.BindProp(ON_GRID_STABLE, OnGridStable);//step <1 or step 5>
        ModelBinder.BindProp(ModelPropKey.SuccessfulSwitch.ToString(), OnSuccessfulSwitch);//step 5
    }

    public void OnDestroy()
    {
        ModelBinder.UnbindProp(ON_SWITCH_MATCH, OnNormalSwitchBegan);
        ModelBinder.UnbindProp(ON_START_SIDE_ELIM, OnStartSideEliminate);
        ModelBinder.UnbindProp(ON_GRID_STABLE, OnGridStable);
        ModelBinder.UnbindProp(ModelPropKey.SuccessfulSwitch.ToString(), OnSuccessfulSwitch);
    }

    /// <summary>
    /// Fails when the round or total generated count reaches its cap, or when the on-board count is
    /// tracked and reaches its cap. Otherwise it succeeds only if the prototype was not eliminated
    /// this round. A success immediately adds one to the on-board count, so each true result is
    /// counted before anything is generated.
    /// </summary>
    public bool IsConditionMet()
    {
        if (_counter.roundGeneCount[_prototype] >= maxGenerateCountPerRound
            || _counter.totalGeneCount[_prototype] >= maxGenerateCountTotal
            || _counter.countsOnBoard.ContainsKey(_prototype) && _counter.countsOnBoard[_prototype] >= maxOnBoardCount)
        {
            return false;
        }

        bool generateThisRound = !_prototypeEliminatedThisRound;
        if (generateThisRound && _counter.countsOnBoard.ContainsKey(_prototype))
        {
            _counter.countsOnBoard[_prototype]++;
        }
        return generateThisRound;
    }

    public int GetPriority()
    {
        return 300;
    }

    public ElementPrototype GenerateElementPrototype()
    {
        return _prototype;
    }

    /// <summary>
    /// An element counts as eliminated when it matches the prototype and its hp is below lastHp.
    /// Without continuesElimStop the set is cleared here, so each switch is judged on its own
    /// elements.
    /// </summary>
    void OnSuccessfulSwitch(object value)
    {
        _prototypeEliminatedThisRound = false;
        var enumerator = _affectedElements.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var ele = enumerator.Current;
            if (_prototype.ShallowMatches(ele.type, ele.color, ele.subType) && ele.hp < ele.lastHp)
            {
                _prototypeEliminatedThisRound = true;
                break;
            }
        }
        if (!continuesElimStop)
        {
            _affectedElements.Clear();
        }
    }

    void OnGridStable(object value)
    {
        // With continuesElimStop, clearing waits until here, so elements from the whole cascade
        // stay in the set.
        if (continuesElimStop)
        {
            _affectedElements.Clear();//下一轮交换开始前算作结束
        }
    }

    /// <summary>
    /// Cast to a list of MatchInfo; a null value is ignored.
    /// </summary>
    void OnNormalSwitchBegan(object value)
    {
        List<MatchInfo> matches = (List<MatchInfo>)value;
        if (matches == null)
        {
            return;
        }
        var grid = LevelController.Current.level.currentGrid;
        for (int i = 0; i < matches.Count; i++)
        {
            MatchInfo match = matches[i];
            for (int j = 0; j < match.matchCells.Count; j++)
            {
                CellModel cell = match.matchCells[j];
                AddCellElement(cell);

                var sideDirs = Engine.SIDE_DIRECTIONS;
                for (int k = 0,max = sideDirs.Length; k < max; k++)
                {
                    var direction = sideDirs[k];
                    // Each side direction stores the column offset in x and the row offset in y.
                    int nr = (int)direction.y;
                    int nc = (int)direction.x;
                    // Inactive or missing neighbour cells come back as null and are skipped.
                    CellModel sideCell = grid.GetActiveCellAt(cell.row + nr, cell.col + nc);
                    if (sideCell != null)
                    {
                        AddCellElement(sideCell);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works only with continuesElimStop. It adds side-eliminated cells and can set the flag in the
    /// middle of a cascade, so later generations in that cascade are blocked; it never clears the
    /// flag.
    /// </summary>
    void OnStartSideEliminate(object value)
    {
        if (!continuesElimStop)
        {
            return;
        }
        List<CellModel> sideEliminateCells = (List<CellModel>)value;
        for (int i = 0; i < sideEliminateCells.Count; i++)
        {
            var c = sideEliminateCells[i];
            if (c != null)
            {
                AddCellElement(c);
            }
        }
        var enumerator = _affectedElements.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var ele = enumerator.Current;
            if (_prototype.ShallowMatches(ele.type, ele.color, ele.subType) && ele.hp < ele.lastHp)
            {
                _prototypeEliminatedThisRound = true;
                break;
            }
        }
    }

    private void AddCellElement(CellModel cell)
    {
        if (cell.element != null && !_affectedElements.Contains(cell.element))
        {
            _affectedElements.Add(cell.element);
        }
    }
}
