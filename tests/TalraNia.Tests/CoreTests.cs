/*
 * Exercises the multitouch core with xUnit: touches fed through a cursors manager to tangibles and
 * their gesture events, the stroke and two-finger maths of TangiblePoint, an avatar group's create
 * and destroy on replacement, the undo history of ManagerAtomActions, and a few settings, triggers
 * and XML helpers. xUnit builds a new class instance for each test, so CoreGestureTests gets a
 * fresh manager, tangible and event log every time. ManagerAtomActions and
 * GestureEvent.PersistanceTimeMillisec are static and shared between tests, so their tests clear
 * or save them first and restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using TalraNia.Multitouch.core;
using Xunit;

namespace TalraNia.Tests
{
	/// <summary>
	/// Cursors go through the manager as the input services send them; the tangible turns them
	/// into the cursor events that its GestureEvent reads.
	/// </summary>
	public class CoreGestureTests
	{
		/// <summary>
		/// A concrete manager whose debug-shape hooks draw nothing and return null, so cursors can
		/// be routed without any visual.
		/// </summary>
		class Manager : CursorsManagerBase
		{
			public override object AddDebugShape(DEBUG_TYPE type, Point point) { return null; }
			public override object AddDebugShape(DEBUG_TYPE type, Rect rect) { return null; }
			public override object AddDebugShape(DEBUG_TYPE type, Point p1, Point p2) { return null; }
			public override void UpdateDebugShape(object id, System.Windows.Media.Matrix matrix) { }
			public override void UpdateDebugShape(object id, Rect rect, System.Windows.Media.Matrix matrix) { }
			public override void UpdateDebugShape(object id, Point p1, Point p2) { }
			public override void RemoveDebugShape(object id) { }
		}

		/// <summary>
		/// Hit inside its area, then through its children.
		/// </summary>
		class Area : TangibleBase
		{
			public Rect Bounds = new Rect(0, 0, 1000, 1000);
			public override TangibleBase HitTest(Point point, bool ignoreUntouchable = false)
			{
				// Whatever base.HitTest returns wins; only when it gives null does a point inside
				// Bounds (edges included, as Rect.Contains) return this area. The child test
				// expects (10, 10) to give the 50 by 50 child rather than its parent.
				return base.HitTest(point, ignoreUntouchable) ?? (Bounds.Contains(point) ? this : null);
			}
		}

		readonly Manager Mgr = new Manager();
		readonly Area Tangible = new Area();
		/// <summary>
		/// Every handler on the parent tangible's GestureEvent appends here, so the asserts compare
		/// both which events fired and their order.
		/// </summary>
		readonly List<string> Fired = new List<string>();

		// GestureEvent's release path (tap, flip) tests "Parent is TangibleGrid", a type Mono cannot
		// load (PresentationCore), so these tests touch but never lift.
		public CoreGestureTests()
		{
			// The tangible is registered before any touch, so AddTangiblePoint can hit-test it.
			Mgr.AddTangible(Tangible);
			GestureEvent g = Tangible.GestureEvent;
			g.OnFirstTouch += (s, d, p) => Fired.Add("first " + p.IDCursor);
			g.OnAddTouch += (s, d, p) => Fired.Add("add " + p.IDCursor);
			g.OnPersistence += (s, d, p) => Fired.Add("persistence " + p.IDCursor);
			g.OnUpdateTouch += (s, d) => Fired.Add("update");
		}

		void Move(int id, params Point[] path)
		{
			foreach (Point p in path)
			{
				// Each sample is updated without a refresh and then refreshed on its own, so one
				// sample gives one refresh; the long-press test expects one "update" from its
				// single sample.
				Mgr.UpdateTangiblePointNoRefresh(id, p);
				Mgr.RefreshAllTangiblePoints();
			}
		}

		[Fact]
		public void TouchHeldStillThroughItsUpdatesIsALongPress()
		{
			double delay = GestureEvent.PersistanceTimeMillisec;
			// Shortened so the long press fires within the pushed frame instead of after the
			// normal delay.
			GestureEvent.PersistanceTimeMillisec = 40;
			try
			{
				Mgr.AddTangiblePoint(new TangiblePoint(7, new Point(100, 100)));
				Assert.Same(Tangible, Mgr.GetTangiblePoint(7).TangibleTouched);
				// A move of only (2, 1) pixels, which the test still expects to end in a long
				// press.
				Move(7, new Point(102, 101));
				// The frame ends at the first long press (Mono's timer may tick again after Stop),
				// or after five seconds without one.
				DispatcherFrame frame = new DispatcherFrame();
				Tangible.GestureEvent.OnPersistence += (s, d, p) => frame.Continue = false;
				DispatcherTimer stop = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
				stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
				stop.Start();
				// Blocks here, pumping this thread's dispatcher so timers can tick, until one of
				// the handlers above sets Continue to false.
				Dispatcher.PushFrame(frame);
				Assert.Equal(new[] { "first 7", "add 7", "update", "persistence 7" }, Fired);
			}
			finally
			{
				GestureEvent.PersistanceTimeMillisec = delay;
			}
		}

		[Fact]
		public void ChildEventsReachTheParentUntilAGestureHandlesThem()
		{
			Area child = new Area { Bounds = new Rect(0, 0, 50, 50) };
			// Adding to Child is what sets the child's ParentTangible and Manager, as the next two
			// asserts check.
			Tangible.Child.Add(child);
			Assert.Same(Tangible, child.ParentTangible);
			Assert.Same(Mgr, child.Manager);

			Mgr.AddTangiblePoint(new TangiblePoint(1, new Point(10, 10)));
			Assert.Same(child, Mgr.GetTangiblePoint(1).TangibleTouched);
			// Events from a touch on the child reach the handlers hooked on the parent.
			Assert.Equal(new[] { "first 1", "add 1" }, Fired);

			child.AddGesture(new Handler(), 0);
			Mgr.AddTangiblePoint(new TangiblePoint(2, new Point(20, 20)));
			// Once the child has a gesture that handles every event, the parent gets nothing from
			// touch 2, while the child still records both touches.
			Assert.Equal(new[] { "first 1", "add 1" }, Fired);
			Assert.Equal(2, child.TangiblePoints.Count);
		}

		class Handler : GestureBase
		{
			public override void FiredEvent(EventGestureBase e) { e.IsHandled = true; }
		}
	}

	public class TangiblePointTests
	{
		/// <summary>
		/// A stroke from x 400 to toX lasting ms (its samples are timed, not waited for).
		/// </summary>
		static TangiblePoint Stroke(double toX, int ms)
		{
			TangiblePoint tp = new TangiblePoint(1, new Point(400, 100));
			// The second sample is timed ms after the first rather than waited for, so speed comes
			// only from these timestamps.
			tp.Points.Add(new TangiblePointData { Location = new Point(toX, 100), Time = tp.PointFirst.Time.AddMilliseconds(ms) });
			return tp;
		}

		[Fact]
		public void FlipIsAFastStrokeOfBoundedLength()
		{
			Assert.True(Stroke(300, 100).Flip(out Vector v, 0.6, 50, 350));
			// From the current location back to the first: a right-to-left stroke points along +X.
			Assert.Equal(new Vector(100, 0), v);
			// The failures are, in turn, the same 100 pixels over 300 ms instead of 100, a
			// 20-pixel stroke and a 400-pixel one.
			Assert.False(Stroke(300, 300).Flip(out v, 0.6, 50, 350));
			Assert.False(Stroke(380, 10).Flip(out v, 0.6, 50, 350));
			Assert.False(Stroke(0, 100).Flip(out v, 0.6, 50, 350));
		}

		[Fact]
		public void TwoPointsGiveTranslationScaleAndRotationAboutTheirOldCenter()
		{
			TangiblePoint a = new TangiblePoint(1, new Point(0, 0));
			TangiblePoint b = new TangiblePoint(2, new Point(100, 0));
			a.Computate();
			// Computate is called while both points sit at their start, so the moves below are
			// measured from (0, 0) and (100, 0).
			b.Computate();
			// Turned 90 degrees clockwise on screen, spread twice as wide, centroid moved by (20, 30).
			a.CurrentLocation(new Point(70, -70));
			b.CurrentLocation(new Point(70, 130));

			TangiblePoint.GetTranformation(new[] { a, b }, out Vector translate, out double scale, out double rotate, out Point? center);
			// The old centre is (50, 0) and the new one ((70 + 70) / 2, (-70 + 130) / 2) = (70,
			// 30), so the translation is (20, 30); the spacing grows from 100 to 200, giving scale
			// 2; the line from a to b turns from (100, 0) to (0, 200), expected as -π/2.
			Assert.Equal(new Vector(20, 30), translate);
			Assert.Equal(2, scale, 6);
			Assert.Equal(-Math.PI / 2, rotate, 6);
			Assert.Equal(new Point(50, 0), center);

			a.Computate();
			// After a fresh Computate, a single point yields zero translation and no centre.
			TangiblePoint.GetTranformation(new[] { a }, out translate, out scale, out rotate, out center);
			Assert.Equal(new Vector(0, 0), translate);
			Assert.Null(center);
		}
	}

	public class AvatarGroupTests
	{
		class Avatar : AvatarBase
		{
		}

		[Fact]
		public void ReplacingAChildDestroysTheOldOneAndCreatesTheNew()
		{
			// As a cell replaces its media avatar (slot 0) while the group is shown.
			AvatarGroup group = new AvatarGroup();
			Avatar old = new Avatar(), media = new Avatar();
			group.Children.Add(old);
			group.Create();
			// The removal and insertion happen after Create, so the group is expected to destroy
			// the removed avatar and create the inserted one.
			group.Children.RemoveAt(0);
			group.Children.Insert(0, media);
			Assert.False(old.IsCreate);
			Assert.True(media.IsCreate);
		}
	}

	public class ManagerAtomActionsTests
	{
		class Step : AtomAction
		{
			readonly string Name;
			readonly List<string> Log;
			public Step(string name, List<string> log) { Name = name; Log = log; }
			public override void Execute() { Log.Add("do " + Name); }
			public override void ExecuteUndo() { Log.Add("undo " + Name); }
			public override void Dispose() { Log.Add("dispose " + Name); }
		}

		[Fact]
		public void UndoGoesBackRedoForwardAndANewActionDropsTheRedo()
		{
			List<string> log = new List<string>();
			// The history is static, so it is cleared first to drop actions left by other tests.
			ManagerAtomActions.Clear();
			foreach (string n in new[] { "a", "b", "c" }) ManagerAtomActions.AddAction(new Step(n, log));
			log.Clear();
			ManagerAtomActions.Undo();
			ManagerAtomActions.Undo();
			ManagerAtomActions.Foward();
			ManagerAtomActions.Undo();
			ManagerAtomActions.AddAction(new Step("d", log));
			ManagerAtomActions.Foward();
			ManagerAtomActions.Undo();
			ManagerAtomActions.Undo();
			ManagerAtomActions.Undo();
			ManagerAtomActions.Undo();
			// Adding a, b and c runs them; undo c and undo b leave a done; Foward redoes b and the
			// next Undo undoes it again; adding d disposes the redo entries b and c before running
			// d. The Foward after that finds nothing to redo and logs nothing; the last four Undo
			// calls undo d, then a, then find nothing.
			Assert.Equal(new[] { "undo c", "undo b", "do b", "undo b", "dispose b", "dispose c", "do d", "undo d", "undo a" }, log);
		}

		[Fact]
		public void HistoryKeepsOnlyMaxUndoActions()
		{
			List<string> log = new List<string>();
			int max = ManagerAtomActions.MaxUndo;
			ManagerAtomActions.Clear();
			ManagerAtomActions.MaxUndo = 2;
			try
			{
				foreach (string n in new[] { "a", "b", "c" }) ManagerAtomActions.AddAction(new Step(n, log));
				ManagerAtomActions.Undo();
				ManagerAtomActions.Undo();
				ManagerAtomActions.Undo();
				// With room for two, adding c pushes out a, disposed after c runs; the third Undo
				// finds nothing left.
				Assert.Equal(new[] { "do a", "do b", "do c", "dispose a", "undo c", "undo b" }, log);
			}
			finally
			{
				ManagerAtomActions.MaxUndo = max;
			}
		}
	}

	public class GestureSmoothScaleTests
	{
		[Fact]
		public void SmoothScaleOneHandsTheFingerScaleOnUnchanged()
		{
			GestureSmoothScale g = new GestureSmoothScale { SmoothScale = 1.0 };
			EventGestureScale update = new EventGestureScale(null, EventGestureScale.TYPE.UPDATE, 1.2);
			g.FiredEvent(update);
			// A SmoothScale of 1.0 leaves the delta of 1.2 unchanged.
			Assert.Equal(1.2, update.Delta);
		}
	}

	public class GridSetterTests
	{
		[Fact]
		public void CloneKeepsTheScaleSwapFromPreview()
		{
			GridSetter gs = new GridSetter { ScaleSwapFromPreview = 2.5 };
			GridSetter copy = (GridSetter)gs.Clone();
			// Clone carries ScaleSwapFromPreview over.
			Assert.Equal(2.5, copy.ScaleSwapFromPreview);
		}
	}

	public class PositionTriggerTests
	{
		[Fact]
		public void EachAxisIsComparedWithItsOwnBound()
		{
			PositionsTriggerCollection triggers = new PositionsTriggerCollection { new PositionTrigger { PositionsRel = new Position { Location = new Point(100, 10) } } };
			List<string> seen = new List<string>();
			triggers.Change += (t, type, now, old) => seen.Add(type + " " + now);
			triggers.Confront(new Position { Location = new Point(50, 50) });
			// The point (50, 50) lies below the bound 100 on X and above the bound 10 on Y, giving
			// LESS for X and BIGGER for Y, in that order.
			Assert.Equal(new[] { "POSITION_X LESS", "POSITION_Y BIGGER" }, seen);
		}
	}

	public class XMLHelperArrayTests
	{
		[Fact]
		public void AnIntInAnArrayIsReadBackAsANumber()
		{
			System.Text.StringBuilder xml = new System.Text.StringBuilder();
			using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(xml))
			{
				writer.WriteStartElement("GRID");
				TalraNia.util.XMLHelper.ArrayWrite("shadow_thickness", new object[] { 1.5, 2, "left" }, writer);
				writer.WriteEndElement();
			}
			System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml.ToString()));
			reader.MoveToContent();
			// The int 2 is written and read back as the double 2.0, while the double and the
			// string keep their types; Assert.Equal compares the arrays element by element.
			Assert.Equal(new object[] { 1.5, 2.0, "left" }, TalraNia.util.XMLHelper.ArrayRead("shadow_thickness", reader));
		}
	}
}
