/*
 * A property panel edits the MagazineGrid set as its DataContext. The constructor hides the
 * stretch selector of the three media editors and fills the combo boxes from enum values. It also
 * routes each editor's new-media event into the matching grid property, and position changes into
 * a content update flag on the main grid. Once loaded, it follows the project's GridInEdit so the
 * preview section shows only while a grid other than the main one is being edited.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TalraNia.Multitouch.core;
using TalraNia.util;

namespace JallaTec
{
    public partial class CntMagazineGridProp : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// This is only the DataContext cast, so it is null when the DataContext holds anything
        /// other than a MagazineGrid.
        /// </summary>
        private MagazineGrid Grid
        {
            get {
                return DataContext as MagazineGrid; 
            }
            set
            {
                DataContext = value;
            }
        }


        public CntMagazineGridProp()
        {
            InitializeComponent();

            ItemMediaPrewiew.CmbStretch.Visibility = Visibility.Hidden;
            ItemMediaOverlay.CmbStretch.Visibility = Visibility.Hidden;
            ItemMediaBackground.CmbStretch.Visibility = Visibility.Hidden;
            CmbOverStretch.ItemsSource = Enum.GetValues(typeof(MagazineGrid.CELL_STRETCH));
            CmbAutoscrollType.ItemsSource = Enum.GetValues(typeof(GestureAutoScroll.TYPE));
            CmbAutoscrollHoriz.ItemsSource = Enum.GetValues(typeof(GestureAutoScroll.SCROLL_DIRECTION_HORIZ));
            CmbAutoscrollVert.ItemsSource = Enum.GetValues(typeof(GestureAutoScroll.SCROLL_DIRECTION_VERT));

            // A media made by a media editor that had none becomes the grid's; tabs added to or
            // removed from a media the grid already has reach it through that media.
            ItemMediaPrewiew.EvnAddItemMedia += () => { Grid.MediaPreview = ItemMediaPrewiew.Media; };
            ItemMediaOverlay.EvnAddItemMedia += () => { Grid.MediaOverlay = ItemMediaOverlay.Media; };
            ItemMediaBackground.EvnAddItemMedia += () => { Grid.MediaBackground = ItemMediaBackground.Media; };

            CntOverPosition.ChangePosition += ChangePosition;
            CntBackPosition.ChangePosition += ChangePosition;

            Loaded += CntMagazineGridProp_Loaded;
        }

        private void CntMagazineGridProp_Loaded(object sender, RoutedEventArgs e)
        {
            // In design mode there is no project to subscribe to.
            if (App.IsInDesignMode) { return; }

            Project.Instance.PropertyChanged += Instance_PropertyChanged;
            // Calling the handler once here sets the preview visibility right away, instead of
            // waiting for the first change.
            Instance_PropertyChanged(null, new PropertyChangedEventArgs("GridInEdit"));
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "GridInEdit":
                    // With the main grid in edit the preview section collapses; any other grid
                    // shows it.
                    Boolean isPreview = Project.Instance.GridInEdit != Project.Instance.GridMain;
                    GrdPreview.Visibility = isPreview ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }
        }


        private void ChangePosition()
        {
            // This flags the main grid's content for update, whichever grid the panel is bound to.
            Project.Instance.GridMain.InvalidateUpdateContentChild = true;
        }

        private void OnChangeStretchOverlay(object sender, SelectionChangedEventArgs e)
        {
            Project.Instance.GridMain.InvalidateUpdateContentChild = true;
        }

        /// <summary>
        /// PAGE shows the time between pages, SCROLL the acceleration and top speed.
        /// </summary>
        private void OnChangeAutoscrollType(object sender, SelectionChangedEventArgs e)
        {
            // When nothing is selected the check is false, so the scroll settings show and the
            // page settings hide.
            Boolean isPage = GestureAutoScroll.TYPE.PAGE.Equals(CmbAutoscrollType.SelectedItem);
            GrdAutopage.Visibility = isPage ? Visibility.Visible : Visibility.Collapsed;
            GrdAutoscroll.Visibility = isPage ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ToggleStartPositionClick(object sender, RoutedEventArgs e)
        {
            // Each click switches between no start position and a start position taken from the
            // grid's current content transform.
            if (Grid.ContentStartPosition != null)
            {
                Grid.ContentStartPosition = null;
            }
            else 
            { 
                Grid.ContentStartPosition = Grid.GetTransformContent(); 
            }

            // Marks the click as handled so the routed event goes no further.
            e.Handled = true;
        }
    }
}
