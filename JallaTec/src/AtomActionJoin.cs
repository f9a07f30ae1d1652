/*
 * Undoable command that joins a cell with its neighbours on one side. Before CellJoin runs, it
 * serializes the cell's linked group and the strip of cells bordering that group on the chosen
 * side. Undo writes those saved cells back over the joined result.
 */
using TalraNia.Multitouch.core;
using System.Linq;

namespace JallaTec
{
    public class AtomActionJoin : AtomActionSavePartial
    {
        /// <summary>
        /// -1 marks a cell with no parent grid; Execute and ExecuteUndo then use
        /// Project.Instance.GridMain instead of a lookup by id.
        /// </summary>
        public int IdParent = -1;
        public TangibleGrid.CELL_SIDE CellSide;
        public int PositionCol = -1;
        public int PositionRow = -1;

        public AtomActionJoin(ICellMagazine cm, TangibleGrid.CELL_SIDE cellSide)
        {

            if (cm.ParentGrid == null)
                IdParent = -1;
            else
                IdParent = (cm.ParentGrid as MagazineGrid).Id;
            PositionCol = cm.PositionCol;
            PositionRow = cm.PositionRow;
            CellSide = cellSide;
        }

        public override void Execute()
        {

            MagazineGrid grid = IdParent == -1 ? Project.Instance.GridMain : Project.Instance.GetChildWithId<MagazineGrid>(IdParent);
            if (grid == null)
                return;
            // This fills TmpCells with the cell and every cell linked to it, which is the group
            // whose bounds are measured next.
            AddCellToSave(grid, PositionCol, PositionRow);

            int minCol, maxCol, minRow, maxRow;
            // The bounds come from the group already collected. For example, a group covering
            // columns 3 to 4 in row 2 gives minCol 3, maxCol 4, minRow 2 and maxRow 2, so a RIGHT
            // join then also saves column 5, row 2.
            grid.GetSideOfCellsGroup(TmpCells.ToArray(), out minCol, out maxCol, out minRow, out maxRow);

            switch (CellSide)
            {
                case TangibleGrid.CELL_SIDE.RIGHT:
                    // The neighbour strip is collected only when it lies inside the grid; at an
                    // edge only the group itself is saved.
                    if (maxCol + 1 < grid.Cols)
                    {
                        for (int i = minRow; i <= maxRow; i++)
                        {
                            AddCellToSave(grid, maxCol + 1, i);
                        }
                    }
                    break;
                case TangibleGrid.CELL_SIDE.LEFT:
                    if (minCol - 1 >= 0)
                    {
                        for (int i = minRow; i <= maxRow; i++)
                        {
                            AddCellToSave(grid, minCol - 1, i);
                        }
                    }
                    break;
                case TangibleGrid.CELL_SIDE.TOP:
                    if (minRow - 1 >= 0)
                    {
                        for (int i = minCol; i <= maxCol; i++)
                            {
                                AddCellToSave(grid, i, minRow - 1);
                            }
                    }
                    break;
                case TangibleGrid.CELL_SIDE.BOTTOM:
                    if (maxRow + 1 < grid.Rows)
                    {
                        for (int i = minCol; i <= maxCol; i++)
                        {
                            AddCellToSave(grid, i, maxRow + 1);
                        }
                    }
                    break;
                default:
                    break;
            }
            // Serializing before CellJoin means undo restores the layout as it was before the
            // join.
            SaveCells();
            grid.CellJoin(PositionCol, PositionRow, CellSide);
        }

        public override void ExecuteUndo()
        {

            MagazineGrid grid = IdParent == -1 ? Project.Instance.GridMain : Project.Instance.GetChildWithId<MagazineGrid>(IdParent);
            if (grid == null)
                return;
            // Undo only writes the saved cells back; no separate unjoin call is made.
            PushCells(grid);
        }
    }
}
