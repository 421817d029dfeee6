/*
 * Recolours a board's elements to avoid lines of three while trying to keep one swap that makes
 * three. UnmatchAll copies the grid's usable cells into a SimpleGraph and gives each Jelly colour
 * group one colour, which it locks. It then runs BfsDyeNode on the rest, asks ForceSwapPair for
 * one three-match trio, and writes every node colour back to the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;
using System.Linq;


namespace UnMatch
{
    public class UnMatchHandler
    {
        public SimpleGraph graph;

        public UnMatchHandler()
        { }

        public void UnmatchAll(GridModel grid)
        {
            graph = CreateGraphFromGridModel(grid);
            var allColorByType = Engine.GetAllUsedColorTypes();

            //准备颜色池子
            var groupIdColor = new List<int>();
            // Collects each distinct colour group id once, in the order it is first met scanning
            // rows, then columns.
            for (int i = 0; i < graph.nodes.GetLength(0); i++)
            {
                for (int j = 0; j < graph.nodes.GetLength(1); j++)
                {
                    var node = graph.nodes[i, j];
                    if (node != null && node.colorGroupId >= 0)  // -1 永远不可染色
                    {
                        if (!groupIdColor.Contains(node.colorGroupId))
                        {
                            groupIdColor.Add(node.colorGroupId);
                        }
                    }
                }
            }

            Dictionary<int, int> groupId_newColor = new Dictionary<int, int>();
            // Each group draws a random colour and removes it from the pool, so groups get
            // different colours until the pool runs out; then it refills and colours repeat. With
            // three colours and four groups, the fourth group repeats one of the first three.
            foreach (var groupId in groupIdColor)
            {
                int maxType = allColorByType.Count;
                int random_type_index = UnityEngine.Random.Range(0, maxType);
                groupId_newColor[groupId] = allColorByType[random_type_index];
                allColorByType.Remove(allColorByType[random_type_index]);
                if (allColorByType.Count == 0)
                {
                    allColorByType = Engine.GetAllUsedColorTypes();
                }

            }


            //染 分组颜色
            for (int i = 0; i < graph.nodes.GetLength(0); i++)
            {
                for (int j = 0; j < graph.nodes.GetLength(1); j++)
                {
                    var node = graph.nodes[i, j];
                    if (node != null && node.colorGroupId >= 0)
                    {
                        node.color = (ElementColor)groupId_newColor[node.colorGroupId];
                        // Priority -1 locks the node, so BfsDyeNode handles it first, keeps its
                        // colour and never bans colours on it.
                        node.Priority = -1;
                    }
                }
            }

            // DO the dyeColor
            var bfsDyeNode = new BfsDyeNode();
            bfsDyeNode.DoDye(graph);

            var forceSwapPair = new ForceSwapPair(graph);
            bool successFlag = forceSwapPair.TryMakeThreeMatch();
            // A failure only logs a warning; the dyed colours are still written back.
            if (!successFlag)
            {
                Debug.LogWarning("UnMatchHandler::UnmatchAll: match not Found");
            }

            ConvertGraphToGrid(grid, graph);
        }

        private SimpleGraph CreateGraphFromGridModel(GridModel grid)
        {
            //a map from gridmodel to SimpleGraph
            GridRange grange = grid.range;
            int minRow = grange.minRow;
            int minCol = grange.minCol;
            int maxRow = grange.maxRow;
            int maxCol = grange.maxCol;

            // Graph indexes are grid positions shifted by the range minimum, with sizes counted
            // inclusively; e.g. rows 2 to 9 give eight graph rows, and row 2 becomes 0.
            SimpleGraph sgraph
                = new SimpleGraph(maxRow - minRow + 1, maxCol - minCol + 1);
            sgraph.nodes = new Node[maxRow - minRow + 1, maxCol - minCol + 1];
            int[] colorWeights = Engine.GetDefaultColorWeights();

            // The order Up, Right, Down, Left matches the adj and hasBorder slots 0 to 3.
            QuabeRex.Utils.Direction[] directions = { QuabeRex.Utils.Direction.Up, QuabeRex.Utils.Direction.Right, QuabeRex.Utils.Direction.Down, QuabeRex.Utils.Direction.Left };

            for (int i = minRow; i <= maxRow; i++)
            {
                for (int j = minCol; j <= maxCol; j++)
                {

                    CellModel cell = grid.GetCellAt(i, j);
                    // Cells left without a node keep their colour, since ConvertGraphToGrid skips
                    // null nodes.
                    if (cell == null || !cell.available || !cell.HasElement(ElementType.None))
                    {
                        continue;
                    }

                    bool swapable = cell.swapable;
                    bool matchable = cell.element.isElimByMatch;
                    bool isCoverColor = false;
                    if (cell.obstacle != null && cell.obstacle.isCoverColor)
                        isCoverColor = true;

                    // A cell that can neither swap nor match is left out of the graph.
                    if (!swapable && !matchable)
                    {
                        continue;
                    }

                    //data from 0 to nn
                    int baseRow = i - minRow;
                    int baseCol = j - minCol;
                    int groupColorId = -1;
                    // Only Jelly elements of subType 1 carry a colour group; every other node gets
                    // -1.
                    if (cell.element.type == ElementType.Jelly && cell.element.subType == 1)
                    {
                        groupColorId = cell.element.colorGroupId;
                    }

                    sgraph.nodes[baseRow, baseCol] = new Node(
                        baseRow,
                       baseCol,
                       colorWeights,
                       cell.element.color,
                       cell.element.type,
                       swapable,
                       matchable,
                       isCoverColor,
                       groupColorId                        
                    );

                    for (int k = 0; k < 4; k++)
                    {
                        sgraph.nodes[baseRow, baseCol].hasBorder[k] = grid.GetBorder(i, j, directions[k]) != null;
                    }

                    // Rows and columns are visited in increasing order, so each node links to the
                    // lower-row and left neighbours already built, and each adjacent pair is
                    // linked once. Borders do not stop the link; they are only recorded in
                    // hasBorder.
                    if (baseRow > 0 && sgraph.nodes[baseRow - 1, baseCol] != null)
                    {
                        sgraph.AddVertiEdge(sgraph.nodes[baseRow, baseCol], sgraph.nodes[baseRow - 1, baseCol]);
                    }
                    if (baseCol > 0 && sgraph.nodes[baseRow, baseCol - 1] != null)
                    {
                        sgraph.AddHoriEdge(sgraph.nodes[baseRow, baseCol - 1], sgraph.nodes[baseRow, baseCol]);
                    }
                }
            }

            return sgraph;
        }


        private void ConvertGraphToGrid(GridModel grid, SimpleGraph graph)
        {
            //a map from gridmodel to SimpleGraph
            GridRange grange = grid.range;
            int minRow = grange.minRow;
            int minCol = grange.minCol;

            for (int i = 0; i < graph.nodes.GetLength(0); i++)
            {
                for (int j = 0; j < graph.nodes.GetLength(1); j++)
                {
                    if (graph.nodes[i, j] == null)
                        continue;

                    int baseRow = i + minRow;
                    int baseCol = j + minCol;

                    // Writes the colour back at the shifted position, so grid.range must match the
                    // range used when the graph was built.
                    grid.GetCellAt(baseRow, baseCol).element.color = graph.nodes[i, j].color;
                }
            }
        }
    }

}
