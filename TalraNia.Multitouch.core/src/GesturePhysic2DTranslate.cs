/*
 * Moves a physics body by touch in two regimes. With one finger, a single cursor joint drags the
 * body toward that finger. With more fingers, the joint is removed and the body's matrix is
 * changed directly by the translation, rotation and scale from TangiblePoint.GetTranformation. The
 * same change is applied to every body joined to it. Release and ONLY_90 handling match
 * GesturePhysic2D. Releasing a finger re-locks the angle in ONLY_90 or FIX mode, and updates snap
 * AngleFix to the nearest right angle within 30 degrees. Flip events are ignored.
 */
namespace TalraNia.Multitouch.core
{
    using TalraNia.Multitouch.core.Physic2D;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    public class GesturePhysic2DTranslate : GesturePhysic2DBase
    {
        /// <summary>
        /// The only drag joint; it stays referenced after removal, and UpdateCursorsJoint recreates
        /// it when IsCreate is false.
        /// </summary>
        private JointCursor CursorJoint;

        public GesturePhysic2DTranslate(BodyPhysic2D body) : base(body)
        {
        }

        /// <summary>
        /// Composes the change in screen space. It maps the body matrix out of grid space, moves
        /// the center to the origin, rotates, scales, translates, moves back, and then maps into
        /// grid space again. The body rotates and scales about the fingers' center, not about its
        /// own origin.
        /// </summary>
        private void ApplyTransorm(BodyPhysic2D body, Point center, Vector translate, double rotate, double scale)
        {
            Matrix transform = body.Position.Matrix;
            TangibleGrid parentTangible = this.Parent.ParentTangible as TangibleGrid;
            if (parentTangible != null)
            {
                transform.Append(parentTangible.GridMatrix);
            }
            transform.Translate(-center.X, -center.Y);
            // The rotation arrives in radians and Matrix.Rotate takes degrees, so it is converted
            // and negated. Example: π/2 becomes -90 degrees.
            transform.Rotate(-(rotate * (180.0 / Math.PI)));
            transform.Scale(scale, scale);
            transform.Translate(translate.X, translate.Y);
            transform.Translate(center.X, center.Y);
            if (parentTangible != null)
            {
                transform.Append(parentTangible.GridMatrixInv);
            }
            body.Position.Matrix = transform;
            body.PositionUpdate();
        }

        public override void FiredEvent(EventGestureBase e)
        {
            if (!(e is EventGestureCursorFlip))
            {
                if (e is EventGestureCursor)
                {
                    double tolerance;
                    double rotation;
                    EventGestureCursor cursor = e as EventGestureCursor;
                    switch (cursor.Type)
                    {
                        case EventGestureCursor.TYPE.ROLLOVER:
                        case EventGestureCursor.TYPE.ROLLOUT:
                        case EventGestureCursor.TYPE.UPDATE_ROLLOVER:
                        case EventGestureCursor.TYPE.FIRST_TOUCH:
                        case EventGestureCursor.TYPE.LAST_TOUCH:
                        case EventGestureCursor.TYPE.TAP:
                            break;

                        case EventGestureCursor.TYPE.ADD:
                            // A joint is created only when the parent holds exactly one point; any
                            // other count removes the current drag joint so the matrix path takes
                            // over.
                            if (base.Parent.TangiblePoints.Count == 1)
                            {
                                this.CursorJoint = this.CreateCursorJoint(cursor.TangiblePoint.PointCurrent.Location);
                            }
                            else
                            {
                                // The removed joint stays referenced; UpdateCursorsJoint replaces
                                // it once a single finger is left.
                                base.RemoveCursorJoint(this.CursorJoint);
                            }
                            if (this.Jfa != null)
                            {
                                this.Jfa.Remove();
                                this.Jfa = null;
                            }
                            break;

                        case EventGestureCursor.TYPE.REMOVE:
                            // The single joint is removed on every finger release (a joint that
                            // is already removed is left as it is).
                            base.RemoveCursorJoint(this.CursorJoint);
                            if (this.Jfa != null)
                            {
                                this.Jfa.Remove();
                                this.Jfa = null;
                            }
                            if (((base.RotationMode == GesturePhysic2DBase.ROTATION_MODE.ONLY_90) || (base.RotationMode == GesturePhysic2DBase.ROTATION_MODE.FIX)) && (base.Body.Parent != null))
                            {
                                this.Jfa = base.Body.JointFixedAngle(this.AngleFix, 0.9f);
                            }
                            break;

                        case EventGestureCursor.TYPE.UPDATE:
                            // One finger drags through the joint; more fingers set the position
                            // directly.
                            if (base.Parent.TangiblePoints.Count == 1)
                            {
                                this.UpdateCursorsJoint();
                            }
                            else
                            {
                                this.UpdatePosition();
                            }
                            // Same 30-degree windows as GesturePhysic2D: 75 picks 90, and 45 keeps
                            // the previous AngleFix.
                            if (base.RotationMode == GesturePhysic2DBase.ROTATION_MODE.ONLY_90)
                            {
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
                    }
                }
            }
        }

        private void UpdateCursorsJoint()
        {
            // Before the first ADD the joint is null, so updates do nothing until one exists.
            if ((base.Parent.TangiblePoints.Count == 1) && (this.CursorJoint != null))
            {
                TangibleGrid parentTangible = this.Parent.ParentTangible as TangibleGrid;
                Matrix matrix = (parentTangible != null) ? parentTangible.GridMatrixInv : Matrix.Identity;
                // With exactly one point, First gives that point.
                TangiblePoint point = base.Parent.TangiblePoints.First<KeyValuePair<int, TangiblePoint>>().Value;
                Point p = matrix.Transform(point.PointCurrent.Location);
                // The finger left after the others lifted gets a joint of its own, so it drags
                // again.
                if (!this.CursorJoint.IsCreate)
                {
                    this.CursorJoint = this.CreateCursorJoint(point.PointCurrent.Location);
                }
                this.CursorJoint.Anchor = p;
            }
        }

        private void UpdatePosition()
        {
            double scale;
            double rotate;
            Vector translate;
            Point? center;
            // GetTranformation may give no center; in that case only the translation is applied.
            TangiblePoint.GetTranformation(base.Parent.TangiblePoints.Values, out translate, out scale, out rotate, out center);
            TangibleGrid parentTangible = this.Parent.ParentTangible as TangibleGrid;
            if (center.HasValue)
            {
                this.ApplyTransorm(base.Body, center.Value, translate, rotate, scale);
                // Bodies joined to this one get the same change, so they keep their relative
                // placement during a multi-finger move.
                foreach (IJoint joint in base.Body.Joints)
                {
                    Joint bodyJoint = joint as Joint;
                    if (bodyJoint != null)
                    {
                        // Each joint links two bodies; the other one is chosen, whichever side
                        // this body is on.
                        BodyPhysic2D body = (bodyJoint.Body == base.Body) ? bodyJoint.Body2 : bodyJoint.Body;
                        this.ApplyTransorm(body, center.Value, translate, rotate, scale);
                    }
                }
            }
            else
            {
                if (parentTangible != null)
                {
                    // Matrix.Transform on a Vector ignores the translation part of the matrix, so
                    // only rotation and scale of the grid affect the offset.
                    translate = parentTangible.GridMatrixInv.Transform(translate);
                }
                base.Body.Position.LocationOffset(translate.X, translate.Y);
                base.Body.PositionUpdate();
            }
        }
    }
}
