/*
 * Colours the uncoloured cells of a SimpleGraph to avoid lines of three, then recolours one trio
 * so that a single swap would make three. BfsDyeNode visits matchable nodes in order of fewest
 * remaining choices and gives each uncoloured one a weighted random colour. It then bans that
 * colour on neighbours where a line of three, or a 2x2 square when MATCH_FOURSQUARE is on, would
 * appear. ForceSwapPair scans swappable nodes in random order and dyes the first such trio it
 * finds. Both change the same Node objects, and the handler runs DoDye first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnMatch
{


    public class BfsDyeNode
    {
        private ElementColor[] _elementColorArray;
        private List<int> _colorsCounter;//to each color destroyed number
        private int _noneColorCount = 0;                        //total destroyed cell number


        public BfsDyeNode()
        {
            int c = System.Enum.GetNames(typeof(ElementColor)).Length;
            _elementColorArray = new ElementColor[c];
            for (int i = 0; i < c; i++)
            {
                _elementColorArray[i] = (ElementColor)(i);
            }

            _colorsCounter = new List<int>(c);
            for (int i = 0; i < c; i++)
            {
                _colorsCounter.Add(0);
            }
            _noneColorCount = 0;
        }

        /// <summary>
        /// To set a graph with some destroyed element based on _colorWeights.
        /// </summary>
        /// <param name="graph">input SimpleGraph data.</param>
        public void DoDye(SimpleGraph graph)
        {
            // set the some element to destroy
            DoBfsDye(graph);
        }

        /// <summary>
        /// To dye a graph's node with  a non color.
        /// </summary>
        /// <param name="graph">input SimpleGraph data.</param>
        private void DoBfsDye(SimpleGraph graph)
        {
            //find all matchable nodes and put them into a queue ordered by priority
            var nones = new List<Node>();
            // Already coloured matchable nodes are collected too; they are not recoloured, but
            // they still count and still ban their colour around them.
            for (int i = 0; i < graph.nodes.GetLength(0); i++)
            {
                for (int j = 0; j < graph.nodes.GetLength(1); j++)
                {
                    Node node = graph.nodes[i, j];
                    if (node == null)
                    {
                        continue;
                    }
                    if (node.matchAble)
                    {
                        // record matchable cell 
                        nones.Add(graph.nodes[i, j]);
                    }
                }
            }

            //destroy none color and count the destroyed color number
            _noneColorCount = nones.Count;
            while (nones.Count > 0)
            {
                // Re-sorts every round because marking a node bans colours on its neighbours and
                // lowers their Priority. Locked nodes at -1 go first, then nodes with the fewest
                // allowed colours, so the most constrained cells choose before their options run
                // out.
                nones = nones.OrderBy(n => n.Priority).ToList();
                Node node = nones[0];
                nones.RemoveAt(0);

                Mark(node, graph);
            }
        }


        /// <summary>
        /// Process SimpleGraph node from this noe's info. 
        /// </summary>
        private void Mark(Node node, SimpleGraph graph)
        {
            //get a color based on priority if no color before
            if (node.color == ElementColor.None)
            {
                node.color = GetRandomColor(node);
            }
            _noneColorCount--;
            _colorsCounter[(int)node.color]++;

            //color adj based on this node 
            for (int i = 0; i < 4; i++)
            {
                AffectColors(node, i, GameConfig.MATCH_FOURSQUARE);
            }
        }

        private void BanNodeColor(Node node, ElementColor color)
        {
            // Locked nodes keep their colour and weights, so only unlocked nodes are changed.
            if (node == null || node.ColorLocked)
            {
                return; // can't ban locked color
            }

            node.BanColor(color);
        }

        /// <summary>
        /// Update surround color if found match.
        /// </summary>
        private void AffectColors(Node node, int direction, bool checkFour)
        {
            Node swinger = node.adj[direction];
            // swingerDir is the opposite slot: odd directions map 1 to 3 and 3 to 1, even ones 0
            // to 2 and 2 to 0.
            int swingerDir = (direction & 1) == 1 ? (4 - direction) : (2 - direction);
            var swingerColor = node.color;
            if (swinger == null)
            {
                return;
            }
            // When node and swinger share a colour, that colour is banned on the cell beyond
            // swinger and the cell behind node, since either would make three in a line.
            if (swinger.color == swingerColor)
            {
                BanNodeColor(swinger.adj[direction], swingerColor);
                BanNodeColor(node.adj[swingerDir], swingerColor);
                if (checkFour)
                {
                    // xMinus and xPlus are the two perpendicular slots, wrapping round, so
                    // direction 0 gives 3 and 1. If swinger or node already has a same-coloured
                    // sideways neighbour, the corner beside the other would finish a 2x2 square,
                    // so that corner is banned.
                    int xMinus = direction - 1 > -1 ? direction - 1 : 3;
                    int xPlus = direction + 1 < 4 ? direction + 1 : 0;
                    if (node.SameColor(swinger.adj[xPlus]))
                    {
                        BanNodeColor(node.adj[xPlus], swingerColor);
                    }
                    else if (node.SameColor(swinger.adj[xMinus]))
                    {
                        BanNodeColor(node.adj[xMinus], swingerColor);
                    }

                    if (node.SameColor(node.adj[xPlus]))
                    {
                        BanNodeColor(swinger.adj[xPlus], swingerColor);
                    }
                }
            }
            else if (swinger.adj[direction] != null
                  && swinger.adj[direction].color == swingerColor)
            {
                // When node and the cell two steps away share a colour, that colour is banned on
                // the cell between them.
                BanNodeColor(swinger, swingerColor);
            }
        }


        /// <summary>
        /// A node with a color to cover  min matches number. 
        /// </summary>
        /// <param name="node">the destroyed node.</param>
        /// <returns></returns>
        private ElementColor GetSpecificColorForMinMatch(Node node)
        {
            // Returns the allowed colour used most so far, and ties go to the higher index because
            // of >=. With no allowed colour it logs an error and returns None.
            int most = 0;
            ElementColor specific = ElementColor.None;
            if (node.Priority == 0)
            {
                Debug.LogError("UnMatchHandler::GetSpecificColorForMinMatch: NoColorToDie:" + node.key);
            }

            for (int j = 0; j < _colorsCounter.Count; j++)
            {
                if (node.DyeWeights[j] > 0 && _colorsCounter[j] >= most)
                {
                    most = _colorsCounter[j];
                    specific = (ElementColor)j;
                }
            }

            return specific;
        }

        /// <summary>
        /// for a cell decide which color will be assigned.
        /// </summary>
        /// <param name="node">a cell.</param>
        /// <returns></returns>
        public ElementColor GetRandomColor(Node node)
        {
            if (node.Priority == 0)
            {
                Debug.LogError("UnMatchHandler::GetRandomColor: NoColorToDie:" + node.key);
            }

            ElementColor color = RandomByWeight(_elementColorArray, node.DyeWeights);

            return color;
        }


        /// <summary>
        /// Get a random element based on weights of this element.
        /// </summary>
        /// <typeparam name="T">not using ElementColor because of extendable</typeparam>
        /// <param name="enumerable">ElementColor</param>
        /// <param name="weights">a color weights</param>
        /// <returns>a random elementcolor</returns>
        public static T RandomByWeight<T>(T[] enumerable, int[] weights)
        {

            // Picks one item in a single pass with chance proportional to its weight: item i
            // replaces the pick when a draw in [0, total + weight) is at least the running total.
            // For weights [2, 1] item 0 is picked first, then Range(0, 3) reaches 2 one time in
            // three, giving chances 2/3 and 1/3. A zero weight met after the total is positive
            // never replaces the pick.
            int totalWeight = 0;
            T result = default(T);

            for (int i = 0; i < enumerable.Length; i++)
            {
                int colorWeight = weights[i];
                int rndWeightValue = UnityEngine.Random.Range(0, totalWeight + colorWeight);

                if (rndWeightValue >= totalWeight)
                {
                    result = enumerable[i];
                }
                totalWeight += colorWeight;
            }

            return result;
        }
    }

    public static class IListExtensions
    {
        /// <summary>
        /// Shuffles the element order of the specified list.
        /// </summary>
        public static void Shuffle<T>(this IList<T> ts)
        {
            // Fisher–Yates shuffle: each position swaps with a random position at or after it,
            // using Unity's exclusive upper bound; lists of zero or one item stay unchanged.
            var count = ts.Count;
            var last = count - 1;
            for (var i = 0; i < last; ++i)
            {
                var r = UnityEngine.Random.Range(i, count);
                var tmp = ts[i];
                ts[i] = ts[r];
                ts[r] = tmp;
            }
        }
    }


    public class ForceSwapPair
    {
        /// <summary>
        /// This is the graph's own array, so dyeing here changes the nodes the handler writes back.
        /// </summary>
        private Node[,] nodes;
        private int maxRow;
        private int maxCol;
        private int[] _colorWeights;
        private List<KeyValuePair<int, int>> _directionList;
        private bool _checkFour;

        public ForceSwapPair(SimpleGraph graph)
        {
            maxRow = graph.maxRow;
            maxCol = graph.maxCol;
            nodes = graph.nodes;
            _colorWeights = Engine.GetDefaultColorWeights();
            _checkFour = GameConfig.MATCH_FOURSQUARE;
            InitDirectionlist();
        }

        private void InitDirectionlist()
        {
            // Builds the six unordered pairs of the four directions, such as (0, 2) and (1, 2),
            // and shuffles them once per instance, so the shapes are tried in random order.
            _directionList = new List<KeyValuePair<int, int>>();
            for (int i = 0; i < 4; i++)
            {
                for (int j = i + 1; j < 4; j++)
                {
                    _directionList.Add(
                        new KeyValuePair<int, int>(i, j));
                }
            }
            _directionList.Shuffle();
        }

        /// <summary>
        /// Tries the make 3 Match.
        /// </summary>
        public bool TryMakeThreeMatch()
        {
            // Only swappable nodes without a colour-covering obstacle can be the moving cell. They
            // are tried in random order, and the first successful dye ends the search, so at most
            // one trio is dyed.
            List<Node> checkList = new List<Node>();
            for (int i = 0; i < maxRow; i++)
            {
                for (int j = 0; j < maxCol; j++)
                {
                    if (nodes[i, j] != null && nodes[i, j].swapAble && !nodes[i, j].isObstacleCoverColor)
                    {
                        checkList.Add(nodes[i, j]);
                    }
                }
            }
            checkList.Shuffle();
            for (int i = 0; i < checkList.Count; i++)
            {
                if (FindPotentialMatchThenDye(checkList[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Find the potential match then dyeing the specific match direction color to the node.
        /// <para>which could make three.</para>
        /// </summary>
        private bool FindPotentialMatchThenDye(Node node)
        {
            // Tries every colour with a positive default weight, other than the node's own,
            // against every direction pair, stopping at the first trio that can be dyed.
            for (int k = 0; k < _colorWeights.Length; k++)
            {
                // find possible color
                if (_colorWeights[k] <= 0) continue; //ignore 0value
                ElementColor col = (ElementColor)k;
                if (node.color == col || !node.swapAble) continue;

                // find potential match which have weight
                for (int j = 0; j < _directionList.Count; j++)
                {
                    int d1 = _directionList[j].Key;
                    int d2 = _directionList[j].Value;

                    if (CanMakeMatch(node, col, d1, d2))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool CanMakeMatch(Node node, ElementColor color, int direction1, int direction2)
        {
            Node neighbor1 = node.adj[direction1];
            Node neighbor2 = node.adj[direction2];
            if (neighbor1 != null && neighbor2 != null
                && neighbor1.CanFormColor(color)
                && neighbor2.CanFormColor(color)
                && !neighbor1.isObstacleCoverColor
                && !neighbor2.isObstacleCoverColor)
            {

                Node destination = null;
                // For directions 0 and 1, forCheck1 is two cells above node. Dyeing it, the cell
                // above and the right neighbour lets the right neighbour swap into node's place to
                // finish a vertical three. This needs the right neighbour to be swappable and no
                // border on node's right.
                Node forCheck1 = neighbor1.adj[direction1];
                if (destination == null && CheckColor(forCheck1, direction1, color)
                    && neighbor2.swapAble
                    && !node.hasBorder[direction2])
                {
                    destination = forCheck1;
                }

                // This is the mirror case: the cell beyond neighbour2 completes the line, and
                // neighbour1 is the cell that swaps in.
                Node forCheck2 = neighbor2.adj[direction2];
                if (destination == null && CheckColor(forCheck2, direction2, color)
                  && neighbor1.swapAble
                  && !node.hasBorder[direction1])
                {
                    destination = forCheck2;
                }

                // An even sum means opposite directions, so the two neighbours flank node. A
                // perpendicular neighbour, first (direction1 + 1) % 4 and then (direction2 + 1) %
                // 4, can swap in between them; directions 1 and 3 try slots 2 and 0.
                if ((direction1 + direction2) % 2 == 0)
                {
                    int xPlus = (direction1 + 1) % 4;
                    Node forCheck3 = node.adj[xPlus];
                    if (destination == null
                         && forCheck3 != null
                         && forCheck3.CanFormColor(color)
                         && forCheck3.swapAble
                         && !node.hasBorder[xPlus])
                    {
                        destination = forCheck3;
                    }

                    int xMinus = (direction2 + 1) % 4;
                    Node forCheck4 = node.adj[xMinus];
                    if (destination == null && forCheck4 != null
                      && forCheck4.CanFormColor(color)
                      && forCheck4.swapAble
                      && !node.hasBorder[xMinus])
                    {
                        destination = forCheck4;
                    }
                }

                if (destination != null)
                {
                    DyeColors(neighbor1, neighbor2, destination, color);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the color.
        /// </summary>
        private bool CheckColor(Node node, int direction, ElementColor color)
        {
            // Rejects a destination that cannot take the colour, or whose next cell along the same
            // direction already has it.
            if (node == null || !node.CanFormColor(color))
            {
                return false;
            }

            if (node.adj[direction] != null && node.adj[direction].color == color)
            {
                return false;
            }

            // Each pass turns sideways (dis 1 right of direction, dis 3 left) and then steps back
            // against direction. If both cells already have the colour, the destination would
            // complete a 2x2 square; for direction 0 and dis 1, these are the right neighbour and
            // the cell below it.
            if (_checkFour)
            {
                for (int dis = 1; dis <= 3; dis += 2)
                {
                    Node forCheckAdvance = node;
                    int applyD = direction;
                    for (int i = 0; i < 2; i++)
                    {
                        applyD = (applyD + dis) % 4;
                        forCheckAdvance = forCheckAdvance.adj[applyD];
                        if (forCheckAdvance == null || forCheckAdvance.color != color)
                        {
                            break;
                        }
                        if (i == 1)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Dyes the colors.
        /// </summary>
        private void DyeColors(Node a, Node b, Node c, ElementColor color)
        {
            // Overwrites all three colours directly; no weights or priorities change.
            a.color = color;
            b.color = color;
            c.color = color;
        }

    }

}
