/*
 * Counts generated elements per prototype, both for the current round and for the whole level, and
 * keeps board counts for selected prototypes. CountEP runs once per spawn and walks the CountedEp
 * chain, so a broader prototype is counted along with the concrete one. Setup runs once per round:
 * it zeroes the round counts and recounts the board from the current grid. Between rounds, the
 * OnExitElement listener lowers the music note board counts. Every dictionary is keyed by
 * prototype reference, so callers must pass the shared instances from WeightedItems. The listener
 * bound in the constructor is released by OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;

public class ItemGenerateCounter
{    
    /// <summary>
    /// roundGeneCount and totalGeneCount hold only the prototypes given to
    /// RegisterAllElementPrototypes, and CountPrototype indexes them directly. Counting any other
    /// prototype throws KeyNotFoundException.
    /// </summary>
    public Dictionary<ElementPrototype, int> roundGeneCount;
    public Dictionary<ElementPrototype, int> totalGeneCount;
    /// <summary>
    /// Holds only prototypes added through RegisterCountsOnBoard. The values are refreshed in Setup
    /// and lowered by OnExitElement.
    /// </summary>
    public Dictionary<ElementPrototype, int> countsOnBoard;
    private int _spawnTotalThisRound;

    public ItemGenerateCounter()
    {
        this.roundGeneCount = new Dictionary<ElementPrototype, int>();
        this.totalGeneCount = new Dictionary<ElementPrototype, int>();
        this.countsOnBoard = new Dictionary<ElementPrototype, int>();
        this._spawnTotalThisRound = 0;
        ModelBinder.BindProp (ModelPropKey.OnExitElement.ToString (), new ModelBinder.PropChangedListener (this.OnExitElement));
    }

    public int SpawnTotalThisRound
    {
        get
        {
            return _spawnTotalThisRound;
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated prototype, so this must run once per counter with a list
    /// of distinct instances.
    /// </summary>
    public void RegisterAllElementPrototypes(List<ElementPrototype> elemPrototypes)
    {
        Debug.Log("AllRegsiteredPrototypes:");
        for (int x = 0; x < elemPrototypes.Count; x++)
        {
            ElementPrototype igcp = elemPrototypes[x];
            this.roundGeneCount.Add(igcp, 0);
            this.totalGeneCount.Add(igcp, 0);
            Debug.Log(igcp.ToString());
        }
    }

    public void RegisterCountsOnBoard(ElementPrototype proto)
    {
        if (!countsOnBoard.ContainsKey(proto))
        {
            countsOnBoard.Add(proto, 0);
        }
    }

    public void CountEP(ElementPrototype ep)
    {
        _spawnTotalThisRound++;
        CountPrototype(ep);
    }

    /// <summary>
    /// Follows the CountedEp link recursively. A colored jelly linked to the colorless jelly adds
    /// one to both entries. The board count grows only for MusicNote prototypes that were
    /// registered for board counting.
    /// </summary>
    private void CountPrototype(ElementPrototype ep)
    {
        roundGeneCount[ep]++;
        totalGeneCount[ep]++;
        if (ep.Type == ElementType.MusicNote && countsOnBoard.ContainsKey(ep))
        {
            countsOnBoard[ep]++;
        }
        if (ep.CountedEp != null)
        {
            CountPrototype(ep.CountedEp);
        }
    }

    public void Setup(bool swapDoneThisRound)
    {
        // Clears the round counters before the board is recounted.
        _spawnTotalThisRound = 0;
        CleanRoundBasedCounts();
        GetElementsCountOnBoard();
    }

    /// <summary>
    /// Compares only the element type, so one note leaving lowers every registered MusicNote key by
    /// one. For example, the generic note and sub-type 2 would both drop, whatever the note's own
    /// sub-type.
    /// </summary>
    private void OnExitElement(object obj)
    {
        ElementModel element = (ElementModel) obj;
        if (element != null && element.type == ElementType.MusicNote)
        {
            List<ElementPrototype> keyList = new List<ElementPrototype>(countsOnBoard.Keys);
            for (int x = 0; x < keyList.Count;x++)
            {
                var key = keyList[x];
                if (key.Type == element.type)
                {
                    countsOnBoard[key]--;
                }
            }
        }
    }

    private void CleanRoundBasedCounts()
    {
        List<ElementPrototype> keyList = new List<ElementPrototype>(roundGeneCount.Keys);
        for (int x = 0; x < keyList.Count; x++)
        {
            roundGeneCount[keyList[x]] = 0;
        }
    }

    /// <summary>
    /// A non-spawnable key is counted with the VerifyMusicNote predicate; any other key is counted
    /// by its type and color. A null result from GetActiveCells is stored as 0.
    /// </summary>
    private void GetElementsCountOnBoard()
    {
        GridModel grid = LevelController.Current.level.currentGrid;
        List<ElementPrototype> keyList = new List<ElementPrototype>(countsOnBoard.Keys);
        for (int x = 0; x< keyList.Count; x++)
        {
            var key = keyList[x];
            CellModel[] cellsOnGrid = null;
            if (key.IsNotSpawnable())
            {
                cellsOnGrid = Engine.Instance.GetActiveCells(grid, VerifyMusicNote, false, int.MaxValue);
            }
            else
            {
                cellsOnGrid = Engine.Instance.GetActiveCells(grid, key.Type, key.Color, false, int.MaxValue);  
            }
            countsOnBoard[key] = cellsOnGrid != null ? cellsOnGrid.Length: 0;
        }
    }

    private bool VerifyMusicNote(CellModel cell)
    {
        return cell.HasElement(ElementType.None) && cell.element.isMusicNote;
    }

    public void OnDestroy ()
    {
        // A fresh delegate can be used to unbind because C# delegates compare equal when they
        // share a target and a method.
        ModelBinder.UnbindProp (ModelPropKey.OnExitElement.ToString (), new ModelBinder.PropChangedListener (this.OnExitElement));
    }
}
