/*
 * Builds one flat rectangle as a four-vertex, two-triangle mesh and keeps its corners in step with
 * a Rect3D bounds value. The constructor builds the mesh once. Later changes to Bounds, Size or
 * Location only rewrite the four vertex positions in that same mesh, leaving indices, normals and
 * texture coordinates as built. The material properties pass straight through to the
 * GeometryModel3D, so they rely on the constructor having set Visual3DModel.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TalraNia
{
    public class Panel3DModel : Primitive3D
    {
        #region プロパティ定義

        // 表面のマテリアル
        public Material Material
        {
            get { return ((GeometryModel3D)Visual3DModel).Material; }
            set { ((GeometryModel3D)Visual3DModel).Material = value; }
        }

        // 裏面のマテリアル
        public Material BackMaterial
        {
            get { return ((GeometryModel3D)Visual3DModel).BackMaterial; }
            set { ((GeometryModel3D)Visual3DModel).BackMaterial = value; }
        }

        // 矩形の範囲
        private Rect3D _Bounds = new Rect3D(new Point3D(0, 0, 0), new Size3D(1, 1, 0));
        public Rect3D Bounds
        {
            get { return _Bounds; }
            set
            {
                // The mesh is rewritten before the field is stored. Size and Location also route
                // through this setter, so changing either moves the vertices.
                UpdateModel(value);
                _Bounds = value;
            }
        }

        // 大きさ
        public Size3D Size { get { return Bounds.Size; } set { Bounds = new Rect3D(Bounds.Location, value); } }

        // 位置
        public Point3D Location { get { return Bounds.Location; } set { Bounds = new Rect3D(value, Bounds.Size); } }

        #endregion
        #region 初期表示

        public Panel3DModel()
        {
            InitModel();
        }

        protected void InitModel()
        {
            var meshGeometry = new MeshGeometry3D();

            // Four placeholder vertices are needed because UpdateModel writes by index and never
            // adds.
            meshGeometry.Positions.Add(new Point3D(0, 0, 0));
            meshGeometry.Positions.Add(new Point3D(0, 0, 0));
            meshGeometry.Positions.Add(new Point3D(0, 0, 0));
            meshGeometry.Positions.Add(new Point3D(0, 0, 0));

            UpdateModel(Bounds, meshGeometry.Positions);

            meshGeometry.TriangleIndices.Add(0);
            meshGeometry.TriangleIndices.Add(1);
            meshGeometry.TriangleIndices.Add(2);
            meshGeometry.TriangleIndices.Add(0);
            meshGeometry.TriangleIndices.Add(2);
            meshGeometry.TriangleIndices.Add(3);

            // The normal comes once from the default bounds and is shared by all four vertices;
            // UpdateModel does not recompute it.
            var normal = Easy3D.CalculateNormal(
                meshGeometry.Positions[0],
                meshGeometry.Positions[1],
                meshGeometry.Positions[2]);

            meshGeometry.Normals.Add(normal);
            meshGeometry.Normals.Add(normal);
            meshGeometry.Normals.Add(normal);
            meshGeometry.Normals.Add(normal);

            // Texture (0,0) lands on vertex 0, the corner with the larger Y, so the image's top
            // edge maps to the upper edge of the rectangle.
            meshGeometry.TextureCoordinates.Add(new Point(0, 0));
            meshGeometry.TextureCoordinates.Add(new Point(0, 1));
            meshGeometry.TextureCoordinates.Add(new Point(1, 1));
            meshGeometry.TextureCoordinates.Add(new Point(1, 0));

            Visual3DModel = new GeometryModel3D(meshGeometry, new DiffuseMaterial());
        }

        protected void UpdateModel(Rect3D bounds)
        {
            UpdateModel(bounds, ((MeshGeometry3D)((GeometryModel3D)Visual3DModel).Geometry).Positions);
        }

        protected void UpdateModel(Rect3D bounds, Point3DCollection positions)
        {
            var size = bounds.Size;
            var loc = bounds.Location;

            // Corners go in the order upper-left, lower-left, lower-right, upper-right in the XY
            // plane, with Z taken from the location and Size.Z unused. For location (1,2,0) and
            // size (3,4,0), the vertices become (1,6,0), (1,2,0), (4,2,0) and (4,6,0).
            loc.Offset(0, size.Y, 0);
            positions[0] = loc;
            loc.Offset(0, -size.Y, 0);
            positions[1] = loc;
            loc.Offset(size.X, 0, 0);
            positions[2] = loc;
            loc.Offset(0, size.Y, 0);
            positions[3] = loc;
        }

        
        #endregion
    }
}
