using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Something that cursors can touch. The manager (CursorsManagerBase) hit-tests its tangibles
	/// and calls the cursor callbacks below; each of them turns into an EventGestureCursor
	/// (ADD, REMOVE, UPDATE, ROLLOVER, ROLLOUT, UPDATE_ROLLOVER) handed to the gestures through
	/// DispatchEventGesture. Every tangible holds a GestureEvent, which turns those events into
	/// first/last touch, tap, flip and long press. Events also go on to the gesture parent
	/// (GestureParent) while that one has IsGestureChildFire set, until a gesture marks them
	/// handled.
	/// Child tangibles (the tabs of a grid) get this tangible as ParentTangible and share its
	/// Manager.
	/// </summary>
	public abstract class TangibleBase
	{
		public TangibleBase()
		{
			TangiblePoints = new Dictionary<int, TangiblePoint>();
			Gestures = new List<GestureBase>();
			Child = new ObservableCollection<TangibleBase>();
			Child.CollectionChanged += Child_CollectionChanged;
			GestureEvent = new GestureEvent();
			AddGesture(GestureEvent);
		}

		#region Manager and tree

		CursorsManagerBase _Manager;
		/// <summary>
		/// Set by CursorsManagerBase.AddTangible/RemoveTangible, and handed on to the children.
		/// </summary>
		public virtual CursorsManagerBase Manager
		{
			get { return _Manager; }
			internal set
			{
				_Manager = value;
				foreach (TangibleBase child in Child) child.Manager = value;
			}
		}

		public TangibleBase ParentTangible { get; set; }

		/// <summary>
		/// Maps the parent's content to the screen: the grid matrix of a parent grid, else identity.
		/// </summary>
		public Matrix ParentTangibleTransform
		{
			get
			{
				TangibleGrid grid = ParentTangible as TangibleGrid;
				return grid == null ? Matrix.Identity : grid.GridMatrix;
			}
		}

		public ObservableCollection<TangibleBase> Child { get; private set; }

		protected virtual void Child_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (TangibleBase t in e.OldItems)
				{
					t.RemoveAllCursors();
					if (t.ParentTangible == this) t.ParentTangible = null;
					t.Manager = null;
				}
			if (e.NewItems != null)
				foreach (TangibleBase t in e.NewItems)
				{
					t.ParentTangible = this;
					t.Manager = Manager;
				}
		}

		/// <summary>
		/// Receiver of this tangible's gesture events once its own gestures have had them.
		/// </summary>
		protected virtual TangibleBase GestureParent()
		{
			return ParentTangible;
		}

		/// <summary>
		/// True: the gesture events of the children reach this tangible's gestures too.
		/// </summary>
		public bool IsGestureChildFire { get; set; } = true;

		#endregion

		#region Cursors

		/// <summary>
		/// The cursors touching this tangible, by id.
		/// </summary>
		public Dictionary<int, TangiblePoint> TangiblePoints { get; private set; }

		List<TangiblePoint> RolloverPoints = new List<TangiblePoint>();

		public bool IsTouchable { get; set; } = true;

		public bool IsTouched
		{
			get { return TangiblePoints.Count > 0; }
		}

		/// <summary>
		/// True while something goes on in the tangible; here, while it is touched.
		/// </summary>
		public virtual bool IsInContent
		{
			get { return IsTouched; }
		}

		/// <summary>
		/// The child hit at the point, if any; subclasses add their own area.
		/// ignoreUntouchable also tests children that are not touchable.
		/// </summary>
		public virtual TangibleBase HitTest(Point point, bool ignoreUntouchable = false)
		{
			foreach (TangibleBase child in Child)
			{
				if (!child.IsTouchable && !ignoreUntouchable) continue;
				TangibleBase hit = child.HitTest(point, ignoreUntouchable);
				if (hit != null) return hit;
			}
			return null;
		}

		/// <summary>
		/// Collisions of a child's avatar with the other children: avatarsCollide holds those
		/// colliding, avatarsNew/avatarsOld those that started and stopped colliding.
		/// </summary>
		public virtual void ChildHitTest(AvatarBase avatar, ref List<AvatarBase> avatarsCollide, out List<AvatarBase> avatarsNew, out List<AvatarBase> avatarsOld)
		{
			List<AvatarBase> collide = new List<AvatarBase>();
			foreach (TangibleBase child in Child)
			{
				TangibleAvatar ta = child as TangibleAvatar;
				if (ta == null || ta.Avatar == null || ta.Avatar == avatar) continue;
				if (avatar.HitTest(ta.Avatar)) collide.Add(ta.Avatar);
			}
			avatarsNew = collide.Except(avatarsCollide).ToList();
			avatarsOld = avatarsCollide.Except(collide).ToList();
			avatarsCollide = collide;
		}

		protected internal virtual void OnAddCursor(TangiblePoint tpoint)
		{
			tpoint.TangibleTouched = this;
			TangiblePoints[tpoint.IDCursor] = tpoint;
			if (Manager != null && !Manager.ListTouched.Contains(this)) Manager.ListTouched.Add(this);
			DispatchEventGesture(new EventGestureCursor(this, EventGestureCursor.TYPE.ADD, tpoint));
		}

		/// <summary>
		/// The gestures get the REMOVE event while the point still belongs to this tangible.
		/// False when the point is not one of this tangible's.
		/// </summary>
		protected internal virtual bool OnRemoveCursor(TangiblePoint tp, EventGestureCursor.PARAM par)
		{
			if (!TangiblePoints.ContainsKey(tp.IDCursor)) return false;
			DispatchEventGesture(new EventGestureCursor(this, EventGestureCursor.TYPE.REMOVE, tp, par));
			TangiblePoints.Remove(tp.IDCursor);
			if (tp.TangibleTouched == this) tp.TangibleTouched = null;
			if (TangiblePoints.Count == 0 && Manager != null) Manager.ListTouched.Remove(this);
			return true;
		}

		/// <summary>
		/// Called once per refresh while touched. Any gesture whose OnUpdateCursorsPreview says
		/// false drops this update; all of them are asked, since some rework the points.
		/// </summary>
		public void OnUpdateCursors()
		{
			bool update = true;
			foreach (GestureBase g in Gestures.ToArray())
				if (g.IsEnabled) update &= g.OnUpdateCursorsPreview();
			if (!update) return;
			OnUpdateCursorsPoints();
			DispatchEventGesture(new EventGestureCursor(this, EventGestureCursor.TYPE.UPDATE));
		}

		/// <summary>
		/// Where a subclass follows its cursors.
		/// </summary>
		protected virtual void OnUpdateCursorsPoints()
		{
		}

		/// <summary>
		/// Called by the manager after all updates of a refresh, for the tangibles put in
		/// its ListPostUpdate.
		/// </summary>
		public virtual void OnUpdateCursorsPointsPost()
		{
		}

		public void OnRolloverCursor(TangiblePoint tp)
		{
			tp.TangibleRollover = this;
			if (!RolloverPoints.Contains(tp)) RolloverPoints.Add(tp);
			if (Manager != null && !Manager.ListRollover.Contains(this)) Manager.ListRollover.Add(this);
			DispatchEventGesture(new EventGestureCursor(this, EventGestureCursor.TYPE.ROLLOVER, tp));
		}

		/// <summary>
		/// isUpdate: the cursor moved off the tangible (true) or was lifted (false).
		/// </summary>
		public void OnRolloutCursor(TangiblePoint tp, bool isUpdate)
		{
			if (tp.TangibleRollover == this) tp.TangibleRollover = null;
			RolloverPoints.Remove(tp);
			if (RolloverPoints.Count == 0 && Manager != null) Manager.ListRollover.Remove(this);
			DispatchEventGesture(new EventGestureCursor(this, EventGestureCursor.TYPE.ROLLOUT, tp));
		}

		public void OnUpdateRolloverCursor()
		{
			DispatchEventGesture(new EventGestureCursor(this, EventGestureCursor.TYPE.UPDATE_ROLLOVER));
		}

		/// <summary>
		/// Releases every cursor touching or rolling over the tangible.
		/// </summary>
		public void RemoveAllCursors()
		{
			foreach (TangiblePoint tp in TangiblePoints.Values.ToArray())
				OnRemoveCursor(tp, EventGestureCursor.PARAM.FROM_REMOVE_ALL);
			foreach (TangiblePoint tp in RolloverPoints.ToArray())
				OnRolloutCursor(tp, false);
		}

		#endregion

		#region Gestures

		public List<GestureBase> Gestures { get; private set; }

		/// <summary>
		/// The gesture every tangible holds.
		/// </summary>
		public GestureEvent GestureEvent { get; private set; }

		public void AddGesture(GestureBase g)
		{
			AddGesture(g, Gestures.Count);
		}

		/// <summary>
		/// index sets the order in which the gestures get the events.
		/// </summary>
		public void AddGesture(GestureBase g, int index)
		{
			Gestures.Insert(index, g);
			g.Parent = this;
			g.OnAdd();
		}

		public void RemoveGesture(GestureBase g)
		{
			if (!Gestures.Remove(g)) return;
			g.OnRemove();
			g.Parent = null;
		}

		public T GetGesture<T>() where T : GestureBase
		{
			return Gestures.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Hands the event to each enabled gesture in order, then to the gesture parent if it takes
		/// its children's events. A gesture that sets IsHandled stops it.
		/// </summary>
		public void DispatchEventGesture(EventGestureBase e)
		{
			foreach (GestureBase g in Gestures.ToArray())
			{
				if (e.IsHandled) return;
				if (g.IsEnabled) g.FiredEvent(e);
			}
			if (e.IsHandled) return;
			TangibleBase parent = GestureParent();
			if (parent != null && parent.IsGestureChildFire) parent.DispatchEventGesture(e);
		}

		#endregion

		#region Messages

		/// <summary>
		/// Messages sent to the tangible by the services (MessageParam).
		/// </summary>
		public event Action<TangibleBase, MessageParam> CursorsMessageReceived;

		public void RaiseMessage(MessageParam p)
		{
			if (CursorsMessageReceived != null) CursorsMessageReceived(this, p);
		}

		#endregion
	}
}
