using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace TalraNia.util
{
    /// <summary>
    /// File user control.
    /// </summary>
    public class CntFile : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when information about a property has changed.
        /// </summary>
        /// <param name="info">Information.</param>
        protected void NotifyPropertyChanged(String info)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Maximum characters that can be displayed.
        /// </summary>
        private static int MaxDisplayableChar = 100;

        /// <summary>
        /// File button.
        /// </summary>
        private Button BttFile;

        #endregion

        #region Properties

        /// <summary>
        /// File to use.
        /// </summary>
        public FileInfo DataFile
        {
            // The file is the data context itself, so any other kind of data context reads as
            // null. Setting it raises DataContextChanged, which refreshes the button label.
            get { return this.DataContext as FileInfo; }
            set { this.DataContext = value; }
        }

        #endregion

        #region Constructors

        static CntFile()
        {
            // The default template, holding "_PART_BttFile", is in Themes/Generic.xaml.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CntFile), new FrameworkPropertyMetadata(typeof(CntFile)));
        }

        /// <summary>
        /// Constructor for the CntFile class.
        /// </summary>
        public CntFile()
        {
            // Data context changed.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(CntFile_DataContextChanged);
        }

        #endregion


        #region Content Changed

        private void CntFile_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before the template is applied there is no button to label; OnApplyTemplate labels it.
            if (null != BttFile) { BttFile.Content = GetDisplayableNameFile(DataFile); }
        }

        #endregion

        #region Manage Data

        /// <summary>
        /// Get valid name from file.
        /// </summary>
        /// <param name="file">File to get name from.</param>
        /// <returns>Name from file.</returns>
        private static string GetDisplayableNameFile(FileInfo file)
        {
            if (null == file) { return string.Empty; }

            string fullname = file.FullName;
            // The path head keeps MaxDisplayableChar minus the file name length. A 130-char path
            // with a 20-char name shows its first 80 chars, then "...", then the name: 103 chars
            // in all. A name longer than the limit is shown alone.
            if (fullname.Length > MaxDisplayableChar)
            {
                string filename = file.Name;
                if (filename.Length > MaxDisplayableChar) { return filename; }

                return string.Format("{0}...{1}", fullname.Substring(0, MaxDisplayableChar - filename.Length), filename);
            }

            return fullname;
        }

        #endregion


        #region Apply Template

        /// <summary>
        /// Called when template is aplicated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // File.
            BttFile = this.Template.FindName("_PART_BttFile", this) as Button;
            // Without "_PART_BttFile" the control shows nothing and cannot pick a file.
            if (null != BttFile)
            {
                BttFile.Click += new RoutedEventHandler(BttFile_Click);
                BttFile.Content = GetDisplayableNameFile(DataFile);
            }
        }

        #endregion


        #region Events

        /// <summary>
        /// When button file is clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        void BttFile_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens on the current file's folder and name. Cancel or close returns
            // false or null, which leaves DataFile unchanged.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "File to print",
                Multiselect = false,
                InitialDirectory = null != DataFile ? DataFile.DirectoryName : null,
                FileName = null != DataFile ? DataFile.Name : null,
            };

            // Show open file dialog box
            if (dlg.ShowDialog() == true) { DataFile = new FileInfo(dlg.FileName); }
        }

        #endregion



    }
}
