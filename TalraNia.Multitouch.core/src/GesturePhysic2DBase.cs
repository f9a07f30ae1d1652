/*
 * Base class for physics gestures. It owns a BodyPhysic2D that is created in OnAdd and removed in
 * OnRemove, and it keeps the body's parent in step with the gesture's parent. It converts touch
 * points into the parent grid's space when it makes cursor joints. It holds the rotation mode, the
 * target angle and the fixed-angle joint that subclasses manage.
 */
namespace TalraNia.Multitouch.core
{
    using TalraNia.Multitouch.core.Physic2D;
    using System.Windows;

    public class GesturePhysic2DBase : GestureBase
    {
        private ROTATION_MODE _RotationMode;
        public float AngleFix;
        protected JointFixedAngle Jfa;

        public GesturePhysic2DBase(BodyPhysic2D body)
        {
            this.Body = body;
        }

        /// <summary>
        /// Input is a screen point; when the parent tangible is a TangibleGrid, it is mapped
        /// through GridMatrixInv before the joint is made.
        /// </summary>
        public JointCursor CreateCursorJoint(Point point)
        {
            TangibleGrid parentTangible = this.Parent.ParentTangible as TangibleGrid;
            if (parentTangible != null)
            {
                point = parentTangible.GridMatrixInv.Transform(point);
            }
            return this.Body.JointCursor(point);
        }

        public override void OnAdd()
        {
            base.OnAdd();
            this.Body.Create();
        }

        public override void OnRemove()
        {
            base.OnRemove();
            this.Body.Remove();
        }

        public void RemoveCursorJoint(JointCursor j)
        {
            j.Remove();
        }

        public BodyPhysic2D Body { get; protected set; }

        public ROTATION_MODE RotationMode
        {
            get
            {
                return this._RotationMode;
            }
            set
            {
                this._RotationMode = value;
                // Changing the mode drops the current fixed-angle joint; subclasses only add a new
                // one on a later finger release.
                if (this.Jfa != null)
                {
                    this.Jfa.Remove();
                    this.Jfa = null;
                }
            }
        }

        public override TangibleBase Parent
        {
            set
            {
                base.Parent = value;
                // A parent that is not a TangibleAvatar leaves the body with a null parent, which
                // blocks the fixed-angle joint in subclasses.
                this.Body.Parent = value as TangibleAvatar;
            }
        }

        public enum ROTATION_MODE
        {
            FREE,
            ONLY_90,
            FIX
        }
    }
}
