/*
 * Edits a WPF Size through two integer fields, with the control's DataContext as the one store of
 * the value. Data flows both ways. Setting DataContext, directly or through the clamping Size
 * property, refreshes the fields via DataContextChanged. A field losing focus or reporting an
 * update rebuilds a Size from both fields and writes it back to DataContext. MinValue and MaxValue
 * bound only values passed through Size.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalraNia.util
{
    /// <summary>
    /// Interaction logic for CntSize.xaml
    /// </summary>
    public partial class CntSize : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property, so bindings on MinValue and MaxValue see
        /// new bounds.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// The default bounds run from 0 to positive infinity on each axis.
        /// </summary>
        private Size _MinValue = new Size(0, 0);
        private Size _MaxValue = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

        public Size? Size
        {
            // Any DataContext that is not a Size reads as null instead of throwing.
            get { return (DataContext is Size) ? (Size?)DataContext : null; }
            set
            {
                // Null skips clamping and clears the DataContext.
                if (value != null)
                {
                    Size size = (Size)value;
                    // Max is applied before min, so when MinValue exceeds MaxValue the minimum
                    // wins: with max width 100 and min width 200, a width of 150 becomes 100 and
                    // then 200.
                    if (size.Width > MaxValue.Width)
                    {
                        size.Width = MaxValue.Width;
                    }
                    if (size.Height > MaxValue.Height)
                    {
                        size.Height = MaxValue.Height;
                    }

                    if (size.Width < MinValue.Width)
                    {
                        size.Width = MinValue.Width;
                    }
                    if (size.Height < MinValue.Height)
                    {
                        size.Height = MinValue.Height;
                    }
                    value = size;
                }

                DataContext = value;
            }
        }

        /// <summary>
        /// Changing a bound does not re-clamp the current value; it affects only later writes
        /// through Size.
        /// </summary>
        public Size MinValue
        {
            get { return _MinValue; }
            set
            {
                _MinValue = value;
                NotifyPropertyChanged("MinValue");
            }
        }

        public Size MaxValue
        {
            get { return _MaxValue; }
            set
            {
                _MaxValue = value;
                NotifyPropertyChanged("MaxValue");
            }
        }

        public CntSize()
        {
            InitializeComponent();

            IntWidth.LostFocus += Int_LostFocus;
            IntWidth.UpdateValue += Int_UpdateIncrement;

            IntHeight.LostFocus += Int_LostFocus;
            IntHeight.UpdateValue += Int_UpdateIncrement;

            DataContextChanged += CntSize_DataContextChanged;
        }

        private void Int_UpdateIncrement()
        {
            UpdateDataContext();
        }

        private void Int_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateDataContext();
        }

        /// <summary>
        /// Pushes the fields only once keyboard focus has left this control, so moving between the
        /// width and height fields does not trigger it.
        /// </summary>
        private void CntSize_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(Keyboard.FocusedElement is FrameworkElement) || !((FrameworkElement)Keyboard.FocusedElement).IsDescendantOf(this))
            {
                UpdateDataContext();
            }
        }

        private void CntSize_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Null also covers a DataContext of another type; Size.Empty has negative-infinite
            // dimensions that cannot be shown as integers, so both cases show 0.
            if (Size == null || Size.Value.IsEmpty)
            {
                IntWidth.Value = 0;
                IntHeight.Value = 0;
                return;
            }

            // The cast truncates, so a width of 12.7 shows as 12.
            IntWidth.Value = (int)Size.Value.Width;
            IntHeight.Value = (int)Size.Value.Height;
        }

        private void UpdateDataContext()
        {
            // Writes DataContext directly rather than through Size, so MinValue and MaxValue are
            // not applied here.
            DataContext = new Size((Double)IntWidth.Value, (Double)IntHeight.Value);
        }
    }
}
