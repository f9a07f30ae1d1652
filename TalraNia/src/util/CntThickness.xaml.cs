/*
 * Edits a WPF Thickness through four numeric fields, with the control's DataContext holding the
 * value. Setting DataContext, directly or through Thickness, refreshes the fields via
 * DataContextChanged. Any field losing focus or reporting an update rebuilds a whole Thickness
 * from all four fields and writes it back. No bounds are applied.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalraNia.util
{
    /// <summary>
    /// Interaction logic for CntThickness.xaml
    /// </summary>
    public partial class CntThickness : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public Thickness? Thickness
        {
            // Yields null when DataContext is not a Thickness; the setter stores the value
            // unchanged, null included.
            get { return (DataContext is Thickness) ? (Thickness?)DataContext : null; }
            set
            {
                DataContext = value;
            }
        }

        public CntThickness()
        {
            InitializeComponent();

            // All four fields share the same two handlers, so editing any side rebuilds the whole
            // Thickness.
            DblTop.LostFocus += Int_LostFocus;
            DblTop.UpdateValue += Int_UpdateIncrement;
            DblLeft.LostFocus += Int_LostFocus;
            DblLeft.UpdateValue += Int_UpdateIncrement;
            DblBottom.LostFocus += Int_LostFocus;
            DblBottom.UpdateValue += Int_UpdateIncrement;
            DblRight.LostFocus += Int_LostFocus;
            DblRight.UpdateValue += Int_UpdateIncrement;

            DataContextChanged += CntThickness_DataContextChanged;
        }

        private void Int_UpdateIncrement()
        {
            UpdateDataContext();
        }

        private void Int_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateDataContext();
        }

        private void CntThickness_LostFocus(object sender, RoutedEventArgs e)
        {
            // Rebuilds only once focus lands outside this control, so tabbing from the top field
            // to the left field does not trigger it.
            if (!(Keyboard.FocusedElement is FrameworkElement) || !((FrameworkElement)Keyboard.FocusedElement).IsDescendantOf(this))
            {
                UpdateDataContext();
            }
        }

        private void CntThickness_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is null or of another type shows all four sides as 0.
            if (Thickness == null)
            {
                DblTop.Value = 0;
                DblBottom.Value = 0;
                DblLeft.Value = 0;
                DblRight.Value = 0;
            }
            else
            {
                DblTop.Value = Thickness.Value.Top;
                DblBottom.Value = Thickness.Value.Bottom;
                DblLeft.Value = Thickness.Value.Left;
                DblRight.Value = Thickness.Value.Right;
            }

        }

        private void UpdateDataContext()
        {
            // Thickness takes left, top, right and bottom in that order. An empty field with a
            // null Value counts as 0.0, so clearing Top yields a thickness with Top 0.
            DataContext = new Thickness(DblLeft.Value ?? 0.0, DblTop.Value ?? 0.0, DblRight.Value ?? 0.0, DblBottom.Value ?? 0.0);
        }
    }
}
