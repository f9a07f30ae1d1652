/*
 * Particle managers own one MeshGeometry3D holding a triangle per particle. A manager clones its
 * prototype particle Length times, lets each clone append its vertices to the mesh, and on Update
 * has every particle rewrite its own vertices in place. Line3DModel keeps its steps in a linked
 * list: new steps enter at the head, the tail is dropped, and a marker tracks how much of the list
 * is visible. Funtain3DModel keeps a list and drives its particles through a STOP, PLAY or
 * one-shot IMPULSE state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TalraNia
{
    public abstract class ParticleManagerBase : Primitive3D
    {
        public Vector3D DirectionView;
        protected MeshGeometry3D geometry;
        /// <summary>
        /// Number of particles; InitParticles and Update both iterate exactly this many.
        /// </summary>
        internal int Length = 100;
        protected ParticleBase ParticleInit = null;

        public ParticleManagerBase(int length, ParticleBase particle)
        {
            Length = length;
            ParticleInit = particle;
            // This runs the prototype's Parent setter after the derived field initialisers such as
            // kSpeed but before the derived constructor body, so no derived list or mesh exists
            // yet.
            ParticleInit.Parent = this;
        }
        
        protected abstract void CreateModel();
        protected abstract void InitParticles();
        public abstract void Update();

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

        }
    }

    /// <summary>
    /// Consente la disposizione delle particelle in linea, con distacco controllato (standard clear quando sorpassa l'ultimo valore).
    /// </summary>
    public class Line3DModel : ParticleManagerBase
    {
        /// <summary>
        /// Steps ordered newest first; the count stays at Length because each add drops the tail.
        /// </summary>
        LinkedList<StepLineBase3D> Particles;
        internal LinkedListNode<StepLineBase3D> CurrentNode;
        /// <summary>
        /// Marks the last step counted as visible; the nodes after it toward the tail are the
        /// hidden ones.
        /// </summary>
        internal LinkedListNode<StepLineBase3D> LastEffectiveNode;
        internal int EffectiveLength;

        public Line3DModel(int length, StepLineBase3D particle)
            : base(length, particle)
        {
            // Created after the base constructor and before InitParticles, which fills it.
            Particles = new LinkedList<StepLineBase3D>();
            

            CreateModel();
            InitParticles();
        }

        protected override void CreateModel()
        {
            GeometryModel3D gm = new GeometryModel3D();
            geometry = new MeshGeometry3D();
            gm.Geometry = geometry;

            ImageSource flare2ImageSource = new BitmapImage(new Uri("resources/img/linear.png", UriKind.Relative));
            ImageBrush flare2Brush = new ImageBrush(flare2ImageSource);



            Material diffuseMaterialBrighter = new DiffuseMaterial(flare2Brush);           
            gm.Material = diffuseMaterialBrighter;
            this.Content = gm;
            
        }
        protected override void InitParticles()
        {
            Point3DCollection positions = new Point3DCollection();
            Int32Collection indices = new Int32Collection();
            PointCollection texture = new PointCollection();

            for (int i = 0; i < Length; i++)
            {
                // Each clone writes its triangle at slot i, so list order and mesh slots start out
                // aligned.
                StepLineBase3D p = (StepLineBase3D)ParticleInit.Clone();
                this.Particles.AddLast(p);
                p.Create(i, positions, indices, texture);                
            }
            geometry.Positions = positions;
            geometry.TriangleIndices = indices;
            geometry.TextureCoordinates = texture;

            LastEffectiveNode = Particles.First;
            EffectiveLength = 0;
        }
        public override void Update()
        {
            // Walks exactly Length nodes from the head, passing each node its current position in
            // the list as its slot index.
            CurrentNode = Particles.First;
            for (int i = 0; i < Length; i++)
            {
                CurrentNode.Value.Update(i, geometry.Positions);
                CurrentNode = CurrentNode.Next;
            }
        }

        public void addParticle(StepLineBase3D step)
        {
            // When the marker is the tail about to be removed it steps back; otherwise
            // EffectiveLength grows. With Length 3, three adds from empty leave EffectiveLength 2
            // and the marker on the tail.
            if (LastEffectiveNode == Particles.Last)
                LastEffectiveNode = LastEffectiveNode.Previous;
            else EffectiveLength++;
            
            Particles.RemoveLast();
            Particles.AddFirst(step);
            // The added step gets no Create call, so it writes into the mesh slot of whatever
            // position it holds in the list.
            step.Parent = this;
            step.Visible = true;
        }
        public void addPoint(Point3D p3d)
        {
            StepLineBase3D p = (StepLineBase3D)ParticleInit.Clone();
            p.Point = p3d;
            addParticle(p);
        }
        public void clear()
        {
            // Resets the marker to the head and hides every node behind it.
            LastEffectiveNode = Particles.First;
            EffectiveLength = 0;
            updatePositionOfInvisiblePoint(); 
        }
        public void removeLast()
        {
            // Hides the marker's step, then moves the marker one node toward the head; at the head
            // the marker stays put and the count is not reduced.
            this.LastEffectiveNode.Value.Visible = false;
            if (this.LastEffectiveNode.Previous != null)
            {
                this.LastEffectiveNode = this.LastEffectiveNode.Previous;
                EffectiveLength--;
            }
        }


        void updatePositionOfInvisiblePoint()
        {
            // Hides the nodes from the tail back to the marker, not including the marker.
            for (LinkedListNode<StepLineBase3D> it = Particles.Last; it != LastEffectiveNode; it = it.Previous)
                it.Value.Visible = false;
        }
    }

    
	public class Funtain3DModel : ParticleManagerBase
	{
        /// <summary>
        /// IMPULSE fires a single burst: Update treats it as PLAY for one tick and then switches to
        /// STOP.
        /// </summary>
        public enum STATE { STOP, PLAY, IMPULSE }

        public STATE State;

		/// <summary>
		/// BornPosition is read at creation and at each respawn, Gravity on every tick, and kSpeed
		/// only when a particle draws its launch velocity.
		/// </summary>
		public Point3D BornPosition = new Point3D(0, 0, 0);
        public Vector3D Gravity = new Vector3D(0, -0.15, 0);
        public double kSpeed = 0.3;
			
		List<ParticleBase> particles;


        public Funtain3DModel(int length, ParticleBase particle)
            : base(length, particle)
		{
			this.particles = new List<ParticleBase>();
            
            CreateModel();
            InitParticles();	
		}

        protected override void CreateModel()
        {
            GeometryModel3D gm = new GeometryModel3D();
            geometry = new MeshGeometry3D();
            gm.Geometry = geometry;

            ImageSource flare2ImageSource = new BitmapImage(new Uri("resources/img/lucetta.png", UriKind.Relative));
            ImageBrush flare2Brush = new ImageBrush(flare2ImageSource);
            Material diffuseMaterialBrighter = new DiffuseMaterial(flare2Brush);
            gm.Material = diffuseMaterialBrighter;
            this.Visual3DModel = gm;
        }
        protected override void InitParticles()
        {
            Point3DCollection positions = new Point3DCollection();
            Int32Collection indices = new Int32Collection();
            PointCollection texture = new PointCollection();

            for (int i = 0; i < this.Length; i++)
            {
                ParticleBase p = (ParticleBase)ParticleInit.Clone();
                particles.Add(p);
                p.Create(i, positions, indices, texture);                
            }
            geometry.Positions = positions;
            geometry.TriangleIndices = indices;
            geometry.TextureCoordinates = texture;
        }
        public override void Update()
        {
            // During the impulse tick idle particles see PLAY and start moving. Once State becomes
            // STOP, each of them runs to the end of its life once and then parks at BornPosition.
            bool impulse = State == STATE.IMPULSE;

            if (impulse) State = STATE.PLAY;
            // Particle i owns mesh slots 3i to 3i+2, matching the order used by InitParticles.
            for (int i = 0; i < this.Length; i++)
            {
                ParticleBase p = particles[i];
                p.Update(i, geometry.Positions);
            }
            if (impulse) State = STATE.STOP;
        }
	}
}
