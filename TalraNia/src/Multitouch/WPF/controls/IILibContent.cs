using System;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using System.Windows.Threading;

using TalraNia.Multitouch.core;

namespace TalraNia.Multitouch.WPF.controls
{
    /// <summary>
    /// ContentControl that implements the ITouchable interface
    /// </summary>
    public class ContentControlTangible : System.Windows.Controls.ContentControl, ITouchable, IAvatarElement, ITangibleElement
    {
        #region Dependency properties

        public static readonly DependencyProperty IsTouchedProperty = DependencyProperty.Register("IsTouched", typeof(bool), typeof(ContentControlTangible), new UIPropertyMetadata(false));

        /// <summary>
        /// Indicates if the control is touched
        /// </summary>
        public bool IsTouched
        {
            get { return (bool)GetValue(IsTouchedProperty); }
            private set { SetValue(IsTouchedProperty, value); }
        }

        public static readonly DependencyProperty IsDragTouchedProperty = DependencyProperty.Register("IsDragTouched", typeof(bool), typeof(ContentControlTangible), new UIPropertyMetadata(false));

        /// <summary>
        /// Indicates if the control is touched with drag
        /// </summary>
        public bool IsDragTouched
        {
            get { return (bool)GetValue(IsDragTouchedProperty); }
            private set { SetValue(IsDragTouchedProperty, value); }
        }

        #endregion

        #region Attach to a Tangible

        private TangibleAvatar _Tangible;

