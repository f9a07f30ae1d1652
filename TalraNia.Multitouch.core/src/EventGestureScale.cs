/*
 * Scale gesture event: Type gives the phase and Delta the scale change for UPDATE, which defaults
 * to 0 when not given.
 */
using System;

namespace TalraNia.Multitouch.core
{
    public class EventGestureScale : EventGestureBase
    {
        public enum TYPE
        {
            NULL, BEGIN, UPDATE, END
        }

        public TYPE Type;
        public double Delta;

        public EventGestureScale(TangibleBase source, TYPE type, double delta = 0) : base(source)
        {
            Type = type;
            Delta = delta;
        }

    }
}
