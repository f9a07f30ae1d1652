using TalraNia.Multitouch.core;
using System.Windows;

namespace TalraNia.Multitouch.core.Physic2D
{
	/// <summary>
	/// This class must be override
	/// A JointPoint is a joint that is used to suivre a point in you'r app
	/// </summary>
    public abstract class JointCursor : IJoint
    {
		protected Point _location;

		/// <summary>
		/// Softness
		/// </summary>
		public abstract float Softness { get; set; }

		/// <summary>
		/// Distance tollerance
		/// </summary>
		public abstract float DistanceTolerance { get; set; }

		/// <summary>
		/// Location of the joint
		/// </summary>
		public abstract Point Anchor { get; set; }

		/// <summary>
		/// Is joint break ? (cross min limit)
		/// </summary>
		public abstract bool IsBreak { get; }

		/// <summary>
		/// Joint body
		/// </summary>
		public BodyPhysic2D Body { get; protected set; }

		/// <summary>
		/// Is joint create ?
		/// </summary>
		public bool IsCreate { get; protected set; }



		/// <summary>
		/// Create a cursor joint
		/// </summary>
		/// <param name="b">Body</param>
		/// <param name="location">Anchor</param>
		public JointCursor(BodyPhysic2D b, Point location)
		{
			Body = b;
			_location = location;
			// Created at once in the constructor, without waiting for the parent to load. Calls a
			// virtual method before any derived constructor body has run.
			this.Create();
		}

		/// <summary>
		/// Create cursor joind
		/// </summary>
		public virtual void Create()
		 {
			 if (IsCreate) { return; }

			// Sets the flag only; the body is never told, so cursor joints never appear in
			// Body.Joints.
			IsCreate = true;
		 }

		/// <summary>
		/// Remove cursor joind
		/// </summary>
		public virtual void Remove()
		{
			if (IsCreate == false) { return; }

			IsCreate = false;
		}
    }
}
