/*
 * Base for undoable commands that snapshot only part of a grid. Subclasses call AddCellToSave for
 * each position they will touch, then SaveCells to serialize the gathered cells into MemPartial,
 * and only then change the grid. Undo calls PushCells, which rebuilds those cells from XML at
 * their saved positions and refreshes the grid. AtomActionSavePartialBase applies this to one cell
 * plus an optional change delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalraNia.Multitouch.core;

namespace JallaTec
{
    public abstract class AtomActionSavePartial : AtomAction
    {
        /// <summary>
        /// Holds the snapshot from the last SaveCells; PushCells consumes it and sets it to null,
        /// so each undo needs a preceding Execute.
        /// </summary>
        public MemGridPartial[] MemPartial;
        protected List<ICell> TmpCells;
        public AtomActionSavePartial()
        {
            TmpCells = new List<ICell>();
        }
        protected void AddCellToSave(TangibleGrid parent, int col, int row)
        {
            // Union drops duplicates by the cells' equality, so two positions inside the same
            // linked group add its cells only once.
            TmpCells = TmpCells.Union(parent.GetLinkedCell(col, row, true)).ToList();
        }
        protected void SaveCells()
        {
            List<MemGridPartial> partials = new List<MemGridPartial>();
            foreach (var item in TmpCells)
            {
                // Null entries produce no snapshot.
                if (item == null)
                    continue;
                partials.Add(new MemGridPartial() { Col = item.PositionCol, Row = item.PositionRow, XmlCell = Project.ConvertCellToXMLString(item) });
            }
            MemPartial = partials.ToArray();
            // Clearing lets a later Execute collect afresh.
            TmpCells.Clear();
        }
        protected void PushCells(MagazineGrid parent)
        {
            ICell cell;
            foreach (var item in MemPartial)
            {
                cell = Project.ConvertXMLStringToCell(item.XmlCell,false);
                parent.SetCell(item.Col, item.Row, cell);
            }
            MemPartial = null;
            // The grid is refreshed once, after all cells are back, rather than once per cell.
            parent.UpdateGrid();
        }
    }
    public class AtomActionSavePartialBase : AtomActionSavePartial
    {

        public int IdParent;
        public int PositionCol;
        public int PositionRow;
        Action<ICell> ActionOnCell;

        /// <summary>
        /// Delegates to the other constructor; a parent that is not a MagazineGrid becomes null
        /// there and maps to id -1, the main grid.
        /// </summary>
        public AtomActionSavePartialBase(ICell cm, Action<ICell> action = null)
            : this(cm.ParentGrid as MagazineGrid, cm.PositionCol, cm.PositionRow, action)
        {

        }

        public AtomActionSavePartialBase(MagazineGrid parent, int col, int row, Action<ICell> action = null)
        {

            IdParent = parent != null ? parent.Id : -1;
            PositionCol = col;
            PositionRow = row;
            ActionOnCell = action;
        }
        public override void Execute()
        {

            MagazineGrid grid = IdParent == -1 ? Project.Instance.GridMain : Project.Instance.GetChildWithId<MagazineGrid>(IdParent);
            if (grid == null)
                return;
            // The cell is fetched before the snapshot, so ActionOnCell receives the object that
            // was there when Execute started.
            ICell cm = grid.GetCell(PositionCol, PositionRow);
            AddCellToSave(grid,PositionCol,PositionRow);
            SaveCells();
            if (ActionOnCell != null)
                ActionOnCell(cm);
        }

        public override void ExecuteUndo()
        {
            MagazineGrid grid = IdParent == -1 ? Project.Instance.GridMain : Project.Instance.GetChildWithId<MagazineGrid>(IdParent);
            if (grid == null)
                return;

            PushCells(grid);
        }
    }
}
