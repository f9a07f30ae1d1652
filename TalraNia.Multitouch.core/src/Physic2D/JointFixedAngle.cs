using TalraNia.Multitouch.core;
using System.Windows;

namespace TalraNia.Multitouch.core.Physic2D
{
	/// <summary>
	/// JointFixedAngle
	/// A JointFixed is a joint that is used to FixedAngle a Tangible to the world, so you can't rotate it.
	/// </summary>
	public abstract class JointFixedAngle : IJoint
	{
		protected float _angle;
		protected float _softness;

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
		/// Joint body
		/// </summary>
		public BodyPhysic2D Body { get; protected set; }

		/// <summary>
		/// Create JointAngle()
		/// </summary>
		/// <param name="b">Body</param>
		/// <param name="softness">Softness</param>
		/// <param name="angle">Angle Fix</param>
		public JointFixedAngle(BodyPhysic2D b, float softness, float angle)
		{
			// Body and Body.Parent must be non-null: the constructor subscribes to Parent.OnLoad
			// at once.
			Body = b;

			IsCreate = false;
			_softness = softness;
			_angle = angle;

			Body.Parent.OnLoad += new TangibleLoadEvent(Parent_OnLoad);
			// If the parent is already loaded, the joint is created inside the constructor.
			// Otherwise creation waits for OnLoad.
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
			// Unsubscribes before the IsCreate check, so a direct Create call also drops the
			// pending load handler.
			Body.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);

			if (IsCreate) { return; }
			Body.OnJointAdded(this);
			IsCreate = true;
		}


		/// <summary>
		/// Remove the joint
		/// </summary>
		public virtual void Remove()
		{
			// The parent may already be detached at removal time; the unsubscribe is skipped then.
			if (Body.Parent != null)
			{
				Body.Parent.OnLoad -= new TangibleLoadEvent(Parent_OnLoad);
			}

			// Removal is idempotent; the body is notified only for a joint that was created.
			if (IsCreate == false) { return; }
			IsCreate = false;
			Body.OnJointRemoved(this);
		}

	}
}
