/*
 * Keeps enough of a target element on the board. It binds to the level's first element target
 * whose subtype is the prototype's type and spawns only while the target's remaining need exceeds
 * the count already on board. Below the minimum count it always spawns, and at or above the
 * maximum it never does. In between it waits for a set number of round spawns since its last one,
 * then spawns only if the uncovered need is above a share that shrinks as moves run out.
 * SetupPerRound must run before IsConditionMet because it binds the target.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex;

/// <summary>
/// sub class of GenerateCondition
/// 水母逻辑
/// </summary>
public class GenerateConditionKeep : IGenerateCondition
{
    private ElementPrototype _prototype;
    private ItemGenerateCounter _itemCounter;
    private WeightedItems _weightedItems;
    private int _minCountsOnBoard;
    private int _maxCountsOnBoard;
    /// <summary>
    /// Number of round spawns to wait between this rule's spawns; _spawnFlagCounter holds the round
    /// spawn total at which the next spawn is allowed.
    /// </summary>
    private int _spawnFlag;
    private int _expectedMoves;
    private int _spawnFlagCounter;
    private TargetModel _targetBond;

    public GenerateConditionKeep(WeightedItems weightedItems, ItemGenerateCounter generateCounter, ElementPrototype prototype, int minCount, int maxCount, int spawnFlag, int expectedMoves)
    {
        _weightedItems = weightedItems;
        _itemCounter = generateCounter;
        _prototype = prototype;
        _minCountsOnBoard = minCount;
        _maxCountsOnBoard = maxCount;
        _spawnFlag = spawnFlag;
        _expectedMoves = expectedMoves;
        _targetBond = null;
    }

    private void BindTargetModel()
    {
        var targetModels = LevelController.Current.level.targets;
        for (int i = 0; i < targetModels.Count; i++)
        {
            if(targetModels[i].type == ItemType.Element && 
                targetModels[i].subType == (int)_prototype.Type)
            {
                _targetBond = targetModels[i];
                return;
            }
        }
        Debug.LogError("Cant find model to bind!!");
    }
    
    public bool IsConditionMet()
    {
        int countsOnBoard = GetElemCountsOnBoard();
        // Need not yet covered by the board; for example, 10 remaining with 4 on board leaves 6.
        int realRemains = _targetBond.GetRemainNum() - countsOnBoard;
        if (realRemains <= 0)
        {
            return false;
        }

        if (countsOnBoard < _minCountsOnBoard)
        {
            return true;
        }
        if (countsOnBoard >= _maxCountsOnBoard)
        {
            return false;
        }
        // Not enough spawns have happened since this rule last generated, or since the round
        // began.
        if (_itemCounter.SpawnTotalThisRound < _spawnFlagCounter)
        {
            return false;
        }

        LevelModel level = LevelController.Current.level;
        //"原设计"是一定要在步数消耗完之前，剩余需求降为小于总目标数30%
        int livingTarget = _targetBond.numReq * (level.moves - _expectedMoves) / (level.originalMoves - _expectedMoves);
        return (realRemains > livingTarget); //修改逻辑
    }

    /// <summary>
    /// When CountedEp is set, the count is read under it, so prototypes sharing a CountedEp share
    /// one board count.
    /// </summary>
    private int GetElemCountsOnBoard()
    {
        if (_prototype.CountedEp != null)
        {
            return _itemCounter.countsOnBoard[_prototype.CountedEp];
        }
        return _itemCounter.countsOnBoard[_prototype];
    }

    public int GetPriority()
    {
        return 450;
    }

    /// <summary>
    /// Binds the target only on the first call. It also resets the wait, so SpawnTotalThisRound
    /// must reach _spawnFlag before the first in-between spawn of the round.
    /// </summary>
    public void SetupPerRound()
    {
        if (_targetBond == null)
        {
            BindTargetModel();
        }
        _spawnFlagCounter = _spawnFlag;
    }

    public ElementPrototype GenerateElementPrototype()
    {
        // Each generation moves the next allowed spawn _spawnFlag spawns past the current round
        // total.
        _spawnFlagCounter = _itemCounter.SpawnTotalThisRound + _spawnFlag;
        if (!_prototype.IsNotSpawnable())
        {
            return _prototype;
        }
        else
        {
            List<ElementPrototype> protos = _weightedItems.GetSpawnablePrototypes(_prototype);
            return protos[Random.Range(0, protos.Count)];
        }
    }

    public void OnDestroy()
    {
    }
}
