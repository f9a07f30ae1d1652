/*
 * Turns each step of a line into one vertex of a triangle strip, pushing consecutive vertices to
 * opposite sides of the line so the strip has width. Create adds the vertex, the triangle and the
 * texture coordinate for an index. Update later overwrites positions[index] using the current
 * node's neighbours.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TalraNia
{
    public class StepLineTriangle3D : StepLineBase3D
    {
        #region コンストラクタ
        public StepLineTriangle3D() { Init(); }

        public override object Clone()
        {
            return new StepLineTriangle3D
            {
                Parent = Parent,
                Point = Point,
            };
        }
        #endregion
        #region リソース作成
        
        protected override void Init()
        {
            Point = new Point3D(0, 0, 0);
        }

        internal override void Create(int index, Point3DCollection positions, Int32Collection indices, PointCollection texture)
        {
            positions.Add(Point);

            // Triangles start at index 3. Odd indices reverse their order so every triangle in the
            // strip keeps the same winding.
            if (index > 2)
            {
                if (index % 2 == 0)
                {
                    indices.Add(index - 2); indices.Add(index - 1); indices.Add(index);
                }
                else
                {
                    indices.Add(index); indices.Add(index - 1); indices.Add(index - 2);
                }
            }

            // Texture coordinates repeat every four vertices.
            switch (index % 4)
            {
                case 0: texture.Add(new Point(0, 1)); break;
                case 1: texture.Add(new Point(0, 0)); break;
                case 2: texture.Add(new Point(1, 1)); break;
                case 3: texture.Add(new Point(1, 0)); break;
            }
        }

        internal override void Update(int index, Point3DCollection positions)
        {
            var d = 1.0;
            // Even indices extend by +1 and odd indices by -1 along the side direction, which
            // alternates the strip's two edges.
            d = (index % 2 == 0) ? d : -d;
            var node = ((Line3DModel)Parent).CurrentNode;

            Point3D extend;
            // Every index except Parent.Length - 1 takes its direction toward the next node; that
            // last one looks back to the previous node.
            if (index == 0)
            {
                extend = Easy3D.GetPointExtend(
                    Point, node.Next.Value.Point - Point,
                    Parent.DirectionView, d);
            }
            else if (index == Parent.Length - 1)
            {
                extend = Easy3D.GetPointExtend(
                    Point, node.Previous.Value.Point - Point,
                    Parent.DirectionView, d);
            }
            else
            {
                extend = Easy3D.GetPointExtend(
                    Point, node.Next.Value.Point - Point,
                    Parent.DirectionView, d);
            }
            positions[index] = extend;
        }
        #endregion
    }
}
