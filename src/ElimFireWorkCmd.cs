/*
 * Fires up to three missiles from an element at one hp, aimed at cells a match or side elimination
 * could clear. Start locks the element and sets a launch delay staggered through a static counter
 * shared by all instances. Update then counts that delay down and empties the source cell in
 * ShowLaunchAnim, waits 0.25 s more and picks targets in GenerateMissilesEx, then waits until
 * every missile has reached OnMissileArrived. One target is the cell the finders score highest and
 * up to two more are drawn at random, each missile following a path prefab chosen by its
 * direction.
 */
using System.Collections.Generic;
using System;
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;

public class ElimFireWorkCmd : ElimElementCmd
{
    #region Constant fields
    private static readonly int default_Missile_Num = 3;
    private static readonly int MAX_TARGET_NUM_EFFECTIVE = 1;
    private static readonly int MAX_TARGET_NUM_RANDOM = 2;
    private static readonly float strikeAnimDuration = 0.467f;
    private static readonly float delayAfterPlayLaunchAnim = 0.25f;
    private static readonly float boom_interval = 0.3f;
    #endregion
    /// <summary>
    /// Counts instances still waiting to launch, across all commands; each adds itself in Start and
    /// leaves in ShowLaunchAnim, so later ones wait longer.
    /// </summary>
    public static int sharedElimCount;

    private List<KeyValuePair<CellModel, int>> _cellsPriority;
    /// <summary>
    /// Missiles still in flight; Update reaches Done only once this is zero.
    /// </summary>
    private int _targetNum;
    private int _targetNumEffective;
    private int _targetNumRandom;
    private float _launchDelay;
    private float _showAnimDelay;
    private GridModel _gridModel;
    private CellModel _cell;
    /// <summary>
    /// Set only when Start incremented sharedElimCount, so ShowLaunchAnim gives it back once.
    /// </summary>
    private bool _amIsharedCounted;

    private List<FishTargetFinder> _finders;
    public ElimFireWorkCmd(ElementModel element, int targetIndex)
        : base(element, targetIndex)
    {
        _gridModel = LevelController.Current.level.currentGrid;
        _targetNum = 0;
        _targetNumEffective = 0;
        _targetNumRandom = 0;
        _launchDelay = -1;
        _showAnimDelay = -1;
        _amIsharedCounted = false;
    }

    public ElimFireWorkCmd(ElementModel element, int targetIndex, List<FishTargetFinder> finders)
        : base(element, targetIndex)
    {
        _gridModel = LevelController.Current.level.currentGrid;
        _targetNum = 0;
        _targetNumEffective = 0;
        _targetNumRandom = 0;
        _launchDelay = -1;
        _showAnimDelay = -1;
        _amIsharedCounted = false;
        _finders = finders;
    }

    public override ElementColor GetColor(int idx)
    {
        return ElementColor.None;
    }

    public override int GetElimCount()
    {
        return 1;
    }

    public override void Start()
    {
        // At one hp the element launches instead of taking a normal hit; any other hp goes to
        // base.Start, leaving both delays at -1 so the first Update reaches Done.
        if (_element.hp == 1)
        {
            _element.elimLocker = _element;
			if ( _view.animSkin == "AngryBirds2" )
			{
				_view.ShowAnim( "angry_birds_strike" , false , 0 );
			}
			
            // Shared count times 0.3 s, capped at 4 s and never below the 0.467 s strike: the
            // first instance waits 0.467 s, the third 0.9 s, the fourteenth 4.2 capped to 4 s.
            _showAnimDelay = Mathf.Max(strikeAnimDuration, Mathf.Min(4f, ++sharedElimCount * boom_interval));
            _amIsharedCounted = true;
            if (_element.isMoving)
            {
                Debug.LogWarning("Hit a moving Bird:" + _element + " count:" + sharedElimCount);
            }
        }
        else
        {
            base.Start();
        }
    }

    private void ShowLaunchAnim()
    {
        _view.OnHPChange();
        _element.hp = 0;

        // Emptying the cell before GenerateMissilesEx keeps the launcher out of its own target
        // list, and _cell becomes the source cell for scoring and elimination.
        _cell = _gridModel.GetCellAt(_element.position);
        _cell.element = null;

        Engine.Instance.SetCellRecvDelayTime(_cell, 1.25f);
        if (_amIsharedCounted)
        {
            sharedElimCount--;
        }
    }

