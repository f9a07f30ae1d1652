/*
 * Holds a set of PositionTrigger objects, feeds one Position to each of them, and re-raises every
 * reported change through its own Change event. For each trigger it checks combined scale,
 * location X, location Y and rotation in that order, so handlers see changes grouped by trigger.
 */
using System.Collections.ObjectModel;

namespace TalraNia.Multitouch.core
{
    public class PositionsTriggerCollection : Collection<PositionTrigger>
    {
        public event PositionTrigger.ChangeConfrontEvent Change;

        public void Confront(Position position)
        {
            Position.ConfrontResult resultOld;
            Position.ConfrontResult? resultConfront;

            foreach (PositionTrigger trigger in this) {
                // The previous result is read before the call because the trigger overwrites its
                // stored field when the result changes. A non-null return means the result
                // changed, and by then the trigger's own ChangeConfront has already fired.
                resultOld = trigger.OldResultScaleX;
                resultConfront = trigger.ConfrontScale(position.Scale);

                if (resultConfront != null) {
                    OnChange(trigger, PositionTrigger.TypeChange.SCALE_X, resultConfront.Value, resultOld);
                }

                resultOld = trigger.OldResultX;
                resultConfront = trigger.ConfrontLocationX(position.Location.X);

                if (resultConfront != null) {
                    OnChange(trigger, PositionTrigger.TypeChange.POSITION_X, resultConfront.Value, resultOld);
                }

                resultOld = trigger.OldResultY;
                resultConfront = trigger.ConfrontLocationY(position.Location.Y);

                if (resultConfront != null) {
                    OnChange(trigger, PositionTrigger.TypeChange.POSITION_Y, resultConfront.Value, resultOld);
                }

                resultOld = trigger.OldResultRotation;
                resultConfront = trigger.ConfrontRotation(position.Rotation);

                if (resultConfront != null) {
                    OnChange(trigger, PositionTrigger.TypeChange.ROTATION, resultConfront.Value, resultOld);
                }
            }
        }

        /// <summary>
        /// Overridable hook. The base version forwards to Change only when a handler is subscribed.
        /// </summary>
        protected virtual void OnChange(PositionTrigger trigger, PositionTrigger.TypeChange type, Position.ConfrontResult resultNew, Position.ConfrontResult resultOld)
        {
            if (Change != null) {
                Change(trigger, type, resultNew, resultOld);
            }
        }
    }
}
