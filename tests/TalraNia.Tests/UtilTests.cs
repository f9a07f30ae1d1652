using System.Windows;
using TalraNia.util;
using Xunit;

namespace TalraNia.Tests
{
	public class UtilTests
	{
		[Fact]
		public void DoubleRangeKeepsBoundsOrderedAndMovesCenter()
		{
			var r = new DoubleRange(10, 2);
			Assert.Equal(2, r.valMin);
			Assert.Equal(10, r.valMax);
			Assert.Equal(6, r.center);
			r.center = 20;
			Assert.Equal(16, r.valMin);
			Assert.Equal(24, r.valMax);
			Assert.True(r.isInRange(16) && !r.isInRange(24.5));
			Assert.Equal(-1, r.dist(16));
			Assert.Equal(1, r.dist(24));
		}

		[Fact]
		public void DoubleRangeWithOneBoundGetsTheOtherFromCenter()
		{
			var r = new DoubleRange { valMin = 5 };
			r.center = 3;
			Assert.Equal(1, r.valMin);
			Assert.Equal(5, r.valMax);
			Assert.Null(new DoubleRange().dist(3));
		}

		[Fact]
		public void IntegerRangeTruncatesItsCenter()
		{
			var r = new IntegerRange(5, 0);
			Assert.Equal(0, r.valMin);
			Assert.Equal(2, r.center);
			Assert.True(r.isInRange(5) && !r.isInRange(6));
		}

		[Fact]
		public void FuncSpezzataInterpolatesTheTable()
		{
			var f = new FuncSpezzata(1, 0, new double[] { 1, 0.5, 0 }, new double[] { 10, 4, 0 });
			Assert.Equal(7, f.calc(0.75), 9);
			Assert.Equal(2, f.calc(0.25), 9);
			Assert.Equal(16, f.calc(1.5), 9);
			Assert.Equal(5, FuncSpezzata.GetLinearValue(3, 3, 1, 3, 5));
		}

		[Fact]
		public void FuncLine2DAnglesAndIntersections()
		{
			var up = new FuncLine2D().Define(new Point(1, 1), new Point(0, 0));
			Assert.Equal(45, up.AngleDegrees, 9);
			var down = new FuncLine2D().Define(new Point(0, 0), new Point(1, 1));
			Assert.Equal(225, down.AngleDegrees, 9);
			var other = new FuncLine2D().Define(new Point(2, 0), new Point(0, 2));
			Assert.Equal(new Point(1, 1), up.GetIntersection(other));
			Assert.Equal(new Point(1, 1), FuncLine2D.GetMiddlePoint(new Point(2, 0), new Point(0, 2)));
		}
	}
}