        /// <summary>
        /// Tangible that the control is watching
        /// </summary>
        public virtual TangibleAvatar Tangible
        {
            get { return _Tangible; }
            set
            {
                // Reassigning the same avatar does nothing, so its handlers are never subscribed
                // twice.
                if (this.Tangible != value)
                {
                    #region Remove Tangible Events
                    // Handlers are detached from the previous avatar before the field changes, so
                    // it stops driving this control once replaced.
                    if (this.Tangible != null)
                    {
                        Tangible.GestureEvent.OnAddTouch -= new GestureEvent.OnTangiblePointGesture3(Tangible_OnAddTouch);
                        Tangible.GestureEvent.OnRemoveTouch -= new GestureEvent.OnTangiblePointGesture4(Tangible_OnRemoveTouch);
                        Tangible.GestureEvent.OnTap -= new GestureEvent.OnTangiblePointGesture3(Tangible_OnTap);
                        Tangible.GestureEvent.OnRolloverTouch -= new GestureEvent.OnTangiblePointGesture3(Tangible_OnRolloverTouch);
                        Tangible.GestureEvent.OnRolloutTouch -= new GestureEvent.OnTangiblePointGesture4(Tangible_OnRolloutTouch);

                        Tangible.OnLoad -= new TangibleLoadEvent(Tangible_OnLoad);
                        Tangible.OnUnload -= new TangibleUnloadEvent(Tangible_OnUnload);
                    }
                    #endregion

                    TangibleAvatar old = _Tangible;
                    _Tangible = value;
                    // Overrides see the new value in the field and get the previous one as a
                    // parameter; at this point no handlers are attached to either avatar.
                    OnChangeTangible(_Tangible, old);

                    #region Add Tangible Events
                    // Subscribing after OnChangeTangible means gesture events from the new avatar
                    // reach this control only once the override has run. Assigning null leaves the
                    // control detached.
                    if (this.Tangible != null)
                    {
                        Tangible.GestureEvent.OnAddTouch += new GestureEvent.OnTangiblePointGesture3(Tangible_OnAddTouch);
                        Tangible.GestureEvent.OnRemoveTouch += new GestureEvent.OnTangiblePointGesture4(Tangible_OnRemoveTouch);
                        Tangible.GestureEvent.OnTap += new GestureEvent.OnTangiblePointGesture3(Tangible_OnTap);
                        Tangible.GestureEvent.OnRolloverTouch += new GestureEvent.OnTangiblePointGesture3(Tangible_OnRolloverTouch);
                        Tangible.GestureEvent.OnRolloutTouch += new GestureEvent.OnTangiblePointGesture4(Tangible_OnRolloutTouch);

                        Tangible.OnLoad += new TangibleLoadEvent(Tangible_OnLoad);
                        Tangible.OnUnload += new TangibleUnloadEvent(Tangible_OnUnload);

                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// MAnager that manages the attached Tangible
        /// </summary>
        public CursorsManagerWPF Manager
        {
            get
            {
                // With no avatar there is no manager, so VisualRoot is null too.
                if (Tangible == null)
                {
                    return null;
                }
                // The cast throws if the avatar's manager is not a CursorsManagerWPF.
                return (CursorsManagerWPF)Tangible.Manager;
            }
        }

        /// <summary>
        /// Visual root from manager
        /// </summary>
        public Panel VisualRoot
        {
            get
            {
                if (Manager == null)
                {
                    return null;
                }
                // Null when the manager's visual root is not a Panel.
                return Manager.VisualRoot as Panel;
            }
        }

        #endregion

        /// <summary>
        /// Constructor of the class
        /// </summary>
        public ContentControlTangible()
            : base()
        {
            // In the designer the dictionary stays null, so touch handlers would throw there; this
            // is acceptable because no avatar is attached in design mode.
            if (DesignerProperties.GetIsInDesignMode(this)) 
            {
                return;
            }
            Touchables = new Dictionary<long, ITouchable>();
        }

        #region Dictionary of Touchables

        /// <summary>
        /// Keep track of the Touchables that receive a press
        /// </summary>
        Dictionary<long, ITouchable> Touchables;

        #endregion

        #region Event from TangibleAvatar

        /// <summary>
        /// The element pressed by a cursor is stored by cursor id, so its release goes to the same
        /// element even if the cursor has moved off it.
        /// </summary>
        private void Tangible_OnAddTouch(TangibleBase source, TangibleBase dest, TangiblePoint tp)
        {
            ITouchable result = IIUtilWPF.HitTestTouchable(tp, this, VisualRoot);

            if (result != null)
            {
                // A second add for a cursor id already held is ignored, so one element gets one
                // press per cursor until that cursor is removed.
                if (!Touchables.ContainsKey(tp.IDCursor))
                {
                    Touchables.Add(tp.IDCursor, result);
                    result.OnPress(tp, this);
                }
            }
        }

        private void Tangible_OnRemoveTouch(TangibleBase source, TangibleBase dest, TangiblePoint tp, EventGestureCursor.PARAM par)
        {
            // The hit test runs again at removal so the pressed element learns what is under the
            // cursor now; this may be null or a different element.
            ITouchable result = IIUtilWPF.HitTestTouchable(tp, this, VisualRoot);

            // Cursors whose add hit nothing were never stored, so their removal sends no release.
            if (Touchables.ContainsKey(tp.IDCursor))
            {
                ITouchable touchable = Touchables[tp.IDCursor];
                touchable.OnRelease(tp, result, this);
                // Removing the entry lets the same cursor id press again later.
                Touchables.Remove(tp.IDCursor);
            }
        }

        private void Tangible_OnTap(TangibleBase source, TangibleBase dest, TangiblePoint tp)
        {
            // A tap goes to whatever is under the point at that moment, regardless of any stored
            // press.
            ITouchable result = IIUtilWPF.HitTestTouchable(tp, this, VisualRoot);

            if (result != null)
            {
                result.OnTap(tp, this);
            }
        }

        private void Tangible_OnRolloverTouch(TangibleBase source, TangibleBase dest, TangiblePoint tpoint)
        {
            // IsDragTouched follows rollover and rollout only; IsTouched is set by OnPress and
            // OnRelease.
            IsDragTouched = true;
        }

        private void Tangible_OnRolloutTouch(TangibleBase source, TangibleBase dest, TangiblePoint tp, EventGestureCursor.PARAM par)
        {
            IsDragTouched = false;
        }

        private void Tangible_OnLoad(TangibleAvatar tangible)
        {
            OnTangibleLoad();
        }

        private void Tangible_OnUnload(TangibleAvatar tangible)
        {
            OnTangibleUnload(tangible);
        }

        #endregion

        #region Virtual Events for Inherith Class

        /// <summary>
        /// Virtual event when the Tangible property is changed
        /// </summary>
        /// <param name="current">The current value of the Tangible property</param>
        /// <param name="old">The old value of the Tangible property</param>
        protected virtual void OnChangeTangible(TangibleAvatar current, TangibleAvatar old) { }

        /// <summary>
        /// Virtual event when the current Tangible is loaded
        /// </summary>
        protected virtual void OnTangibleLoad() { }

        /// <summary>
        /// Virtual event when the current Tangible is unloaded
        /// </summary>
        /// <param name="tangible">The current tangible that took the event</param>
        protected virtual void OnTangibleUnload(TangibleAvatar tangible) { }

        #endregion

        #region ITouchable Members

        /// <summary>
        /// Virtual event for the tap of a Tangible on this control
        /// </summary>
        /// <param name="tp">TangiblePoint that created the tap</param>
        /// <param name="source">Tangible source of the event</param>
        public virtual void OnTap(TangiblePoint tp, ITangibleElement source) { }

        /// <summary>
        /// Virtual event for the press of a Tangible on this control
        /// </summary>
        /// <param name="tp">TangiblePoint that created the press</param>
        /// <param name="source">Tangible source of the event</param>
        public virtual void OnPress(TangiblePoint tp, ITangibleElement source) 
        {
            // When this control is the element found by a hit test, a press marks it touched until
            // a matching release.
            IsTouched = true;
        }

        /// <summary>
        /// Virtual event for the release of a Tangible on this control
        /// </summary>
        /// <param name="tp">TangiblePoint that created the press</param>
        /// <param name="source">Tangible source of the event</param>
        public virtual void OnRelease(TangiblePoint tp, ITouchable hitTouchable, ITangibleElement source) 
        {
            IsTouched = false;
        }

        #endregion

        #region IAvatarElement Members

        /// <summary>
        /// Avatar from tangible
        /// </summary>
        public AvatarBase Avatar
        {
            get { return AvatarVisual.GetAvatar(this); }
        }

        /// <summary>
        /// Always Size.Empty; this control gives no original size.
        /// </summary>
        public Size SizeOriginal
        {
            get { return Size.Empty; }
        }

        #endregion
    }

    public class ButtonRepeatTouchable : RepeatButton, ITouchable, ITouchableEvents
    {
        /// <summary>
        /// When true, touches only raise the Cursor events and leave click and pressed state to the
        /// button's own input handling.
        /// </summary>
        public static Boolean MouseSensitive = true;

        event TouchableReleaseHandler _CursorTap;
        public event TouchableReleaseHandler CursorTap
        {
            add { _CursorTap += value; }
            remove { _CursorTap -= value; }
        }

        event TouchableReleaseHandler _CursorPress;
        public event TouchableReleaseHandler CursorPress
        {
            add { _CursorPress += value; }
            remove { _CursorPress -= value; }
        }

        event TouchableReleaseHandler _CursorRelease;
        public event TouchableReleaseHandler CursorRelease
        {
            add { _CursorRelease += value; }
            remove { _CursorRelease -= value; }
        }

        #region ITouchable Members
        public void OnTap(TangiblePoint tp, ITangibleElement source)
        {
            // Disabled or collapsed buttons ignore touches entirely, including the events for
            // subscribers.
            if (!IsEnabled || Visibility == Visibility.Collapsed) return;

            if (_CursorTap != null)
            {
                _CursorTap(tp, this, source);
            }
            if (!MouseSensitive)
            {
                OnClick(); 
            }
        }
        public void OnPress(TangiblePoint tp, ITangibleElement source)
        {
            if (!IsEnabled || Visibility == Visibility.Collapsed) return;

            if (_CursorPress != null)
            {
                _CursorPress(tp, this, source);
            }
            if (!MouseSensitive)
            {
                // IsPressed lets the RepeatButton fire its repeated clicks while the touch is
                // held.
                IsPressed = true; 
            }
        }
        public void OnRelease(TangiblePoint tp, ITouchable hitTouchable, ITangibleElement source)
        {
            // If the button became disabled or collapsed while pressed, the release returns before
            // IsPressed is cleared and it stays pressed.
            if (!IsEnabled || Visibility == Visibility.Collapsed) return;

            // Pressed state set by touch is cleared before subscribers run, so they see the button
            // as released.
            if (!MouseSensitive) IsPressed = false;
            if (_CursorRelease != null)
            {
                _CursorRelease(tp, hitTouchable, source);
            }
        }
        #endregion
    }
}
