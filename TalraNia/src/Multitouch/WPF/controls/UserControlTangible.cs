using TalraNia.Multitouch.core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace TalraNia.Multitouch.WPF.controls
{
    /// <summary>
    /// Classe che estende un UserControl e la trasforma in un elemento avatar con l'aggiunta del concetto di IsTouched
    /// </summary>
    public class UserControlTangible : UserControl, ITouchable, ITangibleElement
    {
        /// <summary>
        /// Maps a cursor id to the touchable it pressed, so the release goes to that same element
        /// even if the touch has moved off it.
        /// </summary>
        private Dictionary<long, ITouchable> Touchables;
        private TangibleAvatar _Tangible;

        public static readonly DependencyProperty IsTouchedProperty = DependencyProperty.Register("IsTouched", typeof(bool), typeof(UserControlTangible), new UIPropertyMetadata(false));

        /// <summary>
        /// Vero se l'elemento è stato toccato
        /// </summary>
        public bool IsTouched
        {
            get { return (bool)GetValue(IsTouchedProperty); }
            private set { SetValue(IsTouchedProperty, value); }
        }

        public static readonly DependencyProperty IsDragTouchedProperty = DependencyProperty.Register("IsDragTouched", typeof(bool), typeof(UserControlTangible), new UIPropertyMetadata(false));

        /// <summary>
        /// Vero se l'elemento è stato draggato
        /// </summary>
        public bool IsDragTouched
        {
            get { return (bool)GetValue(IsDragTouchedProperty); }
            private set { SetValue(IsDragTouchedProperty, value); }
        }

        /// <summary>
        /// Tangible dietro l'avatar collegato a questo avatar
        /// </summary>
        public virtual TangibleAvatar Tangible
        {
            get { return _Tangible; }
            set
            {
                // Unhooking the old tangible and hooking the new one is skipped when the value is
                // unchanged, so handlers are never attached twice.
                if (Tangible != value)
                {
                    if (Tangible != null)
                    {
                        Tangible.GestureEvent.OnAddTouch -= Tangible_OnAddTouch;
                        Tangible.GestureEvent.OnRemoveTouch -= Tangible_OnRemoveTouch;
                        Tangible.GestureEvent.OnTap -= Tangible_OnTap;
                        Tangible.GestureEvent.OnRolloverTouch -= Tangible_OnRolloverTouch;
                        Tangible.GestureEvent.OnRolloutTouch -= Tangible_OnRolloutTouch;
                        Tangible.OnLoad -= Tangible_OnLoad;
                        Tangible.OnUnload -= Tangible_OnUnload;
                    }

                    // The old value is kept so OnChangeTangible receives both; it runs after
                    // _Tangible is replaced and before the new handlers are attached.
                    TangibleAvatar old = _Tangible;
                    _Tangible = value;
                    OnChangeTangible(_Tangible, old);

                    if (Tangible != null)
                    {
                        Tangible.GestureEvent.OnAddTouch += Tangible_OnAddTouch;
                        Tangible.GestureEvent.OnRemoveTouch += Tangible_OnRemoveTouch;
                        Tangible.GestureEvent.OnTap += Tangible_OnTap;
                        Tangible.GestureEvent.OnRolloverTouch += Tangible_OnRolloverTouch;
                        Tangible.GestureEvent.OnRolloutTouch += Tangible_OnRolloutTouch;
                        Tangible.OnLoad += Tangible_OnLoad;
                        Tangible.OnUnload += Tangible_OnUnload;
                    }
                }
            }
        }

        /// <summary>
        /// Manager di riferimento per l'avatar
        /// </summary>
        public CursorsManagerWPF Manager
        {
            // Null when no tangible is attached; the cast throws if the tangible's manager is not
            // a CursorsManagerWPF.
            get { if (Tangible == null) return null; return (CursorsManagerWPF)Tangible.Manager; }
        }

        /// <summary>
        /// Root visuale nel manager di riferimento
        /// </summary>
        public Panel VisualRoot
        {
            // Null when there is no manager or its visual root is not a Panel.
            get { if (Manager == null) return null; return Manager.VisualRoot as Panel; }
        }

        /// <summary>
        /// Ritorna la visuale dell'avatar in riferimento all'oggetto corrente.
        /// </summary>
        public AvatarBase Avatar
        {
            get { return AvatarVisual.GetAvatar(this); }
        }

        /// <summary>
        /// Parametri legati alla grandezza originale del Avatar
        /// </summary>
        public Size SizeOriginal
        {
            // Always Size.Empty here.
            get { return Size.Empty; }
        }

        /// <summary>
        /// Costruttore per la classe UserControlTangible
        /// </summary>
        public UserControlTangible()
        {
            // In the designer Touchables stays null, so the touch handlers must not run there.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            Touchables = new Dictionary<long, ITouchable>();
        }

        void Tangible_OnAddTouch(TangibleBase source, TangibleBase dest, TangiblePoint tp)
        {
            ITouchable hitElement = IIUtilWPF.HitTestTouchable(tp, this, VisualRoot);
            // A cursor id already present is ignored, so one touch presses only one element.
            if (hitElement != null && !Touchables.ContainsKey(tp.IDCursor))
            {
                Touchables.Add(tp.IDCursor, hitElement);
                hitElement.OnPress(tp, this);
            }
        }

        void Tangible_OnRemoveTouch(TangibleBase source, TangibleBase dest, TangiblePoint tp, EventGestureCursor.PARAM par)
        {
            // The element under the release point is passed to the pressed element, which may
            // differ from it; a release for an id never pressed does nothing.
            ITouchable hitElement = IIUtilWPF.HitTestTouchable(tp, this, VisualRoot);
            if (Touchables.ContainsKey(tp.IDCursor))
            {
                ITouchable touchable = Touchables[tp.IDCursor];
                touchable.OnRelease(tp, hitElement, this);
                Touchables.Remove(tp.IDCursor);
            }
        }

        private void Tangible_OnTap(TangibleBase source, TangibleBase dest, TangiblePoint tp)
        {
            ITouchable hitElement = IIUtilWPF.HitTestTouchable(tp, this, VisualRoot);
            if (hitElement != null)
                hitElement.OnTap(tp, this);
        }

        void Tangible_OnRolloverTouch(TangibleBase source, TangibleBase dest, TangiblePoint tpoint)
        {
            // Set on rollover and cleared on rollout, independently of IsTouched.
            IsDragTouched = true;
        }

        void Tangible_OnRolloutTouch(TangibleBase source, TangibleBase dest, TangiblePoint tp, EventGestureCursor.PARAM par)
        {
            IsDragTouched = false;
        }

        void Tangible_OnLoad(TangibleAvatar tangible)
        {
            OnTangibleLoad();
        }

        void Tangible_OnUnload(TangibleAvatar tangible)
        {
            OnTangibleUnload(tangible);
        }

        protected virtual void OnChangeTangible(TangibleAvatar current, TangibleAvatar old)
        { }

        protected virtual void OnTangibleLoad()
        { }

        protected virtual void OnTangibleUnload(TangibleAvatar tangible)
        { }

        /// <summary>
        /// Metodo chiamato quando l'elemento viene premuto da un touch
        /// </summary>
        /// <param name="tp">touch di riferimento, che ha premuto</param>
        /// <param name="source">Reference of tangible avatar</param>
        public virtual void OnTap(TangiblePoint tp, ITangibleElement source)
        { }

        /// <summary>
        /// Metodo chiamato quando l'elemento viene premuto da un touch
        /// </summary>
        /// <param name="tp">touch di riferimento, che ha premuto</param>
        /// /// <param name="source">Reference of tangible avatar</param>
        public virtual void OnPress(TangiblePoint tp, ITangibleElement source)
        {
            // Only this class's own press and release toggle IsTouched; overrides must call the
            // base to keep it.
            IsTouched = true;
        }

        /// <summary>
        /// Metodo chiamato quando l'elemento viene rilasciato da un touch
        /// </summary>
        /// <param name="tp">touch di riferimento, che ha premuto</param>
        /// <param name="hitTouchable">Touchable hitted by the tangible point</param>
        /// /// <param name="source">Reference of tangible avatar</param>
        public virtual void OnRelease(TangiblePoint tp, ITouchable hitTouchable, ITangibleElement source)
        {
            IsTouched = false;
        }
    }
}
