/*
 * Models one node of a road path in a level-editor cell: its node kind, the directions the road
 * enters and leaves by, and teleport IDs for checkpoint ends. Directions live as indices into
 * LECellProperty.fourDirections and are changed by SetData or UpdateDirection. The static Parse
 * methods convert them to the level file's entry and exit sides during Deserialize and Serialize.
 * Start, checkpoint-tail and destination nodes need a matching LEElement on the same cell, which
 * ValidateDependencies creates or retypes and RemoveDependencies takes away. UpdateView picks and
 * rotates a sprite from kind and directions and shows the teleport ID flags.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;

namespace LevelEditor
{
    public class LERoad : LECellProperty
    {
        /// <summary>
        /// The node kinds as the level data stores them: a checkpoint tail is a teleport's entry
        /// (teleInId) and a checkpoint head its exit (teleOutId).
        /// </summary>
        public static class RoadNodeType
        {
            public const int Start = (int)RoadNodeModel.RoadNodeType.Head;
            public const int End = (int)RoadNodeModel.RoadNodeType.Destination;
            public const int TeleportIn = (int)RoadNodeModel.RoadNodeType.CheckPointTail;
            public const int TeleportOut = (int)RoadNodeModel.RoadNodeType.CheckPointHead;
        }

        [SerializeField] private RoadNodeModel.RoadNodeType _type;
        /// <summary>
        /// Both direction indices point into fourDirections; the setters below only accept
        /// directions found there.
        /// </summary>
        [SerializeField] private int _inDirectionIndex;
        [SerializeField] private int _outDirectionIndex;
        [SerializeField] private int _teleInId; // for checkpoint-tail only
        [SerializeField] private int _teleOutId; // for checkpoint-head only

        public RoadNodeModel.RoadNodeType type { get { return this._type; } }
        public Direction inDirection
        {
            get { return LECellProperty.fourDirections[this._inDirectionIndex]; }
            // A direction not found in fourDirections (IndexOf gives -1) leaves the index
            // unchanged, so the getter never indexes with -1.
            private set { var i = System.Array.IndexOf(LECellProperty.fourDirections, value); if (i != -1) _inDirectionIndex = i; }
        }
        public Direction outDirection
        {
            get { return LECellProperty.fourDirections[this._outDirectionIndex]; }
            private set { var i = System.Array.IndexOf(LECellProperty.fourDirections, value); if (i != -1) _outDirectionIndex = i; }
        }
        public int teleInId { get { return this._teleInId; } }
        public int teleOutId { get { return this._teleOutId; } }

        public override string PropertyName() { return "Road"; }

        /// <summary>
        /// Replaces all node data in one call and then syncs the cell's LEElement to the new kind.
        /// The sprite is only rebuilt once _isStarted is set, so earlier calls change data only.
        /// </summary>
        public void SetData(RoadNodeModel.RoadNodeType type,
                            Direction inDirection = Direction.Right,
                            Direction outDirection = Direction.Right,
                            int teleInId = 0,
                            int teleOutId = 0)
        {
            this._type = type;
            this.inDirection = inDirection;
            this.outDirection = outDirection;
            this._teleInId = teleInId;
            this._teleOutId = teleOutId;
            this.ValidateDependencies();
            if (this._isStarted)
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Edits the directions in response to a drawn direction and returns true only when either
        /// index changed; Direction.None is rejected up front.
        /// </summary>
        public override bool UpdateDirection(Direction direction, bool isOut, bool reset)
        {
            if (direction == Direction.None) { return false; }
            var oldinDirectionIndex = this._inDirectionIndex;
            var oldoutDirectionIndex = this._outDirectionIndex;
            // A reset makes the node straight in the given direction, e.g. Up gives in = out = Up.
            if (reset)
            {
                this.inDirection = direction;
                this.outDirection = direction;
            }
            else
            {
                var newV2 = DirectionUtil.dirToV2(direction);
                var inV2 = DirectionUtil.dirToV2(this.inDirection);
                var outV2 = DirectionUtil.dirToV2(this.outDirection);
                // isForward here is true when in and out are perpendicular, that is when the node
                // is a turn.
                var isForward = Vector2.Dot(inV2, outV2) == 0f;
                if (isForward)
                {
                    // With unit axis vectors, the new direction on a turn lies along exactly one
                    // leg and replaces it. For example, in Right, out Up and a new Left give |dot|
                    // 1 with in, so in becomes Left and the node stays a turn.
                    if (Mathf.Abs(Vector2.Dot(newV2, inV2)) == 1f)
                    {
                        this.inDirection = direction;
                    }
                    else if (Mathf.Abs(Vector2.Dot(newV2, outV2)) == 1f)
                    {
                        this.outDirection = direction;
                    }
                }
                else
                {
                    // On a straight node, a perpendicular direction bends it, and isOut decides
                    // whether the exit or the entry takes the new direction. A direction along the
                    // road instead turns both ends to it.
                    if (Mathf.Abs(Vector2.Dot(newV2, inV2)) == 0f)
                    {
                        if (isOut)
                        {
                            this.outDirection = direction;
                        }
                        else
                        {
                            this.inDirection = direction;
                        }
                    }
                    else
                    {
                        this.inDirection = direction;
                        this.outDirection = direction;
                    }
                }
            }
            // The result compares indices, not requests, so setting a direction equal to the
            // current one reports no change and skips the redraw.
            var newV2Angle = (this._inDirectionIndex != oldinDirectionIndex || this._outDirectionIndex != oldoutDirectionIndex);
            if (newV2Angle && this._isStarted)
            {
                this.UpdateView();
            }
            return newV2Angle;
        }

        public override bool Equals(LECellProperty other)
        {
            if (other is LERoad)
            {
                var road = other as LERoad;
                return road._type == this._type
                    && road._inDirectionIndex == this._inDirectionIndex
                    && road._outDirectionIndex == this._outDirectionIndex
                    && road._teleInId == this._teleInId
                    && road._teleOutId == this._teleOutId;
            }
            return false;
        }

        public override System.Collections.Generic.List<RectTransform> GetPropertyInfoView(bool includeTitle)
        {
            // The caller's includeTitle is replaced: only checkpoint ends, which get an ID field
            // below, get a title.
            includeTitle = _type == RoadNodeModel.RoadNodeType.CheckPointTail || _type == RoadNodeModel.RoadNodeType.CheckPointHead;
            var ret = base.GetPropertyInfoView(includeTitle);
            
            // A checkpoint tail edits teleInId and a checkpoint head edits teleOutId; other kinds
            // get no fields.
            if (_type == RoadNodeModel.RoadNodeType.CheckPointTail)
            {
                var inIdView = PropertyViewManager.Current.CreateInputView();
                // The string argument is ignored; the number parsed by the view is stored.
                System.Action<string> inIdAction = (a) =>
                {
                    this._teleInId = inIdView.numberValue;
                };
                inIdView.SetView("In ID", this._teleInId.ToString(), true, inIdAction);
                ret.Add(inIdView.transform as RectTransform);
            }
            
            if (_type == RoadNodeModel.RoadNodeType.CheckPointHead)
            {
                var outIdView = PropertyViewManager.Current.CreateInputView();
                System.Action<string> outIdAction = (a) =>
                {
                    this._teleOutId = outIdView.numberValue;
                };
                outIdView.SetView("Out ID", this._teleOutId.ToString(), true, outIdAction);
                ret.Add(outIdView.transform as RectTransform);
            }
            
            return ret;
        }

        /// <summary>
        /// Copies the raw indices and IDs field by field, so neither setter validation nor
        /// dependency sync happens here.
        /// </summary>
        public override bool CopyFrom(LECellProperty other)
        {
            var road = other as LERoad;
            if (road == null)
            {
                return false;
            }
            this._type = road._type;
            this._inDirectionIndex = road._inDirectionIndex;
            this._outDirectionIndex = road._outDirectionIndex;
            this._teleInId = road._teleInId;
            this._teleOutId = road._teleOutId;
            return base.CopyFrom(other);
        }

        public override void OnRemoveFromCell()
        {
            // Runs before the base handler, so the cell's road-linked LEElement is cleared first.
            RemoveDependencies();
            base.OnRemoveFromCell();
        }

        /// <summary>
        /// Reports whether the cell holds the LEElement this node kind needs; kinds with no need,
        /// or a property not attached to a cell, always pass.
        /// </summary>
        public override bool CheckDependencies()
        {
            var elementType = GetDependentElementType();
            if (elementType != ElementType.None)
            {
                var cellView = this.cellView;
                if (cellView != null)
                {
                    var ele = cellView.GetProperty<LEElement>();
                    if (ele == null || ele.type != elementType)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Makes the cell match the node kind. A missing element is created through
        /// LECellViewManager.Current and added, a wrong one is retyped, and for kinds with no
        /// needed element any road-linked element is removed.
        /// </summary>
        public override void ValidateDependencies()
        {
            var elementType = GetDependentElementType();
            if (elementType != ElementType.None)
            {
                var cellView = this.cellView;
                if (cellView != null)
                {
                    var ele = cellView.GetProperty<LEElement>();
                    if (ele == null)
                    {
                        // Without a current manager no element is created, so CheckDependencies
                        // keeps returning false for this cell.
                        if (LECellViewManager.Current != null)
                        {
                            ele = LECellViewManager.Current.CreateCellProperty<LEElement>();
                            ele.SetData(elementType);
                            cellView.AddProperty(ele, true);
                        }
                    }
                    else
                    {
                        if (ele.type != elementType)
                        {
                            ele.SetData(elementType);
                        }
                    }
                }
            }
            else
            {
                RemoveDependencies();
            }
        }

        public override bool CanDeserialize(MTJSONObject cellData)
        {
            return cellData["roadNode"] != null;
        }

        public override bool Deserialize(MTJSONObject cellData)
        {
            var roadNode = cellData["roadNode"];
            if (roadNode != null)
            {
                _type = (RoadNodeModel.RoadNodeType)roadNode["nodeType"].i;
                // Entry sides map to the opposite direction (entrySide Up gives in Down), while
                // exit sides map to the same direction.
                var inDir = ParseEntrySideToInDirection((RoadNodeModel.NextRoadNodeDirection)roadNode.GetInt("entrySide"));
                var outDir = ParseExitSideToOutDirection((RoadNodeModel.NextRoadNodeDirection)roadNode.GetInt("exitSide"));
                // When one side parses to None it copies the other, so a node that stores only an
                // exit side gets in equal to out, which UpdateView draws as straight.
                if (inDir == Direction.None) { inDir = outDir; }
                else if (outDir == Direction.None) { outDir = inDir; }
                // Both directions become indices, with 3 passed as GetFourDirectionIndex's second
                // argument.
                _inDirectionIndex = LECellProperty.GetFourDirectionIndex(inDir, 3);
                _outDirectionIndex = LECellProperty.GetFourDirectionIndex(outDir, 3);
                _teleInId = roadNode.GetInt("teleInId");
                _teleOutId = roadNode.GetInt("teleOutId");
                return base.Deserialize(cellData);
            }
            return false;
        }

        public override bool Serialize(MTJSONObject cellData)
        {
            var roadNode = cellData["roadNode"];
            // An existing "roadNode" dict is reused, and a missing or non-dict value is replaced
            // by a fresh one added to the cell.
            if (roadNode == null || roadNode.isDict == false)
            {
                roadNode = MTJSONObject.CreateDict();
                cellData.Add("roadNode", roadNode);
            }
            roadNode.Set("nodeType", (int)_type);
            
            // Start and checkpoint-head nodes store no entry side, and checkpoint-tail and
            // destination nodes store no exit side. Removing the unused key clears any value left
            // from an earlier kind.
            if (_type != RoadNodeModel.RoadNodeType.Head && _type != RoadNodeModel.RoadNodeType.CheckPointHead)
            {
                roadNode.Set("entrySide", (int)ParseInDirectionToEntrySide(LECellProperty.fourDirections[_inDirectionIndex]));
            }
            else
            {
                roadNode.Remove("entrySide");
            }
            if (_type != RoadNodeModel.RoadNodeType.CheckPointTail && _type != RoadNodeModel.RoadNodeType.Destination)
            {
                roadNode.Set("exitSide", (int)ParseOutDirectionToExitSide(LECellProperty.fourDirections[_outDirectionIndex]));
            }
            else
            {
                roadNode.Remove("exitSide");
            }
            
            // Only the matching checkpoint end keeps its teleport ID in the file; other kinds drop
            // the key even if the field still holds an old value.
            if (_type == RoadNodeModel.RoadNodeType.CheckPointTail)
            {
                roadNode.Set("teleInId", _teleInId);
            }
            else
            {
                roadNode.Remove("teleInId");
            }
            
            if (_type == RoadNodeModel.RoadNodeType.CheckPointHead)
            {
                roadNode.Set("teleOutId", _teleOutId);
            }
            else
            {
                roadNode.Remove("teleOutId");
            }
            return base.Serialize(cellData);
        }

        public override void RemoveSelfFromCellData(MTJSONObject cellData)
        {
            cellData.Remove("roadNode");
        }

        protected override void UpdateView()
        {
            var outDir = LECellProperty.fourDirections[_outDirectionIndex];
            var outV2 = DirectionUtil.dirToV2(outDir);
            var inDir = LECellProperty.fourDirections[_inDirectionIndex];
            var inV2 = DirectionUtil.dirToV2(inDir);
            // isForward here is true whenever in and out differ, and normal nodes then use the
            // Turn image.
            var isForward = outDir != inDir;
            // isOpening marks turns whose cross product out × in is not positive. With Up as (0,1)
            // and Right as (1,0), in Right and out Up give 0·0 − 1·1 = −1, so the sprite is
            // mirrored on x and rotated 90 degrees. In Up and out Right give 1, so there is no
            // mirror and the rotation is 180.
            var isOpening = isForward && !(outV2.x * inV2.y - outV2.y * inV2.x > 0f);

            // Sprite names start with "LERoad" and the kind name; normal nodes add Turn or
            // Forward.
            var imageName = "LERoad"+_type.ToString();
            var newScale = new Vector3(1f, 1f, 1f);
            var newAngles = new Vector3(0f, 0f, 0f);
            if (_type == RoadNodeModel.RoadNodeType.Normal)
            {
                imageName += isForward ? "Turn" : "Forward";
                if (isOpening) { newScale.x *= -1; }
                // Straight nodes rotate by out: Right gives 180, Left 0, Up -90 and Down 90.
                if (outDir == Direction.Up) { newAngles.z = isOpening ? 90 : -90; }
                else if (outDir == Direction.Down) { newAngles.z = isOpening ? -90 : 90; }
                else if (outDir == Direction.Left) { newAngles.z = isOpening ? 180 : 0; }
                else { newAngles.z = isOpening ? 0 : 180; }
            }
            else
            {
                // Other kinds rotate by the one side they store in JSON: the entry for checkpoint
                // tails and destinations, the exit for the rest. Right is 0, Up 90, Left 180 and
                // Down -90.
                Direction angleDir = (_type == RoadNodeModel.RoadNodeType.CheckPointTail || _type == RoadNodeModel.RoadNodeType.Destination) ? inDir : outDir;
                if (angleDir == Direction.Up) { newAngles.z = 90; }
                else if (angleDir == Direction.Down) { newAngles.z = -90; }
                else if (angleDir == Direction.Left) { newAngles.z = 180; }
                else { newAngles.z = 0; }
            }
            
            SetSprite(LEAssets.current.GetSprite(imageName, false));
            this.transform.localScale = newScale;
            this.transform.localEulerAngles = newAngles;
            
            // In the scene each checkpoint end shows its ID flag at the cell centre and drops the
            // other flag, which clears a stale flag when the kind changes; in the UI both flags
            // go.
            if (!this.isUI)
            {
                if (_type == RoadNodeModel.RoadNodeType.CheckPointTail)
                {
                    LECellProperty.AddIDFlag(_teleInId, this.transform, new Vector3(0, 0, -0.00001f), "InIDFlag");
                }
                else
                {
                    LECellProperty.RemoveIDFlag(this.transform, "InIDFlag");
                }

                if (_type == RoadNodeModel.RoadNodeType.CheckPointHead)
                {
                    LECellProperty.AddIDFlag(_teleOutId, this.transform, new Vector3(0, 0, -0.00001f), "OutIDFlag");
                }
                else
                {
                    LECellProperty.RemoveIDFlag(this.transform, "OutIDFlag");
                }
            }
            else
            {
                LECellProperty.RemoveIDFlag(this.transform, "InIDFlag");
                LECellProperty.RemoveIDFlag(this.transform, "OutIDFlag");
            }

            base.UpdateView();
        }

        /// <summary>
        /// Round trip: in Right → entrySide Left → in Right; any side other than the four gives
        /// None.
        /// </summary>
        public static Direction ParseEntrySideToInDirection(RoadNodeModel.NextRoadNodeDirection entrySide)
        {
            switch (entrySide)
            {
                case RoadNodeModel.NextRoadNodeDirection.Up: return Direction.Down;
                case RoadNodeModel.NextRoadNodeDirection.Down: return Direction.Up;
                case RoadNodeModel.NextRoadNodeDirection.Right: return Direction.Left;
                case RoadNodeModel.NextRoadNodeDirection.Left: return Direction.Right;
                default: return Direction.None;
            }
        }

        /// <summary>
        /// Inverse of ParseEntrySideToInDirection: in Up gives entrySide Down.
        /// </summary>
        public static RoadNodeModel.NextRoadNodeDirection ParseInDirectionToEntrySide(Direction inDirection)
        {
            switch (inDirection)
            {
                case Direction.Up: return RoadNodeModel.NextRoadNodeDirection.Down;
                case Direction.Down: return RoadNodeModel.NextRoadNodeDirection.Up;
                case Direction.Left: return RoadNodeModel.NextRoadNodeDirection.Right;
                case Direction.Right: return RoadNodeModel.NextRoadNodeDirection.Left;
                default: return RoadNodeModel.NextRoadNodeDirection.None;
            }
        }

        /// <summary>
        /// Exit sides and out directions match one to one by name; other values give None.
        /// </summary>
        public static Direction ParseExitSideToOutDirection(RoadNodeModel.NextRoadNodeDirection exitSide)
        {
            switch (exitSide)
            {
                case RoadNodeModel.NextRoadNodeDirection.Up: return Direction.Up;
                case RoadNodeModel.NextRoadNodeDirection.Down: return Direction.Down;
                case RoadNodeModel.NextRoadNodeDirection.Left: return Direction.Left;
                case RoadNodeModel.NextRoadNodeDirection.Right: return Direction.Right;
                default: return Direction.None;
            }
        }

        /// <summary>
        /// Inverse of the method above; None or any other value gives NextRoadNodeDirection.None.
        /// </summary>
        public static RoadNodeModel.NextRoadNodeDirection ParseOutDirectionToExitSide(Direction outDirection)
        {
            switch (outDirection)
            {
                case Direction.Up: return RoadNodeModel.NextRoadNodeDirection.Up;
                case Direction.Down: return RoadNodeModel.NextRoadNodeDirection.Down;
                case Direction.Left: return RoadNodeModel.NextRoadNodeDirection.Left;
                case Direction.Right: return RoadNodeModel.NextRoadNodeDirection.Right;
                default: return RoadNodeModel.NextRoadNodeDirection.None;
            }
        }

        /// <summary>
        /// Start needs a Fairy, a checkpoint tail a Lollipop and a destination a FairyDestination;
        /// every other kind needs none.
        /// </summary>
        private ElementType GetDependentElementType()
        {
            var elementType = ElementType.None;
            switch (_type)
            {
                case RoadNodeModel.RoadNodeType.Head: elementType = ElementType.Fairy; break;
                case RoadNodeModel.RoadNodeType.CheckPointTail: elementType = ElementType.Lollipop; break;
                case RoadNodeModel.RoadNodeType.Destination: elementType = ElementType.FairyDestination; break;
            }
            return elementType;
        }

        /// <summary>
        /// Only elements of the three road-linked types are removed, so an unrelated LEElement on
        /// the cell stays.
        /// </summary>
        private void RemoveDependencies()
        {
            var cellView = this.cellView;
            if (cellView != null)
            {
                var ele = cellView.GetProperty<LEElement>();
                if (ele != null)
                {
                    switch (ele.type)
                    {
                        case ElementType.Fairy:
                        case ElementType.Lollipop:
                        case ElementType.FairyDestination:
                            cellView.RemoveProperty(typeof(LEElement));
                            break;
                    }
                }
            }
        }
    }
}
