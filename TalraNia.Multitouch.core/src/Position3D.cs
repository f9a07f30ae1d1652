/*
 * Holds a 3D placement in two forms and converts between them lazily: separate location, rotation
 * and scale components, and a single Matrix3D. Writing a component marks the matrix stale, and
 * writing the matrix marks the components stale. Reading the stale form rebuilds it through
 * ToMatrix or ValidatePosition. The setters never leave both forms stale at once, and SetEqual,
 * GetDuplicate and Marge copy or combine positions according to which form is current. Center is
 * the pivot for scaling and rotation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace TalraNia.Multitouch.core
{
    public class Position3D : ICloneable
    {
        /// <summary>
        /// The components are out of date and must be read back from _Matrix.
        /// </summary>
        bool IsInvalidatePosition;
        /// <summary>
        /// _Matrix is out of date and must be rebuilt from the components.
        /// </summary>
        bool IsInvalidateMatrix;
        private Point3D _Location = new Point3D(0, 0, 0);
        private Quaternion _Rotation = Quaternion.Identity;
        private Double _ScaleX = 1;
        private Double _ScaleY = 1;
        private Double _ScaleZ = 1;
        private Matrix3D _Matrix = Matrix3D.Identity;
        /// <summary>
        /// Pivot for scale and rotation in ToMatrix. Null means the origin.
        /// </summary>
        public Point3D? Center;

        public Point3D Location
        {
            get
            {
                // Refreshes only the location from the matrix offsets. The flag stays set, so
                // rotation and scale are still rebuilt on their next read.
                if (IsInvalidatePosition)
                {
                    _Location.X = _Matrix.OffsetX;
                    _Location.Y = _Matrix.OffsetY;
                    _Location.Z = _Matrix.OffsetZ;
                }

                return _Location;
            }
            set
            {
                // The location is written into both forms, so neither flag changes. The offsets
                // move by the change of location, so the pivot terms of a scale or rotation about
                // Center stay in them.
                Vector3D delta = value - Location;
                _Location = value;

                _Matrix.OffsetX += delta.X;
                _Matrix.OffsetY += delta.Y;
                _Matrix.OffsetZ += delta.Z;
            }
        }

        /// <summary>
        /// Location shifted by Center. The setter subtracts Center, so with Center (1,1,0), setting
        /// LocationCenter to (5,5,0) stores a Location of (4,4,0).
        /// </summary>
        public Point3D LocationCenter
        {
            get
            {
                Point3D res = Location;
                if (Center != null)
                {
                    Point3D c = Center.Value;
                    res.Offset(c.X, c.Y, c.Z);
                }
                return res;
            }
            set
            {
                Point3D res = value;
                if (Center != null)
                {
                    Point3D c = Center.Value;
                    res.Offset(-c.X, -c.Y, -c.Z);
                }
                Location = res;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                ValidatePosition();

                return _Rotation;
            }
            set
            {
                // Before the matrix becomes the stale form, the components are refreshed from it,
                // so the parts not being set keep the matrix's values. The scale setters follow
                // the same order.
                if (!IsInvalidateMatrix) ValidatePosition();
                IsInvalidateMatrix = true;

                _Rotation = value;
            }
        }

        public double ScaleX
        {
            get
            {
                ValidatePosition();

                return _ScaleX;
            }
            set
            {
                if (!IsInvalidateMatrix) ValidatePosition();
                IsInvalidateMatrix = true;

                _ScaleX = value;
            }
        }

        public double ScaleY
        {
            get
            {
                ValidatePosition();

                return _ScaleY;
            }
            set
            {
                if (!IsInvalidateMatrix) ValidatePosition();
                IsInvalidateMatrix = true;

                _ScaleY = value;
            }
        }

        public double ScaleZ
        {
            get
            {
                ValidatePosition();

                return _ScaleZ;
            }
            set
            {
                if (!IsInvalidateMatrix) ValidatePosition();
                IsInvalidateMatrix = true;

                _ScaleZ = value;
            }
        }
        public double Scale
        {
            // Reports the largest axis: 1, 2 and 0.5 give 2. Setting it makes the scale uniform.
            get { return Math.Max(Math.Max(ScaleX, ScaleY), ScaleZ); }
            set { ScaleX = ScaleY = ScaleZ = value; }
        }
        public Vector3D ScaleV
        {
            get { return new Vector3D(ScaleX, ScaleY, ScaleZ); }
            set { ScaleX = value.X; ScaleY = value.Y; ScaleZ = value.Z; }
        }

        public Matrix3D Matrix
        {
            get
            {
                // The matrix is rebuilt with translation, scale and rotation all included.
                if (IsInvalidateMatrix)
                {
                    _Matrix = ToMatrix(false, false, false);
                    IsInvalidateMatrix = false;
                }

                return _Matrix;
            }
            // A matrix written here becomes the authority, and the components are decomposed from
            // it on their next read.
            set
            {
                _Matrix = value;
                IsInvalidatePosition = true;
                IsInvalidateMatrix = false;
            }
        }

        /// <summary>
        /// Decomposes the matrix: translation comes from the offsets, scale from
        /// Easy3D.GetScaleFromMatrix, and rotation from Euler angles computed with that scale and
        /// then converted to a quaternion.
        /// </summary>
        private void ValidatePosition()
        {
            if (!IsInvalidatePosition) return;

            Matrix3D t = _Matrix;

            _Location = new Point3D(t.OffsetX, t.OffsetY, t.OffsetZ);

            Vector3D scaleV = Easy3D.GetScaleFromMatrix(t);
            _ScaleX = scaleV.X;
            _ScaleY = scaleV.Y;
            _ScaleZ = scaleV.Z;

            Vector3D rotationV = Easy3D.ConvertMatrixToEuler(t, scaleV);
            _Rotation = Easy3D.ConvertEulerToQuaternion(rotationV);

            IsInvalidatePosition = false;
        }

        /// <summary>
        /// Appends the scale and then the rotation, both about Center or the origin, and then the
        /// translation, so points are scaled, rotated, then moved. With Center (1,0,0), a 180° turn
        /// about Z and no translation, the origin maps to (2,0,0). Each flag leaves its step out.
        /// </summary>
        public Matrix3D ToMatrix(bool ignoreTranslation, bool ignoreScale, bool ignoreRotation)
        {
            Matrix3D res = new Matrix3D();

            if (!ignoreScale) res.ScaleAt(new Vector3D(ScaleX, ScaleY, ScaleZ), Center ?? new Point3D(0, 0, 0));
            if (!ignoreRotation) res.RotateAt(Rotation, Center ?? new Point3D(0, 0, 0));
            if (!ignoreTranslation)
            {
                res.Translate(new Vector3D(Location.X, Location.Y, Location.Z));
            }

            return res;
        }

        /// <summary>
        /// Copies the flags and Center, and copies only the forms that are current in pos; the
        /// stale form's fields keep their old values. Returns this so calls can be chained.
        /// </summary>
        public Position3D SetEqual(Position3D pos)
        {
            IsInvalidateMatrix = pos.IsInvalidateMatrix;
            IsInvalidatePosition = pos.IsInvalidatePosition;
            Center = pos.Center;

            if (!IsInvalidatePosition)
            {
                _Location = pos._Location;
                _Rotation = pos._Rotation;
                _ScaleX = pos._ScaleX;
                _ScaleY = pos._ScaleY;
                _ScaleZ = pos._ScaleZ;
            }

            if (!IsInvalidateMatrix)
            {
                _Matrix = pos._Matrix;
            }

            return this;
        }

        public Position3D GetDuplicate()
        {
            return new Position3D().SetEqual(this);
        }

        public Position3D Marge(Position3D position)
        {
            Position3D res = new Position3D();
            // Combined pivot: the midpoint when both centers exist and differ, so (0,0,0) and
            // (2,4,0) give (1,2,0). Otherwise it is the shared center or the only one, or the
            // origin when neither has a center.
            if (Center != null && position.Center != null)
            {
                if (Center != position.Center)
                {
                    Vector3D center = position.Center.Value - Center.Value;
                    center.X /= 2;
                    center.Y /= 2;
                    center.Z /= 2;
                    res.Center = center + Center.Value;
                }
                else
                {
                    res.Center = Center;
                }
            }
            else if (Center == null && position.Center == null)
            {
                res.Center = new Point3D(0, 0, 0);
            }
            else if (Center != null)
            {
                res.Center = Center;
            }
            else if (position.Center != null)
            {
                res.Center = position.Center;
            }

            // When both have current components, locations add, rotations multiply as this *
            // position, and scales multiply per axis, so 2 and 3 give 6. Otherwise the two
            // matrices are multiplied.
            if (IsInvalidatePosition == false && position.IsInvalidatePosition == false)
            {
                res.Location = new Point3D(Location.X + position.Location.X, Location.Y + position.Location.Y, Location.Z + position.Location.Z);
                res.Rotation = Rotation * position.Rotation;
                res.ScaleX = ScaleX * position.ScaleX;
                res.ScaleY = ScaleY * position.ScaleY;
                res.ScaleZ = ScaleZ * position.ScaleZ;
            }
            else
            {
                res.Matrix = Matrix * position.Matrix;
            }
            return res;
        }

        public object Clone()
        {
            return GetDuplicate();
        }


        /// <summary>
        /// Reports the location, the rotation as Euler angles from Easy3D.ConvertQuaternionToEuler,
        /// and the scale on each axis.
        /// </summary>
        public override string ToString()
        {
            var rotationV = Easy3D.ConvertQuaternionToEuler(Rotation);
            return string.Format("L({0};{1};{2}) R({3};{4};{5}) S({6};{7};{8})", Location.X, Location.Y, Location.Z, rotationV.X, rotationV.Y, rotationV.Z, ScaleX, ScaleY, ScaleZ);
        }
    }
}
