/*
 * Defines three ModelVisual3D shapes whose geometry follows a Rect3D Bounds. Cube3DModel puts each
 * of six faces in its own GeometryModel3D inside a Model3DGroup, so every face can carry its own
 * material. Rect3DModel packs the same six faces into one mesh with one material, and Panel3DModel
 * is a single quad. Each constructor builds its mesh once from the default Bounds. Later changes
 * to Bounds, Size or Location only rewrite vertex positions in place, so the corner order used
 * when building must match the order used when updating.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Media3D;

namespace TalraNia.Multitouch.WPF
{
	/// <summary>
	/// Child i of the Model3DGroup is face i in the order InitModel adds them. MaterialFace0 to
	/// MaterialFace5 reach those children by that index.
	/// </summary>
	public class Cube3DModel : ModelVisual3D
	{
        /// <summary>
        /// Returns the eight corners of rect: indices 0 to 3 use x + sx and indices 4 to 7 use x,
        /// with y and z following the table. With the default bounds, corner 0 is (1, 1, 1) and
        /// corner 7 is (0, 0, 0). Rect3DModel reuses this table, so both classes share these
        /// indices.
        /// </summary>
        public static Point3D[] CreateCubePoints(Rect3D rect)
        {
            double x = rect.X;
            double y = rect.Y;
            double z = rect.Z;
            double sx = rect.SizeX;
            double sy = rect.SizeY;
            double sz = rect.SizeZ;

            return new Point3D[] {
                new Point3D(x + sx, y + sy, z + sz),
                new Point3D(x + sx, y + sy, z     ),
                new Point3D(x + sx, y     , z + sz),
                new Point3D(x + sx, y     , z     ),
                new Point3D(x     , y + sy, z     ),
                new Point3D(x     , y + sy, z + sz),
                new Point3D(x     , y     , z + sz),
                new Point3D(x     , y     , z     )};
        }

        /// <summary>
        /// Holds the model group while the cube is hidden; IsVisible is true exactly when this is
        /// null.
        /// </summary>
        Model3D tmpModel;

        #region Properties

        #region Visual Materials

        /// <summary>
        /// Each setter replaces only that face's material; the constructor gives every face its own
        /// red DiffuseMaterial.
        /// </summary>
        public Material MaterialFace0
        {
            get { return ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[0]).Material; }
            set { ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[0]).Material = value; }
        }

        public Material MaterialFace1
        {
            get { return ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[1]).Material; }
            set { ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[1]).Material = value; }
        }

        public Material MaterialFace2
        {
            get { return ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[2]).Material; }
            set { ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[2]).Material = value; }
        }

        public Material MaterialFace3
        {
            get { return ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[3]).Material; }
            set { ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[3]).Material = value; }
        }

        public Material MaterialFace4
        {
            get { return ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[4]).Material; }
            set { ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[4]).Material = value; }
        }

        public Material MaterialFace5
        {
            get { return ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[5]).Material; }
            set { ((GeometryModel3D)((Model3DGroup)Visual3DModel).Children[5]).Material = value; }
        }

        #endregion

		#region Bounds

		private Rect3D _Bounds = new Rect3D(new Point3D(0,0,0), new Size3D(1, 1, 1));

		public Rect3D Bounds
		{
            get { return _Bounds; }
			set
			{
				_Bounds = value;

                UpdateModel(value);
			}
		}

        /// <summary>
        /// Size and Location both assign through the Bounds setter, so the geometry follows.
        /// Setting Size keeps the current Location as the minimum corner: Location (2, 0, 0) with
        /// Size (3, 3, 3) spans x from 2 to 5.
        /// </summary>
        public Size3D Size
        {
            get { return Bounds.Size; }
            set
            {
                Bounds = new Rect3D(Bounds.Location, value);
            }
        }

        public Point3D Location
        {
            get { return Bounds.Location; }
            set
            {
                Bounds = new Rect3D(value, Bounds.Size);
            }
        }

		#endregion

		#region IsVisible

		public bool IsVisible
		{
			get { return tmpModel == null; }
			set
			{
				// Without this early return, hiding twice would copy the already null
				// Visual3DModel into tmpModel and lose the group.
				if(IsVisible == value)
					return;

				if(!value)
				{
					tmpModel = Visual3DModel;
					Visual3DModel = null;
				}
				else
				{
					Visual3DModel = tmpModel;
					tmpModel = null;
				}
			}
		}

		#endregion

		#endregion

		public Cube3DModel()
		{
			InitModel();
		}

		#region InitModel

		protected void InitModel()
		{
            // Field initializers run before the constructor body, so this reads the default unit
            // box at the origin.
            Point3D[] edges = CreateCubePoints(Bounds);

			Model3DGroup group = new Model3DGroup();

			//front 
            group.Children.Add(CreateFace(edges[3], edges[2], edges[6], edges[7]));

			//top
            group.Children.Add(CreateFace(edges[3], edges[1], edges[0], edges[2]));

			//right
            group.Children.Add(CreateFace(edges[1], edges[4], edges[5], edges[0]));

			//back
            group.Children.Add(CreateFace(edges[7], edges[6], edges[5], edges[4]));

			//left 
            group.Children.Add(CreateFace(edges[2], edges[0], edges[5], edges[6]));

			//bottom
            group.Children.Add(CreateFace(edges[1], edges[3], edges[7], edges[4]));

            Visual3DModel = group;
		}

		/// <summary>
		/// Builds one quad as triangles (0, 1, 2) and (0, 2, 3), so p0 to p3 must go around the
		/// face in order. All four vertices share the one normal computed from the first three
		/// corners, which gives the face flat shading. Texture coordinates map p0 to (0, 0), p1 to
		/// (0, 1), p2 to (1, 1) and p3 to (1, 0).
		/// </summary>
		protected Model3D CreateFace(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
		{
            MeshGeometry3D mesh = new MeshGeometry3D();

			//Add vertices
			mesh.Positions.Add(p0);
			mesh.Positions.Add(p1);
			mesh.Positions.Add(p2);
			mesh.Positions.Add(p3);

			// Create triangles for 1 side of the square
			// Triangle 1
			mesh.TriangleIndices.Add(0);
			mesh.TriangleIndices.Add(1);
			mesh.TriangleIndices.Add(2);

			// Triangle 2
			mesh.TriangleIndices.Add(0);
			mesh.TriangleIndices.Add(2);
			mesh.TriangleIndices.Add(3);

			// Calculate the normals
            Vector3D normal = Easy3D.CalculateNormal(p0, p1, p2);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);

			//Texture coords
			mesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
			mesh.TextureCoordinates.Add(new System.Windows.Point(0, 1));
			mesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
			mesh.TextureCoordinates.Add(new System.Windows.Point(1, 0));

			//Create the DiffusematerialMaterial
            Material material = new DiffuseMaterial(new SolidColorBrush(Colors.Red));

            return new GeometryModel3D(mesh, material);
		}


		#endregion


        protected void UpdateModel(Rect3D bounds)
        {
            // Expects Visual3DModel to be the group from InitModel with its six children in the
            // same order. Each UpdateFace call repeats the corner indices InitModel used for that
            // child.
            Model3DGroup group = (Model3DGroup)Visual3DModel;

            Point3D[] edges = CreateCubePoints(bounds);

            //front 
            UpdateFace(edges[3], edges[2], edges[6], edges[7], group.Children[0]);
                
            //top
            UpdateFace(edges[3], edges[1], edges[0], edges[2], group.Children[1]);
                
            //right
            UpdateFace(edges[1], edges[4], edges[5], edges[0], group.Children[2]);
                
            //back
            UpdateFace(edges[7], edges[6], edges[5], edges[4], group.Children[3]);
                
            //left 
            UpdateFace(edges[2], edges[0], edges[5], edges[6], group.Children[4]);
                
            //bottom
            UpdateFace(edges[1], edges[3], edges[7], edges[4], group.Children[5]);
        }

        /// <summary>
        /// Only the four positions change; triangle indices, normals and texture coordinates keep
        /// the values CreateFace gave them.
        /// </summary>
        protected void UpdateFace(Point3D p0, Point3D p1, Point3D p2, Point3D p3, Model3D model)
        {
            MeshGeometry3D mesh = (MeshGeometry3D)((GeometryModel3D)model).Geometry;

            //Add vertices
            mesh.Positions[0] = p0;
            mesh.Positions[1] = p1;
            mesh.Positions[2] = p2;
            mesh.Positions[3] = p3;
        }
	}

	/// <summary>
	/// A single flat quad in one GeometryModel3D. BackMaterial lets the side of the triangles
	/// facing away be drawn with a material of its own.
	/// </summary>
	public class Panel3DModel : ModelVisual3D
	{
        #region Properties

        #region Material

        public Material Material
        {
            get { return ((GeometryModel3D)Visual3DModel).Material; }
            set { ((GeometryModel3D)Visual3DModel).Material = value; }
        }

        public Material BackMaterial
        {
            get { return ((GeometryModel3D)Visual3DModel).BackMaterial; }
            set { ((GeometryModel3D)Visual3DModel).BackMaterial = value; }
        }

        #endregion

        #region Bounds

        /// <summary>
        /// A Z size of 0 fits the fact that UpdateModel ignores size.Z and lays the quad in the
        /// plane z = Location.Z.
        /// </summary>
        private Rect3D _Bounds = new Rect3D(new Point3D(0, 0, 0), new Size3D(1, 1, 0));

        public Rect3D Bounds
        {
            get { return _Bounds; }
            set
            {
                // UpdateModel reads only its argument and the current mesh, so updating before
                // storing gives the same geometry as the other order.
                UpdateModel(value);

                _Bounds = value;
            }
        }

        public Size3D Size
        {
            get { return Bounds.Size; }
            set
            {
                Bounds = new Rect3D(Bounds.Location, value);
            }
        }

        public Point3D Location
        {
            get { return Bounds.Location; }
            set
            {
                Bounds = new Rect3D(value, Bounds.Size);
            }
        }

        #endregion

        #endregion

        public Panel3DModel()
		{
			InitModel();
		}


		protected void InitModel()
		{
            MeshGeometry3D mesh = new MeshGeometry3D();

            //Add vertices
            mesh.Positions.Add(new Point3D(0, 0, 0));
            // Four placeholder vertices make indices 0 to 3 valid for UpdateModel to overwrite. It
            // runs before the normal is computed, so the normal comes from the real corners rather
            // than four equal points. It gets the positions collection directly because
            // Visual3DModel is not assigned until the end.
            mesh.Positions.Add(new Point3D(0, 0, 0));
            mesh.Positions.Add(new Point3D(0, 0, 0));
            mesh.Positions.Add(new Point3D(0, 0, 0));

            UpdateModel(Bounds, mesh.Positions);

            // Create triangles for 1 side of the square
            // Triangle 1
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(2);

            // Triangle 2
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(3);

            // Calculate the normal
            Vector3D normal = Easy3D.CalculateNormal(mesh.Positions[0], mesh.Positions[1], mesh.Positions[2]);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);

            //Texture coords
            mesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            mesh.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            mesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            mesh.TextureCoordinates.Add(new System.Windows.Point(1, 0));

			Visual3DModel = new GeometryModel3D(mesh, new DiffuseMaterial());
		}

        protected void UpdateModel(Rect3D bounds)
        {
            UpdateModel(bounds, ((MeshGeometry3D)((GeometryModel3D)Visual3DModel).Geometry).Positions);
        }

        /// <summary>
        /// Walks the corners with Offset on a local copy of location; Point3D is a struct, so
        /// Bounds is untouched. With location (0, 0, 0) and size (1, 1, 0), it writes (0, 1, 0),
        /// (0, 0, 0), (1, 0, 0) and (1, 1, 0), going counter-clockwise as seen from +Z.
        /// </summary>
        protected void UpdateModel(Rect3D bounds, Point3DCollection positions)
        {
            Size3D size = bounds.Size;
            Point3D location = bounds.Location;

            //Add vertices
            location.Offset(0, size.Y, 0);
            positions[0] = location;

            location.Offset(0, -size.Y, 0);
            positions[1] = location;

            location.Offset(size.X, 0, 0);
            positions[2] = location;

            location.Offset(0, size.Y, 0);
            positions[3] = location;
        }
	}

    /// <summary>
    /// Builds the same box as Cube3DModel but as one mesh with one material, so faces can't be
    /// coloured separately. Each face still has its own four vertices, so its normal and texture
    /// coordinates stay apart from its neighbours.
    /// </summary>
    public class Rect3DModel : ModelVisual3D
    {
        #region Properties

        #region Material

        public Material Material
        {
            get { return ((GeometryModel3D)Visual3DModel).Material; }
            set { ((GeometryModel3D)Visual3DModel).Material = value; }
        }

        #endregion

        #region Bounds

        private Rect3D _Bounds = new Rect3D(new Point3D(0, 0, 0), new Size3D(1, 1, 1));

        public Rect3D Bounds
        {
            get { return _Bounds; }
            set
            {
                _Bounds = value;

                UpdateModel(value);
            }
        }

        public Size3D Size
        {
            get { return Bounds.Size; }
            set
            {
                Bounds = new Rect3D(Bounds.Location, value);
            }
        }

        public Point3D Location
        {
            get { return Bounds.Location; }
            set
            {
                Bounds = new Rect3D(value, Bounds.Size);
            }
        }

        #endregion

        #endregion

        public Rect3DModel()
        {
            InitModel();
        }

        protected void InitModel()
        {
            Point3D[] edges = Cube3DModel.CreateCubePoints(Bounds);

            MeshGeometry3D mesh = new MeshGeometry3D();

            CreateFace(mesh, edges[3], edges[2], edges[6], edges[7]);

            CreateFace(mesh, edges[3], edges[1], edges[0], edges[2]);

            CreateFace(mesh, edges[1], edges[4], edges[5], edges[0]);

            CreateFace(mesh, edges[7], edges[6], edges[5], edges[4]);

            CreateFace(mesh, edges[2], edges[0], edges[5], edges[6]);

            CreateFace(mesh, edges[1], edges[3], edges[7], edges[4]);

            Visual3DModel = new GeometryModel3D(mesh, new DiffuseMaterial(new SolidColorBrush(Colors.Red)));
        }

        protected void CreateFace(MeshGeometry3D mesh, Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            // n is the index the first new vertex will get, so the k-th face (counting from 0)
            // uses vertices 4k to 4k + 3. The third face, for example, gets triangles (8, 9, 10)
            // and (8, 10, 11).
            int n = mesh.Positions.Count;
            //Add vertices
            mesh.Positions.Add(p0);
            mesh.Positions.Add(p1);
            mesh.Positions.Add(p2);
            mesh.Positions.Add(p3);

            // Create triangles for 1 side of the square
            // Triangle 1
            mesh.TriangleIndices.Add(n);
            mesh.TriangleIndices.Add(n + 1);
            mesh.TriangleIndices.Add(n + 2);

            // Triangle 2
            mesh.TriangleIndices.Add(n);
            mesh.TriangleIndices.Add(n + 2);
            mesh.TriangleIndices.Add(n + 3);

            // Calculate the normals
            Vector3D normal = Easy3D.CalculateNormal(p0, p1, p2);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);
            mesh.Normals.Add(normal);

            //Texture coords
            mesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
            mesh.TextureCoordinates.Add(new System.Windows.Point(0, 1));
            mesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
            mesh.TextureCoordinates.Add(new System.Windows.Point(1, 0));
        }

        protected void UpdateModel(Rect3D bounds)
        {
            MeshGeometry3D mesh = (MeshGeometry3D)((GeometryModel3D)Visual3DModel).Geometry;

            Point3D[] edges = Cube3DModel.CreateCubePoints(bounds);

            // Positions 4k to 4k + 3 belong to the k-th CreateFace call in InitModel and repeat
            // its corner indices. Changing the face order there means changing it here too.
            mesh.Positions[0] = edges[3];
            mesh.Positions[1] = edges[2];
            mesh.Positions[2] = edges[6];
            mesh.Positions[3] = edges[7];

            mesh.Positions[4] = edges[3];
            mesh.Positions[5] = edges[1];
            mesh.Positions[6] = edges[0];
            mesh.Positions[7] = edges[2];

            mesh.Positions[8] = edges[1];
            mesh.Positions[9] = edges[4];
            mesh.Positions[10] = edges[5];
            mesh.Positions[11] = edges[0];

            mesh.Positions[12] = edges[7];
            mesh.Positions[13] = edges[6];
            mesh.Positions[14] = edges[5];
            mesh.Positions[15] = edges[4];

            mesh.Positions[16] = edges[2];
            mesh.Positions[17] = edges[0];
            mesh.Positions[18] = edges[5];
            mesh.Positions[19] = edges[6];

            mesh.Positions[20] = edges[1];
            mesh.Positions[21] = edges[3];
            mesh.Positions[22] = edges[7];
            mesh.Positions[23] = edges[4];
        }
    }
}
