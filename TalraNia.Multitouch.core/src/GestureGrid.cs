using System.Windows.Media;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// A gesture held by a TangibleGrid.
	/// </summary>
	public abstract class GestureGrid : GestureBase
	{
		public TangibleGrid ParentGrid
		{
			get { return Parent as TangibleGrid; }
		}

		/// <summary>
		/// Called by the grid each time it places its tabs, with the grid's matrix.
		/// </summary>
		public virtual void OnGridUpdate(Matrix m)
		{
		}
	}
}
