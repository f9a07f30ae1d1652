/*
 * Turns WPF's own touch frames into tangible points on the parent cursors manager while the
 * service is started. Points are keyed by the touch device id: Down adds a point, Move updates its
 * position without a refresh, and Up removes it.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using System.Windows.Input;
namespace TalraNia.Multitouch.WPF
{
    public class InputWindow7 : core.IService
    {
        /// <summary>
        /// Name of the service
        /// </summary>
        public string Name
        {
            get { return "InputWindow7"; }
        }
        public core.CursorsManagerBase Parent
        {
            get;
            set;
        }
        bool invalidatePosition = false;
        void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            // Positions are taken relative to VisualRoot, so Parent must be a CursorsManagerWPF or
            // the cast throws.
            foreach (TouchPoint point in e.GetTouchPoints(((CursorsManagerWPF)Parent).VisualRoot))
            {
                if (point.Action == TouchAction.Down)
                {
                    invalidatePosition = true;
                    core.TangiblePoint tp = new core.TangiblePoint(point.TouchDevice.Id, point.Position);
                    Parent.AddTangiblePoint(tp);
                }
                else if (point.Action == TouchAction.Move)
                {
                    Parent.UpdateTangiblePointNoRefresh(point.TouchDevice.Id, point.Position);

                }
                else if (point.Action == TouchAction.Up)
                {
                    Parent.RemoveTangiblePoint(point.TouchDevice.Id);
                }
            }
        }
        public void Start()
        {
            // Touch.FrameReported is static, so it reports touches for the whole application and
            // keeps this instance referenced until Stop unsubscribes.
            Touch.FrameReported += Touch_FrameReported;
        }
        public void Stop()
        {
            Touch.FrameReported -= Touch_FrameReported;

        }


        private void DtSendUpdate_Tick(object sender, EventArgs e)
        {
        }
     
    }
    
}
