/*
 * Feeds TUIO cursor events from a TuioClient into the parent cursors manager as tangible points,
 * scaled to the size of the WPF hit-test root. Start creates the nested listener, registers it on
 * a new client and connects. TUIO callbacks then run on the client's thread, and each cursor
 * change is marshalled synchronously onto the visual root's dispatcher. Updates move points
 * without a refresh, and the frame-end refresh callback refreshes all points once, only if an
 * update arrived since the last frame. Object events are ignored.
 */
using System;
using TUIO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Media3D;
namespace TalraNia.Multitouch.WPF
{
    /// <summary>
    /// Creates an Input device for the TUIO protocol
    /// </summary>
    public class InputTUIO : core.IService
    {
        /// <summary>
        /// Name of the service
        /// </summary>
        public string Name
        {
            get { return "InputTUIO"; }
        }
        /// <summary>
        /// TuioClient object if you need to configure listeners direcly
        /// </summary>
        public TuioClient TuioClient
        {
            get;
            private set;
        }
        private InputListener Listener;
        /// <summary>
        /// Parent CursorsManagerBase
        /// </summary>
        public core.CursorsManagerBase Parent
        {
            get;
            set;
        }
        /// <summary>
        /// Parent CursorsManagerWPF
        /// </summary>
        public CursorsManagerWPF ParentWPF
        {
            get
            {
                // Throws InvalidCastException if Parent is set to a manager that is not a
                // CursorsManagerWPF, and every cursor callback goes through this property.
                return (CursorsManagerWPF)Parent;
            }
        }

        private Point TransformTuioPointInPoint(TuioPoint tp)
        {
            // TUIO positions are normalized, so the screen getters scale them by the root's size
            // truncated to int; for example, x 0.25 on an 800-wide root gives 200.
            return new Point(tp.getScreenX((int)ParentWPF.VisualRootForHitTest.ActualWidth), tp.getScreenY((int)ParentWPF.VisualRootForHitTest.ActualHeight));
        }
        /// <summary>
        /// Start method
        /// </summary>
        public void Start()
        {
            Listener = new InputListener(this);
            TuioClient = new TuioClient();
            TuioClient.addTuioListener(Listener);
            TuioClient.connect();
        }
        /// <summary>
        /// Stop method
        /// </summary>
        public void Stop()
        {
            // Stop relies on Start having run, because TuioClient is null until then.
            TuioClient.removeAllTuioListeners();
            TuioClient.disconnect();
            TuioClient = null;
            Listener = null;
        }
        class InputListener : TuioListener
        {
            private InputTUIO Parent;
            private bool IsInUpdate;
            public InputListener(InputTUIO parent)
            {
                this.Parent = parent;
            }

            public void addTuioObject(TuioObject tobj){}
            public void updateTuioObject(TuioObject tobj){}
            public void removeTuioObject(TuioObject tobj){}

            public void addTuioCursor(TuioCursor tcur)
            {
                // This only logs to the console; the add still goes ahead.
                if (IsInUpdate)
                    Console.WriteLine("ERRORE");
                // Dispatcher.Invoke blocks the TUIO thread until the UI thread has run the
                // delegate, so the manager is only touched on the UI thread and events keep their
                // arrival order.
                Parent.ParentWPF.VisualRoot.Dispatcher.Invoke(new Action(delegate()
                        {
                            Point p = Parent.TransformTuioPointInPoint(tcur.getPosition());
                            // The TUIO session ID is cast to int and used as the point key; remove
                            // and update apply the same cast, so they find this point.
                            core.TangiblePoint tPoint = new core.TangiblePoint((int)tcur.getSessionID(), p);
                            Parent.Parent.AddTangiblePoint(tPoint);
                        }));
            }
            
            public void removeTuioCursor(TuioCursor tcur)
            {
                Parent.ParentWPF.VisualRoot.Dispatcher.Invoke(new Action(delegate()
                {
                    Parent.Parent.RemoveTangiblePoint((int)tcur.getSessionID());
                }));
            }
            
            public void updateTuioCursor(TuioCursor tcur)
            {
                // Marks the frame as having moved points, so refresh knows to redraw once instead
                // of after every cursor move.
                IsInUpdate = true;
                Parent.ParentWPF.VisualRoot.Dispatcher.Invoke(new Action(delegate()
                {
                    Point p = Parent.TransformTuioPointInPoint(tcur.getPosition());
                    Parent.Parent.UpdateTangiblePointNoRefresh((int)tcur.getSessionID(), p);
                }));

            }
            
            public void refresh(TuioTime frameTime)
            {
                if (IsInUpdate)
                Parent.ParentWPF.VisualRoot.Dispatcher.Invoke(new Action(delegate()
                {
                    Parent.Parent.RefreshAllTangiblePoints();
                }));
                // The flag is cleared whatever happened, so a frame with only adds or removes
                // triggers no refresh.
                IsInUpdate = false;
            }


        }
    }
}