    public override void Update(float deltaTime)
    {
        if (_showAnimDelay >= 0f)
        {
            _showAnimDelay -= deltaTime;
            // Crossing below zero runs the launch once and starts the 0.25 s second wait; the
            // return keeps the other phases out of this frame.
            if (_showAnimDelay < 0)
            {
                ShowLaunchAnim();
                _launchDelay = delayAfterPlayLaunchAnim;
            }
            return;
        }

        if (_launchDelay > 0)
        {
            _launchDelay -= deltaTime;   
            // Once this countdown ends, _launchDelay stays at or below zero, so GenerateMissilesEx
            // runs only once.
            if (_launchDelay > 0)
            {
                return;
            }
            GenerateMissilesEx();
        }

        if (_targetNum > 0)
        {
            return;
        }
        Done();
    }

    private void GenerateMissilesEx()
    {
        CellModel[] targets = Engine.Instance.GetActiveCells(_gridModel, VerifyFireWorkTargetFilter, true);
        // No candidates leaves _targetNum at 0, so Done follows in this same Update.
        if (targets == null)
        {
            return;
        }

        for (int i = 0; i < _finders.Count; i++)
        {
            _finders[i].Setup();
        }

            
        _targetNumEffective = Mathf.Min(targets.Length, MAX_TARGET_NUM_EFFECTIVE);
        _cellsPriority = new List<KeyValuePair<CellModel, int>>();

        // Keeps _cellsPriority in descending order: the backward scan stops at the first entry at
        // least as high, so ties keep the earlier cell. With one slot, a first cell scoring 2 is
        // appended; a later 5 goes in at index 0 and the 2 is dropped; another 5 is not inserted.
        for (int i = 0; i < targets.Length; i++)
        {
            CellModel targetCell = targets[i];
            int insertIndex = -1;
            int highestCellPriority = GetHighestPriorityCell(targetCell);
            for (int j = _cellsPriority.Count - 1; j >= 0; j--)
            {
                KeyValuePair<CellModel, int> cellPriorityItem = _cellsPriority[j];
                if (highestCellPriority > cellPriorityItem.Value)
                {
                    insertIndex = j;
                }
                else
                {
                    break;
                }                    
            }

            if (insertIndex >= 0)
            {
                _cellsPriority.Insert(insertIndex, new KeyValuePair<CellModel, int>(targetCell, highestCellPriority));
                if (_cellsPriority.Count > _targetNumEffective)
                {
                    _cellsPriority.RemoveAt(_targetNumEffective);
                }
            }
            else if (_cellsPriority.Count < _targetNumEffective)
            {
                _cellsPriority.Insert(_cellsPriority.Count, new KeyValuePair<CellModel, int>(targetCell, highestCellPriority));
            }
        }

        // Random missiles take what is left, up to two: 5 candidates give 1 + 2 = 3 missiles, 2
        // give 1 + 1, and 1 gives only the priority missile.
        _targetNumRandom = Mathf.Clamp(targets.Length - _targetNumEffective, 0, MAX_TARGET_NUM_RANDOM);
        _targetNum = _targetNumEffective + _targetNumRandom;
        HashSet<CellModel> missilesAssignedMap = new HashSet<CellModel>();


        // Launches the priority targets, emptying _cellsPriority, and records them so the random
        // draws skip them.
        for (int i = _targetNumEffective - 1; i >= 0; i--)
        {
            CellModel targetCell = _cellsPriority[i].Key;
            missilesAssignedMap.Add(targetCell);
            OnMissileDeparted(targetCell);
            _cellsPriority.RemoveAt(i);
        }
            
        // Each random bird gets five draws to find an unassigned cell; if all five repeat, that
        // bird is not launched and _targetNum is lowered for it so Done can still fire.
        for (int i = 0; i < _targetNumRandom; i++)
        {
            bool launched = false;
            for (int j = 0; j < 5; j++)
            {
                int index = UnityEngine.Random.Range(0, targets.Length);
                CellModel targetCell = targets[index];

                if (targetCell != null && !missilesAssignedMap.Contains(targetCell))
                {
                    missilesAssignedMap.Add(targetCell);
                    OnMissileDeparted(targetCell);
                    launched = true;
                    break;
                }
            }
            if (!launched)
            {
                _targetNum--;
            }
        }

        SoundManager.Instance.AngryBirdFly();
    }

