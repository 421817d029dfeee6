/*
 * Moves the fairy element along a chain of road cells, one cell per step, as a command run from
 * Update. The constructor walks the road from the fairy's cell into neadPassRoadNodes and picks a
 * speed from its length. Each Update, CheckNextRoad pops the next cell once the previous step has
 * finished, and FairyFly and ElementMove slide the fairy and that cell's element toward each
 * other's places. DoneCheck then applies the step's model change, or a timed pause does so for
 * check-point heads. Four flags gate this loop, and Done reopens the cells locked on the way.
 */
using System.Collections.Generic;
using UnityEngine;

using QuabeRex.Actions;
using QuabeRex.Utils;

public class FairyMoveCmd : BaseCommand {

    #region configs
    
    public const float FAILY_FLY_START_DELAY = 0.5f;
    private const float ZORDER_FAIRY_MOVE = -0.05f;
    /// <summary>
    /// Seconds spent at a check-point head before the fairy is committed to that cell in the model.
    /// </summary>
    private const float HEAD_POINT_WAIT_TIME = 0.6f;
    /// <summary>
    /// Speed tiers chosen by InitSpeedBaseRoadLengthCouldMoveThrough: roads of up to 8 cells use 4,
    /// up to 15 cells use 6, and longer roads use 10.
    /// </summary>
    private const float MOVE_SPEED_LEVEL_1 = 4f;
    private const int MOVE_SPEED_LEVEL_1_MAX_LENGH = 8;
    private const float MOVE_SPEED_LEVEL_2 = 6f;
    private const int MOVE_SPEED_LEVEL_2_MAX_LENGH = 15;
    private const float MOVE_SPEED_LEVEL_3 = 10f;

    #endregion


    /// <summary>
    /// The two move flags mean the current step's fairy and element slides are finished, while
    /// cameraMoveOver and waitHeadPointOver pause the whole walk while false; Start sets all four
    /// true so the first Update can pop a node.
    /// </summary>
    private bool fairyMoveOver;
    private bool nextRoadMoveOver;
    private bool cameraMoveOver;
    private bool waitHeadPointOver;

    /// <summary>
    /// Multiplier on a step's displacement rather than a distance per second, so every sliding step
    /// lasts about 1/speed seconds: at speed 4 a one-cell move runs at 4 units/s and ends after
    /// roughly 0.25 s.
    /// </summary>
    private float speed = 3f;
    private ElementModel fairy;
    private CellModel fairyCellModel;
    private CellModel nextRoadCellModel;
    private Element nextRoadView;
    private ElementFairy fairyView;
    private Element lollipopView;
    private Obstacle nextRoadObstacle;
    private Vector3 fairyMoveTarget;
    private Vector3 nextRoadMoveTarget;
    private Vector3 nextRoadBeginPos;
    private Vector3 fairyMoveBeginPos;
    private Vector3 nextRoadMoveSpeedV;
    private Vector3 fairyMoveSpeedV;

    /// <summary>
    /// Cells left behind at tails and at the destination; Done empties them and lets them receive
    /// again.
    /// </summary>
    private List<CellModel> cellNeadToReciveCell = new List<CellModel>();
    /// <summary>
    /// Cells vacated by normal steps; Done unlocks them but reopens them only when the element test
    /// in SetEmptyCellsToRecive passes.
    /// </summary>
    private List<CellModel> cellNeadToReciveCellNormal = new List<CellModel>();
    /// <summary>
    /// Road cells still to visit, in order; filled once by the constructor and consumed from the
    /// front by CheckNextRoad.
    /// </summary>
    private LinkedList<CellModel> neadPassRoadNodes;
    /// <summary>
    /// Set when the destination is reached, so Done skips the idle animation on a fairy view that
    /// was just destroyed.
    /// </summary>
    private bool gameWin;
    #region implement

    /// <summary>
    /// The whole path is collected before the command starts, so Road.Check can call
    /// HasRoadToThrough and drop a command with nothing to do.
    /// </summary>
    public FairyMoveCmd(ElementModel fairy) {

        this.fairy = fairy;
        neadPassRoadNodes = new LinkedList<CellModel>();
        FindAllRoadNodesCouldFlyTo();

        InitSpeedBaseRoadLengthCouldMoveThrough();
    }

