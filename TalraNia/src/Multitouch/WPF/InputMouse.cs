/*
 * Turns the system mouse into one touch with cursor id -1. After WPF processes each mouse input,
 * it compares the left button and the position with the values seen last time: it adds the touch
 * on press, removes it on release, and moves it when the position changes. Positions are read
 * relative to the main window and mapped into the manager's area. Parent must be set before Start,
 * because Start takes the WPF manager from it.
 */
using System.Windows.Input;
using System.Windows;
using TalraNia.Multitouch.core;

namespace TalraNia.Multitouch.WPF
{
    public class InputMouse : IService
    {
        private MouseButtonState OldLeftState;
        private Point OldPosition;
        private CursorsManagerWPF ParentWPF;
        #region IService Members

        private void MouseDown(Point position)
        {
            TangiblePoint tp = new TangiblePoint(-1, ParentWPF.PointTrasformGlobalToManagerArea(position));
            Parent.AddTangiblePoint(tp);
        }

        private void MouseUp(Point position)
        {
            Parent.RemoveTangiblePoint(-1);
        }

        private void MouseMove(Point position, Point oldPosition)
        {
            Parent.UpdateTangiblePointNoRefresh(-1, ParentWPF.PointTrasformGlobalToManagerArea(position));
        }

        /// <summary>
        /// Input whose source lies outside VisualRootForHitTest is ignored, but input with no
        /// FrameworkElement source is still handled.
        /// </summary>
        private void Current_PostProcessInput(object sender, ProcessInputEventArgs e)
        {
            if (e.StagingItem.Input is MouseEventArgs)
            {
                FrameworkElement source = e.StagingItem.Input.Source as FrameworkElement;
                if (source != null && !source.IsDescendantOf(ParentWPF.VisualRootForHitTest))
                    return;

                Point pos = Mouse.GetPosition(Application.Current.MainWindow);

                // gestione di inizio del touch
                if (Mouse.LeftButton != OldLeftState)
                {
                    // Acting only when the state differs from the remembered one fires one press
                    // or release per transition, and that state starts as Released.
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                        MouseDown(pos);
                    else
                        MouseUp(pos);

                    OldLeftState = Mouse.LeftButton;
                }

                // aggiornamento del touch
                if (pos != OldPosition)
                {
                    // If a press comes with movement, the same pass moves the touch right after
                    // adding it.
                    MouseMove(pos, OldPosition);
                    OldPosition = pos;
                }
            }
        }

        public string Name
        {
            get { return "InputMouse"; }
        }

        public CursorsManagerBase Parent { get; set; }

        public void Start()
        {
            InputManager.Current.PostProcessInput += Current_PostProcessInput;
            ParentWPF = Parent as CursorsManagerWPF;
        }

        public void Stop()
        {
            InputManager.Current.PostProcessInput -= Current_PostProcessInput;
        }

        #endregion

        
    }
}
