/*
 * Places an avatar inside a parent grid: the avatar's position is the tab's initial position
 * composed with a grid matrix, optionally keeping the initial rotation and clamping scale.
 * Replacing PositionInit, or a property change on it, raises ChangePositionInit. GotoAnimation
 * hooks the parent grid's render event and, on each render, blends PositionInit from a start
 * snapshot toward a target along an easing curve and flags the grid to update its tabs. When the
 * count reaches 1 it unhooks and runs the callback. IsInBound drives the avatar's visibility.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TalraNia.Multitouch.core
{
    public class Tab : TangibleAvatar
    {
        public Tab(AvatarBase avatar)
            : base(avatar)
        {
            this.IsRotatable = true;
        }

        public event Action<Matrix, Matrix> GridChangePosition;
        public event Action ChangePositionInit;
        public double ScaleMax = double.MaxValue;
        public double ScaleMin = 0.0;

        public bool IsRotatable { get; set; }

        private Position _PositionInit = Position.GetIdentity();
        public Position PositionInit
        {
            get
            {
                return this._PositionInit;
            }
            set
            {
                // Unhooking the old position stops it from raising events for this tab; assigning
                // null raises nothing and leaves no subscription.
                if (this._PositionInit != null)
                {
                    this._PositionInit.PropertyChanged -= _PositionInit_PropertyChanged;
                }

                this._PositionInit = value;

                if (this._PositionInit != null)
                {
                    this._PositionInit.PropertyChanged += _PositionInit_PropertyChanged;
                    if (this.ChangePositionInit != null)
                        this.ChangePositionInit();
                }
            }
        }

        void _PositionInit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.ChangePositionInit != null)
                this.ChangePositionInit();
        }

        /// <summary>
        /// The rectangle is centred on PositionInit.Location. For example, an avatar of 100x50 at
        /// scale 2,1 located at (300,200) gives size 200x50 with top-left (200,175).
        /// </summary>
        public Rect Bounds
        {
            get
            {
                if (this.Avatar == null)
                    return Rect.Empty;
                var size = new Size(
                     this.Avatar.Size.Width * this.PositionInit.ScaleX,
                     this.Avatar.Size.Height * this.PositionInit.ScaleY
                     );
                var point =
                    this.PositionInit.Location - new Vector(size.Width / 2.0, size.Height / 2.0);
                return new Rect(point, size);
            }
        }

        public event Action<Tab> ChangeIsInBound;

        bool _IsInBound = true;
        public bool IsInBound
        {
            get
            {
                return this._IsInBound;
            }
            set
            {
                // The early return makes ChangeIsInBound fire only on a real change; the handler
                // runs before the avatar's visibility is updated.
                if (this._IsInBound == value)
                    return;
                this._IsInBound = value;
                if (this.ChangeIsInBound != null)
                    this.ChangeIsInBound(this);
                this.Avatar.IsVisible = value;
            }
        }

        public TangibleGrid ParentGrid
        {
            get
            {
                return this.ParentTangible as TangibleGrid;
            }
        }

        public void Update(Matrix matrix)
        {

            this.Avatar.Create();
            // The initial matrix is applied first and the grid matrix after it, so the tab follows
            // the grid.
            this.Avatar.Position.Matrix = this.PositionInit.Matrix * matrix;
            // With rotation allowed and both scale limits at their defaults, the composed position
            // is used unchanged.
            if (!this.IsRotatable ||
                    this.ScaleMax != double.MaxValue || this.ScaleMin != 0.0)
            {
                if (!this.IsRotatable)
                {
                    this.Avatar.Position.Rotation = this.PositionInit.Rotation;
                }

                // Scale is clamped into [ScaleMin, ScaleMax]; with ScaleMin 0.5, a scale of 0.3
                // becomes 0.5.
                if (this.ScaleMin > this.Avatar.Position.Scale)
                    this.Avatar.Position.Scale = this.ScaleMin;
                if (this.ScaleMax < this.Avatar.Position.Scale)
                    this.Avatar.Position.Scale = this.ScaleMax;
            }
            this.Avatar.UpdatePosition();
            // Handlers receive the new matrix and the previous one, because LastMatrix is updated
            // only afterwards.
            if (this.GridChangePosition != null)
                this.GridChangePosition(matrix, this.LastMatrix);
            this.LastMatrix = matrix;
        }
        public Matrix LastMatrix = Matrix.Identity;

        public RectangleGeometry Rectangle;

        public void GotoAnimation(Position pos, Action callbakOnEnd = null)
        {
            // A request made during a running animation is ignored, including its callback.
            if (this.IsInAnimation)
                return;
            this.AnimCallbackOnEnd = callbakOnEnd;
            // Removing before adding keeps a single subscription even if the handler is already
            // attached.
            this.ParentGrid.OnRenderContent -= this.ParentGrid_OnRenderContent;
            this.ParentGrid.OnRenderContent += this.ParentGrid_OnRenderContent;
            this.IsInAnimation = true;
            this.AnimEasing = DefaultEasing;
            this.AnimPositionStart = this.PositionInit.GetDuplicate();
            this.AnimPositionEnd = pos;
            //0.0-1.0
            this.AnimCount = 0.0;
        }

        /// <summary>
        /// Shared by all tabs; each animation starts with this easing.
        /// </summary>
        public static EasingFunctionBase DefaultEasing = new CircleEase()
        {
            EasingMode = EasingMode.EaseInOut
        };

        bool IsInAnimation = false;
        double AnimCount = 0;
        /// <summary>
        /// AnimCount advances by 1/70 per render, so an animation lasts about 70 renders.
        /// </summary>
        double AnimFrames = 70.0;
        Position AnimPositionEnd;
        Position AnimPositionStart;
        public EasingFunctionBase AnimEasing;

        private void ParentGrid_OnRenderContent()
        {
            var val = this.AnimEasing.Ease(this.AnimCount);
            // Assigning through the setter raises ChangePositionInit on every frame.
            this.PositionInit = Position.Marge(this.AnimPositionStart, this.AnimPositionEnd, val);
            this.ParentGrid.InvalidateUpdateTab = true;
            if (this.AnimCount >= 1.0)
            {
                this.AnimEnd();
            }
            this.AnimCount += 1.0 / this.AnimFrames;
        }

        Action AnimCallbackOnEnd;

        /// <summary>
        /// The handler is unhooked and the flag cleared before the callback, so the callback can
        /// start a new animation.
        /// </summary>
        void AnimEnd()
        {
            this.ParentGrid.OnRenderContent -= this.ParentGrid_OnRenderContent;
            this.IsInAnimation = false;
            if (this.AnimCallbackOnEnd != null)
            {
                this.AnimCallbackOnEnd();
            }
        }
    }
}
