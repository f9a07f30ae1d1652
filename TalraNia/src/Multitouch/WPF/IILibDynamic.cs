using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using System.IO;


namespace TalraNia.Multitouch.WPF
{
    /// <summary>
    /// This class permits to load a GeometryModel3D from a xaml file.
    /// </summary>
    public class Loader3DModel : ModelVisual3D
    {
        /// <summary>
        /// Every change of Source reloads the model through OnChangeSource.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(Loader3DModel), new UIPropertyMetadata(null, new PropertyChangedCallback(OnChangeSource)));

        /// <summary>
        /// Path to a xaml file that contains a GeometryModel3D
        /// </summary>
        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }            
        }

        /// <summary>
        /// Event invoked when the Source property is changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnChangeSource(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Loader3DModel m_l3m = (Loader3DModel)d;

            m_l3m.UpdateModel();
        }

        /// <summary>
        /// Constructor of the class
        /// </summary>
        public Loader3DModel()
        {
        }

        /// <summary>
        /// Update the current Visual3D with the model from xaml file in Source property
        /// </summary>
        protected void UpdateModel()
        {
            string fileName = string.Empty;

            // Only relative URIs are loaded. They are resolved against the process working
            // directory, so the result depends on where the program was started from.
            if (Source != null)
            {
                if (!Source.IsAbsoluteUri)
                {
                    fileName = System.Environment.CurrentDirectory + @"\" + Source.OriginalString;
                }
            }

            // A null or absolute Source leaves the current model in place.
            if (!string.IsNullOrEmpty(fileName))
            {
                Visual3DModel = IIUtilWPF.LoadGeometryModel3dFromXaml(fileName);
            }
        }
    }

    /// <summary>
    /// This class permits to draw a line from one point to another with the given spessore
    /// </summary>
    public class Line3DModel : ModelVisual3D
    {
        double _Spessore = 0.1;
        /// <summary>
        /// The spessore of the line
        /// </summary>
        public double Spessore
        {
            get { return _Spessore; }
            // Each setter rebuilds the mesh at once; setting several values in a row rebuilds it
            // several times.
            set { _Spessore = value; UpdateModel(); }
        }

        Point3D _PointA;
        /// <summary>
        /// First point of the line
        /// </summary>
        public Point3D PointA
        {
            get { return _PointA; }
            set { _PointA = value; UpdateModel(); }
        }

        Point3D _PointB;
        /// <summary>
        /// Second point of the line
        /// </summary>
        public Point3D PointB
        {
            get { return _PointB; }
            set { _PointB = value;  UpdateModel(); }
        }

        /// <summary>
        /// The vector from PointA to PointB
        /// </summary>
        public Vector3D Vector
        {
            get { return PointB - PointA; }
            // PointB's setter already rebuilds the mesh, so this path rebuilds it twice.
            set { PointB = value + PointA;  UpdateModel(); }
        }

        /// <summary>
        /// Constructor of the class
        /// </summary>
        public Line3DModel()
        {
            // The mesh must exist before any setter runs, because UpdateModel writes into its
            // positions instead of creating it.
            InitModel();
        }

        /// <summary>
        /// Initialize the model
        /// </summary>
        protected void InitModel()
        {
            Point3D[] points = CreatePoints(PointA, PointB, Spessore);

            GeometryModel3D m_geometry = new GeometryModel3D
            {
                Geometry = new MeshGeometry3D
                {
                    Positions = { points[0], points[1], points[2], points[3], points[4], points[5] },
                    TriangleIndices = { 0, 1, 2, 3, 4, 5 },
                },
                Material = new DiffuseMaterial(new SolidColorBrush(Colors.Red))
            };
            // A back material keeps the flat triangles visible from both sides.
            m_geometry.BackMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Red));
            Visual3DModel = m_geometry;
        }

        /// <summary>
        /// Update the model
        /// </summary>
        protected void UpdateModel()
        {
            Point3D[] points = CreatePoints(PointA, PointB, Spessore);

            // The cast assumes Visual3DModel is still the GeometryModel3D built by InitModel.
            MeshGeometry3D m_mesh = (MeshGeometry3D)((GeometryModel3D)this.Visual3DModel).Geometry;
            
            m_mesh.Positions[0] = points[0];
            m_mesh.Positions[1] = points[1];
            m_mesh.Positions[2] = points[2];
            m_mesh.Positions[3] = points[3];
            m_mesh.Positions[4] = points[4];
            m_mesh.Positions[5] = points[5];
        }

        /// <summary>
        /// A static utility function to create 6 point for creating a line
        /// </summary>
        /// <param name="pointA">The first point of the line</param>
        /// <param name="pointB">The second point of the line</param>
        /// <param name="spessore">The spessore of the line</param>
        /// <returns>The POints to geenrate the mesh</returns>
        public static Point3D[] CreatePoints(Point3D pointA, Point3D pointB, double spessore)
        {
            // Points are first built along +Y from the origin with length |B−A|, then rotated onto
            // B−A and moved to A. Example: A=(0,0,0), B=(3,0,0) gives length 3, axis Y×X=(0,0,−3)
            // and an angle of 90°, so (0,3,0) lands on (3,0,0).
            Vector3D vt = pointB - pointA;
            double lenline = vt.Length;

            Point3D[] points = new Point3D[6];

            points[0] = new Point3D(spessore, 0.0, 0.0);
            points[1] = new Point3D(-spessore, 0.0, 0.0);
            points[2] = new Point3D(0.0, lenline, 0.0);

            points[3] = new Point3D(0.0, lenline, spessore);
            points[4] = new Point3D(0.0, lenline, -spessore);
            points[5] = new Point3D(0.0, 0.0, 0.0);

            Vector3D vecLine = new Vector3D(0.0, lenline, 0.0);

            Vector3D vtOrtho = Vector3D.CrossProduct(vecLine, vt);
            // When B−A is parallel to +Y the cross product is zero; the X axis is used instead so
            // the quaternion still has an axis. With a 0° angle nothing turns, and with 180° the
            // line is flipped about X.
            if (vtOrtho == new Vector3D(0, 0, 0))
            {
                vtOrtho = new Vector3D(1, 0, 0);
            }
            double ang = Vector3D.AngleBetween(vecLine, vt);

            /// Calcolo Matrice di trasformazione
            Quaternion rot = new Quaternion(vtOrtho, ang);
            Matrix3D rotate = new Matrix3D();

            // The rotation is applied first, then the translation, so the line pivots around its
            // own start before being moved to PointA.
            rotate.RotateAt(rot, new Point3D(0.0, 0.0, 0.0));
            rotate.Translate(new Vector3D(pointA.X, pointA.Y, pointA.Z));

            rotate.Transform(points);

            return points;
        }
    }
}
