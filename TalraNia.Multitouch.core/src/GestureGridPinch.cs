/*
 * Detects a two-finger pinch from touch add and remove notifications on the parent's GestureEvent.
 * A new touch arms the detector when another point lies within 400 units of it and that point's
 * delta time is under 500 ms. The starting distance is kept. Once both tracked points have been
 * removed, and each was released less than 1000 ms ago, the distance ratio picks the pinch type.
 * The detector then dispatches an EventGestureCursorPinch at the midpoint and raises OnPinch.
 * OnAdd must run before any detection, because it is what subscribes the handlers.
 */
namespace TalraNia.Multitouch.core
{
    using System;
    using System.Windows;

    public class GestureGridPinch : GestureGrid
    {
        /// <summary>
        /// Limit in milliseconds on each tracked point's GetDeltaTimeToNow at release; if either is
        /// at or above it, no pinch is reported.
        /// </summary>
        private const double MinTimeVadidate = 1000.0;
        /// <summary>
        /// Number of tracked fingers still down: 2 once armed, 0 when idle.
        /// </summary>
        private int NumCursors;
        private TangiblePoint TpFirst;
        private TangiblePoint TpSecond;
        private double startDist;
        private double endDist;

        public event Action<TangibleBase, TangibleBase, Point, TYPE> OnPinch;
        /// <summary>
        /// Subscribes to touch notifications; OnRemove unsubscribes with equal delegates (same
        /// target and method), so the handlers are detached.
        /// </summary>
        public override void OnAdd()
        {
            base.OnAdd();
            this.Parent.GestureEvent.OnAddTouch += new GestureEvent.OnTangiblePointGesture3(this.GestureEvent_OnAddTouch);
            this.Parent.GestureEvent.OnRemoveTouch += new GestureEvent.OnTangiblePointGesture4(this.GestureEvent_OnRemoveTouch);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            this.Parent.GestureEvent.OnAddTouch -= new GestureEvent.OnTangiblePointGesture3(this.GestureEvent_OnAddTouch);
            this.Parent.GestureEvent.OnRemoveTouch -= new GestureEvent.OnTangiblePointGesture4(this.GestureEvent_OnRemoveTouch);
        }

        private void GestureEvent_OnAddTouch(TangibleBase source, TangibleBase dest, TangiblePoint point)
        {
            // Any new touch while armed cancels the pinch. That touch is not considered as a
            // start, so a third finger needs another touch to arm again.
            if (this.NumCursors > 0)
            {
                this.NumCursors = 0;
            }
            else
            {
                // GetNear writes the distance to the nearest point into startDist; the ratio later
                // uses this as the starting spread.
                TangiblePoint near = point.GetNear(source.TangiblePoints.Values, out this.startDist);
                if ((near != null) && ((this.startDist < 400.0) && (near.GetDeltaTime() < TimeSpan.FromMilliseconds(500.0))))
                {
                    this.NumCursors = 2;
                    this.TpFirst = point;
                    this.TpSecond = near;
                }
            }
        }

        private void GestureEvent_OnRemoveTouch(TangibleBase source, TangibleBase dest, TangiblePoint point, EventGestureCursor.PARAM par)
        {
            if (this.NumCursors > 0)
            {
                // Releasing an unrelated finger leaves the count as it is, so the pinch stays
                // armed.
                if ((point == this.TpFirst) || (point == this.TpSecond))
                {
                    this.NumCursors--;
                }
                if (this.NumCursors == 0)
                {
                    TYPE type;
                    double ratio;
                    Point first;
                    Point second;
                    Point center;
                    // Both tracked points must pass the time check; if one is too old, the pinch
                    // is dropped silently and the detector is idle again.
                    TimeSpan deltaTimeToNow = this.TpFirst.GetDeltaTimeToNow();
                    if (deltaTimeToNow.TotalMilliseconds < MinTimeVadidate)
                    {
                        deltaTimeToNow = this.TpSecond.GetDeltaTimeToNow();
                        if (deltaTimeToNow.TotalMilliseconds < MinTimeVadidate)
                        {
                            this.endDist = (this.TpFirst.PointCurrent.Location - this.TpSecond.PointCurrent.Location).Length;
                            // Example: a start of 100 and an end of 200 give 0.5, which is
                            // PICH_IN; a start of 200 and an end of 100 give 2, which is PICH_OUT.
                            // An end distance of zero makes the ratio infinite or NaN, and either
                            // one falls to PICH_OUT.
                            ratio = this.startDist / this.endDist;
                            first = this.TpFirst.PointCurrent.Location;
                            second = this.TpSecond.PointCurrent.Location;
                            // Midpoint of the two final positions: (0,0) and (100,50) give
                            // (50,25).
                            center = first + new Vector((second.X - first.X) / 2.0, (second.Y - first.Y) / 2.0);
                            if (ratio < 1.0)
                            {
                                type = TYPE.PICH_IN;
                            }
                            else
                            {
                                type = TYPE.PICH_OUT;
                            }
                            // The event is sourced from the parent tangible, while OnPinch
                            // receives the original source and destination of the release.
                            this.Parent.DispatchEventGesture(new EventGestureCursorPinch(this.Parent, center, type));
                            if (this.OnPinch != null)
                            {
                                this.OnPinch(source, dest, center, type);
                            }
                        }
                    }
                }
            }
        }

        public enum TYPE
        {
            NULL,
            PICH_IN,
            PICH_OUT
        }
    }
}
