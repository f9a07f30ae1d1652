/*
 * Shows a modal confirmation window with a message and up to two labelled buttons, and records
 * which choice closed it. The message and label properties raise PropertyChanged so that bound
 * XAML can update. The message constructor chains to the parameterless one, which runs
 * InitializeComponent before any button is touched. Each click handler sets Response before
 * DialogResult, because setting DialogResult ends a window shown with ShowDialog.
 */
using System.Windows;
using System.ComponentModel;
using System;
using System.Windows.Controls;

namespace JallaTec
{
    /// <summary>
    /// Logica di interazione per DialogConfirm.xaml
    /// </summary>
    public partial class DialogConfirm : Window, INotifyPropertyChanged
    {
        public enum RESPONSE { YES, NO, CANCEL };

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string info) {
            // PropertyChanged is null until something subscribes, so the check stops the call when
            // nothing listens.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        string _Message;
        public string Message {
            get { return _Message; }
            set { _Message = value; NotifyPropertyChanged("Message");}
        }

        string _LabelButtonOk;
        public string LabelButtonOk {
            get { return _LabelButtonOk; }
            set { _LabelButtonOk = value; NotifyPropertyChanged("LabelButtonOk");}
        }

        string _LabelButtonCancel;
        public string LabelButtonCancel {
            get { return _LabelButtonCancel; }
            set { _LabelButtonCancel = value; NotifyPropertyChanged("LabelButtonCancel");}
        }

        /// <summary>
        /// if labelOk is not null or blank: show button Ok 
        /// if labelCancel is not null or blank: show button No
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="labelOk">Label button OK </param>
        /// <param name="labelCancel">Label button No</param>
        public DialogConfirm(string message, string labelOk = "Ok", string labelCancel = "No") : this() {
    
            Message = message;

            // A null, empty or whitespace label collapses its button and keeps the default label
            // set by the parameterless constructor. For example, labelCancel "" hides BttNo.
            if (!String.IsNullOrWhiteSpace(labelOk)) {
                LabelButtonOk = labelOk;
                BttOk.Visibility = Visibility.Visible;
            } else {
                BttOk.Visibility = Visibility.Collapsed;
            }

            if (!String.IsNullOrWhiteSpace(labelCancel)) {
                LabelButtonCancel = labelCancel;
                BttNo.Visibility = Visibility.Visible;
            } else {
                BttNo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stays CANCEL if the window closes without any button handler running.
        /// </summary>
        public RESPONSE Response = RESPONSE.CANCEL;

        public DialogConfirm() 
        {
            InitializeComponent();
            Message = String.Empty;
            LabelButtonOk = "Ok";
            LabelButtonCancel = "No";
        }

        private void BttOk_Click(object sender, RoutedEventArgs e)
        {
            Response = RESPONSE.YES;
            // Setting DialogResult to true closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        private void BttCancel_Click(object sender, RoutedEventArgs e)
        {
            Response = RESPONSE.CANCEL;
            DialogResult = false;
        }

        private void BttNo_Click(object sender, RoutedEventArgs e)
        {
            Response = RESPONSE.NO;
            // No and Cancel both make ShowDialog return false, so only Response tells them apart.
            DialogResult = false;
        }
    }
}
