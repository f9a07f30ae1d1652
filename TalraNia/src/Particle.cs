/*
 * Particles write their own triangle into a shared mesh. A manager calls Create once per particle
 * to append three vertices, three indices and three texture points for slot index, then calls
 * Update each tick to move those vertices in place. The fountain particle takes its life, size and
 * launch velocity from random ranges when it is attached to a Funtain3DModel. It slows and shrinks
 * linearly over its life, adds the manager's gravity each tick, and respawns at the birth position
 * when its life runs out.
 */
using System;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Media;
using TalraNia.util;

namespace TalraNia
{
    public abstract class ParticleBase : ICloneable
    {
        /// <summary>
        /// Assigning a manager is what prepares a particle; subclasses use the setter to read the
        /// manager's settings.
        /// </summary>
        internal virtual ParticleManagerBase Parent { get; set; }

        public abstract object Clone();

        protected abstract void Init();

        /// <summary>
        /// Vertices for slot index occupy positions index*3 to index*3+2, so particles must be
        /// created in index order.
        /// </summary>
        internal abstract void Create(int index, Point3DCollection positions, Int32Collection indices, PointCollection texture);

        internal abstract void Update(int index, Point3DCollection positions);
    }

    /// <summary>
    /// Contiene un singola particella che si muove in base ad angolo velocità e distacco specificato.
    /// </summary>
    public class ParticleFuntain : ParticleBase
    {
        public IntegerRange LifeStartRange = new IntegerRange(100, 500);
        public DoubleRange SizeStartRange = new DoubleRange(1, 5);

        public DoubleRange DirectionForceStartRange = new DoubleRange(.1, 1);
        public IntegerRange DirectionAngleStartRange = new IntegerRange(0, 359);        
                
        /// <summary>
        /// The triangle's three corners relative to BornPosition.
        /// </summary>
        Vector3DCollection Geometry;
        
        Vector3D VelocityStart = new Vector3D();
        Vector3D VelocityStep;
        Vector3D VelocityCount;

        int LifeStart;
        int LifeCount;
        
        double SizeStart;
        double SizeStep; 
        
        bool isEnabled = false;

        Funtain3DModel _parent;
        internal override ParticleManagerBase Parent { 
            get { return _parent; } 
            set { 
                // Only a Funtain3DModel is accepted; any other manager fails this cast.
                this._parent = (Funtain3DModel) value;

                // Zero values count as unset. A clone, built with none of them, therefore draws
                // new random values, while values passed to the constructor are kept.
                if (LifeStart == 0)
                    this.LifeStart  = LifeStartRange.random();

                if (SizeStart == 0)
                    this.SizeStart  = SizeStartRange.random();

                if (VelocityStart.Length == 0f)
                {
                    // The launch direction lies in the XY plane: angle 90 with force 1 and kSpeed
                    // 0.3 gives about (0,0.3,0).
                    double angle = Easy3D.ConvertDegreesToRadians(DirectionAngleStartRange.random());         
                    double force = DirectionForceStartRange.random();

                    double x = (force * Math.Cos(angle));
                    double y = (force * Math.Sin(angle));
                    this.VelocityStart = new Vector3D(x * _parent.kSpeed, y * _parent.kSpeed, 0f);                    
                }

                // The steps depend on the chosen life, size and velocity, so they are computed
                // only after those are set.
                this.ConstructorInit();
                this.Init();
            } 
        }

        public ParticleFuntain(Vector3D velocity, int life, double size)
        {
            this.LifeStart = life;
            this.VelocityStart = velocity;
            this.SizeStart = size;
            this.ConstructorInit();
            
            this.Init();
        }

        public ParticleFuntain()
        {
            
        }

        private void ConstructorInit()
        {
            // Velocity and size both fall linearly to zero over the life; for example, life 100
            // and size 5 give a SizeStep of 0.05 per tick.
            this.VelocityStep = this.VelocityStart / LifeStart;
            this.SizeStep = this.SizeStart / LifeStart;

            this.Geometry = new Vector3DCollection(3);
            // A right triangle with both legs SizeStart long and its right angle at the origin.
            this.Geometry.Add(new Vector3D(0, 0, 0));//0 
            this.Geometry.Add(new Vector3D(this.SizeStart, 0, 0));//1            
            this.Geometry.Add(new Vector3D(0, this.SizeStart, 0));//2         
        }

