/*
 * Tracks, per axis, the last comparison result of incoming scale, location and rotation values
 * against a reference Position, and raises ChangeConfront only when a result differs from the
 * stored one. Each Confront method asks a static Position helper for the result and fires the
 * event with the new and previous results. It then overwrites the stored field and returns the new
 * result, or returns null when nothing changed. The stored fields are internal so
 * PositionsTriggerCollection can read the previous result before calling in.
 */
namespace TalraNia.Multitouch.core
{
    public class PositionTrigger
    {
        /// <summary>
        /// Handlers receive, in this order, the trigger, the axis that changed, the new result and
        /// the old result.
        /// </summary>
        public delegate void ChangeConfrontEvent(PositionTrigger trigger, TypeChange type, Position.ConfrontResult resultNew, Position.ConfrontResult resultOld);

        public enum TypeChange
        {
            SCALE_X,
            SCALE_Y,
            POSITION_X,
            POSITION_Y,
            ROTATION
        }

        public event ChangeConfrontEvent ChangeConfront;

        public Position PositionsRel { get; set; }

        /// <summary>
        /// These fields start at the enum's default value, so the first call whose result differs
        /// from that default counts as a change.
        /// </summary>
        internal Position.ConfrontResult OldResultScaleX;
        internal Position.ConfrontResult OldResultScaleY;

        internal Position.ConfrontResult OldResultX;
        internal Position.ConfrontResult OldResultY;

        internal Position.ConfrontResult OldResultRotation;

        public Position.ConfrontResult? ConfrontScaleX(double scaleX)
        {
            Position.ConfrontResult result = Position.ConfronScaleX(scaleX, PositionsRel);

            // The event fires before the field is updated, so a handler that reads OldResultScaleX
            // still sees the previous value.
            if (result != OldResultScaleX) {
                OnChangeConfront(TypeChange.SCALE_X, result,OldResultScaleX);
                OldResultScaleX = result;

                return result;
            }

            return null;
        }

        public Position.ConfrontResult? ConfrontScale(double scale)
        {
            Position.ConfrontResult result = Position.ConfronScale(scale, PositionsRel);

            if (result != OldResultScaleY) {
                OnChangeConfront(TypeChange.SCALE_X, result, OldResultScaleX);
                // Both scale fields are overwritten with the single combined result, so later
                // per-axis calls compare against it.
                OldResultScaleX = OldResultScaleY = result;

                return result;
            }

            return null;
        }

        public Position.ConfrontResult? ConfrontScaleY(double scaleY)
        {
            Position.ConfrontResult result = Position.ConfronScaleY(scaleY, PositionsRel);

            if (result != OldResultScaleY) {
                OnChangeConfront(TypeChange.SCALE_Y, result, OldResultScaleY);
                OldResultScaleY = result;

                return result;
            }

            return null;
        }

        public Position.ConfrontResult? ConfrontLocationX(double X)
        {
            Position.ConfrontResult result = Position.ConfronLocationX(X, PositionsRel);

            if (result != OldResultX) {
                OnChangeConfront(TypeChange.POSITION_X, result, OldResultX);
                OldResultX = result;

                return result;
            }

            return null;
        }

        public Position.ConfrontResult? ConfrontLocationY(double Y)
        {
            Position.ConfrontResult result = Position.ConfronLocationY(Y, PositionsRel);

            if (result != OldResultY) {
                OnChangeConfront(TypeChange.POSITION_Y, result, OldResultY);
                OldResultY = result;

                return result;
            }

            return null;
        }

        public Position.ConfrontResult? ConfrontRotation(double rotation)
        {
            Position.ConfrontResult result = Position.ConfronRotation(rotation, PositionsRel);

            if (result != OldResultRotation) {
                OnChangeConfront(TypeChange.ROTATION, result, OldResultRotation);
                OldResultRotation = result;

                return result;
            }

            return null;
        }

        protected virtual void OnChangeConfront(TypeChange type, Position.ConfrontResult resultNew, Position.ConfrontResult resultOld)
        {
            // The null check skips the call when no handler is subscribed.
            if (ChangeConfront != null) {
                ChangeConfront(this, type, resultNew, resultOld);
            }
        }
    }
}