    public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}


	public override int GetElimCount()
	{
		return 0;
	}

    /// <summary>
    /// For a 10-cell road, 10 &lt;= 8 fails and 10 &lt;= 15 holds, so speed becomes 6.
    /// </summary>
    private void InitSpeedBaseRoadLengthCouldMoveThrough() {

        int pointCount = neadPassRoadNodes.Count;
        if (pointCount <= MOVE_SPEED_LEVEL_1_MAX_LENGH) {
            
            speed = MOVE_SPEED_LEVEL_1;
        }
        else if (pointCount <= MOVE_SPEED_LEVEL_2_MAX_LENGH) {
            
            speed = MOVE_SPEED_LEVEL_2;
        }
        else {
            
            speed = MOVE_SPEED_LEVEL_3;
        }
    }

    public override void Start() {
        
        base.Start();
        fairyView = LevelController.Current.currGridView.GetFairy();
        fairyView.transform.SetPositionZ(ZORDER_FAIRY_MOVE, true);

        nextRoadMoveOver = true;
        fairyMoveOver = true;
        cameraMoveOver = true;
        waitHeadPointOver = true;

        SoundManager.Instance.GirlFly();

        // The fairy's starting cell is marked not crossable for the trip; Done sets the flag back
        // on whichever cell the fairy's row and column name at that time.
        LevelController.Current.level.currentGrid.GetCellAt(new GridPosition(fairy.row, fairy.col)).couldBeCross = false;
    }

    public override void Update(float deltaTime) {

        base.Update(deltaTime);
        // A camera pan or a check-point head pause freezes the walk: no node is popped and no
        // slide advances until the flag is restored.
        if (cameraMoveOver == false || waitHeadPointOver == false) {
            return;
        }
        // A new step is popped before the moves run, so its first slide starts in the same frame.
        CheckNextRoad ();
        FairyFly (deltaTime);
        ElementMove (deltaTime);
        if (LevelController.Current.currGridView != null) {
            LevelController.Current.currGridView.UpdateZOrder (fairyView.transform, fairyView);
		}
    }

    public bool HasRoadToThrough() {
        return (neadPassRoadNodes != null) && (neadPassRoadNodes.Count > 0);
    }

    public override string ToString () {
		return "GirlMoveCmd";
	}

    protected override void Done () {

        base.Done ();
        if (!gameWin) {
            fairyView.ShowAnim ("full_still", true);
        }
        LevelController levelController = LevelController.Current;
        levelController.UpdateLevelLogInfo(LevelLogResult.QuiteApp);
        levelController.level.currentGrid.GetCellAt(new GridPosition(fairy.row, fairy.col)).couldBeCross = true;
        
        // Streaming is refreshed before SetEmptyCellsToRecive unlocks and reopens the cells locked
        // during the trip.
        levelController.currGridView.model.ClearAndUpdateStreaming();
        SetEmptyCellsToRecive ();
    }

    #endregion

    #region private method

    private void FindAllRoadNodesCouldFlyTo() {

        GetNextRoadCouldFlyTo(fairy.row, fairy.col);
    }

    /// <summary>
    /// Recursive walk that appends each reachable road cell and continues from it; it stops at a
    /// cell without a road node, at a destination, at a blocked or mismatched neighbour, or once
    /// the list passes 100 entries.
    /// </summary>
    private void GetNextRoadCouldFlyTo(int row, int col) {

        var fromCell = LevelController.Current.level.currentGrid.GetCellAt(new GridPosition(row, col));
        var roadNode = fromCell.roadNodeModel;
        if (roadNode == null) {
            return ;
        }

        int toRow = row;
        int toCol = col;
        // Left and Right change the column by one, Up adds one to the row and Down subtracts one,
        // so rows grow upward.
        switch (roadNode.exitSide) {

            case RoadNodeModel.NextRoadNodeDirection.Left:
            toCol --;
            break;

            case RoadNodeModel.NextRoadNodeDirection.Right:
            toCol ++;
            break;

            case RoadNodeModel.NextRoadNodeDirection.Up:
            toRow ++;
            break;

            case RoadNodeModel.NextRoadNodeDirection.Down:
            toRow --;
            break;

            // With no exit side, a check-point tail jumps to the cell named by nextCelRow and
            // nextCelCol; any other node ends the walk here, and only a Destination ends it
            // without logging an error.
            case RoadNodeModel.NextRoadNodeDirection.None:
            if (fromCell.roadNodeModel.roadNodeType == RoadNodeModel.RoadNodeType.CheckPointTail) {
                toRow = fromCell.roadNodeModel.nextCelRow;
                toCol = fromCell.roadNodeModel.nextCelCol;
                // Negative coordinates are only logged; the walk still looks up that cell.
                if (toRow < 0 || toCol < 0) {
                    Debug.LogError (string.Format("Tail tail road node({0},{1}) have to connect to head node.", fromCell.row, fromCell.col));
                }
            }
            else {
                if (fromCell.roadNodeModel.roadNodeType != RoadNodeModel.RoadNodeType.Destination) {
                    Debug.LogError (string.Format("road have to contain a direction:({0},{1})!!", fromCell.row, fromCell.col));
                }
                return ;
            }
            break;
        }

        var toCell = LevelController.Current.level.currentGrid.GetCellAt(new GridPosition(toRow, toCol));
        // The neighbour must exist, carry a road node, not be border-blocked from this cell, and
        // have an entrySide that IsReverseDirection accepts against this node's exitSide.
        if (toCell == null || toCell.HasRoadNode() == false) {
            return ;
        }
        if (Engine.Instance.grid.IsBorderBlock(fromCell, toCell)) {
            return ;
        }
        if (RoadNodeModel.IsReverseDirection(toCell.roadNodeModel.entrySide, roadNode.exitSide) == false) {
            return ;
        }

        // Check-point heads skip these tests because the head step breaks the cell's obstacle and
        // addition and replaces its element; other cells stop the walk when they hold an immovable
        // element other than a fairy destination or lollipop, an immovable obstacle, or an ice
        // layer or cloud addition.
        if (toCell.roadNodeModel.roadNodeType != RoadNodeModel.RoadNodeType.CheckPointHead) {
            ElementModel element = toCell.element;
            if (element != null &&
                element.type != ElementType.FairyDestination &&
                element.type != ElementType.Lollipop &&
                element.isMovable == false) {
                return ;
            }
            if (toCell.HasObstacle() && toCell.obstacle.isMovable == false) {
                return ;
            }
            if (toCell.HasAddition() && toCell.addition.type == AdditionType.IceLayer) {
                return ;
            }
            if (toCell.HasAddition() && toCell.addition.type == AdditionType.Cloud) {
                return ;
            }
        }

        // The cell is added before the cap test, so a road that loops leaves 101 cells in the
        // list.
        neadPassRoadNodes.AddLast(toCell);
        if(neadPassRoadNodes.Count > 100) {
            Debug.LogError("道路死循环！！");
            return ;
        }
        
        GetNextRoadCouldFlyTo(toCell.row, toCell.col);
    }

    /// <summary>
    /// The fairy's cell is re-read from the model on each step because earlier steps swap the fairy
    /// into new cells.
    /// </summary>
    private void CheckNextRoad() {

        if (neadPassRoadNodes.Count > 0 && fairyMoveOver && nextRoadMoveOver) {

            fairyCellModel = LevelController.Current.level.currentGrid.GetCellAt(new GridPosition(fairy.row, fairy.col));
            fairyView = LevelController.Current.currGridView.GetFairy();
            fairyMoveBeginPos = fairyView.transform.localPosition;

            nextRoadCellModel = neadPassRoadNodes.First.Value;
            neadPassRoadNodes.RemoveFirst();

            nextRoadObstacle = LevelController.Current.currGridView.GetObstacle(nextRoadCellModel.obstacle);
            nextRoadView = LevelController.Current.currGridView.GetElement(nextRoadCellModel.element);

            // The next cell's element slides to the fairy's starting spot while keeping its own z,
            // so the two visibly trade places.
            if (nextRoadView != null) {
                nextRoadBeginPos = nextRoadView.transform.localPosition;
                nextRoadMoveTarget = new Vector3(fairyMoveBeginPos.x, fairyMoveBeginPos.y, nextRoadBeginPos.z);
                nextRoadMoveSpeedV = speed * (nextRoadMoveTarget - nextRoadView.transform.localPosition);
            }

            // Grid coordinates map straight to local position, column to x and row to y.
            fairyMoveTarget = new Vector3(nextRoadCellModel.col, nextRoadCellModel.row, fairyMoveBeginPos.z);
            fairyMoveSpeedV = speed * (fairyMoveTarget - fairyView.transform.localPosition);

            switch (nextRoadCellModel.roadNodeModel.roadNodeType) {
                
                // Normal step: both halves slide, and DoneCheck swaps the two cells afterward.
                case RoadNodeModel.RoadNodeType.Normal: // normal road node

                fairyView.Walk(fairyCellModel.roadNodeModel.exitSide);
                fairyMoveOver = false;
                nextRoadMoveOver = false;

                if (nextRoadView != null && nextRoadCellModel.element != null) {
                    // The moving element is masked when it is not grid-unmasked and the fairy's
                    // cell lies outside the camera viewport.
                    nextRoadView.isGridMasked = !nextRoadCellModel.element.IsGridUnMasked && !GridCamera.current.viewport.IsIn(fairyCellModel.row, fairyCellModel.col);
                }

                SoundManager.Instance.GirlMove();

                break;

                // Head step: nothing slides; the fairy view jumps onto the head cell,
                // waitHeadPointOver halts Update, and the model change waits HEAD_POINT_WAIT_TIME.
                // Both move flags stay true, so DoneCheck is never reached for this node.
                case RoadNodeModel.RoadNodeType.CheckPointHead: // fairy head

                waitHeadPointOver = false;
                // show check point head anim
                if (nextRoadView != null) {
                    nextRoadView.ShowAnim("eliminate");
                }
                if (nextRoadObstacle != null) {
                    nextRoadObstacle.ShowAnim("eliminate");
                }
                if (nextRoadCellModel.HasAddition()) {
                    var head = LevelController.Current.currGridView.GetAddition(nextRoadCellModel.addition);
					LevelController.Current.currGridView.DestroyItem(head);
					head.ShowAnim("eliminate");
                }

                // After the pause the fairy takes the cell's element slot, the obstacle and
                // addition are broken with a value of 99, and the old element view is destroyed. A
                // camera target keeps the walk frozen until CameraMoveCompleteHead; otherwise the
                // last node ends the command here.
                fairyView.RunActions(new MTDelayTime(HEAD_POINT_WAIT_TIME), new MTCallFuncO((object a)=> {
                    
                    waitHeadPointOver = true;
                    if (nextRoadView == null) {
						nextRoadCellModel.AddElement(this.fairy);
                    }
					else {
						nextRoadCellModel.ReplaceElement(this.fairy);
					}
                    if (nextRoadCellModel != null) {
                        if (nextRoadObstacle != null) {
                            int forceBreakValue = 99;
                            nextRoadCellModel.BreakObstacle(ref forceBreakValue);
                            LevelController.Current.currGridView.DestroyItem(nextRoadObstacle);
                        }
                        if (nextRoadCellModel.HasAddition()) {
                            nextRoadCellModel.CrushAddition(99);
                            var head = LevelController.Current.currGridView.GetAddition(nextRoadCellModel.addition);
                            LevelController.Current.currGridView.DestroyItem(head);
                        }
                    }

                    this.fairy.SetPosition(nextRoadCellModel.row, nextRoadCellModel.col);
                    if (nextRoadView != null) {
						LevelController.Current.currGridView.DestroyItem(nextRoadView);

					}

                    if (neadPassRoadNodes.Count == 0) {
						fairyView.SetState(ElementFairy.State.Still);
                    }
                    if (nextRoadCellModel.roadNodeModel.cameraTarget > 0) {
                        GridCamera.current.MoveCompleteEvent += this.CameraMoveCompleteHead;
                        GridCamera.current.LookAt(nextRoadCellModel.roadNodeModel.cameraTarget, false);
                        cameraMoveOver = false;

                    } else if (neadPassRoadNodes.Count == 0) {

                        Done();
                    }
                }, true));
 
                if (nextRoadView != null) {
					fairyView.transform.localPosition = nextRoadView.transform.localPosition;
				}
				else {
					fairyView.transform.localPosition = new Vector3(nextRoadCellModel.col, nextRoadCellModel.row, 0);
				}

                SoundManager.Instance.GirlOutTeleporter();
                fairyView.SetState(ElementFairy.State.EnteringCheckPointHead);

                break;

                // Tail and destination steps slide only the fairy; nextRoadMoveOver stays true, so
                // the cell's element stays in place and its view is kept as lollipopView for
                // DoneCheck.
                case RoadNodeModel.RoadNodeType.CheckPointTail: // fairy tail

                fairyView.Walk(fairyCellModel.roadNodeModel.exitSide);
                SoundManager.Instance.GirlMove();
                fairyMoveOver = false;
                lollipopView = LevelController.Current.GetElementView(nextRoadCellModel.row, nextRoadCellModel.col);

                break;

                case RoadNodeModel.RoadNodeType.Destination: // fairy destination

                fairyView.Walk(fairyCellModel.roadNodeModel.exitSide);
                SoundManager.Instance.GirlMove();
                fairyMoveOver = false;
                lollipopView = LevelController.Current.GetElementView(nextRoadCellModel.row, nextRoadCellModel.col);

                break;
            }
        }
    }

    /// <summary>
    /// The slide ends once the distance from the start exceeds the whole step, compared as squared
    /// lengths; at 0.4 units per frame on a one-unit step, the third frame reaches 1.2 and is
    /// snapped to the target.
    /// </summary>
    private void FairyFly(float deltaTime) {

        if (fairyMoveOver) {
            return ;
        }

        Vector3 deltaPos = deltaTime * fairyMoveSpeedV;
        Vector3 currentPos = fairyView.transform.localPosition + deltaPos;

        if ((currentPos - fairyMoveBeginPos).sqrMagnitude > (fairyMoveTarget - fairyMoveBeginPos).sqrMagnitude) {

            currentPos = fairyMoveTarget;
            fairyMoveOver = true;

            DoneCheck();
        }

        fairyView.transform.localPosition = currentPos;
    }

    /// <summary>
    /// Same stepping as FairyFly for the next cell's element view, with its obstacle view following
    /// in x and y.
    /// </summary>
    private void ElementMove(float deltaTime) {

        if (nextRoadMoveOver) {
            return ;
        }

        // With no element view there is nothing to slide, so this half is marked finished without
        // calling DoneCheck; the fairy's finish calls it instead.
        if (nextRoadView == null) {
            nextRoadMoveOver = true;
            return ;  
        }

        Vector3 deltaPos = deltaTime * nextRoadMoveSpeedV;
        Vector3 currentPos = nextRoadView.transform.localPosition + deltaPos;

        if ((currentPos - nextRoadBeginPos).sqrMagnitude > (nextRoadMoveTarget - nextRoadBeginPos).sqrMagnitude) {
            
            currentPos = nextRoadMoveTarget;
            nextRoadMoveOver = true;

            DoneCheck();
        }

        nextRoadView.transform.localPosition = currentPos;

        if (nextRoadObstacle != null)
        {
            nextRoadObstacle.transform.localPosition = new Vector3(currentPos.x, currentPos.y, nextRoadView.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Called as each slide finishes; it returns until both are done, then applies the step's
    /// effects by node type.
    /// </summary>
    private void DoneCheck() {

        if (!fairyMoveOver || !nextRoadMoveOver) {
            return ;
        }

        switch (nextRoadCellModel.roadNodeModel.roadNodeType) {

            case RoadNodeModel.RoadNodeType.Head:

            break;

            // Tail: the vacated cell is locked and queued, and cameraMoveOver stays false to hold
            // the walk. After 2 s the tail cell is queued too and the camera pans, with
            // CameraMoveCompleteTail releasing the walk; without a camera target the walk resumes
            // at once. The lollipop view is destroyed 0.5 s after its cheer.
            case RoadNodeModel.RoadNodeType.CheckPointTail:

            cellNeadToReciveCell.Add(fairyCellModel);
            fairyCellModel.isDropLocked = true;
            SoundManager.Instance.GirlEatLollipop();
            cameraMoveOver = false;
            fairyView.SetState(ElementFairy.State.ExitintCheckPointTail);

            fairyView.RunActions(new MTDelayTime(1), new MTCallFuncO((object a)=> {

                SoundManager.Instance.GirlInTeleporter();
            }, true));

            fairyView.RunActions(new MTDelayTime(2), new MTCallFuncO((object a)=> {

                cellNeadToReciveCell.Add(nextRoadCellModel);
                nextRoadCellModel.isDropLocked = true;

                if (nextRoadCellModel.roadNodeModel.cameraTarget > 0) {

                    GridCamera.current.MoveCompleteEvent += this.CameraMoveCompleteTail;
                    GridCamera.current.LookAt(nextRoadCellModel.roadNodeModel.cameraTarget, false);

                } else {

                    Debug.LogWarning("should move camera here!!!!!");
                    cameraMoveOver = true;
                }
            }, true));

            lollipopView.ShowAnim("cheers");
            lollipopView.RunActions(new MTDelayTime(0.5f), new MTCallFuncO((object a) => {

                LevelController.Current.currGridView.DestroyItem(lollipopView);
            }, true));

            break;


            // Destination: Engine.ReplaceCell is applied to the destination and the fairy's cell,
            // and the old cell is queued and locked; one second later the fairy view is destroyed,
            // one target item is counted, gameWin is set and the command ends.
            case RoadNodeModel.RoadNodeType.Destination:

            Engine.Instance.ReplaceCell (this.nextRoadCellModel, this.fairyCellModel, true, true);
            cellNeadToReciveCell.Add(fairyCellModel);
            fairyCellModel.isDropLocked = true;
            SoundManager.Instance.GirlInTeleporter();
            fairyView.SetState(ElementFairy.State.DisapearDestination);
            lollipopView.ShowAnim("cheers");
            lollipopView.RunActions(new MTDelayTime(0.5f), new MTCallFuncO((object a) => {

            }, true));
            fairyView.RunActions(new MTDelayTime(1), new MTCallFuncO((object a)=> {
                
                LevelController.Current.currGridView.DestroyItem(fairyView);
                LevelController.Current.level.TryAddElimItemToTargets(ItemType.Element, 111, ElementColor.None, 1);
                gameWin = true;
                Done();
            }, true));

            break;


            // Normal: the fairy and the next cell trade places in the model; the vacated cell is
            // locked and queued, and the new cell may not receive drops until Done.
            case RoadNodeModel.RoadNodeType.Normal:

            Engine.Instance.SwapCell (this.fairyCellModel, this.nextRoadCellModel, true, true);
            fairyCellModel.isDropLocked = true;
            cellNeadToReciveCellNormal.Add(fairyCellModel);
            nextRoadCellModel.ForbidToReceive();

            LevelController.Current.currGridView.ResetItemZOrder(fairyView);

            if (neadPassRoadNodes.Count == 0) {
                fairyView.SetState(ElementFairy.State.Still);
            }
            // A camera pan defers the end to CameraMoveCompleteNormal; with no pan, the last node
            // ends the command right away.
            if (nextRoadCellModel.roadNodeModel.cameraTarget > 0) {

                GridCamera.current.MoveCompleteEvent += this.CameraMoveCompleteNormal;
                GridCamera.current.LookAt(nextRoadCellModel.roadNodeModel.cameraTarget, false);

                cameraMoveOver = false;

            } else if (neadPassRoadNodes.Count == 0) {
                fairyView.SetState(ElementFairy.State.Still);
                Done();
            }

            break;
        }
    }

    /// <summary>
    /// Each list is set to null once processed, which is why both are null-checked; an empty list
    /// is left as it is.
    /// </summary>
    private void SetEmptyCellsToRecive() {

        if (cellNeadToReciveCell != null) {
			if (this.cellNeadToReciveCell.Count != 0) {
				foreach (CellModel cell in this.cellNeadToReciveCell) {
					cell.isDropLocked = false;
					// Tail and destination cells are emptied before they are opened to drops.
					cell.RemoveElement ();
					cell.AllowToReceive();
				}
                this.cellNeadToReciveCell = null;
			}
		}

        if (cellNeadToReciveCellNormal != null) {
			if (this.cellNeadToReciveCellNormal.Count != 0) {
				foreach (var cell in this.cellNeadToReciveCellNormal) {
					cell.isDropLocked = false;
                    // Normal cells keep their contents and are reopened only when
                    // HasElement(ElementType.None) is false.
                    if(!cell.HasElement(ElementType.None)) {
					    cell.AllowToReceive();
                    }
				}
                this.cellNeadToReciveCellNormal = null;
			}
        }
    }

    /// <summary>
    /// Each camera handler unsubscribes itself first, so later camera moves do not call it again;
    /// the head and normal handlers also end the command when no nodes remain, while the tail
    /// handler only resumes the walk.
    /// </summary>
    private void CameraMoveCompleteHead(Vector3 pos) {

        GridCamera.current.MoveCompleteEvent -= this.CameraMoveCompleteHead;
        cameraMoveOver = true;

        if (neadPassRoadNodes.Count == 0) {
            Done();
        }
    }

    private void CameraMoveCompleteNormal(Vector3 pos) {

        GridCamera.current.MoveCompleteEvent -= this.CameraMoveCompleteNormal;
        cameraMoveOver = true;

        if (neadPassRoadNodes.Count == 0) {
            Done();
        }
    }

    private void CameraMoveCompleteTail(Vector3 pos) {

        GridCamera.current.MoveCompleteEvent -= this.CameraMoveCompleteTail;
        cameraMoveOver = true;
    }

    #endregion
}
