/*
 * Holds a link to a TangibleGrid, an inversion flag, a scale factor starting at (1,1) and an
 * offset starting at (0,0).
 */
using System.Windows;


namespace TalraNia.Multitouch.core
{
	public class GridChain
	{
		public TangibleGrid LinkedGrid;

		public bool IsInverted;

		
		public Vector Factor = new Vector(1,1);


		public Vector Offset = new Vector(0, 0);

		public GridChain(TangibleGrid grid=null)
		{
			LinkedGrid=grid;
		}


	}
}
