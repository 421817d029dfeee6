/*
 * Gives CELL_TOWARDS_MUSICNOTE_EXIT priority to cells on some route from a music note to an exit
 * cell. Setup rebuilds a memo of which cells can reach an exit, starting from every music note,
 * but only when the active range holds at least one exit. GetCellPriority just looks cells up, so
 * Setup must run before each scoring pass, as ElimFishCmd does.
 */
using System.Collections.Generic;

public class ExitMusicNoteFinder : FishTargetFinder
    {
        /// <summary>
        /// Holds true when an exit is reachable from the cell and false when not; cells never
        /// visited are absent and score -1.
        /// </summary>
        private Dictionary<CellModel, bool> cellsBetweenMusicNotesAndExits;

        private GridModel _grid;

        public ExitMusicNoteFinder()
        {
            _priority = CELL_TOWARDS_MUSICNOTE_EXIT;
            _grid = LevelController.Current.level.currentGrid;

            cellsBetweenMusicNotesAndExits = new Dictionary<CellModel, bool>();
        }

        /// <summary>
        /// <b>Note</b>cellsBetweenMusicNotesAndExits is used in only GetCellPriority.
        /// </summary>
        public override void Setup()
        {
            // Cleared on each call so the memo matches the current board; with no music notes or
            // no exits it stays empty and every cell scores -1.
            cellsBetweenMusicNotesAndExits.Clear();

            GridModel grid = LevelController.Current.level.currentGrid;

            CellModel[] musicNotes = Engine.Instance.GetActiveCells(grid, ElementType.MusicNote, ElementColor.None, false);

            if (musicNotes != null)
            {
                // find any exits on the grid =========================
                bool existsExit = false;
                GridRange gridRange = grid.activeRange;
                int startRow = gridRange.minRow;
                int startCol = gridRange.minCol;
                int endRow = gridRange.maxRow;
                int endCol = gridRange.maxCol;
                for (int row = startRow; row <= endRow; row++)
                {
                    for (int col = startCol; col <= endCol; col++)
                    {
                        CellModel cell = grid.GetActiveCellAt(row, col);

                        if (cell == null)
                            continue;

                        if (cell.isExit)
                        {
                            existsExit = true;
                            break;
                        }
                    }
                }

                // make paths if any exits exist ======================
                if (existsExit)
                {
                    for(int i = 0; i < musicNotes.Length; i++)
                    {
                        CacheEligibleCellsFromMusicNoteToExit(musicNotes[i]);
                    }
                }
            }
        }

        public override int GetCellPriority(CellModel cell, CellModel fishCell)
        {
            bool isPath;
            if (cellsBetweenMusicNotesAndExits.TryGetValue(cell, out isPath)
                && isPath)
            {
                return _priority;
            }

            return -1;
        }

        /// <summary>
        /// Returns whether an exit can be reached from cell through the cells GetNextThreeCells
        /// yields, skipping moves blocked by a border. Results are memoised, so a decided cell
        /// returns at once; for example, if a note's neighbour reaches an exit, both the neighbour
        /// and the note are stored true.
        /// </summary>
        private bool CacheEligibleCellsFromMusicNoteToExit(CellModel cell)
        {
            bool isEligible;
            if (cellsBetweenMusicNotesAndExits.TryGetValue(cell, out isEligible))
			{
				return isEligible;
			}

			if (cell.isExit)
			{
				cellsBetweenMusicNotesAndExits.Add(cell, true);
				return true;
			}

            var neighbors = Engine.Instance.GetNextThreeCells(cell);
            // Iterating backwards means RemoveAt does not shift entries still to be checked.
            for (int i = neighbors.Count - 1; i > -1; i--)
            {
                if (_grid.IsBorderBlock(cell, neighbors[i]))
                {
                    neighbors.RemoveAt(i);
                }
            }
				
            for (int i = 0; i < neighbors.Count; i++)
            {
				// The loop stops at the first neighbour that leads to an exit, so later neighbours
				// may stay unvisited.
				if (CacheEligibleCellsFromMusicNoteToExit(neighbors[i]))
				{
					cellsBetweenMusicNotesAndExits.Add(cell, true);
					return true;
				}
            }

			// False is stored only after every unblocked neighbour has failed.
			cellsBetweenMusicNotesAndExits.Add(cell, false);
			
			return false;
        }
    }
