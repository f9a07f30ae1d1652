/*
 * Undoable command that splits a joined cell on one side. It serializes the cell and every cell
 * linked to it before CellUnJoint runs. On undo it writes those saved cells back into the grid.
 */
using TalraNia.Multitouch.core;

namespace JallaTec
{
    public class AtomActionUnJoin : AtomActionSavePartial
    {
        /// <summary>
        /// -1, set when the cell has no parent grid, selects Project.Instance.GridMain in Execute
        /// and ExecuteUndo.
        /// </summary>
        public int IdParent;
        public TangibleGrid.CELL_SIDE CellSide;
        public int PositionCol = -1;
        public int PositionRow = -1;

        public AtomActionUnJoin(ICellMagazine cm, TangibleGrid.CELL_SIDE cellSide)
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
            // Only the cell's linked group is saved; no neighbouring strip is collected, unlike in
            // a join.
            AddCellToSave(grid, PositionCol, PositionRow);
            SaveCells();
            grid.CellUnJoint(PositionCol, PositionRow, CellSide);
        }

        public override void ExecuteUndo()
        {

            MagazineGrid grid = IdParent == -1 ? Project.Instance.GridMain : Project.Instance.GetChildWithId<MagazineGrid>(IdParent);
            if (grid == null)
                return;
            
            // PushCells also refreshes the grid after the cells are put back.
            PushCells(grid);
            
        }

    }
}
