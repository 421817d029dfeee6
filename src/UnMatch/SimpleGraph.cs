/*
 * Holds a board's nodes as a row-by-column array, with links joining neighbours both ways and a
 * count of links made. Rows grow upward: Print writes row maxRow-1 first, and the handler passes
 * the higher row as up when adding vertical edges. The caller assigns nodes and colorPool after
 * construction.
 */
using System;
using UnityEngine;

namespace UnMatch
{
    public class SimpleGraph
    {
        public Node[,] nodes;
        public int[] colorPool;
        public int maxRow;
        public int maxCol;
        private int edges = 0;

        public SimpleGraph(int mR, int mC)
        {
            maxRow = mR;
            maxCol = mC;
        }

        /// <summary>Init from a 2D int array</summary>
        public SimpleGraph(int[,] data, int[] colorWeights)
        {

        }

        public void RandomizeNodes()
        {
            int _nodeKill = 0;
            while ((_nodeKill) > 0)
            {
                int _rndRow = UnityEngine.Random.Range(0, maxRow);
                int _rndCol = UnityEngine.Random.Range(0, maxCol);

                //check one random node
                if (nodes[_rndRow, _rndCol] != null)
                {
                    //kill node by set to null
                    nodes[_rndRow, _rndCol] = null;
                    _nodeKill--;
                }
            }
        }

        /// <summary>
        /// Print colorPool.
        /// </summary>
        public string PrintColorPool()
        {
            // Writes each pool count after the colour whose ElementColor value equals its index.
            string str = string.Empty;
            for (int i = 0; i < colorPool.Length; i++)
            {
                str += (ElementColor)i + ":" + colorPool[i] + " ";
            }
            return str;
        }

        /// <summary>
        /// Prints this instance.
        /// </summary>
        public void Print(string str, bool beSimple = false)
        {
            // Starts from the top row so the text follows the board's upward row order, and empty
            // slots print as blank braces.
            for (int j = maxRow - 1; j >= 0; j--)
            {
                str += "\n";
                for (int i = 0; i < maxCol; i++)
                {
                    if (nodes[j, i] == null)
                    {
                        str += "{  }";
                    }
                    else
                    {
                        if (beSimple)
                            str += nodes[j, i].SimpleToString();
                        else
                            str += nodes[j, i].ToString();

                        str += " ";
                    }
                }
            }
            str += "\nEdges:" + edges;
            str += ("\n");

            // The simple form also appends the colour pool and logs as a warning; the full form
            // logs at normal level.
            if (beSimple)
            {
                str += "\n" + PrintColorPool() + "\n";
                Debug.LogWarning("UnMatchHandler::Print: " + str);
            }
            else
            {
                Debug.Log("UnMatchHandler::Print: " + str);
            }

        }

        /// <summary>
        /// Adds the hori edge.
        /// </summary>
        public void AddHoriEdge(Node left, Node right)
        {
            // Slot 1 is right and slot 3 is left, so each node sees the other; each call counts
            // one edge.
            left.adj[1] = right;
            right.adj[3] = left;
            edges++;
        }

        /// <summary>
        /// Adds the verti edge.
        /// </summary>
        public void AddVertiEdge(Node up, Node down)
        {
            // Slot 2 is down and slot 0 is up, linked both ways.
            up.adj[2] = down;
            down.adj[0] = up;
            edges++;
        }
    }
}
