/*
 * Undoable command that inserts a column into a grid identified by its id, and deletes that same
 * column again on undo.
 */
using TalraNia.Multitouch.core;

namespace JallaTec
{
    public class AtomActionAddCol : AtomAction
    {
        /// <summary>
        /// The grid is stored by id and looked up on every Execute and ExecuteUndo; if no grid has
        /// that id, both do nothing.
        /// </summary>
        private int IdGrid = -1;
        private int Column = -1;

        public AtomActionAddCol(MagazineGrid grid, int col)
        {

            IdGrid = grid.Id;
            Column = col;
        }

        public override void Execute()
        {

            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;
            
            grid.AddCol(Column, null);
        }

        public override void ExecuteUndo()
        {
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;
            grid.DelCol(Column);

        }
    }
}
