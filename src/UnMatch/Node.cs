/*
 * Represents one board cell in the colouring graph. The constructor gives only a matchable node
 * with no starting colour its own copy of the colour weights, indexed by ElementColor value.
 * Priority counts the colours still allowed, and a negative Priority marks the colour as locked.
 * BanColor and ReverseColor switch one colour off or on and recount; adj and hasBorder slots are 0
 * up, 1 right, 2 down, 3 left.
 */
namespace UnMatch
{
    public class Node
    {
        public GridPosition key;

        public ElementColor color;
        public bool swapAble;
        public bool matchAble;
        public bool isObstacleCoverColor;

        private int[] dyeWeights = null;
        private int _priority = 0;

        public Node[] adj = new Node[4];
        public bool[] hasBorder = new bool[4];
        /// <summary>
        /// A value of -1 means the node belongs to no colour group.
        /// </summary>
        public int colorGroupId = -1;

        public Node(int row, int col, int[] weights, ElementColor eColor, ElementType elemType, bool canSwap, bool canMatch, bool isObstacleCoverColor, int colorId = -1)
        {
            key = new GridPosition(row, col);
            color = eColor;
            swapAble = canSwap;
            matchAble = canMatch;
            colorGroupId = colorId;
            this.isObstacleCoverColor = isObstacleCoverColor;


            // Non-Jelly elements start with MagicMirror banned. A node that already has a colour
            // or cannot match gets no weights and priority -1, so it is locked.
            if (color == ElementColor.None && matchAble)
            {
                dyeWeights = (int[])weights.Clone();
                UpdatePriority();
                if (elemType != ElementType.Jelly)
                {
                    BanColor(ElementColor.MagicMirror);
                }
            }
            else
            {
                _priority = -1;
            }
        }

        public int[] DyeWeights
        {
            get
            {
                return dyeWeights;
            }
            set
            {
                dyeWeights = value;
            }
        }
        public int Priority
        {
            get
            {
                return _priority;
            }

            set
            {
                _priority = value;
            }
        }

        public void BanColor(ElementColor color)
        {
            DyeWeights[(int)color] = 0;
            UpdatePriority();
        }

        public bool ColorLocked { get { return _priority < 0; } }

        /// <summary>
        /// Counts the weights above zero; e.g. weights [0, 3, 1, 0] give Priority 2.
        /// </summary>
        private void UpdatePriority()
        {
            Priority = 0;
            for (int i = 0; i < DyeWeights.Length; i++)
            {
                Priority += DyeWeights[i] > 0 ? 1 : 0;
            }
        }

        public override string ToString()
        {
            return string.Format("({0:00},{1},{2})", key, color, _priority);
        }

        public string SimpleToString()
        {
            return "nnn";
        }

        public bool SameColor(Node node)
        {
            if (node == null)
            {
                return false;
            }
            return node.color == color;
        }

        /// <summary>
        /// Allows a specific color again.
        /// </summary>
        public void ReverseColor(ElementColor color)
        {
            DyeWeights[(int)color] = 1;
            UpdatePriority();
        }

        /// <summary>
        /// A node can take a colour it already has, or any colour still weighted above zero while
        /// it is unlocked.
        /// </summary>
        public bool CanFormColor(ElementColor value)
        {
            return color == value || (!ColorLocked && DyeWeights[(int)value] > 0);
        }
    }
}
