/*
 * Models a multi-cell collectible on the grid. Init stores the config, names the model after its
 * top-left cell, and records each cell in the rowSpan by colSpan block that holds a non-null
 * addition. As those cells are cleared, CleanAddition removes their positions and reports when
 * none remain. GetResource maps the collectible's type to a view resource name.
 */
using System.Collections.Generic;
using UnityEngine;
public class CollectionModel
{
    public string name;
    public bool isCollected;

    /// <summary>
    /// The dir, rowSpan and colSpan setters write to this stored config, not to _cellPos, so spans
    /// changed after Init do not change which cells are tracked.
    /// </summary>
    CollectionConfig _conf;
    public CollectionType type
    {
        get{ return _conf.type; }
    }

    public Vector2 dir
    {
        get { return _conf.dir; }
        set{ _conf.dir = value; }
    }

    public int row
    {
        get{ return _conf.row; }
    }

    public int col
    {
        get{ return _conf.col; }
    }

    public int rowSpan
    {
        get{ return _conf.rowSpan; }
        set{ _conf.rowSpan = value;}
    }

    public int colSpan
    {
        get { return _conf.colSpan; }
        set { _conf.colSpan = value; }
    }

    /// <summary>
    /// Positions that still hold an addition. Because this is a set, each cell appears once, and
    /// the collection is finished when the set is empty.
    /// </summary>
    HashSet<GridPosition> _cellPos;
    public static CollectionModel Create(CollectionConfig conf, List<List<CellModel>> cells )
    {
        CollectionModel model = new CollectionModel();
        model.Init(conf, cells);

        return model;
    }

    /// <summary>
    /// Wraps a single cell as a 1x1 Rabbit toy; the cells list is padded with nulls so Init
    /// finds the cell at cells[cell.row][cell.col].
    /// </summary>
    public static CollectionModel Create( CellModel cell )
    {
        CollectionModel model = new CollectionModel();

        CollectionConfig config = new CollectionConfig( CollectionType.Rabbit, Vector2.zero, cell.row, cell.col, 1, 1 );
        List<List<CellModel>> cells = new List<List<CellModel>>();
        List<CellModel> row = new List<CellModel>();
        // Pads rows 0 to row-1 with null lists, which are never indexed because Init reads only
        // row cell.row. For example, a cell at (2,1) gives cells = [null, null, [null, cell]].
        for (int i = 0; i < cell.row; i++)
        {
            cells.Add( null );
        }
        for (int j = 0; j < cell.col; j++)
        {
            row.Add( null );
        }
        row.Add( cell );
        cells.Add( row );
        
        model.Init( config, cells );

        return model;
    }

    public void Init(CollectionConfig conf, List<List<CellModel>> cells)
    {
        _conf = conf;
        // For example, row 3 and col 4 give the name "Collection.3_4".
        name = "Collection." + conf.row + "_" + conf.col;
        _cellPos = new HashSet<GridPosition>();

        // Walks the block from (row,col) to (row+rowSpan-1, col+colSpan-1). Cells without an
        // addition are not tracked, so they never keep the collection open.
        for (int i = conf.row; i < conf.row + conf.rowSpan; i++)
        {
            for (int j = conf.col; j < conf.col + conf.colSpan; j++)
            {
                if (cells[i][j].addition != null)
                {
                    _cellPos.Add(new GridPosition(i, j));
                }
            }
        }
    }

    /// <summary>
    /// 清理一个cell。如果移除完了，返回true。
    /// </summary>
    public bool CleanAddition(CellModel curModel)
    {
        if (curModel != null)
        {
            // Matches are gathered first and removed afterwards, because a HashSet cannot be
            // modified while it is being enumerated.
            List<GridPosition> pos = new List<GridPosition>();
            foreach (var item in _cellPos)
            {
                if (item.row == curModel.row && item.col == curModel.col)
                {
                    pos.Add(item);
                }
            }
            for (int i = 0; i < pos.Count; i++)
            {
                _cellPos.Remove(pos[i]);
            }
            // Returns true whenever the set is empty after the call, so a cell outside the
            // collection also returns true once everything has been cleared. A null cell always
            // returns false.
            if (_cellPos.Count == 0)
            {
                return true;
            }
        }
        return false;
    }

    public string GetResource()
    {
        string resource = null;
        // Rabbit maps to the bear resource name, the two toy types use their enum name, and any
        // other type returns null.
        switch (type)
        {
            case CollectionType.Rabbit:
                resource = "CollectionBear";
                break;
            case CollectionType.ToyDuck:
                resource = type.ToString();
                break;
            case CollectionType.ToyUnicorn:
                resource = type.ToString();
                break;
            default:
                break;
        }
        return resource;
    }
}
