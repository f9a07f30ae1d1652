/*
 * Turns the system mouse into a hover touch with cursor id -1 that follows the pointer, plus a tap
 * while the left button is held. The point (0,0) marks that there is no touch: moving away from it
 * adds the touch, and going back to it removes the touch. Positions stay in main-window
 * coordinates, and each move refreshes all points.
 */
using TalraNia.Multitouch.core;
using System.Windows.Input;
using System.Windows;

namespace TalraNia.Multitouch.WPF
{
    public class InputMouseTalvavia : IService
    {

        /// <summary>
        /// When true, input from sources outside VisualRoot is ignored; when false, the mouse is
        /// tracked everywhere.
        /// </summary>
        public bool OnlyForDescendentFromRoot = true;
        private Point OldPosition;
        private CursorsManagerWPF ParentWPF;
        #region IService Members

        private void MouseDown(Point position)
        {
            TangiblePoint tp = new TangiblePoint(-1, position);
            Parent.AddTangiblePoint(tp);
        }

        private void MouseUp(Point position)
        {
            Parent.RemoveTangiblePoint(-1);
        }

        private void MouseMove(Point position, Point oldPosition)
        {
            Parent.UpdateTangiblePointNoRefresh(-1, position);
            Parent.RefreshAllTangiblePoints();
        }

        private void Current_PostProcessInput(object sender, ProcessInputEventArgs e)
        {
            if (e.StagingItem.Input is MouseEventArgs)
            {
                FrameworkElement source = e.StagingItem.Input.Source as FrameworkElement;
                if (OnlyForDescendentFromRoot && source != null && !source.IsDescendantOf(ParentWPF.VisualRoot))
                    return;


                // While the right button is held, the position stays (0,0), which the branches
                // below treat as the pointer leaving, so the touch is removed.
                Point pos = new Point(0, 0);
                if (Mouse.RightButton != MouseButtonState.Pressed)
                    pos = Mouse.GetPosition(Application.Current.MainWindow);

                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    // A held left button produces a press immediately followed by a release, that
                    // is a tap. The release also removes the hover touch, so the position is reset
                    // to the origin and the next move adds the touch again.
                    MouseDown(pos);
                    MouseUp(pos);
                    OldPosition = new Point(0, 0);
                }
                else
                {
                    if (pos != new Point(0, 0))
                    {
                        // For example, after a tap OldPosition is (0,0), so moving to (120,40)
                        // adds the touch at (120,40) and then moves it there.
                        if (OldPosition == new Point(0, 0))
                            MouseDown(pos);
                        if (pos != OldPosition)
                            MouseMove(pos, OldPosition);
                    }
                    else
                    {
                        if (OldPosition != new Point(0, 0))
                            MouseUp(pos);
                    }
                    OldPosition = pos;
                }
            }
        }

        public string Name
        {
            get { return "InputMouseTalvavia"; }
        }

        public CursorsManagerBase Parent { get; set; }

        public void Start()
        {
            InputManager.Current.PostProcessInput += Current_PostProcessInput;

            ParentWPF = Parent as CursorsManagerWPF;
            // Starting from the no-touch point makes the first move add the touch.
            OldPosition = new Point(0, 0);
        }

        public void Stop()
        {
            InputManager.Current.PostProcessInput -= Current_PostProcessInput;
        }

        #endregion

        
    }
}
