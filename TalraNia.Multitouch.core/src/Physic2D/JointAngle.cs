using TalraNia.Multitouch.core;
using System.Windows;

namespace TalraNia.Multitouch.core.Physic2D
{
	/// <summary>
	/// JointAngle
	/// A JointAngle is a joint that is used to keep the angle between two bodies.
	/// </summary>
    public abstract class JointAngle : IJoint
    {
        #region VARS
		protected float _angle;
		protected float _softness;
        #endregion

		/// <summary>
		/// Softness
		/// </summary>
        public abstract float Softness { get; set; }

		/// <summary>
		/// Angle
		/// </summary>
        public abstract float Angle { get; set; }

		/// <summary>
		/// Is the joint break ? (overweight)
		/// </summary>
		public abstract bool IsBreak { get; }

		/// <summary>
		/// Is joint create ?
		/// </summary>
        public bool IsCreate { get; protected set; }
		/// <summary>
		/// Joint first body
		/// </summary>
		public BodyPhysic2D Body { get; protected set; }
		/// <summary>
		/// Joint second body
		/// </summary>
		public BodyPhysic2D Body2 { get; protected set; }

		/// <summary>
		/// Create JointAngle()
		/// </summary>
		/// <param name="b1">Body 1</param>
		/// <param name="b2">Body 2</param>
		/// <param name="softness">Softness</param>
		/// <param name="angle">Angle Fix</param>
        public JointAngle(BodyPhysic2D b1, BodyPhysic2D b2, float softness, float angle)
        {
            Body = b1;
            Body2 = b2;
            IsCreate = false;
            _softness = softness;
            _angle = angle;

            // Both parents must be non-null here; a null Parent throws.
            Body.Parent.OnLoad += new TangibleLoadEvent(Parent_OnLoad);
            Body2.Parent.OnLoad += new TangibleLoadEvent(Parent_OnLoad);

            PreCreate();
        }

        private void Parent_OnLoad(TangibleAvatar tangible)
        {
            PreCreate();
        }

        private void PreCreate()
        {
            // Created as soon as both parents report IsLoad; until then the joint stays absent
            // from both bodies' Joints.
            if(Body.Parent.IsLoad && Body2.Parent.IsLoad && IsCreate == false)
            {
                this.Create();
            }
        }


		/// <summary>
		/// Create the joint
		/// </summary>
        public virtual void Create()
		{
			Body.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);
			Body2.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);
			if (IsCreate) { return; }
			Body.OnJointAdded(this);
			Body2.OnJointAdded(this);
			IsCreate = true;
		}

		/// <summary>
		/// Remove the joint
		/// </summary>
		public virtual void Remove()
		{
			// Unlike Joint.Remove, there is no null check on Parent here, so both parents must
			// still be set.
			Body.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);
			Body2.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);

			if (IsCreate == false) { return; }
			// Cleared before the callbacks, so a re-entrant Remove does nothing.
			IsCreate = false;
			Body.OnJointRemoved(this);
			Body2.OnJointRemoved(this);
		}

    }
}
