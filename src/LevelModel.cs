/*
 * Holds the runtime state of one level built from a LevelConfig: the chosen seed, its targets and
 * grids, the element generators, and the moves, score and stars. The constructor picks the seed,
 * builds the grids and generators, then uses the grids to adjust dynamic target requirements and
 * to fill a shuffled queue of colors that CreateFlyMob hands out. Element spawning goes through
 * the ItemGeneratorManager when the seed configures one that the factory returns, and otherwise
 * through the legacy generators found on the current grid, so SetCurrentGrid must run before that
 * path. Gameplay code reports eliminated items through the Try* methods, and changes to moves,
 * stars and score are published through ModelBinder.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex.Utils;

public class LevelModel
{
    public int id;
    public int seedId;
    public SeedConfig seed;
	public bool isShowDirection;
    public bool hasCakeBomb;
    public List<int> cakeBombData;

    public List<TargetModel> targets;
    public List<GridModel> grids;
    public List<PropsType> _propsInLvList;

    public bool redGreenPowerEnable;
    /// <summary>
    /// Replaced in the constructor by the config value, so the 100 is only seen if the field is
    /// read before construction finishes.
    /// </summary>
    public int redGreenPowerFullCount = 100;
    public int diamonsCount;

    /// <summary>
    /// These counters sit in SecurityInt wrappers and are only read or written through .Value in
    /// the properties below.
    /// </summary>
    SecurityInt _moves;
    SecurityInt _stars;
    SecurityInt _score;
    SecurityInt _costMoves = new SecurityInt(0);
    int _originalMoves;
    /// <summary>
    /// Progress toward the next cake bomb explosion; CanCakeBombExplode resets it to 0 each time it
    /// fires.
    /// </summary>
    int _cakeBombCollected = 0;
    /// <summary>
    /// Number of explosions so far, used as the index into cakeBombData.
    /// </summary>
    int _cakeBombExplodeNum = 0;

    GridModel _currGrid;
    List<GeneratorModel> generators;
    GeneratorModel giftGenerator;
    public LevelGenerateWeightModel levelGeneratorModels;
    ItemGeneratorManager _itemGeneratorManager;
    public FishTargetFinderModel fishTargetModel;
    public Dictionary<ElementColor,int> confUnmatchColors;
    /// <summary>
    /// Stays -1 until curCameraTarget is assigned.
    /// </summary>
    int _curCameraTarget = -1;
    /// <summary>
    /// Colors waiting to be handed out, always taken from the front by CreateFlyMob.
    /// </summary>
    List<ElementColor> flyMobCreateList;

    /// <summary>
    /// Targets are built before the seed's grids and generators because the item generator factory
    /// and the dynamic requirement pass both read the filtered targets list; when no seed matches
    /// seedId, conf.seeds must have at least one entry.
    /// </summary>
    public LevelModel( LevelConfig conf, int seedId = 0)
    {
        this.id = conf.id;
        this._moves = new SecurityInt(0);
        this._moves.Value = conf.moves;
        // Read back through the moves property right after assignment, so this keeps the starting
        // move count.
        this._originalMoves = moves;
        this._stars = new SecurityInt(0);
        this._stars.Value = 0;
        this._score = new SecurityInt(0);
        this._score.Value = 0;
        this.hasCakeBomb = conf.hasCakeBomb;
        this.cakeBombData = conf.cakeBombData;
        this._cakeBombCollected = 0;
        this._cakeBombExplodeNum = 0;
        this.redGreenPowerEnable = conf.redGreenPowerEnable;
        this.redGreenPowerFullCount = conf.redGreenPowerFullCount;
        this.diamonsCount = conf.diamonsCount;
        this.isShowDirection = conf.isShowDirection;
        targets = new List<TargetModel>( conf.targets.Count );
        for (int i = 0; i < conf.targets.Count; i++)
        {
            var t = conf.targets[i];
            // SuperBomb targets are dropped, so targets can be shorter than conf.targets, and
            // every index returned by GetTargetIndexByItem refers to this filtered list.
            if( t.type == ItemType.SuperBomb )
                continue;
            targets.Add(new TargetModel(t));
        }
        this._propsInLvList = conf._propInLvList;

        SeedConfig sc = null;
        //seed id start
        for (int i = 0, imax = conf.seeds.Count; i < imax; i++)
        {
            // The loop does not break, so if several seeds share the id, the last one wins.
            if( conf.seeds[i].seedId == seedId )
            {
                sc = conf.seeds[i];
            }
        }

        if( sc == null)
            sc = conf.seeds[0];
        this.seedId = sc.seedId;
        this.seed = sc;
        //seed id end

        var gconfs = sc.grids;
        grids = new List<GridModel>( gconfs.Count );
        if( sc.levelGenerator != null )
        {
            levelGeneratorModels = new LevelGenerateWeightModel( sc.levelGenerator );
            // Hands the same weight model to the AI singleton, so both use one instance.
            QuabeRex.Singleton<AI>.Instance.SetLevelGenerate( levelGeneratorModels );
        }
        for (int i = 0; i < gconfs.Count; i++)
        {
            var grid = GridModel.Create(gconfs[i]);
            grid.SetRandomCollection( sc.collR );
            // Runs after SetRandomCollection for each grid, then the bear biscuit step runs on the
            // result.
            grid.ResetCellCollections();
            grid.SetRandomBearBiscuit();

			grids.Add(grid);
        }

        if( sc.fishTargetFinder != null )
        {
            fishTargetModel = new FishTargetFinderModel(sc.fishTargetFinder);
        }

        //如果有新的刷新机制
        if( sc.itemGeneratorManager != null )
        {
            Debug.Log("Find NewGenerator Config");
            var itemGeneratorManagerFac = new ItemGeneratorFactory();
            // The factory may return null, in which case GenerateOneElement falls back to the
            // legacy generators below.
            _itemGeneratorManager = itemGeneratorManagerFac.CreateItemGeneratorManager(sc.itemGeneratorManager, targets);
            if( _itemGeneratorManager != null )
            {
                Debug.Log( "--- Use New Spawn Mechanism ---" );
            }
            else
            {
                Debug.Log("But not activated!");
            }
        }

        // An empty weight table leaves confUnmatchColors null, the same as having no config.
        if( sc.initUnmatchConf != null && sc.initUnmatchConf.colorWeights.Count > 0)
        {
            confUnmatchColors = sc.initUnmatchConf.colorWeights;
        }

        var ass = sc.generators;
        if( ass != null )
        {
            this.generators = new List<GeneratorModel>();
            for (int i = 0; i < ass.Count; i++)
            {
                var gm = new GeneratorModel(ass[i]);
                this.generators.Add(gm);
                // If several generators report isGift, the last one is kept.
                if (gm.isGift())
                    giftGenerator = gm;
            }
        }

        flyMobCreateList = new List<ElementColor>();
        for (int i = 0; i < targets.Count; i++)
        {
            var t = targets[i];
            // A dynamic target's requirement grows by what is already on every grid; for example,
            // grids holding 3 and 2 matching items add 5 to numReq.
            if (t.isDynamic)
            {
                for (int j = 0; j < grids.Count; j++)
                {
                    t.AddNumReq(CountTargetInGrid(t, grids[j]));
                }
            }
            // For element subType 105, each unit of numReq not already on the grids is queued once
            // by color; numReq 6 with 4 already placed queues 2. This runs after the dynamic pass,
            // so it sees the updated numReq.
            if (t.type == ItemType.Element && t.subType == 105)
            {
                int needNum = t.numReq;
                for(int j=0;j<grids.Count;++j )
                {
                    needNum -= CountTargetInGrid(t, grids[j]);
                    // The loop stops only at exactly zero; if the grids hold more than numReq,
                    // needNum goes negative and the loop below adds nothing.
                    if (needNum == 0)
                        break;
                }
                for(int j=0;j<needNum;++j)
                {
                    flyMobCreateList.Add(t.color);
                }
            }
        }
        // Shuffled once, so CreateFlyMob hands out the queued colors in random order.
        flyMobCreateList.RandomShuffle<ElementColor>();
    }

    public ItemGeneratorManager ItemGeneratorManager
    {
        get{ return this._itemGeneratorManager;}
    }

    /// <summary>
    /// Returns ElementColor.None once the queue is empty; each call removes the color it returns.
    /// </summary>
    public ElementColor CreateFlyMob()
    {
        ElementColor retVal = ElementColor.None;
        if (flyMobCreateList != null && flyMobCreateList.Count > 0)
        {
            retVal = flyMobCreateList[0];
            flyMobCreateList.RemoveAt(0);
        }
        return retVal;
    }

    #region prop setter/getter
    /// <summary>
    /// The setter notifies ModelBinder only when the value really changes, passing the key name and
    /// 0; stars and score follow the same rule.
    /// </summary>
    public int moves
    {
        get
        {
            return _moves.Value;
        }
        set
        {
            if( _moves.Value != value )
            {
                _moves.Value = value;
                QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.LevelMoves.ToString(), _moves.Value, 0);
            }
        }
    }

    /// <summary>
    /// Unlike moves, changing costMoves sends no notification.
    /// </summary>
    public int costMoves
    {
        get
        {
            return _costMoves.Value;
        }
        set
        {
            if( _costMoves.Value != value )
            {
                _costMoves.Value = value;
            }
        }
    }

    public int originalMoves
    {
        get
        {
            return _originalMoves;
        }
    }

    /// <summary>
    /// Every assignment is logged, even when the value is unchanged.
    /// </summary>
    public int curCameraTarget
    {
        get{ return _curCameraTarget; }
        set
        {
            _curCameraTarget = value;
            Debug.Log("current camera target:"+_curCameraTarget);
        }
    }

    public int stars
    {
        get
        {
            return _stars.Value;
        }
        set
        {
            if( _stars.Value != value )
            {
                _stars.Value = value;
                QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.LevelStars.ToString(), _stars.Value, 0);
            }
        }
    }

    public int score
    {
        get
        {
            return _score.Value;
        }
        set
        {
            if( _score.Value != value )
            {
                _score.Value = value;
                QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.LevelScore.ToString(), _score.Value, 0);
            }
        }
    }

    public GridModel currentGrid
    {
        get
        {
            return _currGrid;
        }
    }

    /// <summary>
    /// A level with no targets never counts as complete; otherwise every target must report
    /// isComplete.
    /// </summary>
    public bool isComplete
    {
        get{
            for( int i = 0; i < targets.Count; i++ )
            {
                if( !targets[i].isComplete )
                    return false;
            }
			return (targets.Count > 0);
        }
    }

    public int CakeBombCollected
    {
        get { return _cakeBombCollected; }
        set { _cakeBombCollected = value; }
    }
    #endregion

	/// <summary>
	/// Thresholds come from cakeBombData indexed by explosion count, and the last entry repeats
	/// once exhausted; with data [3,5] the first explosion needs 3 collected and every later one
	/// needs 5. Callers add to CakeBombCollected, and a true result resets it to 0, so each
	/// threshold fires only once.
	/// </summary>
	public bool CanCakeBombExplode()
    {
        if (hasCakeBomb && cakeBombData.Count > 0)
        {
            int k = _cakeBombExplodeNum;
            if( k >= cakeBombData.Count)
                k = cakeBombData.Count - 1;

            if (_cakeBombCollected >= cakeBombData[k])
            {
                _cakeBombCollected = 0;
                _cakeBombExplodeNum++;
                return true;
            } 
        }
		return false;
	}

    public void CheatWin()
    {
        for (int i = 0; i < targets.Count; i++)
        {
            targets[i].SetCheatWin();
        }
    }

    /// <summary>
    /// Joins each target's remaining text with a trailing comma, for example "3,0," for two
    /// targets.
    /// </summary>
    public string GetRemainTargetStr()
    {
        string what = string.Empty;
        for( int i = 0; i < targets.Count; i++ )
        {
            var t = targets[i];

            what = what + t.GetRemain() + ",";
        }
        return what;
    }

    /// <summary>
    /// Applies to each legacy generator and reads generators, which is set only when the seed lists
    /// generators.
    /// </summary>
    public void AddExtraColors()
    {
        for( int i = 0; i < generators.Count; i++)
        {
			var gm = generators[i];
            gm.AddExtraCorlor();
        }
    }

    public void AverageColors()
    {
        for (int i = 0; i < generators.Count; i++)
        {
            var gm = generators[i];
            gm.AverageJellyColor();
        }
    }
        
    /// <summary>
    /// An out-of-range index is ignored and the current grid is left as it was, which is null
    /// before the first valid call.
    /// </summary>
    public void SetCurrentGrid(int index)
    {
        if (index < 0 || index >= grids.Count)
            return;

        _currGrid = grids[index];
    }

    /// <summary>
    /// Returns the first target whose EqualItem matches, or -1.
    /// </summary>
    public int GetTargetIndexByItem( ItemType type, int subType, ElementColor color = ElementColor.None )
    {
        for (int i = 0; i < targets.Count; i++)
        {
            var target = targets[i];
            if (target.EqualItem(type, subType, color))
                return i;
        }
        return -1;
    }

    public TargetModel GetTargetModelByItem(ItemType type, int subType, ElementColor color = ElementColor.None)
    {
        var index = GetTargetIndexByItem(type, subType, color);
        if (index < 0)
            return null;
        return targets[index];
    }

    /// <summary>
    /// Element subtypes 2, 101 and 102 fall back to the subType 1 target of the same color when
    /// they have no target of their own; returns -1 when neither exists.
    /// </summary>
    public int CheckThenGetRemainNumOfTarget(ItemType type, int subType, ElementColor color = ElementColor.None)
    {
        var index = GetTargetIndexByItem(type, subType, color);
        if (index == -1 && type == ItemType.Element)
        {
            if (subType == 2 || subType == 101 || subType == 102)
            {
                index = GetTargetIndexByItem(ItemType.Element, 1, color);
            }
        }
        if (index > -1)
        {
            return targets[index].GetRemainNum();
        }
        
        return -1;
    }

	/// <summary>
	/// Uses the same subtype fallback as above and adds count to the matched target; returns the
	/// target index or -1 so callers can tell whether anything was counted.
	/// </summary>
	public int TryAddElimItemToTargets( ItemType type, int subType, ElementColor color = ElementColor.None, int count = 1 )
    {
		var index = GetTargetIndexByItem( type, subType, color );
        if (index == -1 && type == ItemType.Element)
        {
            if (subType == 2 || subType == 101 || subType == 102)
            {
                index = GetTargetIndexByItem(ItemType.Element, 1, color);
            }
        }
        if (index != -1)
        {
            targets[index].AddNumElim(count);
        }
        return index;
    }

    /// <summary>
    /// Only dynamic targets have their requirement raised; a match on a fixed target still returns
    /// false.
    /// </summary>
    public bool TryAddReqItemToTargets(ItemType type, int subType, ElementColor color = ElementColor.None)
    {
        var index = GetTargetIndexByItem(type, subType, color);
        if (index != -1)
        {
            if (targets[index].isDynamic)
            {
                targets[index].AddNumReq(1);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Mirror of TryAddReqItemToTargets, lowering a dynamic target's requirement by one.
    /// </summary>
    public bool TryReduceReqItemToTargets(ItemType type, int subType, ElementColor color = ElementColor.None)
    {
        var index = GetTargetIndexByItem(type, subType, color);
        if( index != -1 )
        {
            if( targets[index].isDynamic )
            {
                targets[index].AddNumReq( -1 );
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Legacy path: looks up the cell on _currGrid, so SetCurrentGrid must have run; finds the
    /// generator by id with a linear search. A missing generator logs an error and a cell without
    /// an enabled generator logs a warning; both return null.
    /// </summary>
    public ElementModel GenerateElement( GridPosition bornPos )
    {
        int row = bornPos.row;
        int col = bornPos.col;

        CellModel bornCell = _currGrid.GetCellAt(row, col);
        if(bornCell != null && bornCell.HasGenerator() && bornCell.generatorEnable )
        {
            int gid = bornCell.generatorId;
            GeneratorModel gm = null;
            if( generators != null )
            {
                for( int i = 0; i < generators.Count; i++ )
                {
                    if( generators[i].generatorId == gid )
                    {
                        gm = generators[i];
                        break;
                    }
                }
            }
            if( gm != null )
            {
                return gm.GenerateElement();
            }
            else
            {
                Debug.LogError( string.Format("Generate error. gid:{0}, row:{1}, col:{2}", gid, row, col) );
            }
        }
        else
        {
            Debug.LogWarning(">>>LevelModel:: GenerateElement: "+bornPos+" hasn't generator.");
        }

        return null;
    }

    /// <summary>
    /// With a manager, a cell whose generator is disabled yields null; without one, the legacy
    /// lookup by position is used.
    /// </summary>
    public ElementModel GenerateOneElement(CellModel gCell)
    {
        if( _itemGeneratorManager != null )
        {
            if( gCell.generatorEnable )
            {
                var em = _itemGeneratorManager.GenerateElementModel(gCell.generatorId, gCell.pos);
                return em;
            }
            return null;
        }
        else
        {
            return GenerateElement( gCell.pos );
        }
    }

    /// <summary>
    /// Does nothing when the seed set up no item generator manager.
    /// </summary>
    public void SetupGenerators(bool swapDone, bool startDone)
    {
        if( _itemGeneratorManager != null )
        {
            _itemGeneratorManager.Setup(swapDone, startDone);
        }
    }

    /// <summary>
    /// Picks a weighted random ElementConfig from the seed's gift pack drops for candyId; returns
    /// null when there is no entry for that id or the weighted pick gives null.
    /// </summary>
    public ElementModel GenerateCandyElement(int candyId)
    {
        ElementModel em = null;
        if (seed != null && seed.giftPackDropsDic != null && seed.giftPackDropsDic.ContainsKey(candyId))
        {
            var e = seed.giftPackDropsDic[candyId].weights.RandomByWeight<ElementConfig>();
            if (e != null)
                em = new ElementModel(e);
        }
        return em;
    }

    /// <summary>
    /// Gives a random color to every dyeable element still colored None in the available cells
    /// inside the grid's selfRange. It reads levelGeneratorModels, which is set only when the seed
    /// has a levelGenerator.
    /// </summary>
    void CheckColorForCells( GridModel grid )
    {
        GridRange gRange = grid.selfRange;
        for( int r = gRange.minRow; r <= gRange.maxRow; r++)
        {
            for (int c = gRange.minCol; c <= gRange.maxCol; c++)
            {
                CellModel cell = grid.GetCellAt(r, c);
                if( cell != null && cell.available && cell.element != null && cell.element.CanDyeing() )
                {
                    if( cell.element.color == ElementColor.None )
                    {
                        var color = levelGeneratorModels.CreateRandomColor();
                        cell.element.color = color;
                    }

                }
            }
        }
    }

    /// <summary>
    /// Collection targets count every entry of grid._collections; OutElement targets and element
    /// subType 13 always count 0; other types scan every cell in the grid's row and column span.
    /// </summary>
    int CountTargetInGrid(TargetModel target, GridModel grid)
    {
        int count = 0;
        if (target.type == ItemType.Collection)
        {
            var list = grid._collections;
            for (int i=0;i<list.Count; i++)
            {
                ++count;
            }
        }
        else
        {
            if (target.type == ItemType.OutElement || (target.type == ItemType.Element && target.subType == 13))
                return count; 
            for (int r = 0; r < grid.rowSpan; r++)
            {
                for (int c = 0; c < grid.colSpan; c++)
                {
                    var cell = grid.GetCellAt(r, c);
                    if (cell == null)
                        continue;
                    
                    if ((target.type == ItemType.Addition && cell.addition != null && target.subType == (int)cell.addition.type)
                        || (target.type == ItemType.Element && cell.element != null && target.subType == (int)cell.element.type && target.color == cell.element.color)
                        || (target.type == ItemType.Obstacle && cell.obstacle != null && target.subType == (int)cell.obstacle.type) 
                        || (target.type == ItemType.Jam && cell.CanJam))
                    {
                        // For element subType 4 the count adds the element's hp rather than 1, so
                        // a cell with hp 3 counts as 3.
                        var isCoin = (target.type == ItemType.Element && target.subType == 4);
                        if (isCoin)
                            count += cell.element.hp;
                        else
                            count++;
                    }            
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Forwards teardown to the item generator manager when one exists; the legacy generators need
    /// no teardown here.
    /// </summary>
    public void OnDestroy()
    {
        if( _itemGeneratorManager != null )
        {
            _itemGeneratorManager.OnDestroy();
        }
    }

}
