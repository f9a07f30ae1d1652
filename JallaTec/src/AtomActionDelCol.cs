/*
 * Undoable command that deletes a column from a grid. It first serializes every cell in that
 * column, plus the cells linked to them, so undo can insert an empty column and restore them.
 */
using TalraNia.Multitouch.core;

namespace JallaTec
{
    public class AtomActionDelCol : AtomActionSavePartial
    {
        private int IdGrid = -1;
        private int Col = -1;

        public AtomActionDelCol(MagazineGrid grid, int col)
        {
            IdGrid = grid.Id;
            Col = col;
        }

        public override void Execute()
        {
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;

            // Each row contributes the cell at this column, so the whole column and any cells
            // linked to it are collected.
            for (int i = 0; i < grid.Rows; i++)
            {
                AddCellToSave(grid, Col, i);
            }
            // Serializing must come before DelCol, because the cells no longer exist afterwards.
            SaveCells();
            grid.DelCol(Col);
        }

        public override void ExecuteUndo()
        {
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;
            // The empty column is inserted first so the saved positions are valid again when
            // PushCells writes the cells back.
            grid.AddCol(Col, null);
            PushCells(grid);
        }
    }
}
