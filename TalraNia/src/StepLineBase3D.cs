/*
 * Holds the state every line step shares: a point, a visibility flag, and a parent typed as
 * Line3DModel.
 */
using System.Windows.Media.Media3D;

namespace TalraNia
{
    public abstract class StepLineBase3D : ParticleBase
    {
        public Point3D Point = new Point3D();
        public bool Visible = false;

        protected Line3DModel _parent;
        internal override ParticleManagerBase Parent { get { return _parent; } set { _parent = (Line3DModel)value; } }
    }
}
