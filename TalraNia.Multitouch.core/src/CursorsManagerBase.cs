using TalraNia.Multitouch.core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// CursorsManagerBase class
	/// 
	/// This class manage all the user cursor input. Your input must be properly push in a child instance of CursorsManagerBase.
	/// For exemple, with the examples we provide you can find TuioManager that parse the TUIO/OSC protocol and inject user cursor automaticaly. 
	/// You can also find MouseManager that is a utilitary class to fing out how the Manager works, and help debuging new TangibleAvatar.
	/// 
	/// </summary>
	public abstract class CursorsManagerBase
	{
		#region --- EVENTS ---
		/// <summary>
		/// Event dispatch when th emanager injet a new cursor to managed. This event is not link to a tangible, it will be throw only if the position of the new point 
		/// not colide any tangible. If you want to receive this event for all ponit injected do not forget to test on the cursor.
		/// <code>OnAddCursor += (tp, tangible) => { if ( tangible == mytangible ) {...} or if ( tp.TangibleTouched == mytangible ) {...} }</code>
		/// </summary>
		public virtual event AddCursorEvent OnAddCursor;

		/// <summary>
		/// Event dispatch when th emanager remove a point to managed. This event is not link to a tangible, so you need to test on the cursor 
		/// if your tangible is effectively concerned.
		/// <code>OnRemoveCursor += (tp) => { if ( tp.TangibleTouched == mytangible ) {...} }</code>
		/// </summary>
		public virtual event Action<TangiblePoint> OnRemoveCursor;

		/// <summary>
		/// Event update the cursor.
		/// <code>OnUpdateCursor += (tp) => { if ( tp.TangibleTouched == mytangible ) {...} }</code>
		/// </summary>
		public virtual event UpdateCursorEvent OnUpdateCursor;

		/// <summary>
		/// Rollover Tangible event. <code>OnTangibleRollover += (tp, tangible) => { ... }</code>.
		/// </summary>
		public event Action<TangiblePoint, TangibleBase> OnTangibleRollover;

		/// <summary>
		/// Rollout Tangible event. <code>OnTangibleRollout += (id, tangible, isupdate) => { ... }</code>.
		/// </summary>
		public event Action<int, TangibleBase, bool> OnTangibleRollout;
		#endregion

		#region --- VARIABLES ---
		/// <summary>
		/// Get all the points that the manager currently manage or set new point(s).
		/// </summary>
		protected Dictionary<int, TangiblePoint> TangiblePoints { get; set; }
		/// <summary>
		/// Tangibles that currently hold touching cursors; RefreshAllTangiblePoints iterates a copy
		/// because OnUpdateCursors may change it.
		/// </summary>
		internal List<TangibleBase> ListTouched = new List<TangibleBase>();
		internal List<TangibleBase> ListRollover = new List<TangibleBase>();
		/// <summary>
		/// Static list of every manager ever constructed, so FindServices can search across all of
		/// them. Instances are added but never removed here.
		/// </summary>
		private static List<CursorsManagerBase> ManagersInstance = new List<CursorsManagerBase>();
		/// <summary>
		/// Filled during OnUpdateCursors and emptied after each refresh pass, so each entry gets
		/// one OnUpdateCursorsPointsPost call per refresh.
		/// </summary>
		public List<TangibleBase> ListPostUpdate = new List<TangibleBase>();

		private Dictionary<int, Object> dbgPoints = new Dictionary<int, object>();

		/// <summary>
		/// Tangibles managed by this manager.
		/// </summary>
		protected List<TangibleBase> Tangibles;

		/// <summary>
		/// Services registered on this manager, by name.
		/// </summary>
		private Dictionary<string, IService> Services;

		/// <summary>
		/// Minimum spacing between a new cursor and every existing one; a new cursor closer than
		/// this is dropped. Zero or less turns the check off.
		/// </summary>
		public double DistanceValidAddPoint = 0;

		#endregion

		#region --- INIT ---

		/// <summary>
		/// Create the manager.
		/// </summary>
		public CursorsManagerBase()
		{
			Services = new Dictionary<string, IService>();
			TangiblePoints = new Dictionary<int, TangiblePoint>();
			Tangibles = new List<TangibleBase>();

			// Registers this instance for the static FindServices lookup.
			ManagersInstance.Add(this);
		}



		/// <summary>
		/// Debug shape to add.
		/// </summary>
		/// <param name="type"> <seealso cref="DEBUG_TYPE"/> </param>
		/// <param name="point"></param>
		/// <returns>Debug shape id (to inject in motion function)</returns>

		public abstract Object AddDebugShape(DEBUG_TYPE type, Point point);
		/// <summary>
		/// Each overload returns an id that the caller passes back to UpdateDebugShape and
		/// RemoveDebugShape.
		/// </summary>
		public abstract Object AddDebugShape(DEBUG_TYPE type, Rect rect);
		public abstract Object AddDebugShape(DEBUG_TYPE type, Point p1, Point p2);

		public abstract void UpdateDebugShape(Object id, System.Windows.Media.Matrix matrix);
		public abstract void UpdateDebugShape(Object id, Rect rect, System.Windows.Media.Matrix matrix);
		public abstract void UpdateDebugShape(object id, Point p1, Point p2);

		public abstract void RemoveDebugShape(Object id);
		#endregion

		#region --- INTERFACE TANGIBLE ---


		public void AddTangible(TangibleBase tb)
		{
			// The depth sort runs after every add, so the hit test always checks tangibles in
			// depth order.
			Tangibles.Add(tb);
			tb.Manager = this;
			SortDepth();
		}

		public void RemoveTangible(TangibleBase tb)
		{
			if (this.Tangibles.Remove(tb))
			{
				// Cursors are released only when the tangible was actually in this manager's list.
				tb.RemoveAllCursors();
				tb.Manager = null;
			}
		}
		#endregion


		#region --- INTERFACE SERVICE ---

		/// <summary>
		/// Add a service to the manager
		/// </summary>
		/// <param name="service">Service to add</param>
		public void AddService(IService service)
		{
			// Dictionary.Add throws on a duplicate name; this happens before Parent is set or
			// Start runs, so a failed add leaves the service untouched.
			this.Services.Add(service.Name, service);
			service.Parent = this;
			service.Start();
		}

		/// <summary>
		/// Remove a service to the manager
		/// </summary>
		/// <param name="name">Name of the service to remove</param>
		public void RemoveService(string name)
		{
			IService service;
			if (this.Services.TryGetValue(name, out service))
			{
				// Stop runs while Parent is still set, so the service can still reach the manager
				// while it shuts down.
				service.Stop();
				service.Parent = null;
				this.Services.Remove(name);
			}
		}

		/// <summary>
		/// Clear all the services
		/// </summary>
		public void ClearService()
		{
			// Keys are copied to an array first, because RemoveService changes the dictionary and
			// would break a live enumeration.
			ICollection<String> keys = this.Services.Keys;
			string[] lst = new String[keys.Count];
			keys.CopyTo(lst, 0);

			foreach (string str in lst)
			{
				RemoveService(str);
			}

		}

		/// <summary>
		/// Find the service in the Service collection
		/// </summary>
		/// <param name="name">Name of the service</param>
		/// <returns></returns>
		public IService FindService(string name)
		{
			// The indexer throws KeyNotFoundException for an unknown name, unlike FindServices,
			// which returns null.
			return this.Services[name];
		}

		#endregion

		#region --- IMPLEMENTATION ---


		/// <summary>
		/// find the service with the given name, trying in all the instances
		/// </summary>
		/// <param name="serviceName"></param>
		/// <returns></returns>
		public static IService FindServices(string serviceName)
		{
			IService service = null;
			foreach (CursorsManagerBase instance in ManagersInstance)
			{
				// TryGetValue sets service to null on a miss, so the null check only passes on a
				// real hit.
				instance.Services.TryGetValue(serviceName, out service);
				if (service != null)
				{
					return service;
				}
			}
			return null;
		}

		public void SortDepth()
		{
			// Ascending depth, so the lowest Depth is hit-tested first. Anything that is not a
			// TangibleAvatar, or has no Avatar, sorts after the avatars.
			Tangibles.Sort(new Comparison<TangibleBase>((t1, t2) =>
			{
				//on ferme les yeux pour l'instant sur les retypage ! -_-
				TangibleAvatar tvt1 = t1 as TangibleAvatar;
				AvatarBase av1 = tvt1 == null ? null : tvt1.Avatar;

				TangibleAvatar tvt2 = t2 as TangibleAvatar;
				AvatarBase av2 = tvt2 == null ? null : tvt2.Avatar;

				if (av1 == null) { return av2 == null ? 0 : 1; }
				if (av2 == null) { return -1; }

				if (av1.Depth > av2.Depth) { return 1; }
				if (av1.Depth < av2.Depth) { return -1; }
				return 0;

			}));
		}

		protected virtual TangibleBase HitTestInTangibleChildren(TangiblePoint tp)
		{
			TangibleBase tngbl = null;
			foreach (TangibleBase tangible in Tangibles)
			{
				if (tangible.IsTouchable)
				{
					// The first touchable tangible in sorted order that reports a hit wins.
					// Tangibles with IsTouchable false are skipped.
					tngbl = tangible.HitTest(tp.PointCurrent.Location, false);
					if (tngbl != null) { return tngbl; }
				}
			}
			return null;
		}


		/// <summary>
		///  /!/ PRIVATE METHOD, DO NOT USE /!/ Set a new point in the manager, eg. sb touched your screen, update this point with the location (allocate by you).
		/// To get hardware supported set a new point or update a current point, see the multitouch library you want, eg. tuio : <a href="http://www.tuio.org/">Homepage Tuio</a>.
		/// </summary>
		public void AddTangiblePoint(TangiblePoint tp)
		{
			// A duplicate cursor id is ignored; the first point registered under that id stays.
			if (TangiblePoints.ContainsKey(tp.IDCursor)) { return; }

			if (DistanceValidAddPoint > 0)
			{

				foreach (TangiblePoint tangbPoint in TangiblePoints.Values)
				{
					double dist = (tangbPoint.PointCurrent.Location - tp.PointCurrent.Location).Length;
					if (dist < DistanceValidAddPoint)
					{
						return;
					}
				}
			}

			// The point is registered before the hit test, so OnAddCursor handlers can already
			// look it up with GetTangiblePoint.
			TangiblePoints.Add(tp.IDCursor, tp);

            TangibleBase t = HitTestInTangibleChildren(tp);
            if (t != null) { t.OnAddCursor(tp); }
            // Fires on every accepted add. The tangible argument is null when no tangible was hit.
            if (OnAddCursor != null) { OnAddCursor(tp, t); }
        }

		/// <summary>
		/// Get a TangiblePoint based on its ID
		/// </summary>
		public TangiblePoint GetTangiblePoint(int id)
		{
			TangiblePoint tp = null;
			TangiblePoints.TryGetValue(id, out tp);
			return tp;
		}

		/// <summary>
		/// Remove a TangiblePoint
		/// </summary>
		/// <param name="id">Point id.</param>
		public void RemoveTangiblePoint(int id)
		{
            TangiblePoint tangiblePCursor = null;
			// Unknown ids are ignored.
			if (!TangiblePoints.TryGetValue(id, out tangiblePCursor)) {
                return;
            }
           

            // The tangible and rollout callbacks run before the point leaves the dictionary, so
            // handlers can still look it up by id.
            if (tangiblePCursor.TangibleTouched != null)
            {
                tangiblePCursor.TangibleTouched.OnRemoveCursor(tangiblePCursor, EventGestureCursor.PARAM.DEFAULT);
            }
            if (tangiblePCursor.TangibleRollover != null)
            {
                tangiblePCursor.TangibleRollover.OnRolloutCursor(tangiblePCursor, false);
                // false means a removal rather than a move; compare true on update.
                if (OnTangibleRollout != null) { OnTangibleRollout(id, tangiblePCursor.TangibleRollover, false); }
            }
			if (OnRemoveCursor != null) { OnRemoveCursor(tangiblePCursor); }
			TangiblePoints.Remove(id);

		}

		/// <summary>
		/// Update the location of a TangiblePoint.
		/// </summary>
		/// <param name="id">Point id</param>
		/// <param name="position">New location of the point.</param>
		/// <returns></returns>
		public void UpdateTangiblePointNoRefresh(int id, Point position)
		{
			TangiblePoint tangiblePCursor;
			if (!TangiblePoints.TryGetValue(id, out tangiblePCursor)) { return; }

			tangiblePCursor.CurrentLocation(position);
			// Marks the frame as dirty; tangible updates are deferred to RefreshAllTangiblePoints.
			InvalidateCursors = true;
			 // Rollover tracking applies only to cursors not touching anything. Hover-in fires
			 // only when there was no previous rollover target, so moving straight from one
			 // hovered tangible to another raises no events.
			 if (tangiblePCursor.TangibleTouched == null) {
                TangibleBase t_rt = tangiblePCursor.TangibleRollover;
                TangibleBase t =  HitTestInTangibleChildren(tangiblePCursor);
                if(t != null)
                {
                    if (t_rt == null)
                    {
                        t.OnRolloverCursor(tangiblePCursor);
                        if (OnTangibleRollover != null) { OnTangibleRollover(tangiblePCursor, t); }
                    }

                }else if (t_rt != null)
                {
                    // The manager event fires before the tangible callback here, which is the
                    // reverse of RemoveTangiblePoint.
                    if (OnTangibleRollout != null) { OnTangibleRollout(tangiblePCursor.IDCursor, t_rt, true); }
                    t_rt.OnRolloutCursor(tangiblePCursor, true);
                }
            }

			if (this.OnUpdateCursor != null) { this.OnUpdateCursor(tangiblePCursor); }
			return;
		}


		public void RefreshAllTangiblePoints()
		{
			// Runs only after at least one update since the last refresh; several moves in one
			// frame cost a single pass.
			if (InvalidateCursors)
			{
				foreach (TangibleBase tngbl in this.ListTouched.ToArray())
				{
					tngbl.OnUpdateCursors();
				}

                
				// Uses an indexed loop rather than foreach, so entries added during these
				// callbacks are processed in the same pass.
				for (int i = 0; i < ListPostUpdate.Count; i++)
				{
                    ListPostUpdate[i].OnUpdateCursorsPointsPost();
				}

				ListPostUpdate.Clear();

				foreach (TangibleBase tngbl in this.ListRollover)
				{
					tngbl.OnUpdateRolloverCursor();
				}

                foreach (TangiblePoint point in TangiblePoints.Values)
                {
                    // Computate runs on every point after all tangible callbacks have finished.
                    point.Computate();
                }


                InvalidateCursors = false;
			}
		}

		private bool InvalidateCursors;
		/// <summary>
		/// Tranfert all the points of a tangible to another.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="dest"></param>
		public void TranfertAllTangiblePoints(TangibleBase source, TangibleBase dest)
		{
			// Snapshot first, because each transfer removes the point from the source's
			// TangiblePoints.
			TangiblePoint[] Points = new TangiblePoint[source.TangiblePoints.Count];
			source.TangiblePoints.Values.CopyTo(Points, 0);

			foreach (TangiblePoint tangP in Points)
			{
				TranfertTangiblePoint(tangP, dest);
			}
		}

		/// <summary>
		/// Tranfert a point from a tangible to another.
		/// </summary>
		public void TranfertTangiblePoint(TangiblePoint tpoint, TangibleBase dest)
		{
			if (tpoint.TangibleTouched != null)
			{
				// FROM_TRANFERT lets the old tangible tell a hand-off apart from a real lift.
				tpoint.TangibleTouched.OnRemoveCursor(tpoint, EventGestureCursor.PARAM.FROM_TRANFERT);
			}

			dest.OnAddCursor(tpoint);
		}

		#endregion

		#region --- ENUM ---

		public enum DEBUG_TYPE { TOUCH_POINT, POINT_RED, TANGIBLE_TOOL, PHYSIC_BOUND, RECTANGLE_RED, RECTANGLE_GREEN, RECTANGLE_BLU };

		#endregion
	}
}
