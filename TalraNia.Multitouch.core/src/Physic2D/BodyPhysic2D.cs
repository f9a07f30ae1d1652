using System;
using System.Collections.Generic;
using System.Windows;
using TalraNia.Multitouch.core;

namespace TalraNia.Multitouch.core.Physic2D
{
    /// <summary>
    /// Phisical Body
    /// </summary>
    public abstract class BodyPhysic2D
    {
        #region --- ENUM ---

        /// <summary>
        /// Shape kinds a concrete body may take.
        /// </summary>
        public enum ShapeType { RECTANGLE, CIRCLE, ELLIPSE, PARTICLE }

        #endregion

		#region --- EVENT ---

		/// <summary>
		/// OnJointAdded(Body this, added joint)
		/// </summary>
		public event Action<BodyPhysic2D, IJoint> AddJoint;
		/// <summary>
		/// OnJointRemoved(Body this, removed joint)
		/// </summary>
		public event Action<BodyPhysic2D, IJoint> RemoveJoint;

		/// <summary>
		/// CHange position 
		/// </summary>
		public virtual event Action<BodyPhysic2D> ChangePosition;

		#endregion


		/// <summary>
		/// Parent Tangible Avatar
		/// </summary>
		public TangibleAvatar Parent { get; set; }

		/// <summary>
		/// List of all the joints on this body
		/// </summary>
		public List<IJoint> Joints { get; private set; }

		/// <summary>
		/// Get or set masse of the body
		/// </summary>
		public abstract float Mass { get; set; }
		/// <summary>
		/// Get or set rotation masse of the body
		/// </summary>
		public abstract float MassMomentOfInertia { get; set; }
		/// <summary>
		/// Get or set the type of the body
		/// </summary>
		public abstract ShapeType TypeShape { get; set; }
		/// <summary>
		/// Define is body is unmovable
		/// </summary>
		public abstract bool IsUnspostable { get; set; }
		/// <summary>
		/// Define if body has hit collision detection
		/// </summary>
		public abstract bool IsCollidable { get; set; }
		/// <summary>
		/// Virtual with a default auto-property, unlike the abstract flags above, so an
		/// implementation may ignore it.
		/// </summary>
		public virtual bool IsIgnoreGravity { get; set; }
		


		/// <summary>
		/// Concrete bodies provide the storage. PositionUpdate is an empty hook for them to
		/// override.
		/// </summary>
		public abstract Position Position { get; set; }
		public virtual void PositionUpdate() { }




        #region --- INIT ---
        public BodyPhysic2D() 
        {
            // Holds only joints that reached Create; OnJointAdded and OnJointRemoved keep it in
            // step.
            Joints = new List<IJoint>();
        }
        #endregion

		#region --- JOINT ---
        /// <summary>
        /// Create a cursor joint on the body
        /// </summary>
        /// <param name="point">Item Pos</param>
        public abstract JointCursor JointCursor(Point point);
       
		/// <summary>
		/// Create a fixed joint on the body
		/// </summary>
		/// <param name="point">Item Pos</param>
		/// <returns></returns>
        public JointFixed JointFixed(Point point) { return JointFixed(point, 2.0f); }

		/// <summary>
		/// Create a fixed joint on the body
		/// </summary>
		/// <param name="point">Item Pos</param>
		/// <param name="softness">Softness (default = 2)</param>
		/// <returns></returns>
        public JointFixed JointFixed(Point point, float softness) { return JointFixed(point, softness, float.PositiveInfinity); }

		/// <summary>
		/// Create a fixed joint on the body
		/// </summary>
		/// <param name="point">Item Pos</param>
		/// <param name="softness">Softness (default = 2)</param>
		/// <param name="distancetollerance">Minimum Distance</param>
        public abstract JointFixed JointFixed(Point point, float softness, float distancetollerance);


		/// <summary>
		/// Create a fixed angle joint on the body
		/// </summary>
		/// <param name="angle">Angle fix</param>
		public abstract JointFixedAngle JointFixedAngle(float angle, float softness);

