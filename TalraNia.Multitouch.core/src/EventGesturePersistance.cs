/*
 * Gesture event for a persistence gesture: the first constructor marks PERSISTENCE and records the
 * last touched point, and the second sets only the given type, such as START or ABORT.
 */
using System;

namespace TalraNia.Multitouch.core
{
    public class EventGesturePersistance : EventGestureBase
    {
        public TangiblePoint LastPointTouch;
        public GESTURE_TYPE Type;

        public EventGesturePersistance(TangibleBase source, TangiblePoint last) : base(source)
        {
            this.LastPointTouch = last;
            Type = GESTURE_TYPE.PERSISTENCE;
        }

        /// <summary>
        /// LastPointTouch stays null here, so ABORT events carry no point.
        /// </summary>
        public EventGesturePersistance(TangibleBase source, GESTURE_TYPE type): base(source)
        {
            this.Type = type;
        }

        public enum GESTURE_TYPE
        {
            PERSISTENCE, START, ABORT
        }
    }
}
