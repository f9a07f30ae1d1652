/*
 * Edits a WPF Vector held in the DataContext through two integer inputs, IntX and IntY. Loading
 * happens on every DataContext change: the components are truncated to int and written into the
 * inputs, or both are set to zero when the context is not a Vector. Writing back happens when
 * either input loses focus or reports a new value, which replaces the DataContext with a freshly
 * built Vector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalraNia.util
{
    /// <summary>
    /// Interaction logic for CntVector.xaml
    /// </summary>
    public partial class CntVector : UserControl
    {
        public CntVector()
        {
            InitializeComponent();

            IntX.LostFocus += new RoutedEventHandler(Int_LostFocus);
            IntX.UpdateValue += new Action(Int_UpdateIncrement);

            IntY.LostFocus += new RoutedEventHandler(Int_LostFocus);
            IntY.UpdateValue += new Action(Int_UpdateIncrement);

            DataContextChanged += new DependencyPropertyChangedEventHandler(CntVector_DataContextChanged);
        }

        void Int_UpdateIncrement()
        {
            UpdateDataContext();
        }

        void Int_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateDataContext();
        }

        void CntVector_LostFocus(object sender, RoutedEventArgs e)
        {
            FrameworkElement focus = Keyboard.FocusedElement as FrameworkElement;
            if (focus == null || !focus.IsDescendantOf(this))
                UpdateDataContext();
        }

        void CntVector_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Vector == null)
            {
                IntX.Value = 0;
                IntY.Value = 0;
            }
            else
            {
                // The cast truncates toward zero, so 3.7 shows as 3 and -2.5 as -2.
                IntX.Value = (int)Vector.Value.X;
                IntY.Value = (int)Vector.Value.Y;
            }
        }

        void UpdateDataContext()
        {
            // An input with no value counts as 0. Vector is a struct, so the whole DataContext is
            // replaced rather than edited in place.
            DataContext = new Vector(IntX.Value ?? 0, IntY.Value ?? 0);
        }

        /// <summary>
        /// Returns null for a DataContext that is null or of any other type. Assigning null clears
        /// the DataContext.
        /// </summary>
        public Vector? Vector
        {
            get
            {
                if (DataContext is Vector)
                    return (Vector?)DataContext;
                else
                    return null;
            }
            set
            {
                DataContext = value;
            }
        }
    }
}
