using System.IO;
using System.Windows;
using System.Windows.Controls;
using TalraNia.Multitouch.core;

namespace JallaTec
{
    /// <summary>
    /// The editor laid over a cell: each CellAvatarEditable holds one over its media, and
    /// MagazineGrid.EditorCreate puts one over a sub-grid's cell in its parent grid. Its
    /// DataContext is that cell. It draws the cell's outline while its grid is edited, marks the
    /// selected cell, and shows PnlEdit, the cell's name and editing commands, while the grid that
    /// holds the cell is the one in edit. In the editor only. PnlEdit's buttons start the cell's
    /// editing jobs, each an undoable step of ManagerAtomActions; PnlGrid sets the visible rows
    /// and columns of the cell's grid.
    /// </summary>
    public partial class CntEditor : UserControl
    {
        public CntEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The editor over the cell; null for the main grid, which has none.
        /// </summary>
        public static CntEditor GetEditorFromCell(ICellMagazine cell)
        {
            return cell.Editor;
        }

        /// <summary>
        /// Follows the cell: called when its size or position changes and when its grid enters or
        /// leaves edit mode.
        /// </summary>
        public void UpdateInterface()
        {
            ICellMagazine cell = Cell;
            if (cell == null)
                return;
            MagazineGrid grid = cell.ParentGrid as MagazineGrid;
            PnlEdit.Visibility = grid != null && grid.InEditMode ? Visibility.Visible : Visibility.Collapsed;
            PnlGrid.DataContext = grid;
            TxtName.Text = cell.Name;
        }

        private ICellMagazine Cell { get { return DataContext as ICellMagazine; } }

        private MagazineGrid CellGrid { get { return Cell.ParentGrid as MagazineGrid; } }

        /// <summary>
        /// Hands the step to the undo history, which runs it, then lays out the cell's grid again,
        /// as Undo and Redo do.
        /// </summary>
        private void AddAction(AtomAction action)
        {
            MagazineGrid grid = CellGrid;
            ManagerAtomActions.AddAction(action);
            grid.UpdateGrid();
        }

        private void BttMedia_Click(object sender, RoutedEventArgs e)
        {
            FileInfo[] files = Window_magazine.OpenFileDialog("Media", ".jpg", Project.DIALOG_FILE_FILTER_MEDIA);
            if (files != null)
                Project.ActionSetMedia(Cell, files[0].FullName);
        }

        /// <summary>
        /// A file dropped on PnlEdit becomes the cell's media; only the first file is used.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null && files.Length > 0)
                Project.ActionSetMedia(Cell, files[0]);
        }

        private void BttRemove_Click(object sender, RoutedEventArgs e)
        {
            Project.ActionRemoveCell(Cell);
        }

        /// <summary>
        /// The cell becomes a new empty sub-grid at its column and row.
        /// </summary>
        private void BttGrid_Click(object sender, RoutedEventArgs e)
        {
            Project.ActionSetCell(CellGrid, Cell.PositionCol, Cell.PositionRow, new MagazineGrid());
        }

        /// <summary>
        /// The new row or column goes before the cell's own, so it never splits the cell.
        /// </summary>
        private void BttAddRow_Click(object sender, RoutedEventArgs e)
        {
            AddAction(new AtomActionAddRow(CellGrid, Cell.PositionRow));
        }

        private void BttAddCol_Click(object sender, RoutedEventArgs e)
        {
            AddAction(new AtomActionAddCol(CellGrid, Cell.PositionCol));
        }

        private void BttDelRow_Click(object sender, RoutedEventArgs e)
        {
            AddAction(new AtomActionDelRow(CellGrid, Cell.PositionRow));
        }

        private void BttDelCol_Click(object sender, RoutedEventArgs e)
        {
            AddAction(new AtomActionDelCol(CellGrid, Cell.PositionCol));
        }

        /// <summary>
        /// The cell and the cells already joined to it are joined with their neighbours on that
        /// side; the cell keeps its content and the neighbours' cells are dropped.
        /// </summary>
        private void BttJoinRight_Click(object sender, RoutedEventArgs e)
        {
            AddAction(new AtomActionJoin(Cell, TangibleGrid.CELL_SIDE.RIGHT));
        }

        private void BttJoinDown_Click(object sender, RoutedEventArgs e)
        {
            AddAction(new AtomActionJoin(Cell, TangibleGrid.CELL_SIDE.BOTTOM));
        }

        /// <summary>
        /// The last column or row of a joined cell is split off into empty cells.
        /// </summary>
        private void BttUnJoinRight_Click(object sender, RoutedEventArgs e)
        {
            AddAction(new AtomActionUnJoin(Cell, TangibleGrid.CELL_SIDE.RIGHT));
        }

        private void BttUnJoinDown_Click(object sender, RoutedEventArgs e)
        {
            AddAction(new AtomActionUnJoin(Cell, TangibleGrid.CELL_SIDE.BOTTOM));
        }

        private bool _IsDisplayable = true;
        public bool IsDisplayable
        {
            get { return _IsDisplayable; }
            set
            {
                _IsDisplayable = value;
                LayoutRoot.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private bool _IsGraphEnabled;
        public bool IsGraphEnabled
        {
            get { return _IsGraphEnabled; }
            set
            {
                _IsGraphEnabled = value;
                RctGraph.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private bool _IsSelect;
        public bool IsSelect
        {
            get { return _IsSelect; }
            set
            {
                _IsSelect = value;
                RctSelect.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
