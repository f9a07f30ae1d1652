using System.Windows;
using System.Windows.Controls;

namespace JallaTec
{
    /// <summary>
    /// The editor laid over a cell: each CellAvatarEditable holds one over its media, and
    /// MagazineGrid.EditorCreate puts one over a sub-grid's cell in its parent grid. Its
    /// DataContext is that cell. It draws the cell's outline while its grid is edited, marks the
    /// selected cell, and shows PnlEdit, the cell's name and editing commands, while the grid that
    /// holds the cell is the one in edit. In the editor only.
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
            ICellMagazine cell = DataContext as ICellMagazine;
            if (cell == null)
                return;
            MagazineGrid grid = cell.ParentGrid as MagazineGrid;
            PnlEdit.Visibility = grid != null && grid.InEditMode ? Visibility.Visible : Visibility.Collapsed;
            TxtName.Text = cell.Name;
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
