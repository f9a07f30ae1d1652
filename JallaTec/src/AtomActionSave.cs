/*
 * Undoable command that snapshots either a whole grid or a single cell as XML, then optionally
 * applies a change to that cell. On undo it rebuilds the snapshot from XML and puts it back in
 * place.
 */
using System;
using TalraNia.Multitouch.core;
namespace JallaTec
{
    public class AtomActionSave : AtomAction
    {
        public string XmlGridOld;
        
        public int IdParent = -1;
        public int PositionCol;
        public int PositionRow;
        /// <summary>
        /// When true, the parent grid is serialized instead of just the cell, so changes spread
        /// over several cells can be undone.
        /// </summary>
        bool SaveParent = true;
        /// <summary>
        /// Optional change applied to the cell after the snapshot is taken.
        /// </summary>
        Action<ICellMagazine> ActionOnCell;

        public AtomActionSave(ICellMagazine cm, bool saveParent = true, Action<ICellMagazine> action = null)
        {

            if (cm.ParentGrid == null)
                IdParent = -1;
            else
                IdParent = (cm.ParentGrid as MagazineGrid).Id;
            PositionCol = cm.PositionCol;
            PositionRow = cm.PositionRow;
            ActionOnCell = action;
            SaveParent = saveParent;
        }

        public override void Execute()
        {

            MagazineGrid grid = IdParent == -1 ? Project.Instance.GridMain : Project.Instance.GetChildWithId<MagazineGrid>(IdParent);
            if (grid == null)
                return;
            ICellMagazine cm = grid.GetCell(PositionCol, PositionRow) as ICellMagazine;
            if (cm == null) return;
            // The snapshot is taken before ActionOnCell runs, so it records the state that undo
            // returns to.
            XmlGridOld = SaveParent ? Project.ConvertCellToXMLString(grid) : Project.ConvertCellToXMLString(cm);
            if (ActionOnCell != null)
                ActionOnCell(cm);
        }

        public override void ExecuteUndo()
        {
            MagazineGrid grid = IdParent == -1 ? Project.Instance.GridMain : Project.Instance.GetChildWithId<MagazineGrid>(IdParent);
            if (grid == null)
                return;
            ICellMagazine cm = Project.ConvertXMLStringToCell(XmlGridOld, false) as ICellMagazine;
            if (SaveParent)
            {
                // When the snapshotted grid has no parent, Project.Instance.GridMain is cleared
                // and refilled cell by cell from the rebuilt copy instead of being replaced as an
                // object.
                if (grid.ParentGrid == null)
                {
                    MagazineGrid mg = cm as MagazineGrid;
                    Project.Instance.GridMain.ClearAllCell(true);
                    foreach (ICell mgCell in mg.CellsEnumerable)
                    {
                        Project.Instance.GridMain.SetCell(mgCell.PositionCol, mgCell.PositionRow, mgCell);
                    }
                }
                else
                {
                    // Otherwise the rebuilt grid replaces the old one at the grid's own position
                    // in its parent.
                    grid.ParentGrid.SetCell(grid.PositionCol, grid.PositionRow, cm);
                }
            }
            else
                grid.SetCell(PositionCol, PositionRow, cm);
            // Cleared after undo; Execute takes a new snapshot.
            XmlGridOld = null;
        }
    }
}
