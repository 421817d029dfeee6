/*
 * Moves a camera holder through a queue of CameraMoveController segments and keeps a GridViewport
 * aligned with where the holder is. LookAt and LookAtSequence append segments that begin where the
 * last queued one ends. They fire the start event when the queue was empty and start the head
 * segment if needed. Update advances only the head each frame and moves the holder. When the head
 * finishes, Update either clears the queue and fires the complete event or starts the next segment
 * after a wait. Controller positions are grid coordinates times scale, while viewport offsets stay
 * in grid units.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class GridCamera : MonoBehaviour {

    private static GridCamera s_current;
    public Transform cameraHolder;
    /// <summary>
    /// 描述的是相机的当前或者即将到达位置（缩放后的数据）
    /// </summary>
    private Vector2 curOrTargetCameraPos;
    public delegate void MoveHandler(Vector3 position);

    public event MoveHandler MoveStartEvent;
    public event MoveHandler MovingEvent;
    public event MoveHandler MoveCompleteEvent;
    public event MoveHandler MoveCompleteEventLevelBegin;
    public static GridCamera current {
        get { return s_current; }
    }

    private GridViewport _viewport;
    /// <summary>
    /// The first entry is the running segment; later entries wait untouched until it is over.
    /// </summary>
    private LinkedList<CameraMoveController> moveCtls = new LinkedList<CameraMoveController>();
    private bool _isLevelBeginSequenceOver = false;
    private bool _isMoving = false;
    private float scale = 1.0f;
    private Stack<int> cameraIds;
    public bool isMoving {
        get { return _isMoving; }
    }
    public GridViewport viewport {
        get {
            return this._viewport;
        }
    }

    public bool isLevelBeginSequenceOver {
        get {
            return _isLevelBeginSequenceOver;
        }
    }

    void Awake() {
        s_current = this;
    }

    /// <summary>
    /// Fills the stack once from the current grid's camera target ids, then each call jumps
    /// straight to one popped id and returns it; once empty it returns 0 and is never refilled.
    /// </summary>
    public int UpdateForScreenShot() {
        if(cameraIds == null) {
            cameraIds = new Stack<int>();
            var keys = LevelController.Current.level.currentGrid.cameraTargets.Keys;
            foreach(var id in keys) {
                cameraIds.Push(id);
            }
        }
        if(cameraIds.Count == 0) {
            return 0;
        }
        var cameraId = cameraIds.Pop();
        LookAt(cameraId, true);
        return cameraId;
    }

    public void Init(int cameraRowCount, int cameraColCount , float scale) {
        this.scale = scale;
        // Takes the viewport object from the current grid view model, so later SetOffset calls
        // from UpdatePostionAndGrid change that object.
        this._viewport = LevelController.Current.currGridView.model.initViewPort;
        CameraTrackPath.instance.Init(LevelController.Current.currGridView.model.cameraTrackingPath);
    }

    public void LookAt(int cameraTarget, bool immediately) {
        LevelController.Current.level.curCameraTarget = cameraTarget;

        // Records the target on the level before queueing; the stored pos is used with x as column
        // and y as row.
        Vector2 pos = LevelController.Current.level.currentGrid.cameraTargets[cameraTarget].pos;
        LookAt(pos.x, pos.y, immediately);
    }

    public void LookAtGridInitPoint()
    {
        // With a begin sequence the camera jumps to its first id; otherwise to the center of the
        // grid range, e.g. minRow 0 and rowSpan 5 give row 0 + 4 * 0.5 = 2.
        var grid = LevelController.Current.level.currentGrid;
        //如果指定了开始动画路径的话
        if (grid.cameraSequenceLevelBegin != null)
        {
            LookAt(grid.cameraSequenceLevelBegin[0], true);
        }
        else
        {
            float row = grid.range.minRow + (grid.range.rowSpan - 1) * 0.5f;
            float col = grid.range.minCol + (grid.range.colSpan - 1) * 0.5f;
            LookAt(col, row, true);
        }
    }

    public void LookAtSequenceExceptFirst(int[] targetIds)
    {
        // Skips the first id; a negative id marks a stop, its absolute value is the target and a
        // segment ends there. For ids {3, 5, -7, 9} one segment runs through 5 to 7 and another
        // from 7 to 9. With fewer than two ids nothing is queued and the level-begin flag stays
        // false.
        if(targetIds == null || targetIds.Length <= 1)
            return;
        bool[] stops = new bool[targetIds.Length-1];
        var posArray = new Vector2[targetIds.Length-1];
        for (int i = 1; i < targetIds.Length; i++)
        {
            var key = targetIds[i];
            var pos = LevelController.Current.level.currentGrid.cameraTargets[Mathf.Abs(key)].pos;
            posArray[i - 1] = pos;
            stops[i - 1] = key < 0;
        }

        LookAtSequence(posArray, stops);
        // Hooked on the final segment of this sequence, so the flag and level-begin event follow
        // only after every earlier queued segment has finished.
        moveCtls.Last.Value.overCallBack = () =>
        {
            _isLevelBeginSequenceOver = true;
            CallMoveOverLevelBeginEvent();
        };
    }

    void OnDestroy() {
        s_current = null;
    }

    private void StartSequenceIfNotStarted() {
        // The head is started if it never began, or if it is an immediate one already over, which
        // is how a one-point segment, Over straight from Init, still updates curOrTargetCameraPos.
        CameraMoveController first = this.moveCtls.First.Value;
        if(first != null && (first.state == CameraMoveController.State.NotStarted
            || (first.immediatelyOver && first.IsOver()))) {
            first.Start();
            var endPos = first.GetEndPos();
            curOrTargetCameraPos = new Vector2(endPos.x, endPos.y);
        }
    }

    public bool IsCurrentOrTargetPosScaled(Vector2 pos) {
        // Exact Vector2 equality, so pos must be in scaled units; the NotScaled variant multiplies
        // by scale first.
        return curOrTargetCameraPos.Equals(pos);
    }

    public bool InCurrentOrTargetPosNotScaled(Vector2 pos) {
        return IsCurrentOrTargetPosScaled(pos * scale);
    }

    void Update() {
        // 检查移动队列
        if(moveCtls.Count != 0) {
            CameraMoveController cmc = moveCtls.First.Value;

            float speedRatio = 1.0f;
            // Any touch doubles the time step, so waits and motion both run twice as fast.
            if(Input.touchCount > 0) {
                speedRatio = 2.0f;
            }
            Vector3 newPos = cmc.UpdatePos(Time.deltaTime * speedRatio);

            UpdatePostionAndGrid(newPos);

            // The finished segment's callback runs only after the queue is updated: a lone segment
            // clears the queue and fires the complete event first, otherwise the next segment gets
            // CommonConfig.cameraWaitTime as its head wait and is started.
            if(cmc.IsOver()) {
                if(moveCtls.Count == 0) {
                    Debug.LogError("this should not happend!!");
                } else if(moveCtls.Count == 1) {
                    moveCtls.Clear();
                    CallMoveOverEvent();
                } else {
                    moveCtls.RemoveFirst();
                    var ncmc = moveCtls.First.Value;
                    ncmc.headWaitTime = CommonConfig.cameraWaitTime;
                    ncmc.Start();
                    var endPos = ncmc.GetEndPos();
                    curOrTargetCameraPos = new Vector2(endPos.x, endPos.y);
                }
                cmc.OverNotification();
            } else {
                CallMovingEvent();
            }
        }
    }

    private void UpdatePostionAndGrid(Vector3 newPos) {
        cameraHolder.position = newPos;
        // Inverts GridViewport's center formula: scale 2, x 8 and 5 columns give 8 / 2 - 2.5 + 0.5
        // = 2 as the column offset.
        _viewport.SetOffset(newPos.x / scale - LevelController.Current.level.currentGrid.cameraColCount * 0.5f + 0.5f,
            newPos.y / scale - LevelController.Current.level.currentGrid.cameraRowCount * 0.5f + 0.5f);
    }

    private void LookAt(float x, float y, bool immediately) {
        if(moveCtls.Count == 0) {
            CallMoveStartEvent();
        }
        CameraMoveController cmc = new CameraMoveController(immediately);
        // An immediate move has a single point, so its controller is Over from Init and the holder
        // jumps there when Update reaches it; otherwise the path runs from the end of the last
        // queued move, keeping the holder's z.
        if(immediately) {
            cmc.Init(new Vector3[] {
                new Vector3(x * scale, y * scale, cameraHolder.position.z)
            });
        } else {
            cmc.Init(new Vector3[] {
                GetCameraEndPos(),
                new Vector3(x * scale, y * scale, cameraHolder.position.z)
            });
        }
        moveCtls.AddLast(cmc);
        StartSequenceIfNotStarted();
    }

    private Vector3 GetPositionFromVector2(Vector2 pos) {
        return new Vector3(pos.x, pos.y, cameraHolder.position.z);
    }

    private Vector3 GetCameraEndPos() {
        // Chaining from the last queued segment's end lets appended paths continue where earlier
        // ones stop, not from where the holder is now.
        if(moveCtls.Count > 0)
            return moveCtls.Last.Value.GetEndPos();
        return cameraHolder.position;
    }

    /// <summary>
    /// positions 需要走的点
    /// stops 如果stops 与positions 个数相同， 则stops[i]代表 positions[i]是否是一个停止位置
    /// </summary>
    public void LookAtSequence(Vector2[] positions, bool[] stops = null) {
        // Positions are scaled into world units; each stop, and always the last position, closes a
        // segment, and the next one restarts at that segment's end. When given, stops must be at
        // least as long as positions.
        if(moveCtls.Count == 0) {
            CallMoveStartEvent();
        }

        List<Vector3> poss = new List<Vector3>();
        poss.Add(GetCameraEndPos());

        for(int i = 0; i < positions.Length; i++) {
            poss.Add(GetPositionFromVector2(positions[i] * scale));

            if((stops != null && stops[i]) || i == positions.Length - 1) {
                CameraMoveController _cmc = new CameraMoveController(false);
                _cmc.Init(poss.ToArray());
                moveCtls.AddLast(_cmc);
                poss.Clear();
                poss.Add(GetCameraEndPos());
            }
        }
        StartSequenceIfNotStarted();
    }

    private void CallMoveStartEvent() {
        _isMoving = true;
        if(MoveStartEvent != null) {
            MoveStartEvent(cameraHolder.position);
        }
    }

    private void CallMovingEvent() {
        if(MovingEvent != null) {
            MovingEvent(cameraHolder.position);
        }
    }

    private void CallMoveOverEvent() {
        _isMoving = false;
        if(MoveCompleteEvent != null) {
            MoveCompleteEvent(cameraHolder.position);
        }
    }

    private void CallMoveOverLevelBeginEvent() {
        if (MoveCompleteEventLevelBegin != null) {
            MoveCompleteEventLevelBegin (cameraHolder.position);
        }
    }

    /// <summary>
    /// Moves along a polyline with acceleration a up to maxSpeed and an equal braking phase;
    /// UpdatePos steps the state through NotStarted, HeadWaiting, Moving, TailWaing and Over.
    /// </summary>
    public class CameraMoveController { // 相机移动队列控制器,一个实例表示一个子移动队列
        public State state;
        /// <summary>
        /// Both waits are seconds counted down by UpdatePos; leftover time is not carried into the
        /// next state.
        /// </summary>
        public float headWaitTime;
        public float tailWaitTime;
        /// <summary>
        /// 描述相机需要走的路程
        /// </summary>
        private float length;

        /// <summary>
        /// 已经移动的距离
        /// </summary>
        private float curLength;

        /// <summary>
        /// 这是一个很短的路程， 那么移动effect将不会完全符合设置值， 只是一个粗略意义上的缓入缓出
        /// </summary>
        private bool justEase;

        private float easeTime;
        private float passTime;

        /// <summary>
        /// With these values justEaseMaxLength is 100 / 12, about 8.33: the distance to reach
        /// maxSpeed and brake back to zero.
        /// </summary>
        private float a = 12f;
        private float maxSpeed = 10f;

        /// <summary>
        /// 这是一个使用缓动的最大长度
        /// </summary>
        private float justEaseMaxLength;

        /// <summary>
        /// Each node holds a leg's start point, unit direction to the next point and the cumulative
        /// distance at that start; the last node has zero direction.
        /// </summary>
        private LinkedList<Node> nodes = new LinkedList<Node>();
        private float totalTime;
        private Vector3 _curPos = Vector3.zero;
        private LinkedListNode<Node> curNode;
        public readonly bool immediatelyOver;

        public Action overCallBack;

        public struct Node {
            public Vector3 pos;
            public Vector3 direction;
            public float beginLength;
            public Node(Vector3 pos, Vector3 direction, float beginLength) {
                this.pos = pos;
                this.direction = direction;
                this.beginLength = beginLength;
            }
        }

        public enum State {
            NotStarted,
            HeadWaiting,
            Moving,
            TailWaing,
            Over,
        }

        public CameraMoveController(bool immediatelyOver = false) {
            this.immediatelyOver = immediatelyOver;
            // 按照最大速度达到后再需要等待匀速运动的最大距离
            justEaseMaxLength = maxSpeed * maxSpeed / a;
        }

        public Vector3 GetEndPos() {
            return nodes.Last.Value.pos;
        }

        /// <summary>
        /// Resets all progress so a controller can be reused. No points leaves it Over with no
        /// nodes; one point leaves it Over, sitting on that point.
        /// </summary>
        public void Init(List<Vector3> poss) {
            length = 0;
            nodes = new LinkedList<Node>();
            curLength = 0;
            justEase = false;
            easeTime = 0;
            passTime = 0;
            totalTime = 0;
            _curPos = Vector3.zero;

            int count = poss.Count;
            if(count == 0) {
                state = State.Over;
                return;
            }
            if(count == 1) {
                nodes.AddLast(new Node(poss[0], Vector3.zero, 0));
                curNode = nodes.First;
                _curPos = curNode.Value.pos;
                state = State.Over;
                return;
            }
            if(count == 2) {
                nodes.AddLast(new Node(poss[0], (poss[1] - poss[0]).normalized, length));
                nodes.AddLast(new Node(poss[1], Vector3.zero, (poss[1] - poss[0]).magnitude));

                length += (poss[1] - poss[0]).magnitude;

            } else {
                // A zero-length leg gets a zero direction, since Unity normalizes a near-zero
                // vector to zero.
                nodes.AddLast(new Node(poss[0], (poss[1] - poss[0]).normalized, length));
                length += (poss[1] - poss[0]).magnitude;

                for(int i = 1; i < count - 1; i++) {
                    var diff = poss[i + 1] - poss[i];
                    nodes.AddLast(new Node(poss[i], diff.normalized, length));
                    length += diff.magnitude;
                }

                nodes.AddLast(new Node(poss[count - 1], Vector3.zero, length));
            }

            curNode = nodes.First;
            _curPos = curNode.Value.pos;
            // Short path: accelerate for half the time then brake, so easeTime = 2 * sqrt(L / a),
            // and L 3 gives 1 s. Long path: easeTime = 2 * maxSpeed / a, about 1.67 s, plus
            // cruising, so L 18.33 gives 1.67 + 10 / 10 = 2.67 s.
            justEase = length <= justEaseMaxLength;
            if(justEase) {
                easeTime = Mathf.Sqrt((float)length / a) * 2;
                totalTime = easeTime;
            } else {
                easeTime = justEaseMaxLength * 2 / (float)maxSpeed;
                totalTime = easeTime + (length - justEaseMaxLength) / (float)maxSpeed;
            }
            state = State.NotStarted;
        }

        public void Init(params Vector3[] poss) {
            Init(new List<Vector3>(poss));
        }

        public void ImmediatelyOver() {
            state = State.Over;
        }

        public void Start() {
            state = State.HeadWaiting;
            // An immediate controller skips both waits and the motion.
            if(immediatelyOver) {
                ImmediatelyOver();
            }
        }

        public bool IsOver() {
            return state == State.Over;
        }

        public void OverNotification() {
            if(overCallBack != null) {
                overCallBack();
            }
        }

        /// <summary>
        /// Distance follows the phases chosen in Init: 0.5 * a * t squared while accelerating,
        /// cruising at maxSpeed from half of justEaseMaxLength (about 4.17), and braking mirrored
        /// from the end.
        /// </summary>
        private void UpdateMoving(float deltaTime) {
            passTime += deltaTime;
            if(justEase) {
                if(passTime * 2 < totalTime) {
                    curLength = 0.5f * a * passTime * passTime;
                } else {
                    curLength = length - 0.5f * a * (totalTime - passTime) * (totalTime - passTime);
                }
            } else {
                if(passTime < easeTime * 0.5f) {
                    curLength = 0.5f * a * passTime * passTime;
                } else if(passTime >= totalTime - easeTime * 0.5) {
                    curLength = length - (totalTime - passTime) * (totalTime - passTime) * a * 0.5f;
                } else {
                    curLength = (float)justEaseMaxLength * 0.5f + (passTime - easeTime * 0.5f) * maxSpeed;
                }
            }

            // The leg must be chosen before the position is interpolated along it; past totalTime
            // the position snaps to the last point and tail waiting begins.
            RefreshCurNode(curLength);
            if(passTime >= totalTime) {
                _curPos = nodes.Last.Value.pos;
                state = State.TailWaing;
            } else {
                _curPos = curNode.Value.pos + curNode.Value.direction * (curLength - curNode.Value.beginLength);
            }
        }

        public Vector3 UpdatePos(float deltaTime) {
            // NotStarted and Over leave the position as is, so the last computed point is
            // returned.
            switch(state) {
                case State.HeadWaiting: {
                        headWaitTime -= deltaTime;
                        if(headWaitTime <= 0) {
                            state = State.Moving;
                        }
                    }
                    break;
                case State.TailWaing: {
                        tailWaitTime -= deltaTime;
                        if(tailWaitTime <= 0) {
                            state = State.Over;
                        }
                    }
                    break;
                case State.Moving: {
                        UpdateMoving(deltaTime);
                    }
                    break;
            }
            return _curPos;
        }

        /// <summary>
        /// Moves curNode forward only, recursing past several short legs in one frame if needed; at
        /// or past the full length it stops, leaving the final snap to UpdateMoving.
        /// </summary>
        private void RefreshCurNode(float curLength) {
            if(curLength >= length) {
                return;
            }
            if(curNode.Next == null) {
                return;
            }
            if(curLength >= curNode.Next.Value.beginLength) {
                curNode = curNode.Next;
                RefreshCurNode(curLength);
            }
        }


    }
}
