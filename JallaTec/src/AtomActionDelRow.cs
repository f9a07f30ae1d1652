/*
 * Undoable command that deletes a row from a grid. It first serializes every cell in that row,
 * plus the cells linked to them, so undo can insert an empty row and restore them.
 */
using TalraNia.Multitouch.core;

namespace JallaTec
{
    public class AtomActionDelRow : AtomActionSavePartial
    {
        private string[] XmlCellsDeleted;
        private int IdGrid = -1;
        private int Row = -1;

        public AtomActionDelRow(MagazineGrid grid, int row)
        {
            IdGrid = grid.Id;
            Row = row;
        }

        public override void Execute()
        {
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;
            // Each column contributes the cell at this row, so the whole row and any cells linked
            // to it are collected.
            for (int i = 0; i < grid.Cols; i++)
			{
                AddCellToSave(grid, i, Row);
			}
            // Serializing must come before DelRow, because the cells no longer exist afterwards.
            SaveCells();
           
            grid.DelRow(Row);
        }

        public override void ExecuteUndo()
        {
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;
            // The empty row is inserted first so the saved positions are valid again when
            // PushCells writes the cells back.
            grid.AddRow(Row, null);
            PushCells(grid);
        }
    }
}
