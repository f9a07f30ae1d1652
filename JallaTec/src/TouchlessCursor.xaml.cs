/*
 * Shows the cursor green when persistence starts, hides it when persistence stops, and turns Rct
 * red on select until the next start or stop.
 */
using System.Windows;
using System.Windows.Controls;

namespace JallaTec
{
  public partial class TouchlessCursor
  {
    public TouchlessCursor()
    {
      InitializeComponent();
    }

    public void ActionStartPersistence()
    {
      Visibility = Visibility.Visible;
      Rct.Fill = System.Windows.Media.Brushes.Green;
    }

    public void ActionStopPersistence()
    {
      Visibility = Visibility.Hidden;
      // Resetting to green while hidden clears any red left by ActionSelect.
      Rct.Fill = System.Windows.Media.Brushes.Green;
    }

    public void ActionSelect()
    {
      Rct.Fill = System.Windows.Media.Brushes.Red;
    }
  }
}