    /// <summary>
    /// Scores all eligible cells and sorts them highest first; List.Sort is not stable, so equal
    /// priorities can come out in any order.
    /// </summary>
    private List<KeyValuePair<CellModel, int>> GetTargetCellsSortedByPriority(CellModel[] eligibleCells)
    {
        for (int i = 0; i < _finders.Count; i++)
        {
            _finders[i].Setup();
        }

        List<KeyValuePair<CellModel, int>> cellPriorityList = new List<KeyValuePair<CellModel, int>>();
        int j = 0;
        int highestPriority = 0;
        for (; j < eligibleCells.Length; j++)
        {
            highestPriority = GetHighestPriorityCell(eligibleCells[j]);
            cellPriorityList.Add(new KeyValuePair<CellModel,int>(eligibleCells[j], highestPriority));
        }

        cellPriorityList.Sort((KeyValuePair<CellModel, int> x, KeyValuePair<CellModel, int> y) =>{
            return y.Value.CompareTo(x.Value);
        });

        return cellPriorityList;
    }

    private int GetHighestPriorityCell(CellModel targetCell)
    {
        // Returns the value of the last finder, in list order, that reports a positive priority,
        // or 0 when none does; _cell must already be set by ShowLaunchAnim.
        int maxPriority = 0;
        int i = 0;
        int p = 0;
        for (; i < _finders.Count; i++)
        {
            p = _finders[i].GetCellPriority(targetCell, _cell);
            if (p > 0)
            {
                maxPriority = p;
            }                
        }
        return maxPriority;
    }

    private void OnMissileDeparted(CellModel targetCell)
    {
        GameObject flyView = AssetUtility.InstantiatePrefab("Effects/Particle/angry_birds/angry_birds_flying");
    

        if (flyView != null)
        {
            ShowView(flyView);

            Transform effectRootHolder = EffectController.Current.gridEffectsHolder;
            // Grid units with x as column and y as row; the target is kept relative to the source
            // because the root is placed at the source.
            Vector3 sourceCellMetrics = new Vector3(_element.col, _element.row, 0);
            Vector3 targetCellMetrics = new Vector3(targetCell.col-sourceCellMetrics.x, targetCell.row-sourceCellMetrics.y, 0.0f);
            // Atan2 yields -180 to 180 degrees; adding 360 and taking % 360 maps it to 0 to 360.
            float angle = (Mathf.Atan2(targetCellMetrics.y, targetCellMetrics.x) * Mathf.Rad2Deg + 360) % 360;

        
            string pathName = "AngryBirds_path_m";
            string gameObjectName = "AngryBirds_GameObject_m";
            if (angle < 180)
            {
                // Below 180 degrees (target above) the path is measured from 90: within 10 degrees gives the
                // straight path, under 80 the diagonal one, and anything else falls back to the
                // horizontal m path.
                angle = Mathf.Abs(angle - 90);
                // Example: offset (0, 3) is 90 degrees, distance 0, the u path; offset (2, 2) is
                // 45 degrees, distance 45, the ru path.
                if (angle < 10)
                {
                    pathName = "AngryBirds_path_u";
                    gameObjectName = "AngryBirds_GameObject_u";
                }
                else if (angle < 80)
                {
                    pathName = "AngryBirds_path_ru";
                    gameObjectName = "AngryBirds_GameObject_ru";
                }
            }
            else 
            {
                // Below, measured from 270: offset (0, -2) gives -90, normalized to 270, the d
                // path; offset (-3, 0) gives 180, distance 90, the m path.
                angle = Mathf.Abs(angle - 270);
                if (angle < 10)
                {
                    pathName = "AngryBirds_path_d";
                    gameObjectName = "AngryBirds_GameObject_d";
                }
                else if (angle < 80)
                {
                    pathName = "AngryBirds_path_rd";
                    gameObjectName = "AngryBirds_GameObject_rd";
                }
            }        
        
            // Mirrors the view for targets to the right; SetTargetPos gets its own flag for
            // targets to the left, and a straight vertical shot gets neither.
            if (targetCellMetrics.x > 0)
            {
                flyView.transform.localScale = new Vector3(-1, 1, 1);
            }
        
            // Root at the source cell under the effects holder, path under the root, flying view
            // under the path, so the path animates the view away from the source.
            GameObject birdRoot = new GameObject();
            GameObject path = AssetUtility.InstantiatePrefab("Effects/Path/" + gameObjectName);
        
            TransformUtil.AddChild(effectRootHolder, birdRoot.transform, false);
            birdRoot.transform.localPosition = sourceCellMetrics;
        
            TransformUtil.AddChild(birdRoot.transform, path.transform, false);
            path.transform.localPosition = Vector3.zero;
            TransformUtil.AddChild(path.transform, flyView.transform, false);
            flyView.transform.localPosition = Vector3.zero;
            iTweenEvent iTweenPlayer = path.GetComponent<iTweenEvent>();
            // Stays 0 without an iTweenEvent, so the arrival then happens after no delay.
            float time = 0f;
            if (iTweenPlayer != null)
            {
                iTweenPlayer.Values["path"] = pathName;
                iTweenPlayer.SetTargetPos(targetCellMetrics, targetCellMetrics.x < 0);
                time = (float)iTweenPlayer.Values["time"];
                iTweenPlayer.Play();

            }
        
            // Flight time, then elimination at the target, then the sprite is hidden; one second
            // later the view goes to ObjectPool.PoolDestroy before MTDestroy.
            birdRoot.RunActions(
                new MTDelayTime(time),
                new MTCallFuncO(OnMissileArrived, targetCell),
                new MTCallFuncO(HideView, flyView),
                new MTDelayTime(1),
                new MTCallFunc(()=>{
                    ObjectPool.PoolDestroy(flyView);
                }),
                new MTDestroy()
            );
        }
    }

