/*
 * Displays a media item made of an ordered list of tabs, one of which is selected and shown
 * through FrmDraw. The selection is kept both as an index and as a reference. The setters keep the
 * two in step and route through UpdateTabDataSelect, which hides the old tab, shows the new one
 * (or clears FrmDraw when not in show) and raises change notifications. The collection's change
 * handler sets each tab's Parent and repairs the selection after removals and moves. Disposal
 * removes tabs one at a time so that handler runs for each, and XML reading appends one tab per
 * call.
 */
using TalraNia;
using TalraNia.util;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace JallaTec
{
    public partial class ItemMedia : ItemMediaBase
    {
        /// <summary>
        /// Tabs in display order; the collection is created once in the constructor and its changes
        /// are handled by TabsData_CollectionChanged.
        /// </summary>
        public ObservableCollection<TabData> TabsData
        {
            get;
            private set;
        }

        /// <summary>
        /// When false, the selected tab is not shown and FrmDraw shows nothing instead; toggling
        /// reruns UpdateTabDataSelect.
        /// </summary>
        bool _IsInShow = true;
        public bool IsInShow
        {
            get
            {
                return _IsInShow;
            }
            set
            {
                if (_IsInShow == value)
                    return;
                _IsInShow = value;
                UpdateTabDataSelect();
                NotifyPropertyChanged("IsInShow");
            }
        }

        int _IndexTabDataSelect;
        public int IndexTabDataSelect
        {
            get
            {
                return _IndexTabDataSelect;
            }
            // Out-of-range values wrap around: with three tabs, 3 becomes 0 and -1 becomes 2, so
            // stepping past either end cycles the selection.
            set
            {
                if(value >= TabsData.Count)
                    value = 0;
                if(value < 0)
                    value = TabsData.Count - 1;

                if (_IndexTabDataSelect == value)
                    return;
                // The previous tab is captured before the fields change so UpdateTabDataSelect can
                // hide it.
                TabData oldTab = _TabDataSelect;
                _IndexTabDataSelect = value;
                _TabDataSelect = TabsData[_IndexTabDataSelect];
                UpdateTabDataSelect(oldTab);
            }
        }

        TabData _TabDataSelect;
        public TabData TabDataSelect
        {
            get
            {
                return _TabDataSelect;
            }
            private set
            {
                if (value == _TabDataSelect)
                    return;
                TabData oldTab = _TabDataSelect;
                _TabDataSelect = value;
                // IndexOf yields -1 for null or a tab not in the list, so clearing the selection
                // leaves the index at -1.
                _IndexTabDataSelect = TabsData.IndexOf(_TabDataSelect);
                UpdateTabDataSelect(oldTab);
            }
        }

        /// <summary>
        /// Hides the old tab, then, if any tabs exist, fills a missing selection from the stored
        /// index and shows it. With an empty list it returns before raising notifications.
        /// MediaStretch is notified as well because its value is read from the selected tab.
        /// </summary>
        private void UpdateTabDataSelect(TabData old = null)
        {
            if(old != null)
                old.Hide();
            if (TabsData.Count == 0)
                return;
            if (_TabDataSelect == null)
                _TabDataSelect = TabsData[_IndexTabDataSelect];
            if (!_IsInShow)
                FrmDraw.Show(null);
            else
                _TabDataSelect.Show();
            NotifyPropertyChanged("IndexTabDataSelect");
            NotifyPropertyChanged("TabDataSelect");
            NotifyPropertyChanged("MediaStretch");
        }

        public void ResetTabData()
        {
            IndexTabDataSelect = 0;
        }

        private void TabsData_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (TabData item in e.NewItems)
                        item.Parent = this;
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // A tab removed before the selected one shifts it down, so the index follows
                    // it. Clamps the selection after a removal; when the last tab was selected the
                    // index moves to the new last tab. Removing the only tab clears and hides the
                    // selection.
                    if (e.OldStartingIndex < _IndexTabDataSelect)
                        _IndexTabDataSelect--;
                    if (TabsData.Count > 0)
                    {
                        if (IndexTabDataSelect > TabsData.Count - 1)
                            IndexTabDataSelect = TabsData.Count - 1;
                        TabDataSelect = TabsData[IndexTabDataSelect];
                    }
                    else
                        TabDataSelect = null;
                    foreach (TabData item in e.OldItems)
                        item.Parent = null;
                    break;
                // The index is left unchanged, so after a move the selection becomes whichever tab
                // now sits at the previously selected position.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    TabDataSelect = TabsData[IndexTabDataSelect];
                    break;
            }
        }

        public void MoveTabData(int oldIndex, int newIndex)
        {
            // Ignores moves that change nothing and targets outside the list.
            if (oldIndex == newIndex || newIndex > TabsData.Count - 1 || newIndex < 0)
                return;
            TabsData.Move(oldIndex, newIndex);            
        }

        /// <summary>
        /// Reports the size of the media currently loaded in FrmDraw, or Size.Empty when none is
        /// loaded.
        /// </summary>
        override public Size SizeOriginal
        {
            get
            {
                if (FrmDraw.Current == null)
                    return Size.Empty;
                return FrmDraw.Current.SizeMedia;
            }
        }

        public MediaBase.STRETCH MediaStretch
        {
            get
            {
                if (TabDataSelect == null)
                    return MediaBase.STRETCH.NONE;
                return TabDataSelect.Stretch;
            }
            // Writes the mode to both the selected tab and the current media so the stored and
            // rendered stretch agree.
            set
            {
                if (TabDataSelect != null)
                    TabDataSelect.Stretch = value;
                if (FrmDraw.Current != null)
                    FrmDraw.Current.Stretch = value;
                NotifyPropertyChanged("MediaStretch");
            }
        }

        public ItemMedia()
            : base()
        {
            InitializeComponent();
            TabsData = new ObservableCollection<TabData>();
            TabsData.CollectionChanged += TabsData_CollectionChanged;
            Loaded += ItemMedia_Loaded;
            Unloaded += ItemMedia_Unloaded;
            FrmDraw.MediaLoaded += FrmDraw_MediaLoaded;
            IsVisibleChanged += ItemMedia_IsVisibleChanged;
            SizeChanged += ItemMedia_SizeChanged;
        }

        private void ItemMedia_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrmDraw.Redraw();
        }

        private void ItemMedia_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateTabDataSelect();
        }

        private void ItemMedia_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the tabs and drops the selection reference without notifications. The index
            // is kept, so the next Loaded re-selects the same position through
            // UpdateTabDataSelect.
            foreach (TabData item in TabsData)
                item.Dispose();
            _TabDataSelect = null;
        }

        private void ItemMedia_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility changes are passed only to the selected tab; other tabs are untouched.
            if (TabDataSelect == null)
                return;
            if (IsVisible)
                TabDataSelect.Visible();
            else
                TabDataSelect.Invisible();
        }

        private void FrmDraw_MediaLoaded()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            ParentCell = null;
            FrmDraw.MediaLoaded -= FrmDraw_MediaLoaded;
            // Removing from the end one at a time raises a Remove event per tab, so the handler
            // clears each Parent and clamps the selection. The handler is detached only after the
            // list is empty.
            while(TabsData.Count > 0)
                TabsData.RemoveAt(TabsData.Count - 1);
            TabsData.CollectionChanged -= TabsData_CollectionChanged;
            // With the list empty, this hides the last selected tab and sets the index to -1.
            TabDataSelect = null;
            FrmDraw.Dispose();
        }

        /// <summary>
        /// Builds a standalone WPF Image from the current media. It returns null when nothing is
        /// loaded or when the current media is not a MediaImage.
        /// </summary>
        override public object Clone()
        {
            Image media = new Image();
            if(FrmDraw.Current == null)
                return null;
            MediaImage im = FrmDraw.Current as MediaImage;
            if (im == null)
                return null;
            media.Source = im.ResourceMedia.ResourceData as ImageSource;
            media.Width = Width;
            media.Height = Height;
            // Maps the media stretch modes to the WPF Stretch values, e.g. BORDER to Uniform and
            // NO_BORDER to UniformToFill.
            switch (MediaStretch)
            {
                case MediaBase.STRETCH.FILL:
                    media.Stretch = Stretch.Fill;
                    break;
                case MediaBase.STRETCH.BORDER:
                    media.Stretch = Stretch.Uniform;
                    break;
                case MediaBase.STRETCH.NO_BORDER:
                    media.Stretch = Stretch.UniformToFill;
                    break;
                case MediaBase.STRETCH.NONE:
                    media.Stretch = Stretch.None;
                    break;
            }
            return media;
        }

        protected override void WriteCreationXML(XmlWriter writer)
        {
            writer.WriteStartElement("MEDIA");
        }

        protected override void WriteContentXml(XmlWriter writer)
        {
            base.WriteContentXml(writer);
            // Each tab writes its own XML in list order, so reading them back appends them in the
            // same order.
            foreach (TabData item in TabsData)
                item.WriteXml(writer);
        }

        protected override void ReadContentXml(XmlReader reader)
        {
            base.ReadContentXml(reader);
            // Each call reads at most one tab and appends it. When no tab can be created from the
            // current node, the reader is advanced one node instead.
            TabData tabData = TabData.CreateFromStreamXML(reader);
            if (tabData != null)
                TabsData.Add(tabData);
            else
                reader.Read();            
        }
    }
}
