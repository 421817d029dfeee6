/*
 * Gathers the road node models of every grid cell holding both an element and a road node, and
 * offers Check to build a fairy walk command for the grid.
 */
using System.Collections.Generic;

public class Road {

    private List<RoadNodeModel> roadNodes;
    private GridModel grid;

    public Road(GridModel grid) {

        this.grid = grid;
        roadNodes = new List<RoadNodeModel>();

        var cells = grid.cells;
        for (int rowIndex = 0; rowIndex < cells.Count; rowIndex ++) {

            var row = cells[rowIndex];
            for (int colIndex = 0; colIndex < row.Count; colIndex ++) {

                var cell = row[colIndex];
                if (cell != null && cell.element != null && cell.HasRoadNode()) {
                    roadNodes.Add(cell.roadNodeModel);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the grid has no fairy or the fairy's road leads nowhere, so callers get a
    /// command only when there is a step to take.
    /// </summary>
    public FairyMoveCmd Check() {
        if (grid.fairy == null) {
            return null;
        }
        FairyMoveCmd cmd = new FairyMoveCmd(grid.fairy);
        return cmd.HasRoadToThrough() ? cmd : null;
    }
}
