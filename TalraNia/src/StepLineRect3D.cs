/*
 * Turns each step of a line into a pair of vertices forming a ribbon, and joins each pair to the
 * one before it with two triangles. Create must run for an index before Update, which only
 * overwrites positions index*2 and index*2+1. The ribbon's width depends on how far along the line
 * the step sits.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TalraNia
{
    public class StepLineRect3D : StepLineBase3D
    {
        #region コンストラクタ

        public StepLineRect3D() { Init(); }

        public void SetEqualTo(StepLineBase3D step)
        {
            Point = step.Point;
        }

        /// <summary>
        /// Visible is not copied, so the clone starts hidden, because its constructor runs Init.
        /// </summary>
        public override object Clone()
        {
            return new StepLineRect3D
            {
                Parent = Parent,
                Point = Point,
            };
        }

        #endregion
        #region リソース成形

        protected override void Init()
        {
            Point = new Point3D(0, 0, 0);
            Visible = false;
        }

        internal override void Create(int index, Point3DCollection positions, Int32Collection indices, PointCollection texture)
        {
            positions.Add(Point);
            positions.Add(Point);

            // The first step has no earlier pair to join. For index 3, i is 6 and the triangles
            // are (4,5,7) and (7,6,4).
            if (index > 0)
            {
                var i = index * 2;
                indices.Add(i - 2); indices.Add(i - 1); indices.Add(i + 1);
                indices.Add(i + 1); indices.Add(i); indices.Add(i - 2);
            }

            texture.Add(new Point(0, 0));
            texture.Add(new Point(1, 1));
        }

        internal override void Update(int index, Point3DCollection positions)
        {
            var node = _parent.CurrentNode;
            Point3D pa, pb;

            if (!Visible)
            {
                // A hidden step collapses both vertices onto the previous step's point, which
                // gives the ribbon zero width there.
                if (node.Previous != null) Point = node.Previous.Value.Point;
                pa = pb = Point;
            }
            else
            {
                // Width peaks mid-line: with EffectiveLength 10, index 2 and index 8 both give
                // 0.2, and index 5 gives 0.5. The double cast avoids integer division.
                double lengthView = (double)index / _parent.EffectiveLength;
                double view;
                if (lengthView <= 0.5)
                {
                    view = lengthView * 1.0;
                }
                else
                {
                    view = (1 - lengthView) * 1.0;
                }

                // End steps take their direction from their single neighbour; inner steps use next
                // minus previous.
                if (index == 0)
                {
                    Easy3D.GetPointExtend(Point, node.Next.Value.Point - Point, Parent.DirectionView, view, out pa, out pb);
                }
                else if (index == Parent.Length - 1)
                {
                    Easy3D.GetPointExtend(Point, node.Previous.Value.Point - Point, Parent.DirectionView, view, out pa, out pb);
                }
                else
                {
                    Easy3D.GetPointExtend(Point, node.Next.Value.Point - node.Previous.Value.Point, Parent.DirectionView, view, out pa, out pb);
                }
            }

            var start = index * 2;
            positions[start] = pa;
            positions[start + 1] = pb;
        }
        #endregion
    }
}
