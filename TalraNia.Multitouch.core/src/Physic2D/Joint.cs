using TalraNia.Multitouch.core;
using System.Windows;

namespace TalraNia.Multitouch.core.Physic2D
{
	/// <summary>
	/// Joint
	/// A Joint is a relation between two bodies
	/// </summary>
    public abstract class Joint : IJoint 
	{
		protected Point _location;
		protected float _softness;
		protected float _distancetollerance;

		/// <summary>
		/// Is joint break ? (overweight)
		/// </summary>
		public abstract bool IsBreak { get; }

		/// <summary>
		/// Softness
		/// </summary>
        public virtual float Softness { get; set; }

		/// <summary>
		/// Distance Tollerance
		/// </summary>
        public virtual float DistanceTolerance { get; set; }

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
		/// Create a joint between 2 bodies
		/// </summary>
		/// <param name="b1">Body 1</param>
		/// <param name="b2">Body 2</param>
		/// <param name="location">Location of the joint</param>
		/// <param name="softness">Softness</param>
		/// <param name="distancetollerance">Distance Tollerance</param>
		public Joint(BodyPhysic2D b1, BodyPhysic2D b2, Point location, float softness, float distancetollerance)
		{
			Body = b1;
			Body2 = b2;

			IsCreate = false;
			_location = location;
			_softness = softness;
			_distancetollerance = distancetollerance;


			// Subscribes to both parents, because either one may finish loading last.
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
			// Creates only once both parents are loaded. IsCreate guards against the second OnLoad
			// creating the joint again.
			if (Body.Parent.IsLoad && Body2.Parent.IsLoad && IsCreate == false)
			{
				this.Create();
			}
		}

		
		/// <summary>
		/// Create the joint
		/// </summary>
		public virtual void Create()
		{
			// Each removal uses a new delegate instance, but delegate equality still matches the
			// same method on the same target, so the earlier subscription is removed.
			Body.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);
			Body2.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);

			// Create can be reached from the constructor, from either OnLoad, or from a direct
			// call; only the first registers with the bodies.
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
			if (Body.Parent != null)
			{
				Body.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);
			}

			if (Body2.Parent != null)
			{
				Body2.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);
			}


			// The flag is cleared before the bodies are notified, so handlers that call back into
			// Remove return early.
			if (IsCreate == false) { return; }
			IsCreate = false;

			// Both bodies are told, also one whose parent is gone, so neither keeps the joint in its
			// Joints list.
			Body.OnJointRemoved(this);
			Body2.OnJointRemoved(this);
		}
	}
}