		/// <summary>
		/// Create a joint on the body, located at the secondary body position
		/// </summary>
		/// <param name="body">Secondary Body</param>
		/// <returns></returns>
        public Joint Joint(BodyPhysic2D body) {
			// Default softness 5, anchored at the other body's position with unlimited distance
			// tolerance.
			return this.Joint(body, 5f);
		}

		/// <summary>
		/// Create a joint on the body, located at the secondary body position
		/// </summary>
		/// <param name="body">Secondary Body</param>
		/// <param name="softness">Softness (default = 5)</param>
		/// <returns></returns>
        public Joint Joint(BodyPhysic2D body, float softness) { 
			// The anchor is read from body.Position when the call is made, so later moves of that
			// body do not shift it.
			return this.Joint(body, body.Position.Location, softness, float.PositiveInfinity); 
		}

		/// <summary>
		/// Create a joint on the body, located at the secondary body position
		/// </summary>
		/// <param name="body">Secondary Body</param>
		/// <param name="softness">Softness (default = 5)</param>
		/// <param name="distancetollerance">Minimum Distance</param>
		/// <returns></returns>
        public Joint Joint(BodyPhysic2D body, float softness, float distancetollerance) { 
			// Same as above, but with a caller-chosen tolerance. Fixed joints default to softness
			// 2 with infinite tolerance. Angle joints default to softness 0.9, with NaN as the
			// angle.
			return this.Joint(body, body.Position.Location, softness, distancetollerance); 
		}

		/// <summary>
		/// Create a joint on the body
		/// </summary>
		/// <param name="body">Secondary Body</param>
		/// <param name="point">Item Pos</param>
		/// <param name="softness">Softness</param>
		/// <param name="distancetollerance">Minimum Distance</param>
		/// <returns></returns>
        public abstract Joint Joint(BodyPhysic2D body, Point point, float softness, float distancetollerance);
		
		/// <summary>
		/// Create a joint angle on the body
		/// </summary>
		/// <param name="body">Secondary Body</param>
		/// <returns></returns>
        public JointAngle JointAngle(BodyPhysic2D body) { return JointAngle(body, 0.9f); }

		/// <summary>
		/// Create a joint angle on the body
		/// </summary>
		/// <param name="body">Secondary Body</param>
		/// <param name="Softness">Softness (default = 0.9)</param>
		/// <returns></returns>
        public JointAngle JointAngle(BodyPhysic2D body, float softness) { return JointAngle(body, softness, float.NaN); }

		/// <summary>
		/// Create a joint angle on the body
		/// </summary>
		/// <param name="body">Secondary Body</param>
		/// <param name="angleDegree">Angle</param>
		/// <param name="Softness">Softness</param>
		/// <returns></returns>
        public abstract JointAngle JointAngle(BodyPhysic2D body, float softness, float angleDegree); 
		#endregion

		
		/// <summary>
		/// Is phisical body create ?
		/// </summary>
		public bool IsCreate { get; protected set; }

        #region --- FUNCTIONS ---

		/// <summary>
		/// Create the phisical body
		/// </summary>
		public virtual void Create(){
			// Only sets the flag; overrides should call base once the engine body exists.
			this.IsCreate = true;
		}

		/// <summary>
		/// Remove the phisical body
		/// </summary>
		public virtual void Remove()
		{
			this.IsCreate = false;
		}

		/// <summary>
		/// UnApplyForces
		/// </summary>
		public virtual void ClearForces()
		{
		}
		#endregion

		/// <summary>
		/// Internal Event when joint added
		/// </summary>
		/// <param name="joint"></param>
		internal virtual void OnJointAdded(IJoint joint)
		{
			// Add has no duplicate check; the joints' IsCreate guard is what prevents double
			// registration.
			Joints.Add(joint);
			if (AddJoint != null) { AddJoint(this, joint); }
		}

		/// <summary>
		/// Internal Event when joint removed
		/// </summary>
		/// <param name="joint"></param>
		internal virtual void OnJointRemoved(IJoint joint)
		{
			// The event fires only if the joint was actually in the list, so a repeated removal is
			// silent.
			if (Joints.Remove(joint) && RemoveJoint != null) { RemoveJoint(this, joint); }
		}

	}


}
