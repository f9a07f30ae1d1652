/*
 * Carries one cursor event from a tangible source: what happened (Type), how it came about (Param)
 * and, optionally, the touch point involved.
 */
using System;

namespace TalraNia.Multitouch.core
{
    public class EventGestureCursor : EventGestureBase
    {
        public enum TYPE
        {
            NULL, ADD, REMOVE, UPDATE, ROLLOVER, ROLLOUT, UPDATE_ROLLOVER, FIRST_TOUCH, LAST_TOUCH, TAP
        }

        public enum PARAM
        {
            DEFAULT, FROM_TRANFERT, FROM_REMOVE_ALL
        }

        public TYPE Type;
        public PARAM Param;

        public TangiblePoint TangiblePoint;

        /// <summary>
        /// The point and Param are optional, and a null point is stored as given.
        /// </summary>
        public EventGestureCursor(TangibleBase source, TYPE type, TangiblePoint tpoint = null,PARAM par = PARAM.DEFAULT) : base(source)
        {
            Type = type;
            TangiblePoint = tpoint;
            Param = par;
        }

    }
}
