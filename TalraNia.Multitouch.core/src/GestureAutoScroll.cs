using System;
using System.Windows;
using System.Windows.Threading;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Moves its grid by itself once nobody has touched it (or a grid inside it) for Delay
	/// seconds; a touch stops it and its release starts the wait again.
	/// SCROLL drags the content in the chosen directions, one step per render of the root grid,
	/// gaining Acceleration per step up to MaxVelocity (screen units per step). When the content
	/// stops at its limit, it waits DelayRepeat seconds, goes back to its start position and
	/// scrolls again.
	/// PAGE turns to the next page in the chosen direction (the horizontal one first), and again
	/// every DelayRepeat seconds; on a LIMIT axis, the turn after the last page goes back to the
	/// start position.
	/// Directions name the way the content moves, as a finger drag would: RIGHT_TO_LEFT shows
	/// what lies to the right.
	/// </summary>
	public class GestureAutoScroll : GestureGrid
	{
		public enum TYPE { SCROLL, PAGE }
		public enum SCROLL_DIRECTION_VERT { NONE, TOP_TO_BOTTOM, BOTTOM_TO_TOP }
		public enum SCROLL_DIRECTION_HORIZ { NONE, LEFT_TO_RIGHT, RIGHT_TO_LEFT }

		public TYPE Type { get; set; }
		public SCROLL_DIRECTION_VERT ScrollDirectionVert { get; set; }
		public SCROLL_DIRECTION_HORIZ ScrollDirectionHoriz { get; set; }
		/// <summary>
		/// Seconds without touches before it starts.
		/// </summary>
		public int Delay { get; set; } = 5;
		/// <summary>
		/// Seconds between two pages, or the pause at the end of a scroll.
		/// </summary>
		public int DelayRepeat { get; set; } = 5;
		public double Acceleration { get; set; } = 1;
		public double MaxVelocity { get; set; } = 5;

		DispatcherTimer Timer;
		/// <summary>
		/// Root grid whose renders drive the scroll steps, while scrolling.
		/// </summary>
		TangibleGrid RenderRoot;
		double Velocity;
		Point? LastLocation;
		bool IsAtEnd;

		public override bool IsEnabled
		{
			get { return base.IsEnabled; }
			set
			{
				base.IsEnabled = value;
				Restart();
			}
		}

		public override void OnAdd()
		{
			base.OnAdd();
			Restart();
		}

		public override void OnRemove()
		{
			base.OnRemove();
			Stop();
		}

		public override void FiredEvent(EventGestureBase e)
		{
			EventGestureCursor c = e as EventGestureCursor;
			if (c == null) return;
			if (c.Type == EventGestureCursor.TYPE.FIRST_TOUCH) Stop();
			else if (c.Type == EventGestureCursor.TYPE.LAST_TOUCH) Restart();
		}

		Vector Direction
		{
			get
			{
				Vector v = new Vector(0, 0);
				if (ScrollDirectionHoriz == SCROLL_DIRECTION_HORIZ.LEFT_TO_RIGHT) v.X = 1;
				else if (ScrollDirectionHoriz == SCROLL_DIRECTION_HORIZ.RIGHT_TO_LEFT) v.X = -1;
				if (ScrollDirectionVert == SCROLL_DIRECTION_VERT.TOP_TO_BOTTOM) v.Y = 1;
				else if (ScrollDirectionVert == SCROLL_DIRECTION_VERT.BOTTOM_TO_TOP) v.Y = -1;
				return v;
			}
		}

		void Restart()
		{
			Stop();
			if (!IsEnabled || ParentGrid == null || Direction.Length == 0) return;
			IsAtEnd = false;
			Wait(Delay);
		}

		void Stop()
		{
			if (Timer != null) Timer.Stop();
			StopScroll();
		}

		void Wait(int seconds)
		{
			if (Timer == null)
			{
				Timer = new DispatcherTimer();
				Timer.Tick += Timer_Tick;
			}
			Timer.Interval = TimeSpan.FromSeconds(Math.Max(seconds, 0));
			Timer.Start();
		}

		void Timer_Tick(object sender, EventArgs e)
		{
			Timer.Stop();
			TangibleGrid grid = ParentGrid;
			if (grid == null || !IsEnabled) return;
			if (Type == TYPE.PAGE)
			{
				if (!grid.IsInContent && !grid.IsInGotoOrParent)
				{
					if (IsLastPage(grid))
					{
						grid.ResetTransformContent(true);
						grid.GridRoot.InvalidateUpdateContentChild = true;
					}
					else grid.GotoPage(grid.VisibleMatrix.Transform(new Point(0, 0)), PageDirection);
				}
				Wait(DelayRepeat);
				return;
			}
			if (IsAtEnd)
			{
				grid.ResetTransformContent(true);
				grid.GridRoot.InvalidateUpdateContentChild = true;
				IsAtEnd = false;
			}
			StartScroll(grid);
		}

		GestureEvent.DIRECTION PageDirection
		{
			get
			{
				switch (ScrollDirectionHoriz)
				{
					case SCROLL_DIRECTION_HORIZ.LEFT_TO_RIGHT: return GestureEvent.DIRECTION.LEFT_TO_RIGHT;
					case SCROLL_DIRECTION_HORIZ.RIGHT_TO_LEFT: return GestureEvent.DIRECTION.RIGHT_TO_LEFT;
				}
				return ScrollDirectionVert == SCROLL_DIRECTION_VERT.TOP_TO_BOTTOM ? GestureEvent.DIRECTION.TOP_TO_BOTTOM : GestureEvent.DIRECTION.BOTTOM_TO_TOP;
			}
		}

		/// <summary>
		/// On a LIMIT page axis, the content rests against the edge that the page direction would
		/// move it past: its translation runs from 0 down to the view's size less the grid's.
		/// </summary>
		bool IsLastPage(TangibleGrid grid)
		{
			bool horiz = Direction.X != 0;
			if ((horiz ? grid.ModeHorizontal : grid.ModeVertical) != TangibleGrid.MODE.LIMIT) return false;
			GridTransform t = grid.GetTransformContent();
			double location = horiz ? t.Location.X : t.Location.Y;
			double end = horiz ? grid.Size.Width / (t.Scale ?? 1) - grid.GridSize.Width : grid.Size.Height / (t.Scale ?? 1) - grid.GridSize.Height;
			return (horiz ? Direction.X : Direction.Y) > 0 ? location > -1 : location < end + 1;
		}

		void StartScroll(TangibleGrid grid)
		{
			StopScroll();
			RenderRoot = grid;
			while (RenderRoot.ParentGrid != null) RenderRoot = RenderRoot.ParentGrid;
			Velocity = 0;
			LastLocation = null;
			RenderRoot.OnRenderContent += ScrollStep;
		}

		void StopScroll()
		{
			if (RenderRoot != null) RenderRoot.OnRenderContent -= ScrollStep;
			RenderRoot = null;
		}

		/// <summary>
		/// One step per render. The step of a render is applied in that render, so a location
		/// equal to the one of the last step means the content is held at its limit.
		/// </summary>
		void ScrollStep()
		{
			TangibleGrid grid = ParentGrid;
			if (grid == null)
			{
				StopScroll();
				return;
			}
			if (grid.IsInContent)
			{
				LastLocation = null;
				return;
			}
			Point location = grid.GridTranslation.GetTransformContent().Location;
			if (LastLocation == location)
			{
				StopScroll();
				IsAtEnd = true;
				Wait(DelayRepeat);
				return;
			}
			LastLocation = location;
			Velocity = Math.Min(Velocity + Acceleration, MaxVelocity);
			grid.SetNextTransformContentOffset(new GridTransform { Translate = Direction * Velocity });
		}
	}
}
