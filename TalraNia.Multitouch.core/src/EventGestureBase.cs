/*
 * Base data for a gesture event: the tangible that raised it and a flag that marks it as handled.
 */
namespace TalraNia.Multitouch.core
{
    public class EventGestureBase
    {
        public bool IsHandled;
        public TangibleBase Source;

        public EventGestureBase(TangibleBase source)
        {
            this.Source = source;
        }
    }
}
