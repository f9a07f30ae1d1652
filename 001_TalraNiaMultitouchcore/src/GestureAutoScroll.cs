using System;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Scrolls its grid by itself once nobody has touched it for Delay seconds.
	/// </summary>
	public class GestureAutoScroll : GestureGrid
	{
		public enum TYPE { SCROLL, PAGE }
		public enum SCROLL_DIRECTION_VERT { NONE, TOP_TO_BOTTOM, BOTTOM_TO_TOP }
		public enum SCROLL_DIRECTION_HORIZ { NONE, LEFT_TO_RIGHT, RIGHT_TO_LEFT }

		public TYPE Type;
		public SCROLL_DIRECTION_VERT ScrollDirectionVert;
		public SCROLL_DIRECTION_HORIZ ScrollDirectionHoriz;
		public int Delay = 5;
		public int DelayRepeat = 5;
		public double Acceleration = 1;
		public double MaxVelocity = 5;
	}
}
