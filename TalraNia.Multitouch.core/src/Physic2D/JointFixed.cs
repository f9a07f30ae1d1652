using System.Windows;

namespace TalraNia.Multitouch.core.Physic2D
{
	/// <summary>
	/// JointFixed
	/// A JointFixed is a joint that is used to fixed a Tangible to the world, so you can't move it.
	/// </summary>
    public abstract class JointFixed : IJoint
    {
		protected Point _location;
		protected float _softness;
		protected float _distancetollerance;

		/// <summary>
		/// Softness
		/// </summary>
		public abstract float Softness { get; set; }

		/// <summary>
		/// Distance Tollrance
		/// </summary>
		public abstract float DistanceTolerance { get; set; }

		/// <summary>
		/// Anchor
		/// </summary>
		public abstract Point Anchor { get; set; }


		/// <summary>
		/// Is the joint break ? (overweight)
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
		/// Create JointFixed
		/// </summary>
		/// <param name="b">Body</param>
		/// <param name="location">Point</param>
		/// <param name="softness">Softness</param>
		/// <param name="distancetollerance">Distance Tollerance</param>
		public JointFixed(BodyPhysic2D b, Point location, float softness, float distancetollerance)
		{
			Body = b;

			IsCreate = false;
			_location = location;
			_softness = softness;
			_distancetollerance = distancetollerance;

			// Body.Parent must be set before construction.
			Body.Parent.OnLoad += new TangibleLoadEvent(Parent_OnLoad);
			// Created right away when the parent is already loaded; otherwise deferred to its
			// OnLoad.
			PreCreate();
		}

		private void Parent_OnLoad(TangibleAvatar tangible)
		{
			PreCreate();
		}

		private void PreCreate()
		{
			if (Body.Parent.IsLoad && IsCreate == false)
			{
				this.Create();
			}
		}


		/// <summary>
		/// Create the joint
		/// </summary>
		public virtual void Create()
		{
			// Always unsubscribes, even when Create is called directly before load.
			Body.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);

			// Guards the body against registering the same joint twice.
			if (IsCreate) { return; }
			Body.OnJointAdded(this);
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

			// A second Remove, or one before creation, only does the unsubscribe.
			if (IsCreate == false) { return; }
			IsCreate = false;
			Body.OnJointRemoved(this);
		}
    }
}