        public override object Clone()
        {
            // Copies only the ranges, and setting Parent in the initializer then draws fresh
            // random values for the copy.
            return new ParticleFuntain
                        {
                            SizeStartRange = this.SizeStartRange,
                            LifeStartRange = this.LifeStartRange,
                            DirectionForceStartRange = this.DirectionForceStartRange,
                            DirectionAngleStartRange = this.DirectionAngleStartRange,
                            Parent = this.Parent
                        };
        }

        protected override void Init()
        {
            LifeCount = LifeStart;
            VelocityCount = VelocityStart;

            // When the particle shrinks, the corners are rebuilt at full size so a respawn starts
            // large again.
            if (SizeStep > 0)
            {
                Geometry[0] = new Vector3D(0, 0, 0);                    
                Geometry[1] = new Vector3D(SizeStart, 0, 0);
                Geometry[2] = new Vector3D(0, SizeStart, 0);
            }
        }

        internal override void Create(int index, Point3DCollection positions, Int32Collection indices, PointCollection texture)
        {
            // Every particle starts at the manager's BornPosition, with the same texture
            // coordinates for each corner.
            positions.Add(_parent.BornPosition + Geometry[0]);
            positions.Add(_parent.BornPosition + Geometry[1]);
            positions.Add(_parent.BornPosition + Geometry[2]);

            indices.Add(index * 3 + 0);
            indices.Add(index * 3 + 1);
            indices.Add(index * 3 + 2);

            texture.Add(new Point(0, 1));
            texture.Add(new Point(0, 0));
            texture.Add(new Point(1, 1));
        }

        internal override void Update(int index, Point3DCollection positions)
        {
            // A particle starts moving on the first tick its manager is in PLAY, and until then it
            // stays parked.
            if (isEnabled == false && _parent.State == Funtain3DModel.STATE.PLAY)
            {
                isEnabled = true;
            }

            if (isEnabled == false) return;

            LifeCount--;
            // Gravity is added to the velocity afresh each tick rather than accumulated, so it
            // gives a constant drift and the fall speed does not grow.
            VelocityCount -= VelocityStep;
            Vector3D finalVelocity = VelocityCount + _parent.Gravity;

            // At the end of its life the corners return to BornPosition at full size. In STOP the
            // particle is disabled there and waits for the next PLAY; otherwise it moves again
            // from the next tick.
            if (LifeCount <= 0)
            {
                this.Init();
                positions[index * 3] = this._parent.BornPosition + Geometry[0];
                positions[index * 3 + 1] = this._parent.BornPosition + Geometry[1];
                positions[index * 3 + 2] = this._parent.BornPosition + Geometry[2];

                if (_parent.State == Funtain3DModel.STATE.STOP)
                {
                    isEnabled = false;
                    return;
                }
            }
            else
            {
                int i = index * 3;
                // Corners 1 and 2 move toward corner 0 by SizeStep each tick before the shared
                // movement, so with size 5 and life 100 the legs are 2.5 long after 50 ticks.
                if (SizeStep > 0)
                {
                    //C'e` bisogno di controlli e update della grandezza della particella.
                    Point3D v1 = positions[i + 1];
                    Point3D v2 = positions[i + 2];

                    v1.Offset(-SizeStep, 0, 0);
                    v2.Offset(0, -SizeStep, 0);

                    positions[i] = positions[i] + finalVelocity;
                    positions[i + 1] = v1 + finalVelocity;
                    positions[i + 2] = v2 + finalVelocity;
                }
                else
                {
                    //Nessun controllo della grandezza della particella.
                    positions[i] = positions[i] + finalVelocity;
                    positions[i + 1] = positions[i + 1] + finalVelocity;
                    positions[i + 2] = positions[i + 2] + finalVelocity;
                }
            }
        }
    }
}
