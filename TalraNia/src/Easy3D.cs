namespace TalraNia {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using Point = System.Windows.Point;
    using System.Windows.Markup;
    using System.Linq;
    using System.IO;
    /// <summary>
    /// Static helpers that convert between axis-angle, Euler, matrix and quaternion rotations.
    /// Euler vectors hold radians as (bank, heading, attitude) in X, Y, Z, and axis-angle results
    /// carry degrees.
    /// </summary>
    public class Easy3D {

        /// <summary>
        /// Get the translation of a Model3D
        /// </summary>
        /// <param name="gm3d">The model to get the translation</param>
        /// <returns>translation vector of gm3d</returns>
        public static Vector3D getTranslation(Model3D gm3d) {
            // A single transform (the default identity too) is read as a group of one.
            Transform3DGroup tg = gm3d.Transform as Transform3DGroup;
            Vector3D translation = new Vector3D(0, 0, 0);
            // Only direct TranslateTransform3D children are summed. Rotations, scales and nested
            // groups are skipped, so the result ignores their effect on position.
            foreach (Transform3D child in tg != null ? tg.Children.ToArray() : new[] { gm3d.Transform }) {
                if (child is TranslateTransform3D) {
                    TranslateTransform3D tralate = (TranslateTransform3D)child;
                    translation += new Vector3D(tralate.OffsetX, tralate.OffsetY, tralate.OffsetZ);
                }
            }
            return translation;
        }

        /// <summary>
        /// Get the translation of a Model3D relative to the origin o another Model3D
        /// </summary>
        /// <param name="gm3d">The model to get the translation</param>
        /// <param name="gm3d2">The model to use as a reference</param>
        /// <returns>translation of gm3d relative to gm3d2</returns>
        public static Vector3D getTranslation(Model3D gm3d, Model3D gm3d2) {
            // Both offsets are measured from each model's own transform, so the difference is in a
            // shared frame only when both models sit under the same parent.
            Vector3D t1 = getTranslation(gm3d);
            Vector3D t2 = getTranslation(gm3d2);
            return t1 - t2;
        }

        /// <summary>
        /// Load a GeometryModel3D from a .xaml file
        /// </summary>
        /// <param name="path">full path of the .xaml file</param>
        /// <returns>the loaded model</returns>
        public static GeometryModel3D LoadGeometryModel3dFromXaml(string path) {
            //files are saved as .xaml files
            using (FileStream gfs = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                //load the viewport
                Viewport3D gv3d = XamlReader.Load(gfs) as Viewport3D;
                //the 3rd child is the ModelVisual
                ModelVisual3D gv = gv3d.Children[2] as ModelVisual3D;
                //the content is the GeometryModel3D
                GeometryModel3D gm3d = gv.Content as GeometryModel3D;
                // The model is returned after the stream closes, which works because
                // XamlReader.Load has already read the whole file. The null-conditional casts mean
                // a file whose third viewport child is not a ModelVisual3D fails earlier with a
                // null reference.
                return gm3d;
            }
        }

        /// <summary>
        /// Calculate the normal of a Triangle
        /// </summary>
        /// <param name="p0">index 0 of triangle vectors</param>
        /// <param name="p1">index 1 of triangle vectors</param>
        /// <param name="p2">index 2 of triangle vectors</param>
        /// <returns>the normal of triangle</returns>
        public static Vector3D CalculateNormal(Point3D p0, Point3D p1, Point3D p2) {
            //calculate a vector from points 0-1
            var v0 = new Vector3D(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z);
            //calculate a second vector from points 1-2
            var v1 = new Vector3D(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            //get the cross of v0 and v1
            return Vector3D.CrossProduct(v0, v1);
        }

        /// <summary>
        /// Moves p sideways by distance, perpendicular to both direction and directionView. If the
        /// two vectors are parallel, the cross product is zero and Normalize yields NaN components.
        /// </summary>
        public static Point3D GetPointExtend(Point3D p, Vector3D direction, Vector3D directionView, double distance) {
            Vector3D v = Vector3D.CrossProduct(direction, directionView);
            v.Normalize();
            v = v * distance;
            return p + v;
        }

        /// <summary>
        /// Same offset applied both ways, giving two points symmetric about p that are 2 * distance
        /// apart.
        /// </summary>
        public static void GetPointExtend(Point3D p, Vector3D direction, Vector3D directionView, double distance, out Point3D p0out, out Point3D p1out) {
            Vector3D v = Vector3D.CrossProduct(direction, directionView);
            v.Normalize();
            v = v * distance;
            p0out = p + v;
            p1out = p - v;
        }

        /// <summary>
        /// Scales only the angle and keeps the axis. Quaternion.Angle is in degrees, so c = 0.5
        /// turns a 90 degree rotation into 45 degrees about the same axis.
        /// </summary>
        public static Quaternion GetQuaternionAngleDot(Quaternion q, double c) {
            return new Quaternion(q.Axis, q.Angle * c);
        }

        //Normalize between 180 and -180 
        public static double NormalizeDegrees(double angle) {
            // The % operator keeps the sign of the dividend, so -540 becomes -180 and 540 becomes
            // 180. Both bounds are inclusive here.
            angle %= 360.0f;
            if (angle > 180.0f)
                return angle - 360.0f;
            if (angle < -180.0f)
                return angle + 360.0f;
            return angle;
        }

        //Normalize between 360 and 0 
        public static double NormalizeDegreesPositive(double angle) {
            // Maps -90 to 270 and 720 to 0. The result lies in [0, 360).
            angle %= 360.0f;
            if (angle < 0f)
                return 360 + angle;
            return angle;
        }

        /// <summary>
        /// Expects radians and prints whole degrees.
        /// </summary>
        public static string EulerShow(Vector3D v3d) {
            v3d = ConvertRadiansToDegrees(v3d);
            return "X:" + Math.Round(v3d.X) + " Y:" + Math.Round(v3d.Y) + " Z:" + Math.Round(v3d.Z);
        }


        public static string EulerShow(Quaternion q) {
            return EulerShow(ConvertQuaternionToEuler(q));
        }

        public static double ConvertDegreesToRadians(double degrees) {
            return (Math.PI / 180) * degrees;
        }

        public static Vector3D ConvertRadiansToDegrees(Vector3D v3d) {
            v3d.X = Easy3D.ConvertRadiansToDegrees(v3d.X);
            v3d.Y = Easy3D.ConvertRadiansToDegrees(v3d.Y);
            v3d.Z = Easy3D.ConvertRadiansToDegrees(v3d.Z);
            return v3d;
        }

        public static double ConvertRadiansToDegrees(double radians) {
            return (180 / Math.PI) * radians;
        }

        public static Vector3D ConvertDegreesToRadians(Vector3D v3d) {
            v3d.X = Easy3D.ConvertDegreesToRadians(v3d.X);
            v3d.Y = Easy3D.ConvertDegreesToRadians(v3d.Y);
            v3d.Z = Easy3D.ConvertDegreesToRadians(v3d.Z);
            return v3d;
        }

        /// <summary>
        /// Builds a pure rotation matrix from q, so v is rotated about the origin without any
        /// translation.
        /// </summary>
        public static Vector3D RotateVector(Vector3D v, Quaternion q) {
            Matrix3D m3d = new Matrix3D();
            m3d.Rotate(q);
            return m3d.Transform(v);
        }

        /// <summary>
        /// Expects a unit axis, because the axis is scaled by sin(angle/2) without normalising. The
        /// name w holds the sine until newW takes the cosine.
        /// </summary>
        public static Quaternion ConvertAxisAngleToQuaternion(AxisAngleRotation3D aar3d) {
            double angle = Easy3D.ConvertDegreesToRadians(aar3d.Angle);
            double w = Math.Sin(angle / 2);
            double x = aar3d.Axis.X * w;
            double y = aar3d.Axis.Y * w;
            double z = aar3d.Axis.Z * w;
            double newW = Math.Cos(angle / 2);
            return new Quaternion(x, y, z, newW);
        }

        /// <summary>
        /// Rodrigues rotation matrix for a unit axis. The off-diagonal pairs differ only in the
        /// sign of the axis * sin term; for example, axis (0,0,1) at 90 degrees gives M21 = 1 and
        /// M12 = -1.
        /// </summary>
        public static Matrix3D ConvertAxisAngleToMatrix(AxisAngleRotation3D aar3d) {
            double angle = Easy3D.ConvertDegreesToRadians(aar3d.Angle);

            Matrix3D m3d = new Matrix3D();
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            double t = 1.0 - c;

            m3d.M11 = c + aar3d.Axis.X * aar3d.Axis.X * t;
            m3d.M22 = c + aar3d.Axis.Y * aar3d.Axis.Y * t;
            m3d.M33 = c + aar3d.Axis.Z * aar3d.Axis.Z * t;


            double tmp1 = aar3d.Axis.X * aar3d.Axis.Y * t;
            double tmp2 = aar3d.Axis.Z * s;
            m3d.M21 = tmp1 + tmp2;
            m3d.M12 = tmp1 - tmp2;
            tmp1 = aar3d.Axis.X * aar3d.Axis.Z * t;
            tmp2 = aar3d.Axis.Y * s;
            m3d.M31 = tmp1 - tmp2;
            m3d.M13 = tmp1 + tmp2;
            tmp1 = aar3d.Axis.Y * aar3d.Axis.Z * t;
            tmp2 = aar3d.Axis.X * s;
            m3d.M32 = tmp1 + tmp2;
            m3d.M23 = tmp1 - tmp2;

            return m3d;
        }

        /// <summary>
        /// Instance method, unlike the other converters. Vector components are (bank, heading,
        /// attitude) in radians.
        /// </summary>
        public Vector3D ConvertAxisAngleToEuler(AxisAngleRotation3D aar3d) {
            double angle = Easy3D.ConvertDegreesToRadians(aar3d.Angle);


            double x = aar3d.Axis.X;
            double y = aar3d.Axis.Y;
            double z = aar3d.Axis.Z;
            double s = Math.Sin(angle);
            double c = Math.Cos(angle);
            double t = 1 - c;
            double heading, attitude, bank;
            // The 0.998 threshold means attitude is within about 3.6 degrees of +90. Heading and
            // bank are then not separable, so bank is fixed at 0.
            if ((x * y * t + z * s) > 0.998) { // north pole singularity detected
                heading = 2 * Math.Atan2(x * Math.Sin(angle / 2), Math.Cos(angle / 2));
                attitude = Math.PI / 2;
                bank = 0;

            } else if ((x * y * t + z * s) < -0.998) { // south pole singularity detected
                heading = -2 * Math.Atan2(x * Math.Sin(angle / 2), Math.Cos(angle / 2));
                attitude = -Math.PI / 2;
                bank = 0;

            } else {
                heading = Math.Atan2(y * s - x * z * t, 1 - (y * y + z * z) * t);
                attitude = Math.Asin(x * y * t + z * s);
                bank = Math.Atan2(x * s - y * z * t, 1 - (x * x + z * z) * t);
            }

            return new Vector3D(bank, heading, attitude);
        }

        /// <summary>
        /// Half angles are used because quaternion components are built from sin and cos of
        /// angle/2. Input is radians as (bank, heading, attitude).
        /// </summary>
        public static Quaternion ConvertEulerToQuaternion(Vector3D v3d) {
            double eX = v3d.X / 2;
            double eY = v3d.Y / 2;
            double eZ = v3d.Z / 2;
            double cY = Math.Cos(eY);
            double sY = Math.Sin(eY);
            double cZ = Math.Cos(eZ);
            double sZ = Math.Sin(eZ);
            double cX = Math.Cos(eX);
            double sX = Math.Sin(eX);
            double c1 = cY * cZ;
            double c2 = sY * sZ;
            double w = c1 * cX - c2 * sX;
            double x = c1 * sX + c2 * cX;
            double y = sY * cZ * cX + cY * sZ * sX;
            double z = cY * sZ * cX - sY * cZ * sX;
            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Builds the matrix from the full angles, as (bank, heading, attitude) in radians.
        /// </summary>
        public static Matrix3D ConvertEulerToMatrix(Vector3D v3d) {
            double eX = v3d.X;
            double eY = v3d.Y;
            double eZ = v3d.Z;
            Matrix3D m3d = new Matrix3D();

            double cosHeading = Math.Cos(eY);
            double sinHeading = Math.Sin(eY);
            double cosAttitude = Math.Cos(eZ);
            double sinAttitude = Math.Sin(eZ);
            double cosBank = Math.Cos(eX);
            double sinBank = Math.Sin(eX);


            m3d.M11 = cosHeading * cosAttitude;
            m3d.M12 = sinHeading * sinBank - cosHeading * sinAttitude * cosBank;
            m3d.M13 = cosHeading * sinAttitude * sinBank + sinHeading * cosBank;
            m3d.M21 = sinAttitude;
            m3d.M22 = cosAttitude * cosBank;
            m3d.M23 = -cosAttitude * sinBank;
            m3d.M31 = -sinHeading * cosAttitude;
            m3d.M32 = sinHeading * sinAttitude * cosBank + cosHeading * sinBank;
            m3d.M33 = -sinHeading * sinAttitude * sinBank + cosHeading * cosBank;

            return m3d;
        }

        /// <summary>
        /// Builds the same quaternion as ConvertEulerToQuaternion and then reads axis and angle
        /// from it. The returned angle is in degrees.
        /// </summary>
        public static AxisAngleRotation3D ConvertEulerToAxisAngle(Vector3D v3d) {
            double eX = v3d.X / 2;
            double eY = v3d.Y / 2;
            double eZ = v3d.Z / 2;


            double cosHeading = Math.Cos(eY);
            double sinHeading = Math.Sin(eY);
            double cosAttitude = Math.Cos(eZ);
            double sinAttitude = Math.Sin(eZ);
            double cosBank = Math.Cos(eX);
            double sinBank = Math.Sin(eX);

            //return AxisAngleRotation3D
            double c1 = cosHeading * cosAttitude;
            double c2 = sinHeading * sinAttitude;
            double w = c1 * cosBank - c2 * sinBank;
            double x = c1 * sinBank + c2 * cosBank;
            double y = sinHeading * cosAttitude * cosBank + cosHeading * sinAttitude * sinBank;
            double z = cosHeading * sinAttitude * cosBank - sinHeading * cosAttitude * sinBank;

            double angle = 2 * Math.Acos(w);
            double norm = x * x + y * y + z * z;

            // For a near-zero vector part the rotation is close to identity and the axis is
            // undefined, so X is used as the axis.
            if (norm < 0.001) {
                x = 1;
                y = z = 0;
            } else {
                norm = Math.Sqrt(norm);
                x /= norm;
                y /= norm;
                z /= norm;
            }

            return new AxisAngleRotation3D(new Vector3D(x, y, z), Easy3D.ConvertRadiansToDegrees(angle));
        }

        public static Vector3D ConvertMatrixToEuler(Matrix3D m3d) {
            double heading, attitude, bank;
            // Near a pole heading absorbs bank; every path returns (bank, heading, attitude).
            if (m3d.M21 > 0.998) { // singularity at north pole
                heading = Math.Atan2(m3d.M13, m3d.M33);
                attitude = Math.PI / 2;
                bank = 0;
                return new Vector3D(bank, heading, attitude);
            }

            if (m3d.M21 < -0.998) { // singularity at south pole
                heading = Math.Atan2(m3d.M13, m3d.M33);
                attitude = -Math.PI / 2;
                bank = 0;
                return new Vector3D(bank, heading, attitude);
            }


            heading = Math.Atan2(-m3d.M31, m3d.M11);
            bank = Math.Atan2(-m3d.M23, m3d.M22);
            attitude = Math.Asin(m3d.M21);
            return new Vector3D(bank, heading, attitude);
        }

        /// <summary>
        /// Only logs a non-rotation matrix to the console and then converts it anyway.
        /// </summary>
        public static AxisAngleRotation3D ConvertMatrixToAxisAngle(Matrix3D m3d) {
            double angle, x, y, z; // variables for result
            double epsilon = 0.01; // margin to allow for rounding errors
            double epsilon2 = 0.1; // margin to distinguish between 0 and 180 degrees
            if (!IsRotationMatrix(m3d)) {
                Console.WriteLine("not valid rotation matrix");
            }

            // A symmetric matrix means the angle is either 0 or 180 degrees. Both cases make the
            // antisymmetric parts used below vanish, so they must be handled first.
            if ((Math.Abs(m3d.M12 - m3d.M21) < epsilon)
              && (Math.Abs(m3d.M13 - m3d.M31) < epsilon)
              && (Math.Abs(m3d.M23 - m3d.M32) < epsilon)) {
                // singularity found
                // first check for identity matrix which must have +1 for all terms
                //  in leading diagonaland zero in other terms
                if ((Math.Abs(m3d.M12 + m3d.M21) < epsilon2)
                  && (Math.Abs(m3d.M13 + m3d.M31) < epsilon2)
                  && (Math.Abs(m3d.M23 + m3d.M32) < epsilon2)
                  && (Math.Abs(m3d.M11 + m3d.M22 + m3d.M33 - 3) < epsilon2)) {
                    // this singularity is identity matrix so angle = 0
                    return new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);     // zero angle, arbitrary axis
                }
                // otherwise this singularity is angle = 180
                angle = Math.PI;
                // At 180 degrees the diagonal gives the squared axis components, for example xx =
                // (M11 + 1) / 2 = x². The largest of them is used to divide, which avoids dividing
                // by a tiny value.
                double xx = (m3d.M11 + 1) / 2;
                double yy = (m3d.M22 + 1) / 2;
                double zz = (m3d.M33 + 1) / 2;
                double xy = (m3d.M12 + m3d.M21) / 4;
                double xz = (m3d.M13 + m3d.M31) / 4;
                double yz = (m3d.M23 + m3d.M32) / 4;
                if ((xx > yy) && (xx > zz)) { // m3d.M[0][0] is the largest diagonal term
                    if (xx < epsilon) {
                        x = 0;
                        y = 0.7071;
                        z = 0.7071;
                    } else {
                        x = Math.Sqrt(xx);
                        y = xy / x;
                        z = xz / x;
                    }
                } else if (yy > zz) { // m3d.M[1][1] is the largest diagonal term
                    if (yy < epsilon) {
                        x = 0.7071;
                        y = 0;
                        z = 0.7071;
                    } else {
                        y = Math.Sqrt(yy);
                        x = xy / y;
                        z = yz / y;
                    }
                } else {     // m3d.M[2][2] is the largest diagonal term so base result on this
                    if (zz < epsilon) {
                        x = 0.7071;
                        y = 0.7071;
                        z = 0;
                    } else {
                        z = Math.Sqrt(zz);
                        x = xz / z;
                        y = yz / z;
                    }
                }
                return new AxisAngleRotation3D(new Vector3D(x, y, z), Easy3D.ConvertRadiansToDegrees(angle)); // return 180 deg rotation
            }
            // as we have reached here there are no singularities so we can handle normally
            double s = Math.Sqrt((m3d.M32 - m3d.M23) * (m3d.M32 - m3d.M23)
              + (m3d.M13 - m3d.M31) * (m3d.M13 - m3d.M31)
              + (m3d.M21 - m3d.M12) * (m3d.M21 - m3d.M12)); // used to normalise
            // Guards the division below. When s is replaced by 1, the axis is left unnormalised.
            if (Math.Abs(s) < 0.001) s = 1;
            // prevent divide by zero, should not happen if matrix is orthogonal and should be
            // caught by singularity test above, but I've left it in just in case
            angle = Math.Acos((m3d.M11 + m3d.M22 + m3d.M33 - 1) / 2);
            x = (m3d.M32 - m3d.M23) / s;
            y = (m3d.M13 - m3d.M31) / s;
            z = (m3d.M21 - m3d.M12) / s;

            return new AxisAngleRotation3D(new Vector3D(x, y, z), Easy3D.ConvertRadiansToDegrees(angle));
        }

        public static Quaternion ConvertMatrixToQuaternion(Matrix3D m3d) {
            // Defined only when the trace is above -1. Near 180 degrees w goes to 0 (NaN when the
            // trace rounds below -1), so those matrices take the fallback.
            double w = Math.Sqrt(1.0 + m3d.M11 + m3d.M22 + m3d.M33) / 2.0;
            double w4 = (4.0 * w);
            if (w4 > 0.001) {
                double x = (m3d.M32 - m3d.M23) / w4;
                double y = (m3d.M13 - m3d.M31) / w4;
                double z = (m3d.M21 - m3d.M12) / w4;

                return new Quaternion(x, y, z, w);
            }
            // A half turn (or within 0.03 degrees of one): the differences above vanish, so the
            // axis is read from the diagonal, as ConvertMatrixToAxisAngle does at 180 degrees.
            return ConvertAxisAngleToQuaternion(ConvertMatrixToAxisAngle(m3d));
        }

        /// <summary>
        /// Checks that rows are orthonormal within 0.01 and that the determinant is +1, which
        /// rejects reflections.
        /// </summary>
        public static bool IsRotationMatrix(Matrix3D m3d) {
            double epsilon = 0.01; // margin to allow for rounding errors

            if (Math.Abs(m3d.M11 * m3d.M21 + m3d.M12 * m3d.M22 + m3d.M13 * m3d.M23) > epsilon) return false;
            if (Math.Abs(m3d.M11 * m3d.M31 + m3d.M12 * m3d.M32 + m3d.M13 * m3d.M33) > epsilon) return false;
            if (Math.Abs(m3d.M21 * m3d.M31 + m3d.M22 * m3d.M32 + m3d.M23 * m3d.M33) > epsilon) return false;
            if (Math.Abs(m3d.M11 * m3d.M11 + m3d.M12 * m3d.M12 + m3d.M13 * m3d.M13 - 1) > epsilon) return false;
            if (Math.Abs(m3d.M21 * m3d.M21 + m3d.M22 * m3d.M22 + m3d.M23 * m3d.M23 - 1) > epsilon) return false;
            if (Math.Abs(m3d.M31 * m3d.M31 + m3d.M32 * m3d.M32 + m3d.M33 * m3d.M33 - 1) > epsilon) return false;

            return (Math.Abs(m3d.Determinant - 1) < epsilon); // should equal 1 if pure rotation matrix
        }

        public static AxisAngleRotation3D ConvertQuaternionToAxisAngle(Quaternion q) {

            // Normalises only when W exceeds 1, so Acos stays defined. A quaternion that is not
            // unit but has W <= 1 passes through unchanged.
            if (q.W > 1)
                q.Normalize();

            double angle = 2 * Math.Acos(q.W);
            double s = Math.Sqrt(1 - q.W * q.W);

            double x, y, z;
            // A near-zero sine means an angle near 0, so any axis works. The raw components are
            // kept instead of dividing by about 0.
            if (s < 0.001) {
                x = q.X;
                y = q.Y;
                z = q.Z;
            } else {
                x = q.X / s;
                y = q.Y / s;
                z = q.Z / s;
            }

            return new AxisAngleRotation3D(new Vector3D(x, y, z), Easy3D.ConvertRadiansToDegrees(angle));
        }

        public static Vector3D ConvertQuaternionToEuler(Quaternion q) {
            double heading, attitude, bank;
            double x = q.X;
            double y = q.Y;
            double z = q.Z;
            double w = q.W;
            double test = x * y + z * w;
            // A test value of 0.499 (of a 0.5 maximum) marks attitude near ±90 degrees, where
            // heading absorbs bank.
            if (test > 0.499) { // singularity at north pole
                heading = 2 * Math.Atan2(q.X, q.W);
                attitude = Math.PI / 2;
                bank = 0;
                return new Vector3D(bank, heading, attitude);
            }
            if (test < -0.499) { // singularity at south pole
                heading = -2 * Math.Atan2(q.X, q.W);
                attitude = -Math.PI / 2;
                bank = 0;
                return new Vector3D(bank, heading, attitude);
            }
            double sqx = q.X * q.X;
            double sqy = q.Y * q.Y;
            double sqz = q.Z * q.Z;
            heading = Math.Atan2(2 * q.Y * q.W - 2 * q.X * q.Z, 1 - 2 * sqy - 2 * sqz);
            attitude = Math.Asin(2 * test);
            bank = Math.Atan2(2 * q.X * q.W - 2 * q.Y * q.Z, 1 - 2 * sqx - 2 * sqz);
            return new Vector3D(bank, heading, attitude);
        }

        public static Matrix3D ConvertQuaternionToMatrix(Quaternion q) {

            double sqW = q.W * q.W;
            double sqX = q.X * q.X;
            double sqY = q.Y * q.Y;
            double sqZ = q.Z * q.Z;

            Matrix3D m3d = new Matrix3D();
            // invs (inverse square length) is only required if quaternion is not already normalised
            double invs = 1 / (sqX + sqY + sqZ + sqW);
            m3d.M11 = (sqX - sqY - sqZ + sqW) * invs; // since sqW + sqX + sqY + sqZ =1/invs*invs
            m3d.M22 = (-sqX + sqY - sqZ + sqW) * invs;
            m3d.M33 = (-sqX - sqY + sqZ + sqW) * invs;


            double tmp1 = q.X * q.Y;
            double tmp2 = q.Z * q.W;

            m3d.M21 = 2.0 * (tmp1 + tmp2) * invs;
            m3d.M12 = 2.0 * (tmp1 - tmp2) * invs;

            tmp1 = q.X * q.Z;
            tmp2 = q.Y * q.W;
            m3d.M31 = 2.0 * (tmp1 - tmp2) * invs;
            m3d.M13 = 2.0 * (tmp1 + tmp2) * invs;
            tmp1 = q.Y * q.Z;
            tmp2 = q.X * q.W;

            m3d.M32 = 2.0 * (tmp1 + tmp2) * invs;
            m3d.M23 = 2.0 * (tmp1 - tmp2) * invs;


            return m3d;
        }

    }
}
