/*
 * A WPF user control that edits the ItemMedia held in its DataContext. It adds files through a
 * dialog or a drop, deletes the selected tab, and steps or reorders the selection. It listens to
 * the TabsData collection of whichever media is current: emptying that collection clears the
 * media, and every change runs UpdateButtons again. DisplayMode NO_ARRAY limits the media to one
 * tab by disabling Add once a tab exists and by hiding the navigation buttons. Callers learn of
 * additions and deletions through EvnAddItemMedia and EvnDelItemMedia.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace JallaTec
{
    public partial class CntItemMedia : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); } }

        /// <summary>
        /// Raised only after AddMedia leaves a media with at least one tab. EvnDelItemMedia is
        /// raised after the Delete button removes a tab.
        /// </summary>
        public event Action EvnAddItemMedia = null;
        public event Action EvnDelItemMedia = null; 

        public ItemMedia Media
        {
            get { return DataContext as ItemMedia; }
            // SetCurrentValue keeps the binding of DataContext to the media of a cell or grid.
            set { SetCurrentValue(DataContextProperty, value); }
        }


        /// <summary>
        /// Defaults to FULL, so a new control shows its navigation buttons until NO_ARRAY is set.
        /// </summary>
        private DISPLAY_MODE _DisplayMode = DISPLAY_MODE.FULL;
        public DISPLAY_MODE DisplayMode
        {
            get { return _DisplayMode; }
            set
            {
                _DisplayMode = value;
                NotifyPropertyChanged("DisplayMode");
                // Which buttons are enabled and visible depends on the mode, so they are
                // recomputed on every set, even when the value is unchanged.
                UpdateButtons();
            }
        }

        public CntItemMedia()
        {
            InitializeComponent();
            // The stretch combo box lists every value of the STRETCH enum.
            CmbStretch.ItemsSource = Enum.GetValues(typeof(TalraNia.util.MediaBase.STRETCH));

            DataContextChanged += CntItemMedia_DataContextChanged;

            // The inner resource view is kept from taking drops itself, while this control as a
            // whole accepts them and handles them in OnDrop.
            CntResource.AllowDrop = false;
            AllowDrop = true;

            // With no media yet, this enables only Add; Delete and navigation stay disabled.
            UpdateButtons();
        }

        #region Event handler

        /// <summary>
        /// Moves the collection subscription from the old media to the new one, so only the current
        /// media's tab changes reach this control.
        /// </summary>
        private void CntItemMedia_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            { (e.OldValue as ItemMedia).TabsData.CollectionChanged -= TabsData_CollectionChanged; }

            if (e.NewValue != null)
            { (e.NewValue as ItemMedia).TabsData.CollectionChanged += TabsData_CollectionChanged; }

            UpdateButtons();
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) { return; }

            string[] _files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (_files == null || _files.Length == 0) { return; }
            // Only the first dropped file is used; any others are ignored.
            string _path = _files[0];
            // The one-media rule of NO_ARRAY holds for drops too, as for the disabled Add button.
            if (!BttTabAdd.IsEnabled) { return; }

            AddMedia(_path);
        }

        private void TabsData_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Setting Media to null changes DataContext, which in turn unsubscribes from this
            // collection through CntItemMedia_DataContextChanged.
            if (Media != null && Media.TabsData.Count == 0)
            { Media = null; }

            UpdateButtons();
        }
        #endregion

        #region Functions

        private void UpdateButtons()
        {
            bool _hasTabData = Media != null && Media.TabsData.Count > 0;

            // For example, in NO_ARRAY with one tab Add is disabled, while in FULL Add stays
            // enabled for any tab count. Delete and navigation need at least one tab.
            BttTabAdd.IsEnabled = !(DisplayMode == DISPLAY_MODE.NO_ARRAY && _hasTabData);
            BttTabDel.IsEnabled = _hasTabData;

            BttShowNext.IsEnabled = _hasTabData;
            BttShowPrev.IsEnabled = _hasTabData;
            BttMoveNext.IsEnabled = _hasTabData;
            BttMovePrev.IsEnabled = _hasTabData;


            // In NO_ARRAY the step and move buttons are collapsed, not just disabled.
            Visibility _visibility = DisplayMode == DISPLAY_MODE.NO_ARRAY ? Visibility.Collapsed : Visibility.Visible;

            BttShowNext.Visibility = _visibility;
            BttShowPrev.Visibility = _visibility;
            BttMoveNext.Visibility = _visibility;
            BttMovePrev.Visibility = _visibility;
        }

        private void BttShowNext_Click(object sender, RoutedEventArgs e)
        {
            // These buttons are enabled only while tabs exist, so Media is set here. No range
            // check is made; a step past either end goes to IndexTabDataSelect as is.
            Media.IndexTabDataSelect++;
        }

        private void BttShowPrev_Click(object sender, RoutedEventArgs e)
        {
            Media.IndexTabDataSelect--;
        }

        private void BttMoveNext_Click(object sender, RoutedEventArgs e)
        {
            // The target index is the selection plus one; BttMovePrev_Click uses minus one.
            Media.MoveTabData(Media.IndexTabDataSelect, Media.IndexTabDataSelect + 1);
        }

        private void BttMovePrev_Click(object sender, RoutedEventArgs e)
        {
            Media.MoveTabData(Media.IndexTabDataSelect, Media.IndexTabDataSelect - 1);
        }

        private void BttTabDel_Click(object sender, RoutedEventArgs e)
        {
            if (Media.TabsData.Count > 0)
            {
                // If this removes the last tab, the collection handler can clear Media before
                // EvnDelItemMedia is raised.
                Media.TabsData.RemoveAt(Media.IndexTabDataSelect);
                if (EvnDelItemMedia != null) { EvnDelItemMedia(); }
            }
        }

        private void BttTabAdd_Click(object sender, RoutedEventArgs e)
        {
            FileInfo[] _fileArray = Window_magazine.OpenFileDialog("Image", ".jpg", Project.DIALOG_FILE_FILTER_MEDIA, false);
            // A null array means the dialog gave no file; otherwise only the first file is used.
            if (_fileArray == null) { return; }
            string _path = _fileArray[0].FullName;
            AddMedia(_path);
        }


        /// <summary>
        /// With a media present, the file becomes a new tab and is selected: with two tabs, the new
        /// one lands at index 2 and the selection becomes 2. Without a media, a whole new one is
        /// built from the path and set as DataContext, which subscribes to its tabs.
        /// </summary>
        private void AddMedia(string path)
        {
            if (Media != null)
            {
                TabDataResource _tabData = TabData.CreateFromFile(new FileInfo(path)) as TabDataResource;
                // A file that no tab can show leaves the media as it was.
                if (_tabData == null) { return; }
                Media.TabsData.Add(_tabData);
                Media.IndexTabDataSelect = Media.TabsData.Count - 1;
            }
            else
            { Media = ItemMediaBase.CreateFromPath(path) as ItemMedia; }

            // A creation that yields null or no tabs raises nothing.
            if (Media != null && Media.TabsData.Count > 0 && EvnAddItemMedia != null)
            { EvnAddItemMedia(); }
        }

        #endregion

        /// <summary>
        /// FULL allows many tabs with navigation; NO_ARRAY allows one tab and hides navigation.
        /// </summary>
        public enum DISPLAY_MODE
        {
            FULL,
            NO_ARRAY
        }
    }
}
