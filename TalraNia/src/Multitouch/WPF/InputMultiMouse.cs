/*
 * Maps each mouse handled by the Multipoint SDK to its own touch, keyed by device id. A Left
 * report adds the touch, a Right report removes it, and moving with the left button held updates
 * its position without a refresh. Positions come from the device's on-screen cursor, converted
 * into VisualRoot coordinates. Refreshes are batched per frame: moves only set a flag, and the
 * next CompositionTarget.Rendering queues one RefreshAllTangiblePoints on the UI dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows;
using TalraNia.Multitouch.core;
using Microsoft.Multipoint.Sdk;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TalraNia.Multitouch.WPF
{
    public class InputMultiMouse : IService
    {
        public CursorsManagerWPF ParentWPF
        {
            // Parent has to be a CursorsManagerWPF, because the cast throws otherwise.
            get { return (CursorsManagerWPF)Parent; }
        }

        /// <summary>
        /// Drag moves set this flag and the next frame clears it after queuing a refresh, so many
        /// moves within one frame cost one refresh.
        /// </summary>
        private bool invalidatePosition;


        #region IService Members

        void Current_PostProcessInput(object sender, ProcessInputEventArgs e)
        {
            if (e.StagingItem.Input is MultipointMouseEventArgs)
            {
                MultipointMouseEventArgs input = e.StagingItem.Input as MultipointMouseEventArgs;

                // Only a report whose Buttons value is exactly Left or exactly Right adds or
                // removes a touch. Any other report counts as a move, and only while the device's
                // left button is down.
                if (input.Buttons == Microsoft.Multipoint.Sdk.Interop.RawMouseButtons.Left)
                {
                    TangiblePoint tp = new TangiblePoint(input.DeviceInfo.Id, ParentWPF.VisualRoot.PointFromScreen(input.DeviceInfo.DeviceVisual.Position));
                    Parent.AddTangiblePoint(tp);
                }
                else if (input.Buttons == Microsoft.Multipoint.Sdk.Interop.RawMouseButtons.Right)
                {
                    Parent.RemoveTangiblePoint(input.DeviceInfo.Id);
                }
                else if (input.DeviceInfo.DeviceVisual.LeftButton == MultipointMouseButtonState.Pressed)
                {
                    invalidatePosition = true;
                    Parent.UpdateTangiblePointNoRefresh(input.DeviceInfo.Id, ParentWPF.VisualRoot.PointFromScreen(input.DeviceInfo.DeviceVisual.Position));
                }
            }
        }

        void Instance_DeviceRemoveCompleteEvent(object sender, DeviceNotifyEventArgs e)
        {
            // Unplugging a device removes the touch that has its id.
            Parent.RemoveTangiblePoint(e.DeviceInfo.Id);
        }

        void Instance_DeviceArrivalEvent(object sender, DeviceNotifyEventArgs e)
        {
            // Every arriving device gets the same cursor image, loaded from a relative path.
            e.DeviceInfo.DeviceVisual.CursorImage = new BitmapImage(new Uri("resources/img/MultiMouseCursor.png", UriKind.Relative));
        }

        public string Name
        {
            get { return "InputMultiMouse"; }
        }

        public CursorsManagerBase Parent { get; set; }

        public void Start()
        {
            MultipointSdk.Instance.DeviceArrivalEvent += Instance_DeviceArrivalEvent;
            MultipointSdk.Instance.DeviceRemoveCompleteEvent += Instance_DeviceRemoveCompleteEvent;
            MultipointSdk.Instance.Register(Application.Current.MainWindow);
            InputManager.Current.PostProcessInput += new ProcessInputEventHandler(Current_PostProcessInput);
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        public void Stop()
        {
            MultipointSdk.Instance.DeviceArrivalEvent -= Instance_DeviceArrivalEvent;
            MultipointSdk.Instance.DeviceRemoveCompleteEvent -= Instance_DeviceRemoveCompleteEvent;
            // The shared SDK instance is disposed after the device handlers are detached.
            MultipointSdk.Instance.Dispose();
            InputManager.Current.PostProcessInput -= Current_PostProcessInput;
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {

            if (invalidatePosition)
            {
                ((CursorsManagerWPF)Parent).VisualRoot.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Parent.RefreshAllTangiblePoints();
                }));

                invalidatePosition = false;
            }
        }

        #endregion
    }
}
