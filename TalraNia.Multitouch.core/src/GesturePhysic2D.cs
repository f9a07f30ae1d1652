/*
 * Drives a physics body with one cursor joint per touching finger, keyed by cursor id. Adding a
 * finger creates its joint and drops any fixed-angle joint. Releasing a finger removes its joint.
 * In ONLY_90 or FIX mode, when the body has a parent, the release then adds a fixed-angle joint at
 * AngleFix. Each update moves every joint anchor into grid space and scales the body by the change
 * in the fingers' bounding box. In ONLY_90 mode the update also picks the right angle nearest the
 * body's rotation. The last touch clears all joints and forces. Flip events are ignored.
 */
namespace TalraNia.Multitouch.core
{
    using TalraNia.Multitouch.core.Physic2D;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    public class GesturePhysic2D : GesturePhysic2DBase
    {
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so an ADD for a cursor id that already has a
        /// joint fails.
        /// </summary>
        private Dictionary<long, JointCursor> CursorsJoint;
        /// <summary>
        /// Finger bounds from the previous update; while Empty, the next update has no baseline and
        /// does not scale.
        /// </summary>
        private Rect OldBounds;

        public GesturePhysic2D(BodyPhysic2D body) : base(body)
        {
            this.CursorsJoint = new Dictionary<long, JointCursor>();
            this.OldBounds = Rect.Empty;
        }

        /// <summary>
        /// Resets all per-gesture state, so the next gesture starts with no joints, no forces and
        /// no scale baseline.
        /// </summary>
        private void ClearCursorsJoint()
        {
            foreach (JointCursor cursor in this.CursorsJoint.Values)
            {
                cursor.Remove();
            }
            this.CursorsJoint.Clear();
            base.Body.ClearForces();
            this.OldBounds = Rect.Empty;
        }

        public override void FiredEvent(EventGestureBase e)
        {
            if (!(e is EventGestureCursorFlip))
            {
                if (e is EventGestureCursor)
                {
                    double tolerance;
                    double rotation;
                    long idCursor;
                    EventGestureCursor cursor = e as EventGestureCursor;
                    switch (cursor.Type)
                    {
                        case EventGestureCursor.TYPE.ROLLOVER:
                        case EventGestureCursor.TYPE.ROLLOUT:
                        case EventGestureCursor.TYPE.UPDATE_ROLLOVER:
                        case EventGestureCursor.TYPE.FIRST_TOUCH:
                        case EventGestureCursor.TYPE.TAP:
                            break;

                        case EventGestureCursor.TYPE.ADD:
                            this.CursorsJoint.Add(cursor.TangiblePoint.IDCursor, this.CreateCursorJoint(cursor.TangiblePoint.PointCurrent.Location));
                            if (this.Jfa != null)
                            {
                                this.Jfa.Remove();
                                this.Jfa = null;
                            }
                            break;

                        case EventGestureCursor.TYPE.REMOVE:
                            idCursor = cursor.TangiblePoint.IDCursor;
                            if (this.CursorsJoint.ContainsKey(idCursor))
                            {
                                this.CursorsJoint[idCursor].Remove();
                                this.CursorsJoint.Remove(idCursor);
                            }
                            if (this.Jfa != null)
                            {
                                this.Jfa.Remove();
                                this.Jfa = null;
                            }
                            // Re-locks rotation at AngleFix only when the body has a parent; in
                            // FREE mode the body stays free after release.
                            if (((base.RotationMode == GesturePhysic2DBase.ROTATION_MODE.ONLY_90) || (base.RotationMode == GesturePhysic2DBase.ROTATION_MODE.FIX)) && (base.Body.Parent != null))
                            {
                                this.Jfa = base.Body.JointFixedAngle(this.AngleFix, 0.9f);
                            }
                            break;

                        case EventGestureCursor.TYPE.UPDATE:
                            this.UpdateCursorsJoint(cursor.Source.TangiblePoints);
                            if (base.RotationMode == GesturePhysic2DBase.ROTATION_MODE.ONLY_90)
                            {
                                // Each window is 30 degrees on either side of a right angle.
                                // Example: 75 picks 90 and 170 picks 180. 45 matches no window, so
                                // AngleFix keeps its previous value. The 180 window is an OR
                                // because it covers both ends, above 150 and below -150.
                                tolerance = 30.0;
                                rotation = base.Body.Position.Rotation;
                                if ((rotation > (0.0 - tolerance)) && (rotation < (0.0 + tolerance)))
                                {
                                    this.AngleFix = 0f;
                                }
                                else if ((rotation > (90.0 - tolerance)) && (rotation < (90.0 + tolerance)))
                                {
                                    this.AngleFix = 90f;
                                }
                                else if ((rotation > (180.0 - tolerance)) || (rotation < (-180.0 + tolerance)))
                                {
                                    this.AngleFix = 180f;
                                }
                                else if ((rotation > (-90.0 - tolerance)) && (rotation < (-90.0 + tolerance)))
                                {
                                    this.AngleFix = -90f;
                                }
                            }
                            break;

                        case EventGestureCursor.TYPE.LAST_TOUCH:
                            this.ClearCursorsJoint();
                            break;
                    }
                }
            }
        }

        private void UpdateCursorsJoint(Dictionary<int, TangiblePoint> points)
        {
            // Finger positions are in screen space; the inverse grid matrix brings them into the
            // grid's space, where the body lives.
            TangibleGrid parentTangible = this.Parent.ParentTangible as TangibleGrid;
            Matrix matrix = (parentTangible != null) ? parentTangible.GridMatrixInv : Matrix.Identity;
            Rect bounds = Rect.Empty;
            foreach (KeyValuePair<int, TangiblePoint> pair in points)
            {
                JointCursor cursor;
                TangiblePoint point = pair.Value;
                Point p = matrix.Transform(point.PointCurrent.Location);
                // Points that have no joint still widen the bounds, so they take part in scaling.
                if (this.CursorsJoint.TryGetValue(point.IDCursor, out cursor))
                {
                    cursor.Anchor = p;
                }
                // Rect.Empty united with a point gives a zero-size rect at that point, so a single
                // finger yields zero width and height.
                bounds.Union(p);
            }
            double amount = 1.0;
            // Scaling needs a non-zero size on both rects, so one finger, or fingers lined up on
            // one axis, leave the amount at 1.
            if (((!this.OldBounds.IsEmpty && !bounds.IsEmpty) && ((this.OldBounds.Width > 0.0) && (this.OldBounds.Height > 0.0))) && ((bounds.Width > 0.0) && (bounds.Height > 0.0)))
            {
                // Example: old bounds 100x100 and new bounds 150x150 give 300/200 = 1.5, so the
                // body's scale is multiplied by 1.5.
                amount = (bounds.Width + bounds.Height) / (this.OldBounds.Width + this.OldBounds.Height);
            }
            if (amount != 1.0)
            {
                base.Body.Position.Scale *= amount;
                base.Body.PositionUpdate();
            }
            // The bounds are stored even when no scale was applied, so the next ratio is always
            // relative to the latest update.
            this.OldBounds = bounds;
        }
    }
}
