/*
 * Evaluates a piecewise-linear function. calc rescales x so that valMax maps to 1 and valMin to 0,
 * then interpolates between the aPos breakpoints that surround the result and extrapolates beyond
 * the ends.
 */
namespace TalraNia.util {
	public class FuncSpezzata {
        public double valMin, valMax;
        private double[] aPos, aValues;

        public static double GetLinearValue(double x, double p1x, double p1y, double p2x, double p2y) {
        	double dX = p1x - p2x;
	    // When both points share an x, the line is undefined, so p2y is returned.
	    if(dX == 0)
		    return p2y;

            double dY = p1y - p2y;
            double m = dY / dX;
            double q = (-(m * p1x)) + p1y;
            return m * x + q;
        }
        public FuncSpezzata(double[] aPos,double[] aValues) {
         
            this.aPos = aPos;
            this.aValues = aValues;
        }
        public FuncSpezzata(double valMax,double valMin, double[] aPos, double[] aValues)
            :this(aPos,aValues) {
            this.valMax = valMax;
            this.valMin = valMin;
        }

        public double calc(double x) {
            double adapted = GetLinearValue(x, valMax, 1, valMin, 0);

            // The search picks the first breakpoint below adapted, so aPos must descend and hold
            // at least two entries. With aPos [1, 0.5, 0], aValues [10, 4, 0], valMax 100, valMin
            // 0 and x 75, adapted is 0.75, index is 1 and the result is 7.
            int index = aPos.Length - 1;
            for (int i = 0; i < aPos.Length; i++) {
                double pos = aPos[i];
                if (adapted > pos) {
                    index = i == 0 ? 1 : i;
                    break;
                }
            }
            return GetLinearValue(adapted, aPos[index], aValues[index], aPos[index - 1], aValues[index - 1]);

        }
    }
}
