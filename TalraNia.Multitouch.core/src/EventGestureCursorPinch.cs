/*
 * Gesture event that GestureGridPinch dispatches when a pinch ends, carrying the midpoint between
 * the two fingers and the pinch type.
 */
namespace TalraNia.Multitouch.core
{
    using System;
    using System.Windows;

    public class EventGestureCursorPinch : EventGestureBase
    {
        public Point Center;
        public GestureGridPinch.TYPE Type;

        public EventGestureCursorPinch(TangibleBase source, Point center, GestureGridPinch.TYPE type) : base(source)
        {
            this.Center = center;
            this.Type = type;
        }
    }
}
