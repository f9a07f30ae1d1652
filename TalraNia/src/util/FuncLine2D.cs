/*
 * Models a non-vertical line as y = a*x + b. The slope comes from a vector, two points, an angle
 * or another line, and Calculate derives the missing coefficient from the stored point. isDown
 * records whether the defining direction had non-negative Y, which lets Angle return a full 0..2π
 * direction instead of just the slope angle.
 */
using System;
using System.Linq;
using System.Windows;
//Representa la funzione linda di una sola variabile x,retta non parallela all'asse Y

namespace TalraNia.util {
    public struct FuncLine2D {
        //y=ax+b
		#region "Funzioni statiche"
        const double DegreesToRadian = Math.PI / 180;
        const double RadianToDegrees = 180 / Math.PI;
        public static Point GetMiddlePoint(Point p1, Point p2) {
            double gX= Math.Abs(p1.X - p2.X) / 2;
            double gY = Math.Abs(p1.Y - p2.Y) / 2;

            return new Point(Math.Min(p1.X, p2.X) + gX, Math.Min(p1.Y, p2.Y) + gY);
        }

		#endregion
		#region "Variabili globali"
        private Point? _p;
        private double? a;
        private double? b;
        private bool isDefined;
        #endregion
		#region "Proprieta"
        public double Angle {
            get {
                // Atan gives (-π/2, π/2). The shifts put isDown lines in [0, π) and the others in
                // (π, 2π), so vector (-1, -1) gives slope 1 and angle 5π/4. A horizontal vector
                // always gives 0.
                double val = Math.Atan(a.Value);
                if(val < 0 && isDown)
                    val += Math.PI;
                if(val > 0 && !isDown)
                    val += Math.PI;
                if (val < 0 && !isDown)
                    val += Math.PI * 2;
                    return val;
            }
            set {
                // Only the slope changes: isDown is kept, and Calculate leaves an intercept that
                // is already set unchanged.
                a = Math.Tan(value);
                
                Calculate();
            }
        }
        public double AngleDegrees {
            get { return Angle * RadianToDegrees; }
            set { Angle = value * DegreesToRadian; }
        }
        public Point? Point {
            get { return _p; }
            set {
                _p = value;
                Calculate();
            }
        }
        #endregion
		#region "Funzioni"
        public FuncLine2D Define(Point p1, Point p2) {
            _p=p1;
            // p1 - p2 points from p2 toward p1, which sets isDown and so the direction Angle
            // reports.
            Define(p1 - p2);
            return this;
        }
        public FuncLine2D Define(Vector v) {
            isDown = false;
            if(v.Y == 0) {
                isDown = true;
            }else if(v.Y > 0) {
                isDown = true;
            }

            // A vector with zero X gives an infinite or NaN slope.
            a =v.Y/ v.X;

            Calculate();
            return this;
        }
        public FuncLine2D DefineParallel(FuncLine2D line) {
            a = line.a;
            Calculate();
            return this;
        }
        public FuncLine2D DefinePerpendicular(FuncLine2D line) {
            
            a = -1 / line.a;

            isDown = !line.isDown;
            
            Calculate();
            return this;
        }
        public Point? GetIntersection(FuncLine2D other) {
            if(!isDefined || !other.isDefined)
                return null;

            double a1 = this.a.Value;
            double b1 = this.b.Value;

            double a2 = other.a.Value;
            double b2 = other.b.Value;

            // Solves a1*x + b1 = a2*x + b2, so y = x and y = -x + 2 meet at (1, 1). Equal slopes
            // make det zero, which gives infinite or NaN coordinates.
            double det = a2 - a1;
            double gX = (b1 - b2) / det;
            double gY = (b1 * a2 - b2 * a1) / det;
            return new Point(gX, gY);
        }
        public bool IsInLine(Point p) {
            // The comparison is exact, with no tolerance. An unset slope or intercept makes the
            // lifted sum null, so the result is false.
            return (this.a * p.X + this.b - p.Y) == 0;
        }
        public double GetY(double x) {
            return a.Value * x + b.Value;
        }
        public double GetX(double y) {
            return (y - b.Value) / a.Value;
        }
        public Point FromPoint(Point p, double distance) {
            Vector v = new Vector();
            // Angle already points along the line's direction, so a positive distance moves that way.
            var a = Angle;
            v.X = distance * Math.Cos(a);
            v.Y = distance * Math.Sin(a);
            return v + p;
        }
		#endregion

		#region "Funzioni interne"
        private void Calculate() {
            // Calculate fills in only whichever of a and b is null, using the stored point, and
            // never recomputes a b that is already set. Solving for a needs a point with nonzero
            // X.
            if(a != null && b != null) {//Equazione  completa
                isDefined = true;
            }else if(a != null && b == null) {//calcolo la coordinata B
                if(Point!=null){
                
					b = -((double)a * Point.Value.X) + Point.Value.Y;
					isDefined = true;
				}
			}else if(a == null && b != null) {//calcolo la coordinata A
				if(Point!=null && Point.Value.X!=0){
                
					a = (Point.Value.Y - (double)b) / Point.Value.X;
					isDefined = true;
				}
			}
		}
        public bool isDown;
		#endregion
	}
}
