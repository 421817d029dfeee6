/*
 * Shuffles the swappable jelly elements inside a grid's active range by random pairwise swaps, and
 * can animate the shuffled elements through a center point and back. Shuffle stores the grid and
 * the bounding rectangle that ShuffleMove later reads, so Shuffle must run first. SwapElement
 * exchanges both the element positions and the cells' contents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Actions;

public class InspectBeforeGame : QuabeRex.Singleton<InspectBeforeGame>
{
    private GridModel gridModel;
    private int shuffleCount = 0;
    private Rect shuffleRect;

    public void Shuffle(GridModel grid)
    {
        gridModel = grid;
        // Each call counts an attempt; the eleventh call resets the counter to zero and returns
        // without shuffling.
        shuffleCount++;
        //大于十次也没办法制造新元素.
        if (shuffleCount > 10)
        {
            shuffleCount = 0;
            return;
        }

        shuffleRect = new Rect(0, 0, 0, 0);
        //找出所有活动果冻.
        List<CellModel> shuffleList = new List<CellModel>();

        for (int rowIndex = grid.activeRange.minRow, rowCount = grid.activeRange.maxRow; rowIndex <= rowCount; rowIndex++)
        {
            for (int colIndex = grid.activeRange.minCol, colCount = grid.activeRange.maxCol; colIndex < colCount; colIndex++)
            {
                CellModel cell = grid.GetCellAt(rowIndex, colIndex);
                // A cell qualifies only if both the cell and its element are swappable and the
                // element is a Jelly.
                if (cell != null && cell.swapable && cell.element.type == ElementType.Jelly && cell.element.isSwappable)
                {
                    shuffleList.Add(cell);

                    //制作所有活动元素的矩阵范围.
                    shuffleRect.x = Mathf.Min(shuffleRect.x, rowIndex);
                    shuffleRect.y = Mathf.Min(shuffleRect.y, colIndex);
                    shuffleRect.width = Mathf.Max(shuffleRect.x, rowIndex);
                    shuffleRect.height = Mathf.Max(shuffleRect.y, colIndex);
                }
            }
        }

        if (shuffleList.Count > 0)
        {
            for (int i = 0; i < shuffleList.Count; i++)
            {
                int randonIndex = MTRandom.Next(shuffleList.Count);
                // Each position swaps with a randomly drawn one, and a draw equal to i skips that
                // step.
                if (i == randonIndex) continue;

                CellModel cellModel1 = shuffleList[i];
                CellModel cellModel2 = shuffleList[randonIndex];
                SwapElement(cellModel1, cellModel2);
            }
        }
    }

    public void ShuffleMove(List<CellModel> shuffleList)
    {
        //获取中心点
        int centerRow = (int)(shuffleRect.x + shuffleRect.width / 2);
        int centerCol = (int)(shuffleRect.y + shuffleRect.height / 2);

        for (int i = 0; i < shuffleList.Count; i++)
        {
            CellModel cellModel = shuffleList[i];

            Grid gridView = LevelController.Current.GetGridViewById(gridModel.id);
            Element element = gridView.GetElement(cellModel.element);

            //执行移动动画
            if (element != null)
            {
                // Vector3 takes the column as x and the row as y: each element moves to the center
                // cell in 0.3 seconds, then back to its own cell over 1 second.
                MTFiniteTimeAction action1 = new MTMoveTo(0.3f, new Vector3(centerCol, centerRow, 0), false);
                MTFiniteTimeAction action2 = new MTMoveTo(1f, new Vector3(cellModel.col, cellModel.row, 0), false);
                MTAction seqAction = new MTSequence(action1, action2);

                element.RunAction(seqAction);
            }
        }
    }

    public void SwapElement(CellModel cell1, CellModel cell2)
    {
        ElementModel element1 = cell1.element;
        ElementModel element2 = cell2.element;

        int row1 = element1.row;
        int col1 = element1.col;
        int row2 = element2.row;
        int col2 = element2.col;

        // Positions are read from both elements before either is changed, so each ends up with the
        // other's old row and column.
        element1.SetPosition(row2, col2);
        element2.SetPosition(row1, col1);

        cell1.ReplaceElement(element2);
        cell2.ReplaceElement(element1);
    }
}
