/*
 * Edits a nullable 2D point held in DataContext through two child numeric editors, DblX and DblY.
 * Changes flow both ways: a new DataContext is copied into the children, and a child losing focus
 * or reporting a value change rebuilds the point from both children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalraNia.util
{
    public partial class CntPoint : UserControl
    {
        #region プロパティ定義

        public Point? Point
        {
            get { return DataContext as Point?; }
            set { DataContext = value; }
        }

        #endregion
        #region 初期化

        public CntPoint()
        {
            InitializeComponent();
            DblX.LostFocus += Dbl_LostFocus;
            DblX.UpdateValue += Dbl_UpdateIncrement;
            DblY.LostFocus += Dbl_LostFocus;
            DblY.UpdateValue += Dbl_UpdateIncrement;

            DataContextChanged += CntPoint_DataContextChanged;
        }

        private void Dbl_UpdateIncrement()
        {
            UpdateDataContext();
        }

        private void Dbl_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateDataContext();
        }

        private void CntPoint_LostFocus(object sender, RoutedEventArgs e)
        {
            var focus = Keyboard.FocusedElement as FrameworkElement;
            // Only writes back once focus has left this control and its descendants, so moving
            // between the X and Y fields does not commit.
            if(focus == null || !focus.IsDescendantOf(this))
            {
                UpdateDataContext();
            }
        }


        #endregion
        #region 値変更

        private void CntPoint_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null point shows as 0, 0 in both fields.
            if (Point == null)
            {
                DblX.Value = 0;
                DblY.Value = 0;
            }
            else
            {
                DblX.Value = Point.Value.X;
                DblY.Value = Point.Value.Y;
            }
        }

        private void UpdateDataContext()
        {
            // Empty fields count as 0. Assigning DataContext raises DataContextChanged, which
            // copies the new point back into the children.
            this.DataContext = new Point(DblX.Value ?? 0, DblY.Value ?? 0);
        }

        #endregion
    }
}
