/*
 * Holds one grid cell's row, column and JSON payload. Init resets the cell and then assigns the
 * payload through the data setter, so an initialized cell always has a dictionary, never null.
 */
using UnityEngine;
using QuabeRex.Utils;

namespace LevelEditor
{
    //=========================================================================
    // LECellModel
    //=========================================================================
    public class LECellModel
    {
        int _row;
        int _col;

        MTJSONObject _data;

        public int row
        {
            get { return _row; }
        }

        public int col
        {
            get { return _col; }
        }

        public MTJSONObject data
        {
            get { return _data; }
            set
            {
                // A null assignment is replaced by a new empty JSON dictionary; a non-null value
                // is stored by reference.
                if (value != null)
                {
                    if (value != _data)
                        _data = value;
                }
                else
                {
                    _data = MTJSONObject.CreateDict();
                }
            }
        }

        public LECellModel() { }

        public void Reset()
        {
            _row = 0;
            _col = 0;
            _data = null;
        }

        public void Init(int row, int col, MTJSONObject data = null)
        {
            Reset();

            _row = row;
            _col = col;
            this.data = data;
        }
    }
}
