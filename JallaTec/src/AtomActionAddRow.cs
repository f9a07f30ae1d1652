/*
 * Undoable command that inserts a row into a grid identified by its id, and deletes that same row
 * again on undo.
 */
using TalraNia.Multitouch.core;

namespace JallaTec
{
    public class AtomActionAddRow : AtomAction
    {
        /// <summary>
        /// The grid is stored by id and looked up on every Execute and ExecuteUndo; if no grid has
        /// that id, both do nothing.
        /// </summary>
        private int IdGrid=-1;
        private int Row=-1;
        
        public AtomActionAddRow(MagazineGrid grid, int row)
        {
            
            IdGrid = grid.Id;
            Row = row;
        }

        public override void Execute()
        {
            
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;

            grid.AddRow(Row,null);
        }

        public override void ExecuteUndo()
        {
            MagazineGrid grid = Project.Instance.GetChildWithId<MagazineGrid>(IdGrid);
            if (grid == null)
                return;
            grid.DelRow(Row);

        }
    }
}
