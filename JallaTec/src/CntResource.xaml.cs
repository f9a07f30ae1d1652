/*
 * A user control that shows the Resource held in its DataContext through a MediaShow part found in
 * its template. When that part is assigned or the DataContext changes, the MediaShow is given a
 * media built from the current resource, and a resize triggers a redraw. A mouse click opens an
 * image dialog, and a drop takes the first file. Both get the resource from the project's
 * ResourceGetOrCreate and assign it, which changes DataContext and so refreshes the display.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalraNia.util;
using System.IO;

namespace JallaTec
{
    public class CntResource : UserControl, INotifyPropertyChanged
    {
        #region Event de notification

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); } }

        #endregion

        private MediaShow _MediaShow = null;
        public MediaShow MediaShow
        { 
            get { return _MediaShow; } 
            // Assigning this property also shows the current Resource on it, so assigning it to
            // itself refreshes the display.
            set 
            { 
                _MediaShow = value;
                if(_MediaShow != null)
                { _MediaShow.Show(MediaBase.CreateFromResource(Resource)); }
            }
        }

        public Resource Resource
        {
            get { return DataContext as Resource; }
            set
            {
                DataContext = value;
                NotifyPropertyChanged("Resource");
            }
        }

        public CntResource()
        {
            // In design mode no handlers are attached and drops stay disabled.
            if (App.IsInDesignMode) { return; }
            
            DataContextChanged += CntResource_DataContextChanged;
            SizeChanged += CntResource_SizeChanged;

            AllowDrop = true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            MediaShow = Template.FindName("_PART_MediaShow", this) as MediaShow;
        }

        private void CntResource_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reassigning the same MediaShow shows the new resource.
            MediaShow = _MediaShow;
        }

        private void CntResource_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (MediaShow != null)
            {
                MediaShow.Redraw();
            }
        }

        #region Event

        /// <summary>
        /// Reacts to any mouse button, not only the left one.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            FileInfo[] _fileArray = Window_magazine.OpenFileDialog("Image", ".png", Project.DIALOG_FILE_FILTER_IMAGES, false);
            if (_fileArray != null)
            {
                string _path = _fileArray[0].FullName;
                Resource = Project.Instance.ResourceGetOrCreate(_path);
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) { return; }

            string[] _files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Only the first dropped file is used.
            if (_files == null || _files.Length == 0) { return; }

            Resource = Project.Instance.ResourceGetOrCreate(_files[0]);
        }
        #endregion
    }
}
