using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// A cursor (finger, mouse, marker) followed by the manager: its samples, the tangible it
	/// touches or rolls over, and the movement measures the gestures read.
	/// The manager calls CurrentLocation for every move and Computate once per refresh, after all
	/// tangibles have been updated: the deltas (GetIsInMovement, GetTranformation) are measured
	/// from the location of the last Computate.
	/// </summary>
	public class TangiblePoint
	{
		/// <summary>
		/// Samples kept in Points; older ones are dropped at Computate.
		/// </summary>
		const int MAX_POINTS = 32;
		/// <summary>
		/// Refreshes kept for GetSpin, and the age after which a cursor counts as at rest.
		/// </summary>
		const int MAX_FRAMES = 3;
		const double SPIN_REST_MILLISEC = 100;

		public int IDCursor { get; private set; }

		/// <summary>
		/// Samples of the cursor, oldest first; the last one is PointCurrent.
		/// </summary>
		public List<TangiblePointData> Points { get; private set; }

		public TangiblePointData PointFirst { get; private set; }

		public TangiblePointData PointCurrent { get { return Points[Points.Count - 1]; } }

		/// <summary>
		/// The sample as it was at the last Computate.
		/// </summary>
		TangiblePointData PointPrevious;

		/// <summary>
		/// The samples of the last refreshes, oldest first.
		/// </summary>
		List<TangiblePointData> Frames = new List<TangiblePointData>();

		/// <summary>
		/// Distance covered since the touch began.
		/// </summary>
		public double PathLength { get; private set; }

		/// <summary>
		/// Tangible that holds this cursor, set by TangibleBase.OnAddCursor and cleared by
		/// OnRemoveCursor.
		/// </summary>
		public TangibleBase TangibleTouched { get; set; }

		/// <summary>
		/// Tangible this cursor passes over without touching it.
		/// </summary>
		public TangibleBase TangibleRollover { get; set; }

		public TangiblePoint(int id, Point p)
		{
			IDCursor = id;
			PointFirst = new TangiblePointData { Location = p, Time = DateTime.Now };
			PointPrevious = PointFirst;
			Points = new List<TangiblePointData> { PointFirst };
		}

		/// <summary>
		/// Appends a sample at the new location.
		/// </summary>
		public void CurrentLocation(Point p)
		{
			PathLength += (p - PointCurrent.Location).Length;
			Points.Add(new TangiblePointData { Location = p, Time = DateTime.Now });
		}

		/// <summary>
		/// Closes a refresh: the current sample becomes the reference for the next deltas.
		/// </summary>
		public void Computate()
		{
			PointPrevious = PointCurrent;
			Frames.Add(PointCurrent);
			if (Frames.Count > MAX_FRAMES) Frames.RemoveAt(0);
			if (Points.Count > MAX_POINTS) Points.RemoveRange(0, Points.Count - MAX_POINTS);
		}

		/// <summary>
		/// True when the cursor moved more than tollerance since the last refresh.
		/// </summary>
		public bool GetIsInMovement(double tollerance)
		{
			return (PointCurrent.Location - PointPrevious.Location).Length > tollerance;
		}

		public double GetLinearDistanceFromFirstTouch()
		{
			return (PointCurrent.Location - PointFirst.Location).Length;
		}

		/// <summary>
		/// Time from the first sample to the last one.
		/// </summary>
		public TimeSpan GetDeltaTime()
		{
			return PointCurrent.Time - PointFirst.Time;
		}

		/// <summary>
		/// Time since the touch began.
		/// </summary>
		public TimeSpan GetDeltaTimeToNow()
		{
			return DateTime.Now - PointFirst.Time;
		}

		/// <summary>
		/// The nearest of the other points, or null (dist = MaxValue) when there is none.
		/// </summary>
		public TangiblePoint GetNear(IEnumerable<TangiblePoint> points, out double dist)
		{
			TangiblePoint near = null;
			dist = double.MaxValue;
			foreach (TangiblePoint tp in points)
			{
				if (tp == this) continue;
				double d = (tp.PointCurrent.Location - PointCurrent.Location).Length;
				if (d < dist)
				{
					dist = d;
					near = tp;
				}
			}
			return near;
		}

		/// <summary>
		/// A flip is a stroke from the first touch of at least distMin and at most distMax, made at
		/// speedMin or more (units per millisecond). v points from the current location back to the
		/// first one, so a stroke from right to left gives an angle near 0.
		/// </summary>
		public bool Flip(out Vector v, double speedMin, double distMin, double distMax)
		{
			v = PointFirst.Location - PointCurrent.Location;
			double dist = v.Length;
			if (dist < distMin || dist > distMax) return false;
			double ms = (PointCurrent.Time - PointFirst.Time).TotalMilliseconds;
			if (ms <= 0) return false;
			return dist / ms >= speedMin;
		}

		/// <summary>
		/// Movement of the points since the last refresh. translate is the move of their centroid;
		/// with two or more points, scale is the change of their mean distance from the centroid,
		/// rotate (radians, counterclockwise on screen) their mean turn about it, and center the
		/// centroid before the move, the pivot of scale and rotation. One point gives only the
		/// translation and a null center.
		/// </summary>
		public static void GetTranformation(IEnumerable<TangiblePoint> points, out Vector translate, out double scale, out double rotate, out Point? center)
		{
			TangiblePoint[] pts = points.ToArray();
			translate = new Vector(0, 0);
			scale = 1;
			rotate = 0;
			center = null;
			if (pts.Length == 0) return;

			Vector cOld = new Vector(0, 0), cNew = new Vector(0, 0);
			foreach (TangiblePoint tp in pts)
			{
				cOld += (Vector)tp.PointPrevious.Location;
				cNew += (Vector)tp.PointCurrent.Location;
			}
			cOld /= pts.Length;
			cNew /= pts.Length;
			translate = cNew - cOld;
			if (pts.Length < 2) return;

			double distOld = 0, distNew = 0, angle = 0;
			foreach (TangiblePoint tp in pts)
			{
				Vector vOld = (Vector)tp.PointPrevious.Location - cOld;
				Vector vNew = (Vector)tp.PointCurrent.Location - cNew;
				distOld += vOld.Length;
				distNew += vNew.Length;
				if (vOld.Length > 0 && vNew.Length > 0) angle += Vector.AngleBetween(vOld, vNew);
			}
			if (distOld > 0 && distNew > 0) scale = distNew / distOld;
			rotate = -(angle / pts.Length) * Math.PI / 180.0;
			center = (Point)cOld;
		}

		/// <summary>
		/// Mean move per refresh of the points over their last refreshes, used as the release
		/// speed for inertia. A point that has not moved for a while adds nothing.
		/// </summary>
		public static Vector GetSpin(IEnumerable<TangiblePoint> points)
		{
			Vector spin = new Vector(0, 0);
			int count = 0;
			foreach (TangiblePoint tp in points)
			{
				count++;
				TangiblePointData cur = tp.PointCurrent;
				if (tp.Frames.Count == 0 || (DateTime.Now - cur.Time).TotalMilliseconds > SPIN_REST_MILLISEC) continue;
				TangiblePointData last = tp.Frames[tp.Frames.Count - 1];
				int frames = tp.Frames.Count - 1;
				if (cur.Time != last.Time || cur.Location != last.Location) frames++;
				if (frames > 0) spin += (cur.Location - tp.Frames[0].Location) / frames;
			}
			return count > 0 ? spin / count : spin;
		}
	}
}
