/*
 * A cursor event built with Type NULL and Param DEFAULT that adds a flip direction, so handlers
 * tell it apart by its class rather than by Type.
 */
namespace TalraNia.Multitouch.core
{
    public class EventGestureCursorFlip : EventGestureCursor
    {
        public GestureEvent.DIRECTION Direction = GestureEvent.DIRECTION.LEFT_TO_RIGHT;

        public EventGestureCursorFlip(TangibleBase source, TangiblePoint tpoint, GestureEvent.DIRECTION direction)
            : base(source, TYPE.NULL, tpoint)
        {
            Direction = direction;
        }


    }
}