    private void HideView(object flyBirdObj)
    {
        // Takes object because MTCallFuncO passes its argument that way; only the SpriteRenderer
        // is switched off.
        GameObject flyBird = (GameObject)flyBirdObj;
        SpriteRenderer sr = flyBird.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.enabled = false;
        }


    }

    private void ShowView(GameObject flyBird)
    {
        SpriteRenderer sr = flyBird.GetComponent<SpriteRenderer>();
        if (sr != null && !sr.enabled)
        {
            sr.enabled = true;
        }
    }

    private void OnMissileArrived(object targetCell)
    {
        CellModel cell = (CellModel)targetCell;
        if (cell.HasElement(ElementType.None) && cell.element.isJelly)
        {
            SoundManager.Instance.ElimJelly();
        }
        // Read before EliminateCell so the score bubble uses the color shown before clearing.
        ElementColor showedColor = cell.showedColor;
        int scoreAfterAddMultiple = Engine.Instance.EliminateCell(this, (CellModel)cell, _cell, false, false, true, false, false, 1, false);
        EffectController.Current.ShowElimScore(cell.row, cell.col, scoreAfterAddMultiple, showedColor, BubbleType.NORMAL);
        Engine.Instance.StartSideEliminate();
        EffectController.Current.ShowEffectAndDestroy("Effects/Particle/angry_birds/angry_birds_break", cell.row, cell.col);
        // The last arrival brings _targetNum to zero and lets Update reach Done.
        _targetNum--;
    }

    private bool VerifyFireWorkTargetFilter(CellModel model)
    {
        // Needs a live element that is not locked or about to trigger and that a match, side match
        // or side point could clear; the launcher's emptied cell fails the first test.
        if (model.HasElement(ElementType.None))
        {
            ElementModel element = model.element;
            if (!element.isDead && !element.isElimLocked && !element.isReadyToTrigger)
            {
                if (element.isElimByMatch)
                {
                    return true;
                }

                if (element.isSideElimByMatch)
                {
                    return true;
                }

                if (element.isSideElimByPoint)
                {
                    return true;
                }
            }
        }
        return false;
    }

}
