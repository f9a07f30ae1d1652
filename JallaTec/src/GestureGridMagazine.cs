/*
 * A gesture grid that turns touch input into navigation over a cell layout held by
 * Project.Instance, acting on whichever cell Project.Instance.CellInShow currently holds. When
 * added under a parent, it subscribes to the parent's tap and long-press (persistence) recognizers
 * and copies its own thresholds into them; OnRemove undoes the subscriptions. Cursor events drive
 * a two-finger zoom check: the grid transform saved on ADD is compared with the current one on
 * REMOVE to choose between showing the current cell, going back, or opening the cell under the
 * midpoint of the two touches. Taps and long presses both go through OnPointFire, which acts on
 * the cell under the touch. An optional DispatcherTimer returns to the home view after a period
 * with no touches. A boolean-to-Visibility converter with an "inv" option sits in the same
 * namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalraNia.Multitouch.core;
using System.Windows.Controls;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Xml.Serialization;
using System.Windows.Threading;
using TalraNia.util;
using log4net;

namespace JallaTec
{
    /// <summary>
    /// Holds almost no view state of its own; each handler reads and changes the shared
    /// Project.Instance, so the outcome of a gesture depends on what that object is showing at the
    /// time.
    /// </summary>
    public class GestureGridMagazine : GestureGrid
    {
        #region =========  ENENT  =========
        /// <summary>
        /// Raised with the touch that began a long press when the recognizer reports START, only
        /// while IsPersistenceEnabled is true.
        /// </summary>
        public event Action<TangiblePoint> OnStartPersistence;
        /// <summary>
        /// Raised when a long press is aborted, except while GestureEvent_OnPersistence is running.
        /// </summary>
        public event Action OnStopPersistence;
        /// <summary>
        /// Raised after a completed long press has been handled by OnPointFire.
        /// </summary>
        public event Action OnPersistence;
        #endregion

        #region =========  PROPERTY  =========
        #region IsTapEnabled
        private bool _IsTapEnabled = true;
        /// <summary>
        /// Read on every tap, so changing it takes effect at once, unlike the tap thresholds below.
        /// </summary>
        public bool IsTapEnabled { 
            get { return _IsTapEnabled; }
            set { _IsTapEnabled = value; NotifyPropertyChanged("IsTapEnabled"); }
        }
        #endregion
        #region TolleranceTap
        /// <summary>
        /// This value and the two tap timing values are copied into the parent's GestureEvent only
        /// in OnAdd; setting them later raises the notification but does not reach a recognizer
        /// that is already configured.
        /// </summary>
        private double _TolleranceTap = GestureEvent.DEFAULT_TAP_TOLLERANCE;
        public double TolleranceTap {
            get { return _TolleranceTap; }
            set { _TolleranceTap = value; NotifyPropertyChanged("TolleranceTap"); }
        }
        #endregion
        #region TapValidMillisecMax
        private double _TapValidMillisecMax = GestureEvent.DEFAULT_TAP_TIMER_MAX;
        public double TapValidMillisecMax {
            get { return _TapValidMillisecMax; }
            set { _TapValidMillisecMax = value; NotifyPropertyChanged("TapValidMillisecMax"); }
        }
        #endregion
        #region TapValidMillisecMin
        private double _TapValidMillisecMin = GestureEvent.DEFAULT_TAP_TIMER_MIN;
        public double TapValidMillisecMin {
            get { return _TapValidMillisecMin; }
            set { _TapValidMillisecMin = value; NotifyPropertyChanged("TapValidMillisecMin"); }
        }
        #endregion

        #region IsPersistenceEnabled
        private bool _IsPersistenceEnabled = true;
        public bool IsPersistenceEnabled { 
            get { return _IsPersistenceEnabled; }
            set { _IsPersistenceEnabled = value; NotifyPropertyChanged("IsPersistenceEnabled"); }
        }
        #endregion
        #region PersistanceTimeMillisec
        /// <summary>
        /// The three persistence values are copied in OnAdd into this grid's own GestureEvent, not
        /// the parent's, while the long-press subscription is made on the parent's.
        /// </summary>
        private double _PersistanceTimeMillisec = GestureEvent.DEFAULT_PERSISTENCE_TIMER_DELAY;
        public double PersistanceTimeMillisec {
            get { return _PersistanceTimeMillisec; }
            set { _PersistanceTimeMillisec = value; NotifyPropertyChanged("PersistanceTimeMillisec"); }
        }
        #endregion
        #region PersistenceError
        private int _PersistenceError = GestureEvent.DEFAULT_PERSISTENCE_TOLLERANCE_ERROR;
        public int PersistenceError {
            get { return _PersistenceError; }
            set { _PersistenceError = value; NotifyPropertyChanged("PersistenceError"); }
        }
        #endregion
        #region PersistenceMaxDist
        private int _PersistenceMaxDist = GestureEvent.DEFAULT_PERSISTENCE_MAX_PATH_LENGTH;
        public int PersistenceMaxDist {
            get { return _PersistenceMaxDist; }
            set { _PersistenceMaxDist = value; NotifyPropertyChanged("PersistenceMaxDist"); }
        }
        #endregion
        #region InactivityTimeSec
        /// <summary>
        /// Seconds without a first or last touch before the home view is shown; 60 by default.
        /// </summary>
        private double _InactivityTimeSec = 60;
        private DispatcherTimer _DtInactivity;
        /// <summary>
        /// Creates the timer on first access and applies the stored interval by assigning
        /// InactivityTimeSec to itself; the setter reads DtInactivity again, but the field is
        /// already set by then, so no second timer is made.
        /// </summary>
        private DispatcherTimer DtInactivity { get {
            if (_DtInactivity == null) {
                _DtInactivity = new DispatcherTimer();
                InactivityTimeSec = _InactivityTimeSec;
            }
            return _DtInactivity; } }
        private bool _IsInactivityEnabled;
        public bool IsInactivityEnabled {
            get { return _IsInactivityEnabled; }
            set { _IsInactivityEnabled = value;
            // Setting IsEnabled on a DispatcherTimer starts or stops it, so enabling this starts
            // the countdown at once.
            DtInactivity.IsEnabled = _IsInactivityEnabled; NotifyPropertyChanged("IsInactivityEnabled"); }
        }
        public double InactivityTimeSec {
            get { return _InactivityTimeSec; }
            set { _InactivityTimeSec = value;
            DtInactivity.Interval = TimeSpan.FromSeconds(_InactivityTimeSec);
                NotifyPropertyChanged("InactivityTimeSec"); }
        }
        /// <summary>
        /// Stop followed by Start restarts the countdown from zero, so each first or last touch
        /// pushes the home timeout forward by the full interval; it does nothing while inactivity
        /// is disabled.
        /// </summary>
        private void InactivityReset()
        {
            if (!IsInactivityEnabled) return;
            DtInactivity.Stop();
            DtInactivity.Start();
        }

        private void InactivityStart()
        {
            if (!IsInactivityEnabled) return;
            DtInactivity.Start();
        }

        private void InactivityStop()
        {
            if (!IsInactivityEnabled) return;
            DtInactivity.Stop();
        }
        
        /// <summary>
        /// Called from OnAdd only when a parent exists, and paired with InactivityRemove in
        /// OnRemove.
        /// </summary>
        private void InactivityCreate()
        {
            DtInactivity.Tick += DtInactivity_Tick;
        }

        /// <summary>
        /// Clearing the field means the next access to DtInactivity builds a fresh timer with the
        /// current interval, which has no Tick handler until InactivityCreate runs again.
        /// </summary>
        private void InactivityRemove()
        {
            _DtInactivity.Stop();
            DtInactivity.Tick -= DtInactivity_Tick;
            _DtInactivity = null;
        }

        /// <summary>
        /// Stopping after ShowHome makes the timer fire once per idle period instead of repeating
        /// until the next touch resets it.
        /// </summary>
        void DtInactivity_Tick(object sender, EventArgs e)
        {
            Project.Instance.ShowHome();
            InactivityStop();
        }
        #endregion
        #endregion

        #region =========  PRIVATE FILED  =========
        /// <summary>
        /// Null when the parent grid is not a MagazineGrid.
        /// </summary>
        private MagazineGrid MagazineGrid
        {
            get { return ParentGrid as MagazineGrid; }
        }
        #endregion

        #region =========  PUBLIC FUNCTION =========
        /// <summary>
        /// Subscribes with the same handler instances that OnRemove later removes, so the two must
        /// stay paired to avoid duplicate tap handling.
        /// </summary>
        public override void OnAdd()
        {
            base.OnAdd();
            if (Parent != null)
            {
                Parent.GestureEvent.OnTap += GestureEvent_OnTap;
                Parent.GestureEvent.OnPersistence += GestureEvent_OnPersistence;

                GestureEvent.PersistanceTimeMillisec = this.PersistanceTimeMillisec;
                GestureEvent.PersistenceError = this.PersistenceError;
                GestureEvent.PersistenceMaxDist = this.PersistenceMaxDist;

                Parent.GestureEvent.TolleranceTap = this.TolleranceTap;
                Parent.GestureEvent.TapValidMillisecMax = this.TapValidMillisecMax;
                Parent.GestureEvent.TapValidMillisecMin = this.TapValidMillisecMin;

                InactivityCreate();
            }
        }

        /// <summary>
        /// Starts the inactivity countdown; a no-op while inactivity is disabled.
        /// </summary>
        void Manager_OnAddCursor(TangiblePoint tpoint, TangibleBase tangible)
        {
            InactivityStart();
        }

        public override void OnRemove()
        {
            base.OnRemove();
            if (Parent != null)
            {
                Parent.GestureEvent.OnTap -= this.GestureEvent_OnTap;
                Parent.GestureEvent.OnPersistence -= this.GestureEvent_OnPersistence;
                InactivityRemove();
            }
        }

        /// <summary>
        /// Zoom-gesture state: the transform is captured on ADD, the point on UPDATE, and both are
        /// read and cleared on REMOVE.
        /// </summary>
        GridTransform? LastGridTransform = null;
        Point? LastPoint = null;

        public override void FiredEvent(EventGestureBase e)
        {
            base.FiredEvent(e);
            if (e is EventGestureCursor)
            {
                EventGestureCursor cursor = e as EventGestureCursor;
                // Cursors moved over from another tangible or removed in bulk are ignored, so they
                // neither count as a zoom gesture nor reset the inactivity timer.
                if (cursor.Param == EventGestureCursor.PARAM.FROM_TRANFERT || cursor.Param == EventGestureCursor.PARAM.FROM_REMOVE_ALL)
                    return;                                                  
                switch (cursor.Type)
                {
                    case EventGestureCursor.TYPE.ADD:
                        {                           
                            // Each ADD overwrites the snapshot, so with two fingers the baseline
                            // is the transform at the moment the second finger went down.
                            LastGridTransform = Project.Instance.GridMain.GetTransformContent();
                        }
                        break;
                    case EventGestureCursor.TYPE.FIRST_TOUCH:
                        {
                            InactivityReset();
                        }break;
                    case EventGestureCursor.TYPE.LAST_TOUCH:
                        {
                            InactivityReset();
                        }break;
                    case EventGestureCursor.TYPE.UPDATE:
                        {
                            // Only moves made while more than one point is down are recorded. A
                            // single-finger touch therefore leaves LastPoint null, and its REMOVE
                            // does nothing. UPDATE carries no point, so the last one down is taken.
                            if (cursor.Source.TangiblePoints.Count <= 1)
                                break;
                            LastPoint = cursor.Source.TangiblePoints.Values.Last().PointCurrent.Location;
                        }
                        break;
                    case EventGestureCursor.TYPE.REMOVE:
                        {
                            if (LastPoint == null || LastGridTransform == null)
                                break;
                            Point pend = cursor.TangiblePoint.PointCurrent.Location;
                            Point ppress = LastPoint.Value;
                            // Midpoint of the lifted touch and the last recorded one, e.g.
                            // (100,40) and (300,80) give X = 100 + 200/2 = 200 and Y = 40 + 40/2 =
                            // 60, so (200,60).
                            Point pz = new Point(Math.Min(pend.X, ppress.X) + Math.Abs(pend.X - ppress.X) / 2, 
                                Math.Min(pend.Y, ppress.Y) + Math.Abs(pend.Y - ppress.Y) / 2);
                            GridTransform gt = Project.Instance.GridMain.GetTransformContent();
                            // Ratio of the current scale to the scale at ADD: 1.0 to 1.1 gives 1.1
                            // and shows the current cell; 1.5 to 1.2 gives 0.8, which is not above
                            // 0.8, so it goes back; 1.0 to 1.3 gives 1.3 and takes the zoom-in
                            // branch.
                            double z = gt.Scale.Value / LastGridTransform.Value.Scale.Value;
                            if(z > 0.8 && z < 1.2)
                            {
                                Project.Instance.ShowCell();                               
                            }
                            else if (z < 1.0)
                            {
                                // The zoom-out and zoom-in branches mark the event handled; the
                                // near-unchanged case does not.
                                Project.Instance.ShowBack(false);
                                e.IsHandled = true;
                            }
                            else
                            {
                                // Zoom-in on an avatar just shows the current cell.
                                CellAvatar ca = Project.Instance.CellInShow as CellAvatar;
                                if(ca != null)
                                {
                                    Project.Instance.ShowCell();
                                }

                                // CellInShow is read again here, after the ShowCell above may have
                                // changed it; on a TangibleGrid the cell under the midpoint is
                                // tried first, without click semantics, and the current cell is
                                // shown when that returns false.
                                TangibleGrid tg = Project.Instance.CellInShow as TangibleGrid;
                                if (tg != null)
                                {
                                    if (OnPointShowCell(pz, false) == false)
                                    {
                                        Project.Instance.ShowCell();
                                    }
                                }

                                e.IsHandled = true;
                            }
                            // Cleared so the next gesture needs a fresh ADD and UPDATE before
                            // REMOVE acts.
                            LastGridTransform = null;
                            LastPoint = null;
                        }
                        break;
                } //end switch 

                // Cursor events end here; pinch events are matched but nothing is done with them.
                return;            
            } //end cursor            
            else if (e is EventGestureCursorPinch)
            {
            }

            //Persistance
            else if (e is EventGesturePersistance)
            {
                EventGesturePersistance persistence = e as EventGesturePersistance;
                // Persistence types other than ABORT and START are ignored.
                switch(persistence.Type)
                {
                    case EventGesturePersistance.GESTURE_TYPE.ABORT:
                        {
                            // ABORT raises OnStopPersistence unless it arrives during a long
                            // press being handled. START raises OnStartPersistence, with the
                            // touch that started it, while the long press is enabled.
                            if (IgnorePersistenceEvent == false)
                                if (OnStopPersistence != null)
                                    OnStopPersistence();
                        }break;
                    case EventGesturePersistance.GESTURE_TYPE.START:
                        {
                            if(IsPersistenceEnabled && OnStartPersistence != null)
                            {
                                OnStartPersistence(persistence.LastPointTouch);
                            }
                        }break;
                }
                return;    
            } //end persitance            
        }

        /// <summary>
        /// True only while GestureEvent_OnPersistence runs, so an ABORT raised during OnPointFire
        /// or the OnPersistence handlers does not fire OnStopPersistence.
        /// </summary>
        bool IgnorePersistenceEvent = false;
        void GestureEvent_OnTap(TangibleBase source, TangibleBase dest, TangiblePoint tpoint)
        {
            if (IsTapEnabled == false) return;

            // Taps and completed long presses share the same cell logic.
            OnPointFire(tpoint);
        }

        

        void GestureEvent_OnPersistence(TangibleBase source, TangibleBase dest, TangiblePoint tpoint)
        {
            if (IsPersistenceEnabled == false) return;
            // Set before OnPointFire and reset after OnPersistence so the whole handling of the
            // long press is covered.
            IgnorePersistenceEvent = true;

            OnPointFire(tpoint);

            if (OnPersistence != null)
                OnPersistence();

            IgnorePersistenceEvent = false;
        }

        /// <summary>
        /// If an editable avatar is being shown, any tap or long press goes back; otherwise it only
        /// acts when a MagazineGrid is shown.
        /// </summary>
        private void OnPointFire(TangiblePoint tpoint)
        {
            CellAvatarEditable ce = Project.Instance.CellInShow as CellAvatarEditable;
            if(ce != null)
            {                
                Project.Instance.ShowBack(true);
                return;
            }

            MagazineGrid grid = Project.Instance.CellInShow as MagazineGrid;
            if (grid != null)
            {                              
                ICell cell = null; int mx = 0; int my = 0;

                // Finds the cell under the touch, passing a predicate that is true only for
                // ICellMagazine cells whose IsSelectable is false.
                grid.ForAllCell(tpoint.PointCurrent.Location, out mx, out my, out cell,
                    (ICell c_) => {
                        ICellMagazine cm = c_ as ICellMagazine;
                      return cm != null && cm.IsSelectable == false;
                    });
                CellAvatarEditable avatar = cell as CellAvatarEditable;
                if (avatar != null)
                {
                    // For an avatar with media the checks run in order: a linked target cell is
                    // animated to, a selectable avatar is opened, an avatar with more than one tab
                    // moves to its next tab, anything else goes back; an avatar with null Media is
                    // left alone.
                    if(avatar.Media!= null)
                    {                      
                        if (avatar.ActionCellTap != null)
                        {
                            // Zooms from the shown cell to the linked target, centred, without a
                            // border.
                            GridAnimationToCell anim = new GridAnimationToCell() { CellStart = Project.Instance.CellInShow, CellDest = avatar.ActionCellTap, ZoomOnlyForPreview = true, ZoomHaveBorder = false, PanInCenter = true };
                            anim.CallBackToEnd = () =>
                            {
                                if (anim.ZoomLastGrid != null)
                                {
                                    // The shown cell is replaced only when the animation ended on
                                    // a grid; otherwise CellInShow is left as it was.
                                    Project.Instance.CellInShow = anim.ZoomLastGrid;
                                }
                            };
                            anim.Start(Project.Instance.GridMain);
                        }
                        else if(avatar.IsSelectable)
                        {
                            OnPointShowCell(tpoint.PointCurrent.Location, true);
                        }
                        else if (avatar.Media.TabsData.Count > 1)
                        {
                            avatar.Media.IndexTabDataSelect += 1;
                        }
                        else
                        {
                            Project.Instance.ShowBack(true);
                        }
                        
                    }   
                }
                else
                {
                    // Cells that are neither editable avatars nor TabsCellGrid are ignored.
                    TabsCellGrid tg = cell as TabsCellGrid;
                    if(tg != null )
                    {
                        OnPointShowCell(tpoint.PointCurrent.Location, true);
                    }
                }
            }
        }
        #endregion


        #region ==============  HELPER FUNCTION  ==============
        /// <summary>
        /// return true if the clicked cell is a Grid
        /// </summary>
        private bool OnPointShowCell(Point point, bool isClick)
        {
            // The result of Project.Instance.ShowCell is passed through; the callback moves to the
            // next tab of the avatar then shown, and returns without change unless that avatar has
            // media with at least two tabs.
            return Project.Instance.ShowCell(point, isClick, () => {
                CellAvatarEditable avatar = Project.Instance.CellInShow as CellAvatarEditable;
                if (avatar == null || avatar.Media == null || avatar.Media.TabsData == null || avatar.Media.TabsData.Count < 2) return;
                avatar.Media.IndexTabDataSelect += 1;
            });
        }
        #endregion
    }

    /// <summary>
    /// Maps a bool or nullable bool to Visible or Collapsed, with an optional inversion given as
    /// the converter parameter.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Test if converter have been instructed to invert the functionality
            //Multiple parameters are comma delimited
            bool invert = false;
            if (parameter != null)
            {
                // The parameter must be a string; "inv" anywhere in the comma list inverts,
                // case-insensitively, e.g. "foo,INV", but entries are not trimmed, so " inv" does
                // not match.
                string[] parameters = ((string)parameter).Split(',');
                if (parameters.FirstOrDefault(s => s.Equals("inv", StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    invert = true;
                }
            }
            if (value is bool)
            {
                // XOR applies the inversion: true without "inv" is Visible, true with "inv" is
                // Collapsed.
                return ((bool)value ^ invert) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is bool?)
            {
                //Normalize Nullbooleans
                return ((bool?)value).GetValueOrDefault(false) ^ invert ? Visibility.Visible : Visibility.Collapsed;
            }
            // Any value that is not a bool or nullable bool yields the inversion flag itself as a
            // bool, not a Visibility.
            return invert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, since converting back throws.
            throw new NotImplementedException();
        }
    }
}
