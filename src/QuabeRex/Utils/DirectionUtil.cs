/*
 * Converts between Direction values, grid step vectors and the ints that config files store.
 * dirToV2 and v2ToDir undo each other for the eight directions and None, because v2ToDir looks
 * only at component signs. intToV2 and v2ToInt chain the int conversion with those two methods.
 * GetOppositeDiretion pairs each direction with the one whose vector is negated.
 */
using UnityEngine;

namespace QuabeRex.Utils
{
    /// <summary>
    /// Direction to grid vector: x is the column step, y the row step (Up is row + 1, so
    /// Vector2.up); diagonals combine both.
    /// </summary>
    public static class DirectionUtil
    {
        /// <summary>
        /// Returned for None and for any value without a case, so callers get zero movement rather
        /// than an error.
        /// </summary>
        public static readonly Vector2 v2None = Vector2.zero;
        public static readonly Vector2 v2LeftUp = new Vector2(-1, 1);
        public static readonly Vector2 v2RightUp = new Vector2(1, 1);
        public static readonly Vector2 v2LeftDown = new Vector2(-1, -1);
        public static readonly Vector2 v2RightDown = new Vector2(1, -1);

        /// <summary>
        /// An extension method, so it can be called as dir.dirToV2().
        /// </summary>
        public static Vector2 dirToV2(this Direction dir)
        {
            switch (dir)
            {
                case Direction.Up: return Vector2.up;
                case Direction.Down: return Vector2.down;
                case Direction.Left: return Vector2.left;
                case Direction.Right: return Vector2.right;
                case Direction.LeftUp: return v2LeftUp;
                case Direction.RightUp: return v2RightUp;
                case Direction.LeftDown: return v2LeftDown;
                case Direction.RightDown: return v2RightDown;
            }
            return v2None;
        }

        /// <summary>The direction whose vector has the signs of v's components; None for zero.</summary>
        public static Direction v2ToDir(Vector2 v)
        {
            // Only signs matter, and magnitudes are dropped. Example: (0.2, -3) gives x 1 and y
            // -1, so RightDown. A NaN component fails both comparisons and counts as 0.
            int x = v.x > 0 ? 1 : v.x < 0 ? -1 : 0;
            int y = v.y > 0 ? 1 : v.y < 0 ? -1 : 0;
            if (x == 0) return y > 0 ? Direction.Up : y < 0 ? Direction.Down : Direction.None;
            if (y == 0) return x > 0 ? Direction.Right : Direction.Left;
            if (y > 0) return x > 0 ? Direction.RightUp : Direction.LeftUp;
            return x > 0 ? Direction.RightDown : Direction.LeftDown;
        }

        /// <summary>Config files store a direction as its Direction value; unknown values are None.</summary>
        public static Direction intToDir(int value)
        {
            // Any int between the values of None and RightDown, inclusive, is cast as is. Values
            // outside that range become None.
            return value >= (int)Direction.None && value <= (int)Direction.RightDown ? (Direction)value : Direction.None;
        }

        /// <summary>
        /// An int outside the accepted range becomes None here, and so Vector2.zero.
        /// </summary>
        public static Vector2 intToV2(int value) { return dirToV2(intToDir(value)); }

        public static int v2ToInt(Vector2 v) { return (int)v2ToDir(v); }

        public static Direction GetOppositeDiretion(Direction dir)
        {
            switch (dir)
            {
                case Direction.Up: return Direction.Down;
                case Direction.Down: return Direction.Up;
                case Direction.Left: return Direction.Right;
                case Direction.Right: return Direction.Left;
                case Direction.LeftUp: return Direction.RightDown;
                case Direction.RightDown: return Direction.LeftUp;
                // Each pair's vectors are negatives of each other, e.g. RightUp (1, 1) against
                // LeftDown (-1, -1).
                case Direction.RightUp: return Direction.LeftDown;
                case Direction.LeftDown: return Direction.RightUp;
            }
            // None and any unlisted value map to None.
            return Direction.None;
        }
    }
}
