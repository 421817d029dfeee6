/*
 * Serializable records of play data: GridStateItem snapshots a round's board as a flat array of
 * MAX_ROW × MAX_COL cells (81 with the defaults) plus collection, target and swappable-pair lists,
 * and OperationItem stores one action between two cells with its result, prop and time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class GridStateItem
{
    public static int MAX_ROW = 9;
    public static int MAX_COL = 9;
    public int roundId;
    public long time;
    /// <summary>
    /// The length is fixed when the object is created, so changing MAX_ROW or MAX_COL later does
    /// not resize arrays that already exist.
    /// </summary>
    public ulong[] State = new ulong[MAX_ROW * MAX_COL];
    public List<CollectionItem> collection = new List<CollectionItem>();
    public List<TargetItem> targets = new List<TargetItem>();
	public List<KeyValuePair<int, int>> swapable = new List<KeyValuePair<int, int> >();
};
// ：收集解盘数据
[Serializable]
public class OperationItem
{
    public int OperType;
    public int r1;
    public int c1;
    public int r2;
    public int c2;
    public bool success;
    public int roundId;
    public PropsType propIdx;
    public long time;
}
