using System;
using System.Windows;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// One sample of a cursor: where it was and when.
	/// </summary>
	public struct TangiblePointData
	{
		public Point Location;
		public DateTime Time;
	}
}
