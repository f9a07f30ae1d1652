using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System;

namespace TalraNia.Multitouch.core
  {
   /// <summary>
   /// Utility with 3D mathemathic fuctions
   /// </summary>
   public class Easy3D
    {
      private  const Double DegreesToRadian = Math.PI/180;    // Used for Conversion between Radian and Degrees
      private const Double RadianToDegrees = 180/Math.PI ;    // Used for Conversion between Radian and Degrees

      #region Utils generic with 3D and 2D points

      /// <summary>
      /// CalculateNormal from 3 points
      /// </summary>
      /// <param name="p0">The p0.</param>
      /// <param name="p1">The p1.</param>
      /// <param name="p2">The p2.</param>
      /// <returns></returns>
         public static Vector3D CalculateNormal(Point3D p0, Point3D p1, Point3D p2)
         {
            // The two edges are taken head to tail (p0->p1, then p1->p2), so swapping the points
            // flips the normal's sign. The result is not normalized, and its length is twice the
            // triangle's area, so collinear points give a zero vector.
            var v0 = new Vector3D(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z);
            var v1 = new Vector3D(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            return Vector3D.CrossProduct(v0, v1);
         }

      /// <summary>
      /// Get a point in a direction with a distance
      /// </summary>
      /// <param name="p"></param>
      /// <param name="direction"></param>
      /// <param name="directionView"></param>
      /// <param name="distance"></param>
      /// <returns></returns>
         public static Point3D GetPointExtend(Point3D p, Vector3D direction, Vector3D directionView, Double distance)
       {
         // The offset is perpendicular to both the direction and the view direction. If the two
         // are parallel the cross product is zero and Normalize yields NaN components.
         var v =  Vector3D.CrossProduct(direction, directionView);
         v.Normalize();
         v *=distance;
         return p + v;
       }

      /// <summary>
      /// Get 2 Point (in cross direction) from a point with distance
      /// </summary>
      /// <param name="p"></param>
      /// <param name="direction"></param>
      /// <param name="directionView"></param>
      /// <param name="distance"></param>
      /// <param name="p0out"></param>
      /// <param name="p1out"></param>
         public static void GetPointExtend(Point3D p, Vector3D direction, Vector3D directionView, Double distance,out Point3D p0out,out Point3D p1out)
       {
         // p0out and p1out lie symmetric about p, distance apart on either side. For distance 2
         // they are 4 units from each other.
         var v = Vector3D.CrossProduct(direction, directionView);
         v.Normalize();
         v *= distance;
         p0out = p + v;
         p1out = p - v;
       }

      /// <summary>
      /// Get the multiply quaternion for double
      /// </summary>
      /// <param name="q"></param>
      /// <param name="c"></param>
      /// <returns></returns>
         public static Quaternion GetQuaternionAngleDot(Quaternion q,Double c)
         {
          // This scales the rotation angle, not the quaternion components. With c = 0.5 a 90
          // degree rotation becomes 45 degrees about the same axis.
          return new Quaternion(q.Axis, q.Angle*c);
         }

      /// <summary>
      /// Normalize the angle in range -180 +180
      /// </summary>
      /// <param name="angle"></param>
      /// <returns></returns>
      public static Double NormalizeDegrees(double angle)
         {
         // The C# % operator keeps the sign of the dividend, so the value stays in (-360, 360)
         // before the fold. For -190 it stays -190 here, and the second branch then returns 170.
         angle = angle%360;
         // 180 itself is kept and -180 is kept too, so both ends of the range can come out.
         if (angle > 180)
            return angle - 360;
         if (angle < -180)
            return angle + 360;
         return angle;
         }

      /// <summary>
      /// Normalize the Angle in range 0 360
      /// </summary>
      /// <param name="angle"></param>
      /// <returns></returns>
         public static Double NormalizeDegreesPositive(double angle)
         {
         // Here -30 % 360 gives -30, and the branch returns 330. The result is always in [0, 360).
         angle = angle%360;
         if (angle < 0)
            return 360 + angle;
         return angle;
      }
      #endregion

      #region Convert 3D data for show data

      /// <summary>
      /// Converts an angle scale unit 3D Vector rotation in string for show
      /// </summary>
      /// <param name="v3d">The V3D.</param>
      /// <returns></returns>
         public static string EulerShow(Vector3D v3d)
         {
         // The vector is expected in radians, since it is converted to degrees before rounding.
         // The overloads below all pass Euler angles in radians.
         v3d = ConvertRadiansToDegrees(v3d);
         return "X:" + Math.Round(v3d.X) + " Y:" + Math.Round(v3d.Y) + " Z:" + Math.Round(v3d.Z);
         }

      /// <summary>
      /// Converts an angle quaternion rotation in string for show
      /// </summary>
      /// <param name="q">The q.</param>
      /// <returns></returns>
         public static string EulerShow(Quaternion q)
         {
            return EulerShow(ConvertQuaternionToEuler(q));
         }

      /// <summary>
      /// Converts an angle Matrix rotation in string for show
      /// </summary>
      /// <param name="m">The m.</param>
      /// <returns></returns>
         public static string EulerShow(Matrix3D m)
         {
            // The row lengths are passed as scale so that a scaled matrix still yields its pure
            // rotation angles.
            return EulerShow(ConvertMatrixToEuler(m,GetScaleFromMatrix(m)));
         }

      /// <summary>
      /// Converts an angle Axis Angle rotation in string for show
      /// </summary>
      /// <param name="a">The A.</param>
      /// <returns></returns>
         public static string EulerShow(AxisAngleRotation3D a)
         {
            return EulerShow(ConvertAxisAngleToEuler(a));
         }

      #endregion

      #region Utils rotation matrix
      /// <summary>
         /// Is valid matrix 3D Rotation
         /// </summary>
         /// <param name="m3d">The m3D.</param>
         /// <returns>      </returns>
         public static Boolean IsRotationMatrix(Matrix3D m3d)
         {
         // The tolerance is absolute and applies to every test. The rows must be pairwise
         // orthogonal and of unit length, and the determinant must be 1, which rules out
         // reflections.
         Double round = 0.01;
         if (Math.Abs(m3d.M11*m3d.M21 + m3d.M12*m3d.M22 + m3d.M13*m3d.M23) > round)
            return false;
         if (Math.Abs(m3d.M11*m3d.M31 + m3d.M12*m3d.M32 + m3d.M13*m3d.M33) > round)
            return false;
         if (Math.Abs(m3d.M21*m3d.M31 + m3d.M22*m3d.M32 + m3d.M23*m3d.M33) > round)
            return false;
         if (Math.Abs(m3d.M11*m3d.M11 + m3d.M12*m3d.M12 + m3d.M13*m3d.M13 - 1) > round)
            return false;
         if (Math.Abs(m3d.M21*m3d.M21 + m3d.M22*m3d.M22 + m3d.M23*m3d.M23 - 1) > round)
            return false;
         if (Math.Abs(m3d.M31*m3d.M31 + m3d.M32*m3d.M32 + m3d.M33*m3d.M33 - 1) > round)
            return false;
         return Math.Abs(m3d.Determinant - 1) < round;
         }

     /// <summary>
     /// Get scale vector 3D from a matrix
     /// </summary>
     /// <param name="m3d"></param>
     /// <returns></returns>
         public static Vector3D GetScaleFromMatrix(Matrix3D m3d)
         {
         // Each value is the length of a matrix row. For a rotation without scale, all three are
         // 1.
         double wx = Math.Sqrt(m3d.M11 * m3d.M11 + m3d.M12 * m3d.M12 + m3d.M13 * m3d.M13);
         double wy = Math.Sqrt(m3d.M21 * m3d.M21 + m3d.M22 * m3d.M22 + m3d.M23 * m3d.M23);
         double wz = Math.Sqrt(m3d.M31 * m3d.M31 + m3d.M32 * m3d.M32 + m3d.M33 * m3d.M33);
         return new Vector3D(wx, wy, wz);
         }

         #endregion

      #region Convert Vector3D Degrees in Vector3D Radians, the reverse

         /// <summary>
         /// Converts degree to radians
         /// </summary>
         /// <param name="degrees">The degrees.</param>
         /// <returns></returns>
      public static Double ConvertDegreesToRadians(Double degrees)
         {
            return DegreesToRadian * degrees;
         }

      /// <summary>
      /// Convert radians to degree
      /// </summary>
      /// <param name="v3d"></param>
      /// <returns></returns>
         public static Vector3D ConvertRadiansToDegrees(Vector3D v3d)
         {
            // Vector3D is a struct, so only the local copy is converted and the caller's value is
            // left unchanged.
            v3d.X = ConvertRadiansToDegrees(v3d.X);
            v3d.Y = ConvertRadiansToDegrees(v3d.Y);
            v3d.Z = ConvertRadiansToDegrees(v3d.Z);
            return v3d;
         }

      /// <summary>
      /// Convert radians to degree
      /// </summary>
      /// <param name="radians"></param>
      /// <returns></returns>
         public static Double ConvertRadiansToDegrees(Double radians)
         {
         return RadianToDegrees* radians;
         }

      /// <summary>
      /// Converts degree to radians
      /// </summary>
      /// <param name="v3d">The V3D.</param>
      /// <returns></returns>
         public static Vector3D ConvertDegreesToRadians(Vector3D v3d)
         {
            v3d.X = ConvertDegreesToRadians(v3d.X);
            v3d.Y = ConvertDegreesToRadians(v3d.Y);
            v3d.Z = ConvertDegreesToRadians(v3d.Z);
            return v3d;
         }
      #endregion

      #region 3D Transform

      /// <summary>
      /// Rotate Vector
      /// </summary>
      /// <param name="v"></param>
      /// <param name="q"></param>
      /// <returns></returns>
         public static Vector3D RotateVector(Vector3D v, Quaternion q)
         {
            // The quaternion is applied to a fresh identity matrix, so only its rotation acts on
            // v. Translation is not involved for a vector in any case.
            var m = new Matrix3D();
            m.Rotate(q);
            return m.Transform(v);
         }

      #endregion

      #region Convert angle rotations 3D

      /// <summary>
      /// Convert AxisAngleRotation3d to Quaternion
      /// </summary>
      /// <param name="aar3d"></param>
      /// <returns></returns>
         public static Quaternion ConvertAxisAngleToQuaternion(AxisAngleRotation3D aar3d)
         {
         // The WPF Quaternion constructor takes the angle in degrees, which matches
         // AxisAngleRotation3D.Angle.
         return new Quaternion(aar3d.Axis, aar3d.Angle);
         }

      /// <summary>
      /// Converts AxisAngleRotation Matrix
      /// </summary>
      /// <param name="aar3d"></param>
      /// <returns></returns>
         public static Matrix3D ConvertAxisAngleToMatrix(AxisAngleRotation3D aar3d)
         {
            // This is the standard axis-angle (Rodrigues) matrix, which assumes a unit axis. A
            // non-unit axis gives a matrix that is not a pure rotation.
            Double angle = ConvertDegreesToRadians(aar3d.Angle);
            var m3d = new Matrix3D();
            Double c, s, t;
            Double tx, ty, tz;
            c = Math.Cos(angle);
            s = Math.Sin(angle);
            t = 1.0 - c;
            m3d.M11 = c + (aar3d.Axis.X * aar3d.Axis.X * t);
            m3d.M22 = c + (aar3d.Axis.Y * aar3d.Axis.Y * t);
            m3d.M33 = c + (aar3d.Axis.Z * aar3d.Axis.Z * t);
            tx = aar3d.Axis.X * aar3d.Axis.Y * t;
            tz = aar3d.Axis.Z * s;
            m3d.M21 = tx + tz;
            m3d.M12 = tx - tz;
            tx = aar3d.Axis.X * aar3d.Axis.Z * t;
            ty = aar3d.Axis.Y * s;
            m3d.M31 = tx - ty;
            m3d.M13 = tx + ty;
            tx = aar3d.Axis.Y * aar3d.Axis.Z * t;
            ty = aar3d.Axis.X * s;
            m3d.M32 = tx + ty;
            m3d.M23 = tx - ty;
            return m3d;
         }

      /// <summary>
      /// Converts AxisAngelRotation to ragains
      /// </summary>
      /// <param name="aar3d"></param>
      /// <returns></returns>
         public static Vector3D ConvertAxisAngleToEuler(AxisAngleRotation3D aar3d)
         {
            Double angle = ConvertDegreesToRadians(aar3d.Angle);
            Double x, y, z, s, c, t, h, b, a;
            x = aar3d.Axis.X;
            y = aar3d.Axis.Y;
            z = aar3d.Axis.Z;
            s = Math.Sin(angle);
            c = Math.Cos(angle);
            t = 1 - c;
            // x*y*t + z*s is the sine of the middle angle. Beyond ±0.998 the attitude is near ±90
            // degrees and the general formulas break down, so the bank angle is set to 0.
            if ((x*y*t + z*s) > 0.998)
               {
               h = 2*Math.Atan2(x*Math.Sin(angle/2), Math.Cos(angle/2));
               b = Math.PI/2;
               a = 0;
            }
            else if ((x*y*t + z*s) < -0.998)
               {
               h = -2*Math.Atan2(x*Math.Sin(angle/2), Math.Cos(angle/2));
               b = -Math.PI/2;
               a = 0;
            }
            else
               {
               h = Math.Atan2(y*s - x*z*t, 1 - (y*y + z*z)*t);
               b = Math.Asin(x*y*t + z*s);
               a = Math.Atan2(x*s - y*z*t, 1 - (x*x + z*z)*t);
            }
            // The result is ordered (a, h, b). With b being the asin term, the middle angle goes
            // into Z.
            return new Vector3D(a, h, b);
         }

      /// <summary>
      /// Converts Euleras to quaternion
      /// </summary>
      /// <param name="v3d"></param>
      /// <returns></returns>
         public static Quaternion ConvertEulerToQuaternion(Vector3D v3d)
         {
            // The input is in radians. The Quaternion constructor needs degrees.
            v3d = ConvertRadiansToDegrees(v3d);
            var qx = new Quaternion(new Vector3D(1, 0, 0), v3d.X);
            var qy = new Quaternion(new Vector3D(0, 1, 0), v3d.Y);
            var qz = new Quaternion(new Vector3D(0, 0, 1), v3d.Z);
            // The order of multiplication means X is applied first, then Y, then Z. Reordering
            // changes the result for any rotation about two or more axes.
            return qz*qy*qx;
         }

      /// <summary>
      /// Converts rotation euleras to matrix
      /// </summary>
      /// <param name="v3d"></param>
      /// <returns></returns>
         public static Matrix3D ConvertEulerToMatrix(Vector3D v3d)
         {
         // The components are negated and their roles are swapped, which is why the sin/cos names
         // do not match the axes they use.
         double ex = -v3d.Z;
         double ey = -v3d.Y;
         double ez = -v3d.X;

         double sinX = Math.Sin(ey);
         double cosX = Math.Cos(ey);
         double sinY = Math.Sin(ez);
         double cosY = Math.Cos(ez);
         double sinZ = Math.Sin(ex);
         double cosZ = Math.Cos(ex);
         return new Matrix3D
                {
                   M11 = cosX * cosZ, M12 = -cosX * sinZ, M13 = sinX,
                   M21 = sinZ * cosY + sinX * cosZ * sinY, M22 = cosZ * cosY - sinX * sinZ * sinY, M23 = -cosX * sinY,
                   M31 = sinZ * sinY - sinX * cosZ * cosY, M32 = cosZ * sinY + sinX * sinZ * cosY, M33 = cosX * cosY
                };
         }

      /// <summary>
      /// Converts rotation euleras to axis angle
      /// </summary>
      /// <param name="v3d"></param>
      /// <returns></returns>
         public static AxisAngleRotation3D ConvertEulerToAxisAngle(Vector3D v3d)
         {
            // The components are rotated, as in ConvertEulerToMatrix: v3d.Y feeds the "x"
            // half-angle, v3d.Z feeds "y" and v3d.X feeds "z".
            Double delta_x2 = v3d.X/2;
            Double delta_y2 = v3d.Y/2;
            Double delta_z2 = v3d.Z/2;
            Double cos_x2 = Math.Cos(delta_y2);
            Double sen_x2 = Math.Sin(delta_y2);
            Double cos_y2 = Math.Cos(delta_z2);
            Double sen_y2 = Math.Sin(delta_z2);
            Double cos_z2 = Math.Cos(delta_x2);
            Double sen_z2 = Math.Sin(delta_x2);
            Double cc = cos_x2*cos_y2;
            Double ss = sen_x2*sen_y2;
            Double w = cc*cos_z2 - ss*sen_z2;
            Double x = cc*sen_z2 + ss*cos_z2;
            Double y = sen_x2*cos_y2*cos_z2 + cos_x2*sen_y2*sen_z2;
            Double z = cos_x2*sen_y2*cos_z2 - sen_x2*cos_y2*sen_z2;
            Double angle = 2*Math.Acos(w);
            Double length = x*x + y*y + z*z;
            // A near-zero vector part means a near-zero rotation. A fixed X axis is used here to
            // avoid dividing by about zero.
            if (length < 0.001)
               {
               x = 1;
               y = z = 0;
            }
            else
               {
               length = Math.Sqrt(length);
               x /= length;
               y /= length;
               z /= length;
            }
            return new AxisAngleRotation3D(new Vector3D(x, y, z), ConvertRadiansToDegrees(angle));
         }

      /// <summary>
      /// Converts rotation matrix to euleras
      /// </summary>
      /// <param name="m3d"></param>
      /// <param name="scale"></param>
      /// <returns></returns>
         public static Vector3D ConvertMatrixToEuler(Matrix3D m3d, Vector3D scale)
         {
            // Dividing by scale removes per-row scaling. A row of zero length gives NaN.
            Double x= Math.Atan2(m3d.M23/scale.Y, m3d.M33/scale.Z);
            Double y = Math.Asin(-m3d.M13/scale.X);
            Double z =Math.Atan2(m3d.M12/scale.X,m3d.M11/scale.X);
            return new Vector3D(x,y,z);
            
         }

      /// <summary>
      /// Matrix to axis angle
      /// </summary>
      /// <param name="m3d"></param>
      /// <returns></returns>
        public static AxisAngleRotation3D ConvertMatrixToAxisAngle(Matrix3D m3d)
         {
         Double angle, x, y, z;
         double epsilon = 0.01; // margin to allow for rounding errors
         double epsilon2 = 0.1; // margin to distinguish between 0 and 180 degrees
         // An invalid matrix is only logged, and the conversion still goes ahead.
         if (!IsRotationMatrix(m3d))
            {
            Console.WriteLine("not valid rotation matrix");
            }
         double s;
         // A symmetric matrix means the angle is 0 or 180 degrees, where the antisymmetric formula
         // below gives no axis.
         if ((Math.Abs(m3d.M12 - m3d.M21) < epsilon)
             && (Math.Abs(m3d.M13 - m3d.M31) < epsilon)
             && (Math.Abs(m3d.M23 - m3d.M32) < epsilon))
            {
            // A symmetric matrix near the identity (trace near 3) is a zero rotation, and any axis
            // would do.
            if ((Math.Abs(m3d.M12 + m3d.M21) < epsilon2)
                && (Math.Abs(m3d.M13 + m3d.M31) < epsilon2)
                && (Math.Abs(m3d.M23 + m3d.M32) < epsilon2)
                && (Math.Abs(m3d.M11 + m3d.M22 + m3d.M33 - 3) < epsilon2))
               {
               return new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
               }
            angle = Math.PI;
            // For a 180 degree rotation the diagonal equals 2*axis² - 1, so (Mii+1)/2 gives the
            // squared axis component. The largest one is used as divisor for stability.
            double xx = (m3d.M11 + 1) / 2;
            double yy = (m3d.M22 + 1) / 2;
            double zz = (m3d.M33 + 1) / 2;
            double xy = (m3d.M12 + m3d.M21) / 4;
            double xz = (m3d.M13 + m3d.M31) / 4;
            double yz = (m3d.M23 + m3d.M32) / 4;
            if ((xx > yy) && (xx > zz))
            { // m[0][0] is the largest diagonal term
               // 0.7071 is about 1/√2, so the fallback axis has unit length.
               if (xx < epsilon)
                  {
                  x = 0;
                  y = 0.7071;
                  z = 0.7071;
               }
               else
                  {
                  x = Math.Sqrt(xx);
                  y = xy / x;
                  z = xz / x;
               }
            }
            else if (yy > zz)
            { // m[1][1] is the largest diagonal term
               if (yy < epsilon)
                  {
                  x = 0.7071;
                  y = 0;
                  z = 0.7071;
               }
               else
                  {
                  y = Math.Sqrt(yy);
                  x = xy / y;
                  z = yz / y;
               }
            }
            else
            { // m[2][2] is the largest diagonal term so base result on this
               if (zz < epsilon)
                  {
                  x = 0.7071;
                  y = 0.7071;
                  z = 0;
               }
               else
                  {
                  z = Math.Sqrt(zz);
                  x = xz / z;
                  y = yz / z;
               }
            }
            return new AxisAngleRotation3D(new Vector3D(x, y, z), ConvertRadiansToDegrees(angle));
         }
         // as we have reached here there are no singularities so we can handle normally
         s = Math.Sqrt((m3d.M32 - m3d.M23) * (m3d.M32 - m3d.M23)
             + (m3d.M13 - m3d.M31) * (m3d.M13 - m3d.M31)
             + (m3d.M21 - m3d.M12) * (m3d.M21 - m3d.M12)); // used to normalise
         // s is 2*sin(angle). A value near zero would lead to a division by zero, so it is
         // replaced with 1.
         if (Math.Abs(s) < 0.001)
            {
            s = 1;
         }
         angle = Math.Acos((m3d.M11 + m3d.M22 + m3d.M33 - 1) / 2);
         x = (m3d.M32 - m3d.M23) / s;
         y = (m3d.M13 - m3d.M31) / s;
         z = (m3d.M21 - m3d.M12) / s;
         return new AxisAngleRotation3D(new Vector3D(x, y, z), ConvertRadiansToDegrees(angle));
         }

      /// <summary>
      /// Converts rotation Matrix to quaternion
      /// </summary>
      /// <param name="m3d"></param>
      /// <returns></returns>
         public static Quaternion ConvertMatrixToQuaternion(Matrix3D m3d)
       {
         // This is only valid when the trace is above -1. Near a 180 degree rotation qw goes to 0
         // (or NaN when the trace rounds below -1) and the components lose precision.
         Double qw = Math.Sqrt(1 + m3d.M11 + m3d.M22 + m3d.M33) / 2;
         Double w4 = 4 * qw;
         Double qx, qy, qz;
         if (w4 > 0.001)
            {
            qx = (m3d.M32 - m3d.M23) / w4;
            qy = (m3d.M13 - m3d.M31) / w4;
            qz = (m3d.M21 - m3d.M12) / w4;
            // W is negated, so the quaternion returned is the inverse of the matrix's rotation as
            // WPF would read it.
            return new Quaternion(qx, qy, qz, -qw);
            }
         // A half turn (or within 0.03 degrees of one): the differences above vanish, so the axis
         // is read from the diagonal, as ConvertMatrixToAxisAngle does at 180 degrees.
         return ConvertAxisAngleToQuaternion(ConvertMatrixToAxisAngle(m3d));
       }

      /// <summary>
      /// Convert rotation quaternion to axis angle
      /// </summary>
      /// <param name="q"></param>
      /// <returns></returns>
         public static AxisAngleRotation3D ConvertQuaternionToAxisAngle(Quaternion q)
         {
            // Only W > 1 is guarded. A quaternion that is not normalized but has W ≤ 1 still
            // yields a wrong angle and axis.
            if (q.W > 1)
               {
               q.Normalize(); // if w>1 acos and sqrt will produce errors, this cant happen if quaternion is normalised
            }
            Double angle = 2 * Math.Acos(q.W);
            Double s = Math.Sqrt(1 - q.W * q.W);
            Double x, y, z;
            // Near a zero angle the axis is arbitrary, so the raw components are used to avoid
            // dividing by about zero.
            if (s < 0.001)
               {
               x = q.X;
               y = q.Y;
               z = q.Z;
            }
            else
               {
               x = q.X / s;
               y = q.Y / s;
               z = q.Z / s;
               }
            return new AxisAngleRotation3D(new Vector3D(x, y, z), ConvertRadiansToDegrees(angle));
         }

      /// <summary>
      /// Converts Rotation quaternion to euleras
      /// </summary>
      /// <param name="q"></param>
      /// <returns></returns>
         public static Vector3D ConvertQuaternionToEuler(Quaternion q)
       {
       var eres = new Vector3D();
       eres.X = Math.Atan2(2 * q.Y * q.W - (2 * q.X * q.Z), 1 - (2 * Math.Pow(q.Y, 2)) - (2 * Math.Pow(q.Z, 2)));
       eres.Z = Math.Asin(2 * q.X * q.Y + 2 * q.Z * q.W);
       eres.Y = Math.Atan2(2 * q.X * q.W - 2 * q.Y * q.Z, 1 - 2 * Math.Pow(q.X, 2) - 2 * Math.Pow(q.Z, 2));
       // Near the poles (attitude within about 3.6 degrees of ±90) heading absorbs bank, and the
       // attitude is set outright, since rounding can take the Asin argument past ±1.
       if (q.X * q.Y + q.Z * q.W > 0.499)
          {
          eres.X = 2 * Math.Atan2(q.X, q.W);
          eres.Y = 0;
          eres.Z = Math.PI / 2;
       }
       else if (q.X * q.Y + q.Z * q.W < -0.499)
          {
          eres.X = (float) (-2*Math.Atan2(q.X, q.W));
          eres.Y = 0;
          eres.Z = -Math.PI / 2;
       }

        // X and Y are swapped on output to match the (x, y, z) order expected by EulerShow and the
        // other converters.
        var eulerResult = new Vector3D(eres.Y, eres.X, eres.Z);
       // Every conversion writes the angles to the console, including each EulerShow(Quaternion)
       // call.
       Console.WriteLine(EulerShow(eulerResult));

        return eulerResult;
    }

      /// <summary>
      /// Converts rotation quaterinion to Matrix 
      /// </summary>
      /// <param name="q"></param>
      /// <returns></returns>
         public static Matrix3D ConvertQuaternionToMatrix(Quaternion q)
       {
         double sqW = q.W*q.W;
         double sqX = q.X*q.X;
         double sqY = q.Y*q.Y;
         double sqZ = q.Z*q.Z;

         var ret = new Matrix3D();
         // Dividing by the squared norm makes the matrix correct for a quaternion that is not
         // normalized.
         Double s = 1.0/(sqX + sqY + sqZ + sqW);
         ret.M11 = (sqX - sqY - sqZ + sqW)*s;
         ret.M22 = (-sqX + sqY - sqZ + sqW)*s;
         ret.M33 = (-sqX - sqY + sqZ + sqW)*s;

         double tmp1 = q.X*q.Y;
         double tmp2 = q.Z*q.W;
         ret.M21 = 2.0*(tmp1 + tmp2)*s;
         ret.M12 = 2.0*(tmp1 - tmp2)*s;

         tmp1 = q.X*q.Z;
         tmp2 = q.Y*q.W;
         ret.M31 = 2.0*(tmp1 - tmp2)*s;
         ret.M13 = 2.0*(tmp1 + tmp2)*s;

         tmp1 = q.Y*q.Z;
         tmp2 = q.X*q.W;
         ret.M32 = 2.0*(tmp1 + tmp2)*s;
         ret.M23 = 2.0*(tmp1 - tmp2)*s;
       return ret;
       }
      #endregion
      }
  }
