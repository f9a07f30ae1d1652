/*
 * Turns incoming scale events into C# events: BEGIN raises BeginScale, END raises EndScale, and
 * UPDATE raises UpdateScale with the event's Delta; other event classes and the NULL type are
 * ignored.
 */
using System;

namespace TalraNia.Multitouch.core
{
    public class GestureEventScale : GestureBase
    {
        public event Action BeginScale;
        public event Action EndScale;
        public event Action<double> UpdateScale;

        public GestureEventScale()
        {
        }

        public override void FiredEvent(EventGestureBase e)
        {
            if (e is EventGestureScale)
            {
                EventGestureScale s = e as EventGestureScale;

                switch (s.Type)
                {
                    case EventGestureScale.TYPE.BEGIN :
                        // The null checks let events arrive with no subscribers without throwing.
                        if (BeginScale != null)
                            BeginScale();
                        break;
                    case EventGestureScale.TYPE.END :
                        if (EndScale != null)
                            EndScale();
                        break;
                    case EventGestureScale.TYPE.UPDATE :
                        if (UpdateScale != null)
                            UpdateScale(s.Delta);
                        break;
                }
            }
        }
    }
}
