/*
 * Runs the grid model of a match-three level as one lazily created singleton MonoBehaviour. A
 * swap, a prop or the win sequence sets isStable to false, which starts a round. Each Update frame
 * of a running round advances the Commander, removes exited elements, drops elements down the
 * prev/next cell chains and finishes settled moves. When no command is pending, it runs collapse
 * checks, stable-state triggers and once-per-round tasks in a fixed order, and the first one that
 * queues work ends that frame's check. When none of them acts, isStable goes back to true and the
 * round ends. EliminateCell is the common entry for clearing cells: it calls BreakObstacle,
 * EliminateElement or CrushAddition, updates targets and score, queues commands, and collects
 * neighbour cells in _sideElimCells for StartSideEliminate to clear afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using QuabeRex;
using QuabeRex.Utils;
using QuabeRex.Actions;

public class Engine : MonoBehaviour
{
	/// <summary>
	/// Raised by the state setter, and only when the new value differs from the current one.
	/// </summary>
	public delegate void StateChangeHandler(EngineState state);

	/// <summary>
	/// Cell predicate for GetActiveCells, GetReplaceableCells and GetAdjacentCells. GetActiveCells
	/// and GetAdjacentCells treat null as "accept every cell"; GetReplaceableCells swaps null for
	/// CellModel.VerifySpawnPopcorn.
	/// </summary>
	public delegate bool CellFilter(CellModel cell);

	public event StateChangeHandler StateChangeEvent;

	/// <summary>
	/// Set by the Instance getter and cleared in OnDestroy, so the next access after destruction
	/// builds a fresh GameObject and Engine.
	/// </summary>
	private static Engine s_instance;
	
	LevelModel _level;
	GridModel _grid;
	/// <summary>
	/// Stays Destroyed until Create runs; the isCreated and isInitialized checks compare against
	/// this value.
	/// </summary>
	EngineState _state = EngineState.Destroyed;
	/// <summary>
	/// Elements already handed out by canReplaceElement during the current round, so no element is
	/// picked twice for replacement. Created lazily and emptied in ClearRoundBasedData.
	/// </summary>
	List<ElementModel> _replaceList;

 	/// <summary>
 	/// Elements that finished a move this frame, each mapped to its final move direction. Other
 	/// code adds to it through MoveDoneElements; HandleMoveDoneElements drains it every frame.
 	/// </summary>
 	Dictionary<ElementModel, Vector2> _moveDoneElementAndDirection;
 	/// <summary>
 	/// Finished elements whose landing is put off by one frame because an element just ahead of
 	/// them in the chain is still moving.
 	/// </summary>
 	Dictionary<ElementModel, Vector2> _lastFrameMoveDoneElements;

 	/// <summary>
 	/// Stays null until InitFishTargetFinders fills it. The same list is handed to fish, firework
 	/// and fish-combo commands.
 	/// </summary>
 	List<FishTargetFinder> sharedFishTargetFinders = null;
 	Matcher _matcher;
 	Commander _commander;
	RoundInfo _round;
	/// <summary>
	/// Fly mobs waiting off the board. CreateAlternateFlyMobs tops this list up to two entries, and
	/// FlyMobsAction removes the ones it sends onto the board.
	/// </summary>
	List<ElementModel> _alternateFlyMobs;
	/// <summary>
	/// For each generator cell, the move commands of newly generated elements that have not yet
	/// reached that generator. CreateNewElementView places a new element behind the last one in its
	/// list, and MoveElements removes entries from the front once they arrive.
	/// </summary>
	Dictionary<CellModel, List<MoveElementCmd>> _newElems;
	/// <summary>
	/// Generated-element move commands queued during this frame. HandleDelayMovCmdsInit calls Init
	/// on them at the end of MoveElements, after any music-note elements have been swapped.
	/// </summary>
	List<MoveElementCmd> _delayInitedMovCmds;
	/// <summary>
	/// Set by DoShowWin for two launch sources. While it is true, EliminateElement sends a gold
	/// effect to the pig for each striped, square or fish element that scores.
	/// </summary>
	public bool isBombGiveGold;

	/// <summary>
	/// The first access creates a GameObject named "Engine", adds this component and runs Create,
	/// so the state becomes Created. Init and the grid setter still have to be called before a
	/// round can run.
	/// </summary>
	public static Engine Instance
	{
		get {
			if (s_instance == null)
			{
				GameObject gameObj = new GameObject();
				gameObj.name = "Engine";
				s_instance = gameObj.AddComponent<Engine>();
				s_instance.Create();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Exposes the live dictionary, not a copy. Entries added here are handled, and then cleared,
	/// by the next HandleMoveDoneElements call.
	/// </summary>
	public Dictionary<ElementModel, Vector2> MoveDoneElements
	{
		get{
			return _moveDoneElementAndDirection;
		}
	}

	public Commander commander {
		get {
			return _commander;
		}
	}

	/// <summary>
	/// Each entry has x as the column offset and y as the row offset. Callers add (int)dir.y to the
	/// row and (int)dir.x to the column.
	/// </summary>
	public static readonly Vector2[] SIDE_DIRECTIONS = new Vector2[] {
		Vector2.up, Vector2.down, Vector2.left, Vector2.right
	};

	public static readonly Vector2[] DIAGONAL_DIRECTIONS = new Vector2[] {
		new Vector2(1, 1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(-1, -1)
	};

	/// <summary>
	/// The four side offsets come first, then the four diagonal offsets.
	/// </summary>
	public static readonly Vector2[] ADJACENT_DIRECTIONS = new Vector2[] {
		new Vector2(0, 1), new Vector2(0, -1), new Vector2(-1, 0), new Vector2(1, 0),
		new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(1, 1)
	};

	public GridModel grid {
		get {
			return _grid;
		}
		// The setter also calls InitPosWeights. Code that writes _grid directly skips that step.
		set {
			_grid = value;
			_grid.InitPosWeights();
		}
	}

	/// <summary>
	/// Starts true so that the first false assignment starts a round.
	/// </summary>
	private bool _isStable = true;
	public bool isStable {
		get {
			return _isStable;
		}
		// Setting true calls Stop, which ends the round. Setting false calls Run unless a round is
		// already running, so a second false during a round does not restart it. For example,
		// DoSwapping sets false and a round starts; when Update finds nothing left to do it sets
		// true, EndRound runs, and Update returns early from then on.
		set {
			if (value) {
				Stop();
			}
			else if (_state != EngineState.RoundRunning) {
				Run();
			}

			_isStable = value;
		}
	}

	public RoundInfo round {
		get {
			return _round;
		}
	}

	public EngineState state {
		get {
			return _state;
		}
		// Private, so only Engine methods change the state, and StateChangeEvent fires only on a
		// real change.
		private set {
			if (_state != value) {
				_state = value;

				if (StateChangeEvent != null) {
					StateChangeEvent(_state);
				}
			}
		}
	}

	public bool isDestroyed {
		get {
			return _state == EngineState.Destroyed;
		}
	}

	/// <summary>
	/// Relies on the order of the EngineState members: Created and every member declared after it
	/// count as created.
	/// </summary>
	public bool isCreated {
		get {
			return _state >= EngineState.Created;
		}
	}

	public bool isInitialized {
		get {
			return _state >= EngineState.Initialized;
		}
	}

	public bool isRoundRunning {
		get {
			return _state == EngineState.RoundRunning;
		}
	}

	public bool isRoundEnded {
		get {
			return _state == EngineState.RoundEnded;
		}
	}

	/// <summary>
	/// Writes the field directly instead of going through the state setter. No StateChangeEvent is
	/// raised and neither EndRound nor ClearRoundBasedData runs, but Update stops stepping because
	/// the state is no longer RoundRunning.
	/// </summary>
	public void setCheatRoundEnd()
	{
		_state = EngineState.RoundEnded;
	}

	/// <summary>
	/// Reads the grid view of the current LevelController on every access; it is not cached.
	/// </summary>
	private Grid currGridView {
		get {
			return LevelController.Current.currGridView;
		}
	}

	public List<ElementModel> alternateFlyMobs {
		get {
			return _alternateFlyMobs;
		}
	}

	/// <summary>
	/// Builds an array of weights indexed by the int value of ElementColor, one slot per enum name.
	/// The source is chosen by precedence: confUnmatchColors, then the generator manager's
	/// available colors, then levelColorWeight. Colors that are not listed keep weight 0.
	/// </summary>
	public static int[] GetDefaultColorWeights()
	{
		int count = Enum.GetNames(typeof(ElementColor)).Length;
		var colorWeights = new int[count];
		ItemGeneratorManager igm = LevelController.Current.level.ItemGeneratorManager;
		
		if (LevelController.Current.level.confUnmatchColors != null)
		{
			foreach(var kvp in LevelController.Current.level.confUnmatchColors)
			{
				int colorIndex = (int)kvp.Key;
				colorWeights[colorIndex] = kvp.Value;
			}
		}
		else if (igm != null)
		{
			var allAvailableColors = igm.GetAvailableElementColors();
			foreach(var kvp in allAvailableColors)
			{
				int colorIndex = (int)kvp.Key;
				colorWeights[colorIndex] = kvp.Value;
			}
		}else{
			// levelColorWeight is copied starting at index 1, so index 0 stays 0. For example, {5,
			// 3} gives {0, 5, 3, 0, ...}. The array must have at most count - 1 entries, or CopyTo
			// throws.
			int[] levelColorWeight = LevelController.Current.level.levelGeneratorModels.levelColorWeight;
			levelColorWeight.CopyTo(colorWeights, 1);
		}

		return colorWeights;
	}

	/// <summary>
	/// Uses the same three sources in the same order as GetDefaultColorWeights, but returns only
	/// the color indices whose weight is above zero.
	/// </summary>
	public static List<int> GetAllUsedColorTypes()
	{
		var colorsUsed = new List<int>();
		ItemGeneratorManager igm = LevelController.Current.level.ItemGeneratorManager;
		if (LevelController.Current.level.confUnmatchColors != null)
		{
			foreach(var kvp in LevelController.Current.level.confUnmatchColors)
			{
				int colorIndex = (int)kvp.Key;
				if(kvp.Value > 0)
				{
					colorsUsed.Add(colorIndex);
				}
			}
		}
		else if (igm != null)
		{
			var allAvailableColors = igm.GetAvailableElementColors();
			foreach(var kvp in allAvailableColors)
			{
				int colorIndex = (int)kvp.Key;
				if(kvp.Value > 0)
				{
					colorsUsed.Add(colorIndex);
				}
			}
		}else{
			int[] levelColorWeight = LevelController.Current.level.levelGeneratorModels.levelColorWeight;
			for(int i=0; i<levelColorWeight.Length; i++)
			{
				// levelColorWeight[i] is the weight of color index i + 1, as in
				// GetDefaultColorWeights.
				if(levelColorWeight[i]>0)
				{
					colorsUsed.Add(i + 1);
				}
			}
		}
		
		return colorsUsed;
	}

	/// <summary>
	/// Allocates the collections the engine keeps for its whole lifetime. It is called only from
	/// the Instance getter.
	/// </summary>
	private void Create()
	{
		_matcher = new Matcher();
		_round = new RoundInfo();
		_commander = new Commander();
		_newElems = new Dictionary<CellModel, List<MoveElementCmd>>();
		_alternateFlyMobs = new List<ElementModel>();
		_moveDoneElementAndDirection = new Dictionary<ElementModel, Vector2>();
		_lastFrameMoveDoneElements = new Dictionary<ElementModel, Vector2>();
		_delayInitedMovCmds = new List<MoveElementCmd>();

		state = EngineState.Created;
	}
	
	/// <summary>
	/// Stores the level and passes every grid in it through CheckAndAdjustForOpening. It then fills
	/// the fly-mob waiting list without animation, because no platform view is shown yet. It does
	/// not set the grid; the grid property is assigned separately.
	/// </summary>
	public void Init(LevelModel level)
	{
		_level = level;

		for (int i=0; i<_level.grids.Count; i++)
		{
			GridModel currGrid = _level.grids[i];
			CheckAndAdjustForOpening(currGrid);
		}

		CreateAlternateFlyMobs(false);
	
		state = EngineState.Initialized;
	}

	/// <summary>
	/// Clearing the singleton lets a later Instance access rebuild the engine after Unity destroys
	/// this one.
	/// </summary>
	private void OnDestroy()
	{
		s_instance = null;
		state = EngineState.Destroyed;
	}

	/// <summary>
	/// StartRound runs before the state change, so StateChangeEvent listeners already see a started
	/// RoundInfo.
	/// </summary>
	private void Run()
	{
		StartRound();
		state = EngineState.RoundRunning;
	}

	/// <summary>
	/// EndRound runs first because it reads the round flags. The round data and item z-orders are
	/// reset only after the state has moved to RoundEnded.
	/// </summary>
	private void Stop()
	{
		EndRound();
		state = EngineState.RoundEnded;
		ClearRoundBasedData();
		currGridView.ResetAllItemZOrders();
	}

	/// <summary>
	/// Resets the per-round picking state, including static counters kept on the fish and firework
	/// commands.
	/// </summary>
	private void ClearRoundBasedData()
	{
		if (_replaceList != null)
		{
			_replaceList.Clear();
		}

		ElimFishCmd.ClearFishMarkedCells();
		ElimFireWorkCmd.sharedElimCount = 0;
	}

	private void StartRound()
	{
		Combo.ClearEliminate();

		LevelController.Current.levelLog.RoundStart();
		_round.Start();
	}

	/// <summary>
	/// Customers and the fairy are told the round ended only when a manual swap happened in it.
	/// _matchCount is reset here, so the cascade multiplier in EliminateMatches starts at 1 again
	/// next round.
	/// </summary>
	private void EndRound()
	{
		if (_round.isSwapDoneThisRound)
		{
			LevelController.Current.NotifyCustomersRoundEnded();

			ElementFairy fairy = LevelController.Current.currGridView.GetFairy();
			if(fairy!=null)
			{
				fairy.OnRoundEnded();
			}
		}

		LevelController.Current.levelLog.RoundEnd();

		_round.End();
		Combo.ShowCombo();
		Combo.ClearEliminate();
		_matchCount = 0;
	}

	/// <summary>
	/// Adds a priority-600 finder only when the active grid currently holds at least one element of
	/// the given type, since GetActiveCells returns null when none match. It reads _grid, so the
	/// grid must be set first.
	/// </summary>
	void InitTargetGeneratorFinder(ElementType type)
	{
		CellModel[] cellObjs = GetActiveCells(_grid, type);
		if (cellObjs != null)
		{
			var subFinder = new CertainItemsFinder(type);
			subFinder.Priority = 600;
			sharedFishTargetFinders.Add(subFinder);
		}
	}

	/// <summary>
	/// Forced element and forced obstacle finders both get priority 1900, which puts them above
	/// every mode finder except the Weeks one at 2000.
	/// </summary>
	void CheckAndInitForcedTargetFinders()
	{
		if (_level.fishTargetModel == null)
		{
			return;
		}

		if (_level.fishTargetModel.forcedElement != ElementType.None)
		{
			CertainItemsFinder finder = new CertainItemsFinder(_level.fishTargetModel.forcedElement);
			finder.Priority = 1900;
			sharedFishTargetFinders.Add(finder);
		}

		if (_level.fishTargetModel.forcedObstacle != ObstacleType.None)
		{
			CertainItemsFinder finder = new CertainItemsFinder(ElementType.None, _level.fishTargetModel.forcedObstacle);
			finder.Priority = 1900;
			sharedFishTargetFinders.Add(finder);
		}
	}

	/// <summary>
	/// Adds one finder per matching target, so a level with two obstacle targets gets two
	/// CollectObstacleFinders. When priorityBasedOnRemainNum is set, that flag is passed to each
	/// collect finder.
	/// </summary>
	void InitFindersForCollectTargetMode()
	{
		bool targetNumBasedPriority = false;
		if (_level.fishTargetModel != null)
		{
			targetNumBasedPriority = _level.fishTargetModel.priorityBasedOnRemainNum;
		}

		for (int i=0; i<_level.targets.Count; i++)
		{
			TargetModel target = _level.targets[i];
			ItemType targetType = target.type;
			if (targetType == ItemType.Obstacle)
			{
				sharedFishTargetFinders.Add (new CollectObstacleFinder(_level, targetNumBasedPriority));
			}
			else if (targetType == ItemType.Addition)
			{
				AdditionType addition = (AdditionType)target.subType;
				sharedFishTargetFinders.Add(new CollectAdditionFinder(_level, targetNumBasedPriority));
				if(addition == AdditionType.Honey)
				{
					InitTargetGeneratorFinder(ElementType.HoneyJar);
				}
			}
			else if (targetType == ItemType.Element)
			{
				ElementType element = (ElementType)target.subType;
				ElementColor elemColor = target.color;
				if (CollectElementFinder.collectableElements.Contains(element))
				{
					sharedFishTargetFinders.Add(new CollectElementFinder(_level, targetNumBasedPriority));
				}
				if(element == ElementType.Jelly && elemColor == ElementColor.Popcorn)
				{
					InitTargetGeneratorFinder(ElementType.PopcornBucket);
				}
			}
		}
	}

	/// <summary>
	/// Builds a finder at priority 870 over every ObstacleType except None, plus MusicNote
	/// elements, and adds an ExitMusicNoteFinder after it.
	/// </summary>
	void InitFindersForExitMusicNoteMode()
	{
		HashSet<ObstacleType> allObstacles = new HashSet<ObstacleType>();
		// Enum.GetValues returns an array typed as the enum, so the as-cast yields ObstacleType[]
		// here.
		ObstacleType[] allObsTypes = Enum.GetValues(typeof(ObstacleType)) as ObstacleType[];
		for (int i=0; i<allObsTypes.Length; i++)
		{
			if (allObsTypes[i] != ObstacleType.None)
			{
				allObstacles.Add(allObsTypes[i]);
			}
		}
		
		HashSet<ElementType> talkers = new HashSet<ElementType>();
		talkers.Add(ElementType.MusicNote);
		
		var subFinder = new CertainItemsFinder(allObstacles, talkers);
		subFinder.Priority = 870;
		sharedFishTargetFinders.Add(subFinder);
		
		sharedFishTargetFinders.Add(new ExitMusicNoteFinder());
	}

	/// <summary>
	/// Weeks targets get priority 2000, the highest value set anywhere in this file.
	/// </summary>
	void InitFindersForWeeksMode()
	{
		HashSet<ElementType> allElements = new HashSet<ElementType>();
		allElements.Add(ElementType.RewardObstacle);
		allElements.Add(ElementType.WeeksCollection);
		allElements.Add(ElementType.Waffle);

		var subFinder = new CertainItemsFinder(null, allElements);
		subFinder.Priority = 2000;
		sharedFishTargetFinders.Add(subFinder);
	}

	private void InitDefaultFishTargetFinders()
	{
		sharedFishTargetFinders.Add(new DefaultTargetFinder());
	}

	/// <summary>
	/// Rebuilds the finder list from scratch. Mode flags can combine, so more than one branch may
	/// add finders. A DefaultTargetFinder and any forced finders are always added, then the list is
	/// sorted by priority, highest first. For example, priorities 900, 1900 and 2000 end up in the
	/// order 2000, 1900, 900.
	/// </summary>
	public void InitFishTargetFinders()
	{
		sharedFishTargetFinders = new List<FishTargetFinder>();

		LevelModeInfo modeInfo = LevelController.Current.mode;

		if (modeInfo.HasType(LevelModeType.CollectItems) || modeInfo.HasType(LevelModeType.Rabbit))
		{
			InitFindersForCollectTargetMode();
		}

		if (modeInfo.HasType(LevelModeType.SprawlJam))
		{
			sharedFishTargetFinders.Add(new SprawlJamFinder());
		}

		if (modeInfo.HasType(LevelModeType.FindCollections))
		{
			HashSet<ObstacleType> obsSet = new HashSet<ObstacleType>();
			obsSet.Add(ObstacleType.None);
			obsSet.Add(ObstacleType.Pretzel);
			obsSet.Add(ObstacleType.Box);

			var subFinder = new CertainItemsFinder(obsSet, null, new HashSet<AdditionType>{AdditionType.IceLayer});
			subFinder.Priority = 880;
			sharedFishTargetFinders.Add(subFinder);
		}

		if (modeInfo.HasType(LevelModeType.ExitMusicNote))
		{
			InitFindersForExitMusicNoteMode();
		}

		if(modeInfo.HasType(LevelModeType.Weeks))
		{
			InitFindersForWeeksMode();
		}

		if (modeInfo.HasType(LevelModeType.Rabbit))
		{
			CollectElementFinder finder = new CollectElementFinder(_level, false);
			finder.Priority = 900;

			sharedFishTargetFinders.Add(finder);
		}

		if(modeInfo.HasType(LevelModeType.ReachLollipop))
		{
			sharedFishTargetFinders.Add(new FairyPathFinder());
		}

		InitDefaultFishTargetFinders();
		CheckAndInitForcedTargetFinders();
		// List.Sort is not stable, so finders with equal priority have no guaranteed relative
		// order.
		sharedFishTargetFinders.Sort((x, y) => { return y.Priority.CompareTo(x.Priority);});
		for(int i=0; i<sharedFishTargetFinders.Count; i++)
		{
			Debug.Log("finder---" + sharedFishTargetFinders[i].ToString() + " priority:" + sharedFishTargetFinders[i].Priority);
		}
	}

	public void CheckAndAdjustForOpening(GridModel grid)
	{
		UnMatch.UnMatchHandler unmatchHandler = new UnMatch.UnMatchHandler();
		unmatchHandler.UnmatchAll(grid);
	}
	
	/// <summary>
	/// The Matcher returns null when nothing in the active range has collapsed into a match.
	/// Otherwise the matches are logged for the round and eliminated right away, and the method
	/// returns true so Update waits for the resulting commands.
	/// </summary>
	public bool CheckCollapseable(GridModel grid)
	{
		List<MatchInfo> matchInfos = _matcher.GetCollapseMatchInfos(grid, grid.activeRange);
		if (matchInfos != null)
		{
			LevelController.Current.levelLog.RoundCollapse(matchInfos);
			EliminateMatches(matchInfos);
			return true;
		}
		return false;
	}

	public bool CheckCakeBomb()
	{
		if(_level.CanCakeBombExplode())
		{
			_commander.AddCommand(new ElimAllCmd(8, 0, 1));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Looks for only one swappable pair, starting from a random position; it does not count all
	/// pairs.
	/// </summary>
	public bool CheckSwappable()
	{
		SwapablePair pair = GetRandomSwapablePairs(_grid, _grid.activeRange);
		return pair != null;
	}

	/// <summary>
	/// After a successful shuffle the position weights are rebuilt, because elements changed cells.
	/// A failed shuffle returns an empty list, not null. Both outcomes are reported to the tracker.
	/// </summary>
	public List<CellModel> Shuffle()
	{
		List<CellModel> affectedCells;
		Debug.Log("Engine Shuffle start~!!!!!!!!!!!!!! " + System.DateTime.Now.ToString());
		if (_matcher.Shuffle(_grid, out affectedCells))
		{
			Debug.Log("Engine Shuffle succ~!!!!!!!!!!!!!! " + System.DateTime.Now.ToString());
			_grid.InitPosWeights();
		}
		else
		{
			affectedCells = new List<CellModel>();
			Debug.Log("Engine Shuffle failed~!!!!!!!!!!!!!! " + System.DateTime.Now.ToString());
		}

		GamePlayTracker.Instance.TrackShuffle();

		return affectedCells;
	}

	/// <summary>
	/// Both out values are 0 when GetAllSwapablePairs returns null. bombCount counts the pairs
	/// whose GenarateBomb result is above zero.
	/// </summary>
	public void GetAllSwapableInfo(GridRange range, out int count, out int bombCount)
	{
		count = 0;
		bombCount = 0;

		List<SwapablePair> pairs = GetAllSwapablePairs(range);
		if (pairs != null)
		{
			count = pairs.Count;

			for (int i=0; i<count; i++)
			{
				SwapablePair pair = pairs[i];
				if (pair.GenarateBomb() > 0)
				{
					bombCount++;
				}
			}
		}
	}

	/// <summary>
	/// Returns null when the range is not inside the active range, when the range is a single cell
	/// (both spans below 2), or when no pair is found. Otherwise it tries each swappable cell with
	/// its four side neighbours and returns the successful pairs, highest weight first.
	/// </summary>
	public List<SwapablePair> GetAllSwapablePairs(GridRange range)
	{
		if (!grid.activeRange.Contains(range) ||
		    (range.rowSpan < 2 && range.colSpan < 2))
		{
			return null;
		}

		var pairsMap = new Dictionary<string, SwapablePair>();
		
		int minRow = range.minRow;
		int minCol = range.minCol;
		int maxRow = range.maxRow;
		int maxCol = range.maxCol;
		for (int r = minRow; r <= maxRow; r++)
		{
			for (int c = minCol; c <= maxCol; c++)
			{
				CellModel activeCell = grid.GetCellAt(r, c);
				if (activeCell == null || !activeCell.swapable)
				{
					continue;
				}

				for (int i = 0; i < SIDE_DIRECTIONS.Length; i++)
				{
					Vector2 dir = SIDE_DIRECTIONS[i];
					GridPosition passiveCellPos = new GridPosition(r + (int)dir.y, c + (int)dir.x);
	                // Activeness is checked on the level's currentGrid, while the cells themselves
	                // come from grid and _grid.
	                if (!LevelController.Current.level.currentGrid.IsActiveCell(passiveCellPos.row, passiveCellPos.col))
	                {
		                continue;
	                }

					// Only successful pairs go into the map. A failed A-B attempt is therefore
					// tried again from B's side, but a successful pair is never added twice.
					string pairId = SwapablePair.GetSwapablePairId(activeCell.pos, passiveCellPos);
					if (pairsMap.ContainsKey(pairId))
					{
						continue;
					}

					CellModel passiveCell = _grid.GetCellAt(passiveCellPos.row, passiveCellPos.col);
					SwapablePair pair = TrySwapping(activeCell, passiveCell);
					if (pair != null)
					{
						pairsMap.Add(pair.id, pair);
					}
				}
			}
		}

		if (pairsMap.Count > 0)
		{
			var pairs = new List<SwapablePair>(pairsMap.Count);
			foreach (var kvp in pairsMap)
			{
				SwapablePair pair = kvp.Value;
				pairs.Add(pair);
			}

			// p2.weight - p1.weight sorts descending. For example, weights 5 and 9 come out as 9,
			// 5.
			pairs.Sort(delegate(SwapablePair p1, SwapablePair p2) {
				return p2.weight - p1.weight;
			});

			return pairs;
		}
			
		return null;
	}

	/// <summary>
	/// Scans every cell once, starting at a random row and column and wrapping around, and returns
	/// the first pair that works. Failed pair ids are recorded so the same pair is not tested again
	/// from its other side.
	/// </summary>
	public SwapablePair GetRandomSwapablePairs(GridModel grid, GridRange range)
	{
		if (!grid.activeRange.Contains(range) ||
		    (range.rowSpan < 2 && range.colSpan < 2))
		{
			return null;
		}

		var checkedPairs = new Dictionary<string, bool>();
		var random = new System.Random();
		
		int rowSpan = range.rowSpan;
		int colSpan = range.colSpan;
		// rowOffset already includes minRow, but the modulo keeps each visited row inside the
		// range. For example, minRow 2, rowSpan 5 and Next() % 5 = 3 give rowOffset 5; for i = 0
		// the row is 2 + (5 % 5) = 2.
		int rowOffset = random.Next() % rowSpan + range.minRow;
		int colOffset = random.Next() % colSpan + range.minCol;
		for (int i = 0; i < rowSpan; i++)
		{
			int activeRow = range.minRow + (rowOffset + i) % rowSpan;
			for (int j = 0; j < colSpan; j++)
			{
				int activeCol = range.minCol + (colOffset + j) % colSpan;

				CellModel activeCell = grid.GetCellAt(activeRow, activeCol);
				if (activeCell == null || !activeCell.swapable)
				{
					continue;
				}

				for (int k = 0; k < SIDE_DIRECTIONS.Length; k++)
				{
					Vector2 dir = SIDE_DIRECTIONS[k];
					GridPosition passiveCellPos = new GridPosition(activeRow + (int)dir.y, activeCol + (int)dir.x);
					if (!_grid.IsActiveCell(passiveCellPos.row, passiveCellPos.col))
					{
						continue;
					}

					string pairId = SwapablePair.GetSwapablePairId(activeCell.pos, passiveCellPos);
					if (checkedPairs.ContainsKey(pairId))
					{
						continue;
					}

					CellModel passiveCell = _grid.GetCellAt(passiveCellPos.row, passiveCellPos.col);
					SwapablePair pair = TrySwapping(activeCell, passiveCell);
					if (pair != null)
					{
						return pair;
					}
					else
					{
						checkedPairs.Add(pairId, true);
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns null when a border lies between the two cells or when the swap type is None. Special
	/// swap types are accepted without testing for a match. Normal swaps are performed on the
	/// model, tested and reverted.
	/// </summary>
	public SwapablePair TrySwapping(CellModel activeCell, CellModel passiveCell)
	{
		if (grid.IsBorderBlock(activeCell, passiveCell))
		{
			return null;
		}

		SwapType type = SwapablePair.GetSwapType(activeCell, passiveCell);
		if (type == SwapType.None)
		{
			return null;
		}

		SwapablePair pair = null;
		if (type == SwapType.Normal)
		{
			// This temporary swap is undone by the second SwapCell below. Both calls must stay
			// paired, or the board keeps the trial swap.
			SwapCell(activeCell, passiveCell, true, true);
			MatchInfo passiveMatchInfo = _matcher.GetMatchAt(grid, passiveCell, passiveCell.pos);
			MatchInfo activeMatchInfo = _matcher.GetMatchAt(grid, activeCell, activeCell.pos);
			if (passiveMatchInfo != null || activeMatchInfo != null)
			{
				// Roles are assigned so that pair.activeMatchInfo is never null. It always
				// describes the match formed where pair.activeCell's element lands: when only the
				// original active cell's spot matches, the pair is built with passiveCell as its
				// active cell.
				if (passiveMatchInfo == null)
				{
					pair = new SwapablePair(SwapType.Normal, passiveCell, activeCell);
					
					pair.activeMatchInfo = activeMatchInfo;
					pair.passiveMatchInfo = null;
				}
				else
				{
					pair = new SwapablePair(SwapType.Normal, activeCell, passiveCell);
					
					pair.activeMatchInfo = passiveMatchInfo;
					pair.passiveMatchInfo = activeMatchInfo;
				}
			}
			SwapCell(activeCell, passiveCell, true, true);
		}
		else
		{
			pair = new SwapablePair(type, activeCell, passiveCell);
		}
		return pair;
	}

	/// <summary>
	/// Marks the round as a manual swap and logs the pair. isStable is set to false before the real
	/// swap, so StartRound has already run by the time the eliminations queue their commands.
	/// </summary>
	public void DoSwapping(SwapablePair pair)
	{
		_round.isSwapDoneThisRound = true;
		LevelController.Current.levelLog.RoundType = LevelRoundType.ManualSwap;
		LevelController.Current.levelLog.roundSwapPair = pair;
		LevelController.Current.levelLog.roundSwapPairGenarateBombCount = pair.GenarateBomb();
		
		isStable = false; 
		SwapCell(pair.activeCell, pair.passiveCell, true, true);
		EliminateSwap(pair);
	}

	/// <summary>
	/// Null cells are ignored. Each swapped obstacle and element has its stored position updated to
	/// its new cell. When both cells had elements their min position weights are exchanged;
	/// otherwise each remaining element recomputes its weight for the cell it is now in.
	/// </summary>
	public void SwapCell(CellModel cell1, CellModel cell2, bool obstacle = true, bool element = true)
	{
		if (cell1 == null || cell2 == null)
		{
			return;
		}

		if (obstacle)
		{
			var obstacle1 = cell1.obstacle;
			var obstacle2 = cell2.obstacle;
			cell1.obstacle = obstacle2;
			cell2.obstacle = obstacle1;
			
			if (cell1.obstacle != null)
			{
				cell1.obstacle.SetPosition(cell1.row, cell1.col);
			}
			
			if (cell2.obstacle != null)
			{
				cell2.obstacle.SetPosition(cell2.row, cell2.col);
			}
		}

		if (element)
		{
			var element1 = cell1.element;
			var element2 = cell2.element;
			cell1.ReplaceElement(element2);
			cell2.ReplaceElement(element1);
			if (cell1.element != null)
			{
				cell1.element.SetPosition(cell1.row, cell1.col);
			}
			
			if (cell2.element != null)
			{
				cell2.element.SetPosition(cell2.row, cell2.col);
			}

			if (element1 != null && element2 != null)
			{
				element1.SwapMinPosWeights(element2);
			}
			else
			{
				if (cell1.element != null)
				{
					cell1.element.UpdateMinPosWeight(cell1);
				}
				
				if (cell2.element != null)
				{
					cell2.element.UpdateMinPosWeight(cell2);
				}
			}
		}
	}

	/// <summary>
	/// Copies one way, from cell2 into cell1. cell2 keeps its own references, so both cells point
	/// at the same objects until the caller clears cell2.
	/// </summary>
	public void ReplaceCell(CellModel cell1, CellModel cell2, bool obstacle, bool element)
	{
		if (cell1 == null || cell2 == null)
		{
			return;
		}

		if (obstacle)
		{
			cell1.obstacle = cell2.obstacle;
			if (cell1.obstacle != null)
			{
				cell1.obstacle.SetPosition(cell1.row, cell1.col);
			}
		}

		if (element)
		{
			cell1.ReplaceElement(cell2.element);
			if (cell1.element != null)
			{
				cell1.element.SetPosition(cell1.row, cell1.col);
			}
		}
	}

	/// <summary>
	/// element is dereferenced without a check, so it must not be null.
	/// </summary>
	public void ReplaceCellElement(CellModel cell, ElementModel element)
	{
		cell.ReplaceElement(element);
		element.SetPosition(cell.row, cell.col);
	}

	/// <summary>
	/// Gathers the Jelly cells of the current grid, bottom row first. It replaces a random one with
	/// the element GenerateCandyElement produces for that jelly's subType and plays the bomb
	/// animation on the new view. It does nothing when there is no jelly.
	/// </summary>
	public void GiftComplex()
	{
		GridModel grid = LevelController.Current.level.currentGrid;

		List<CellModel> cellModels = new List<CellModel>();

		GridRange range = grid.activeRange;
		int minRow = range.minRow;
		int minCol = range.minCol;
		int maxRow = range.maxRow;
		int maxCol = range.maxCol;
		for (int r = maxRow; r >= minRow; r--)
		{
			for (int c = minCol; c <= maxCol; c++)
			{
				CellModel cell = grid.GetActiveCellAt(r, c);
				if (cell == null || cell.element == null || cell.element.type != ElementType.Jelly)
				{
					continue;
				}

				cellModels.Add(cell);
			}
		}

		if (cellModels.Count == 0)
		{
			return;
		}

		int randomIndex = UnityEngine.Random.Range(0, cellModels.Count);
		CellModel targetCell = cellModels[randomIndex];
		ElementModel replaceElement = _level.GenerateCandyElement(targetCell.element.subType);
		ReplaceElement(targetCell.element, replaceElement, true, true);
		Element replaceView = currGridView.GetElement(replaceElement);
		replaceView.ShowBombAnim();
	}
	
	/// <summary>
	/// Returns the first argument cell that has jam, in argument order, or null. The combo
	/// eliminators use the result as the jam source for both swapped cells.
	/// </summary>
	public CellModel hasJamInCells(params CellModel[] cellmodels)
	{
		return hasJamInCellArrays(cellmodels);
	}

	public CellModel hasJamInCellArrays(List<CellModel> cellmodels)
	{
		CellModel foundJamCell = null;
		if(cellmodels != null)
		{
			for (int i = 0; i < cellmodels.Count; i++)
			{
				if(cellmodels[i] != null && cellmodels[i].hasJam)
				{
					foundJamCell = cellmodels[i];
					break;
				}
			}
		}
		return foundJamCell;
	}

	public CellModel hasJamInCellArrays(CellModel[] cellmodels)
	{
		CellModel foundJamCell = null;
		if(cellmodels != null)
		{
			for (int i = 0; i < cellmodels.Length; i++)
			{
				if(cellmodels[i] != null && cellmodels[i].hasJam)
				{
					foundJamCell = cellmodels[i];
					break;
				}
			}
		}
		return foundJamCell;
	}

	/// <summary>
	/// The end bounds are exclusive: rows from minRow up to minRow + rowSpan - 1. The first jam
	/// cell in row-major order is returned.
	/// </summary>
	public CellModel GetJamCellInRange(GridRange range)
	{
		int maxRow = range.minRow + range.rowSpan;
		int maxCol = range.minCol + range.colSpan;
		for (int r = range.minRow; r < maxRow; r++)
		{
			for (int c = range.minCol; c < maxCol; c++)
			{
				CellModel cell = _grid.GetCellAt(r, c);
				if (cell != null && cell.hasJam)
				{
					return cell;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns false when the cell cannot take honey. Otherwise it adds a honey addition, counts
	/// honey as required by the honey target, and when an existing addition was replaced by a
	/// different one, removes that old type from its target's requirement.
	/// </summary>
	public bool SplashHoney(CellModel cell)
	{
		if (!cell.CanHoney)
		{
			return false;
		}

		LevelController.Current.levelLog.MarkRoundEffective();

		AdditionModel oldAddition = cell.AddAddition(AdditionType.Honey, 1);
		_level.TryAddReqItemToTargets(ItemType.Addition, (int)AdditionType.Honey, ElementColor.None);
		if (oldAddition != null && oldAddition != cell.addition)
		{
			_level.TryReduceReqItemToTargets(ItemType.Addition, (int)oldAddition.type, ElementColor.None);
		}
		_commander.AddCommand(new AddAdditionCmd(cell.addition, 1, oldAddition));

		return true;
	}

	/// <summary>
	/// Returns false, with no side effects, when the cell already has jam. Otherwise it counts one
	/// jam item towards the targets and queues the sprawl animation with the given delay.
	/// </summary>
	public bool SprawlJam(CellModel cell, float delay = 0)
	{
		if(cell.hasJam) return false;
		cell.hasJam = true;
		LevelController.Current.levelLog.MarkRoundEffective();
		LevelController.Current.level.TryAddElimItemToTargets(ItemType.Jam, 0, ElementColor.None, 1);
		_commander.AddCommand(new SprawlJamCmd(cell, delay));
		return true;
	}

	/// <summary>
	/// targets maps color to element type to candidate cells. A Jelly cell of the mob's color is
	/// taken before a Bomb cell. The taken cell is removed, and a list that becomes empty is
	/// removed from the map, so mobs handled later never see it. form is the mob's current cell, or
	/// null for a mob coming from the waiting list.
	/// </summary>
	bool TryFlyMobAction(ElementModel flyMob, Dictionary<ElementColor, Dictionary<ElementType, List<CellModel>>> targets, CellModel form)
	{
		CellModel to = null;
		if (flyMob != null && targets != null && targets.ContainsKey(flyMob.color))
		{
			Dictionary<ElementType, List<CellModel>> elementTargets = targets[flyMob.color];
			ElementType[] priorityTypes = new ElementType[] {ElementType.Jelly, ElementType.Bomb};
			foreach(var type in priorityTypes)
			{
				if(elementTargets.ContainsKey(type))
				{
					to = elementTargets[type][0];
					elementTargets[type].RemoveAt(0);
					if(elementTargets[type].Count == 0)
					{
						elementTargets.Remove(type);
					}
					break;
				}
			}
			
		}

		if (to != null)
		{
			FlyMobActionCmd cmd = new FlyMobActionCmd(flyMob, form, to);
			_commander.AddCommand(cmd);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Music-note moves mark the round as effective. Moves of generated elements are also recorded
	/// per generator and in the delayed-init list, so their Init waits for HandleDelayMovCmdsInit.
	/// </summary>
	private void MoveElement(Element elementView, MoveElementInfo info)
	{
		if (info.element.isMusicNote)
		{
			LevelController.Current.levelLog.MarkRoundEffective();
		}

		MoveElementCmd cmd = new MoveElementCmd(info.element, info.direction, info.targetCell, info.generatorCell);
		_commander.AddCommand(cmd);

		CellModel generator = info.generatorCell;
		if (generator != null)
		{
			List<MoveElementCmd> cmds = null;
			if (_newElems.ContainsKey(generator))
			{
				cmds = _newElems[generator];
			}
			else
			{
				cmds = new List<MoveElementCmd>();
				_newElems.Add(generator, cmds);
			}

			cmds.Add(cmd);
			_delayInitedMovCmds.Add(cmd);
		}
	}

	/// <summary>
	/// For each music-note move that sits next to another music-note move from the same generator
	/// in this frame's list, it tries to exchange the note with a suitable non-note element before
	/// any command is initialised. Then every queued command is initialised and the list is
	/// cleared.
	/// </summary>
	private void HandleDelayMovCmdsInit()
	{
		if (_delayInitedMovCmds.Count > 0)
		{
			MoveElementCmd curCmd = null;
			MoveElementCmd newCmd = null;
			for (int i = 0; i < _delayInitedMovCmds.Count; i++)
			{
				curCmd = _delayInitedMovCmds[i];
				if (curCmd.elementModel.isMusicNote && HasMusicNeighborMovCmd(i))
				{
					newCmd = TryFindSwitchableMoveCmdThisFrame();
					if (newCmd != null)
					{
						SwitchMoveCmdElementBeforeInit(newCmd, curCmd);
					}
				}
			}

			for (int i = 0; i < _delayInitedMovCmds.Count; i++)
			{
				_delayInitedMovCmds[i].Init();
			}
			_delayInitedMovCmds.Clear();
		}
	}

	/// <summary>
	/// Looks only at the entries right after and right before the given index in the delayed list,
	/// and reports whether either is a music note from the same generator cell.
	/// </summary>
	private bool HasMusicNeighborMovCmd(int index)
	{
		CellModel genCell = _delayInitedMovCmds[index].genCell;
		if(index+1 < _delayInitedMovCmds.Count &&
			_delayInitedMovCmds[index+1].elementModel.isMusicNote &&
			_delayInitedMovCmds[index+1].genCell == genCell)
		{
			return true;
		}
		if(index-1 > 0 &&
			_delayInitedMovCmds[index-1].elementModel.isMusicNote &&
			_delayInitedMovCmds[index-1].genCell == genCell)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Starts at a random index and wraps around, testing each entry once. A candidate must come
	/// from a generator with a keep condition, must not be a music note, and must have no
	/// music-note neighbour. Returns null when no entry qualifies.
	/// </summary>
	private MoveElementCmd TryFindSwitchableMoveCmdThisFrame()
	{
		int index = UnityEngine.Random.Range(0, _delayInitedMovCmds.Count);
		ItemGeneratorManager igm = LevelController.Current.level.ItemGeneratorManager;
		for (int i = 0; i < _delayInitedMovCmds.Count; i++)
		{
			int genId = _delayInitedMovCmds[index].genCell.generatorId;
			if(igm.IsGeneratorIdHasKeepCondition(genId) && 
				!_delayInitedMovCmds[index].elementModel.isMusicNote &&
				!HasMusicNeighborMovCmd(index))
			{
				return _delayInitedMovCmds[index];
			}
			index ++;
			if(index == _delayInitedMovCmds.Count)
			{
				index = 0;
			}
		}
		return null;
	}

	/// <summary>
	/// Exchanges both model positions and both views' local XY positions, then rebinds each command
	/// to the other element. The commands keep their own targets, so each element takes over the
	/// other's move.
	/// </summary>
	private void SwitchMoveCmdElementBeforeInit(MoveElementCmd newCmd, MoveElementCmd originalCmd)
	{
		ElementModel originalElem = originalCmd.elementModel;
		ElementModel newElem = newCmd.elementModel;

		int row = originalElem.row;
		int col = originalElem.col;
		
		originalElem.SetPosition(newElem.row, newElem.col);
		newElem.SetPosition(row, col);

		Transform originalTransForm = LevelController.Current.currGridView.GetElement(originalElem).transform;
		Transform newTransForm = LevelController.Current.currGridView.GetElement(newElem).transform;

		Vector2 originalLocalPos = originalTransForm.localPosition;
		originalTransForm.SetPositionXY(newTransForm.localPosition.x, newTransForm.localPosition.y);
		newTransForm.SetPositionXY(originalLocalPos.x, originalLocalPos.y);

		originalCmd.ResetMovingElement(newElem);
		newCmd.ResetMovingElement(originalElem);
	}

	/// <summary>
	/// Only music notes are handled. The method walks the generator's command list from the end
	/// towards the sender and swaps the note with the first non-note element whose preceding entry
	/// is not another note. Flags, move info, positions, views and command bindings are all
	/// exchanged. Returns true when a swap happened.
	/// </summary>
	public bool TrySwitchBackMovingElement(MoveElementCmd sender, ElementModel originalElem, CellModel genCell)
	{
		if (originalElem.type != ElementType.MusicNote)
		{
			return false;
		}

		List<MoveElementCmd> cmds; 
		if (_newElems.TryGetValue(genCell, out cmds))
		{
			for (int i = cmds.Count-1; i > -1; i--)
			{
				if (cmds[i] == sender)
				{
					break;
				}

				MoveElementCmd prevMoveCmd = (i - 1 > -1 ? cmds[i - 1] : null); 
				if (prevMoveCmd != null && prevMoveCmd != sender && prevMoveCmd.elementModel.isMusicNote)
				{
					continue;
				}

				ElementModel newElem = cmds[i].elementModel;
				if (newElem.type != ElementType.MusicNote)
				{
					Debug.LogWarning(string.Format("Frame {0} ---SwitchBack happened between:{1} and:{2} inited:{3}", Time.frameCount, originalElem, newElem, cmds[i].inited));
					bool tempMoving = originalElem.isMoving;
					originalElem.isMoving = newElem.isMoving;
					newElem.isMoving = tempMoving;

					// MoveInfo.Clone copies into an existing instance, so a temporary object is
					// needed to exchange the two move infos.
					MoveInfo tempInfo = new MoveInfo();
					tempInfo.Clone(originalElem.moveInfo);
					originalElem.moveInfo.Clone(newElem.moveInfo);
					newElem.moveInfo.Clone(tempInfo);

					int row = originalElem.row;
					int col = originalElem.col;

					originalElem.SetPosition(newElem.row, newElem.col);
					newElem.SetPosition(row, col);

					Transform originalTransForm = LevelController.Current.currGridView.GetElement(originalElem).transform;
					Transform newTransFrom = LevelController.Current.currGridView.GetElement(newElem).transform;

					Vector2 originalLocalPos = originalTransForm.localPosition;
					originalTransForm.SetPositionXY(newTransFrom.localPosition.x, newTransFrom.localPosition.y);
					newTransFrom.SetPositionXY(originalLocalPos.x, originalLocalPos.y);

					sender.ResetMovingElement(newElem);
					cmds[i].ResetMovingElement(originalElem);
					Debug.LogWarning("AfterSwitch" + originalElem + " " + originalElem.moveInfo + "\n" +  newElem + " " + newElem.moveInfo);
					return true;
				}
				// Besides the loop's own decrement, this steps back once more and stops at the
				// start of the list or at the sender.
				if(--i<0 || cmds[i] == sender)
				{
					break;
				}
			}
		}
		return false;
	}

	private void ReverseMove(CellModel fromCellModel, CellModel toCellModel, float delay)
	{	
		ReverseMoveCmd cmd = new ReverseMoveCmd(fromCellModel, toCellModel);
		_commander.AddCommand(cmd, delay);
	}

	/// <summary>
	/// The exit cell's element is cleared at once, so MoveElements can refill the cell in the same
	/// frame. The exited element is counted towards targets, scored by type and announced before
	/// its exit command is queued.
	/// </summary>
	private void ExitElement(ElementModel element)
	{
		LevelController.Current.levelLog.MarkRoundEffective();

		CellModel cellModel = _grid.GetCellAt(element.row, element.col);
		cellModel.element = null;
		SetCellRecvDelayTime(cellModel, 0.234f);

		int score = _level.TryAddElimItemToTargets(ItemType.Element, (int)element.type, element.color, 1);

		int addScore = CommonConfig.GetElementScore(element.type);
		AddScore(addScore);

		QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.OnExitElement.ToString(), element);

		_commander.AddCommand(new ExitElementCmd(element, score));
	}

	private void MoveBubbles(List<CellModel> bubbleCells)
	{
		List<List<CellModel>> chains = GetBubbleTargetChains(bubbleCells);
		for (int i = 0; i < chains.Count; i++)
		{
			MoveBubbleCmd cmd = new MoveBubbleCmd(chains[i]);
			_commander.AddCommand(cmd);
		}
	}

	/// <summary>
	/// Does nothing without nozzles. amount is capped at the nozzle count, and nozzles are shuffled
	/// only when fewer than all of them are needed. Each nozzle sprays into the cell one step in
	/// its direction. Only successful sprays count, so fewer bubbles than requested can appear. For
	/// example, amount 5 with 3 nozzles becomes 3, with no shuffle.
	/// </summary>
	public void SprayOutBubbles(int amount)
	{
		if (_grid.outBubbleNozzles == null || _grid.outBubbleNozzles.Count == 0)
		{
			return;
		}

		var nozzles = new OutBubbleNozzleModel[grid.outBubbleNozzles.Count];
		grid.outBubbleNozzles.CopyTo(nozzles);
		amount = Mathf.Min(amount, nozzles.Length);
		if (amount < nozzles.Length)
		{
			DataUtil.ShuffleArray(nozzles, 0, 16777215);
		}

		int count = 0;
		for (int i = 0; i < nozzles.Length; i++)
		{
			OutBubbleNozzleModel nozzle = nozzles[i];
			int row = nozzle.position.row + (int)nozzle.direction.y;
			int col = nozzle.position.col + (int)nozzle.direction.x;
			CellModel cell = grid.GetActiveCellAt(row, col);
			if (cell != null && cell.CanBubbled)
			{
				_commander.AddCommand(new AddBubbleCmd(cell, nozzle));
				count++;
				if (count >= amount)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// The break leaves only the column loop, so the remaining rows are still scanned and a ready
	/// bomb found in a later row replaces an earlier pick. One multi-color bomb at most is
	/// triggered per call.
	/// </summary>
	private bool TriggerNextMultiColorBomb()
	{
		MultiColorBombModel readyCMB = null;
		for (int r = grid.activeRange.minRow; r <= grid.activeRange.maxRow; r++)
		{
			for (int c = grid.activeRange.minCol; c <= grid.activeRange.maxCol; c++)
			{
				CellModel cellModel = grid.GetActiveCellAt(r, c);
				if (cellModel != null && cellModel.HasElement(ElementType.MultiColorBomb))
				{
					MultiColorBombModel multiColorBomb = cellModel.element as MultiColorBombModel;
					if (multiColorBomb.ReadyToBomb())
					{
						readyCMB = multiColorBomb;
						break;
					}
				}
			}
		}

		if (readyCMB != null)
		{
			_commander.AddCommand(new ElimMultiColorBombCmd(readyCMB));
			return true;
		}

		return false;
	}

	/// <summary>
	/// For each ready jam jar, it plays the trigger animation and sound, then sprawls jam onto its
	/// chosen cells, each delayed by its fly animation. The trigger cooldown is reset even when the
	/// jar has no view. The result is true only when at least one cell received jam.
	/// </summary>
	private bool TriggerJamJars()
	{
		bool hasTriggered = false;
		List<CellModel> jamJars = GetWaitingTriggerCells(ElementType.JamJar);
		Grid grdView = LevelController.Current.currGridView;
		for (int i = 0; i < jamJars.Count; i++)
		{
			ElementModel element = jamJars[i].element;
			Element elementView = grdView.GetElement(element);
			if(elementView != null)
			{
				elementView.ShowTriggerAnim();

				SoundManager.Instance.JamJarEruption();

				var jams = GetJamJarTargets(jamJars[i]);
				float delay = 0;	
				for (int j = 0; j < jams.Count; j++)
				{
					CellModel cell = jams[j];
					delay = EffectController.Current.PlayTriggerFlyAnim(element.position, cell.pos, element, Vector3.zero);
					SprawlJam(cell, delay);
					hasTriggered = true;
				}
			}

			// Resetting the cooldown here stops the same jar from being picked up on the next
			// stable frame.
			element.ResetTriggerCD();
		}
		return hasTriggered;
	}
	
	/// <summary>
	/// Each ready popcorn bucket turns up to its spawn count of cells into popcorn through
	/// JammingTimeCmd, each timed by the fly animation. GetReplaceableCells is used, so no element
	/// is chosen twice in a round.
	/// </summary>
	bool TriggerPopcorns()
	{
		bool hasTriggered = false;
		List<CellModel> buckets = GetWaitingTriggerCells(ElementType.PopcornBucket);
		Grid grdView = LevelController.Current.currGridView;
		for (int i = 0; i < buckets.Count; i++)
		{
			ElementModel element = buckets[i].element;
			Element elementView = grdView.GetElement(element);
			if(elementView != null)
			{
				elementView.ShowTriggerAnim();
				SoundManager.Instance.PopcornBucketEruption();

				// GetReplaceableCells ends with ToArray, so it returns an empty array rather than
				// null.
				CellModel[] cells = GetReplaceableCells(GameConfig.GetSpawnNumber(ElementType.PopcornBucket));
				if(cells != null)
				{
					float delay = 0;
					for (int j = 0; j < cells.Length; j++)
					{
						CellModel cell = cells[j];
						delay = EffectController.Current.PlayTriggerFlyAnim(element.position, cell.pos, element, Vector3.zero);
						_commander.AddCommand(new JammingTimeCmd(cell.element, ElementModel.CreatePopcorn(), delay, false));
						hasTriggered = true;
					}
				}
			}
			
			element.ResetTriggerCD();
		}
		return hasTriggered;
	}

	/// <summary>
	/// Each ready nozzle sprays onto up to its spawn count of bubble-wrapped cells, with the
	/// command delayed 0.2 s. Its cooldown is reset whether or not it sprayed.
	/// </summary>
	bool TriggerBubbleNozzles()
	{
		bool hasTriggered = false;
		List<CellModel> nozzles = GetWaitingTriggerCells(ElementType.BubbleNozzle);
		Grid grdView = LevelController.Current.currGridView;
		for (int i = 0; i < nozzles.Count; i++)
		{
			ElementModel element = nozzles[i].element;
			Element elementView = grdView.GetElement(element);
			elementView.ShowTriggerAnim();
		
			CellModel[] cells = GetBubbleNozzleTargets(nozzles[i]);
			if (cells.Length > 0)
			{
				_commander.AddCommand(new SprayBubblesCmd(element, cells), 0.2f);
				hasTriggered = true;
			}
			
			element.ResetTriggerCD();
		}
		return hasTriggered;
	}

	/// <summary>
	/// The fairy's road decides whether a move is due. A returned command is queued with a 0.5 s
	/// delay.
	/// </summary>
	bool TriggerFairyFly()
	{
		FairyMoveCmd cmd = _grid.road.Check();
		if(cmd != null)
		{
			_commander.AddCommand(cmd, 0.5f);
		}
		return cmd != null;
	}

	/// <summary>
	/// Adds fly mobs until the waiting list has two, and stops early when the level returns
	/// ElementColor.None. The platform animation plays only when hasAnim is true. Returns whether
	/// any mob was added.
	/// </summary>
	private bool CreateAlternateFlyMobs(bool hasAnim)
	{
		List<ElementModel> newAlternateFlyMobs = new List<ElementModel>();
		while (_alternateFlyMobs.Count < 2)
		{
			ElementColor targetColor = LevelController.Current.level.CreateFlyMob();
			if (targetColor == ElementColor.None)
			{
				break;
			}
			
			ElementModel flyMob = ElementModel.CreateFlyMob(targetColor);
			newAlternateFlyMobs.Add(flyMob);
			_alternateFlyMobs.Add(flyMob);
		}

		if(hasAnim)
		{
			AlternateFlyMobsShow(newAlternateFlyMobs);
		}
		
		return newAlternateFlyMobs.Count > 0;
	}

	public void AlternateFlyMobsShow(List<ElementModel> newAlternateFlyMobs)
	{
		for (int j = 0; j < newAlternateFlyMobs.Count; j++)
		{
			LevelController.Current.alternateFlyMobPlatform.AddMob(newAlternateFlyMobs[j]);
		}
	}
	
	/// <summary>
	/// Stops when the grid allows no honey, or when the honey target is missing or complete. remain
	/// starts as the smaller of the target's remaining count and the grid maximum. Each honey jar
	/// already on the board subtracts 9 and each honey addition subtracts 1; once remain reaches 0
	/// nothing is created. Jars are then thrown onto flagged cells, Jelly cells first, then Bomb
	/// cells.
	/// </summary>
	private bool HoneyJarCreate()
	{
		int maxHoneyNum = _grid.maxHoneyNum;
		if (maxHoneyNum <= 0)
		{
			return false;
		}

		TargetModel honeyTarget = _level.GetTargetModelByItem(ItemType.Addition, (int)AdditionType.Honey);
		if (honeyTarget == null || honeyTarget.isComplete)
		{
			return false;
		}

		// For example, 30 remaining with a grid maximum of 20 gives remain 20. One jar and two
		// honey cells on the board then bring it to 20 - 9 - 2 = 9.
		int remain = Math.Min(honeyTarget.GetRemainNum(), maxHoneyNum);
		var honeyJarTargetCellsMap = new Dictionary<ElementType, List<CellModel>>();
		GridRange range = grid.activeRange;
		for (int r = range.minRow; r <= range.maxRow; r++)
		{
			for (int c = range.minCol; c <= range.maxCol; c++)
			{
				CellModel cellModel = grid.GetActiveCellAt(r, c);
				if (cellModel == null || !cellModel.enable)
				{
					continue;
				}
				
				if (cellModel.element != null && cellModel.element.isHoneyJar)
				{
					remain -= 9;
				}
				else if (cellModel.honeyJarTarget)
				{
					List<CellModel> cells = null;
					if (!honeyJarTargetCellsMap.ContainsKey(cellModel.element.type))
					{
						cells = new List<CellModel>();
						honeyJarTargetCellsMap.Add(cellModel.element.type, cells);
					}
					else
					{
						cells = honeyJarTargetCellsMap[cellModel.element.type];
					}

					cells.Add(cellModel);
				}

				if (cellModel.addition != null && cellModel.addition.isHoney)
				{
					remain--;
				}

				if (remain <= 0)
				{
					return false;
				}
			}
		}

		int targetIndex = _level.GetTargetIndexByItem(ItemType.Addition, (int)AdditionType.Honey);
		CartoonCustomerView customerView = LevelController.Current.GetSpecificMixedCustomer(targetIndex);
		Vector3 startPos = customerView != null ? customerView.GetThrowStartPos() : Vector3.zero;
		float delay = 0.31f;
		// The upper argument grows by one for every 10 points of remain. With remain 9 the call is
		// GetRandomInt(1, 1); with remain 25 it is GetRandomInt(1, 3).
		int amount = MTRandom.GetRandomInt(1, 1 + remain / 10);
		int count = 0;
		ElementType[] priorityTypes = new ElementType[] {ElementType.Jelly, ElementType.Bomb};
		foreach(var type in priorityTypes)
		{
			if(honeyJarTargetCellsMap.ContainsKey(type))	
			{
				List<CellModel> cells = honeyJarTargetCellsMap[type];
				cells.RandomShuffle();
				while (cells.Count > 0)
				{
					CellModel cell = cells[0];
					_commander.AddCommand(new CreateHoneyJarCmd(ElementModel.CreateHoneyJar(HoneyJarType.None), cell, startPos), delay);
					count++;
					// A cell is removed only when more jars are still to come, so the last chosen
					// cell stays in the list when the method returns.
					if (count < amount)
					{
						cells.RemoveAt(0);
					}
					else
					{
						customerView.PlayThrowAnim();
						return true;
					}
				}
			}
		}

		if (count > 0)
		{
			customerView.PlayThrowAnim();
			return true;
		}

		return false;
	}

	/// <summary>
	/// One scan does three things: it counts live fly mobs on the board against the grid maximum,
	/// it heals wounded mobs on alternate rounds, and it groups target cells by color and type.
	/// Waiting mobs are then placed while free slots remain, and every full-health mob already on
	/// the board tries to jump. Returns whether any mob acted.
	/// </summary>
	private bool FlyMobsAction()
	{
		var targets = new Dictionary<ElementColor, Dictionary<ElementType, List<CellModel>>>();
		List<CellModel> activedFlyMobs = new List<CellModel>();
		int activeCount = 0;
		
		GridRange range = grid.activeRange;
		for (int r = range.minRow; r <= range.maxRow; r++)
		{
			for (int c = range.minCol; c <= range.maxCol; c++)
			{
				CellModel cellModel = grid.GetActiveCellAt(r, c);
				if (cellModel == null || !cellModel.enable)
				{
					continue;
				}

				if (cellModel.element != null && cellModel.element.isFlyMob)
				{
					if (cellModel.element.hp > 0)
					{
						activeCount--;
						// A wounded mob alternates between rounds: the first round only sets
						// recoverHp, the next one adds 1 hp, plays the stun animation and clears
						// the flag.
						if(cellModel.element.hp < cellModel.element.maxHp)
						{
							if(cellModel.element.recoverHp)
							{
								cellModel.element.hp ++;
								cellModel.element.recoverHp = false;
								Element flyMob = LevelController.Current.currGridView.GetElement(cellModel.element);
								flyMob.ShowAnim("stun_B", false);
								SoundManager.Instance.MonsterRevive();
							}
							else
							{
								cellModel.element.recoverHp = true;
							}
						}
						else
						{
							activedFlyMobs.Add(cellModel);
						}
					}
				}
				else if (cellModel.flyMobTarget)
				{
					Dictionary<ElementType, List<CellModel>> typeTargets = null;
					List<CellModel> targetBuffer = null;
					if (!targets.ContainsKey(cellModel.element.color))
					{
						typeTargets = new Dictionary<ElementType, List<CellModel>>();
						targets.Add(cellModel.element.color, typeTargets);
					}
					else
					{
						typeTargets = targets[cellModel.element.color];
					}

					if (!typeTargets.ContainsKey(cellModel.element.type))
					{
						targetBuffer = new List<CellModel>();
						typeTargets.Add(cellModel.element.type, targetBuffer);
					}
					else
					{
						targetBuffer = typeTargets[cellModel.element.type];
					}
					targetBuffer.Add(cellModel);
				}
			}
		}
		
		// activeCount becomes the number of free slots. For example, a maximum of 3 with two live
		// mobs on the board leaves 1 slot, so at most one waiting mob can enter.
		activeCount += _grid.maxActiveFlyMobNum;
		if(activedFlyMobs.Count == 0)
		{
			if(activeCount <= 0 || _alternateFlyMobs.Count == 0)
			{
				return false;
			}	
		}

		bool hasAction = false;

		//随机打乱顺序
		foreach(var typeTargets in targets)
		{
			foreach(var targetBuffer in typeTargets.Value)
			{
				targetBuffer.Value.RandomShuffle();
			}
		}

		if(UnityEngine.Random.value < 0.5f)
		{
			_alternateFlyMobs.RandomShuffle();
		}

		// The loop runs backwards so RemoveAt(i) does not shift waiting mobs that have not been
		// visited yet.
		for(int i = _alternateFlyMobs.Count - 1; i >= 0; i--)
		{
			if(activeCount <= 0)
			{
				break;
			}
			if(TryFlyMobAction(_alternateFlyMobs[i], targets, null))
			{
				hasAction = true;
				activeCount--;
				_alternateFlyMobs.RemoveAt(i);
			}
		}

		for(int i = 0; i < activedFlyMobs.Count; i++)
		{
			//已经激活的怪起跳
			hasAction = TryFlyMobAction(activedFlyMobs[i].element, targets, activedFlyMobs[i]) || hasAction;
		}

		return hasAction;
	}

	/// <summary>
	/// Ignores cotton cells covered by a Box obstacle. It collects neighbours that are available,
	/// hold an element and have no obstacle, and picks a random jelly, or a random bomb when there
	/// are no jellies. It logs a warning and returns false when nothing qualifies.
	/// </summary>
	private bool SprawlCottonCandy()
	{
		CellModel[] cottonCells = GetActiveCells(_grid, ElementType.CottonCandy);
		if (cottonCells == null)
		{
			return false;
		}

		var jellies = new List<CellModel>();
		var bombs = new List<CellModel>();
		for (int i = 0; i < cottonCells.Length; i++)
		{
			CellModel cottonCell = cottonCells[i];
			if (cottonCell.HasObstacle() && cottonCell.obstacle.type == ObstacleType.Box)
			{
				continue;
			}

			for (int j = 0; j < SIDE_DIRECTIONS.Length; j++)
			{
				Vector2 dir = SIDE_DIRECTIONS[j];
				GridPosition sidePos = new GridPosition(cottonCell.row + (int)dir.y, cottonCell.col + (int)dir.x);
				CellModel sideCell = LevelController.Current.level.currentGrid.GetActiveCellAt(sidePos.row, sidePos.col);
				// Only the jelly list is checked for duplicates. A bomb next to two cotton cells
				// is listed twice, which doubles its chance of being picked.
				if (sideCell != null 
					&& sideCell.available
					&& sideCell.element != null
					&& sideCell.obstacle == null
					&& !jellies.Contains(sideCell))
				{
					if (sideCell.element.isJelly)
					{
						jellies.Add(sideCell);
					}
					else if (sideCell.element.isBomb)
					{
						bombs.Add(sideCell);
					}
				}
			}
		}

		CellModel sprawlCell = null;
		if (jellies.Count > 0)
		{
			sprawlCell = jellies[UnityEngine.Random.Range(0, jellies.Count)];
		}
		else if (bombs.Count > 0)
		{
			sprawlCell = bombs[UnityEngine.Random.Range(0, bombs.Count)];
		}
		
		if (sprawlCell != null)
		{
			_commander.AddCommand(new SprawlCottonCmd(sprawlCell));
			return true;
		}

		Debug.LogWarning("Engine::SprawlCottonCandy: No Eligible Cells for generate cotton candy!");
		return false;
	}
	
	/// <summary>
	/// Returns up to amount random active cells that pass the filter and lie within rowLimit rows
	/// of the top of the active range. For example, minRow 2 and rowLimit 5 allow rows 2 to 6.
	/// Every accepted element is recorded through canReplaceElement, so no element is picked twice
	/// in the same round.
	/// </summary>
	public CellModel[] GetReplaceableCells(int amount, int rowLimit = 9, CellFilter check = null)
	{
		if(check == null)
		{
			check = CellModel.VerifySpawnPopcorn;
		}
		
		CellModel[] cells = GetActiveCells(_grid, check, true);
		var priorityCells = new List<CellModel>();
		int count = 0;
		if (cells != null)
		{
			for (int i=0; i<cells.Length; i++)
			{
				// canReplaceElement is reached only after the row test passes, so cells outside
				// the limit are never recorded as used.
				CellModel cell = cells[i];
				// Row checking: Adjust the popup position of popcorn bucket here
				if (cell.pos.row - grid.activeRange.minRow < rowLimit && canReplaceElement(cell.element))
				{
					count++;
					priorityCells.Add(cell);
				}

				if (count >= amount)
				{
					break;
				}
			}
		}
		return priorityCells.ToArray();
	}

	/// <summary>
	/// The half-hp effect fires once, guarded by is50Triger. The zero-hp effect also destroys the
	/// obstacle view. Both can fire in one call when a hit takes hp from above half straight to
	/// zero.
	/// </summary>
	bool TriggerReward(RewardObstacle ro)
	{
		bool hasAction = false;
		if(!ro.model.is50Triger && ro.model.isHalfHp)
		{
			ro.model.is50Triger = true;
			TriggerCollection(ro, true);
			hasAction = TriggerCandyAndAddStep(ro, true) || hasAction;
		}
		
		if(ro.model.hp <= 0)
		{
			TriggerCollection(ro);
			hasAction = TriggerCandyAndAddStep(ro) || hasAction;
			ro.DelayDestroySelf(_level.currentGrid);
		}
		return hasAction;
	}

	/// <summary>
	/// Does nothing unless the level has a RewardObstacle target. The half-hp and full-hp effects
	/// each add their own collection count.
	/// </summary>
	bool TriggerCollection(RewardObstacle ro, bool is50Trigger = false)
	{
		int targetIndex = _level.GetTargetIndexByItem(ItemType.Element, (int)ElementType.RewardObstacle);
		if (targetIndex >= 0)
		{
			int num = is50Trigger ? ro.model.elim50TargetNum : ro.model.elim100TargetNum;
			_level.TryAddElimItemToTargets(ItemType.Element, (int)ElementType.RewardObstacle, ElementColor.None, num);
			ro.ShowCollectAnim(targetIndex, num, true);
			return num > 0;
		}
		return false;
	}

	/// <summary>
	/// Picks candyNum + steps replaceable cells within the top 5 rows. The first candyNum cells
	/// receive candies in their existing color, and the rest receive add-step elements. Returns
	/// true when at least one replacement was queued.
	/// </summary>
	bool TriggerCandyAndAddStep(RewardObstacle ro, bool is50Trigger = false)
	{
		bool hasAction = false;
		int candyNum = is50Trigger ? ro.model.elim50CandyNum : ro.model.elim100CandyNum;
		int steps = is50Trigger ? ro.model.elim50AddStepNum : ro.model.elim100AddStepNum;
		AddStepType addStepType = is50Trigger ? ro.model.elim50AddStepType : ro.model.elim100AddStepType;
		int amount = candyNum + steps;
		if(amount > 0)
		{
			CellModel[] cells = GetReplaceableCells(amount, 5);
			if (cells != null)
			{
				float delay = 0;
				for (int i = 0; i < cells.Length; i++)
				{
					CellModel cell = cells[i];
					ElementColor color = ElementColor.None;
					if (cell.element != null)
					{
						color = cell.element.color;
					}

					// Moves the fly start to the centre of the obstacle's span. For example,
					// colSpan 2 gives x + 0.5, and colSpan 1 gives no shift.
					Vector3 offset = Vector2.zero;
					offset.x += ro.model.colSpan/2f - 0.5f;
					offset.y += ro.model.rowSpan/2f - 0.5f;

					if(i < candyNum)
					{
						var candy = ElementModel.CreateCandy(color, ro.model.candyId);
						delay = EffectController.Current.PlayTriggerFlyAnim(ro.model.position, cell.pos, candy, offset);
						_commander.AddCommand(new JammingTimeCmd(cell.element, candy, delay, false));
					}
					else
					{
						var step = ElementModel.CreateAddStepElement((int)addStepType);
						delay = EffectController.Current.PlayTriggerFlyAnim(ro.model.position, cell.pos, step, offset);
						_commander.AddCommand(new JammingTimeCmd(cell.element, step, delay, false));
					}
					hasAction = true;
				}
			}
		}
		return hasAction;
	}

	/// <summary>
	/// The first call for an element records it and returns true; every later call for the same
	/// element returns false until ClearRoundBasedData empties the list.
	/// </summary>
	public bool canReplaceElement(ElementModel element)
	{
		if (_replaceList == null)
		{
			_replaceList = new List<ElementModel>();
		}

		for (int i=0; i<_replaceList.Count; i++)
		{
			ElementModel item = _replaceList[i];
			if (item == element)
			{
				return false;
			}
		}

		_replaceList.Add(element);
		return true;
	}

	/// <summary>
	/// Returns true whenever at least one rug cell exists, even when no element on a rug can be
	/// dyed. The rug sound plays in that case as well.
	/// </summary>
	bool DyeRugsTakeEffect()
	{
		CellModel[] cells = GetActiveCells(_grid, CellModel.VerifyHasDyeRug);
		if (cells == null)
		{
			return false;
		}

		for (int i = 0; i < cells.Length; i++)
		{
			if (cells[i].element != null && cells[i].element.CanDyeing())
			{
				_commander.AddCommand(new DyeRugTakeEffectCmd(cells[i]));
			}
		}

		SoundManager.Instance.DyeRugTakeEffect();
		return true;
	}

	/// <summary>
	/// Starts each active belt unless one of its cells holds a Button or a MultiColorBomb. All
	/// started belts share one ConveyorMoveCmd, queued with the start delay.
	/// </summary>
	bool ConveyorsRun()
	{
		if (_grid.conveyorBelts == null)
		{
			return false;
		}

		List<ConveyorBelt> started = new List<ConveyorBelt>();
		for (int i = 0; i < _grid.conveyorBelts.Count; i++)
		{
			ConveyorBelt belt = _grid.conveyorBelts[i];
			if(!belt.isActive)
			{
				continue;
			}
			bool hasSpecialElement = false;
			for (int j = 0; j < belt.conveyorCells.Count; j++)
			{
				CellModel cell = belt.conveyorCells[j];
				if(cell.HasElement(ElementType.Button) || cell.HasElement(ElementType.MultiColorBomb))
				{
					hasSpecialElement = true;
					break;
				}
			}
			if(hasSpecialElement)
			{
				continue;
			}
			started.Add(belt);
		}
		
		if (started.Count > 0)
		{
			_commander.AddCommand(new ConveyorMoveCmd(started), ConveyorMoveCmd.CONVEYOR_MOVE_START_DELAY);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// After the initial delay, adds extra colors to the level once every AddColorInterval for as
	/// long as a level is loaded.
	/// </summary>
	private IEnumerator AddJammingColor(float delay)
	{
		yield return new WaitForSeconds(delay);

		while (true)
		{
			yield return new WaitForSeconds(CommonConfig.AddColorInterval);

			if (LevelController.Current == null || LevelController.Current.level == null)
			{
				StopCoroutine(AddJammingColor(0));
			}
			else
			{
				LevelController.Current.level.AddExtraColors();
			}
		}
	}

	private IEnumerator AddColorForJammingTime(float initWait)
	{
		// The common generator is read before the first wait, so the loop keeps using the
		// generator that existed when the coroutine started. It ends when AddOneColor returns
		// false or the level is gone.
		var commonGenerator = LevelController.Current.level.ItemGeneratorManager.CommonGenerator;
		yield return new WaitForSeconds(initWait);

		do{
			yield return new WaitForSeconds(CommonConfig.AddColorInterval);

			if (LevelController.Current == null || LevelController.Current.level == null)
			{
				break;
			}
		}while(commonGenerator.AddOneColor());
	}

	public void ShowWin()
	{
		StartCoroutine(DelayShowWin());
		StartCoroutine(WaitThenCheers());
	}

	IEnumerator WaitThenCheers()
	{
		// Checks once per frame and gives up after 999 frames, because the pre-decrement reaches 0
		// on the thousandth check.
		int waitCount = 1000;
		while (LevelController.Current.HasAnyCusotmerNotFinishSatisfiedAnim() && --waitCount > 0)
		{
			yield return null;
		}
		
		LevelController.Current.InformCustomersLevelComplete(true);
	}

	/// <summary>
	/// Stores the remaining moves in the level log, then waits until Time.time reaches
	/// jammingTimeDelay. For example, Time.time 10 and jammingTimeDelay 12 give a 2 s wait.
	/// </summary>
	IEnumerator DelayShowWin()
	{
		LevelController.Current.levelLog.moveStepLeft = _level.moves;

		float delayTime = 0f;
		float timeStamp = Time.time;
		if (timeStamp < LevelController.Current.jammingTimeDelay)
		{
			delayTime = LevelController.Current.jammingTimeDelay - timeStamp;
		}
		
		yield return new WaitForSeconds(delayTime);
		LevelController.Current.StopGuideActions();
		StartCoroutine(DoShowWin());
	}

	IEnumerator HideComplete(GameObject lvComplete, float delay = 2.1f)
	{
		yield return new WaitForSeconds(delay);
		if (lvComplete != null)
		{
			lvComplete.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the effect centred on screen, 2 units beyond the camera's near clip plane, hides it
	/// after 2.1 s, and returns 1.6.
	/// </summary>
	private float ShowJammingTimeAnim()
	{
		GameObject jammingTime = AssetUtility.InstantiatePrefab("Effects/Spine/jammingtime");
		jammingTime.SetSortingLayer("UI");
		jammingTime.SetActive (true);
		jammingTime.ShowSpineAnim("animation");
		jammingTime.transform.localScale = new Vector3(0.8f,0.8f,0.8f);
		SoundManager.Instance.JammingTime();
		SoundManager.Instance.PlayJammingTimeBGM();
		jammingTime.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(
			Screen.width / 2, Screen.height/2, Camera.main.nearClipPlane + 2f));
		StartCoroutine(HideComplete(jammingTime));
		return 1.6f;
	}

	/// <summary>
	/// Creates the fairy, pig and gold animations under the background holder, all starting at (0,
	/// 14, 0). The fairy and gold objects are hidden after 3.6 s. The returned 3.0 is used as the
	/// delay before the bombs start.
	/// </summary>
	private float ShowFairyGoldAnim()
	{
		Transform fairyTf = LevelController.Current.bgHolder;
		
		Vector3 startPos = new Vector3(0, 14f, 0);
		string animName = "enter_Gold";
		GameObject fairyEnter = AssetUtility.CreateFairyEnter();
		fairyEnter.name = "fairyEnter";
		fairyTf.AddChild(fairyEnter.transform);
		fairyEnter.transform.localPosition = startPos;
		fairyEnter.ShowSpineAnim (animName);
		StartCoroutine(HideComplete(fairyEnter, 3.6f));

		GameObject pig = AssetUtility.InstantiatePrefab("Level/Bg/Pig");
		pig.name = "pig";
		fairyTf.AddChild(pig.transform);
		pig.transform.localPosition = startPos;
		pig.ShowSpineAnim(animName);
		pig.RunAction(new MTSequence(new MTDelayTime(0.5f), new MTCallFunc(() => {
			SoundManager.Instance.PigAppear();
		})));

		GameObject golds = AssetUtility.InstantiatePrefab("Level/Bg/Golds");
		golds.name = "golds";
		fairyTf.AddChild(golds.transform);
		golds.transform.localPosition = startPos;
		golds.ShowSpineAnim(animName);
		StartCoroutine(HideComplete(golds, 3.6f));
		golds.RunAction(new MTSequence(new MTDelayTime(1.5f), new MTCallFunc(() => {
			SoundManager.Instance.ScatterGold();
		})));

		EventManager.ExecuteEvent(TTEvent.OnGoldPigEnter.ToString());
		return 3.0f;
	}

	/// <summary>
	/// Picks an intro animation by launch source, then collects the bombs and fish on the board. It
	/// turns up to min(remaining moves, available cells) cells into random bombs on a shrinking
	/// schedule, spends each remaining move for bonus score, and then starts color adding, bomb
	/// triggering and the end of the win animation after the last conversion.
	/// </summary>
	IEnumerator DoShowWin()
	{
		float delayBeforeStartBoom = 1.6f;

		if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Circus
			 || GameManager.Instance.levelPlaySource == LevelLaunchSource.Halloween)
		{
			isBombGiveGold = true;
			delayBeforeStartBoom = ShowFairyGoldAnim();
		}
		else
		{
			ShowJammingTimeAnim();
		}

		yield return new WaitForSeconds(delayBeforeStartBoom);
		var existBombList = new List<ElementModel>();
		var totalList = LevelController.Current.level.currentGrid.cells;
		for (int i = 0; i < totalList.Count; i++) 
		{
			var rowList = totalList[i];
			for (int j = 0; j < rowList.Count; j++) {
				var c = rowList [j];
				// IsActiveCell receives the list indices as row and column, so the cells list must
				// be indexed by row, then by column.
				var active = LevelController.Current.level.currentGrid.IsActiveCell (i, j);
				if (active && c != null) {
					if (c.HasElement (ElementType.None)) {
						if (c.element.isBomb || c.element.isFish) {
							existBombList.Add (c.element);
						}
					}
				}
			}
		}

		// Only elements with subType 4 are moved ahead of the others. List.Sort is not stable, so
		// order within each group is not kept.
		existBombList.Sort(delegate(ElementModel x, ElementModel y) {
			bool xIsFish =  x.subType == 4;
			bool yIsFish = y.subType == 4;
			if(xIsFish && !yIsFish)
			{
				return -1;
			}
			else if(!xIsFish && yIsFish)
			{
				return 1;
			}
			return 0;
		});

		float intervalTime = 0.20f;
		float flyTime = 0.2f;
		List<CellModel> triggerList = LevelController.Current.GetAvailiableCellList();
		int restMoves = LevelController.Current.level.moves;
		int changeNum = Mathf.Min(restMoves, triggerList.Count);
		

		float lastElementJammingTime = 0f;
		float maxInterval = 0.7f;
		float minInterval = 0.1f;
		float intervalStep = 0.15f;

		for (int i = 0; i < changeNum; i++)
		{
			BombType boomType = BombType.None;
			// Range(1, 100) gives 1 to 99, and each of the remainders 0, 1 and 2 occurs 33 times,
			// so the three bomb shapes are equally likely.
			int ram = UnityEngine.Random.Range(1, 100) % 3;
			if (ram == 0)
			{
				boomType = BombType.Horizontal;
			}
			else if (ram == 1)
			{
				boomType = BombType.Square;
			}
			else
			{
				boomType = BombType.Vertical;
			}
			CellModel current = triggerList[i];
			ElementModel oriElemModel = current.element;
			ElementModel elemModel = current.element;

			ElementModel newElemModel = ElementModel.CreateBomb(boomType, elemModel.color);
			existBombList.Add (newElemModel);
			// The gap shrinks by 0.15 s per step down to a floor of 0.1 s: 0, 0.55, 0.4, 0.25,
			// then 0.1 from i = 4 on. The start times therefore add up to 0, 0.55, 0.95, 1.2, 1.3,
			// 1.4 and so on.
			float fromLastInterval = i > 0 ? Mathf.Max(minInterval, maxInterval - i * intervalStep) : 0f;
			float thisDelay = lastElementJammingTime + fromLastInterval;
			// Each conversion command is queued 0.3 s (flyTime + 0.1) before its scheduled time
			// and runs a 0.4 s animation.
			_commander.AddCommand(new JammingTimeCmd(oriElemModel, newElemModel, 2f * intervalTime, true), thisDelay - flyTime - 0.1f);
			lastElementJammingTime = thisDelay;
		}

		// One coroutine per remaining move follows the same gap schedule, shifted by flyTime. Each
		// one adds the bonus and subtracts one move.
		float lastDelay = 0f;
		for (int i = 0; i < restMoves; i++)
		{
			float fromLastInterval = i > 0 ? Mathf.Max(minInterval, maxInterval - i * intervalStep) : 0f;
			float thisDelay = lastDelay + fromLastInterval;
			StartCoroutine(ReduceMoveAndAddScore(thisDelay + flyTime));
			lastDelay = thisDelay;
		}

		// Bomb triggering and color adding begin 0.6 s after the last conversion.
		float jamTimeDelay = lastElementJammingTime + (3f * intervalTime);

		ItemGeneratorManager igm = LevelController.Current.level.ItemGeneratorManager;
		if (igm != null)
		{
			StartCoroutine(AddColorForJammingTime(jamTimeDelay));
		}
		else
		{
			StartCoroutine(AddJammingColor(jamTimeDelay));
		}

		StartCoroutine(TriggerJammingBomb(jamTimeDelay, existBombList));
		StartCoroutine(ChangeAnimDone(jamTimeDelay));
		// Starts a round, so Update steps the queued conversion commands.
		isStable = false;
	}

	/// <summary>
	/// The command is started directly by a coroutine after the delay; it does not go through the
	/// Commander queue.
	/// </summary>
	public void ReplaceElementWithEffect(ElementModel rawElement, ElementModel newElement, float animTime, float delayStart)
	{
		JammingTimeCmd cmd = new JammingTimeCmd(rawElement, newElement, animTime, false);
		StartCoroutine(CallCmd(cmd, delayStart));
	}

	IEnumerator CallCmd(BaseCommand cmd, float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
		cmd.Start();
	}

	/// <summary>
	/// Clears the listed bombs one at a time, 0.16 s apart. Dead or elimination-locked entries are
	/// skipped without waiting. Count is read on every pass, so entries added during the run are
	/// reached too.
	/// </summary>
	IEnumerator TriggerJammingBomb(float delay, List<ElementModel> elementBombList)
	{
		yield return new WaitForSeconds(delay);

		float intervalTime = 0.16000001f;
		int i = 0;
		while (i < elementBombList.Count)
		{
			ElementModel curElement = elementBombList[i];
			if (!curElement.isDead && !curElement.isElimLocked)
			{
				CellModel curCell = _grid.GetCellAt(curElement.row, curElement.col);
				ElementColor scoreColor = curCell.showedColor;
				// Uses no jam source and every flag false with damage 1, so it follows the plain
				// elimination path; each result is shown as a score popup and side eliminations
				// are flushed right away.
				int score = EliminateCell(null, curCell, null, false, false, false, false, false, 1, false);
				EffectController.Current.ShowElimScore(curCell.row, curCell.col, score, scoreColor);
				StartSideEliminate();

				yield return new WaitForSeconds(intervalTime);
			}
			i++;
		}
	}

	IEnumerator ChangeAnimDone(float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
		LevelController.Current.isWinAnimPlaying = false;
	}

	/// <summary>
	/// Filled by FindExistBombAndTrigger and read later by TriggerBomb.
	/// </summary>
	public List<ElementModel> ExistBombList = new List<ElementModel>();

	/// <summary>
	/// Rebuilds ExistBombList from the bombs and fish on active cells and reports whether any were
	/// found.
	/// </summary>
	public bool FindExistBombAndTrigger()
	{
		ExistBombList.Clear();
		GridModel grid = _grid;
		GridRange range = grid.activeRange;
		int minRow = range.minRow;
		int minCol = range.minCol;
		int maxRow = range.maxRow;
		int maxCol = range.maxCol;
		for (int r = minRow; r <= maxRow; r++)
		{
			for (int c = minCol; c <= maxCol; c++)
			{
				CellModel cell = grid.GetActiveCellAt(r, c);
				if (cell == null || !cell.HasElement(ElementType.None))
				{
					continue;
				}
				if(cell.element.isBomb || cell.element.isFish)
				{
					ExistBombList.Add(cell.element);
				}
			}
		}
		return ExistBombList.Count > 0;
	}
	
	public void TriggerBomb()
	{
		StartCoroutine(TriggerJammingBomb(0.7f, ExistBombList));
		isStable = false;
	}

	/// <summary>
	/// The bonus value is read before the wait, so a later change to CommonConfig.Bonus does not
	/// affect a coroutine that is already waiting.
	/// </summary>
	IEnumerator ReduceMoveAndAddScore(float delay)
	{
		int curScore = CommonConfig.Bonus;
		yield return new WaitForSeconds(delay);
		AddScore(curScore);
		LevelController.Current.level.moves = LevelController.Current.level.moves - 1;
	}

	/// <summary>
	/// When no cell is given, the current grid's active centre cell is used. The prop command is
	/// queued and the round started before the user's prop count is reduced and the use is logged
	/// and tracked. Always returns true.
	/// </summary>
	public bool UseProps(PropsType propType, CellModel curModel = null)
	{
		curModel = curModel ?? LevelController.Current.level.currentGrid.GetActiveCenterCell();
		_commander.AddCommand(new UsePropsCmd(curModel, propType));
		LevelController.Current.levelLog.RoundType = LevelRoundType.ManualProp;
		isStable = false;
		UserModel user = GameManager.Instance.User;
		user.ReduceProp(propType, 1);
		LevelController.Current.levelLog.AddPropUsed(propType, 1);
        int itemId = UserModel.GetSystemId(SysteItemType.Prop, (int)propType);
        GameManager.Instance.EvtelorHelper.UseItem(itemId);
		Tracker.Instance.TrackUseProp(user.GetProp(propType, true), itemId, _level.moves);
		GamePlayTracker.Instance.TrackUsePropOperation(propType, curModel.row, curModel.col);
		EventManager.ExecuteEvent<PropsType>(TTEvent.OnUseProp.ToString(), propType);
		return true;
	}

	public void TriggerProp(CellModel cell, PropsType curProp, Action onComplete, float delay)
	{
		switch(curProp)
		{
			// Nothing happens here for Spoon; DoUseSpoon clears a single cell directly.
			case PropsType.Spoon:
				break;
			case PropsType.ColorBomb:
				TriggerColorProp(cell, onComplete, delay);
				break;
			case PropsType.Cross:
				TriggerCrossProp(cell, onComplete, delay);
				break;
			case PropsType.Weeks:
				TriggerWeeksProp(cell, onComplete, delay);
				break;
		}
	}

	void TriggerColorProp(CellModel cell, Action Done, float delay)
	{
		_commander.AddCommand(new ElimColorCmd(cell.row, cell.col, ElementColor.None, true), delay);
	}

	void TriggerCrossProp(CellModel cell, Action Done, float delay)
	{
		_commander.AddCommand(new ElimStripedCmd(cell.row, cell.col, BombType.Cross, ElementColor.None), delay);
	}

	void TriggerWeeksProp(CellModel cell, Action Done, float delay)
	{
		_commander.AddCommand(new ElimAllCmd(cell.row, cell.col, 100), delay);
	}

	public void TriggerBarExplode(CellModel cell, BombType type, ElementColor color = ElementColor.None, CellModel jamSource = null, bool firedByFish = false)
	{
		_commander.AddCommand(new ElimStripedCmd(cell.row, cell.col, type, color, jamSource, firedByFish));
	}

	public void TriggerSquareExplode(CellModel cell, ElementColor color = ElementColor.None, CellModel jamSource = null, bool firedByFish = false, int power = 1)
	{
		_commander.AddCommand(new ElimSquareOnceCmd(cell, color, jamSource, firedByFish, power));
	}

	public void TriggerSquareExplodeMagicMirror(MatchInfo info)
	{
		_commander.AddCommand(new ElimSquareMagicMirrorCmd(info));
	}

	/// <summary>
	/// An empty DelayCmd keeps the Commander non-empty for the given time, so Update cannot settle
	/// the board earlier.
	/// </summary>
	public void DelayToStable(float delay)
	{
		_commander.AddCommand(new DelayCmd(), delay);
	}

	/// <summary>
	/// Shakes the camera, registers the four neighbours for a shake, clears the cell, shows its
	/// score, then flushes the side eliminations and side shakes it caused.
	/// </summary>
	public void DoUseSpoon(CellModel cell)
	{
		CameraShake.Current.StartShake(0);
		TryAddSideShake(cell.pos);

		ElementColor scoreColor = cell.showedColor;
		int score = EliminateCell(null, cell, null);
		EffectController.Current.ShowElimScore(cell.row, cell.col, score, scoreColor);
		StartSideEliminate();
		StartSideShake();
	}

	/// <summary>
	/// Grid view visibility is refreshed every frame, even when no round is running.
	/// </summary>
	void Update()
	{
		UpdateEleVisibility();

		if (!isRoundRunning)
		{
			return;
		}

		// The Commander steps first so that commands finishing this frame free their cells before
		// exits and drops are looked for.
		_commander.Update(Time.deltaTime);
		HandleThingsForExits();
		MoveElements();
		HandleMoveDoneElements();

		// While any command is pending, none of the stable checks below run.
		if (!_commander.isEmpty)
		{
			return;
		}

		bool hasAction = CheckCollapseable(_grid);
		
		// StartSecondBombCmds is called even when a collapse was just found, because it sits on
		// the left of the ||.
		hasAction = _commander.StartSecondBombCmds() || hasAction;

		if(hasAction)
		{
			return;
		}

		hasAction = CheckCakeBomb();
		
		if(hasAction)
		{
			return;
		}

		if(TriggerCreamRabbit())
		{
			return;
		}

		// Stable-state triggers run only while the level is incomplete. Round-end tasks also need
		// a manual swap in this round.
		bool levelIncomplete = !_level.isComplete;
		if (levelIncomplete && CheckStableStateBasedTasks())
		{
			return;
		}

		if(RedGreenPowerProp.Current.TryUseRedGreenPowerProp())
		{
			return;
		}

		if (levelIncomplete && _round.isSwapDoneThisRound && CheckRoundEndTasks())
		{
			return;
		}

		// The grid state is tracked only on the frame the board settles, before Stop runs.
		if (!isStable)
		{
			GamePlayTracker.Instance.TrackGridState(_grid, _level);
		}
		isStable = true;
		QuabeRex.ModelBinder.OnPropChanged("OnGridStable", null);
	}

	/// <summary>
	/// An exit element leaves only when it is stable, can exit, and no obstacle covers its cell.
	/// </summary>
	void HandleThingsForExits()
	{
		List<CellModel> exits = _grid.exits;
		for (int i=0; i<exits.Count; i++)
		{
			CellModel exit = exits[i];
			if (exit.HasStableElement() && 
				exit.element.isExitable &&
				!exit.HasObstacle())
			{
				ExitElement(exit.element);
			}
		}
	}

	void UpdateEleVisibility()
	{
		if (LevelController.Current.currGridView != null)
		{
			LevelController.Current.currGridView.RereshAllCells();
		}
	}

	/// <summary>
	/// Runs in two stages. Elements deferred last frame finish now unless they are moving again or
	/// dead. Then this frame's finished elements are split into moving and done. Done elements
	/// sitting directly behind a moving one in its chain are deferred one frame; the rest land now.
	/// </summary>
	void HandleMoveDoneElements()
	{
		if (_lastFrameMoveDoneElements.Count > 0)
		{
			foreach (var kvp in _lastFrameMoveDoneElements)
			{
				var elem = kvp.Key;
				if (elem.isMoving || elem.isDead)
				{
					continue;
				}

				EndElementMove(elem, kvp.Value);
			}

			_lastFrameMoveDoneElements.Clear();
		}

		if (_moveDoneElementAndDirection.Count > 0)
		{
			List<ElementModel> movingElems = new List<ElementModel>();
			HashSet<ElementModel> moveDoneElems = new HashSet<ElementModel>();
			foreach (var kvp in _moveDoneElementAndDirection)
			{
				var elem = kvp.Key;
				if (elem.isDead)
				{
					continue;
				}

				if (elem.isMoving)
				{
					movingElems.Add(elem);
				}
				else
				{
					moveDoneElems.Add(elem);
				}
			}

			// For example, in the chain A (moving), B (done), C (done), empty cell, B and C are
			// deferred, because the walk from A's cell along prev stops at the first cell that is
			// empty or not done.
			for (int i = 0; i < movingElems.Count; i++)
			{
				CellModel cell = _grid.GetCellAt(movingElems[i].position);
				CellModel waitingCell = cell.prev;
				while (waitingCell != null)
				{
					if (waitingCell.element == null || !moveDoneElems.Contains(waitingCell.element))
					{
						break;
					}

					moveDoneElems.Remove(waitingCell.element);
					_lastFrameMoveDoneElements.Add(waitingCell.element, _moveDoneElementAndDirection[waitingCell.element]);
					waitingCell = waitingCell.prev;
				}
			}

			foreach (var elem in moveDoneElems)
			{
				EndElementMove(elem, _moveDoneElementAndDirection[elem]);
			}

			_moveDoneElementAndDirection.Clear();
		}
	}

	/// <summary>
	/// Move info is cleared before the landing animation. The hit sound plays once per element, and
	/// soundFlag is cleared after it plays.
	/// </summary>
	void EndElementMove(ElementModel elem, Vector2 endDirection)
	{
		elem.moveInfo.Reset();

		Element elemView = currGridView.GetElement(elem);
		if (elemView != null && elemView.CanShowFallingOrDroppedAnim())
		{
			elemView.ShowDroppedAnim(endDirection);
			if (elem.soundFlag)
			{
				SoundManager.Instance.MoveHit();
				elem.soundFlag = false;
			}
		} 
	}

	/// <summary>
	/// Iterates backwards so RemoveAt is safe. A bubble breaks when its cell allows it, when it has
	/// no prev, or when its prev is outside the active range. Broken bubbles leave the list, so
	/// only the rest are later moved.
	/// </summary>
	void BreakBubbles(List<CellModel> cells)
	{
		for (int i = cells.Count - 1; i >= 0; i--)
		{
			CellModel cell = cells[i];
			if (cell.CanBreakBubble() || cell.prev == null || !grid.activeRange.Contains(cell.prev.row, cell.prev.col))
			{
				ObstacleDisappear(cell);
				cells.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Empty cells that must wait because a reversing cell below them takes priority. MoveElements
	/// rebuilds this set every frame.
	/// </summary>
	Dictionary<CellModel, bool> waitingUpCellAllowReceiveCells = new Dictionary<CellModel, bool>();
	/// <summary>
	/// Runs in four steps. First it drops generated moves that have reached their generator. Next
	/// it walks from each head to mark empty cells that wait for a reverse move. Then it walks up
	/// from each tail and gives each free empty cell an element. Finally it runs the delayed
	/// initialisation of generated moves.
	/// </summary>
	void MoveElements()
	{
		waitingUpCellAllowReceiveCells.Clear();

		foreach (var kvp in _newElems)
		{
			var genCell = kvp.Key;
			var cmds = _newElems[genCell];
			while (cmds.Count > 0)
			{
				if (!cmds[0].isGenCellArrived)
				{
					break;
				}
				cmds.RemoveAt(0);
			}
		}

		List<CellModel> heads = _grid.heads;
		for (int i=0; i<heads.Count; i++)
		{
			CellModel head = heads[i];
			while (head != null && head.enable)
			{
				if (head.isAllowReceive)
				{
					var consecutiveAllowReceiveCells = new List<CellModel>();
					consecutiveAllowReceiveCells.Add(head);
					
					head = head.next;
					while (head != null && 
					       head.enable &&
					       !grid.IsBorderBlock(head) && !grid.IsBorderBlock(head.prev, true))
					{
						if (head.isAllowReceive)
						{
							consecutiveAllowReceiveCells.Add(head);
							head = head.next;
						}
						else
						{
							// A run of empty cells that ends at a reversing cell inside the active
							// range stops here, whether or not a reverse move can start.
							if (head.Reverse && grid.activeRange.Contains(head.row, head.col))
							{
								if(!head.isWaitReceive && head.moveable && !head.isDropLocked)
								{
									// The last empty cell of the run is the reversing cell's prev,
									// which receives the reversed element. It is removed from the
									// run so it is not marked as waiting.
									consecutiveAllowReceiveCells.RemoveAt(consecutiveAllowReceiveCells.Count-1);
									ReverseMove(head, head.prev, 0f);
								}

								for (int j = 0; j < consecutiveAllowReceiveCells.Count; j++)
								{
									CellModel temp = consecutiveAllowReceiveCells[j];
									if (waitingUpCellAllowReceiveCells.ContainsKey(temp))
									{
										Debug.LogError("Engine::MoveElements: waitingUpCellAllowReceiveCells has the cell = " + temp.pos.ToString());											
									}
									else
									{	
										waitingUpCellAllowReceiveCells.Add(temp, true);
									}
								}
							}

							break;	
						}
					}
				}
				else
				{
					head = head.next;
				}
			}
		}

		List<CellModel> tails = _grid.tails;
		for (int i=0; i<tails.Count; i++)
		{
			var tail = tails[i];
			CellModel cell = tail;
			while (cell != null && cell.enable)
			{
				MoveElementInfo info = null;
				// Cells marked as waiting for a reverse move are left empty this frame.
				if (cell.isAllowReceive && !waitingUpCellAllowReceiveCells.ContainsKey(cell))
				{
					info = FindPrevMovableElement(cell);
					if (info != null)
					{
						Element view = null;
						// A generated element needs a new view. An existing element frees its old
						// cell so the chain above can fill it.
						if (info.generatorCell != null)
						{
							view = CreateNewElementView(info);
						}
						else
						{
							CellModel cellModel = _grid.GetCellAt(info.element.row, info.element.col);
							cellModel.AllowToReceive();
							
							view = currGridView.GetElement(info.element);
						}

						info.targetCell.WaitToReceive();
						MoveElement(view, info);
					}
				}

				// A flank move can fill a cell further down than the current one, so the upward
				// walk resumes from that target's prev.
				if (info != null && info.isFlank)
				{
					cell = info.targetCell.prev;		// UPWARD !!!
				}
				else
				{
					cell = cell.prev;
				}
			}
		}

		HandleDelayMovCmdsInit();
	}

	/// <summary>
	/// Runs the triggers in a fixed order and stops at the first one that acts. The rest wait for
	/// the next stable frame.
	/// </summary>
	bool CheckStableStateBasedTasks()
	{
		if (TriggerNextMultiColorBomb())
		{
			return true;
		}

		if (TriggerJamJars())
		{
			return true;
		}

		if (TriggerPopcorns())
		{
			return true;
		}

		if (TriggerBubbleNozzles())
		{
			return true;
		}

		if (TriggerRewardObstacle())
		{
			return true;
		}

		if(TriggerCameraTrack())
		{
			return true;
		}

		if(TriggerFairyFly ())
		{
			return true;
		}

		if(LevelWeeksProp.Current.TryShowFullAnim())
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The reward obstacles are not cooldown-reset here; their hp state decides whether
	/// TriggerReward does anything. The element view is cast to RewardObstacle.
	/// </summary>
	bool TriggerRewardObstacle()
	{
		bool hasTriggered = false;
		List<CellModel> cellModels = GetWaitingTriggerCells(ElementType.RewardObstacle);
		Grid grdView = LevelController.Current.currGridView;
		for (int i = 0; i < cellModels.Count; i++)
		{
			ElementModel element = cellModels[i].element;
			Element elementView = grdView.GetElement(element);
			if(elementView != null)
			{
				elementView.ShowTriggerAnim();

				SoundManager.Instance.PopcornBucketEruption();

				hasTriggered = TriggerReward(elementView as RewardObstacle) || hasTriggered;
			}
		}
		return hasTriggered;
	}

	bool TriggerCreamRabbit()
	{
		if(LevelController.Current.mode.HasType(LevelModeType.Rabbit))
		{
			GridRange range = grid.activeRange;
			bool rabbitEat = false;
			for (int r = range.minRow; r <= range.maxRow; r++)
			{
				for (int c = range.minCol; c <= range.maxCol; c++)
				{
					CellModel cell = grid.GetActiveCellAt(r, c);
					if(cell != null)
					{
						// Any Rabbit element left in the active range cancels the cream check for
						// this frame.
						if(cell.HasElement(ElementType.None) && cell.element.type == ElementType.Rabbit)
						{
							return false;
						}
						if(cell.HasObstacle() && cell.obstacle.type == ObstacleType.Cream)
						{
							rabbitEat = true;
						}
					}
				}
			}
			// With no rabbit but at least one Cream obstacle, a line elimination is queued along
			// the camera path's start and end points.
			if(rabbitEat)
			{
				GridCameraPointConfig start = null;
				GridCameraPointConfig end = null;
				CameraTrackPath.instance.GetPoints(out start, out end);
				Engine.Instance.commander.AddCommand(new ElimLinesCmd(start, end));
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs only while the level has no result. A returned path is queued as a camera move with a 1
	/// s delay and a true flag.
	/// </summary>
	private bool TriggerCameraTrack()
	{
		if (GameManager.Instance.lastLevelResult != LevelResult.None)
		{
			return false;
		}

		Vector2[] paths = CameraTrackPath.instance.GetNextTrackPath();
		if (paths == null)
		{
			return false;
		}

		var cameraCmd = new CameraMoveCmd(paths);
		_commander.AddCommand(cameraCmd, 1f, true);
		return true;
	}

	/// <summary>
	/// Each task's round flag is set before the task runs, so every task runs at most once per
	/// round even when it queues work. A task that queues work returns true; Update then waits for
	/// that work and reaches the remaining tasks on a later stable frame.
	/// </summary>
	private bool CheckRoundEndTasks()
	{
		if (!_round.isDyeRugsTakEffect)
		{
			_round.isDyeRugsTakEffect = true;
			if (DyeRugsTakeEffect())
			{
				return true;
			}
		}

		// The bubble list is kept so the out-bubble step below can reuse it instead of scanning
		// the grid again.
		List<CellModel> bubbleCells = null;
		if (!_round.isBubbleMoved)
		{
			_round.isBubbleMoved = true;
			bubbleCells = GetBubbleWrappedCells(_grid);
			BreakBubbles(bubbleCells);
			if (bubbleCells.Count > 0)
			{
				MoveBubbles(bubbleCells);
				return true;
			}
		}
		
		if (!_round.isConveyorMoved)
		{
			_round.isConveyorMoved = true;
			if(ConveyorsRun())
			{
				return true;
			}
		}
		if(!_round.isHoneyJarCreate)
		{
			_round.isHoneyJarCreate = true;
			if(HoneyJarCreate())
			{
				return true;
			}
		}
		// The waiting list is topped up whether or not any fly mob acted.
		if(!_round.isFlyMobActioned)
		{
			_round.isFlyMobActioned = true;
			if(FlyMobsAction())
			{
				CreateAlternateFlyMobs(true);
				return true;
			}
			CreateAlternateFlyMobs(true);
		}
		// Cotton spreads only when none was cleared and the camera did not move this round.
		if(!_round.isCottonSprawled && !_round.isCottonEliminated && !_round.isCameraMoved)
		{
			_round.isCottonSprawled = true;
			if(SprawlCottonCandy())
			{
				return true;
			}
		}
		if (!_round.isTriggerOutBubble && !LevelController.Current.isWinningPlayed)
		{
			_round.isTriggerOutBubble = true;
			if (bubbleCells == null)
			{
				bubbleCells = GetBubbleWrappedCells(_grid);
			}
			int maxBubbleNum = _grid.maxActiveBubbleNum;
			// For example, a maximum of 4 with 1 bubble on the board requests 3 new sprays.
			int lostBubbleNum = maxBubbleNum - bubbleCells.Count;
			if (lostBubbleNum > 0)
			{
				SprayOutBubbles(lostBubbleNum);
				return true;
			}
		}

		// testColorVerticalSwapFlag stores the last costMoves value handled, so this runs at most
		// once per move spent while the config option is on.
		if(Singleton<GameConfig>.Instance.FormColorSwap && testColorVerticalSwapFlag < _level.costMoves)
		{
			testColorVerticalSwapFlag = _level.costMoves;
			if(TestColorVerticalSwap())
			{
				return true;
			}
		}
		return false;
	}

	int testColorVerticalSwapFlag = 0;
	/// <summary>
	/// A cell that is an out-teleporter is never blocked from its paired in-teleporter. Otherwise
	/// the move is blocked by a border on the cell, or by a border on its prev when prev is not
	/// null.
	/// </summary>
	bool isBorderBlockMove(CellModel cell, CellModel prev)
	{
		if(cell.isOutTeleporter && _grid.GetPortalByTeleId(cell.teleporterId).teleIn == prev)
		{
			return false;
		}

		return (grid.IsBorderBlock(cell) ||
			(prev != null && grid.IsBorderBlock(cell.prev, true)));
	}

	/// <summary>
	/// Walks up the prev chain from an empty target through cells that accept or pass elements. At
	/// a head, a generator yields a new element and a free cell tries a flank move. A cell waiting
	/// to receive stops the search. A border or a blocking cell turns the search into a flank
	/// attempt, and a movable, unlocked element is moved down to the target.
	/// </summary>
	MoveElementInfo FindPrevMovableElement(CellModel targetCell)
	{
		MoveElementInfo info = null;
		CellModel currCell = targetCell;
		while (currCell != null && currCell.enable)
		{
			CellModel prevCell = currCell.prev;
			if (prevCell == null)
			{
				// This is a head node.
				if (currCell.HasGenerator())
				{
					ElementModel newElem = _level.GenerateOneElement(currCell);
					if (newElem != null)
					{
						info = new MoveElementInfo(newElem, targetCell, currCell.direction, false);
						info.generatorCell = currCell;
					}
				}
				else if (currCell.isAllowReceive && !waitingUpCellAllowReceiveCells.ContainsKey(currCell))
				{
					info = FindFlankElement(currCell);
				}
				break;
			}

			// Something is already on its way into this cell, so nothing above it may be taken
			// yet.
			if (prevCell.isWaitReceive)
			{
				break;
			}
			var blockMove = isBorderBlockMove(currCell, prevCell);
			if (blockMove)
			{
				if (currCell.isAllowReceive && !waitingUpCellAllowReceiveCells.ContainsKey(currCell))
				{
					info = FindFlankElement(currCell);
				}
				break;
			}

			// Empty or pass-through cells are skipped, unless they are waiting for a reverse move.
			if(prevCell.isAllowReceive || prevCell.isAllowElementPass)
			{
				if(!waitingUpCellAllowReceiveCells.ContainsKey(prevCell))
				{
					currCell = prevCell;
					continue;
				}
			}
			
			if(prevCell.isBlockMove)
			{
				if (currCell.isAllowReceive && !waitingUpCellAllowReceiveCells.ContainsKey(currCell))
				{
					info = FindFlankElement(currCell);
				}
			}
			else if (prevCell.moveable && !prevCell.element.isDead && !prevCell.isDropLocked)
			{
				// The move uses prevCell's direction, the direction of the cell the element
				// leaves.
				info = new MoveElementInfo(prevCell.element, targetCell, prevCell.direction, false);
			}
			
			break;
		}
		return info;
	}

	/// <summary>
	/// Tries each receiving cell going down from the target: first a movable side prev, then a side
	/// slide-in. It returns null as soon as a side prev or the cell itself will be filled by
	/// something else, so the element is not moved sideways needlessly. The move is accepted only
	/// if isFlankInCellValid agrees, and its direction is target minus source.
	/// </summary>
	MoveElementInfo FindFlankElement(CellModel targetCell)
	{
		var checkedCells = new Dictionary<CellModel, bool>();
		CellModel moveableCell = null;
		do{
			// Check sidePrevs, regardless of block
			moveableCell = GetMovableSidePrevCell(targetCell);
			if (moveableCell != null)
			{
				break;
			}

			//Check sidePrevs, simple
			var sidePrevs = targetCell.sidePrevs;
			if(sidePrevs != null)
			{
				for(int i=0; i<sidePrevs.Count; i++)
				{
					var sidePrev = sidePrevs[i];
					if(sidePrev.isBlockMove || grid.IsBorderBlock(targetCell, sidePrev))
					{
						continue;
					}				
					// A side prev that is about to be filled from elsewhere means the flank move
					// would compete with it, so the search gives up.
					if(WillAnyElementMoveTo(sidePrev, sidePrev, checkedCells))
					{
						return null;
					}
				}
			}

			//Check sideMove
			moveableCell = GetSideSlideInCell(targetCell);
			if (moveableCell != null)
			{
				break;
			}

			//Check targetCell
			if(WillAnyElementMoveTo(targetCell, targetCell, checkedCells))
			{
				return null;
			}

			// Moves the candidate target one cell further down the chain. If the loop ends without
			// a find, moveableCell is still null.
			targetCell = targetCell.next;
		}while(targetCell != null &&
			targetCell.isAllowReceive &&
			!waitingUpCellAllowReceiveCells.ContainsKey(targetCell));

		if (moveableCell != null && isFlankInCellValid(targetCell))
		{
			var direction = new Vector2(targetCell.col - moveableCell.col, targetCell.row - moveableCell.row);
			return new MoveElementInfo(moveableCell.element, targetCell, direction, true);
		}
		return null;
	}

	/// <summary>
	/// Walks down from the target. Reaching the chain's end or an occupied cell (isForbidReceive)
	/// means nothing below needs the element, so the move is allowed. If a cell waiting to receive
	/// comes first, the move is allowed only when some element between that cell and the target is
	/// already headed there.
	/// </summary>
	bool isFlankInCellValid(CellModel targetCell)
	{
		CellModel checkedCellWithElem = targetCell.next;
		while(true)
		{
			if(checkedCellWithElem == null || checkedCellWithElem.isForbidReceive)
			{
				return true;
			}
			if(checkedCellWithElem.isWaitReceive)
			{
				break;
			}
			checkedCellWithElem = checkedCellWithElem.next;
		}

		CellModel currChecking = checkedCellWithElem;
		while(true)
		{
			if(currChecking.HasElement(ElementType.None) && 
				currChecking.element.moveInfo.destCell == checkedCellWithElem)
			{
				return true;
			}
			if(currChecking == targetCell)
			{
				break;
			}
			currChecking = currChecking.prev;
		}
		return false;
	}

	/// <summary>
	/// A memoised depth-first search over cells that could feed targetCell. It returns true as soon
	/// as a feeder is waiting to receive, is an enabled unblocked generator, or holds a movable
	/// element allowed to reach the target. Feeders in the same root with lower weight, blocking
	/// cells, reversing cells and elements whose min weight rules them out are dropped, and the
	/// rest are searched further.
	/// </summary>
	bool WillAnyElementMoveTo(CellModel targetCell, CellModel startCell, Dictionary<CellModel, bool> checkedCells, int overFlow = 9999)
	{
		// overFlow only logs an error once the depth passes 9999; the search carries on.
		if(--overFlow < 0)
			Debug.LogError("WillAnyElementMoveToGetWrong!! startCell:" + startCell);
		bool value;
		if(checkedCells.TryGetValue(targetCell, out value))
		{
			return value;
		}

		var neighbors = GetAllPossibleDropOrSlideInCells(targetCell);
		for(int i = neighbors.Count - 1; i >= 0; i--)
		{
			var neighbor = neighbors[i];
			// A cell in the same root chain with lower posWeight is taken to be downstream, so it
			// cannot feed the target.
			if(neighbor.root == targetCell.root && neighbor.posWeight < targetCell.posWeight)
			{
				neighbors.RemoveAt(i);
			}
			else if(neighbor.isBlockMove)
			{
				neighbors.RemoveAt(i);
			}
			else if(neighbor.isWaitReceive)
			{
				checkedCells.Add(targetCell, true);
				return true;
			}
            else if(neighbor.HasGenerator() && neighbor.generatorEnable && !_grid.IsBorderBlock(neighbor))
            {
                checkedCells.Add(targetCell, true);
                return true;
            }
			else if (neighbor.moveable && !neighbor.isDropLocked)
			{
				if(neighbor.Reverse)
				{
					neighbors.RemoveAt(i);
				}
				else
				{
					// GetMinPosWeight returns -1 when it has no limit. A limit below the target's
					// weight rules the element out.
					int weight = neighbor.element.GetMinPosWeight(targetCell);
					if(weight!=-1 && weight < targetCell.posWeight)
					{	
						neighbors.RemoveAt(i);
					}
					else
					{
						checkedCells.Add(targetCell, true);
						return true;
					}
				}
			}
		}

		for(int i = 0; i < neighbors.Count; i ++)
		{
			if(WillAnyElementMoveTo(neighbors[i], startCell, checkedCells, overFlow))
			{
				checkedCells.Add(targetCell, true);
				return true;
			}
		}

		checkedCells.Add(targetCell, false);
		return false;
	}

	/// <summary>
	/// Places a generated element one step behind its generator, or one step behind the last
	/// pending element from the same generator, so new elements line up behind each other. The
	/// model position and, when a previous element exists, the view position are both offset.
	/// </summary>
	Element CreateNewElementView(MoveElementInfo info)
	{
		CellModel generator = info.generatorCell;
		
		// rowOffset holds direction.x and colOffset holds direction.y. The row is shifted by
		// colOffset and the column by rowOffset, so the result is generator minus direction. For
		// example, direction (0, -1) gives row = generator row + 1.
		int rowOffset = (int)info.direction.x;
		int colOffset = (int)info.direction.y;
		
		MoveElementCmd lastCmd = null;
		if (_newElems.ContainsKey(generator))
		{
			List<MoveElementCmd> cmds = _newElems[generator];
			if (cmds.Count > 0)
			{
				lastCmd = cmds[cmds.Count - 1];
			}
		}

		int row = (lastCmd == null ? generator.row : lastCmd.currRow) - colOffset;
		int col = (lastCmd == null ? generator.col : lastCmd.currCol) - rowOffset;
		info.element.SetPosition(row, col);
		
		// The second argument of CreateElement is true when the spawn position is outside the
		// camera viewport.
		bool visible = !GridCamera.current.viewport.IsIn(info.element.row, info.element.col);
		Element element = AssetUtility.CreateElement(info.element, visible);

		if (lastCmd != null)
		{
			Vector3 lastPos = lastCmd.currViewPos;
			element.transform.SetPositionXY(lastPos.x - rowOffset, lastPos.y - colOffset);
		}

		currGridView.AddItem(element);

		return element;
	}

	public List<CellModel> GetBubbleWrappedCells(GridModel grid)
	{
		var cells = new List<CellModel>();
		GridRange range = grid.activeRange;
		for (int r = range.minRow; r <= range.maxRow; r++)
		{
			for (int c = range.minCol; c <= range.maxCol; c++)
			{
				CellModel cell = grid.GetActiveCellAt(r, c);
				if (cell != null && cell.HasBubble)
				{
					cells.Add(cell);
				}
			}
		}
		return cells;
	}

	/// <summary>
	/// Looks in the square of radius 8 around the jar, excluding the jar's own cell. Cells that can
	/// take jam and have no obstacle are preferred. If there are fewer than the spawn count, random
	/// obstacle cells are added; the list is then shuffled and trimmed from the front to the spawn
	/// count. For example, spawn 3 with 1 free cell and 5 obstacle cells adds 2 obstacle cells.
	/// </summary>
	List<CellModel> GetJamJarTargets(CellModel jamJar)
	{
		int size = 8;
		int targetRow = jamJar.row;
		int targetCol = jamJar.col;
		var targetCells = new List<CellModel>();
		var addedCells = new List<CellModel>();
		int minRow = targetRow - size;
		int minCol = targetCol - size;
		int maxRow = targetRow + size;
		int maxCol = targetCol + size;
		for (int r = minRow; r <= maxRow; r++)
		{
			for (int c = minCol; c <= maxCol; c++)
			{
				if (r == targetRow && c == targetCol)
				{
					continue;
				}

				CellModel cell = _grid.GetCellAt(r, c);
				if (cell == null)
				{
					continue;
				}

				if (cell.CanJam)
				{
					if (cell.obstacle == null)
					{
						targetCells.Add(cell);
					}
					else
					{
						addedCells.Add(cell);
					}
				}
			}
		}

		int spawnNum = GameConfig.GetSpawnNumber(ElementType.JamJar);
		while (targetCells.Count < spawnNum)
		{
			if (addedCells.Count == 0)
			{
				break;
			}

			int index = MTRandom.Next() % addedCells.Count;
			targetCells.Add(addedCells[index]);
			addedCells.RemoveAt(index);
		}

		targetCells.ShuffleList();
		while (targetCells.Count > spawnNum)
		{
			targetCells.RemoveAt(0);
		}
		return targetCells;
	}

	CellModel[] GetBubbleNozzleTargets(CellModel nozzleCell)
	{
		int spawnNum = GameConfig.GetSpawnNumber(ElementType.BubbleNozzle);
		CellModel[] cells = GetActiveCells(_grid, CellModel.VerifyBubbleWrapped, true, spawnNum);
		return cells;
	}

	/// <summary>
	/// An element covering several cells is listed once, at the first cell met in row-major order.
	/// </summary>
	public List<CellModel> GetWaitingTriggerCells(ElementType elementType)
	{
		List<CellModel> triggerCells = new List<CellModel>();
		var hasChecked = new HashSet<ElementModel>();
		GridModel grid = this.grid;
		GridRange range = grid.activeRange;
		for (int r = range.minRow; r <= range.maxRow; r++)
		{
			for (int c = range.minCol; c <= range.maxCol; c++)
			{
				CellModel cellModel = grid.GetActiveCellAt(r, c);
				if (cellModel == null || !cellModel.HasElement(ElementType.None))
				{
					continue;
				}
				
				if (cellModel.element.type == elementType &&
					cellModel.element.IsReadyToTrigger() &&
					!hasChecked.Contains(cellModel.element))
				{
					hasChecked.Add(cellModel.element);
					triggerCells.Add(cellModel);
				}
			}
		}
		return triggerCells;
	}

	/// <summary>
	/// Scans the bottom row first, left to right. When randomOrder is set the list is shuffled
	/// before truncation, so amount picks a random subset; for example, amount 2 of 5 matches gives
	/// 2 random cells. Returns null instead of an empty array.
	/// </summary>
	public CellModel[] GetActiveCells(GridModel grid, CellFilter filter = null, bool randomOrder = false, int amount = int.MaxValue)
	{
		List<CellModel> cells = new List<CellModel>();
		
		GridRange range = grid.activeRange;
		int minRow = range.minRow;
		int minCol = range.minCol;
		int maxRow = range.maxRow;
		int maxCol = range.maxCol;
		for (int r = maxRow; r >= minRow; r--)
		{
			for (int c = minCol; c <= maxCol; c++)
			{
				CellModel cell = grid.GetActiveCellAt(r, c);
				if (cell == null)
				{
					continue;
				}

				if (filter == null || (filter != null && filter(cell)))
				{
					cells.Add(cell);
				}
			}
		}
		
		int newSize = Mathf.Min(amount, cells.Count);
		CellModel[] array = new CellModel[newSize];
		if (cells.Count > 0)
		{
			if (randomOrder)
			{
				cells.ShuffleList();
			}
			cells.CopyTo(0, array, 0, newSize);
		}
		
		return array.Length > 0 ? array : null;
	}

	/// <summary>
	/// ElementColor.None matches every color. Cells without an element are skipped. The result is
	/// null, never empty.
	/// </summary>
	public CellModel[] GetActiveCells(
		GridModel grid, 
		ElementType type, 
		ElementColor color = ElementColor.None, 
		bool randomOrder = false, 
		int amount = int.MaxValue)
	{
		List<CellModel> cells = new List<CellModel>();

		GridRange range = grid.activeRange;
		int minRow = range.minRow;
		int minCol = range.minCol;
		int maxRow = range.maxRow;
		int maxCol = range.maxCol;
		for (int r = maxRow; r >= minRow; r--)
		{
			for (int c = minCol; c <= maxCol; c++)
			{
				CellModel cell = grid.GetActiveCellAt(r, c);
				if (cell == null || cell.element == null)
				{
					continue;
				}

                if (cell.element.type != type || (color != ElementColor.None && color != cell.element.color))
				{
					continue;
				}

				cells.Add(cell);
			}
		}
		
		int newSize = Mathf.Min(amount, cells.Count);
		CellModel[] array = new CellModel[newSize];
		if (cells.Count > 0)
		{
			if (randomOrder)
			{
				cells.ShuffleList();
			}
			cells.CopyTo(0, array, 0, newSize);
        }

        return array.Length > 0 ? array : null;
	}

	/// <summary>
	/// Searches the grid view's items for element views of the type whose model position is outside
	/// the active range. Returns their models, or null when there are none.
	/// </summary>
	public ElementModel[] GetUnActiveCells(
		GridModel grid,
		ElementType type,
		ElementColor color = ElementColor.None,
		bool randomOrder = false,
		int amount = int.MaxValue)
	{
		List<ElementModel> elements = new List<ElementModel>();

		GridRange range = grid.activeRange;
		
		foreach (var kvp in currGridView.items) {
			var item = kvp.Key;
			var element = currGridView.items[item] as Element;
			if (element == null) { continue; }
			var elementModel = element.element;
			if (elementModel == null || elementModel.type != type
				|| (color != ElementColor.None && color != elementModel.color)) { continue; }
			if (elementModel.row < range.minRow || elementModel.row > range.maxRow
				|| elementModel.col < range.minCol || elementModel.col > range.maxCol) {
				elements.Add(elementModel);
			}
		}

		int newSize = Mathf.Min(amount, elements.Count);
		ElementModel[] array = new ElementModel[newSize];
		if (elements.Count > 0)
		{
			if (randomOrder)
			{
				elements.ShuffleList();
			}
			elements.CopyTo(0, array, 0, newSize);
		}

		return array.Length > 0 ? array : null;
	}

    /// <summary>
    /// Collects every cell that could move an element into targetCell: its prev when no border
    /// blocks, its side prevs without a border, and the two diagonal cells behind it relative to
    /// its flow direction.
    /// </summary>
    List<CellModel> GetAllPossibleDropOrSlideInCells(CellModel targetCell)
	{
		var cells = new List<CellModel>();

		//Adding prev.
		if(targetCell.prev!=null && !_grid.IsBorderBlock(targetCell) && !_grid.IsBorderBlock(targetCell.prev, true))
		{
			cells.Add(targetCell.prev);
		}
	
		//Adding side prevs.
		var sidePrevs = targetCell.sidePrevs;
		if(sidePrevs!=null)
		{
			for(int i=0; i<sidePrevs.Count; i++)
			{
				if(!_grid.IsBorderBlock(targetCell, sidePrevs[i]))
				{
					cells.Add(sidePrevs[i]);
				}
			}
		}

		//Adding side M prevs.
		int directX = (int)targetCell.direction.x;
		// With direction (0, 0) there is no flow, so no diagonal cells are added.
		int directY = (int)targetCell.direction.y;
		if (directX == 0 && directY == 0)
		{
			return cells;
		}
		else
		{
			CellModel leftPrev = null, rightPrev = null;
			// For a vertical flow the diagonals sit in the row behind the target, one column to
			// each side. For a horizontal flow they sit in the column behind it, one row above and
			// one row below.
			if (directX == 0)
			{
				leftPrev = _grid.GetActiveCellAt(targetCell.row - directY, targetCell.col - 1);
				rightPrev = _grid.GetActiveCellAt(targetCell.row - directY, targetCell.col + 1);
			}
			else
			{
				leftPrev = _grid.GetActiveCellAt(targetCell.row - 1, targetCell.col - directX);
				rightPrev = _grid.GetActiveCellAt(targetCell.row + 1, targetCell.col - directX);
			}

			if (leftPrev != null && targetCell.HasValidDirectionTobeSlideBy(leftPrev) &&
				!_grid.IsBorderBlock(targetCell, leftPrev))
			{
				cells.Add(leftPrev);
			}

			if (rightPrev != null && targetCell.HasValidDirectionTobeSlideBy(rightPrev) &&
				!_grid.IsBorderBlock(targetCell, rightPrev))
			{
				cells.Add(rightPrev);
			}
		}
		return cells;
	}

	/// <summary>
	/// Returns the next cell plus the two diagonal cells ahead of the target in its flow direction,
	/// using the same layout as the feeders but on the forward side.
	/// </summary>
	public List<CellModel> GetNextThreeCells(CellModel targetCell)
	{
		var cells = new List<CellModel>();

		//Adding next cell
		if(targetCell.next != null)
		{
			cells.Add(targetCell.next);
		}
		//Adding side next
		int directX = (int)targetCell.direction.x;
		int directY = (int)targetCell.direction.y;
		if(directX != 0 || directY != 0)
		{
			CellModel leftNext = null, rightNext = null;
			if (directX == 0)
			{
				leftNext = _grid.GetActiveCellAt(targetCell.row + directY, targetCell.col - 1);
				rightNext = _grid.GetActiveCellAt(targetCell.row + directY, targetCell.col + 1);
			}
			else
			{
				leftNext = _grid.GetActiveCellAt(targetCell.row - 1, targetCell.col + directX);
				rightNext = _grid.GetActiveCellAt(targetCell.row + 1, targetCell.col + directX);
			}

			if (leftNext != null)
			{
				cells.Add(leftNext);
			}

			if (rightNext != null)
			{
				cells.Add(rightNext);
			}
		}

		return cells;
	}

	/// <summary>
	/// A slide-in source must be movable and unlocked, and no border may lie between it and the
	/// target. It must not have an empty next cell it could fall straight into, and the target must
	/// accept a slide from its direction.
	/// </summary>
	bool IsSlideInCellValid(CellModel cell, CellModel targetCell)
	{
		if (!cell.moveable || cell.isDropLocked)
		{
			return false;
		}
		if(grid.IsBorderBlock(cell, targetCell))
		{
			return false;
		}
		
		//加强限制
		if(cell.next !=null && cell.next.isEmpty && !grid.IsBorderBlock(cell, cell.next))
		{
			// An element that can still fall straight down is left to fall instead of sliding
			// sideways.
			return false;
		}

		if (!targetCell.HasValidDirectionTobeSlideBy(cell))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Finds the two diagonal cells behind the target and filters them. With force set, reversing
	/// cells and min-weight limits are ignored; GetBubbleTargetChains uses that.
	/// </summary>
	List<CellModel> GetAllSideSlideInCells(CellModel targetCell, bool force = false)
	{
		var cells = new List<CellModel>(2);

		int directX = (int)targetCell.direction.x;
		int directY = (int)targetCell.direction.y;
		CellModel leftCell = null, rightCell = null;
		if (directX == 0)
		{
			leftCell = _grid.GetCellAt(targetCell.row - directY, targetCell.col - 1);
			rightCell = _grid.GetCellAt(targetCell.row - directY, targetCell.col + 1);
		}
		else
		{
			leftCell = _grid.GetCellAt(targetCell.row - 1, targetCell.col - directX);
			rightCell = _grid.GetCellAt(targetCell.row + 1, targetCell.col - directX);
		}

		//有一个包含在level里面，另一个不包含，剔除不包含的那一个
		GridModel level = LevelController.Current.level.currentGrid;
		var centerInLevel = level.IsActiveCell(targetCell);
		var leftInLevel = leftCell != null && level.IsActiveCell(leftCell);
		var rightInLevel = rightCell != null && level.IsActiveCell(rightCell);
		// When only one of the two diagonals is in the level, the one whose in-level state differs
		// from the target's is dropped. For example, with the target and left side in the level
		// and the right side out, the right side is dropped.
		if (leftInLevel ^ rightInLevel)
		{
			if (leftInLevel != centerInLevel)
				leftCell = null;
			else 
				rightCell = null;
		}

		if (leftCell != null && !IsSlideInCellValid(leftCell, targetCell))
		{
			leftCell = null;
		}

		if (rightCell != null && !IsSlideInCellValid(rightCell, targetCell))
		{
			rightCell = null;
		}

		if (!force)
		{
			if (leftCell != null && leftCell.Reverse)
				leftCell = null;
			if (rightCell != null && rightCell.Reverse)
				rightCell = null;
			if(leftCell != null)
            {
				int weight = leftCell.element.GetMinPosWeight(targetCell);
				if(weight!=-1 && weight < targetCell.posWeight)
				{	
					leftCell = null;
				}
			}
			if(rightCell != null)
			{
				int weight = rightCell.element.GetMinPosWeight(targetCell);
				if(weight!=-1 && weight < targetCell.posWeight)
				{	
					rightCell = null;
				}
			}
		}

		if (leftCell != null)
		{
			cells.Add(leftCell);
		}

		if (rightCell != null)
		{
			cells.Add(rightCell);
		}

		return cells;
	}

	/// <summary>
	/// Keeps the side prevs that are movable, unlocked, not reversing, not separated by a border,
	/// and whose element's min weight does not rule out the target.
	/// </summary>
	List<CellModel> GetValidSidePrevs(CellModel targetCell)
	{
		var cells = new List<CellModel>();

		if (targetCell.sidePrevs != null)
		{

			for (int i = 0; i < targetCell.sidePrevs.Count; i++)
			{
				var sidePrev = targetCell.sidePrevs[i];
				if (!sidePrev.moveable || grid.IsBorderBlock(targetCell, sidePrev) || sidePrev.isDropLocked)
				{
					continue;
				}

				if(sidePrev.Reverse)
				{
					continue;
				}
				int weight = sidePrev.element.GetMinPosWeight(targetCell);
				if(weight!=-1 && weight < targetCell.posWeight)
				{	
					continue;
				}

				cells.Add (sidePrev);
			}
		}
		
		return cells;
	}

	CellModel GetMovableSidePrevCell(CellModel targetCell)
	{
		var cells = GetValidSidePrevs(targetCell);

		if (cells.Count > 0)
		{
			if (cells.Count > 1)
			{
				// Only the first two valid cells can be chosen, each with even odds.
				return UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f ? cells[0] : cells[1];
			}
			else
			{
				return cells[0];
			}
		}

		return null;
	}

	CellModel GetSideSlideInCell(CellModel targetCell)
	{
		var cells = GetAllSideSlideInCells(targetCell);

		if (cells.Count == 2)
		{
			return UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f ? cells[0] : cells[1];
		}
		else if (cells.Count == 1)
		{
			return cells[0];
		}

		return null;
	}

	/// <summary>
	/// Maps each target cell to the bubble cell that moves into it, then builds chains from those
	/// mappings. Bubbles whose prev is movable go first. Then bubbles with exactly one free side
	/// take it, and bubbles with none are dropped. Bubbles with two sides go last and prefer the
	/// side with fewer competing bubbles.
	/// </summary>
	List<List<CellModel>> GetBubbleTargetChains(List<CellModel> bubbleCells)
	{
		var targetCellDict = new Dictionary<CellModel, CellModel>();
		var theOtherSideDict = new Dictionary<CellModel, List<CellModel>>();
		var theOtherSideCountDict = new Dictionary<CellModel, int>();
		// Bubbles with valid prev goes first.
		for (int i = bubbleCells.Count - 1; i >= 0; i--)
		{
			// The bubble moves into its prev, so prev becomes the target key.
			CellModel cell = bubbleCells[i];
			CellModel prev = cell.prev;
			if (prev != null && prev.moveable)
			{
				targetCellDict.Add(prev, cell);
				bubbleCells.RemoveAt(i);
			}
		}
		
		// Let bubbles with one side go next.
		for (int i = bubbleCells.Count - 1; i >= 0; i--)
		{
			CellModel bubbleCell = bubbleCells[i];
			var validSides = GetAllSideSlideInCells(bubbleCell, true);
			for (int j = validSides.Count - 1; j >= 0; j--)
			{
				// Not-box-sides has been moved by bubbles with valid prev.
				if (targetCellDict.ContainsKey(validSides[j]))
				{
					validSides.RemoveAt(j);
				}
			}

			if (validSides.Count == 2)
			{
				theOtherSideDict.Add(bubbleCell, validSides);
				for (int j = validSides.Count - 1; j >= 0; j--)
				{
					// Counts how many two-sided bubbles could use each side. A side already given
					// to a one-sided bubble is held at 0, so the count never grows again.
					if (theOtherSideCountDict.ContainsKey(validSides[j]))
					{
						if (theOtherSideCountDict[validSides[j]] > 0)
						{
							theOtherSideCountDict[validSides[j]]++;
						}
					}
					else
					{
						theOtherSideCountDict.Add(validSides[j], 1);
					}
				}
			}
			else
			{	
				if (validSides.Count == 1)
				{
					targetCellDict.Add(validSides[0], bubbleCell);
					if (theOtherSideCountDict.ContainsKey(validSides[0]))
					{
						theOtherSideCountDict[validSides[0]] = 0;
					}
				}
	
				bubbleCells.RemoveAt(i);
			}
		}

		// Let bubbles with two sides go next.
		for (int i = bubbleCells.Count - 1; i >= 0; i--)
		{
			CellModel cell = bubbleCells[i];
			List<CellModel> validSides = theOtherSideDict[cell];
			int side1Count = theOtherSideCountDict[validSides[0]];
			int side2Count = theOtherSideCountDict[validSides[1]];
			// Both sides are already taken, so this bubble stays where it is.
			if (side1Count + side2Count == 0)
			{
				continue;
			}

			// Prefers the side with fewer competitors, as long as that count is above zero. For
			// example, counts 1 and 2 pick side 0; counts 0 and 2 pick side 1, because side 0 is
			// taken; equal counts are decided by a coin flip.
			int minorSide = -1;
			if (side1Count < side2Count)
			{
				minorSide = side1Count > 0 ? 0 : 1;
			}
			else if (side2Count < side1Count)
			{
				minorSide = side2Count > 0 ? 1 : 0;
			}
			else
			{
				minorSide = UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f ? 0 : 1;
			}

			if (minorSide == 0)
			{
				targetCellDict.Add(validSides[0], cell);
				theOtherSideCountDict[validSides[0]] = 0;
				theOtherSideCountDict[validSides[1]] = Mathf.Max(0, side2Count - 1);
			}
			else
			{
				targetCellDict.Add(validSides[1], cell);
				theOtherSideCountDict[validSides[1]] = 0;
				theOtherSideCountDict[validSides[0]] = Mathf.Max(0, side1Count - 1);
			}
		}

		// Each chain starts at a target cell without a bubble and follows the mapping from cell to
		// bubble until the mapping runs out.
		var chains = new List<List<CellModel>>();
		foreach (var kvp in targetCellDict)
        {
            CellModel targetCell = kvp.Key;
			if(targetCell.HasBubble)
			{
				continue;
			}
			var chain = new List<CellModel>();
			chain.Add(targetCell);

			CellModel current = targetCell;
			while (targetCellDict.ContainsKey(current))
			{
				current = targetCellDict[current];
				chain.Add(current);
			}
			chains.Add(chain);
		}
		return chains;
	}

	#region ==== Score ====

	/// <summary>
	/// Incremented once per match in EliminateMatches, multiplied into that match's score and reset
	/// to 0 in EndRound.
	/// </summary>
	int _matchCount = 0;
	int _scoreCount = 0;

	public int matchCount
	{
		get {
			return _matchCount;
		}
	}

	/// <summary>
	/// Scores of zero or less are ignored. Positive scores go to both the internal total and the
	/// top bar.
	/// </summary>
	public void AddScore(int score)
	{
		if (score > 0)
		{
			_scoreCount += score;
			LevelTopBar.Current.AddScore(score);
		}
	}
	
	#endregion // Score
	
	/// <summary>
	/// Collects the active cells in the square of radius distance that pass the filter, leaving out
	/// the centre unless includeSelf is set. If amount is above zero and more cells are found, a
	/// random subset of that size is returned.
	/// </summary>
	public List<CellModel> GetAdjacentCells(int row, int col, int distance = 1, int amount = 0, CellFilter filter = null, bool includeSelf = false)
	{
		var cells = new List<CellModel>();

		int minRow = row - distance;
		int maxRow = row + distance;
		int minCol = col - distance;
		int maxCol = col + distance;

		for (int r = minRow; r <= maxRow; r++)
		{
			for (int c = minCol; c <= maxCol; c++)
			{
				if (r == row && c == col && !includeSelf)
				{
					continue;
				}

				CellModel cell = _grid.GetActiveCellAt(r, c);
				if (cell == null)
				{
					continue;
				}

				if (filter == null || (filter != null && filter(cell)))
				{
					cells.Add(cell);
				}
			}
		}

		if (amount > 0 && cells.Count > amount)
		{
			cells.ShuffleList();
			var targetCells = new List<CellModel>(amount);
			for (int i = 0; i < amount; i++)
			{
				targetCells.Add(cells[i]);
			}
			return targetCells;
		}
		else
		{
			return cells;
		}
	}

	/// <summary>
	/// Counts showedColor over the active range, skipping None, elimination-locked elements and
	/// excepted colors. Only a strictly greater count replaces the leader, so a tie goes to
	/// whichever color the dictionary enumerates first. Returns None when nothing was counted.
	/// </summary>
	public ElementColor GetMajorColor(List<ElementColor> exceptColors = null)
	{
		var colorCountMap = new Dictionary<ElementColor, int>();

		int minRow = _grid.activeRange.minRow;
		int maxRow = _grid.activeRange.maxRow;
		int minCol = _grid.activeRange.minCol;
		int maxCol = _grid.activeRange.maxCol;
		for (int i = minRow; i <= maxRow; i++)
		{
			for (int j = minCol; j <= maxCol; j++)
			{
				CellModel cell = _grid.GetCellAt(i, j);
				if (cell == null)
				{
					continue;
				}

				ElementColor color = cell.showedColor;
				if (color == ElementColor.None || cell.element.isElimLocked)
				{
					continue;
				}

				if (exceptColors != null && exceptColors.Contains(color))
				{
					continue;
				}

				if (colorCountMap.ContainsKey(color))
				{
					colorCountMap[color]++;
				}
				else
				{
					colorCountMap.Add(color, 1);
				}
			}
		}

		var majorColor = ElementColor.None;
		int maxCount = 0;
		foreach (var kvp in colorCountMap)
		{
			ElementColor color = kvp.Key;
			if (colorCountMap[color] > maxCount)
			{
				majorColor = color;
				maxCount = colorCountMap[color];
			}
		}

		return majorColor;
	}
	
	/// <summary>
	/// Appends to the list it is given, or to a new one. A None color returns the list unchanged. A
	/// cell qualifies when bombs can clear it, its showed color matches, and its element is not
	/// locked.
	/// </summary>
	public List<ElementModel> GetColorBombTargets(ElementColor targetColor, List<ElementModel> targets = null)
	{
		if (targets == null)
		{
			targets = new List<ElementModel>();
		}

		if (targetColor == ElementColor.None)
		{
			return targets;
		}

		int minRow = _grid.activeRange.minRow;
		int maxRow = _grid.activeRange.maxRow;
		int minCol = _grid.activeRange.minCol;
		int maxCol = _grid.activeRange.maxCol;
		for (int r = minRow; r <= maxRow; r++)
		{
			for (int c = minCol; c <= maxCol; c++)
			{
				CellModel cell = _grid.GetCellAt(r, c);
				if (cell == null || !cell.isElimByBomb || cell.showedColor != targetColor || 
                    cell.element.isElimLocked)
				{
					continue;
				}

				targets.Add(cell.element);
			}
		}

		return targets;
	}
	
	/// <summary>
	/// The new element takes over the old one's moving flag, elimination locker, min position
	/// weights and position, then goes into the cell. A moving old element is linked to its
	/// replacement, and the new element copies its move info. Views are destroyed or created as the
	/// flags ask. Always returns true.
	/// </summary>
	public bool ReplaceElement(ElementModel oldElem, ElementModel newElem, bool destoryOld = true, bool createNew = true)
	{
		CellModel cellModel = _grid.GetCellAt(oldElem.row, oldElem.col);
		newElem.isMoving = oldElem.isMoving;
		newElem.elimLocker = oldElem.elimLocker;
		newElem.SwapMinPosWeights(oldElem);
		newElem.SetPosition(oldElem.row, oldElem.col);
		cellModel.element = newElem;

		if (oldElem.isMoving)
		{
			oldElem.alternateElement = newElem;
			newElem.moveInfo.Clone(oldElem.moveInfo);
			Debug.LogFormat("Engine::ReplaceElement: The moving element({0}, {1}) has been replaced!", 
				oldElem.row, oldElem.col);
		}

		if (destoryOld)
		{
			Element oldView = currGridView.GetElement(oldElem);
			currGridView.DestroyItem(oldView);
		}

		if (createNew)
		{
			Element newView = AssetUtility.CreateElement(newElem, !GridCamera.current.viewport.IsIn(newElem.row, newElem.col));
			currGridView.AddItem(newView);
		}
		return true;
	}

	/// <summary>
	/// Steady borders are skipped. Any other border loses one hp and is removed from the grid once
	/// CanRemove is true. The break command is queued in both cases.
	/// </summary>
	public bool EliminateBorder(BorderModel border)
	{
		if (border == null || border.IsSteady)
		{
			return false;
		}

		border.Hp--;
		if(border.CanRemove)
		{
			grid.RemoveBorder(border.key1, border.key2);
		}
		_commander.AddCommand(new ElimBorderCmd(border));
		return true;
	}
	
	/// <summary>
	/// Clears one cell in layers: first jam spread, then the obstacle, then either the element or
	/// the bare addition. Match, bomb and color-bomb flags decide which layers respond. Scores are
	/// added as they are earned, and the returned value is this call's total. Neighbours that react
	/// to this elimination are queued in _sideElimCells but not cleared here.
	/// </summary>
	public int EliminateCell(object fromObj, CellModel cell, CellModel jamSourceCell, bool formComplex = false, bool isByMatch = false, bool isByBomb = false, bool isByColorBomb = false, bool isComplexCell = false, int damage = 1, bool isSideElimByBomb = false)
	{
		if (cell == null)
		{
			Debug.LogWarning("Engine::EliminateCell: Cell must not be null.");
			return 0;
		}

		int score = 0;
		int addScore = 0;

		// Jam spreads to this cell either for a match, or when the cell holds an uncovered Bomb
		// element.
		if (jamSourceCell != null && jamSourceCell.hasJam)
		{
			if (isByMatch || (!cell.HasObstacle() && cell.HasElement (ElementType.None) && cell.element.type == ElementType.Bomb))
			{
				SprawlJam(cell, 0);
			}
		}

		if (cell.HasObstacle())
		{
			ObstacleModel obstacle = cell.obstacle;
			// A match reaches the obstacle only when the obstacle allows it, and so does a bomb.
			if (!isByMatch || obstacle.isElimByMatchElimDown)
			{
				if(!isByBomb || obstacle.isElimByBomb)
				{
					// damage is passed by reference, so the obstacle uses up part or all of the
					// hit before the element is considered.
					addScore = BreakObstacle(cell, obstacle, ref damage);

					// An element that is collected through its obstacle is cleared with its full
					// hp once the obstacle dies.
					if (obstacle.isDead &&
						cell.HasElement (ElementType.None) &&
					    cell.element.isCollectionByObstacle) {
						addScore += EliminateElement (cell.element, formComplex, true, isByBomb || isByColorBomb, cell.element.hp);
					}

					AddScore(addScore);
					score += addScore;
				}
			}

			// A pass-through obstacle, or a color bomb hitting a complex element, lets the hit go
			// on to the element. Otherwise a complex MagicMirror element is marked notElim, and
			// any other element is spared once damage is used up.
			if (!obstacle.isPassElim && !(isByColorBomb && cell.HasComplexElement()))
			{
				if (cell.HasElement(ElementType.None) && cell.element.isComplex && cell.element.color == ElementColor.MagicMirror)
				{
					cell.element.notElim = true;
				}
				else if (damage <= 0)
				{
					return score;
				}
			}
		}

		if (cell.HasElement(ElementType.None))
		{
			ElementModel element = cell.element;
			// A locked element protects itself. Only its addition can still be crushed.
			if(element.isElimLocked)
			{
				if(cell.HasAddition())
				{
					if(!isByBomb || cell.addition.isElimByBomb)
					{
						addScore = CrushAddition(cell.addition);
						AddScore(addScore);
						score += addScore;
					}
				}
				return score;
			}

			if (element.isSideElimByMatch || element.isSideElimByPoint)
			{
				GamePlayTracker.Instance.TrackSideEliminate(element.position.row, element.position.col);
			}
			else
			{
				GamePlayTracker.Instance.TrackEliminate(element.position.row, element.position.col);
			}

			bool realEliminated = false;
			
			if(!isByBomb || element.isElimByBomb)
			{
				if (element is MultiColorBombModel)
				{
					addScore = ElimMultiColorBomb(fromObj, cell, element as MultiColorBombModel, isByBomb);
				}
				else
				{
					addScore = EliminateElement(element, formComplex, true, isByBomb || isByColorBomb, damage);	
				}

				if (element.isDead)
				{
                    if (element.isBomb ||element.isFish)
					    LevelController.Current.levelLog.MarkRoundBombExplode();
				}

				// A square bomb counts as eliminated even when it survives the hit.
				realEliminated = element.isDead || element.isSquareBomb;
				// For matches the score is not added here, except for a fly mob that died.
				if (!isByMatch || (element.isFlyMob && realEliminated))
				{
					AddScore(addScore);
					score += addScore;
				}
			}

			if (realEliminated)
			{
				if(cell.HasAddition() && cell.addition.isElimOnUpDead)
				{
					if(element.isMatchElement || (element.isSideElimByMatch && cell.addition.isElimBySideElimUp))
					{
						addScore = CrushAddition(cell.addition);
						AddScore(addScore);
						score += addScore;
					}
				}

				if (element.type == ElementType.HoneyJar)
				{
					_commander.AddCommand(new SplashHoneyCmd(element));
				}
				else if(element.type == ElementType.CottonCandy)
				{
					_round.isCottonEliminated = true;
				}
				else if (element.type == ElementType.Candy)
				{
					// A cleared Candy is swapped for the element GenerateCandyElement produces for
					// its subType, and the new view plays the bomb animation.
					ElementModel newE = _level.GenerateCandyElement(element.subType);
					bool replaced = ReplaceElement(element, newE);
					if (replaced)
					{
						if (newE.type == ElementType.Bomb)
						{
							LevelController.Current.levelLog.bombCreated++;
						}
						CellModel cellModel = _grid.GetCellAt(element.row, element.col);
						Element elementView = currGridView.GetElement(cellModel.element);
						elementView.ShowBombAnim();
					}
					else
					{
						element.willElimGift = true;
					}
				}
				// The add-step effect flies to the move counter, and a DelayCmd for the flight
				// time keeps the round open until it lands.
				if(!LevelController.Current.isWinningPlayed && element.type == ElementType.AddStep)
				{
					GameObject addStepView = AssetUtility.InstantiatePrefab("Effects/Particle/addStep_cakeCandle/addStep_cakeCandle");
					addStepView.transform.position = new Vector3(cell.col, cell.row, 0);
					float flyTime = EffectController.Current.ItemFlyToStepByAnimCurve(addStepView, element);
					commander.AddCommand(new DelayCmd(), flyTime);
				}
				// Clearing cotton candy or waffle on a road node lets the fairy check its road.
				if (element.isCottonCandy || element.isWaffle)
				{
					if(cell.HasRoadNode())
					{
						CheckFairy();
					}
				}

                if (jamSourceCell != null && jamSourceCell.hasJam && element.isMatchElement && !cell.hasJam) {
					SprawlJam(cell, 0);
				}

				// During play, red or green jelly, bombs and fish send an energy effect to the
				// red-green power prop. A DelayCmd for the flight time keeps the round open until
				// it arrives.
				if(_level.redGreenPowerEnable && !LevelController.Current.isWinningPlayed)
				{
					if(element.isJelly || element.isBomb || element.isFish)
					{
						if(element.color == ElementColor.Red || element.color == ElementColor.Green)
						{
							Element elementView = LevelController.Current.currGridView.GetElement(element);
							string path = "Effects/Particle/color_Christmas/fly_colorNengliang" + element.color.ToString().ToUpper ();
							GameObject flyView = AssetUtility.InstantiatePrefab(path);
							if(flyView != null && elementView != null)
							{
								flyView.transform.position = elementView.transform.position;
								flyView.transform.localScale = Vector3.one;
								Vector2 targetOffset = RedGreenPowerProp.Current.transform.position - flyView.transform.position;
								float flyTime = UnityEngine.Random.Range(0.5f, 1.0f);
								AnimCurveInfo curveInfo = new AnimCurveInfo(flyView, targetOffset.x, targetOffset.y, 0, 0, flyTime, false);
								ModelBinder.OnPropChanged(ModelPropKey.OnElimRedOrGreenElement.ToString(), 1);
								curveInfo.endCallBack = delegate{
									EventManager.ExecuteEvent<TutorTriggerType, TutorTriggerSubType>
									(TTEvent.OnSetTutorTriggerData.ToString(), TutorTriggerType.OnCollect, TutorTriggerSubType.RedGreenPower);
									ObjectPool.PoolDestroy(flyView, 0.3f);
									EffectController.Current.PlayEffect("Effects/Particle/color_Christmas/color_Negliangdao", 
										RedGreenPowerProp.Current.transform.position, 2.0f);
									ModelBinder.OnPropChanged(ModelPropKey.OnRedOrGreenFlyToPower.ToString(), 1f);
								};
								string[] curves = new string[]{"RedGreenCollectA",
								"RedGreenCollectB", "RedGreenCollectC"};
								AnimCurveManager.Current.CurveFlyTo(curveInfo, curves[UnityEngine.Random.Range(0, 3)]);
								commander.AddCommand(new DelayCmd(), flyTime);
							}
							else
							{
								UnityEngine.Object.Destroy(elementView);
								UnityEngine.Object.Destroy(flyView);
							}
						}
					}
				}

				// A diamond box delays refilling of its cell for 0.64 s and adds one diamond to
				// the level award.
				if(element.type == ElementType.DiamondBox)
				{
					SetCellRecvDelayTime(element.position.row, element.position.col, 0.64f);
					GameManager.Instance.User.levelAwardDiamonds ++;
					Element elementView = currGridView.GetElement(element);
					EffectController.PlaySpineAnim("Effects/Spine/spineDiamond", elementView.transform.position, "up", 2.5f);
					EventManager.ExecuteEvent<TutorTriggerType, TutorTriggerSubType>
								(TTEvent.OnSetTutorTriggerData.ToString(), TutorTriggerType.OnTrigger, TutorTriggerSubType.DiamondBox);
				}
			}

			// A cleared match element can set off its four neighbours. Bomb-caused side hits use
			// isSideElimByPointFromBomb. Otherwise matches use isSideElimByMatch, and non-match
			// clears use isSideElimByPoint.
			if (element.isMatchElement)
			{
				if (!isByBomb || element.isElimByBomb)
				{
					foreach (var dir in SIDE_DIRECTIONS)
					{
						int rowOffset = (int)dir.y;
						int colOffset = (int)dir.x;
						CellModel sideCell = _grid.GetActiveCellAt(cell.row + rowOffset, cell.col + colOffset);
						if (sideCell != null)
						{
							bool shouldEliminateSide = false;
							if(isSideElimByBomb)
							{
								shouldEliminateSide = sideCell.isSideElimByPointFromBomb;
							}
							else
							{
							   	shouldEliminateSide =
									(!isByMatch && sideCell.isSideElimByPoint) ||
                                (isByMatch && sideCell.isSideElimByMatch);
							}
							// A multi-color bomb neighbour reacts only to a match or an
							// ElimColorCmd, and only when TryElimColor accepts this element's
							// color.
							if(shouldEliminateSide  && sideCell.HasElement(ElementType.MultiColorBomb))
							{
								if(!isByMatch && !(fromObj is ElimColorCmd))
								{
									shouldEliminateSide = false;
								}else{
									shouldEliminateSide = (sideCell.element as MultiColorBombModel).TryElimColor(fromObj, element.color);
								}
							}
							// Cells already listed, and the cells of the match being handled, are
							// never added as side cells.
							if(shouldEliminateSide && (!_sideElimCells.Contains(sideCell) && !_currCheckMatchCells.Contains(sideCell)))
							{
								_sideElimCells.Add(sideCell);
							}
						}
					}
				}
			}

			return score;
		}
		else if (cell.HasAddition())
		{
			if(!isByBomb || cell.addition.isElimByBomb)
			{
				addScore = CrushAddition(cell.addition);
				AddScore(addScore);
				score += addScore;
			}
		}

		return score;
	}

	/// <summary>
	/// Holds the cells of the match being handled only while its MatchCmd is created and queued.
	/// </summary>
	HashSet<CellModel> _currCheckMatchCells = new HashSet<CellModel>();
	/// <summary>
	/// EliminateCell can append new side cells while the loop runs, and Count is read on every
	/// pass, so those cells are cleared in the same flush. Each cleared cell gets a 0.234 s refill
	/// delay.
	/// </summary>
	public void StartSideEliminate()
	{
		ModelBinder.OnPropChanged("OnStartSideEliminate", _sideElimCells);
		if(_sideElimCells.Count > 0)
		{
			LevelController.Current.levelLog.MarkRoundEffective();
		}

		for (int i = 0; i < _sideElimCells.Count; i++)
		{
			CellModel cell = _sideElimCells[i];
			ElementColor scoreColor = cell.showedColor;
			int score = EliminateCell(null, cell, null);
			SetCellRecvDelayTime(cell, 0.234f);
			EffectController.Current.ShowElimScore(cell.row, cell.col, score, scoreColor);
		}
		_sideElimCells.Clear();
	}

	public void SetCellRecvDelayTime(int row, int col, float delayTime)
	{
		CellModel cell = _grid.GetCellAt(row, col);
		if (cell != null)
		{
			SetCellRecvDelayTime(cell, delayTime);
		}
	}

	/// <summary>
	/// Applies only to cells that are empty or hold a moving element, that are marked
	/// isForbidReceive, and that have no obstacle.
	/// </summary>
	public void SetCellRecvDelayTime(CellModel cell, float delayTime)
	{
		if (cell.HasElement(ElementType.None) && !cell.element.isMoving)
		{
			return;
		}

		if (!cell.isForbidReceive || cell.HasObstacle())
		{
			return;
		}

		_commander.SetCellRecvDelayTime(cell, delayTime);
	}

	/// <summary>
	/// Uses the same guards as SetCellRecvDelayTime, but opens the cell for receiving at once.
	/// </summary>
	public void SetCellAllowReceive(CellModel cell)
	{
		if (cell.HasElement(ElementType.None) && !cell.element.isMoving)
		{
			return;
		}

		if (!cell.isForbidReceive || cell.HasObstacle())
		{
			return;
		}

		cell.AllowToReceive();
	}

	List<CellModel> _sideElimCells = new List<CellModel>();

	/// <summary>
	/// Maps an eliminated element to the element that should appear in its place later.
	/// GetDelayBornElement removes the entry when it reads it, and adding a second entry for the
	/// same key throws.
	/// </summary>
	Dictionary<ElementModel, ElementModel> _delayBornElems = new Dictionary<ElementModel, ElementModel>();

	public void AddDelayBornElement(ElementModel elimElement, ElementModel bornElement)
	{
		_delayBornElems.Add(elimElement, bornElement);
	}

	public ElementModel GetDelayBornElement(ElementModel element)
	{
		ElementModel bornElement = null;
		if (_delayBornElems.ContainsKey(element))
		{
			bornElement = _delayBornElems[element];
			_delayBornElems.Remove(element);
		}
		
		return bornElement;
	}

	/// <summary>
	/// Returns every cell of the matches, each cell once, in first-seen order.
	/// </summary>
	private CellModel[] GetCellsFromMatchModels(List<MatchModel> matchModels)
	{
		List<CellModel> targetCells = new List<CellModel>();
		for (int i = 0, iMax = matchModels.Count; i < iMax; i++)
		{
			for (int j = 0, jMax = matchModels[i].cells.Count; j < jMax; j++)
			{
				CellModel cell = matchModels[i].cells[j];
				if (!targetCells.Contains(cell))
				{
					targetCells.Add(cell);
				}
			}
		}

		return targetCells.ToArray();
	}

	/// <summary>
	/// Dispatches on swap type. A plain swap clears the matches stored in the pair. Combo swaps
	/// clear both cells and queue one combined command, with the color-bomb or fish cell passed
	/// first. Dye types only log a warning.
	/// </summary>
	private void EliminateSwap(SwapablePair pair)
	{
		switch (pair.type)
		{
		case SwapType.Normal:
			var matchInfos = new List<MatchInfo>();
			if(pair.activeMatchInfo!=null)
			{
				matchInfos.Add(pair.activeMatchInfo);
			}
			if(pair.passiveMatchInfo!=null)
			{
				matchInfos.Add(pair.passiveMatchInfo);
			}
			QuabeRex.ModelBinder.OnPropChanged("OnSwitchMatch", matchInfos);

			EliminateMatches(matchInfos);
			break;
		
		case SwapType.Color:
		case SwapType.Color_Fish:
		case SwapType.Color_Striped:
		case SwapType.Color_Square:
			LevelController.Current.levelLog.MarkTriggerColorCount(1);
			if (pair.activeCell.element.isColorBomb)
			{
				EliminateColorAndOther(pair.activeCell, pair.passiveCell);
			}
			else
			{
				EliminateColorAndOther(pair.passiveCell, pair.activeCell);
			}
			break;
		
		case SwapType.Color_Color:
			EliminateColorAndColor(pair.passiveCell, pair.activeCell);
			LevelController.Current.levelLog.MarkColorSwapColor();
			LevelController.Current.levelLog.MarkTriggerColorCount(2);
			GameManager.Instance.User.Quest.Add (QuestIllustrationEnum.color_color, 1);
			break;
		
		case SwapType.Striped_Striped:
			EliminateStripedAndStriped(pair.passiveCell, pair.activeCell);
			GameManager.Instance.User.Quest.Add (QuestIllustrationEnum.strip_strip, 1);
			break;
		
		case SwapType.Square_Striped:
			EliminateSquareAndStriped(pair.passiveCell, pair.activeCell);
			GameManager.Instance.User.Quest.Add (QuestIllustrationEnum.strip_square, 1);
			break;
		
		case SwapType.Square_Square:
			EliminateSquareAndSquare(pair.passiveCell, pair.activeCell);
			GameManager.Instance.User.Quest.Add (QuestIllustrationEnum.square_square, 1);
			break;

		case SwapType.Striped_Fish:
		case SwapType.Square_Fish:
		case SwapType.Fish_Fish:
			if (pair.passiveCell.element.isFish)
			{
				EliminateFishAndOther(pair.passiveCell, pair.activeCell);
			}
			else
			{
				EliminateFishAndOther(pair.activeCell, pair.passiveCell);
			}
			break;

		case SwapType.Dye:
		case SwapType.Dye_Fish:
		case SwapType.Dye_Striped:
		case SwapType.Dye_Square:
		case SwapType.Dye_Color:
		case SwapType.Dye_Dye:
			Debug.LogWarningFormat("Engine::EliminateSwap: The SwapType.{0} is not supported yet!", pair.type);
			break;
		}
	}

	/// <summary>
	/// Each match scores its base value for its size, multiplied by the round's match count. For
	/// example, the second match of a round with 4 cells scores baseElim4 * 2. The first match
	/// plays a sound chosen by its first element; later ones play a rising combo sound. Side
	/// eliminations and shakes are flushed after all matches are queued.
	/// </summary>
	void EliminateMatches(List<MatchInfo> matchInfos)
	{
		for (int iInfo = 0, jInfo = matchInfos.Count; iInfo < jInfo; iInfo++)
		{
			MatchInfo matchInfo = matchInfos[iInfo];

			_matchCount++;
			Combo.elimCount ++;

			int score = 0;
			
			// Matches of fewer than 3 cells keep a score of 0.
			int numCells = matchInfo.matchCells.Count;
			if (numCells == 3)
			{
				score = CommonConfig.baseElim3;
			}
			else if (numCells == 4)
			{
				score = CommonConfig.baseElim4;
			}
			else if (numCells == 5)
			{
				score = CommonConfig.baseElim5;
			}
			else if (numCells == 6)
			{
				score = CommonConfig.baseElim6;
			}
			else if (numCells >= 7)
			{
				score = CommonConfig.baseElim7;
			}

			score *= _matchCount;
			AddScore(score);

			if(_matchCount == 1 && numCells >= 1)
			{
				if(matchInfo.matchCells[0].element.color == ElementColor.Popcorn)
				{
					SoundManager.Instance.ElimPopcorn();
				}else{
					switch(matchInfo.matchCells[0].element.type)
					{
						case ElementType.CupCake:
							SoundManager.Instance.ElimWaffle();
							break;
						case ElementType.Waffle:
							SoundManager.Instance.ElimCupCake();
							break;
						case ElementType.HoneyJar:
							SoundManager.Instance.BreakHoneyJar();
							break;
						default:
							SoundManager.Instance.ElimElement(1,0);
							break;
					}
				}
			}else if(_matchCount >= 2){
				// The combo sound index is clamped to 2 through 12.
				SoundManager.Instance.ElimElement(Mathf.Clamp(_matchCount,2,12),0);
			}
			
			for (int jSide = 0; jSide < matchInfo.matchCells.Count; jSide++)
			{
				_currCheckMatchCells.Add(matchInfo.matchCells[jSide]);
				TryAddSideShake(matchInfo.matchCells[jSide].pos);
			}
			
			_commander.AddCommand(new MatchCmd(matchInfo, score));
			
			_currCheckMatchCells.Clear();
		}

		StartSideEliminate();
		StartSideShake();
	}
	
	/// <summary>
	/// Both elements are captured before EliminateCell, which can replace a cell's element.
	/// formComplex stops EliminateElement from queuing each cell's own command, except for candy,
	/// so the combined color command handles the effect.
	/// </summary>
	void EliminateColorAndOther(CellModel colorCell, CellModel otherCell)
	{
		CellModel jamSourceCell = hasJamInCells(colorCell, otherCell);

		ElementModel colorElement = colorCell.element;
		ElementModel otherElement = otherCell.element;

		GameManager.Instance.User.Quest.AddColorAndOther(otherCell);
		EliminateCell(null, colorCell, jamSourceCell, true);
		EliminateCell(null, otherCell, jamSourceCell, true);
		_commander.AddCommand(new ElimColorCmd(colorElement, otherElement));
	}

	/// <summary>
	/// The two color bombs are cleared with a shared jam source, their side eliminations are
	/// flushed, and one ElimColorColorCmd handles the combined effect.
	/// </summary>
	void EliminateColorAndColor(
		CellModel colorCell1, 
		CellModel colorCell2)
	{
		CellModel jamSourceCell = hasJamInCells(colorCell1, colorCell2);
		
		ElementModel colorElement1 = colorCell1.element;
		ElementModel colorElement2 = colorCell2.element;

		EliminateCell(null, colorCell1, jamSourceCell, true);
		EliminateCell(null, colorCell2, jamSourceCell, true);

		StartSideEliminate();

		_commander.AddCommand(new ElimColorColorCmd(colorElement1, colorElement2));
	}

	/// <summary>
	/// Used when a MagicMirror match acts like a double color bomb: pending side eliminations are
	/// flushed before the combined command is queued.
	/// </summary>
	public void EliminateColorAndColorMagicMirror(MatchInfo info)
	{
		StartSideEliminate();
		_commander.AddCommand(new ElimColorColorCmd(info));
	}

	/// <summary>
	/// Clears both striped cells with a shared jam source, flushes their side eliminations, then
	/// queues one combined striped command.
	/// </summary>
	void EliminateStripedAndStriped(CellModel cell1, CellModel cell2)
	{
		CellModel jamSourceCell = hasJamInCells(cell1, cell2);
	
		ElementModel element1 = cell1.element;
		ElementModel element2 = cell2.element;
		EliminateCell(null, cell1, jamSourceCell, true);
		EliminateCell(null, cell2, jamSourceCell, true);

		StartSideEliminate();
		_commander.AddCommand(new ElimStripedStripedCmd(element1, element2));
	}

	/// <summary>
	/// Same flow as the striped pair; the jam source is also passed to the square-striped command.
	/// </summary>
	void EliminateSquareAndStriped(CellModel cell1, CellModel cell2)
	{
		CellModel jamSourceCell = hasJamInCells(cell1, cell2);
		
		ElementModel element1 = cell1.element;
		ElementModel element2 = cell2.element;
		EliminateCell(null, cell1, jamSourceCell, true);
		EliminateCell(null, cell2, jamSourceCell, true);
		
		StartSideEliminate();
		_commander.AddCommand(new ElimSquareStripedCmd(element1, element2, jamSourceCell));
	}

	/// <summary>
	/// Same flow for two square bombs.
	/// </summary>
	void EliminateSquareAndSquare(
		CellModel cell1,
		CellModel cell2)
	{
		CellModel jamSourceCell = hasJamInCells(cell1, cell2);

		ElementModel element1 = cell1.element;
		ElementModel element2 = cell2.element;
		EliminateCell(null, cell1, jamSourceCell, true);
		EliminateCell(null, cell2, jamSourceCell, true);

		StartSideEliminate();
		_commander.AddCommand(new ElimSquareSquareCmd(element1, element2));
	}

	/// <summary>
	/// The shared finder list goes to the fish combo command so it can choose targets.
	/// InitFishTargetFinders must have run first.
	/// </summary>
	void EliminateFishAndOther(
		CellModel fishCell,
		CellModel otherCell)
	{
		CellModel jamSourceCell = hasJamInCells(fishCell, otherCell);

		ElementModel fishElement = fishCell.element;
		ElementModel otherElement = otherCell.element;
		EliminateCell(null, fishCell, jamSourceCell, true);
		EliminateCell(null, otherCell, jamSourceCell, true);

		StartSideEliminate();
		_commander.AddCommand(new ElimFishOtherCmd(fishElement, otherElement, sharedFishTargetFinders));
	}

	public void DepartFollowingMissile(Element cloverMissile, ElementModel elemModel)
	{
		Element colver = currGridView.GetElement(elemModel);
		_commander.AddCommand(new FollowingMissileCmd(cloverMissile, colver));
	}

	/// <summary>
	/// The obstacle is taken out of the cell before its hp is zeroed and its disappear command is
	/// queued.
	/// </summary>
	void ObstacleDisappear(CellModel cellModel)
	{
		if (cellModel == null)
		{
			Debug.LogWarningFormat("Engine::ObstacleDisappear: cellModel = null");
			return;
		}

		ObstacleModel obstacleModel = cellModel.obstacle;
		cellModel.RemoveObstacle();
		if (obstacleModel != null)
		{
			obstacleModel.hp = 0;
			_commander.AddCommand(new ObstacleDisappearCmd(obstacleModel));
		}
	}

	/// <summary>
	/// The element is removed from the cell and its hp set to 0. remainNum -1 tells the command
	/// there is no target progress to show.
	/// </summary>
	public void ElementDisappear(CellModel cellModel)
	{
		if(cellModel == null)
		{
			Debug.LogWarningFormat("Engine::ElementDisappear: cellModel = null");
			return;
		}

		ElementModel elementModel = cellModel.element;
		cellModel.RemoveElement();
		if (elementModel != null)
		{
			elementModel.hp = 0;
			_commander.AddCommand(new ElimElementCmd(elementModel, -1));
		}else{
			Debug.LogWarningFormat("Engine::ElementDisappear: element == null");
		}
	}

	/// <summary>
	/// Warns and returns 0 for an obstacle that is already dead. The cell takes the hit, using
	/// damage by reference. A Pretzel dying on a road node lets the fairy check its road. The
	/// obstacle counts towards its target only while that target still needs some. Returns the
	/// obstacle type's score.
	/// </summary>
	int BreakObstacle(CellModel cell, ObstacleModel obstacle, ref int damage, bool isCollect = true)
	{
		if (obstacle.isDead)
		{
			Debug.LogWarningFormat("Engine::BreakObstacle: Try to break a dead obstacle({0}) at ({1}, {2})!",
				obstacle.type, cell.row, cell.col);
			return 0;
		}

		cell.BreakObstacle(ref damage);

		if (obstacle.isDead && cell.HasRoadNode() &&
		    obstacle.type == ObstacleType.Pretzel)
		{
			CheckFairy();
		}

		int remainNum = -1;
		if (isCollect && _level.CheckThenGetRemainNumOfTarget(ItemType.Obstacle, (int)obstacle.type) > 0)
		{
			remainNum = _level.TryAddElimItemToTargets(ItemType.Obstacle, (int)obstacle.type, ElementColor.None);
		}
		_commander.AddCommand(new BreakObstacleCmd(obstacle, remainNum));

		int score = CommonConfig.GetObstacleScore(obstacle.type);
		switch (obstacle.type)
		{
			case ObstacleType.Pretzel:
				LevelController.Current.levelLog.MarkRoundEffective();
				break;
			default:
				break;
		}
		return score;
	}

	/// <summary>
	/// Does nothing when no fairy exists; otherwise the fairy checks its road and the grandma
	/// reacts.
	/// </summary>
	void CheckFairy()
	{
		var fairy = LevelController.Current.currGridView.GetFairy();
		if(fairy == null)
		{
			return;
		}
		fairy.OnRoadCleaned();
		LevelController.Current.GrandMaHappy();
	}

	/// <summary>
	/// Warns and returns 0 for an element that is dead, or not the element of its cell. It hits the
	/// element unless it is notElim, decides by type whether it is collected, counts it towards
	/// targets, and queues the command that plays its effect. Returns its type score, which is 0
	/// for a fly mob or firework that survives.
	/// </summary>
	int EliminateElement(ElementModel element, bool formComplex = false, bool isCollect = true, bool fromBomb = false, int damage = 1)
	{
		CellModel cell = _grid.GetCellAt(element.row, element.col);
		
		if (element.isDead)
		{
			Debug.LogWarningFormat("Engine::EliminateElement: Try to eliminate a dead element({0}-{1}-{2}) at ({3}, {4})!", 
				element.type, element.subType, element.color, cell.row, cell.col);
			return 0;
		}

		if (element != cell.element)
		{
			Debug.LogWarningFormat("Engine::EliminateElement: Try to eliminate a ghost element({0}-{1}-{2}) at ({3}, {4}) with real element({5}-{6}-{7})!", 
				element.type, element.subType, element.color, cell.row, cell.col,
				cell.element.type, cell.element.subType, cell.element.color);
			return 0;
		}

        if(element.isPopcorn)
        {
            LevelController.Current.levelLog.MarkRoundEffective();
        }

		if (!element.notElim)
		{
			cell.EliminateElement(fromBomb, damage);
		}

		switch (element.type)
		{
            case ElementType.WeeksCollection:
            case ElementType.Maize:
            case ElementType.FlyMob:
			case ElementType.Rabbit:
                isCollect = element.isDead;
                break;
			case ElementType.FireWork:
				// A FireWork is collected only when the hit leaves exactly 1 hp.
				isCollect = element.hp == 1;
				break;
			case ElementType.Jelly:
				GameManager.Instance.User.GetRecord(ActionType.ElimJelly, (int)element.color).IncCountVariation(1, false);
				break;
			default:
				break;
		}

		int remainNum = -1;
		GameManager.Instance.User.Quest.AddJelly(element);
		
		if (isCollect)
		{
			// An element counts when its target still needs some. A Pumpkin counts whenever the
			// level has a Pumpkin target, even when none remain.
			if (_level.CheckThenGetRemainNumOfTarget(ItemType.Element, (int)element.type, element.color) > 0 ||
			(_level.GetTargetIndexByItem(ItemType.Element, (int)element.type, ElementColor.None) >= 0 && element.type == ElementType.Pumpkin))
			{
				remainNum = _level.TryAddElimItemToTargets(ItemType.Element, (int)element.type, element.color, 1);
                Element elementView = LevelController.Current.currGridView.GetElement(element);
				elementView.ShowCollectAnim(remainNum, 1, false);
			}
		}

		// Combo eliminations skip the per-element command, so the combined command plays the
		// effect. Candy is the exception.
		if (!formComplex || element.type == ElementType.Candy)
		{
			BaseCommand newCmd = null;
			int score = 0;
			switch (element.type)
			{
				case ElementType.Bomb:
					BombType btype = (BombType)element.subType;
					if (btype == BombType.Horizontal || btype == BombType.Vertical)
					{
						newCmd = new ElimStripedCmd(element);
						if (element.color != ElementColor.MagicMirror)
						{
							score = 1;
							GameManager.Instance.User.Quest.Add (QuestIllustrationEnum.strip, 1);
						}
					}
					else if (btype == BombType.Square)
					{
						newCmd = new ElimSquareCmd(element, 1);
						if (element.color != ElementColor.MagicMirror)
						{
							score = 1;
							GameManager.Instance.User.Quest.Add (QuestIllustrationEnum.square, 1);
						}
					}
					else if (btype == BombType.Color)
					{
						newCmd = new ElimColorCmd(element);
						if (element.color != ElementColor.MagicMirror)
						{
							GameManager.Instance.User.Quest.Add (QuestIllustrationEnum.color, 1);
						}
					}
					break;

				case ElementType.FireWork:
					newCmd = new ElimFireWorkCmd(element, remainNum, sharedFishTargetFinders);
					break;

				case ElementType.Fish:
					if (element.color != ElementColor.MagicMirror)
					{
						score = 1;
						GameManager.Instance.User.Quest.Add (QuestIllustrationEnum.clover, 1);
					}
					newCmd = new ElimFishCmd(element, sharedFishTargetFinders);
					break;

				case ElementType.Button:
					newCmd = new ElimButtonElemCmd(element, remainNum);
					break;

				default:
					newCmd = new ElimElementCmd(element, remainNum);
					break;
			}

			if (newCmd != null)
			{
				_commander.AddCommand(newCmd);
				if(score > 0 && isBombGiveGold)
				{
					Element elementView = LevelController.Current.currGridView.GetElement(element);
					EffectController.Current.GoldFlyToPigByAnimCurve(elementView.transform.position);
				}
			}
		}

		int addScore = CommonConfig.GetElementScore(element.type);
		switch (element.type)
		{
			case ElementType.CupCake:
				_level.CakeBombCollected++;
				break;
			case ElementType.FlyMob:
				if (!element.isDead)
				{
					addScore = 0;
				}
				break;
			case ElementType.FireWork:
				if (!element.isDead)
				{
					addScore = 0;
				}
				break;
		}
		return addScore;
	}

    /// <summary>
    /// A bomb hit affects a multi-color bomb only when it comes from a fish, from a striped or
    /// square blast fired by a fish at this cell, from a double color bomb, from clear-all, or from
    /// a multi-color bomb command. A notElim bomb only loses its waiting colors. Otherwise the cell
    /// is cleared, and a score is returned only when this is the bomb's anchor cell.
    /// </summary>
    int ElimMultiColorBomb(object fromObj, CellModel cell, MultiColorBombModel mcbModel, bool isByBomb)
    {
		if(isByBomb)
		{
			bool effectElimFromBomb = false;
			if(fromObj is ElimFishCmd)
			{
				effectElimFromBomb = true;
			}
			else if(fromObj is ElimStripedCmd)
			{
				ElimStripedCmd elimCmd = fromObj as ElimStripedCmd;
				effectElimFromBomb = elimCmd.firedByFish && elimCmd.startPos == cell.pos;
			}
			else if(fromObj is ElimSquareOnceCmd)
			{
				ElimSquareOnceCmd elimCmd = fromObj as ElimSquareOnceCmd;
				effectElimFromBomb = elimCmd.firedByFish && elimCmd.startPos == cell.pos;
			}

			if(!effectElimFromBomb && !(fromObj is ElimColorColorCmd) && !(fromObj is ElimAllCmd) && !(fromObj is ElimMultiColorBombCmd))
			{
				return 0;
			}
		}

		// If this cell was already queued as a side cell, that path has already offered the color,
		// so TryElimColor is not called again here.
		if (mcbModel.notElim)
		{
			if(!_sideElimCells.Contains(cell))
			{
				mcbModel.TryElimColor(fromObj, ElementColor.None);
			}

			MultiColorBombView mcbView = LevelController.Current.currGridView.GetElement(mcbModel) as MultiColorBombView;
			mcbView.ElimWaitingColors();
			return 0;
		}
		else
		{
			cell.EliminateElement();

			if (cell.row == mcbModel.row && cell.col == mcbModel.col)
			{
				return CommonConfig.GetElementScore(mcbModel.type);
			}
			else
			{
				return 0;
			}
		}
    }

	/// <summary>
	/// Warns and returns 0 for an addition that is already dead. Otherwise the cell crushes it, the
	/// fairy checks its road if the addition died on a road node, it counts towards its target when
	/// isCollect is set, and the addition type's score is returned.
	/// </summary>
	int CrushAddition(AdditionModel addition, bool isCollect = true)
	{
		CellModel cell = _grid.GetCellAt(addition.row, addition.col);

		if (addition.isDead)
		{
			Debug.LogWarningFormat("Engine::CrushAddition: Try to crush a dead addition({0}) at ({1}, {2})!",
				addition.type, cell.row, cell.col);
			return 0;
		}

        LevelController.Current.levelLog.MarkRoundEffective();

		cell.CrushAddition();
		
		if(cell.HasRoadNode() && addition.isDead)
		{
			CheckFairy();
		}

		int remainNum = -1;
		if (isCollect)
		{
			remainNum = _level.TryAddElimItemToTargets(ItemType.Addition, (int)addition.type, ElementColor.None);
		}
		_commander.AddCommand(new CrushAdditionCmd(addition, remainNum));

		int score = CommonConfig.GetAdditionScore(addition.type);
        return score;
	}

    /// <summary>
    /// Queued with no delay and a true flag, the same flag the camera move uses.
    /// </summary>
    public void OnCleanCollectionModel(CollectionModel model)
    {
        _commander.AddCommand(new OnCollectionCleanedCmd(model), 0, true);
    }

    /// <summary>
    /// Each cell keeps the first shake registered for it until StartSideShake clears the map.
    /// </summary>
    Dictionary<CellModel, ElementShakeInfo[]> _sideShakeCells = new Dictionary<CellModel, ElementShakeInfo[]>();

	/// <summary>
	/// Each neighbour gets two shakes: one towards the direction with the given magnitude, then one
	/// back with the negated magnitude.
	/// </summary>
	public void TryAddSideShake(GridPosition startPos, Vector2[] sideDirs = null, float magnitude = 0.1f, float time = 0.2f)
	{
		if (sideDirs == null)
		{
			sideDirs = SIDE_DIRECTIONS;
		}
		for (int i = 0, iMax = sideDirs.Length; i < iMax; i++)
		{
			Vector2 dir = sideDirs[i];
			CellModel cell = _grid.GetActiveCellAt(startPos.row + (int)dir.y, startPos.col + (int)dir.x);
			TryShakeElementOnCell(cell, 
				new ElementShakeInfo(dir, time, magnitude),
				new ElementShakeInfo(-dir, time, -magnitude)
			);
		}
	}

	/// <summary>
	/// Only occupied cells (isForbidReceive) without an obstacle are registered, and a cell already
	/// registered is skipped.
	/// </summary>
	public void TryShakeElementOnCell(CellModel cell, params ElementShakeInfo[] shakeInfos)
	{
		if (cell != null &&
		    cell.isForbidReceive &&
		    !cell.HasObstacle() &&
		    !_sideShakeCells.ContainsKey(cell))
		{
			_sideShakeCells.Add(cell, shakeInfos);
		}
	}

	/// <summary>
	/// Only one square shake runs at a time; calls made while one is active are ignored.
	/// </summary>
	public void PlayShakeSquareEffect(GridPosition pos)
	{
		if (SquareElementShakeCmd.isCommandActive)
		{
			return;
		}

		_commander.AddCommand(new SquareElementShakeCmd(pos));
	}

	/// <summary>
	/// Shakes only elements that can move, are alive, are standing still and are not shaking
	/// already, then clears every registration.
	/// </summary>
	public void StartSideShake()
	{
		foreach (var kvp in _sideShakeCells)
		{
			if (kvp.Key != null)
			{
				ElementModel elem = kvp.Key.element;
				if (elem != null && elem.isMovable && !elem.isDead && !elem.isMoving)
				{
					Element elemView = currGridView.GetElement(elem);
					if (!elemView.isElementShaking)
					{
						elemView.ShakeSlightly(kvp.Value);
					}
				}
			}
		}
		_sideShakeCells.Clear();
	}
	
	#region ==================== For Printing ====================

	/// <summary>
	/// Logs each cell whose element's stored position differs from the cell's position.
	/// </summary>
	public void PrintCellsWithBadElem()
	{
		string badCellLog = string.Empty;
		List<List<CellModel>> cells = _grid.cells;
		for (int r = 0; r < cells.Count; r++)
		{
			List<CellModel> rowCells = cells[r];
			for (int c = 0; c < rowCells.Count; c++)
			{
				if (rowCells[c] != null && rowCells[c].element != null)
				{
					ElementModel elem = rowCells[c].element;
					if (elem.position != rowCells[c].pos)
					{
						badCellLog += string.Format("-> Cell({0}, {1}) with bad elem({2}, {3})",
							rowCells[c].row, rowCells[c].col, elem.row, elem.col);
					}
				}
			}
		}

		if (badCellLog.Length > 0)
		{
			Debug.LogWarning("Engine::PrintCellsWithBadElem: \n" + badCellLog);
		}
	}
	#endregion // End of "For Printing".

	/// <summary>
	/// Starts at a random jelly and wraps around, checking each once. The first jelly without an
	/// obstacle that has a side neighbour jelly without an obstacle becomes a vertical bomb of its
	/// color, and that neighbour becomes a color bomb. Returns false when no such pair exists.
	/// </summary>
	private bool TestColorVerticalSwap()
	{
		CellModel[] cells = GetActiveCells(_grid, ElementType.Jelly);
		if (cells != null)
		{
			int j = UnityEngine.Random.Range(0, cells.Length);
			// The loop only counts how many cells are checked; j picks the cell and wraps to 0 at
			// the end of the array.
			for(int i = cells.Length; i > 0; i--)
			{
				CellModel cell = cells[j];
				if (cell.HasObstacle())
				{
					if(++j>=cells.Length)
					{
						j = 0;
					}
					continue;
				}
				
				for (int k = 0, kMax = SIDE_DIRECTIONS.Length; k < kMax; k++)
				{
					Vector2 dir = SIDE_DIRECTIONS[k];
					GridPosition sidePos = new GridPosition(cell.row + (int)dir.y, cell.col + (int)dir.x);
					CellModel sideCell = _grid.GetActiveCellAt(sidePos.row, sidePos.col);
					if (sideCell != null && !sideCell.HasObstacle() && 
						sideCell.HasElement(ElementType.None) && sideCell.element.isJelly)
					{
						ReplaceElement(cell.element, ElementModel.CreateBomb(BombType.Vertical, cell.element.color));
						ReplaceElement(sideCell.element, ElementModel.CreateBomb(BombType.Color, ElementColor.None));
						return true;
					}
				}

				if(++j>=cells.Length)
				{
					j = 0;
				}
			}
		}
		return false;
	}
}
