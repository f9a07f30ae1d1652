using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TalraNia.Multitouch.core
{
    /// <summary>
    /// Implements ICell so a grid can occupy a slot of another grid and be rendered, cropped and
    /// hit-tested like any other cell; INotifyPropertyChanged lets bindings follow the setters that
    /// call NotifyPropertyChanged.
    /// </summary>
    public class TangibleGrid : TangibleBase, ICell , INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Depth offsets added to this grid's Depth when its parts are placed: preview at the
        /// grid's own depth, the second overlay and first overlay just below, then tabs, avatar
        /// cells and child grids lowest; the background instead goes one below DepthMinChild, the
        /// lowest depth any rendered child reached.
        /// </summary>
        private const int DEPTH_PREVIEW = 0;
        private const int DEPTH_OVERLAY2 = -1;
        private const int DEPTH_OVERLAY = -2;
        private const int DEPTH_TAB = -3;
        private const int DEPTH_CELL_AVATAR = -4;
        private const int DEPTH_GRID = -5;
        private const int DEPTH_MIN_BACKGROUND = -1;
        private const double DegreesToRadian = Math.PI / 180.0;
        private const double RadianToDegrees = 180.0 / Math.PI;

        #endregion

        #region Const enum

        /// <summary>
        /// Define all possible horizzontal alligns of cell.
        /// </summary>
        public enum CELL_HORIZZONTAL_ALLIGN
        {
            [Description("Left")]
            LEFT,
            [Description("Right")]
            RIGHT,
            [Description("Center")]
            CENTER,
            /// <summary>
            /// UNKNOW matches no case in the alignment switches of this class, so that axis keeps a
            /// zero offset (in GetPointLocalFromCell it lands on the same point as LEFT or TOP).
            /// </summary>
            [Description("Unknow")]
            UNKNOW
        }

        /// <summary>
        /// Define all possible vertical alligns for cell.
        /// </summary>
        public enum CELL_VERTICAL_ALLIGN
        {
            [Description("Top")]
            TOP,
            [Description("Bottom")]
            BOTTOM,
            [Description("Center")]
            CENTER,
            /// <summary>
            /// As with the horizontal value, UNKNOW falls through every vertical switch and leaves
            /// the offset at zero.
            /// </summary>
            [Description("Unknow")]
            UNKNOW
        }

        /// <summary>
        /// Chooses how UpdateCells crops a child grid that is showing its preview: ON_PREVIEW
        /// computes a crop from the preview avatar's own size and PreviewPosition, ON_CELL reuses
        /// the child's VisibleRect as the crop.
        /// </summary>
        public enum CROP_MODE
        {
            [Description("Preview")]
            ON_PREVIEW,
            [Description("Cell")]
            ON_CELL
        }

        /// <summary>
        /// Selects which grid receives a gesture component: THIS keeps it, PARENT hands it to the
        /// parent (which then applies its own link), ROOT sends it straight to the topmost grid;
        /// GridTranslation, GridScale and GridRotate resolve these.
        /// </summary>
        public enum LINK_MODE
        {
            THIS,
            PARENT,
            ROOT
        }

        /// <summary>
        /// LIMIT clamps the content translation to the grid bounds in UpdateContentLimit; LOOP
        /// leaves it unbounded and UpdateCells wraps column and row indices so the cells repeat
        /// endlessly.
        /// </summary>
        public enum MODE
        {
            [Description("Loop")]
            LOOP,
            [Description("Limit")]
            LIMIT
        }

        /// <summary>
        /// Records which edge a LIMIT axis has been pulled past when elastic over-gap is active
        /// (OverGapStep nonzero and no transmission to the parent); set each frame by
        /// UpdateContentLimit and read by UpdateAtRest and UpdateContentCellsToRender.
        /// </summary>
        private enum OVERGAP
        {
            NONE,
            LEFT_TOP,
            RIGHT_BOTTOM
        }

        /// <summary>
        /// Rule UpdateContentPrewiev uses to choose between preview and cells: SCALE compares
        /// ParentScale with ScaleSwapFromPreview; CENTER_AND_SCALE applies that test only while the
        /// grid center lies near the root center and otherwise shows the preview; FLAG_AND_SCALE
        /// applies it only while PreviewFlag is set; FLAG shows the preview while PreviewFlag is
        /// false.
        /// </summary>
        public enum PREVIEW_MODE
        {
            [Description("Scale")]
            SCALE,
            [Description("Flag and scale")]
            FLAG_AND_SCALE,
            [Description("Center and scale")]
            CENTER_AND_SCALE,
            [Description("Flag")]
            FLAG
        }

        /// <summary>
        /// NULL until the first decision or after AvatarPreview is cleared, SHOW when the preview
        /// replaces the cells, HIDE when cells render, IN_TRASLATION while an ICellPreview is
        /// running its show or hide callback.
        /// </summary>
        public enum PREVIEW_STATE
        {
            [Description("Null")]
            NULL,
            [Description("Show")]
            SHOW,
            [Description("Hide")]
            HIDE,
            [Description("In traslation")]
            IN_TRASLATION
        }

        /// <summary>
        /// How SetStretch sizes background and overlay avatars: NONE keeps SizeOriginal, FILL takes
        /// the grid Size, BORDER fits the whole avatar inside keeping its aspect, NO_BORDER covers
        /// the grid keeping its aspect.
        /// </summary>
        public enum CELL_STRETCH
        {
            [Description("None")]
            NONE,
            [Description("Fill")]
            FILL,
            [Description("No border")]
            NO_BORDER,
            [Description("Border")]
            BORDER
        }

        /// <summary>
        /// Define all possible horizzontal side of Cell.
        /// </summary>
        public enum CELL_SIDE
        {
            [Description("Left")]
            LEFT,
            [Description("Right")]
            RIGHT,
            [Description("Top")]
            TOP,
            [Description("Bottom")]
            BOTTOM
        }

        /// <summary>
        /// Classification returned by TypeScrolling from the two modes and from how GridSize
        /// compares with Size.
        /// </summary>
        public enum TYPE_SCROLLING
        {
            HORIZONTAL, VERTICAL, BLOCK, FREE
        }

        #endregion

        #region Attributes

        /// <summary>
        /// For center the position of a cell.
        /// </summary>
        public CELL_HORIZZONTAL_ALLIGN GridHorizzontalAllign = CELL_HORIZZONTAL_ALLIGN.RIGHT;

        public CELL_VERTICAL_ALLIGN GridVerticalAllign;

        /// <summary>
        /// For center the position of a Preview.
        /// </summary>
        public CELL_HORIZZONTAL_ALLIGN PreviewHorizzontalAllign = CELL_HORIZZONTAL_ALLIGN.CENTER;

        /// <summary>
        /// For center the position of a Preview.
        /// </summary>
        public CELL_VERTICAL_ALLIGN PreviewVerticalAllign = CELL_VERTICAL_ALLIGN.CENTER;

        /// <summary>
        /// For center the position of a Preview.
        /// </summary>
        public Position PreviewPosition = Position.GetIdentity();

        /// <summary>
        /// MIN scale for visualized cell.
        /// </summary>
        public double ScaleSwapFromPreview = 1.5;

        /// <summary>
        /// Abilita la propagazione del traslamento verso il parent.
        /// </summary>
        private Boolean _IsUpdateOutLimitTrasmitParent = true;

        /// <summary>
        /// Abilita la propagazione della scala verso il parent.
        /// </summary>
        public Boolean IsUpdateOutLimitScaleTrasmitParent = true;

        /// <summary>
        /// Raggruppo le invalidazioni sulla matrice della griglia stessa.
        /// Tutti i calcoli verranno fatti in RenderContent();
        /// </summary>
        public Boolean InvalidateUpdateContentChild = true;

        /// <summary>
        /// Quando vengono invalidate le matrici della griglia stessa vengono ricreati anche i tabs.
        /// Tutti i calcoli verranno fatti in RenderContent();
        /// </summary>
        public Boolean InvalidateUpdateTab = true;

        /// <summary>
        /// Abilita il ciclo all'infinito per il content della griglia.
        /// </summary>
        private Boolean _IsRepeatLoopContent;

        /// <summary>
        /// Define max scale for visualized cell.
        /// </summary>
        public Double MinScale = 0.01;

        /// <summary>
        /// Define max scale for visualized cell.
        /// </summary>
        public Double MaxScale = Double.PositiveInfinity;

        /// <summary>
        /// Parent's scale.
        /// Scale passed from parent grid, Tabs are resized with this so avatar of tab have constant size.
        /// </summary>
        public Double ParentScale = 1;

        /// <summary>
        /// Default ease for goto animation.
        /// </summary>
        public static int DefaultFrames = 70;

        /// <summary>
        /// Default ease for goto animation.
        /// </summary>
        public static EasingFunctionBase DefaultEasing = new CircleEase() { EasingMode = EasingMode.EaseInOut };

        /// <summary>
        /// Default value for smooth translate.
        /// </summary>
        public static double DEFAULT_SMOOTH_TRANSLATE = 0;

        /// <summary>
        /// Default value for smooth scale.
        /// </summary>
        public static double DEFAULT_SMOOTH_SCALE = 0.3;

        /// <summary>
        /// Default value for smooth rotate.
        /// </summary>
        public static double DEFAULT_SMOOTH_ROTATE = 0.3;

        /// <summary>
        /// Default value for smooth inibition scale with min translation.
        /// Double.MaxValue for disable it.
        /// </summary>
        public static double DEFAULT_INIBITE_SCALE_WITH_MIN_TRANSLATION = Double.MaxValue;

        /// <summary>
        /// Set true on ignore depth for avatar of child of grid.
        /// </summary>
        public static bool DEPTH_IGNORE_FOR_TAB = false;

        /// <summary>
        /// Scale of draw cell overlap.
        /// </summary>
        public double SovrappositionCellScale = DEFAULT_SOVRAPPOSITION_CELL_SCALE;

        /// <summary>
        /// Inizial scale of draw cell overlap.
        /// </summary>
        public static double DEFAULT_SOVRAPPOSITION_CELL_SCALE = 0;

        #endregion

        #region Touch settings

        /// <summary>
        /// Moltiplicatore del trascinamento.
        /// </summary>
        public Vector DragCoefficient = new Vector(1, 1);

        /// <summary>
        /// When false, IsDraggableParent becomes false so touch points move nothing, and
        /// IsInvalidAtRest becomes true so inertia and snapping stop.
        /// </summary>
        public bool IsDraggable = true;

        /// <summary>
        /// These three switches are read on the resolved GridTranslation, GridRotate and GridScale
        /// in SetTransformContentFromPoints, not necessarily on the touched grid.
        /// </summary>
        public bool IsTouchTranslateEnable = true;

        public bool IsTouchRotateEnable = true;

        public bool IsTouchScaleEnable = true;

        /// <summary>
        /// Blend factor k used in SetTransformContentFromPoints as new = k*(old − raw) + raw, so 0
        /// passes raw input through and values near 1 lag more; e.g. k 0.3, previous 10, raw 20
        /// gives 17.
        /// </summary>
        public double SmoothTranslate = DEFAULT_SMOOTH_TRANSLATE;

        /// <summary>
        /// Previous smoothed translate; null after OnAddCursor so the first frame of a new touch is
        /// not blended with an older gesture.
        /// </summary>
        private Vector? OldTranslate = null;

        /// <summary>
        /// Same blend rule as SmoothTranslate, applied to the scale factor of each frame.
        /// </summary>
        public double SmoothScale = DEFAULT_SMOOTH_SCALE;

        /// <summary>
        /// NaN marks that no previous scale exists yet; OnAddCursor resets it to NaN.
        /// </summary>
        private double OldScale = Double.NaN;

        /// <summary>
        /// Same blend rule as SmoothTranslate, applied to the rotation angle of each frame.
        /// </summary>
        public double SmoothRotate = DEFAULT_SMOOTH_ROTATE;

        /// <summary>
        /// NaN marks that no previous rotation exists yet; OnAddCursor resets it to NaN.
        /// </summary>
        private double OldRotate = Double.NaN;

        /// <summary>
        /// When not Double.MaxValue, any frame whose translate vector is longer than this value
        /// forces the scale factor to 1, so a fast pan does not also zoom.
        /// </summary>
        public double InibitionScaleWhitMinTranslate = DEFAULT_INIBITE_SCALE_WITH_MIN_TRANSLATION;

        /// <summary>
        /// Points received from the child grids that share the scale of this grid.
        /// </summary>
        private List<TangiblePoint> TangiblePointsFromChildGrid = new List<TangiblePoint>();

        /// <summary>
        /// Scales a drag vector axis by axis by DragCoefficient; used on touch translation and on
        /// the inertia spin. E.g. coefficient (2, 0.5) turns (10, 10) into (20, 5); (0, 0) always
        /// yields the zero vector.
        /// </summary>
        private void ApplyDragCoefficient(ref Vector v)
        {
            if (DragCoefficient.X == 0 && DragCoefficient.Y == 0)
            {
                v = new Vector(0, 0);
                return;
            }
            // A new vector is built only when some factor differs from 1.
            if (DragCoefficient.X != 1 || DragCoefficient.Y != 1)
                v = new Vector(v.X * DragCoefficient.X, v.Y * DragCoefficient.Y);
        }

        #endregion

        #region Overlay e Background

        private AvatarBase _AvatarOverlay2;

        /// <summary>
        /// Setting detaches the previous avatar (Parent = null) and attaches the new one to this
        /// grid; a non-null value flags the root so the next RenderContent runs a full Update that
        /// places it.
        /// </summary>
        public virtual AvatarBase AvatarOverlay2
        {
            get { return _AvatarOverlay2; }
            set
            {
                if (_AvatarOverlay2 != null)   _AvatarOverlay2.Parent = null;
                _AvatarOverlay2 = value;
                if (_AvatarOverlay2 != null)
                {
                    _AvatarOverlay2.Parent = this;
                    GridRoot.InvalidateUpdateContentChild = true;
                }
                NotifyPropertyChanged("AvatarOverlay2");
            }
        }

        /// <summary>
        /// TRUE -> Attiva il render del background dietro le cell.
        /// </summary>
        private Boolean _OverlayDisplayable2 = true;
        /// <summary>
        /// TRUE -> Attiva il render del background dietro le cell.
        /// </summary>
        public Boolean OverlayDisplayable2
        {
            get { return _OverlayDisplayable2; }
            set
            {
                _OverlayDisplayable2 = value;
                // Turning the flag off hides the avatar at once; turning it on runs UpdateOverlay2
                // immediately instead of waiting for the next frame.
                if (AvatarOverlay2 != null)
                    if (!_OverlayDisplayable2) AvatarOverlay2.IsDisplayable = false;
                    else UpdateOverlay2();
                NotifyPropertyChanged("OverlayDisplayable2");
            }
        }

        /// <summary>
        /// Places the second overlay above the first (depth −1), positioned by its center at half
        /// its size from the cell's top-left corner, so it sits in that corner with no stretch and
        /// no user position; nothing happens when it is absent, disabled or an empty AvatarGroup.
        /// </summary>
        private void UpdateOverlay2()
        {
            if (_AvatarOverlay2 == null || !_OverlayDisplayable2) return;
            // An AvatarGroup without children is left untouched, neither shown nor repositioned.
            if (_AvatarOverlay2 is AvatarGroup && ((AvatarGroup)_AvatarOverlay2).Children.Count == 0) return;
            _AvatarOverlay2.IsDisplayable = true;
            _AvatarOverlay2.IsVisible = true;
            AvatarOverlay2.Depth = Depth + DEPTH_OVERLAY2;
            AvatarOverlay2.Position.Matrix = GetTranformationAllign(AvatarOverlay2.Size, CELL_HORIZZONTAL_ALLIGN.LEFT, CELL_VERTICAL_ALLIGN.TOP);
            AvatarOverlay2.UpdatePosition();
        }

        private AvatarBase _AvatarOverlay;

        /// <summary>
        /// Same attach and detach rule as AvatarOverlay2, and again a non-null value flags the root
        /// for a full update.
        /// </summary>
        public virtual AvatarBase AvatarOverlay
        {
            get { return _AvatarOverlay; }
            set
            {
                if (_AvatarOverlay != null)   _AvatarOverlay.Parent = null;
                _AvatarOverlay = value;
                if (_AvatarOverlay != null)
                {
                    _AvatarOverlay.Parent = this;
                    GridRoot.InvalidateUpdateContentChild = true;
                }
                NotifyPropertyChanged("AvatarOverlay");
            }
        }

        /// <summary>
        /// Define horizzontal allign of overlay for default.
        /// Using in grid that have avatar container;
        /// </summary>
        private CELL_HORIZZONTAL_ALLIGN _OverlayHorizzontalAllign = CELL_HORIZZONTAL_ALLIGN.CENTER;
        /// <summary>
        /// This and the following overlay and background setters only store the value and flag the
        /// root grid, so the change appears at the next RenderContent.
        /// </summary>
        public CELL_HORIZZONTAL_ALLIGN OverlayHorizzontalAllign
        {
            get { return _OverlayHorizzontalAllign; }
            set
            {
                _OverlayHorizzontalAllign = value;
                GridRoot.InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("OverlayHorizzontalAllign");
            }
        }

        /// <summary>
        /// Define vertical allign of overlay for default.
        /// Using in grid that have avatar container;
        /// </summary>
        private CELL_VERTICAL_ALLIGN _OverlayVerticalAllign = CELL_VERTICAL_ALLIGN.CENTER;
        public CELL_VERTICAL_ALLIGN OverlayVerticalAllign
        {
            get { return _OverlayVerticalAllign; }
            set
            {
                _OverlayVerticalAllign = value;
                GridRoot.InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("OverlayVerticalAllign");
            }
        }

        /// <summary>
        /// How overlay of cell are streched.
        /// </summary>
        private CELL_STRETCH _OverlayStretch = CELL_STRETCH.FILL;
        public CELL_STRETCH OverlayStretch
        {
            get { return _OverlayStretch; }
            set
            {
                _OverlayStretch = value;
                GridRoot.InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("OverlayStretch");
            }
        }

        /// <summary>
        /// For center the position of a overlay.
        /// </summary>
        private Position _OverlayPosition = Position.GetIdentity();
        public Position OverlayPosition
        {
            get { return _OverlayPosition; }
            set
            {
                _OverlayPosition = value;
                GridRoot.InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("OverlayPosition");
            }
        }

        /// <summary>
        /// MIN scale for visualized cell.
        /// </summary>
        private Double _OverlayScaleSwap = 2.5;
        /// <summary>
        /// UpdateOverlay hides the overlay once ParentScale exceeds this value (default 2.5); the
        /// setter does not invalidate, so the change shows at the next full update.
        /// </summary>
        public Double OverlayScaleSwap
        {
            get { return _OverlayScaleSwap; }
            set { _OverlayScaleSwap = value; }
        }

        /// <summary>
        /// TRUE -> Attiva il render del background dietro le cell.
        /// </summary>
        private Boolean _OverlayDisplayable = true;
        /// <summary>
        /// TRUE -> Attiva il render del background dietro le cell.
        /// </summary>
        public Boolean OverlayDisplayable
        {
            get { return _OverlayDisplayable; }
            set
            {
                _OverlayDisplayable = value;
                // Same immediate hide or refresh behavior as OverlayDisplayable2, using
                // UpdateOverlay.
                if (AvatarOverlay != null)
                    if (!_OverlayDisplayable) AvatarOverlay.IsDisplayable = false;
                    else UpdateOverlay();
                NotifyPropertyChanged("OverlayDisplayable");
            }
        }

        /// <summary>
        /// Shows the first overlay at depth −2 once the cumulative scale is small enough, stretched
        /// by OverlayStretch and aligned by the overlay alignments inside this grid's cell of the
        /// parent.
        /// </summary>
        private void UpdateOverlay()
        {
            if (_AvatarOverlay == null || !_OverlayDisplayable) return;
            // E.g. ParentScale 3 with the default swap 2.5 hides the overlay; zooming back to 2
            // shows it again on the next update.
            if (ParentScale > OverlayScaleSwap)
            {
                AvatarOverlay.IsDisplayable = false;
                return;
            }
            if (_AvatarOverlay is AvatarGroup && ((AvatarGroup)_AvatarOverlay).Children.Count == 0) return;
            _AvatarOverlay.IsDisplayable = true;
            _AvatarOverlay.IsVisible = true;
            SetStretch(AvatarOverlay, OverlayStretch);
            AvatarOverlay.Depth = Depth + DEPTH_OVERLAY;
            // OverlayPosition is applied first in cell space, then the alignment offset and
            // ParentCellMatrix from GetTranformationAllign.
            AvatarOverlay.Position.Matrix = OverlayPosition.Matrix * GetTranformationAllign(AvatarOverlay.Size, OverlayHorizzontalAllign, OverlayVerticalAllign);
            AvatarOverlay.UpdatePosition();
        }

        private AvatarBase _AvatarBackground;

        /// <summary>
        /// Same attach and detach rule as the overlays; the background belongs to this grid and is
        /// drawn behind its cells.
        /// </summary>
        public virtual AvatarBase AvatarBackground
        {
            get { return _AvatarBackground; }
            set
            {
                if (_AvatarBackground != null)  _AvatarBackground.Parent = null;
                _AvatarBackground = value;
                if (_AvatarBackground != null)
                {
                    _AvatarBackground.Parent = this;
                    GridRoot.InvalidateUpdateContentChild = true;
                }
                NotifyPropertyChanged("AvatarBackground");
            }
        }

        /// <summary>
        /// Define horizzontal allign of background for default.
        /// Using in grid that have avatar container;
        /// </summary>
        private CELL_HORIZZONTAL_ALLIGN _BackgroundHorizzontalAllign = CELL_HORIZZONTAL_ALLIGN.CENTER;
        public CELL_HORIZZONTAL_ALLIGN BackgroundHorizzontalAllign
        {
            get { return _BackgroundHorizzontalAllign; }
            set
            {
                _BackgroundHorizzontalAllign = value;
                GridRoot.InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("BackgroundHorizzontalAllign");
            }
        }

        /// <summary>
        /// Define vertical allign of background for default.
        /// Using in grid that have avatar container;
        /// </summary>
        private CELL_VERTICAL_ALLIGN _BackgroundVerticalAllign = CELL_VERTICAL_ALLIGN.CENTER;
        public CELL_VERTICAL_ALLIGN BackgroundVerticalAllign
        {
            get { return _BackgroundVerticalAllign; }
            set
            {
                _BackgroundVerticalAllign = value;
                GridRoot.InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("BackgroundVerticalAllign");
            }
        }

        /// <summary>
        /// How background of cell is streched.
        /// </summary>
        private CELL_STRETCH _BackgroundStretch = CELL_STRETCH.FILL;
        public CELL_STRETCH BackgroundStretch
        {
            get { return _BackgroundStretch; }
            set
            {
                // Unlike the neighbouring setters, an unchanged value returns before flagging the
                // root or notifying.
                if (_BackgroundStretch == value) return;
                _BackgroundStretch = value;
                GridRoot.InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("BackgroundStretch");
            }
        }

        /// <summary>
        /// For center the position of a background.
        /// </summary>
        private Position _BackgroundPosition = Position.GetIdentity();
        public Position BackgroundPosition
        {
            get { return _BackgroundPosition; }
            set
            {
                _BackgroundPosition = value;
                GridRoot.InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("BackgroundPosition");
            }
        }

        /// <summary>
        /// MAX scale for visualized background.
        /// N.B. for background isn't a SETTED
        /// </summary>
        private Double _BackgroundScaleSwap = Double.MaxValue;
        /// <summary>
        /// With the default Double.MaxValue the background is never hidden by scale unless a
        /// smaller swap is set.
        /// </summary>
        public Double BackgroundScaleSwap
        {
            get { return _BackgroundScaleSwap; }
            set { _BackgroundScaleSwap = value; }
        }

        /// <summary>
        /// TRUE -> Attiva il render del background dietro le cell.
        /// </summary>
        private Boolean _BackgroundDisplayable = true;
        /// <summary>
        /// TRUE -> Attiva il render del background dietro le cell.
        /// </summary>
        public Boolean BackgroundDisplayable
        {
            get { return _BackgroundDisplayable; }
            set
            {
                _BackgroundDisplayable = value;
                // Same immediate hide or refresh behavior as the overlay flags, using
                // UpdateBackground.
                if (AvatarBackground != null)
                    if (!_BackgroundDisplayable) AvatarBackground.IsDisplayable = false;
                    else UpdateBackground();
                NotifyPropertyChanged("BackgroundDisplayable");
            }
        }
        /// <summary>
        /// Shows the background stretched and aligned like the overlay, but at one below
        /// DepthMinChild, which UpdateCells lowers through Math.Min and which UpdateContent updates
        /// before calling this, so it lies under every child rendered so far.
        /// </summary>
        private void UpdateBackground()
        {
            if (AvatarBackground == null || !_BackgroundDisplayable) return;
            if (ParentScale > BackgroundScaleSwap)
            {
                AvatarBackground.IsDisplayable = false;
                return;
            }
            AvatarBackground.IsDisplayable = true;
            AvatarBackground.IsVisible = true;
            SetStretch(AvatarBackground, this._BackgroundStretch);
            AvatarBackground.Depth = DepthMinChild + DEPTH_MIN_BACKGROUND;
            AvatarBackground.Position.Matrix = BackgroundPosition.Matrix * GetTranformationAllign(AvatarBackground.Size, BackgroundHorizzontalAllign, BackgroundVerticalAllign);
            AvatarBackground.UpdatePosition();
        }

        #endregion

        #region SeTTing polymorphed stretch di background e overlay

        /// <summary>
        /// Resizes a background or overlay avatar against this grid's Size. E.g. original 100x200
        /// in a 400x300 grid: aspect 0.5 is below 1.33, so BORDER gives 150x300 (fits inside) and
        /// NO_BORDER gives 400x800 (covers).
        /// </summary>
        private void SetStretch(AvatarBase avatar, CELL_STRETCH stretch)
        {
            Size sizeOriginal = avatar.SizeOriginal;
            // Without an original size no aspect ratio exists, so the avatar simply fills the
            // grid.
            if (sizeOriginal.IsEmpty) stretch = CELL_STRETCH.FILL;

            switch (stretch)
            {
                case CELL_STRETCH.NONE:
                    avatar.Size = sizeOriginal;
                    break;
                case CELL_STRETCH.FILL:
                    avatar.Size = Size;
                    break;
                case CELL_STRETCH.BORDER:
                    if (sizeOriginal.Width / sizeOriginal.Height < Size.Width / Size.Height)
                        avatar.Size = new Size(sizeOriginal.Width * (Size.Height / sizeOriginal.Height), Size.Height);
                    else avatar.Size = new Size(Size.Width, sizeOriginal.Height * (Size.Width / sizeOriginal.Width));
                    break;
                case CELL_STRETCH.NO_BORDER:
                    if (sizeOriginal.Width / sizeOriginal.Height < Size.Width / Size.Height)
                        avatar.Size = new Size(Size.Width, sizeOriginal.Height * (Size.Width / sizeOriginal.Width));
                    else avatar.Size = new Size(sizeOriginal.Width * (Size.Height / sizeOriginal.Height), Size.Height);
                    break;
            }
        }

        /// <summary>
        /// Matrice di allineamento di un avatar all'interno della cell della griglia.
        /// </summary>
        private Matrix GetTranformationAllign(Size size, CELL_HORIZZONTAL_ALLIGN horiz, CELL_VERTICAL_ALLIGN vert, Vector? offset = null)
        {
            // Builds a translation that puts an avatar, positioned by its center, at the requested
            // alignment inside this grid's cell of the parent, then appends ParentCellMatrix to
            // reach parent space. E.g. cell 200 wide, avatar 50 wide, RIGHT gives OffsetX 175;
            // without a parent the avatar is anchored at the top-left.
            Matrix mx = new Matrix();
            if (ParentGrid == null)
            {
                mx.OffsetX = size.Width / 2;
                mx.OffsetY = size.Height / 2;
            }
            else
            {
                // The cell rect comes from the parent's GetCellRect, so a grid spanning joined
                // cells aligns against the whole merged rectangle.
                Size cellSize = ParentGrid.GetCellRect(this).Size;
                switch (horiz)
                {
                    case CELL_HORIZZONTAL_ALLIGN.CENTER: mx.OffsetX = cellSize.Width / 2; break;
                    case CELL_HORIZZONTAL_ALLIGN.RIGHT: mx.OffsetX = cellSize.Width - size.Width / 2; break;
                    case CELL_HORIZZONTAL_ALLIGN.LEFT: mx.OffsetX = size.Width / 2; break;
                }
                switch (vert)
                {
                    case CELL_VERTICAL_ALLIGN.CENTER: mx.OffsetY = cellSize.Height / 2; break;
                    case CELL_VERTICAL_ALLIGN.BOTTOM: mx.OffsetY = cellSize.Height - size.Height / 2; break;
                    case CELL_VERTICAL_ALLIGN.TOP: mx.OffsetY = size.Height / 2; break;
                }
            }
            if (offset != null)
            {
                mx.OffsetX += offset.Value.X;
                mx.OffsetY += offset.Value.Y;
            }
            // The offset is applied in cell space before the parent's matrix, so it moves with the
            // parent's content.
            return mx * ParentCellMatrix;
        }

        #endregion

        #region Grid position translation

        public Boolean IsChainTranslationEnabled
        {
            get { return this._IsChainTranslationEnabled; }
            set 
            { 
                this._IsChainTranslationEnabled = value;
                NotifyPropertyChanged("IsChainTranslationEnabled");
            }
        }
        /// <summary>
        /// TRUE -> Abilita la concatenamento delle traslazioni tra le griglie via ChainsTranslation.
        /// </summary>
        private Boolean _IsChainTranslationEnabled = true;

        /// <summary>
        /// Grids whose translation follows this grid's; each GridChain carries the LinkedGrid plus
        /// Factor, Offset and IsInverted used by UpdateChainsGrids.
        /// </summary>
        public List<GridChain> ChainsTranslation
        {
            get { return _ChainTranslation; }
        }
        /// <summary>
        /// Medium fattor for the traslation to linked grids.
        /// </summary>
        private List<GridChain> _ChainTranslation = new List<GridChain>();

        /// <summary>
        /// Medium fattor for the traslation to linked grids.
        /// </summary>
        private void UpdateChainsGrids()
        {
            // Copies this grid's translation to each chained grid: the translation relative to
            // ContentStartPosition is scaled per axis by Factor and shifted by Offset and by the
            // target's own start translation. E.g. relative (−100, 0), Factor (0.5, 1), zero
            // offsets gives (−50, 0); IsInverted then swaps X and Y.
            if (!this.IsChainTranslationEnabled) return;
            Vector offsetInit = new Vector(0, 0);
            if (ContentStartPosition != null)
                offsetInit = ContentStartPosition.Value.Translate ?? (new Vector(0, 0));

            //translate relativo alla posizione iniziale
            Vector tranlationRelative = ContentTransform.Translate.Value - offsetInit;

            foreach (GridChain chain in ChainsTranslation)
            {
                // ChainFromUpdate prevents ping-pong: a grid that pushed to this one earlier in
                // the frame is skipped, and this grid marks itself on each target before pushing;
                // UpdateEnd clears the mark.
                if (chain.LinkedGrid == ChainFromUpdate) continue;
                chain.LinkedGrid.ChainFromUpdate = this;

                offsetInit = new Vector(0, 0);
                if (chain.LinkedGrid.ContentStartPosition != null)
                    offsetInit = chain.LinkedGrid.ContentStartPosition.Value.Translate ?? (new Vector(0, 0));

                Vector tranlationN = new Vector(tranlationRelative.X * chain.Factor.X + chain.Offset.X + offsetInit.X, tranlationRelative.Y * chain.Factor.Y + chain.Offset.Y + offsetInit.Y);
                if (chain.IsInverted) tranlationN = new Vector(tranlationN.Y, tranlationN.X);

                // The target's committed translation is overwritten directly and the target is
                // flagged so its next update re-renders with it.
                chain.LinkedGrid.ContentTransform.Translate = tranlationN;
                chain.LinkedGrid.InvalidateUpdateContent = true;
            }
        }

        /// <summary>
        /// Gird stop the propagation to avoid circularity error on visualization.
        /// </summary>
        private void ChainGridEndUpdate()
        {
            this.ChainFromUpdate = null;
        }

        /// <summary>
        /// Grid from which this grid is updated the local transformation for propagate to chains grids.
        /// </summary>
        private TangibleGrid ChainFromUpdate = null;

        #endregion

        #region Grid position traslation & elasticity

        /// <summary>
        /// Returns value0 for k 0, value1 for k 1, otherwise the straight-line blend; k outside
        /// 0..1 extrapolates. E.g. (1, 2, 0.25) gives 1.25.
        /// </summary>
        private static double LinearInterpolation(double value0, double value1, double k)
        {
            if (k == 0) return value0;
            if (k == 1) return value1;
            return k * (value1 - value0) + value0;
        }

        /// <summary>
        /// Raised by StopAtRest on every call, including calls made when no at-rest effect was
        /// running.
        /// </summary>
        public event Action AtRestEnd;

        /// <summary>
        /// At-rest effects cannot run while the preview replaces the cells, while dragging is
        /// disabled, or during a goto.
        /// </summary>
        private bool IsInvalidAtRest
        {
            get { return PreviewState == PREVIEW_STATE.SHOW||!IsDraggable||IsInGoto; }
        }
        private bool IsInEffectAtRest = false;

        /// <summary>
        /// TRUE -> Abilita il brake sul centro dei cell affinche non si fermi mai in mezzo a 2 celle.
        /// </summary>
        private bool _SnapEnable = false;

        /// <summary>
        /// TRUE -> Abilita le snap dello scale non sulla dimensione della cell ma sulla dimensione dello schermo.
        /// </summary>
        public bool IsSnapInScale = false;

        /// <summary>
        /// TRUE -> Abilita il brake sul centro dei cell affinche non si fermi mai in mezzo a 2 celle.
        /// </summary>
        public Boolean SnapEnable
        {
            get { return _SnapEnable; }
            set
            {
                _SnapEnable = value;
            }
        }
        /// <summary>
        /// SIZE of brake.
        /// </summary>
        private double AtRestStopError = 0.01;
        /// <summary>
        /// SIZE of brake.
        /// </summary>
        public double SnapSmooth = 0.03;
        /// <summary>
        /// Lenght of dragged movement.
        ///  </summary>
        public double SnapMinDeltaStart = 20;
        /// <summary>
        /// AVOID brake scale snap.
        /// </summary>
        public virtual Size SnapSize { get; set; }
        public CELL_HORIZZONTAL_ALLIGN SnapHorizzontalAllign = CELL_HORIZZONTAL_ALLIGN.CENTER;
        public CELL_VERTICAL_ALLIGN SnapVerticalAllign = CELL_VERTICAL_ALLIGN.CENTER;
        /// <summary>
        /// TRUE -> Abilita l'inerzia.
        /// </summary>
        public bool InertiaEffectEnable = true;
        /// <summary>
        /// SMOOTH -> Abilita l'inerzia.
        /// </summary>
        public double InertiaSmooth = 0.9;
        /// <summary>
        /// Correzione degli over pan.
        /// </summary>
        public double OverGapSmooth = 0.03;
        //Easing of snap scale
        public EasingFunctionBase SnapScaleEasing = new CircleEase() { EasingMode = EasingMode.EaseInOut };
        // desired scale to snap
        private double SnapDesideredScale = 1;
        //Current scale of content
        private double SnapCurrentScale = 1;
        // scale for snap
        public double  SnapScaleStep=0.05;

        //Avoid inertia 
        private Vector InertiaSpin;
        //Step of snap for over left or top gap
        public Double OverGapStepX = 0;
        //Step of snap for over left or top gap
        public Double OverGapStepY = 0;
        //OveGap mode X
        private OVERGAP OverGapX = OVERGAP.NONE;
        //OveGap mode Y
        private OVERGAP OverGapY = OVERGAP.NONE;
        //Current over Gap value X when IsOverGapX == true
        private Double GapX;
        //Current over Gap value X when IsOverGapX == true
        private Double GapY;

        /// <summary>
        /// Time of scale in SnapScaleMode.
        /// </summary>
        private Double SnapScaleCount = 0;

        /// <summary>
        /// If false will doen't begin the brake to the current position for all way of animation.
        /// </summary>
        private Boolean IsSnapScaleNecessary = false;

        private Point SnapLocalCentralPoint;

        public      Boolean GotoDisableMode = true;

        /// <summary>
        /// Reverses the current inertia direction, e.g. to bounce the content back the way it came.
        /// </summary>
        public void InertiaInvert()
        {
            InertiaSpin = -InertiaSpin;
        }

        /// <summary>
        /// Alianment center of cell and active state.
        /// </summary>
        /// <param name="spin"></param>
        private void StartAtRest(Vector spin)
        {
            // Called on release with the finger spin, and by GotoStop with a zero spin; nothing
            // starts when an effect is already running or conditions forbid it.
            if (IsInEffectAtRest || IsInvalidAtRest) return;
            // Starts only when some effect has work to do: snapping, inertia, or a pending
            // over-gap pullback.
            if (SnapEnable || InertiaEffectEnable || OverGapX != OVERGAP.NONE || OverGapY != OVERGAP.NONE)
            {
                // Snapping waits until UpdateAtRest sees the inertia slow enough, so the flag
                // starts false.
                AsyncStartSnap = false;
                IsInEffectAtRest = true;
                IsSnapScaleNecessary = IsSnapInScale;
                if (InertiaEffectEnable)
                {
                    InertiaSpin = spin;
                    // The spin gets the same per-axis drag coefficient as touch translation.
                    ApplyDragCoefficient(ref InertiaSpin);
                }
                GridRoot.InvalidateUpdateContentChild = true;
            }
        }

        private Boolean AsyncStartSnap = false;

        /// <summary>
        /// Per-frame step of the release effects, called from Update before UpdateGoto. It builds
        /// one delta from the snap pull and the over-gap pullback; with inertia that delta is added
        /// to InertiaSpin, which then decays by InertiaSmooth and becomes the step. The step is
        /// queued as an offset, so UpdateContent commits it in the same Update.
        /// </summary>
        void UpdateAtRest()
        {
            if (IsInEffectAtRest)
            {
                // A new touch or an invalid state (preview shown, dragging off, goto running) ends
                // the effect at once and raises AtRestEnd.
                if (IsInvalidAtRest || IsTouched)
                {
                    StopAtRest();
                    return;
                }
                Vector delta = new Vector(0, 0);
                if (SnapEnable && !AsyncStartSnap)
                {
                    // Snapping starts once both inertia components are under SnapMinDeltaStart, or
                    // at once without inertia or with a threshold of 0. E.g. spin (30, 5) with
                    // threshold 20 keeps coasting first.
                    if (!InertiaEffectEnable || (Math.Abs(InertiaSpin.X) < SnapMinDeltaStart && Math.Abs(InertiaSpin.Y) < SnapMinDeltaStart || SnapMinDeltaStart == 0))
                    {
                        AsyncStartSnap = true;
                        SnapInitValues();
                    }
                }

                // The grid center in global coordinates, used as the center for the snap scale.
                Point rotCenter = VisibleMatrix.Transform(new Point(0, 0));
                double scaleValue = 1;
                //calcoli delle snap
                if (SnapEnable && AsyncStartSnap)
                {
                    if (!SnapSize.IsEmpty && SnapSize.Width > 0 && SnapSize.Height > 0)
                    {
                        Point SnapPoint = GetSnapPoint();
                        // Pull toward the chosen cell center proportional to the remaining
                        // distance. E.g. snap point x 250, target 200, SnapSmooth 0.03 gives a
                        // delta of 1.5 this frame, shrinking as the content approaches.
                        delta = new Vector((SnapPoint.X - SnapLocalCentralPoint.X) * SnapSmooth, (SnapPoint.Y - SnapLocalCentralPoint.Y) * SnapSmooth);

                        if (IsSnapInScale && IsSnapScaleNecessary)
                        {
                            // The scale snap eases SnapScaleCount from 0 by SnapScaleStep per
                            // frame (20 frames at 0.05) and divides by the current scale to get a
                            // factor. E.g. from 1 toward 2 at ease 0.5 gives 1.5, a factor 1.5
                            // against scale 1.
                            double ks = SnapScaleEasing.Ease(SnapScaleCount);
                            SnapScaleCount += SnapScaleStep;
                            scaleValue = LinearInterpolation(SnapCurrentScale, SnapDesideredScale, ks);
                            scaleValue /=  ContentTransform.Scale.Value;
                            // After the counter passes 1 the scale snap is finished and no longer
                            // holds the effect alive.
                            if (SnapScaleCount > 1) IsSnapScaleNecessary = false;
                        }
                    }
                }

                //controllo over left or top gap
                if (OverGapX != OVERGAP.NONE || OverGapY != OVERGAP.NONE)
                {
                    Vector extraDelta = new Vector(0, 0);
                    if (OverGapX != OVERGAP.NONE) extraDelta.X = GapX * OverGapSmooth;
                    if (OverGapY != OVERGAP.NONE) extraDelta.Y = GapY * OverGapSmooth;

                    // The gap is measured in content units and mapped to a screen vector through
                    // GridMatrix (vectors ignore the offset); subtracting it pulls the content
                    // back inside the limit.
                    delta -= GridMatrix.Transform(extraDelta);
                }

                //controllo dell'interzia
                if (InertiaEffectEnable)
                {
                    // E.g. spin (40, 0), InertiaSmooth 0.9 and no other delta gives 36, 32.4, ...
                    // and falls under 0.01 after about 79 frames.
                    InertiaSpin += delta;
                    InertiaSpin = new Vector(InertiaSpin.X * InertiaSmooth, InertiaSpin.Y * InertiaSmooth);
                    delta = InertiaSpin;
                }

                // Ends when both delta components are below AtRestStopError and no scale snap is
                // pending.
                if (!IsSnapScaleNecessary && Math.Abs(delta.X) < AtRestStopError && Math.Abs(delta.Y) < AtRestStopError)
                {
                    StopAtRest();
                    return;
                }
                // Applied as an offset, so translation adds to and scale multiplies the pending
                // values of the linked grids.
                SetNextTransformContentOffset(new GridTransform() { Translate = delta, Scale = scaleValue, Center = rotCenter });
            }
        }

        private void StopAtRest()
        {
            IsInEffectAtRest = false;
            if (AtRestEnd != null) AtRestEnd.Invoke();
        }

        /// <summary>
        /// Fixes the snap target: the cell of SnapSize containing the snap point and its center,
        /// plus the start and goal scale of a scale snap. E.g. snap point x 650 with SnapSize 400
        /// gives column 1, center 600; Size 800 over SnapSize 400 gives goal scale 2.
        /// </summary>
        private void SnapInitValues()
        {
            if (SnapEnable)
            {
                if (!SnapSize.IsEmpty && SnapSize.Width > 0 && SnapSize.Height > 0)
                {

                    int col, row;
                    GetCellFromPointLocal(GetSnapPoint(), SnapSize, out col, out row);
                    SnapLocalCentralPoint = GetPointLocalFromCell(col, row, SnapSize, CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN.CENTER);

                    SnapCurrentScale = ContentTransform.Scale ?? 1;
                    SnapDesideredScale = Size.Width / SnapSize.Width;
                    SnapScaleCount = 0;
                }
            }
        }

        /// <summary>
        /// Returns the content-space point that should line up with a cell center: the visible
        /// area's top-left is the negated content location, offset by the alignment using
        /// RenderSize. E.g. translate −300, scale 1, width 800, CENTER gives 700.
        /// </summary>
        private Point GetSnapPoint()
        {
            Point localCentralPoint = GetTransformContent().Location;
            localCentralPoint = new Point(-localCentralPoint.X, -localCentralPoint.Y);

            Size oldSize = RenderSize;

            switch (SnapVerticalAllign)
            {
                case CELL_VERTICAL_ALLIGN.CENTER:
                    localCentralPoint.Offset(0, oldSize.Height / 2);
                    break;

                case CELL_VERTICAL_ALLIGN.TOP:
                    localCentralPoint.Offset(0, SnapSize.Height / 2);
                    break;

                case CELL_VERTICAL_ALLIGN.BOTTOM:
                    localCentralPoint.Offset(0, oldSize.Height - SnapSize.Height / 2);
                    break;
            }

            switch (SnapHorizzontalAllign)
            {
                case CELL_HORIZZONTAL_ALLIGN.CENTER:
                    localCentralPoint.Offset(oldSize.Width / 2, 0);
                    break;

                case CELL_HORIZZONTAL_ALLIGN.LEFT:
                    localCentralPoint.Offset(SnapSize.Width / 2, 0);
                    break;

                case CELL_HORIZZONTAL_ALLIGN.RIGHT:
                    localCentralPoint.Offset(oldSize.Width - SnapSize.Width / 2, 0);
                    break;
            }
            return localCentralPoint;
        }

        public event Action<TangibleGrid> GotoAnimationStart;

        /// <summary>
        /// One-shot callback; GotoStopEvents clears it before invoking, so the callback may set a
        /// new one for a following goto.
        /// </summary>
        public Action GotoCallBackEnd;

        /// <summary>
        /// TRUE -> Grid is in traslating.
        /// </summary>
        public Boolean IsInGoto { get; private set; }

        /// <summary>
        /// TRUE -> Grid or grid parents are in traslating.
        /// </summary>
        public Boolean IsInGotoOrParent
        {
            // Walks from this grid up through every ParentGrid; true if any of them is animating,
            // which blocks touch input in SetTransformContentFromPoints.
            get
            {
                TangibleGrid grid = this;
                do
                {
                    if (grid.IsInGoto) return true;
                    grid = grid.ParentGrid;
                } while (grid != null);
                return false;
            }
        }

        /// <summary>
        /// UpdateGoto advances GotoKCount by 1 / frames per update, so the default 70 finishes in
        /// about 70 updates.
        /// </summary>
        private double _GotoAnimationFrames;
        /// <summary>
        /// In how many images to divide the animation.
        /// </summary>
        public double GotoAnimationFrames
        {
            get { return _GotoAnimationFrames; }
            set
            {
                _GotoAnimationFrames = value;
                NotifyPropertyChanged("GotoAnimationFrames");
            }
        }

        /// <summary>
        /// A null easing means linear progress (K equals GotoKCount).
        /// </summary>
        public EasingFunctionBase GotoEasing;

        /// <summary>
        /// GotoKCount is progress from 0 to 1; Init and Final are the endpoints blended by
        /// Position.Marge; Old is the previous step so UpdateGoto applies only the difference each
        /// frame.
        /// </summary>
        double GotoKCount;
        Position GotoPositionInit;
        Position GotoPositionFinal;
        Position GotoPositionOld;

        /// <summary>
        /// Set for ElasticEase so that eased values above 1 are kept and the animation can
        /// overshoot.
        /// </summary>
        Boolean GotoOveload = false;

        /// <summary>
        /// Matrice del parent all'inizio della traslazione.
        /// </summary>
        private Matrix GotoParentMatrix = Matrix.Identity;

        /// <summary>
        /// Modes in force before the goto, restored by GotoStop when GotoDisableMode is on; mode
        /// setters write here while a goto runs.
        /// </summary>
        private MODE GotoOldModeHorizontal = MODE.LIMIT;
        private MODE GotoOldModeVertical = MODE.LIMIT;

        /// <summary>
        /// Event occured when the traslationis end.
        /// </summary>
        public event Action<TangibleGrid> GotoAnimationEnded;

        /// <summary>
        /// Every goto starts with the class defaults; GotoStop restores them after any per-goto
        /// override.
        /// </summary>
        private void InitGoto()
        {
            GotoEasing = TangibleGrid.DefaultEasing;
            GotoAnimationFrames = TangibleGrid.DefaultFrames;
        }

        /// <summary>
        /// Starts a goto that moves the content point found at startPoint (global) to finalPoint
        /// (global) while scale and rotation go from their current values to the given ones;
        /// omitted final values stay undefined in GotoPositionFinal. Callers pass the target
        /// location first and a view point such as the grid center second.
        /// </summary>
        public void GotoStart(Point? startPoint, Point? finalPoint, double? scale = null, double? rotate = null)
        {
            GotoPositionFinal = new Position();
            if (rotate != null) GotoPositionFinal.Rotation = ((Double)rotate);
            if (scale != null) GotoPositionFinal.Scale = ((Double)scale);
            if (finalPoint != null) GotoPositionFinal.Location = (Point)finalPoint;
            GotoKCount = 0;

            GotoPositionInit = new Position();
            // Start scale and rotation come from the grids that own them, so the animation begins
            // from the current state.
            GotoPositionInit.Rotation = GridRotate.ContentTransform.Rotation ?? 0;
            GotoPositionInit.Scale = GridScale.ContentTransform.Scale ?? 1;
            if (startPoint != null) GotoPositionInit.Location = (Point)startPoint;

            GotoPositionOld = GotoPositionInit.GetDuplicate();

            // Parent matrix at start; UpdateGoto compares it with the parent's current matrix to
            // correct each step.
            if (ParentGrid == null) GotoParentMatrix = Matrix.Identity; else GotoParentMatrix = ParentGrid.GridMatrix;
            // The modes are switched before IsInGoto is set, since while it is set the mode
            // setters only store the value for GotoStop. A goto started while one runs keeps the
            // modes that the first saved.
            if (GotoDisableMode && !IsInGoto)
            {
                MODE oldModeHorizontal = this._ModeHorizontal;
                MODE oldModeVertical = this._ModeVertical;
                ModeHorizontal = MODE.LOOP;
                ModeVertical = MODE.LOOP;

                GotoOldModeHorizontal = oldModeHorizontal;
                GotoOldModeVertical = oldModeVertical;
            }
            IsInGoto = true;

            // Only an elastic easing is allowed to push K beyond 1.
            GotoOveload = (GotoEasing is ElasticEase);

            // Flagging the root makes the next RenderContent run Update, which steps the goto.
            GridRoot.InvalidateUpdateContentChild = true;
            if (GotoAnimationStart != null) GotoAnimationStart.Invoke(this);
        }

        /// <summary>
        /// Goes to a content translation given as position.Location plus an optional scale. E.g.
        /// Location (−400, 0), scale 1, Size 800x600 brings content point (800, 300) to the grid
        /// center.
        /// </summary>
        public void GotoPosition(Position position)
        {
            if (position == null) return;
            double newScale = position.ScaleN ?? ContentTransform.Scale ?? 1;
            Point newLocation = GridMatrix.Transform(new Point(-position.Location.X + Size.Width / 2 / newScale, -position.Location.Y + Size.Height / 2 / newScale));
            Point rotateCenter = VisibleMatrix.Transform(new Point(0, 0));
            GotoStart(newLocation, rotateCenter, position.ScaleN, position.RotationN);
        }


        /// <summary>
        /// Centers and fits a tab: rotation cancels the tab's own rotation and scale fits its
        /// scaled avatar size plus margin into the grid. E.g. grid 800x600 (aspect 1.33) and tab
        /// 400x200 (aspect 2) with border: fit by width, scale 2.
        /// </summary>
        public void GotoTab(Tab tab, bool haveBorder = true, double margin = 0)
        {
            double newRotation = -tab.PositionInit.Rotation;

            double newScale = 1;
            Size sizeMax = new Size(tab.Avatar.Size.Width * tab.PositionInit.ScaleX, tab.Avatar.Size.Height * tab.PositionInit.ScaleY);

            Boolean isWidth = true;
            // With border the whole tab fits (letterbox); without border the tab fills the grid
            // and its longer side overflows.
            if (haveBorder)
            {
                if (Size.Width / Size.Height < sizeMax.Width / sizeMax.Height)
                    isWidth = true;
                else isWidth = false;
            }
            else
            {
                if (Size.Width / Size.Height < sizeMax.Width / sizeMax.Height)
                    isWidth = false;
                else isWidth = true;
            }

            if (isWidth) newScale = this.Size.Width / (sizeMax.Width + margin);
            else newScale = this.Size.Height / (sizeMax.Height + margin);

            Point newLocation = GridMatrix.Transform(tab.PositionInit.Location);
            Point rotateCenter = VisibleMatrix.Transform(new Point(0, 0));
            GotoStart(newLocation, rotateCenter, newScale, newRotation);
        }

        /// <summary>
        /// Restore in identity the matrix transform for this grid.
        /// </summary>
        public void GotoZeroPosition()
        {
            // Brings content origin (0,0) to the grid's top-left corner; rotation and scale are
            // reset only when this grid owns them, otherwise they are not animated.
            Point newLocation = GridMatrix.Transform(new Point(0, 0));
            Point rotateCenter = VisibleMatrix.Transform(new Point(-HalfSize.Width, -HalfSize.Height));
            double? rotate = (GridRotate != this) ? (double?)null : (double?)0;
            double? scale = (GridScale != this) ? (double?)null : (double?)1;
            GotoStart(newLocation, rotateCenter, scale, rotate);
        }

        public void GotoCell(int col, int row, bool isScale = true, bool IsAvatarRelative = true, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER)
        {
            // The cell is looked up with wrapping, but the raw col and row are kept as the target,
            // so a looped copy can be the destination.
            ICell cell = GetCellNormalized(col, row);
            GotoCell(cell, col, row, isScale, IsAvatarRelative, horiz, vert);
        }

        public void GotoCell(ICell cell, bool isScale = true, bool IsAvatarRelative = true, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER)
        {
            TangibleGrid parent = cell.ParentGrid;
            if (parent == null)
            {
                // A cell with no parent is reached by resetting to scale 1 and rotation 0.
                GotoPosition(new Position() { Scale = 1, Rotation = 0 });
                return;
            }
            int col, row;
            // Picks the looped copy of the cell nearest the current view, so the goto takes the
            // shortest way.
            GetCellContentRelative(cell, out col, out row);
            GotoCell(cell, col, row, isScale, IsAvatarRelative, horiz, vert);
        }

        /// <summary>
        /// Full goto to a cell: optionally computes a scale that fits the cell into the view of the
        /// scale-owning grid, then moves the cell's aligned point to the same alignment point of
        /// the grid view. With a null cell it targets this grid's own slot at posCol and posRow.
        /// </summary>
        public void GotoCell(ICell cell, int posCol, int posRow, bool isScale = true, bool IsAvatarRelative = true, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER, bool haveBorder = true)
        {
            if (cell != null && cell.ParentGrid == null)
            {
                GotoZeroPosition();
                return;
            }
            double? newScale = null;
            if (isScale)
            {
                // View size of the scale-owning grid, enlarged by its placement scale.
                double gridScale = GridScale.PositionInit.Scale;
                Size gridScaleSize = GridScale.Size;
                gridScaleSize = new Size(gridScaleSize.Width * gridScale, gridScaleSize.Height * gridScale);
                Size cellSize;
                if(cell != null){
                    if (IsAvatarRelative)
                    {
                        // Cell size in the same units as the view: multiplied by every content and
                        // placement scale from the cell's grid up to GridScale, and by the cell's
                        // own placement scale.
                        double celScale = cell.ParentGrid.CalculateScale(GridScale) * cell.PositionInit.Scale;
                        cellSize = cell.Size;
                        cellSize = new Size(cellSize.Width * celScale, cellSize.Height * celScale);
                    }
                    else
                    {
                        double celScale = cell.ParentGrid.CalculateScale(GridScale);
                        cellSize = cell.ParentGrid.CellSize;
                        cellSize = new Size(cellSize.Width * celScale, cellSize.Height * celScale);
                    }
                }
                else
                {
                    double celScale = CalculateScale(GridScale);
                    cellSize = CellSize;
                    cellSize = new Size(cellSize.Width * celScale, cellSize.Height * celScale);
                }

                if (horiz == CELL_HORIZZONTAL_ALLIGN.CENTER && vert == CELL_VERTICAL_ALLIGN.CENTER)
                {
                    Boolean isWidth = true;
                    if (haveBorder)
                    {
                        // E.g. view 800x600 and cell 200x200: 1.33 is not below 1, so the fit is
                        // by height, 600 / 200 = 3, and the cell shows as 600x600.
                        if (gridScaleSize.Width / gridScaleSize.Height < cellSize.Width / cellSize.Height) isWidth = true; else isWidth = false;
                    }
                    else
                    {
                        if (gridScaleSize.Width / gridScaleSize.Height < cellSize.Width / cellSize.Height) isWidth = false; else isWidth = true;
                    }
                    if (isWidth) newScale = gridScaleSize.Width / cellSize.Width;
                    else newScale = gridScaleSize.Height / cellSize.Height;
                }
                else if (horiz != CELL_HORIZZONTAL_ALLIGN.CENTER) newScale = (gridScaleSize.Width / cellSize.Width);
                else if (vert != CELL_VERTICAL_ALLIGN.CENTER) newScale = (gridScaleSize.Height / cellSize.Height);

                // The ratio is relative to the current content scale, so it is multiplied by it to
                // give an absolute target.
                newScale = newScale * GridScale.ContentTransform.Scale;

                TangibleGrid grid = cell as TangibleGrid;
                // Raising PreviewFlag makes the target grid switch to its cells under
                // FLAG_AND_SCALE, and under FLAG makes the parent stop showing its preview.
                if (grid != null && grid.PreviewMode == PREVIEW_MODE.FLAG_AND_SCALE) grid.PreviewFlag = true;

                if (cell != null && (cell.ParentGrid.PreviewMode == PREVIEW_MODE.FLAG || cell.ParentGrid.PreviewMode == PREVIEW_MODE.FLAG_AND_SCALE)) cell.ParentGrid.PreviewFlag = true;
            }

            Point newLocation;
            // The aligned point uses the cell's real rect, so a cell spanning joined slots is
            // handled as a whole.
            if (cell != null) newLocation = cell.ParentGrid.GetPointGlobalFromRealCell(posCol, posRow, horiz, vert);
            else newLocation = GetPointGlobalFromCell(posCol, posRow, horiz, vert);

            // The screen target is the matching edge of the translating grid's view: LEFT uses
            // −HalfSize.Width from its center, so a left-aligned cell ends flush with the left
            // edge.
            double offsetX = 0;
            if (horiz == CELL_HORIZZONTAL_ALLIGN.LEFT) offsetX = -HalfSize.Width;
            else if (horiz == CELL_HORIZZONTAL_ALLIGN.RIGHT) offsetX = HalfSize.Width;

            double offsetY = 0;
            if (vert == CELL_VERTICAL_ALLIGN.TOP) offsetY = -HalfSize.Height;
            else if (vert == CELL_VERTICAL_ALLIGN.BOTTOM) offsetY = HalfSize.Height;

            Point rotateCenter = GridTranslation.VisibleMatrix.Transform(new Point(offsetX, offsetY));
            GotoStart(newLocation, rotateCenter, newScale, 0);
        }

        /// <summary>
        /// Update posi normale o animata.
        /// </summary>
        private void UpdateGoto(Boolean kill = false)
        {
            // One animation step, called from Update; kill jumps straight to the end (used by
            // EndAllAnimation).
            if (!this.IsInGoto) return;
            Double K;
            if (!kill) K = (GotoEasing == null) ? GotoKCount : GotoEasing.Ease(GotoKCount);
            else
            {
                K = 1;
                GotoKCount = 1;
            }
            // Non-elastic easings are capped at 1 so the motion cannot overshoot.
            if (!GotoOveload && K > 1) K = 1;

            // Each step interpolates the full position and applies only the difference from the
            // previous step.
            Position posNew = Position.Marge(GotoPositionInit, GotoPositionFinal, K);
            Position posDifference = GotoPositionOld.GetDuplicate().Subtract(posNew);

            GridTransform trn = new GridTransform();
            if (posNew.IsScaleDefined)
                trn.Scale = posNew.Scale;
            if (posNew.IsRotationDefined)
                trn.Rotation = posNew.Rotation;
            if (posNew.IsLocationDefined)
            {
                trn.Center = posNew.Location;

                // The step is corrected by how much the parent's matrix has changed since
                // GotoStart captured it in GotoParentMatrix.
                Matrix localMt = Matrix.Identity;
                if (ParentGrid != null)
                {
                    localMt = this.GotoParentMatrix * ParentGrid.GridMatrixInv;
                    localMt.Invert();
                }

                // Holds the inverse of this step's scale and rotation difference; with localMt it
                // turns the location step into the vector handed to SetNextTransformContent.
                Matrix matrix = new Matrix();
                matrix.Scale(posDifference.Scale, posDifference.Scale);
                matrix.Rotate(posDifference.Rotation);
                matrix.Invert();

                Point loc = posDifference.Location;
                trn.Translate = (matrix.Transform(localMt.Transform(new Vector(-loc.X, -loc.Y))));
            }

            // Scale and rotation are absolute target values here, while the translate is this
            // frame's delta.
            SetNextTransformContent(trn);
            if (GotoKCount >= 1)
                GotoStop();
            else
            {
                //preparo per il prossimo step
                GotoPositionOld = posNew;
                //Aggiorno il contatore
                GotoKCount += 1d / GotoAnimationFrames;
            }
        }

        /// <summary>
        /// Termina la traslazione verso and una cell.
        /// </summary>
        private void GotoStop()
        {
            if (this.IsInGoto)
            {
                // Cleared before StartAtRest, since IsInvalidAtRest is true while IsInGoto is set
                // and would block the at-rest start.
                this.IsInGoto = false;
                if (GotoDisableMode)
                {
                    // Now that IsInGoto is false, the mode setters write the real fields again.
                    ModeHorizontal = GotoOldModeHorizontal;
                    ModeVertical = GotoOldModeVertical;
                }
                else
                {
                    // A goto started with GotoDisableMode off re-enables it afterwards, so the off
                    // setting lasts one goto.
                    GotoDisableMode = true;
                }
                // Custom easing and frame counts apply to one goto only.
                GotoEasing = TangibleGrid.DefaultEasing;
                GotoAnimationFrames = TangibleGrid.DefaultFrames;

                // A zero spin still lets snapping and over-gap pullback settle the content after
                // the goto.
                this.StartAtRest(new Vector(0, 0));
                this.GotoStopEvents();
            }
        }

        private void GotoStopEvents()
        {
            if (GotoAnimationEnded != null) GotoAnimationEnded.Invoke(this);
            // Handlers on the root grid also hear about gotos of any descendant grid.
            if (GridRoot.GotoAnimationEnded != null) GridRoot.GotoAnimationEnded.Invoke(this);


            if (this.GotoCallBackEnd != null)
            {
                // The callback is cleared before it runs, so it can start another goto with a new
                // callback.
                Action callback = this.GotoCallBackEnd;
                this.GotoCallBackEnd = null;
                callback.Invoke();
            }
        }

        /// <summary>
        /// Maps a swipe direction to the next cell index. E.g. RIGHT_TO_LEFT moves to col + 1, and
        /// BOTTOM_TO_TOP to row + 1.
        /// </summary>
        public void DirectionGetNextCell(GestureEvent.DIRECTION dir, ref int col, ref int row)
        {
            switch (dir)
            {
                case GestureEvent.DIRECTION.BOTTOM_TO_TOP: row++; break;
                case GestureEvent.DIRECTION.TOP_TO_BOTTOM: row--; break;
                case GestureEvent.DIRECTION.LEFT_TO_RIGHT: col--; break;
                case GestureEvent.DIRECTION.RIGHT_TO_LEFT: col++; break;
            }
        }
        
        public Point GotoPage(Point point, GestureEvent.DIRECTION dir, EasingFunctionBase easing = null, int frames = 20)
        {
            Size size = CellSize;
            // With snapping on and a valid SnapSize, pages follow the snap size instead of
            // CellSize.
            if (SnapEnable && !SnapSize.IsEmpty && SnapSize.Width > 0 && SnapSize.Height > 0) size = SnapSize;
            return GotoPage(point, dir, size, new Vector(0, 0), easing, frames);
        }

        public Point GotoPage(Point point, GestureEvent.DIRECTION dir, Size size, Vector offset, EasingFunctionBase easing = null, int frames = 20)
        {
            int col, row;
            GetCellFromPointGlobal(point, size, out col, out row);
            ICell cell = GetCellNormalized(col, row);
            // When the slot at the point is empty no goto starts and (0,0) is returned.
            if (cell != null) return GotoPage(dir, size, offset, ref col, ref row, easing, frames);
            return new Point(0, 0);

        }

        public Point GotoPage(GestureEvent.DIRECTION dir, Size size, Vector offset, ref int col, ref int row, EasingFunctionBase easing = null, int frames = 20)
        {
            // A page goto keeps the current modes, so a LIMIT grid stays limited during the move.
            this.GotoDisableMode = false;
            Point rotCenter;
            // With centered snap alignment the next cell moves to the grid center (minus offset);
            // otherwise the next cell takes the current cell's place, whose center is taken before
            // the index changes.
            if (SnapHorizzontalAllign == CELL_HORIZZONTAL_ALLIGN.CENTER && SnapVerticalAllign == CELL_VERTICAL_ALLIGN.CENTER)
            {
                DirectionGetNextCell(dir, ref col, ref row);
                rotCenter = VisibleMatrix.Transform(new Point(-offset.X, -offset.Y));
            }
            else
            {
                rotCenter = GetPointGlobalFromCell(col, row, size, CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN.CENTER);
                rotCenter.Offset(offset.X, offset.Y);
                DirectionGetNextCell(dir, ref col, ref row);
            }
            Point newLocation = GetPointGlobalFromCell(col, row, size, CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN.CENTER);

            GotoAnimationFrames = frames;
            // Default page easing decelerates toward the end; the return value is the new cell
            // center in global coordinates.
            GotoEasing = (easing == null) ? new CircleEase() { EasingMode = EasingMode.EaseOut } : easing;
            GotoStart(newLocation, rotCenter);
            return newLocation;
        }

        public bool GotoCellChildVisible(ICell cell, Action callback = null, bool inCenter = false)
        {
            int col, row;
            GetCellContentRelative(cell, out col, out row);
            return GotoCellChildVisible(col, row, callback, inCenter);
        }

        /// <summary>
        /// Scrolls just enough to show a cell that is partly or fully out of view; returns true
        /// only when a goto was started.
        /// </summary>
        public bool GotoCellChildVisible(int col, int row, Action callback = null, bool inCenter = false)
        {
            //caso limite di un solo cell grid
            if (this.ModeHorizontal == MODE.LIMIT && this.ModeVertical == MODE.LIMIT && Math.Abs(this.Size.Width - this.GridSize.Width) < 2 && Math.Abs(this.Size.Height - this.GridSize.Height) < 2)
                return false;

            CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER;
            CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER;
            // Visible part of the cell relative to the grid's full Size, with 1-pixel tolerance
            // when compared below.
            Rect rectVisible = CalculateCrop(col, row, true);
            Rect rectCell = this.GetCellRect(col, row);

            bool isMissing = false;

            if (rectVisible.IsEmpty)
            {
                isMissing = true;
            }
            else
            {
                if (Math.Abs(rectVisible.Size.Width - rectCell.Size.Width) > 1)
                {
                    // Visible part starting inside the view means the right part is cut, so the
                    // cell is aligned RIGHT; otherwise LEFT. E.g. cell 300..400, translate −350,
                    // width 800: visible width 50 at Left 0, so LEFT.
                    if (!inCenter) horiz = rectVisible.Left > 0 ? CELL_HORIZZONTAL_ALLIGN.RIGHT : CELL_HORIZZONTAL_ALLIGN.LEFT;
                    isMissing = true;
                }
                if (Math.Abs(rectVisible.Size.Height - rectCell.Size.Height) > 1)
                {
                    if (!inCenter) vert = rectVisible.Top > 0 ? CELL_VERTICAL_ALLIGN.BOTTOM : CELL_VERTICAL_ALLIGN.TOP;
                    isMissing = true;
                }
            }

            if (isMissing)
            {
                // A quick 10-frame goto without scaling that keeps the current modes.
                GotoAnimationFrames = 10;
                GotoDisableMode = false;
                GotoCallBackEnd = callback;
                GotoCell(col, row, false, true, horiz, vert);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recursion, posiziona in modo da rendere visibile la cell indicata dalla coordinata point.
        /// </summary>
        /// <param name="callback">L'ultima azione di goTocel</param>
        /// <param name="fncBreak">Condizione di interrompimento.</param>
        public void GotoCellForVisible(Point pointGlobal, out int col, out int row, out ICell cell, Action callback = null, Predicate<ICell> fncBreak = null)
        {
            // Descends through nested grids at a global point, scrolling each level so its cell is
            // visible; the callback is attached to the first grid that started a goto, or called
            // at once if none moved; fncBreak returning false stops the descent.
            TangibleGrid parent = this;
            row = 0;
            col = 0;
            cell = null;
            Boolean isMissing = false;
            do
            {
                parent.GetCellFromPointGlobal(pointGlobal, out col, out row, false);
                // Every level is checked and may start its own goto; only the first one carries
                // the callback.
                if (parent.GotoCellChildVisible(col, row) && !isMissing)
                {
                    parent.GotoCallBackEnd = callback;
                    isMissing = true;
                }

                cell = parent.GetCellNormalizedNoLink(col, row);
                if (fncBreak != null && !fncBreak(cell)) break;
                parent = cell as TangibleGrid;
            } while (parent != null);
            if(!isMissing&&callback!=null) callback();
        }

        /// <summary>
        /// Recursion for all grid with same point.
        /// </summary>
        /// <param name="fncBreak">condizione di interrompimento.</param>
        public void ForAllCell(Point point, out int col, out int row,out ICell cell, Predicate<ICell> fncBreak = null)
        {
            // Descends from this grid through the nested grids at a point, ending at the deepest
            // cell or when fncBreak returns false; col and row are those of the last grid visited.
            TangibleGrid parent = this;
            row = 0;
            col = 0;
            cell = null;
            do
            {
                parent.GetCellFromPointGlobal(point, out col, out row, false);
                cell = parent.GetCellNormalizedNoLink(col, row);
                if (fncBreak != null && !fncBreak(cell)) break;
                parent = cell as TangibleGrid;
            } while (parent != null);
        }

        /// <summary>
        /// Depth-first visit of every cell of type T in this grid and every nested grid; empty
        /// slots are skipped.
        /// </summary>
        public void ForAllCell<T>(Action<T> actEach, bool includeRoot = false) where T : class ,ICell
        {
            if (includeRoot)
            {
                T itemRoot = this as T;
                if (itemRoot != null) actEach(itemRoot);
            }
            foreach (ICell itemCell in Cells)
            {
                T item = itemCell as T;
                if (item != null) actEach(item);
                TangibleGrid grid = itemCell as TangibleGrid;
                if (grid != null) grid.ForAllCell(actEach, includeRoot);
            }
        }

        /// <summary>
        /// Depth-first search returning the first cell of type T, at any depth, accepted by the
        /// predicate; this grid itself is not tested.
        /// </summary>
        public T ForAllCell<T>(Predicate<T> prdEach) where T : class, ICell
        {
            foreach (ICell itemCell in Cells)
            {
                T item = itemCell as T;
                if (item != null && prdEach(item)) return item;
                TangibleGrid grid = itemCell as TangibleGrid;
                if (grid != null)
                {
                    T found = grid.ForAllCell(prdEach);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the action on this grid and then on each ancestor up to the root.
        /// </summary>
        public void ForAllParent(Action<TangibleGrid> actEach)
        {
            TangibleGrid grid = this;
            do
            {
                actEach(grid);
                grid = grid.ParentGrid;
            } while (grid != null);
        }

        #endregion

        #region Trasformation links

        /// <summary>
        /// Link for translation and core update.
        /// </summary>
        private LINK_MODE _LinkTranslation = LINK_MODE.THIS;

        /// <summary>
        /// Link for translation and core update.
        /// </summary>
        public LINK_MODE LinkTranslation
        {
            get { return _LinkTranslation; }
            set
            {
                // The caches are cleared before the value changes and are recomputed lazily on the
                // next read of the resolved grids.
                this.InvalidateLinkedGrids();
                _LinkTranslation = value;
            }
        }

        /// <summary>
        /// Link for scale.
        /// </summary>
        private LINK_MODE _LinkScale = LINK_MODE.ROOT;

        /// <summary>
        /// Link for scale.
        /// </summary>
        public LINK_MODE LinkScale
        {
            get { return _LinkScale; }
            set
            {
                this.InvalidateLinkedGrids();
                _LinkScale = value;
            }
        }

        /// <summary>
        /// Link for rotate.
        /// </summary>
        private LINK_MODE _LinkRotate = LINK_MODE.ROOT;

        /// <summary>
        /// Link for rotate.
        /// </summary>
        public LINK_MODE LinkRotate
        {
            get { return _LinkRotate; }
            set
            {
                this.InvalidateLinkedGrids();
                _LinkRotate = value;
            }
        }

        /// <summary>
        /// A grid can be dragged only when it and every grid in its GridTranslation chain allow
        /// dragging.
        /// </summary>
        public bool IsDraggableParent
        {
            get
            {
                if (!IsDraggable) return false;
                if (GridTranslation == null || GridTranslation == this) return true;
                return GridTranslation.IsDraggableParent;
            }
        }

        private TangibleGrid _GridRoot;
        /// <summary>
        /// Grid parent di basso livello con LinkTranslation=THIS
        /// </summary>
        public TangibleGrid GridRoot
        {
            get
            {
                // When no root is stored, each read walks up ParentGrid to the topmost grid and
                // does not cache the result.
                if (_GridRoot == null)
                {
                    TangibleGrid ret = this;
                    while (ret.ParentGrid != null) ret = ret.ParentGrid;
                    return ret;
                }
                return _GridRoot;
            }
            private set { _GridRoot = value; }
        }

        private TangibleGrid _GridTranslation;
        /// <summary>
        /// Grid temporaneo per l'elasticità.
        /// </summary>
        internal TangibleGrid GridTranslation
        {
            get
            {
                // Resolves and caches the grid that receives this grid's drag: ROOT jumps to the
                // root, PARENT moves up one, THIS stays unless the grid cannot scroll.
                if (_GridTranslation == null)
                {
                    _GridTranslation = this;
                    while (_GridTranslation.ParentGrid != null)
                    {
                        switch (_GridTranslation.LinkTranslation)
                        {
                            case LINK_MODE.ROOT: _GridTranslation = GridRoot; continue;
                            case LINK_MODE.PARENT: _GridTranslation = _GridTranslation.ParentGrid; continue;
                            case LINK_MODE.THIS:
                                // A LIMIT grid whose content matches its size (ratio within
                                // 0.999..1.1 on both axes) cannot scroll, so its drag goes to the
                                // parent; the last test reads this grid's flag, not the
                                // candidate's. E.g. Size 800x600 and GridSize 800x600 give ratio
                                // 1.
                                if (_GridTranslation.ModeHorizontal == MODE.LIMIT &&
                                    _GridTranslation.ModeVertical == MODE.LIMIT &&
                                    _GridTranslation.GridSize.Height / _GridTranslation.Size.Height > 0.999 &&
                                    _GridTranslation.GridSize.Height / _GridTranslation.Size.Height < 1.1 &&
                                    _GridTranslation.GridSize.Width / _GridTranslation.Size.Width > 0.999 &&
                                    _GridTranslation.GridSize.Width / _GridTranslation.Size.Width < 1.1 &&
                                    IsUpdateOutLimitTrasmitParent)
                                {
                                    _GridTranslation = _GridTranslation.ParentGrid;
                                    continue;
                                }
                                break;
                        }
                        break;
                    }
                }
                return _GridTranslation;
            }
            set { _GridTranslation = value; }
        }

        /// <summary>
        /// Grid temporaneo per l'elasticità.
        /// IMPORTANT Non usare metodi Set o GET in questo metodo.
        /// </summary>
        internal TangibleGrid GridScale
        {
            get
            {
                // Resolves and caches the grid that owns this grid's scale by following LinkScale
                // until a THIS link or the root.
                if (_GridScale == null)
                {
                    _GridScale = this;
                    while (_GridScale.ParentGrid != null && _GridScale.LinkScale != LINK_MODE.THIS)
                    {
                        switch (_GridScale.LinkScale)
                        {
                            case LINK_MODE.ROOT: _GridScale = GridRoot; continue;
                            case LINK_MODE.PARENT: _GridScale = _GridScale.ParentGrid; continue;
                        }
                        break;
                    }
                }
                return _GridScale;
            }
            set { _GridScale = value; }
        }

        /// <summary>
        /// Grid temporaneo per l'elasticità.
        /// IMPORTANT Non usare metodi Set o GET in questo metodo.
        /// </summary>
        internal TangibleGrid GridRotate
        {
            get
            {
                // Same resolution as GridScale, following LinkRotate.
                if (_GridRotate == null)
                {
                    _GridRotate = this;
                    while (_GridRotate.ParentGrid != null && _GridRotate.LinkRotate != LINK_MODE.THIS)
                    {
                        switch (_GridRotate.LinkRotate)
                        {
                            case LINK_MODE.ROOT: _GridRotate = GridRoot; continue;
                            case LINK_MODE.PARENT: _GridRotate = _GridRotate.ParentGrid; continue;
                        }
                        break;
                    }
                }
                return _GridRotate;
            }
            set { _GridRotate = value; }
        }

        private TangibleGrid _GridScale;
        private TangibleGrid _GridRotate;

        /// <summary>
        /// Clears the cached root and linked grids of this grid and every nested grid, since each
        /// child resolves through its ancestors.
        /// </summary>
        private void InvalidateLinkedGrids()
        {
            this.ForAllCell<TangibleGrid>(delegate(TangibleGrid tg)
            {
                tg.GridRoot = null;
                tg.GridTranslation = null;
                tg.GridRotate = null;
                tg.GridScale = null;
            }, true);
        }

        #endregion

        #region Touch Gesture Logic

        /// <summary>
        /// Raised with the smoothed scale factor and gesture center whenever a touch frame scales
        /// by something other than 1.
        /// </summary>
        public event Action<TangibleGrid, double, Point> OnTouchGestureZoom;

        protected override TangibleBase GestureParent()
        {
            return ParentGrid;
        }

        /// <summary>
        /// Impostare il manager per la gestione degli eventi esterni al playGround.
        /// </summary>
        override public CursorsManagerBase Manager
        {
            internal set
            {
                base.Manager = value;
                // Reassigning each cell's ParentGrid passes the manager down, because the
                // ParentGrid setter copies the parent's manager.
                if (Manager != null)
                    foreach (ICell cell in Cells)
                        if (cell != null)
                            cell.ParentGrid = this;
            }
        }

        /// <summary>
        /// Notofica l'evento ANCHE all'esecuzione del dispose.
        /// </summary>
        /// <param name="tpoint"></param>
        override protected internal void OnAddCursor(TangiblePoint tpoint)
        {
            // A new touch stops any release animation on this grid and its ancestors and restarts
            // the smoothing history.
            ClearAtRestAnimation();
            OldTranslate = null;
            OldScale = Double.NaN;
            OldRotate = Double.NaN;
            base.OnAddCursor(tpoint);
        }

        override protected internal Boolean OnRemoveCursor(TangiblePoint tp, EventGestureCursor.PARAM par)
        {
            // Only the last lifted point starts release effects; earlier lifts just go to the base
            // class.
            if (TangiblePoints.ContainsValue(tp))
            {
                if (TangiblePoints.Count == 1)
                {
                    // Walks up from this grid; each grid that moved during the touch starts its
                    // at-rest effect with the spin and gets its pass-through thresholds back.
                    Vector spin = TangiblePoint.GetSpin(TangiblePoints.Values);
                    TangibleGrid grid = this;
                    do
                    {
                        if (grid.IsAnimationToRelease)
                        {
                            grid.StartAtRest(spin);
                            grid.IsAnimationToRelease = false;
                            grid.LimitHorizTmpMinDelta = grid.LimitHorizMinDelta;
                            grid.LimitVerticalTmpMinDelta = grid.LimitVerticalMinDelta;

                            if (!grid.IsUpdateOutLimitTrasmitParent) spin = new Vector(0, 0);

                            // The spin moves up only on an axis where this grid is LIMIT and
                            // pinned at an edge, so a scroll already at its end flings the parent
                            // instead.
                            if (!(grid.ModeHorizontal == TangibleGrid.MODE.LIMIT && ((grid.ContentTransform.Location.X >= 0) || (-grid.ContentTransform.Location.X + grid.Size.Width == grid.GridSize.Width)))) spin.X = 0;
                            if (!(grid.ModeVertical == TangibleGrid.MODE.LIMIT && ((grid.ContentTransform.Location.Y >= 0) || (-grid.ContentTransform.Location.Y + grid.Size.Height == grid.GridSize.Height)))) spin.Y = 0;
                        }
                        // Once the remaining spin is under 2 on both axes, no further parents
                        // receive it.
                        if (Math.Abs(spin.X) < 2 && Math.Abs(spin.Y) < 2) break;
                        grid = grid.ParentGrid;
                    } while (grid != null);
                }
                return base.OnRemoveCursor(tp, par);
            }
            return false;
        }

        public TangibleGrid.TYPE_SCROLLING TypeScrolling
        {
            // E.g. both LIMIT with GridSize 1200x600 in a 800x600 grid is HORIZONTAL; mixed LOOP
            // and LIMIT decide by mode alone.
            get
            {
                TangibleGrid.TYPE_SCROLLING ret = TangibleGrid.TYPE_SCROLLING.FREE;
                if (ModeHorizontal == TangibleGrid.MODE.LOOP && ModeVertical == TangibleGrid.MODE.LIMIT) ret = TangibleGrid.TYPE_SCROLLING.HORIZONTAL;
                else if (ModeHorizontal == TangibleGrid.MODE.LIMIT && ModeVertical == TangibleGrid.MODE.LOOP) ret = TangibleGrid.TYPE_SCROLLING.VERTICAL;
                else if (GridSize.Width > Size.Width && GridSize.Height <= Size.Height) ret = TangibleGrid.TYPE_SCROLLING.HORIZONTAL;
                else if (GridSize.Width <= Size.Width && GridSize.Height > Size.Height) ret = TangibleGrid.TYPE_SCROLLING.VERTICAL;
                else ret = TangibleGrid.TYPE_SCROLLING.BLOCK;
                return ret;
            }
        }

        /// <summary>
        /// Centro l'oggetto in base alla posizizone dei cursori.
        /// </summary>
        override protected void OnUpdateCursorsPoints()
        {
            // When another grid owns this grid's scale and also receives its drag, the points are
            // handed to it and processed once in its post-update pass, so a pinch across child and
            // parent acts as one gesture.
            if (GridScale != this && GridTranslation == GridScale)//basso livello null->pointerFather
            {
                if (!Manager.ListPostUpdate.Contains(GridScale))
                    Manager.ListPostUpdate.Add(GridScale);

                GridScale.TangiblePointsFromChildGrid.AddRange(TangiblePoints.Values);
            }
            else SetTransformContentFromPoints(TangiblePoints.Values);
            base.OnUpdateCursorsPoints();
        }

        public override void OnUpdateCursorsPointsPost()
        {
            // Processes the grid's own points together with those forwarded by child grids this
            // frame, then empties the forwarded list.
            SetTransformContentFromPoints(TangiblePoints.Values.Concat(TangiblePointsFromChildGrid));
            TangiblePointsFromChildGrid.Clear();
            base.OnUpdateCursorsPointsPost();
        }

        #endregion

        #region HitTest Logic

        /// <summary>
        /// Verifica se nel punto corrente c'è una griglia annindata ma il punto deve essere relativo alla griglia stessa.
        /// </summary>
        public override TangibleBase HitTest(Point point, bool ignoreUntouchable = false)
        {
            // Base hits (such as tabs) take priority; otherwise the cell under the point decides.
            TangibleBase tangibleBase = base.HitTest(point, ignoreUntouchable);
            if (tangibleBase != null) return tangibleBase;

            if (Cols == 0 || Rows == 0) return null;

            LastCellHit = GetCellFromPointGlobal(point);
            if (LastCellHit != null)
            {
                // A link slot is resolved to its master so a joined group hit-tests as one cell.
                if (LastCellHit is CellLink) LastCellHit = Cells[((CellLink)LastCellHit).Col, ((CellLink)LastCellHit).Row];
                TangibleGrid childGrid = LastCellHit as TangibleGrid;
                if (childGrid != null)
                {
                    TangibleGrid childHit = childGrid.HitTest(point, ignoreUntouchable) as TangibleGrid;
                    // A child grid that shows its preview is hit as a whole, so this grid is
                    // returned instead of its inner grids.
                    if (childHit != null && childGrid.PreviewState != PREVIEW_STATE.SHOW) return childHit;
                }
                return this;
            }
            return null;
        }

        /// <summary>
        /// Return in list the avatar colliding and visible.
        /// </summary>
        public override void ChildHitTest(AvatarBase avatar, ref List<AvatarBase> avatarsCollide, out List<AvatarBase> avatarsNew, out List<AvatarBase> avatarsOld)
        {
            // Collision tracking among sibling tabs: geometries are built from each tab's avatar
            // size and PositionInit, and the lists report which avatars started and stopped
            // colliding.
            Tab tab = avatar.Parent as Tab;
            if (tab == null)
            {
                // A non-tab avatar collides with nothing, so all previous collisions become old
                // ones and the list is emptied.
                avatarsNew = null;
                avatarsOld = avatarsCollide.ToList();
                avatarsCollide.Clear();
                return;
            }

            //disegno geometria del tab
            Geometry geometryTab = new RectangleGeometry(new Rect(new Point(-tab.Avatar.Size.Width / 2, -tab.Avatar.Size.Height / 2), tab.Avatar.Size));
            geometryTab.Transform = new MatrixTransform(tab.PositionInit.Matrix);

            List<AvatarBase> avatarCollideNew = new List<AvatarBase>();
            foreach (TangibleBase child in Child)
            {
                Tab tabOther = child as Tab;
                if (tabOther == null || tabOther == tab || !tabOther.Avatar.IsCreate) continue;

                //disegno geometria del collider
                Geometry geometryColliderTab = new RectangleGeometry(new Rect(new Point(-tabOther.Avatar.Size.Width / 2, -tabOther.Avatar.Size.Height / 2), tabOther.Avatar.Size));
                geometryColliderTab.Transform = new MatrixTransform(tabOther.PositionInit.Matrix);

                IntersectionDetail detail = geometryTab.FillContainsWithDetail(geometryColliderTab);
                // Any overlap counts: partial intersection or one fully containing the other.
                if (detail == IntersectionDetail.Intersects || detail == IntersectionDetail.FullyContains || detail == IntersectionDetail.FullyInside)
                    avatarCollideNew.Add(tabOther.Avatar);
            }

            avatarsNew = avatarCollideNew.Except(avatarsCollide).ToList();
            avatarsOld = avatarsCollide.Except(avatarCollideNew).ToList();
            avatarsCollide = avatarCollideNew;
        }

        #endregion

        #region Methods for tranlsate point coord to col row

        /// <summary>
        /// The point is Global.
        /// </summary>
        public Point GetPointGlobalFromCell(int col, int row, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER)
        {
            return GetPointGlobalFromCell(col, row, CellSize, horiz, vert);
        }

        public Point GetPointGlobalFromCell(int col, int row, Size size, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER)
        {
            Point point = GetPointLocalFromCell(col, row, size, horiz, vert);
            return GridMatrix.Transform(point);
        }

        /// <summary>
        /// The point is relative to its parent.
        /// </summary>
        public Point GetPointLocalFromCell(int col, int row, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER)
        {
            return GetPointLocalFromCell(col, row, CellSize, horiz, vert);
        }

        /// <summary>
        /// Plain slot point without wrapping or joined rects. E.g. col 2, row 2, cell 100x100,
        /// RIGHT and CENTER give (300, 250); negative indices give negative coordinates for looped
        /// copies.
        /// </summary>
        public Point GetPointLocalFromCell(int col, int row, Size size, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER)
        {
            double x = col * size.Width;
            double y = row * size.Height;
            switch (horiz)
            {
                case CELL_HORIZZONTAL_ALLIGN.CENTER: x += size.Width / 2; break;
                case CELL_HORIZZONTAL_ALLIGN.RIGHT: x += size.Width; break;
            }
            switch (vert)
            {
                case CELL_VERTICAL_ALLIGN.CENTER: y += size.Height / 2; break;
                case CELL_VERTICAL_ALLIGN.BOTTOM: y += size.Height; break;
            }
            return new Point(x, y);
        }

        /// <summary>
        /// Uses the real slot rect, so for a joined group the point refers to the whole group and
        /// looped indices are allowed.
        /// </summary>
        public Point GetPointLocalFromRealCell(int col, int row, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER)
        {
            Rect rect = GetCellRect(col, row);
            Point point = rect.TopLeft;
            switch (horiz)
            {
                case CELL_HORIZZONTAL_ALLIGN.CENTER: point.Offset(rect.Width / 2, 0); break;
                case CELL_HORIZZONTAL_ALLIGN.RIGHT: point.Offset(rect.Width, 0); break;
            }
            switch (vert)
            {
                case CELL_VERTICAL_ALLIGN.CENTER: point.Offset(0, rect.Height / 2); break;
                case CELL_VERTICAL_ALLIGN.BOTTOM: point.Offset(0, rect.Height); break;
            }
            return point;
        }

        public Point GetPointGlobalFromRealCell(int col, int row, CELL_HORIZZONTAL_ALLIGN horiz = CELL_HORIZZONTAL_ALLIGN.CENTER, CELL_VERTICAL_ALLIGN vert = CELL_VERTICAL_ALLIGN.CENTER)
        {
            Point point = GetPointLocalFromRealCell(col, row, horiz, vert);
            return GridMatrix.Transform(point);
        }

        #endregion

        #region Method For Get cell

        /// <summary>
        /// Verifica se il point è stato colplito.
        /// Il point passeto è relativo alle celle.
        /// </summary>
        public ICell GetCellFromPointGlobal(Point point)
        {
            // Null when the point misses; a CellLink is returned as it is, not resolved to its
            // master.
            int col, row;
            return GetCellFromPointGlobal(point, out col, out row) ? Cells[col, row] : null;
        }

        public bool GetCellFromPointGlobal(Point point, out int col, out int row)
        {
            point = GridMatrixInv.Transform(point);
            // Only the root tests the visible rect; nested grids rely on their parent having hit
            // them.
            if (GridRoot != this || HitVisibleRectLocal(point))
                if (Cols > 0 && Rows > 0)
                {
                    // Wraps into one copy of the grid so looped copies map to the original cells.
                    // E.g. GridSize width 300 and local x −50 give −50, then 250, column 2 for
                    // cells 100 wide.
                    point.X = point.X % GridSize.Width; point.Y = point.Y % GridSize.Height;
                    if (point.X < 0) point.X = GridSize.Width + point.X;
                    if (point.Y < 0) point.Y = GridSize.Height + point.Y;
                    col = (int)Math.Floor(point.X / CellSize.Width);
                    row = (int)Math.Floor(point.Y / CellSize.Height);
                    return true;
                }
            col = -1; row = -1;
            return false;
        }

        /// <summary>
        /// No wrapping unless loop is set, so results outside 0..Cols−1 denote looped copies.
        /// </summary>
        public void GetCellFromPointLocal(Point point, Size sizeCells, out int col, out int row, bool loop = false)
        {
            col = (int)Math.Floor(point.X / sizeCells.Width);
            row = (int)Math.Floor(point.Y / sizeCells.Height);
            if (loop) NormalizeColAndRow(ref col, ref row);
        }

        public void GetCellFromPointGlobal(Point point, Size sizeCells, out int col, out int row, bool loop = false)
        {
            Point pointLocal = GridMatrixInv.Transform(point);
            GetCellFromPointLocal(pointLocal, sizeCells, out col, out row, loop);
        }

        public void GetCellFromPointGlobal(Point point, out int col, out int row, bool loop)
        {
            GetCellFromPointGlobal(point, CellSize, out col, out row, loop);
        }

        public void GetCellFromPointGlobal(Point point, out int col, out int row, out ICell cell)
        {
            this.GetCellFromPointGlobal(point, out col, out row, false);
            cell = GetCellNormalized(col, row);
            if (cell is CellLink)
            {
                CellLink cl = cell as CellLink;
                // A link is resolved through its own grid to the master cell of the group.
                cell = cl.ParentGrid.GetCell(cl.Col, cl.Row);
            }
        }

        /// <summary>
        /// Active Cell Hittest.
        /// </summary>
        public ICell LastCellHit = null;

        public bool HitVisibleRect(Point point)
        {
            point = GridMatrixInv.Transform(point);
            return HitVisibleRectLocal(point);
        }

        /// <summary>
        /// Visible area in content units: it starts at the negated translation and its size is
        /// divided by the scale. E.g. translate (−200, 0), scale 2, VisibleRect 800x600 gives (200,
        /// 0, 400, 300).
        /// </summary>
        public bool HitVisibleRectLocal(Point point)
        {
            Rect rect = VisibleRect;
            rect.X = -ContentTransform.Location.X;
            rect.Y = -ContentTransform.Location.Y;
            rect.Width /= ContentTransform.Scale ?? 1;
            rect.Height /= ContentTransform.Scale ?? 1;
            return rect.Contains(point);
        }

        #endregion

        #region Internal evaluation

        /// <summary>
        /// Calcola il delta tra content precedente e nuovo. 
        /// </summary>
        private bool SetTransformContentFromPoints(IEnumerable<TangiblePoint> tangiblePoints)
        {
            // Turns this frame's touch points into a translate, scale and rotate offset; nothing
            // happens when dragging is not allowed or a goto runs in this grid or any ancestor.
            if (!IsDraggableParent) return false;
            if (IsInGotoOrParent) return false;

            Double scaleV;
            Vector translateVector;
            Double rotateAngle;
            Point? rotateCenter;
            TangiblePoint.GetTranformation(tangiblePoints, out translateVector, out scaleV, out rotateAngle, out rotateCenter);

            if (!GridTranslation.IsTouchTranslateEnable) translateVector = new Vector(0, 0);
            else
            {
                ApplyDragCoefficient(ref translateVector);
                if (this.SmoothTranslate != 0 && OldTranslate != null)
                    translateVector = new Vector(this.SmoothTranslate * (((Vector)this.OldTranslate).X - translateVector.X) + translateVector.X,
                                                 this.SmoothTranslate * (((Vector)this.OldTranslate).Y - translateVector.Y) + translateVector.Y);
                OldTranslate = translateVector;
            }

            // Rotation is passed in radians through RotationRadian below.
            if (!GridRotate.IsTouchRotateEnable) rotateAngle = 0;
            else
            {
                if (!Double.IsNaN(OldRotate)) rotateAngle = this.SmoothRotate * (OldRotate - rotateAngle) + rotateAngle;
                OldRotate = rotateAngle;
            }

            // With scale disabled or inhibited, the factor becomes 1, and OldScale records that 1
            // for the next blend.
            if (!GridScale.IsTouchScaleEnable || (InibitionScaleWhitMinTranslate != Double.MaxValue && translateVector.Length > InibitionScaleWhitMinTranslate)) scaleV = 1;
            else
            {
                if (!Double.IsNaN(OldScale)) scaleV = this.SmoothScale * (OldScale - scaleV) + scaleV;
                if (scaleV != 1 && rotateCenter != null && OnTouchGestureZoom != null) OnTouchGestureZoom(this, scaleV, (Point)rotateCenter);
            }
            OldScale = scaleV;

            // As an offset the values compose with whatever is already pending for the linked
            // grids this frame.
            SetNextTransformContentOffset(new GridTransform() { Translate = translateVector, Scale = scaleV, RotationRadian = rotateAngle, Center = rotateCenter });

            return true;
        }

        /// <summary>
        /// Stoppa l'animazione in esecuzione rimuovendo il contact.
        /// </summary>
        private void ClearAtRestAnimation()
        {
            // Walks from this grid to the root and stops each grid that moved during the last
            // touch, along with the grids chained to this one.
            for (TangibleGrid grid = this; grid != null; grid = grid.ParentGrid)
                if (grid.IsAnimationToRelease)
                {
                    grid.StopAtRest();
                    foreach (GridChain chain in ChainsTranslation) chain.LinkedGrid.StopAtRest();
                    grid.IsAnimationToRelease = false;
                }
        }

        public void ClearAllAtRestAnimation()
        {
            // Removes cursors and stops release effects here and in every nested grid except those
            // showing their preview.
            RemoveAllCursors();
            this.StopAtRest();
            foreach (GridChain chain in ChainsTranslation) chain.LinkedGrid.StopAtRest();
            this.IsAnimationToRelease = false;
            foreach (ICell itemCell in Cells)
            {
                TangibleGrid grid = itemCell as TangibleGrid;
                if (grid != null && grid.PreviewState != PREVIEW_STATE.SHOW) grid.ClearAllAtRestAnimation();
            }
        }
        #endregion

        #region Property Changed logic

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Used only for identification; its setter notifies like the other properties.
        /// </summary>
        private string _Name = String.Empty;
        public virtual string Name { get { return _Name; } set { _Name = value; NotifyPropertyChanged("Name"); } }

        #endregion

        #region Cells structure

        /// <summary>
        /// Cells of grid.
        /// </summary>
        protected ICell[,] Cells;

        /// <summary>
        /// Rect occupied by every cell (joined cells share the same rect).
        /// </summary>
        protected Rect[,] CellsRect;

        /// <summary>
        /// Backing fields; SetDimension writes the counts directly and the public setters route
        /// through it.
        /// </summary>
        private Size _GridSize;
        private Size _CellSize;
        private int _Cols;
        private int _Rows;

        public TangibleGrid(int cols, int rows)
        {
            // PositionInit is set before Size because the Size setter reads PositionInit.Matrix;
            // CellSize after SetDimension recomputes GridSize with a valid cell size.
            PositionInit = Position.GetIdentity();
            VisibleMatrix = new Matrix();
            SetDimension(cols, rows);
            CellSize = new Size(100, 100);
            Size = new Size(200, 200);
            ClearBufferCells();
            InitGoto();
        }

        /// <summary>
        /// Enumerates the raw 2D array, column by column with the row index varying fastest,
        /// including null slots and links.
        /// </summary>
        public IEnumerable CellsEnumerable
        {
            get { return Cells; }
        }

        public virtual Size GridSize
        {
            get { return _GridSize; }
            protected set
            {
                // GridTranslation depends on the ratio of GridSize to Size, so the cached linked
                // grids are cleared.
                this.InvalidateLinkedGrids();
                _GridSize = value;
            }
        }

        public Size CellSize
        {
            get { return _CellSize; }
            set
            {
                _CellSize = value;
                // Empty or zero sizes throw, since index and crop maths divide by the cell size.
                if (value.IsEmpty || value.Width == 0 || value.Height == 0) throw new Exception("parameter 'CellSize' not valid");
                GridSize = new Size(Cols * CellSize.Width, Rows * CellSize.Height);
                // Joined-cell rects depend on CellSize, so every cached rect is dropped and
                // recomputed on demand.
                ClearAllCellRect();
            }
        }

        public int Cols
        {
            get { return _Cols; }
            set
            {
                if (value == _Cols) return;
                // Growing keeps existing cells; shrinking destroys those beyond the new count (see
                // SetDimension).
                SetDimension(value, Rows);
            }
        }

        public int Rows
        {
            get { return _Rows; }
            set
            {
                if (value == _Rows) return;
                SetDimension(Cols, value);
            }
        }

        public void AddCol(int index, ICell[] acol = null)
        {
            // Grows first, then walks from the last column down to index shifting each column
            // right, so no slot is overwritten before it has been moved. E.g. inserting at 1 into
            // 3 columns moves 2 to 3, then 1 to 2, then fills 1.
            SetDimension(Cols + 1, Rows);
            for (int col = Cols - 1; col >= index; col--)
                for (int row = 0; row < Rows; row++)
                {
                    if (col == index)
                    {
                        ICell cellLeft = col - 1 >= 0 ? GetCellNormalizedNoLink(col - 1, row) : null;
                        ICell cellRight = col + 1 < Cols ? GetCellNormalizedNoLink(col + 1, row) : null;
                        // When the slots on both sides of the new column belong to the same joined
                        // group, the new slot becomes a link into it so the group stays a
                        // rectangle; otherwise acol supplies the cell or the slot stays empty.
                        if (cellLeft != null && cellRight != null && cellLeft == cellRight) SetCell(col, row, new CellLink(cellLeft.PositionCol, cellLeft.PositionRow));
                        else if (acol == null || row >= acol.Length) SetCell(col, row, null);
                        else SetCell(col, row, acol[row]);
                    }
                    else
                    {
                        Cells[col, row] = Cells[col - 1, row];
                        Cells[col - 1, row] = null;
                        CellsRect[col, row] = CellsRect[col - 1, row];
                        // Cached rects move with their cells by one cell width.
                        if (!CellsRect[col, row].IsEmpty) CellsRect[col, row].Offset(CellSize.Width, 0);
                        CellsRect[col - 1, row] = Rect.Empty;
                        ICell cell = Cells[col, row];
                        if (cell != null)
                        {
                            cell.PositionCol += 1;
                            // Links that pointed at a moved master are retargeted to its new slot;
                            // moved links keep their target.
                            if (!(cell is CellLink))
                                foreach (CellLink link in GetLinkedCell(col - 1, row))
                                {
                                    link.Col = col;
                                    link.Row = row;
                                }
                        }
                    }
                }
        }

        public void AddRow(int index, ICell[] arow = null)
        {
            // Same algorithm as AddCol along rows.
            SetDimension(Cols, Rows + 1);
            for (int col = 0; col < Cols; col++)
                for (int row = Rows - 1; row >= index; row--)
                {
                    if (row == index)
                    {
                        ICell cellTop = row - 1 >= 0 ? GetCellNormalizedNoLink(col, row - 1) : null;
                        ICell cellBottom = row + 1 < Rows ? GetCellNormalizedNoLink(col, row + 1) : null;
                        if (cellTop != null && cellBottom != null && cellTop == cellBottom) SetCell(col, row, new CellLink(cellTop.PositionCol, cellTop.PositionRow));
                        else if (arow == null || col >= arow.Length) SetCell(col, row, null);
                        else SetCell(col, row, arow[col]);
                    }
                    else
                    {
                        Cells[col, row] = Cells[col, row - 1];
                        Cells[col, row - 1] = null;
                        CellsRect[col, row] = CellsRect[col, row - 1];
                        if (!CellsRect[col, row].IsEmpty) CellsRect[col, row].Offset(0, CellSize.Height);
                        CellsRect[col, row - 1] = Rect.Empty;
                        ICell cell = Cells[col, row];
                        if (cell != null)
                        {
                            cell.PositionRow += 1;
                            if (!(cell is CellLink))
                                foreach (CellLink link in GetLinkedCell(col, row - 1))
                                {
                                    link.Col = col;
                                    link.Row = row;
                                }
                        }
                    }
                }
        }

        /// <summary>
        /// Removes a column by shifting every later column left; returns the removed column's
        /// cells, which SetCell has already destroyed and detached, or the cells lost by
        /// SetDimension when there was nothing to collect.
        /// </summary>
        public ICell[] DelCol(int index)
        {
            List<ICell> removed = new List<ICell>();
            for (int col = index; col < Cols; col++)
                for (int row = 0; row < Rows; row++)
                {
                    if (col == index) removed.Add(Cells[col, row]);
                    // Clears the slot before the next column moves in; clearing a master also
                    // empties the slots of its links.
                    SetCell(col, row, null);
                    if (col != Cols - 1)
                    {
                        Cells[col, row] = Cells[col + 1, row];
                        Cells[col + 1, row] = null;
                        CellsRect[col, row] = CellsRect[col + 1, row];
                        if (!CellsRect[col, row].IsEmpty) CellsRect[col, row].Offset(-CellSize.Width, 0);
                        ICell cell = Cells[col, row];
                        if (cell != null)
                        {
                            cell.PositionCol -= 1;
                            if (!(cell is CellLink))
                                foreach (CellLink link in GetLinkedCell(col + 1, row))
                                {
                                    link.Col = col;
                                    link.Row = row;
                                }
                        }
                    }
                }
            ICell[] lost = SetDimension(Cols - 1, Rows);
            if (removed.Count <= 0) return lost;
            return removed.ToArray();
        }

        /// <summary>
        /// Same algorithm as DelCol along rows.
        /// </summary>
        public ICell[] DelRow(int index)
        {
            List<ICell> removed = new List<ICell>();
            for (int col = 0; col < Cols; col++)
                for (int row = index; row < Rows; row++)
                {
                    if (row == index) removed.Add(Cells[col, row]);
                    SetCell(col, row, null);
                    if (row != Rows - 1)
                    {
                        Cells[col, row] = Cells[col, row + 1];
                        Cells[col, row + 1] = null;
                        CellsRect[col, row] = CellsRect[col, row + 1];
                        if (!CellsRect[col, row].IsEmpty) CellsRect[col, row].Offset(0, -CellSize.Height);
                        ICell cell = Cells[col, row];
                        if (cell != null)
                        {
                            cell.PositionRow -= 1;
                            if (!(cell is CellLink))
                                foreach (CellLink link in GetLinkedCell(col, row + 1))
                                {
                                    link.Col = col;
                                    link.Row = row;
                                }
                        }
                    }
                }
            ICell[] lost = SetDimension(Cols, Rows - 1);
            if (removed.Count <= 0) return lost;
            return removed.ToArray();
        }

        /// <summary>
        /// Unisce il gruppo di celle con le celle adiacenti sul lato indicato.
        /// </summary>
        public void CellJoin(int colJoin, int rowJoin, CELL_SIDE side)
        {
            // Extends a joined group by the neighbouring row or column on the given side, joining
            // each edge slot with its neighbour; nothing happens at the grid border.
            ICell[] cells = GetLinkedCell(colJoin, rowJoin, true);
            int colLeft, colRight, rowTop, rowBottom;
            GetSideOfCellsGroup(cells, out colLeft, out colRight, out rowTop, out rowBottom);
            switch (side)
            {
                case CELL_SIDE.RIGHT:
                    if (colRight + 1 < Cols)
                        for (int row = rowTop; row <= rowBottom; row++) CellJoin(colRight, row, colRight + 1, row);
                    break;
                case CELL_SIDE.LEFT:
                    if (colLeft - 1 >= 0)
                        for (int row = rowTop; row <= rowBottom; row++) CellJoin(colLeft, row, colLeft - 1, row);
                    break;
                case CELL_SIDE.TOP:
                    if (rowTop - 1 >= 0)
                        for (int col = colLeft; col <= colRight; col++) CellJoin(col, rowTop, col, rowTop - 1);
                    break;
                case CELL_SIDE.BOTTOM:
                    if (rowBottom + 1 < Rows)
                        for (int col = colLeft; col <= colRight; col++) CellJoin(col, rowBottom, col, rowBottom + 1);
                    break;
            }
        }

        public void CellJoin(int colS, int rowS, int colD, int rowD)
        {
            // Merges the groups of two slots into their bounding rectangle: the source master (or
            // the destination master when the source is empty) moves to the top-left and all other
            // slots become links to it. SetCell destroys whatever it replaces. E.g. joining (1,1)
            // with (2,1) leaves the master at (1,1) and a link at (2,1).
            ICell cellSource = GetCellNormalizedNoLink(colS, rowS);
            ICell cellDest = GetCellNormalizedNoLink(colD, rowD);
            if (cellSource == cellDest) return;
            if (cellSource == null) cellSource = cellDest;

            // An empty slot has no group, so it adds only itself to the rectangle.
            List<ICell> cells = new List<ICell>();
            cells.AddRange(GetLinkedCell(colS, rowS, true) ?? new ICell[0]);
            cells.AddRange(GetLinkedCell(colD, rowD, true) ?? new ICell[0]);

            int colLeft, colRight, rowTop, rowBottom;
            GetSideOfCellsGroup(cells.ToArray(), out colLeft, out colRight, out rowTop, out rowBottom);
            colLeft = Math.Min(colLeft, Math.Min(colS, colD));
            colRight = Math.Max(colRight, Math.Max(colS, colD));
            rowTop = Math.Min(rowTop, Math.Min(rowS, rowD));
            rowBottom = Math.Max(rowBottom, Math.Max(rowS, rowD));
            for (int col = colLeft; col <= colRight; col++)
                for (int row = rowTop; row <= rowBottom; row++)
                {
                    if (col == colLeft && row == rowTop) SetCell(col, row, cellSource);
                    else SetCell(col, row, new CellLink(colLeft, rowTop));
                }
        }

        /// <summary>
        /// Bounding box of a group's slot positions; an empty array leaves left and top at
        /// int.MaxValue and right and bottom at int.MinValue.
        /// </summary>
        public void GetSideOfCellsGroup(ICell[] cells, out int col_left, out int col_right, out int row_top, out int row_bottom)
        {
            if (cells.Length == 1)
            {
                col_left = col_right = cells[0].PositionCol;
                row_bottom = row_top = cells[0].PositionRow;
                return;
            }
            col_left = row_top = int.MaxValue;
            col_right = row_bottom = int.MinValue;
            foreach (ICell cell in cells)
            {
                if (cell.PositionCol < col_left) col_left = cell.PositionCol;
                if (cell.PositionCol > col_right) col_right = cell.PositionCol;
                if (cell.PositionRow < row_top) row_top = cell.PositionRow;
                if (cell.PositionRow > row_bottom) row_bottom = cell.PositionRow;
            }
        }

        /// <summary>
        /// Separa dal gruppo di celle la fila sul lato indicato.
        /// </summary>
        public void CellUnJoint(int colUnjoin, int rowUnjoin, CELL_SIDE side)
        {
            // Splits off the outer row or column of a group of at least two slots on the given
            // side: those slots are emptied directly without destroying, and the rest is rebuilt
            // with the master at its new top-left. E.g. group cols 1..3, RIGHT leaves cols 1..2.
            ICell[] cells = GetLinkedCell(colUnjoin, rowUnjoin, true);
            if (cells.Length < 2) return;
            ICell cellMain = GetCellNormalizedNoLink(colUnjoin, rowUnjoin);
            int colLeft, colRight, rowTop, rowBottom;
            GetSideOfCellsGroup(cells, out colLeft, out colRight, out rowTop, out rowBottom);
            switch (side)
            {
                case CELL_SIDE.RIGHT:
                    if (colRight - colLeft >= 1)
                    {
                        for (int row = rowTop; row <= rowBottom; row++)
                        {
                            Cells[colRight, row] = null;
                            CellsRect[colRight, row] = Rect.Empty;
                        }
                        colRight--;
                    }
                    break;
                case CELL_SIDE.LEFT:
                    if (colRight - colLeft >= 1)
                    {
                        for (int row = rowTop; row <= rowBottom; row++)
                        {
                            Cells[colLeft, row] = null;
                            CellsRect[colLeft, row] = Rect.Empty;
                        }
                        colLeft++;
                    }
                    break;
                case CELL_SIDE.TOP:
                    if (rowBottom - rowTop >= 1)
                    {
                        for (int col = colLeft; col <= colRight; col++)
                        {
                            Cells[col, rowTop] = null;
                            CellsRect[col, rowTop] = Rect.Empty;
                        }
                        rowTop++;
                    }
                    break;
                case CELL_SIDE.BOTTOM:
                    if (rowBottom - rowTop >= 1)
                    {
                        for (int col = colLeft; col <= colRight; col++)
                        {
                            Cells[col, rowBottom] = null;
                            CellsRect[col, rowBottom] = Rect.Empty;
                        }
                        rowBottom--;
                    }
                    break;
            }
            for (int col = colLeft; col <= colRight; col++)
                for (int row = rowTop; row <= rowBottom; row++)
                {
                    if (col == colLeft && row == rowTop) SetCell(col, row, cellMain);
                    else SetCell(col, row, new CellLink(colLeft, rowTop));
                }
        }

        /// <summary>
        /// Copia la matrice sorgente nella destinazione e ritorna gli elementi che non vi entrano.
        /// </summary>
        private static T[] CopyMatrix<T>(T[,] source, T[,] dest)
        {
            // Copies the overlapping region; every source element outside the destination, null or
            // not, is returned.
            List<T> lost = new List<T>();
            for (int col = 0; col < source.GetLength(0); col++)
                for (int row = 0; row < source.GetLength(1); row++)
                {
                    if (col < dest.GetLength(0) && row < dest.GetLength(1)) dest[col, row] = source[col, row];
                    else lost.Add(source[col, row]);
                }
            return lost.ToArray();
        }

        public virtual ICell[] SetDimension(int cols, int rows)
        {
            // Resizes both arrays keeping the overlap; cells that no longer fit are destroyed and
            // returned. The first call, with no cells yet, returns null.
            _Cols = cols;
            _Rows = rows;
            ICell[] lost = null;
            ICell[,] cellsNew = new ICell[cols, rows];
            Rect[,] cellsRectNew = new Rect[cols, rows];
            if (Cells != null)
            {
                lost = CopyMatrix(Cells, cellsNew);
                foreach (ICell cell in lost)
                    if (cell != null) cell.Destroy();
                CopyMatrix(CellsRect, cellsRectNew);
            }
            Cells = cellsNew;
            CellsRect = cellsRectNew;
            GridSize = new Size(Cols * CellSize.Width, Rows * CellSize.Height);
            NotifyPropertyChanged("Cols");
            NotifyPropertyChanged("Rows");
            return lost;
        }

        public ICell GetCell(int col, int row)
        {
            // No wrapping: indices outside the array throw.
            return Cells[col, row];
        }

        public bool GetCellFirstVoid(out int freecol, out int freerow)
        {
            // Scans rows top to bottom and columns left to right; link slots count as occupied.
            freecol = -1;
            freerow = -1;
            for (int row = 0; row < Rows; row++)
                for (int col = 0; col < Cols; col++)
                    if (Cells[col, row] == null)
                    {
                        freecol = col;
                        freerow = row;
                        return true;
                    }
            return false;
        }

        public bool GetCellLastVoid(out int freecol, out int freerow)
        {
            freecol = -1;
            freerow = -1;
            for (int row = Rows - 1; row >= 0; row--)
                for (int col = Cols - 1; col >= 0; col--)
                    if (Cells[col, row] == null)
                    {
                        freecol = col;
                        freerow = row;
                        return true;
                    }
            return false;
        }

        /// <summary>
        /// Ritorna la colonna e la riga della cell relative alla porzione di content visualizzata.
        /// </summary>
        public void GetCellContentRelative(ICell cell, out int col, out int row)
        {
            // Converts a cell's slot into the index of its looped copy nearest the view center.
            // E.g. 3 columns 100 wide, translate −650, view 400 wide: col 0 becomes 6 (600..700),
            // and since the view center 850 is beyond 650 + 150 it becomes 9 (900..1000).
            col = cell.PositionCol;
            row = cell.PositionRow;
            TangibleGrid parent = cell.ParentGrid;
            if (parent == null) return;
            if (parent.ModeHorizontal == MODE.LIMIT && parent.ModeVertical == MODE.LIMIT) return;

            Vector offset = parent.ContentTransform.Translate.Value;
            offset.X = -offset.X;
            offset.Y = -offset.Y;
            if (parent.ModeHorizontal == MODE.LOOP) col += (int)Math.Floor(offset.X / parent.GridSize.Width) * parent.Cols;
            if (parent.ModeVertical == MODE.LOOP) row += (int)Math.Floor(offset.Y / parent.GridSize.Height) * parent.Rows;

            Rect rect = parent.GetCellRect(col, row);
            if (parent.ModeHorizontal == MODE.LOOP && offset.X + parent.Size.Width / 2 / parent.ContentTransform.Scale.Value > rect.X + rect.Width / 2 + parent.GridSize.Width / 2)
                col += parent.Cols;
            if (parent.ModeVertical == MODE.LOOP && offset.Y + parent.Size.Height / 2 / parent.ContentTransform.Scale.Value > rect.Y + rect.Height / 2 + parent.GridSize.Height / 2)
                row += parent.Rows;

            if (parent.GetCellNormalizedNoLink(col, row) != cell) Console.WriteLine("errore ");
        }

        public ICell GetCellNormalized(int col, int row)
        {
            // E.g. with 3 columns, −1 becomes 2 and 4 becomes 1; zero columns or rows would divide
            // by zero.
            NormalizeColAndRow(ref col, ref row);
            return GetCell(col, row);
        }

        public ICell GetCellNormalizedNoLink(int col, int row)
        {
            ICell cell = GetCellNormalized(col, row);
            CellLink cellLink = cell as CellLink;
            // A link slot is replaced by the master cell it points to.
            if (cellLink != null) cell = cellLink.Cell;
            return cell;
        }

        /// <summary>
        /// Places a cell in a slot: the old occupant is destroyed and detached, and its rect
        /// cleared; a new cell leaves its previous grid slot and takes this grid and position.
        /// Always returns true.
        /// </summary>
        public bool SetCell(int col, int row, ICell cell)
        {
            if (Cells[col, row] == cell) return true;
            if (Cells[col, row] != null)
            {
                ICell cellOld = Cells[col, row];
                cellOld.Destroy();
                cellOld.ParentGrid = null;
                cellOld.PositionCol = int.MinValue;
                cellOld.PositionRow = int.MinValue;
                CellsRect[col, row] = Rect.Empty;
                Cells[col, row] = null;
                CellLink linkOld = cellOld as CellLink;
                // Removing a link shrinks its group, so the master's rect is recomputed; clearing
                // a master empties all its link slots.
                if (linkOld != null) UpdateCellRect(linkOld.Col, linkOld.Row);
                else if (cell == null)
                    foreach (CellLink link in GetLinkedCell(col, row))
                        Cells[link.PositionCol, link.PositionRow] = null;
            }
            Cells[col, row] = cell;
            if (cell != null)
            {
                if (cell.ParentGrid != null) cell.ParentGrid.Cells[cell.PositionCol, cell.PositionRow] = null;
                cell.ParentGrid = this;
                cell.PositionCol = col;
                cell.PositionRow = row;
                CellLink cellLink = cell as CellLink;
                // A new link enlarges its master's group, so the shared rect is recomputed.
                if (cellLink != null) UpdateCellRect(cellLink.Col, cellLink.Row);
            }
            return true;
        }

        /// <summary>
        /// Rect of a slot (the whole group for joined cells), shifted for looped copies; integer
        /// division gives whole grid repeats. E.g. 3 columns 100 wide: col 4 gives x 400; col −4
        /// gives offset −300 and normalized col 2 at 200, then −100, then −400.
        /// </summary>
        public Rect GetCellRect(int col, int row)
        {
            double offsetX = col / Cols * GridSize.Width;
            double offsetY = row / Rows * GridSize.Height;
            int colNormalized = col;
            int rowNormalized = row;
            NormalizeColAndRow(ref colNormalized, ref rowNormalized);
            Rect rect = CellsRect[colNormalized, rowNormalized];
            // Rects are computed lazily and cached per slot.
            if (rect.IsEmpty || rect.Width == 0 || rect.Height == 0) rect = UpdateCellRect(colNormalized, rowNormalized);
            if (col < 0) rect.X = rect.X == 0 ? 0 : rect.X - GridSize.Width;
            if (row < 0) rect.Y = rect.Y == 0 ? 0 : rect.Y - GridSize.Height;
            rect.Offset(offsetX, offsetY);
            return rect;
        }

        public Rect GetCellRect(ICell cell)
        {
            return GetCellRect(cell.PositionCol, cell.PositionRow);
        }

        private void ClearAllCellRect()
        {
            CellsRect = new Rect[Cols, Rows];
        }

        /// <summary>
        /// Union of the master slot and every slot whose link points at it, stored in all of them.
        /// E.g. master (1,1) with links at (2,1), (1,2), (2,2) and 100x100 cells gives (100, 100,
        /// 200, 200).
        /// </summary>
        private Rect UpdateCellRect(int col, int row)
        {
            List<ICell> linkedCells = new List<ICell>();
            Rect rect = new Rect(col * CellSize.Width, row * CellSize.Height, CellSize.Width, CellSize.Height);
            foreach (ICell cell in Cells)
            {
                CellLink cellLink = cell as CellLink;
                if (cellLink != null && cellLink.Col == col && cellLink.Row == row)
                {
                    rect.Union(new Rect(cell.PositionCol * CellSize.Width, cell.PositionRow * CellSize.Height, CellSize.Width, CellSize.Height));
                    linkedCells.Add(cell);
                }
            }
            foreach (ICell cell in linkedCells) CellsRect[cell.PositionCol, cell.PositionRow] = rect;
            CellsRect[col, row] = rect;
            return rect;
        }

        public ICell[] GetLinkedCell(ICell linked, bool includeCellLinked = false)
        {
            // Returns the master (if requested) followed by every link to it; null for an empty
            // cell.
            if (linked == null) return null;
            linked = GetCellNormalizedNoLink(linked.PositionCol, linked.PositionRow);
            List<ICell> cells = new List<ICell>();
            if (includeCellLinked) cells.Add(linked);
            cells.AddRange(GetLinkedCell(linked.PositionCol, linked.PositionRow));
            return cells.ToArray();
        }

        public ICell[] GetLinkedCell(int col, int row, bool includeCellLinked)
        {
            ICell linked = GetCellNormalizedNoLink(col, row);
            if (linked == null) return null;
            List<ICell> cells = new List<ICell>();
            if (includeCellLinked) cells.Add(linked);
            cells.AddRange(GetLinkedCell(linked.PositionCol, linked.PositionRow));
            return cells.ToArray();
        }

        /// <summary>
        /// Scans the whole array for links targeting the slot.
        /// </summary>
        public CellLink[] GetLinkedCell(int col, int row)
        {
            List<CellLink> links = new List<CellLink>();
            foreach (ICell cell in Cells)
            {
                CellLink cellLink = cell as CellLink;
                if (cellLink != null && cellLink.Col == col && cellLink.Row == row) links.Add(cellLink);
            }
            return links.ToArray();
        }

        /// <summary>
        /// With isRecursive nested grids are emptied first; SetCell then destroys each slot's cell.
        /// </summary>
        public void ClearAllCell(bool isRecursive = false)
        {
            for (int col = 0; col < Cells.GetLength(0); col++)
                for (int row = 0; row < Cells.GetLength(1); row++)
                {
                    if (isRecursive)
                    {
                        TangibleGrid grid = Cells[col, row] as TangibleGrid;
                        if (grid != null) grid.ClearAllCell(isRecursive);
                    }
                    SetCell(col, row, null);
                }
        }

        public void NormalizeColAndRow(ref int col, ref int row)
        {
            col = col % Cols;
            if (col < 0) col = Cols + col;
            row = row % Rows;
            if (row < 0) row = Rows + row;
        }

        /// <summary>
        /// Ritorna la distanza della cell da questa griglia, -1 se non ne discende.
        /// </summary>
        public int HaveDescendant(ICell cell)
        {
            // Number of ParentGrid steps from the cell up to this grid: 0 for this grid, 1 for a
            // direct cell, −1 if not below it.
            if (cell == null) return -1;
            int level = 0;
            do
            {
                if (cell == this) return level;
                cell = cell.ParentGrid;
                level++;
            } while (cell != null);
            return -1;
        }

        /// <summary>
        /// Ancestors of this grid from its parent up to, not including, dest (added when addDest is
        /// set); empty when this is dest, null when dest is not an ancestor.
        /// </summary>
        public ICell[] GetCellsParent(ICell dest, bool addDest = false)
        {
            List<ICell> cells = new List<ICell>();
            if (this == dest) return new ICell[0];
            ICell cell = ParentGrid;
            if (cell == null) return null;
            while (cell != dest)
            {
                cells.Add(cell);
                cell = cell.ParentGrid;
                if (cell == null) return null;
            }
            if (addDest) cells.Add(dest);
            return cells.ToArray();
        }

        /// <summary>
        /// Path from this grid down to dest, starting with this grid's direct cell. E.g. A contains
        /// B, B contains C, C contains D: A.GetCellDescendant(D, true) gives B, C, D.
        /// </summary>
        public ICell[] GetCellDescendant(ICell dest, bool addDest = false)
        {
            if (dest.ParentGrid == null) return null;
            if (dest.ParentGrid == this) return addDest ? new ICell[] { dest } : new ICell[0];
            List<ICell> cells = new List<ICell>();
            if (addDest) cells.Add(dest);
            cells.Add(dest.ParentGrid);
            ICell[] parents = dest.ParentGrid.GetCellsParent(this);
            if (parents == null) return null;
            cells.AddRange(parents);
            cells.Reverse();
            return cells.ToArray();
        }

        /// <summary>
        /// Nearest grid that is an ancestor of both this grid and the cell, searched from the
        /// cell's side; null when either side has no parent.
        /// </summary>
        public ICell GetCellCommon(ICell cell)
        {
            TangibleGrid grid = cell as TangibleGrid;
            if (grid == null) grid = cell.ParentGrid;
            if (grid == null || ParentGrid == null) return null;
            if (cell == this) return null;
            if (cell.ParentGrid == this) return this;
            ICell[] parentsCell = grid.GetCellsParent(GridRoot, true);
            ICell[] parentsThis = GetCellsParent(GridRoot, true);
            foreach (ICell item in parentsCell)
                if (parentsThis.Contains(item)) return item;
            return null;
        }

        /// <summary>
        /// Counts grids with a preview avatar on the way from the cell (included) up to this grid
        /// (excluded); −1 if the cell is not below it.
        /// </summary>
        public int PreviewCount(ICell cell)
        {
            if (cell == null) return -1;
            int count = 0;
            do
            {
                if (cell == this) return count;
                TangibleGrid grid = cell as TangibleGrid;
                if (grid != null && grid.AvatarPreview != null) count++;
                cell = cell.ParentGrid;
            } while (cell != null);
            return -1;
        }

        /// <summary>
        /// Creates avatars of the direct avatar cells only; nested grids are not visited.
        /// </summary>
        public void CreateAllCell()
        {
            for (int col = 0; col < Cells.GetLength(0); col++)
                for (int row = 0; row < Cells.GetLength(1); row++)
                {
                    CellAvatar cellAvatar = Cells[col, row] as CellAvatar;
                    if (cellAvatar != null) cellAvatar.Avatar.Create();
                }
        }

        /// <summary>
        /// Creates every avatar in the tree and parks it at an off-screen location
        /// (Double.MaxValue) with the lowest depth.
        /// </summary>
        public void CreateAllCellRecursive()
        {
            for (int col = 0; col < Cells.GetLength(0); col++)
                for (int row = 0; row < Cells.GetLength(1); row++)
                {
                    ICell cell = Cells[col, row];
                    TangibleGrid grid = cell as TangibleGrid;
                    if (grid != null) grid.CreateAllCellRecursive();
                    else
                    {
                        CellAvatar cellAvatar = cell as CellAvatar;
                        if (cellAvatar != null)
                        {
                            cellAvatar.Avatar.Create();
                            cellAvatar.Avatar.Position = new Position() { Location = new Point(Double.MaxValue, Double.MaxValue) };
                            cell.Depth = int.MinValue;
                        }
                    }
                }
        }

        #endregion

        #region Visible logic and animation

        /// <summary>
        /// TRUE -> if the Grid is visible.
        /// </summary>
        private bool _IsVisible = true;

        /// <summary>
        /// TRUE -> Se la griglia è visibile e il PreviewState !=SHOW renderizzo le cell .
        /// </summary>
        private bool _Visibility = true;

        /// <summary>
        /// TRUE -> Se la griglia è visibile e il PreviewState !=SHOW renderizzo le cell .
        /// </summary>
        public bool Visibility
        {
            // A grid counts as visible when its own flag is set or its parent drew it this frame
            // (VisibilityTemp).
            get { return _Visibility || VisibilityTemp; }
            set
            {
                if (_Visibility == value)
                    return;
                _Visibility = value;
                // The preview follows visibility unless it is hidden by the preview logic.
                if (AvatarPreview != null && PreviewState != PREVIEW_STATE.HIDE) AvatarPreview.IsVisible = _Visibility;
                this.ChildAllInvisible();
                if (!_Visibility || PreviewState == PREVIEW_STATE.SHOW) this.AllCellsInvisible();
                // Hiding ends running animations; a running goto jumps to its final position.
                if (!_Visibility) EndAllAnimation();
                NotifyPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Hides every cell, both overlays, the background and all mirror copies.
        /// </summary>
        private void AllCellsInvisible()
        {
            for (int col = 0; col < Cols; col++)
                for (int row = 0; row < Rows; row++)
                {
                    ICell cell = Cells[col,row];
                    if (cell != null) cell.Visibility = false;
                }
            if (AvatarOverlay != null) AvatarOverlay.IsVisible = false;
            if (AvatarOverlay2 != null) AvatarOverlay2.IsVisible = false;
            if (AvatarBackground != null) AvatarBackground.IsVisible = false;
            this.AllCellsBufferInvisible();
        }

        protected override void Child_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.Child_CollectionChanged(sender, e);
            // Any change in the children makes tabs fall out of bounds when the grid is hidden or
            // shows its preview.
            ChildAllInvisible();
        }
        /// <summary>
        /// TRUE -> if the Grid is visible.
        /// </summary>
        public virtual bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible == value)
                    return;
                _IsVisible = value;
                // Hiding hides the cells at once; showing waits for this grid's next full update.
                if (!_IsVisible) this.AllCellsInvisible();
                InvalidateUpdateContentChild = true;
                NotifyPropertyChanged("IsVisible");
            }
        }

        #endregion

        #region Copy/Paste logic

        public TangibleGrid ParentGrid
        {
            get { return _ParentGrid; }
            set
            {
                // Linked grids depend on the parent chain, so caches are cleared before the
                // change.
                this.InvalidateLinkedGrids();
                TangibleGrid oldParentGrid = this._ParentGrid;
                _ParentGrid = value;
                if (_ParentGrid != null && _ParentGrid.Manager != null)
                {
                    Manager = _ParentGrid.Manager;
                    // Manager and parent are pushed down to every cell, recursing through nested
                    // grids.
                    foreach (ICell cell in Cells)
                        if (cell != null)
                            cell.ParentGrid = this;
                }
                if (ChangeParentGrid != null) ChangeParentGrid(_ParentGrid, oldParentGrid);
            }
        }
        /// <summary>
        /// Parent grid
        /// </summary>
        private TangibleGrid _ParentGrid;

        public event Action<TangibleGrid, TangibleGrid> ChangeParentGrid;

        /// <summary>
        /// Create a copy if is implemented ICellPreview else return a copy avatar.
        /// </summary>
        public ICell CreateMirror()
        {
            // Used for looped duplicates: wraps a clone of the preview avatar in a CellAvatar
            // placed by top-left offset inside this grid's cell; null without a preview or when
            // cloning fails.
            if (AvatarPreview != null)
            {
                AvatarBase avatar = AvatarPreview.CloneMirror();
                if (avatar != null)
                {
                    CellAvatar cell = new CellAvatar(avatar);

                    Matrix mx = PreviewPosition.Matrix;
                    if (ParentGrid != null)
                    {
                        Size size = ParentGrid.GetCellRect(this).Size;
                        switch (PreviewHorizzontalAllign)
                        {
                            case CELL_HORIZZONTAL_ALLIGN.CENTER: mx.OffsetX = size.Width / 2 - AvatarPreview.Size.Width / 2; break;
                            case CELL_HORIZZONTAL_ALLIGN.RIGHT: mx.OffsetX = size.Width - AvatarPreview.Size.Width; break;
                        }
                        switch (PreviewVerticalAllign)
                        {
                            case CELL_VERTICAL_ALLIGN.CENTER: mx.OffsetY = size.Height / 2 - AvatarPreview.Size.Height / 2; break;
                            case CELL_VERTICAL_ALLIGN.BOTTOM: mx.OffsetY = size.Height - AvatarPreview.Size.Height; break;
                        }
                    }
                    cell.PositionInit.Matrix = mx;
                    return cell;
                }
            }
            return null;
        }
        #endregion

        #region Destroy, and kill logic

        public virtual void Destroy()
        {
            DestroyCells();
            DestroyChildren();
        }

        public void DestroyCells()
        {
            // Hides the grid first, then destroys every cell, the four avatars and the mirror
            // buffer, and starts a fresh empty buffer.
            Visibility = false;
            for (int col = 0; col < Cols; col++)
                for (int row = 0; row < Rows; row++)
                {
                    ICell cell = Cells[col, row];
                    if (cell != null) cell.Destroy();
                }

            if (AvatarPreview != null) AvatarPreview.Destroy();
            if (AvatarOverlay != null) AvatarOverlay.Destroy();
            if (AvatarOverlay2 != null) AvatarOverlay2.Destroy();
            if (AvatarBackground != null) AvatarBackground.Destroy();
            BufferCellsDestroy();
            ClearBufferCells();
        }

        public void DestroyChildren()
        {
            foreach (TangibleBase ch in Child)
            {
                TangibleAvatar item = ch as TangibleAvatar;
                if (item != null) item.Avatar.Destroy();
            }
        }

        #endregion
        #region Depth attribute and logic

        public int Depth
        {
            get { return _Depth; }
            set
            {
                _Depth = value;
                // The preview is drawn one above the grid's own depth.
                if (AvatarPreview != null) AvatarPreview.Depth = _Depth + 1;
            }
        }

        /// <summary>
        /// ZIndex di dispaly.
        /// </summary>
        private int _Depth;

        #endregion
        #region Position Logic

        public Position PositionInit
        {
            get { return _PositionInit; }
            set
            {
                _PositionInit = value;
                // VisibleMatrix becomes just the placement matrix here; the Size setter and
                // Update(Matrix) rebuild it with the half-size offset and ParentCellMatrix.
                VisibleMatrix = _PositionInit.Matrix;
            }
        }

        /// <summary>
        /// Position of grid init in node.
        /// </summary>
        private Position _PositionInit;

        public int PositionCol { get; set; }

        public int PositionRow { get; set; }

        #endregion
        #region Size and visibility value

        /// <summary>
        /// Resets VisibleRect to the full size, updates HalfSize, and rebuilds VisibleMatrix so
        /// content rotates and scales about the grid center. E.g. 800x600 gives an offset of (400,
        /// 300).
        /// </summary>
        public Size Size
        {
            get { return _Size; }
            set
            {
                this.InvalidateLinkedGrids();
                _Size = value;
                VisibleRect = new Rect(new Point(0, 0), _Size);
                HalfSize = new Size(_Size.Width / 2, _Size.Height / 2);
                Matrix mx = new Matrix(); mx.OffsetX = HalfSize.Width; mx.OffsetY = HalfSize.Height;
                VisibleMatrix = mx * PositionInit.Matrix * ParentCellMatrix;
            }
        }

        private Size _Size;

        /// <summary>
        /// Size in content units. E.g. 800 wide at scale 2 shows 400 content units; a null scale
        /// throws.
        /// </summary>
        public Size RenderSize
        {
            get
            {
                double scale = ContentTransform.Scale.Value;
                return new Size(Size.Width / scale, Size.Height / scale);
            }
        }

        /// <summary>
        /// Region of size visualized.
        /// Size are minori of true size for optimize the visualization.
        /// Vengono corretti con l'effettiva dimensione delle celle prima di eseguire l'update();
        /// </summary>
        public Rect VisibleRect { get; protected set; }

        /// <summary>
        /// Reference for the internal size of visualized cells, minus less of Size.
        /// </summary>
        protected Size HalfSize;

        /// <summary>
        /// Set by the parent's UpdateCells for cells drawn this frame, then copied into Visibility
        /// and cleared; a set value also means a second copy needs a mirror.
        /// </summary>
        public bool VisibilityTemp
        {
            get;
            set;
        }

        #endregion

        #region Debug render

        private void CreateDebug()
        {
            dbgVisibleSize = Manager.AddDebugShape(CursorsManagerBase.DEBUG_TYPE.PHYSIC_BOUND, new Rect() { Size = Size });
            dbgVisibleRect = Manager.AddDebugShape(CursorsManagerBase.DEBUG_TYPE.RECTANGLE_RED, VisibleRect);
            dbgCentral = Manager.AddDebugShape(CursorsManagerBase.DEBUG_TYPE.PHYSIC_BOUND, new Point());
        }

        private void RemoveDebug()
        {
            if (Manager == null) return;
            Manager.RemoveDebugShape(dbgVisibleSize);
            Manager.RemoveDebugShape(dbgVisibleRect);
            Manager.RemoveDebugShape(dbgCentral);
        }


        object dbgVisibleSize;
        object dbgVisibleRect;
        object dbgCentral;
        private void UpdateDebug()
        {
            if (Manager == null) return;
            // Debug shapes are drawn relative to the parent's tangible transform; CreateDebug
            // needs a manager.
            Matrix mx = ParentTangibleTransform; mx.Invert(); mx *= VisibleMatrix;
            if (ContentTransform.Rotation != null) mx.RotatePrepend((double)ContentTransform.Rotation);
            Manager.UpdateDebugShape(dbgVisibleSize, mx);
            if (!VisibleRect.IsEmpty)
            {
                mx.TranslatePrepend(-HalfSize.Width + VisibleRect.X, -HalfSize.Height + VisibleRect.Y);
                Manager.UpdateDebugShape(dbgVisibleRect, VisibleRect, mx);
            }
            if (ContentTransform.Center != null) Manager.UpdateDebugShape(dbgCentral, new Matrix() { OffsetX = ContentTransform.Center.Value.X, OffsetY = ContentTransform.Center.Value.Y });
        }
        #endregion

        #region Preview logic

        public CROP_MODE CropMode = CROP_MODE.ON_PREVIEW;

        /// <summary>
        /// Lowest depth reached by cells drawn under this grid; UpdateBackground places the
        /// background below it.
        /// </summary>
        private int DepthMinChild;

        public PREVIEW_MODE PreviewMode = PREVIEW_MODE.SCALE;

        /// <summary>
        /// Consulted by the FLAG and FLAG_AND_SCALE preview modes; GotoCell raises it and showing
        /// the preview lowers it except in FLAG mode.
        /// </summary>
        public bool PreviewFlag = false;
        /// <summary>
        /// AvatarPreview with its same behavior and event
        /// </summary>
        private AvatarBase _AvatarPreview;

        public virtual AvatarBase AvatarPreview
        {
            get { return _AvatarPreview; }
            set
            {
                if (_AvatarPreview != null) _AvatarPreview.Parent = null;
                _AvatarPreview = value;
                if (_AvatarPreview != null)
                {
                    _AvatarPreview.Parent = this;
                }
                else
                {
                    // Without a preview the state returns to NULL, so a later preview starts with
                    // the first-decision transition.
                    PreviewState = PREVIEW_STATE.NULL;
                }
                NotifyPropertyChanged("AvatarPreview");
            }
        }

        public Boolean IsUpdateOutLimitTrasmitParent
        {
            get { return _IsUpdateOutLimitTrasmitParent; }
            set
            {
                // Clears only this grid's cached translation target, which the next read resolves
                // again.
                _IsUpdateOutLimitTrasmitParent = value;
                _GridTranslation = null;//trigger re-calcolo
            }
        }

        private MODE _ModeHorizontal = MODE.LIMIT;
        /// <summary>
        /// Mode for horizzontal behavior of grid.
        /// If cell are smaller that screen animation is't blocked.
        /// </summary>
        public MODE ModeHorizontal
        {
            get { return _ModeHorizontal; }
            set
            {
                // Linked grids depend on the modes through the scroll test in GridTranslation.
                this.InvalidateLinkedGrids();

                // During a goto the request is stored for GotoStop, so the temporary LOOP modes
                // stay in force.
                if (!this.IsInGoto)
                    _ModeHorizontal = value;
                else GotoOldModeHorizontal = value;

                NotifyPropertyChanged("ModeHorizontal");
            }
        }

        private MODE _ModeVertical = MODE.LIMIT;
        /// <summary>
        /// Mode for vertical behavior of grid.
        /// If cell are smaller that screen animation is't blocked.
        /// </summary>
        public MODE ModeVertical
        {
            get { return _ModeVertical; }
            set
            {
                this.InvalidateLinkedGrids();

                if (!this.IsInGoto)
                    _ModeVertical = value;
                else GotoOldModeVertical = value;

                NotifyPropertyChanged("ModeVertical");
            }
        }

        /// <summary>
        /// TRUE -> se l'animazione non è superiore al MOLTIPLICATORE delle dimensioni.
        /// </summary>
        public Boolean IsCrop = true;

        /// <summary>
        /// TRUE -> le colonne non vengono ripetute oltre i bordi della griglia.
        /// </summary>
        public bool IsNoMirrorHorizontal;

        /// <summary>
        /// TRUE -> le righe non vengono ripetute oltre i bordi della griglia.
        /// </summary>
        public bool IsNoMirrorVertical;

        /// <summary>
        /// Fattore di parallasse dei tab.
        /// </summary>
        public double TabParallax;

        /// <summary>
        /// Min swqap after will hide
        /// </summary>
        public Double LimitVerticalMinDelta = 100;

        /// <summary>
        /// Tmp value
        /// </summary>
        private Double LimitVerticalTmpMinDelta = 100;

        /// <summary>
        /// Min swqap after will hide
        /// </summary>
        public Double LimitHorizMinDelta = 100;

        /// <summary>
        /// Tmp value
        /// </summary>
        private Double LimitHorizTmpMinDelta = 100;

        /// <summary>
        /// Matrix of trasformation for visible the cell.
        /// </summary>
        private Matrix _VisibleMatrix;

        /// <summary>
        /// GridMatrix and its inverse are recomputed only when the value actually changes.
        /// </summary>
        public Matrix VisibleMatrix
        {
            get { return _VisibleMatrix; }
            protected set
            {
                if (value != _VisibleMatrix)
                {
                    _VisibleMatrix = value;
                    ValidateGridMatrix();
                }
            }
        }

        /// <summary>
        /// Matrice della grid del content.
        /// </summary>
        public Matrix GridMatrix
        {
            get { return _GridMatrix; }
        }

        /// <summary>
        /// Maps global points to content coordinates; kept in step with GridMatrix by
        /// ValidateGridMatrix.
        /// </summary>
        public Matrix GridMatrixInv
        {
            get { return _GridMatrixInv; }
        }

        /// <summary>
        /// Inclusive index range drawn by UpdateCells; in LOOP mode it may be negative or reach
        /// past Cols and Rows, denoting looped copies.
        /// </summary>
        private int startRow, endRow, startCol, endCol; //indici di rendering

        private PREVIEW_STATE _PreviewState = PREVIEW_STATE.NULL;

        /// <summary>
        /// Each change refreshes tab bounds, since showing the preview hides the tabs.
        /// </summary>
        public PREVIEW_STATE PreviewState
        {
            get { return _PreviewState; }
            private set
            {
                if (_PreviewState == value) return;
                _PreviewState = value;
                ChildAllInvisible();
                NotifyPropertyChanged("PreviewState");
            }
        }

        #endregion

        #region Event type declaration

        /// <summary>
        /// Evento associato allo zoom della grid.
        /// E' necessario assegnare il MinScale e il MaxScale per evitare overour di scale.
        /// </summary>
        public event Action<TangibleGrid, double> OnChangeScale;

        /// <summary>
        /// Evento associato alla rotazione della grid.
        /// </summary>
        public event Action<TangibleGrid> OnChangeRotation;

        /// <summary>
        /// Evento associato allo zoom della grid.
        /// </summary>
        public event Action<TangibleGrid> OnChangeLocation;

        /// <summary>
        /// Event occured before render content colls.
        /// </summary>
        public event Action OnRenderContent;

        /// <summary>
        /// Event occured before modify the transform content of the tree grid.
        /// </summary>
        public event Action<TangibleGrid> OnChangeTransformContent;

        /// <summary>
        /// Event occured when the content are quieted for x seconds.
        /// N.B. Command only a main grid for recursivity call tutti i grid figlii.
        /// </summary>
        public event Action OnQuiet;

        #endregion

        #region Transformation matrix for visualization

        /// <summary>
        /// Matrice della grid del content.
        /// </summary>
        private Matrix _GridMatrix = Matrix.Identity;

        /// <summary>
        /// Matrice della grid del content.
        /// </summary>
        private Matrix _GridMatrixInv = Matrix.Identity;

        /// <summary>
        /// Matrice del parent che serve per il HitcTest.
        /// </summary>
        private Matrix ParentCellMatrix = Matrix.Identity;

        /// <summary>
        /// Composes content to global: translate, scale, shift by −HalfSize, rotate, then
        /// VisibleMatrix adds the half size back with placement and parent. E.g. translate (−100,
        /// 0), scale 2, 800x600: content x 300 lands at screen x 400.
        /// </summary>
        private void ValidateGridMatrix()
        {
            Matrix mx = new Matrix();
            mx.Translate(ContentTransform.Translate.Value.X, ContentTransform.Translate.Value.Y);
            if (ContentTransform.Scale != null)
                mx.Scale((double)ContentTransform.Scale, (double)ContentTransform.Scale);
            mx.Translate(-HalfSize.Width, -HalfSize.Height);
            if (ContentTransform.Rotation != null)
                mx.Rotate((double)ContentTransform.Rotation);
            mx = mx * VisibleMatrix;
            _GridMatrix = mx;
            mx.Invert();
            _GridMatrixInv = mx;
        }

        #endregion

        #region Content transform prorpoerty

        /// <summary>
        /// If not null remplace the init position for content.
        /// </summary>
        private GridTransform? _ContentStartPosition = null;

        /// <summary>
        /// If not null remplace the init position for content.
        /// </summary>
        public GridTransform? ContentStartPosition
        {
            get { return _ContentStartPosition; }
            set
            {
                // A start position is applied immediately; ResetTransformContent and chained grids
                // also read it later.
                _ContentStartPosition = value;
                if (_ContentStartPosition != null) SetTransformContent(((GridTransform)_ContentStartPosition));
                NotifyPropertyChanged("ContentStartPosition");
            }
        }


        /// <summary>
        /// TRUE -> Enulla la posizione iniziale ad ogni update del content.
        /// </summary>
        public Boolean IsRepeatLoopContent
        {
            get { return _IsRepeatLoopContent; }
            set
            {
                _IsRepeatLoopContent = value;
                NotifyPropertyChanged("IsRepeatLoopContent");
            }
        }

        /// <summary>
        /// TRUE -> Invalida gli aggiornamenti temporanei.
        /// </summary>
        private Boolean InvalidateUpdateContent = true;

        /// <summary>
        /// TRUE -> Invalida gli aggiornamenti temporanei e non esegue le matrici per le celle.
        /// </summary>
        private Boolean IsOnlyTranslate = true;

        /// <summary>
        /// Committed transform used for rendering; GridTransform is a value type (it is used as
        /// GridTransform?), so reads and GetTransformContent give copies.
        /// </summary>
        private GridTransform ContentTransform = GridTransform.IDENTITY;

        /// <summary>
        /// Copy of the committed transform taken at the start of each commit.
        /// </summary>
        private GridTransform ContentTransformOld = GridTransform.IDENTITY;

        /// <summary>
        /// Pending values: translate is a global delta accumulated during the frame, scale and
        /// rotation are absolute targets; UpdateContentOffset consumes them.
        /// </summary>
        private GridTransform ContentTransformNew = GridTransform.IDENTITY;

        /// <summary>
        /// Routes each component to the grid that owns it and flags the root. A scale beyond
        /// MinScale or MaxScale is clamped and, when allowed, the excess goes to the parent as a
        /// factor. E.g. MinScale 0.5 and request 0.25 give a factor 0.5 to the parent and 0.5 here.
        /// </summary>
        public void SetNextTransformContent(GridTransform trn)
        {
            // A NaN center from degenerate gestures is dropped instead of corrupting the matrices.
            if (trn.Center != null && (Double.IsNaN(((Point)trn.Center).X) || Double.IsNaN(((Point)trn.Center).Y))) trn.Center = null;
            if (trn.Rotation != null)
            {
                if (trn.Center != null) GridRotate.ContentTransformNew.Center = (Point)trn.Center;
                GridRotate.ContentTransformNew.Rotation = trn.Rotation;
                GridRotate.InvalidateUpdateContent = true;
                // Clearing IsOnlyTranslate makes UpdateContentOffset run the scale and rotation
                // path, which keeps the center fixed.
                GridRotate.IsOnlyTranslate = false;
                if (OnChangeRotation != null) OnChangeRotation(this);
            }
            if (trn.Scale != null)
            {
                double scale = (double)trn.Scale;
                if (scale < GridScale.MinScale)
                {
                    if (this.IsUpdateOutLimitScaleTrasmitParent && ParentGrid != null) ParentGrid.GridScale.SetNextTransformContentOffset(new GridTransform() { Scale = scale / GridScale.MinScale });
                    scale = GridScale.MinScale;
                }
                else if (scale > GridScale.MaxScale)
                {
                    if (this.IsUpdateOutLimitScaleTrasmitParent && ParentGrid != null) ParentGrid.GridScale.SetNextTransformContentOffset(new GridTransform() { Scale = scale / GridScale.MaxScale });
                    scale = GridScale.MaxScale;
                }

                if (trn.Center != null) GridScale.ContentTransformNew.Center = trn.Center;
                GridScale.ContentTransformNew.Scale = scale;
                GridScale.InvalidateUpdateContent = true;
                GridScale.IsOnlyTranslate = false;
                if (OnChangeScale != null) OnChangeScale(this, scale);
            }
            if (trn.Translate != null)
            {
                // The pending translate is replaced here; SetNextTransformContentOffset adds to it
                // before calling this.
                GridTranslation.ContentTransformNew.Translate = trn.Translate;
                if (trn.Center != null) GridTranslation.ContentTransformNew.Center = trn.Center;
                GridTranslation.InvalidateUpdateContent = true;
                if (OnChangeLocation != null) OnChangeLocation(this);
            }
            GridRoot.InvalidateUpdateContentChild = true;
        }

        /// <summary>
        /// Combines an offset with the pending values: translations add, scales multiply, rotation
        /// subtracts. Identity parts become null, and nullable arithmetic then leaves that
        /// component untouched. E.g. pending scale 2 and offset 1.1 give 2.2; offset 1 leaves scale
        /// alone.
        /// </summary>
        public void SetNextTransformContentOffset(GridTransform trn)
        {
            if (trn.Translate == new Vector(0, 0)) trn.Translate = null;
            if (trn.Scale == 1) trn.Scale = null;
            if (trn.Rotation == 0) trn.Rotation = null;

            GridTransform trnNext = new GridTransform();
            trnNext.Translate = GridTranslation.ContentTransformNew.Translate + trn.Translate;
            trnNext.Scale = GridScale.ContentTransformNew.Scale * trn.Scale;
            trnNext.Rotation = GridRotate.ContentTransformNew.Rotation - trn.Rotation;
            trnNext.Center = trn.Center;
            SetNextTransformContent(trnNext);
        }

        public GridTransform GetTransformContent()
        {
            return ContentTransform;
        }

        public void SetTransformContent(GridTransform grdTransform)
        {
            // Commits a transform directly, skipping limits and animation; missing rotation and
            // scale default to 0 and 1, and chained grids follow.
            ContentTransform = grdTransform;
            if (ContentTransform.Rotation == null) ContentTransform.Rotation = 0;
            if (ContentTransform.Scale == null) ContentTransform.Scale = 1;
            // Scale and rotation offsets compose with the pending values, so those start from here.
            ContentTransformNew.Scale = ContentTransform.Scale;
            ContentTransformNew.Rotation = ContentTransform.Rotation;
            this.ValidateGridMatrix();

            UpdateChainsGrids();
        }

        /// <summary>
        /// Imposta la trasformazione senza modifiche inerziali o transazionali.
        /// </summary>
        public void SetTransformContent(Vector? translation, double? scale = null, double? rotation = null)
        {
            // Sets committed values without limits or chaining; pending translation and center are
            // cleared so no earlier delta is applied afterwards.
            if (translation != null)
            {
                ContentTransform.Translate = translation;
                ContentTransformNew.Translate = (new Vector(0, 0));
            }
            if (scale != null)
            {
                ContentTransform.Scale = scale;
                ContentTransformNew.Scale = scale;
            }
            if (rotation != null)
            {
                ContentTransform.Rotation = rotation;
                ContentTransformNew.Rotation = rotation;
            }

            ContentTransformNew.Center = null;
            this.ValidateGridMatrix();
        }

        public void SetTransformContent(Position position)
        {
            // The position's location is used as the content translation.
            this.SetTransformContent(new Vector(position.Location.X, position.Location.Y), position.Scale, position.Rotation);
        }

        public void ResetTransformContent(bool resetToZero = false)
        {
            // Applies to this grid and every nested grid: each goes back to its
            // ContentStartPosition, and those without one reset to identity only when resetToZero
            // is set.
            ForAllCell<TangibleGrid>(delegate(TangibleGrid tg)
            {
                if (tg.ContentStartPosition != null) tg.SetTransformContent((GridTransform)tg.ContentStartPosition);
                else if (resetToZero) tg.SetTransformContent(new GridTransform() { Location = new Point(0, 0), Rotation = 0, Scale = 1 });
            }, true);
        }

        #endregion

        #region Render Logic

        private void EndAllAnimation()
        {
            // A running goto jumps to its end; the same happens in every nested grid.
            if (IsInGoto) UpdateGoto(true);
            for (int col = 0; col < Cols; col++)
                for (int row = 0; row < Rows; row++)
                {
                    TangibleGrid grid = Cells[col, row] as TangibleGrid;
                    if (grid != null) grid.EndAllAnimation();
                }
        }

          /// <summary>
        /// Render content grid and chield.
        /// </summary>
        public virtual void RenderContent()
        {
            // Per-frame entry on the root; full updates run only when something invalidated the
            // tree.
            Visibility = true;
            if (OnRenderContent != null) OnRenderContent();

            if (InvalidateUpdateContentChild)
            {
                // E.g. after an update, the 12th frame without changes raises OnQuiet once; the
                // counter then stays at −1 until the next invalidation.
                ContQuiet = 0;
                InvalidateUpdateContentChild = false;
                InvalidateUpdateTab = false;
                Update();
                InvalidateUpdateTab = false;
            }
            else
            {
                if (ContQuiet > 10)
                {
                    if (OnQuiet != null)
                    {
                        OnQuiet();
                        // Handlers of OnQuiet may change the tree; that change is rendered in the
                        // same frame.
                        if (InvalidateUpdateContentChild)
                        {
                            InvalidateUpdateContentChild = false;
                            InvalidateUpdateTab = false;
                            Update();
                        }
                    }
                    ContQuiet = -1;
                }
                else if (ContQuiet != -1) ContQuiet++;
            }

            // Tabs alone are refreshed when only they were invalidated.
            if (InvalidateUpdateTab)
            {
                UpdateTabs(GridMatrix);
                InvalidateUpdateTab = false;
            }
        }

        /// <summary>
        /// Counts idle frames toward OnQuiet; −1 means OnQuiet already fired for the current rest.
        /// </summary>
        private int ContQuiet = 0;

        /// <summary>
        /// True se l'animzione is to release
        /// </summary>
        private Boolean IsAnimationToRelease = false;

        /// <summary>
        /// The grid counts as busy while a goto or release effect runs, besides the base state.
        /// </summary>
        override public bool IsInContent
        {
            get
            {
                return base.IsInContent || IsInGoto || IsInEffectAtRest;
            }
        }

        /// <summary>
        /// First update method called.
        /// </summary>
        public void Update(Matrix matrix)
        {
            // Entry used by the parent with the matrix of this grid's cell; it rebuilds
            // VisibleMatrix and runs the full update.
            ParentCellMatrix = matrix;
            Matrix mxVisible = new Matrix();
            mxVisible.OffsetX = this.Size.Width / 2; mxVisible.OffsetY = Size.Height / 2;
            VisibleMatrix = mxVisible * PositionInit.Matrix * ParentCellMatrix;
            Update();
        }

        /// <summary>
        /// One update of this grid; animations queue their step first so the commit below applies
        /// it in the same frame.
        /// </summary>
        private void Update()
        {

            //True_scale per determinare la visualizzazione delle prewiev svg .
            ParentScale = (ParentGrid != null ? ParentGrid.ParentScale : 1) * (ContentTransform.Scale ?? 1) * PositionInit.Scale;

            if (IsRepeatLoopContent)
            {
                Vector vectorTranslate = ContentTransform.Translate ?? new Vector(0, 0);
                // Keeps the translation within one grid size so repeated content never drifts far
                // from the origin.
                ContentTransform.Translate = new Vector(vectorTranslate.X % GridSize.Width, vectorTranslate.Y % GridSize.Height);
            }
            UpdateAtRest();
            UpdateGoto();
            // UpdateContentNoOffset renders without applying any pending transform.
            if (InvalidateUpdateContent)
            {
                UpdateContent();
                InvalidateUpdateContent = false;
            }
            else UpdateContentNoOffset();

            UpdateEnd();
        }

        /// <summary>
        /// Full path: the preview gate, committing the pending transform, visible range, tabs, then
        /// overlays, cells and background; cells come before the background so DepthMinChild is
        /// current.
        /// </summary>
        private void UpdateContent()
        {
            if (!UpdateContentPrewiev()) return;

            //SE il traslate è momentaneo non va aggiornato (non si dovrebbe verificare)
            UpdateContentOffset();

            //Eseguo il calcolo solo se nella window ed è visibile
            if (IsVisible) UpdateContentCellsToRender();

            Matrix mx = GridMatrix;
            UpdateTabs(mx);

            if (IsVisible)
            {
                UpdateOverlay();
                UpdateOverlay2();
                UpdateCells(mx);
                UpdateBackground();
            }

            UpdateEnd();
        }

        /// <summary>
        /// Same rendering as UpdateContent without committing a pending transform.
        /// </summary>
        private void UpdateContentNoOffset()
        {
            if (!UpdateContentPrewiev()) return;
            if (IsVisible) UpdateContentCellsToRender();

            Matrix mx = GridMatrix;
            UpdateTabs(mx);

            if (IsVisible)
            {
                UpdateOverlay();
                UpdateOverlay2();
                UpdateCells(mx);
                UpdateBackground();
            }
            UpdateEnd();
        }


        #region Update forcing if drag .

        /// <summary>
        /// Calucate the iterazion for cell.
        /// Calultate the transform and update all subcell.
        /// N.B. HAVE NO TAB UPDATE!
        /// </summary>
        /// <param name="mx"></param>
        public void UpdateForce(Matrix mx)
        {
            // Recomputes VisibleMatrix down the tree for every slot without rendering, reusing the
            // visible range of the last render for the link rule.
            ParentCellMatrix = mx;
            Matrix mxVisible = new Matrix();
            mxVisible.OffsetX = Size.Width / 2;
            mxVisible.OffsetY = Size.Height / 2;
            VisibleMatrix = mxVisible * PositionInit.Matrix * ParentCellMatrix;
            for (int col = 0; col < Cols; col++)
                for (int row = 0; row < Rows; row++)
                {
                    ICell cell = Cells[col, row];
                    if (cell == null) continue;
                    int colOrder = col;
                    int rowOrder = row;
                    CellLink cellLink = cell as CellLink;
                    if (cellLink != null)
                    {
                        colOrder = cellLink.Col + (colOrder - colOrder % Cols - (colOrder < 0 ? Cols : 0));
                        rowOrder = cellLink.Row + (rowOrder - rowOrder % Rows - (rowOrder < 0 ? Rows : 0));
                        if (colOrder >= startCol && colOrder <= endCol && rowOrder >= startRow && rowOrder <= endRow) continue;
                        cell = Cells[cellLink.Col, cellLink.Row];
                        if (cell == null) continue;
                    }
                    Vector translate = new Vector(colOrder * CellSize.Width, rowOrder * CellSize.Height);
                    Matrix mxI = mx; mxI.TranslatePrepend(translate.X, translate.Y);
                    TangibleGrid item = cell as TangibleGrid;
                    if (item != null) item.UpdateForce(mxI);
                }
        }

        #endregion

        /// <summary>
        /// Eseguito alla fine del calcolo teoricamente =UpdateContendCellToRender();
        /// </summary>
        private void UpdateEnd()
        {
            ChainGridEndUpdate();
        }

        /// <summary>
        /// Ritorna true se va calcolate le trasformazioni della griglia.
        /// </summary>
        private Boolean UpdateContentPrewiev()
        {
            // Decides whether the preview replaces the cells and moves between states; returns
            // false when cells must not render (preview shown or empty VisibleRect).
            Boolean ret = true;

            //pre
            if (AvatarPreview != null)
            {
                Boolean IsShowPreview = true;
                if (PreviewMode == PREVIEW_MODE.FLAG) IsShowPreview = !PreviewFlag;
                else
                {
                    Double scaleToRootDistance = 0, centerRootV = 0;
                    if (PreviewMode == PREVIEW_MODE.CENTER_AND_SCALE)
                    {
                        // Half-diagonal of the grid and distance of its center from the root
                        // center; the scale test applies only while that distance is smaller.
                        Vector v = VisibleMatrix.Transform(new Vector(Size.Width / 2, Size.Height / 2));
                        centerRootV = v.Length;
                        Point rootCenter = VisibleMatrix.Transform(new Point(0, 0));
                        rootCenter.Offset(-GridRoot.Size.Width / 2, -GridRoot.Size.Height / 2);
                        scaleToRootDistance = new Vector(rootCenter.X, rootCenter.Y).Length;
                    }
                    if (PreviewMode == PREVIEW_MODE.SCALE || (PreviewMode == PREVIEW_MODE.CENTER_AND_SCALE && scaleToRootDistance < centerRootV || PreviewMode == PREVIEW_MODE.FLAG_AND_SCALE && PreviewFlag))
                    {
                        IsShowPreview = ParentScale <= ScaleSwapFromPreview;
                    }
                }

                if (IsShowPreview)
                {
                    if (PreviewState == PREVIEW_STATE.HIDE || PreviewState == PREVIEW_STATE.NULL)
                    {
                        // Animations are finished before the preview takes over.
                        EndAllAnimation();
                        ICellPreview previewWithCallBack = AvatarPreview as ICellPreview;
                        // A plain avatar, or the first decision, switches at once; an ICellPreview
                        // runs its transition and the state stays IN_TRASLATION until its
                        // callback.
                        if (previewWithCallBack == null || PreviewState == PREVIEW_STATE.NULL)
                        {
                            AllCellsInvisible();
                            AvatarPreview.IsVisible = true;
                            PreviewState = PREVIEW_STATE.SHOW;
                            if (PreviewMode != PREVIEW_MODE.FLAG) PreviewFlag = false;
                        }
                        else
                        {
                            AvatarPreview.IsVisible=true;
                            previewWithCallBack.ShowPreview(delegate
                            {
                                AllCellsInvisible();
                                PreviewState = PREVIEW_STATE.SHOW;
                                if (PreviewMode != PREVIEW_MODE.FLAG) PreviewFlag = false;
                                // When the transition ends the content returns to its start
                                // position.
                                ResetTransformContent(false);
                            });
                            PreviewState = PREVIEW_STATE.IN_TRASLATION;
                        }
                         AvatarPreview.Depth = Depth;
                    }
                }
                else
                    if (PreviewState == PREVIEW_STATE.SHOW || PreviewState == PREVIEW_STATE.NULL)
                    {
                        ICellPreview previewWithCallBack = AvatarPreview as ICellPreview;
                        // Hiding follows the same rule: instant for plain avatars or the first
                        // decision, otherwise after HidePreview's callback.
                        if (previewWithCallBack == null || PreviewState == PREVIEW_STATE.NULL)
                        {
                            AvatarPreview.IsVisible = false;
                            PreviewState = PREVIEW_STATE.HIDE;
                        }
                        else
                        {
                            previewWithCallBack.HidePreview(delegate
                            {
                                AvatarPreview.IsVisible = false;
                                PreviewState = PREVIEW_STATE.HIDE;
                            });
                            PreviewState = PREVIEW_STATE.IN_TRASLATION;
                        }
                    }

                if (PreviewState == PREVIEW_STATE.SHOW || PreviewState == PREVIEW_STATE.IN_TRASLATION)
                {
                    // The preview is placed during transitions too, so it follows the cell while
                    // animating.
                    AvatarPreview.Position.Matrix = PreviewPosition.Matrix * GetTranformationAllign(AvatarPreview.Size, PreviewHorizzontalAllign, PreviewVerticalAllign);
                    AvatarPreview.UpdatePosition();
                }
                //PreviewState == true quindi non va mostrata il resto
                if (PreviewState == PREVIEW_STATE.SHOW) ret = false;
            }
            if (VisibleRect.IsEmpty) return false;// Rare dalla teoria non si doverbbe verificarsi mai
            return ret;
        }

        /// <summary>
        /// Clamps a LIMIT axis to [visible − GridSize, 0], records the excess, and sets the
        /// over-gap state; the excess can move the parent. E.g. GridSize 1000, visible 800: range
        /// −200..0, so −250 becomes −200 with excess −50.
        /// </summary>
        private Vector UpdateContentLimit(Vector translateNew)
        {
            Double scale = this.ContentTransform.Scale ?? 1;
            Size visibleSize = new Size(Size.Width / scale, Size.Height / scale);

            double localLimitVerticalTmpMin = 0;
            double localLimitHorizTmpMin = 0;
            Vector translateLimited = translateNew;

            GapX = 0; GapY = 0;
            OverGapX = OVERGAP.NONE; OverGapY = OVERGAP.NONE;
            switch (ModeHorizontal)
            {
                case TangibleGrid.MODE.LIMIT:
                    if (translateNew.X > 0)
                    {
                        // Without elastic over-gap the content stops at the edge and the excess is
                        // kept for the parent.
                        if (OverGapStepX == 0 || IsUpdateOutLimitTrasmitParent)
                        {
                            localLimitHorizTmpMin = translateNew.X;
                            translateLimited.X = 0;
                        }
                        else
                        {
                            // Elastic mode: the content may go up to OverGapStep past the edge and
                            // UpdateAtRest pulls it back by GapX.
                            OverGapX = OVERGAP.LEFT_TOP;
                            GapX = translateNew.X;
                            if (translateNew.X > OverGapStepX)
                            {
                                translateLimited.X = OverGapStepX;
                            }
                        }
                    }

                    // Content narrower than the view is pinned at 0, overriding the edge handling
                    // above.
                    if (visibleSize.Width > GridSize.Width)
                    {
                        localLimitHorizTmpMin = translateNew.X;
                        translateLimited.X = 0;
                    } //se visibileSize è maggiore
                    else
                    if (translateNew.X - visibleSize.Width < -GridSize.Width)
                    {
                        if (OverGapStepX == 0 || IsUpdateOutLimitTrasmitParent)
                        {
                            localLimitHorizTmpMin = translateNew.X - visibleSize.Width - (-GridSize.Width);
                            translateLimited.X = visibleSize.Width - GridSize.Width;
                        }
                        else
                        {
                            OverGapX = OVERGAP.RIGHT_BOTTOM;
                            GapX = translateNew.X + GridSize.Width - visibleSize.Width;
                            if (translateNew.X - visibleSize.Width + OverGapStepX < -GridSize.Width)
                            {
                                translateLimited.X = visibleSize.Width - GridSize.Width - OverGapStepX;
                            }
                        }
                    }
                    break;

                case TangibleGrid.MODE.LOOP:
                    break;
            }
            switch (ModeVertical)
            {
                case TangibleGrid.MODE.LIMIT:
                    if (translateNew.Y > 0)
                    {
                        if (OverGapStepY == 0 || IsUpdateOutLimitTrasmitParent)
                        {
                            localLimitVerticalTmpMin = translateNew.Y;

                            translateLimited.Y = 0;
                        }
                        else
                        {
                            OverGapY = OVERGAP.LEFT_TOP;
                            GapY = translateNew.Y;
                            if (translateNew.Y > OverGapStepY)
                            {
                                translateLimited.Y = OverGapStepY;
                            }
                        }
                    }
                    if (visibleSize.Height > GridSize.Height)
                    {
                        localLimitVerticalTmpMin = translateNew.Y;
                        translateLimited.Y = 0;
                    }
                    else
                    if (translateNew.Y - visibleSize.Height < -GridSize.Height)
                    {
                        if (OverGapStepY == 0 || IsUpdateOutLimitTrasmitParent)
                        {
                            localLimitVerticalTmpMin = translateNew.Y - visibleSize.Height - (-GridSize.Height);
                            translateLimited.Y = visibleSize.Height - GridSize.Height;
                        }
                        else
                        {
                            OverGapY = OVERGAP.RIGHT_BOTTOM;
                            GapY = translateNew.Y + GridSize.Height - visibleSize.Height;
                            if (translateNew.Y - visibleSize.Height + OverGapStepY < -GridSize.Height)
                            {
                                translateLimited.Y = visibleSize.Height - GridSize.Height - OverGapStepY;
                            }
                        }
                    }
                    break;

                case TangibleGrid.MODE.LOOP:
                    break;
            }

            // Marks that the drag moved content, so lifting the finger starts the release effects.
            GridTranslation.IsAnimationToRelease = true;

            if (IsUpdateOutLimitTrasmitParent && this.IsOnlyTranslate && !IsInEffectAtRest && ParentGrid != null)
            {
                    // The excess, in screen units via ParentScale, must exceed the threshold (100
                    // at first); the threshold then drops to 0 so later drag passes through at
                    // once, and OnRemoveCursor restores it.
                    if (Math.Abs(localLimitVerticalTmpMin * ParentScale) > LimitVerticalTmpMinDelta ||
                        Math.Abs(localLimitHorizTmpMin * ParentScale) > LimitHorizTmpMinDelta)
                    {
                        LimitVerticalTmpMinDelta = 0;
                        LimitHorizTmpMinDelta = 0;
                        Vector trlGrid = new Vector(localLimitHorizTmpMin, localLimitVerticalTmpMin);
                        // The excess becomes a screen vector so the parent can apply it as a
                        // global offset.
                        trlGrid = VisibleMatrix.Transform(trlGrid);

                        TangibleGrid ParentGridTranslation = GridTranslation;
                        if (ParentGridTranslation == this) ParentGridTranslation = ParentGrid;

                        ParentGridTranslation.SetNextTransformContentOffset(new GridTransform() { Translate = trlGrid });
                        ParentGridTranslation.GridTranslation.IsAnimationToRelease = true;
                    }
            }
            return translateLimited;
        }

        /// <summary>
        /// Translate core.
        /// </summary>
        private void UpdateContentOffset()
        {
            // Commits the pending transform into ContentTransform and clamps it.
            ContentTransformOld = ContentTransform;

            //Faccio facio una copia dei parametri
            Vector translate = ContentTransform.Translate.Value;
            Vector translateTrasformed = new Vector(0, 0);
            if (IsOnlyTranslate)
            {
                if (ContentTransformNew.Translate == null) return; //annullo il recal
                // The global delta becomes content units through GridMatrixInv, so a drag follows
                // the finger at any scale and rotation.
                translateTrasformed = translate + GridMatrixInv.Transform((Vector)(ContentTransformNew.Translate));
            }
            else
            {
                // Keeps the gesture center fixed: the content point under it is taken before and
                // after applying the new scale and rotation, and the translation absorbs the
                // difference. E.g. center at screen x 400, scale 1 to 2, translate 0: 400 becomes
                // 200, so translate −200.
                Point centerV = GridMatrixInv.Transform(ContentTransformNew.Center ?? new Point(0, 0));
                ContentTransform.Center = ContentTransformNew.Center;
                ContentTransform.Scale = ContentTransformNew.Scale;
                ContentTransform.Rotation = ContentTransformNew.Rotation;
                this.ValidateGridMatrix();
                Matrix mx = GridMatrixInv;
                Point center = mx.Transform(ContentTransform.Center ?? new Point(0, 0));
                Vector delta = center - centerV;
                Vector translateN = mx.Transform((Vector)(ContentTransformNew.Translate));
                translateTrasformed = translate + delta + translateN;
                IsOnlyTranslate = true;
            }

            ContentTransform.Translate = UpdateContentLimit(translateTrasformed);
            this.ValidateGridMatrix();

            if (ChainsTranslation.Count > 0) UpdateChainsGrids();

            // The pending delta is consumed; scale and rotation stay as the new targets.
            ContentTransformNew.Translate = new Vector(0, 0);
            if (OnChangeTransformContent != null) OnChangeTransformContent(this);
        }

        private void UpdateContentCellsToRender()
        {
            // Visible column and row range from the translation, scale and VisibleRect. E.g. cells
            // 100 wide, scale 2, translate −150, width 800: start 300 gives col 1, end 1100 gives
            // col 5.
            Double scale = this.ContentTransform.Scale ?? 1;
            Size visibleSizeScaled = new Size(CellSize.Width * scale, CellSize.Height * scale);

            Vector translate = ContentTransform.Translate.Value;
            Vector visibleRectStart = new Vector(-translate.X * scale + VisibleRect.Left, -ContentTransform.Translate.Value.Y * scale + VisibleRect.Top);
            startCol = (int)Math.Floor(visibleRectStart.X / visibleSizeScaled.Width);
            // While pulled past an edge, the empty copy beyond that edge is not drawn.
            if (OverGapX == OVERGAP.LEFT_TOP && startCol == -1) startCol++;
            startRow = (int)Math.Floor(visibleRectStart.Y / visibleSizeScaled.Height);
            if (OverGapY == OVERGAP.LEFT_TOP && startRow == -1) startRow++;
            endCol = (int)Math.Ceiling((visibleRectStart.X + VisibleRect.Width) / visibleSizeScaled.Width) - 1;
            if (OverGapX == OVERGAP.RIGHT_BOTTOM && endCol == Cols) endCol--;
            endRow = (int)Math.Ceiling((visibleRectStart.Y + VisibleRect.Height) / visibleSizeScaled.Height) - 1;
            if (OverGapY == OVERGAP.RIGHT_BOTTOM && endRow == Rows) endRow--;
            // Without mirroring, the range is clamped to real columns so no copies appear.
            if (IsNoMirrorHorizontal)
            {
                if (startCol < 0) startCol = 0;
                if (startCol >= Cols) startCol = Cols - 1;
                if (endCol < 0) endCol = 0;
                if (endCol >= Cols) endCol = Cols - 1;
            }
            if (IsNoMirrorVertical)
            {
                if (startRow < 0) startRow = 0;
                if (startRow >= Rows) startRow = Rows - 1;
                if (endRow < 0) endRow = 0;
                if (endRow >= Rows) endRow = Rows - 1;
            }
        }

        private void ChildAllInvisible()
        {
            // Tabs are marked out of bounds whenever the grid is hidden or replaced by its
            // preview.
            if (PreviewState == TangibleGrid.PREVIEW_STATE.SHOW || !IsVisible||!Visibility)
            {
                foreach (TangibleBase ch in Child)
                {
                    Tab tab = ch as Tab;
                    if (tab != null) tab.IsInBound = false;
                }
            }
        }

        /// <summary>
        /// Places tab children under the content transform; in looped content a tab is shifted to
        /// the copy nearest the view, then gets bounds, visibility, crop, depth and optional
        /// parallax.
        /// </summary>
        private void UpdateTabs(Matrix mx)
        {
            Point par = new Point();
            if (Child.Count > 0)
            {
                Matrix mxC = new Matrix();
                mxC.Translate(ContentTransform.Translate.Value.X, ContentTransform.Translate.Value.Y);
                mxC.Scale(ContentTransform.Scale ?? 1, ContentTransform.Scale ?? 1);

                //Contenuto
                GridTransform cpos = ContentTransform;
                Vector cposVector = cpos.Translate ?? new Vector(0, 0);
                Vector cposVectorWrapped = new Vector(cposVector.X % GridSize.Width, cposVector.Y % GridSize.Height);
                double norCX = cposVectorWrapped.X < 0 ? GridSize.Width + cposVectorWrapped.X : cposVectorWrapped.X;
                double norCY = cposVectorWrapped.Y < 0 ? GridSize.Height + cposVectorWrapped.Y : cposVectorWrapped.Y;

                // E.g. GridSize 1000, translate −2300: Truncate(−2.3) is −2, so tabs start in the
                // copy shifted by 2000; with wrapped value 700, a tab at x 100 moves one more grid
                // (to 3100).
                Vector startDelta = new Vector(-(GridSize.Width * Math.Truncate(cposVector.X / GridSize.Width)), -(GridSize.Height * Math.Truncate(cposVector.Y / GridSize.Height)));

                foreach (TangibleBase tangibleBase in Child)
                {
                    Tab tab = tangibleBase as Tab;
                    if (tab != null && tab.Avatar.IsDisplayable)
                    {
                        Matrix tbm = tab.PositionInit.Matrix * mxC;

                        Vector movDelta = startDelta;

                        if (cposVectorWrapped.X > 0)
                        {
                            if ((norCX > GridSize.Width - tab.PositionInit.Location.X))
                                movDelta.X = movDelta.X + (-GridSize.Width);
                        }
                        else
                            if (cposVectorWrapped.X < 0)
                            {
                                if ((norCX < GridSize.Width - tab.PositionInit.Location.X))
                                    movDelta.X = movDelta.X + (GridSize.Width);
                            }

                        if (cposVectorWrapped.Y > 0)
                        {
                            if ((norCY > GridSize.Height - tab.PositionInit.Location.Y))
                                movDelta.Y = movDelta.Y + (-GridSize.Height);
                        }
                        else
                            if (cposVectorWrapped.Y < 0)
                            {
                                if ((norCY < GridSize.Height - tab.PositionInit.Location.Y))
                                    movDelta.Y = movDelta.Y + (GridSize.Height);
                            }

                        Matrix mxF = mx;
                        mxF.TranslatePrepend(movDelta.X, movDelta.Y);

                        if (TabParallax != 0)
                        {
                            // Parallax offset: the tab center's distance from the grid center
                            // normalized by half size (−1 at one edge, 1 at the other), scaled by
                            // TabParallax.
                            par = new Point((tbm.OffsetX - HalfSize.Width) / HalfSize.Width,
                                            (tbm.OffsetY - HalfSize.Height) / HalfSize.Height);
                        }

                        tbm.TranslatePrepend(-(tab.Avatar.Size.Width / 2) + movDelta.X, -(tab.Avatar.Size.Height / 2) + movDelta.Y);
                        Rect tabRect = new Rect(tab.Avatar.Size);
                        RectangleGeometry geometry = new RectangleGeometry(tabRect);
                        geometry.Transform = new MatrixTransform(tbm);
                        var isVisibe = geometry.Bounds.IntersectsWith(VisibleRect);
                        tab.Rectangle = geometry;

                        if (tabRect.Size.IsEmpty || isVisibe)
                        {
                            if (IsCrop)
                            {
                                // Crop is the visible part of the tab's bounds taken back into the
                                // tab's own coordinates.
                                Rect tabCrop = geometry.Bounds; tabCrop.Intersect(VisibleRect);
                                RectangleGeometry geometryCrop = new RectangleGeometry(tabCrop);
                                Matrix tbmInv = tbm; tbmInv.Invert();
                                geometryCrop.Transform = new MatrixTransform(tbmInv);
                                tab.Avatar.Crop = geometryCrop.Bounds;
                            }
                            if (!DEPTH_IGNORE_FOR_TAB) tab.Avatar.Depth = Depth + DEPTH_TAB;
                            if (TabParallax != 0)
                            {
                                Matrix mxPar = mxF;
                                mxPar.TranslatePrepend(par.X * TabParallax, par.Y * TabParallax);
                                tab.Update(mxPar);
                            }
                            else tab.Update(mxF);
                        }
                        tab.IsInBound = isVisibe;

                        foreach (GestureBase gs in this.Gestures)
                            if (gs is GestureGrid)
                                ((GestureGrid)gs).OnGridUpdate(mx);
                    }
                }
            }
        }

        /// <summary>
        /// Draws every slot of the visible range with index wrapping: each cell gets its matrix,
        /// crop and depth, then visibility is committed for cells and mirrors.
        /// </summary>
        protected virtual void UpdateCells(Matrix mx)
        {
            if (Cols == 0 || Rows == 0) return;
            for (int c = startCol; c <= endCol; c++)
            {
                int col = c % Cols; if (col < 0) col = Cols + col;
                for (int r = startRow; r <= endRow; r++)
                {
                    int row = r % Rows; if (row < 0) row = Rows + row;

                    //Determino la cell da renderizzare
                    ICell cell = Cells[col, row];
                    if (cell == null) continue;
                    int colOrder = c;
                    int rowOrder = r;
                    CellLink cellLink = cell as CellLink;
                    if (cellLink != null)
                    {
                        // Finds the loop copy of a link's master. E.g. 3 columns, link at c 4
                        // targeting col 0: colOrder 3; at c −2: colOrder −3. If that copy is in
                        // range the master draws the group there, so the link is skipped.
                        colOrder = cellLink.Col + (colOrder - colOrder % Cols - (colOrder < 0 ? Cols : 0));
                        rowOrder = cellLink.Row + (rowOrder - rowOrder % Rows - (rowOrder < 0 ? Rows : 0));
                        if (colOrder >= startCol && colOrder <= endCol && rowOrder >= startRow && rowOrder <= endRow) continue;
                        cell = Cells[cellLink.Col, cellLink.Row];
                        if (cell == null || cell.VisibilityTemp) continue;
                    }
                    //trasformazione matriciale di griglia. 
                    if (cell.VisibilityTemp)
                    {
                        // A cell already drawn this frame appears again as a looped copy, so a
                        // mirror from the buffer is drawn instead.
                        cell = GetOrCreateCellMirror(cell);
                        if (cell == null) continue;
                        cell.ParentGrid = this;
                    }

                    Vector translate = new Vector(colOrder * CellSize.Width, rowOrder * CellSize.Height);
                    Matrix mxI = mx; mxI.TranslatePrepend(translate.X, translate.Y);
                    //sovrapposizione di celle
                    if (SovrappositionCellScale != 0) mxI.ScalePrepend(SovrappositionCellScale, SovrappositionCellScale);
                    //calcolo della trasformaizone rispetto allo schermo
                    Vector cropTranslationCell = translate + ContentTransform.Translate.Value;

                    TangibleGrid tg = cell as TangibleGrid;
                    if (tg != null)
                    {
                        tg.VisibleRect = CalculateCrop(cell, cropTranslationCell);
                        if (tg.PreviewState == TangibleGrid.PREVIEW_STATE.SHOW || tg.PreviewState == TangibleGrid.PREVIEW_STATE.IN_TRASLATION)
                        {

                            // A child showing its preview is cropped according to CropMode.
                            switch (CropMode)
                            {
                                case CROP_MODE.ON_PREVIEW:
                                    if (IsCrop && tg.AvatarPreview != null)
                                    {
                                        Size size = tg.AvatarPreview.Size;
                                        Double scale = tg.PreviewPosition.Scale;
                                        Point pos = tg.PreviewPosition.Location;
                                        Rect rect = CalculateCrop(new Vector(cropTranslationCell.X + pos.X, cropTranslationCell.Y + pos.Y), scale, size);
                                        tg.AvatarPreview.Crop = rect;
                                    }
                                    break;
                                case CROP_MODE.ON_CELL:
                                    if (IsCrop && tg.AvatarPreview != null)
                                    {
                                        Rect rect = tg.VisibleRect;
                                        tg.AvatarPreview.Crop = rect;
                                    }
                                    break;
                            }
                        }
                        tg.Depth = Depth + DEPTH_GRID;
                    }
                    else
                    {
                        if (IsCrop)
                        {
                            CellAvatar cellAvatar = cell as CellAvatar;
                            if (cellAvatar != null && cellAvatar.Avatar != null) cellAvatar.Avatar.Crop = CalculateCrop(cell, cropTranslationCell);
                        }
                        cell.Depth = Depth + DEPTH_CELL_AVATAR;
                    }
                    cell.Update(mxI);
                    DepthMinChild = Math.Min(tg != null ? tg.DepthMinChild : cell.Depth, DepthMinChild);
                    cell.VisibilityTemp = true;
                }
            }
            // Cells not drawn this frame become invisible; the flag is reset for the next frame.
            foreach (ICell cell in Cells)
                if (cell != null)
                {
                    cell.Visibility = cell.VisibilityTemp;
                    cell.VisibilityTemp = false;
                }
            foreach (List<ICell> cellList in BufferMirrorCell.Values)
                foreach (ICell cell in cellList)
                {
                    cell.Visibility = cell.VisibilityTemp;
                    cell.VisibilityTemp = false;
                }
        }

        /// <summary>
        /// Return the crop rect relative to cell and the visible area in grid.
        /// </summary>
        public Rect CalculateCrop(int col, int row, bool local)
        {
            // Part of a slot's rect inside the view, relative to the view origin in content units;
            // local uses the full Size instead of VisibleRect. E.g. cell 300..400, translate −350,
            // width 800: (0, 0, 50, 100).
            Rect rectCell = GetCellRect(col, row);
            if (rectCell.IsEmpty) return Rect.Empty;

            Vector contentTranslate = ContentTransform.Translate.Value;
            Double contentScale = ContentTransform.Scale ?? 1;
            Rect rectBoundBox = Rect.Empty;

            if (!local) rectBoundBox = new Rect(new Point(VisibleRect.X / contentScale - contentTranslate.X, VisibleRect.Y / contentScale - contentTranslate.Y), new Size(VisibleRect.Width / contentScale, VisibleRect.Height / contentScale));
            else rectBoundBox = new Rect(new Point(-contentTranslate.X, -contentTranslate.Y), new Size(Size.Width / contentScale, Size.Height / contentScale));

            rectCell.Intersect(rectBoundBox);

            Rect resultRect;
            if (rectCell.IsEmpty) resultRect = Rect.Empty; //è fuori dallo schermo
            else
            {
                rectCell.Offset(-rectBoundBox.X, -rectBoundBox.Y);
                resultRect = rectCell;
            }
            return resultRect;
        }

        /// <summary>
        /// Return the crop rect relatice to cell and the visible area in grid.
        /// </summary>
        public Rect CalculateCrop(ICell cell, Vector translate)
        {
            // Adds the cell's placement location to the translation and uses its scale and size.
            Double scale = cell.PositionInit.Scale;
            Point pos = cell.PositionInit.GetLocationOrDefault(new Point(0, 0));
            Size size = cell.Size;
            return CalculateCrop(new Vector(translate.X + pos.X, translate.Y + pos.Y), scale, size);
        }

        private Rect CalculateCrop(Vector translate, double scale, Size size)
        {
            // View rect in cell-local units intersected with the cell. E.g. VisibleRect 800x600,
            // translate 700, cell 200x100: (0, 0, 100, 100); the absolute scale keeps mirrored
            // cells positive.
            scale = Math.Abs(scale);
            Double contentScale = ContentTransform.Scale ?? 1;
            Rect rectBoundBox =
                new Rect(new Point((VisibleRect.X / contentScale - translate.X) / scale, (VisibleRect.Y / contentScale - translate.Y) / scale),
                         new Size(VisibleRect.Width / (contentScale * scale), VisibleRect.Height / (contentScale * scale)));
            Rect rectCell = new Rect(new Point(0, 0), size);
            rectBoundBox.Intersect(rectCell);
            return rectBoundBox;
        }

        /// <summary>
        /// Ritorna il fattore di scale complessivo della griglia attuale.
        /// </summary>
        protected double CalculateScale(TangibleGrid until = null)
        {
            // Product of content and placement scales from this grid up to and including until, or
            // to the root when until is not an ancestor.
            double scale = (this.ContentTransform.Scale ?? 1) * this.PositionInit.Scale;
            if (this == until) return scale;
            if (ParentGrid != null) scale *= ParentGrid.CalculateScale(until);
            return scale;
        }

        /// <summary>
        /// Mirrors for looped duplicates, keyed by the original cell's hash code; a mirror is
        /// reused when not yet drawn this frame.
        /// </summary>
        Dictionary<int, List<ICell>> BufferMirrorCell = new Dictionary<int, List<ICell>>();

        /// <summary>
        /// Returns the first created mirror or one not yet drawn this frame, otherwise creates
        /// another; null when the cell cannot mirror.
        /// </summary>
        private ICell GetOrCreateCellMirror(ICell cell)
        {
            List<ICell> cellsMirrors;
            int hash = cell.GetHashCode();
            if (BufferMirrorCell.ContainsKey(hash)) cellsMirrors = BufferMirrorCell[cell.GetHashCode()];
            else
            {
                ICell cellNew = cell.CreateMirror();
                if (cellNew == null) return null;
                cellsMirrors = new List<ICell>();
                cellsMirrors.Add(cellNew);
                BufferMirrorCell[hash] = cellsMirrors;
                return cellNew;
            }
            foreach (ICell c in cellsMirrors)
                if (!c.VisibilityTemp) return c;
            ICell cellMirror = cell.CreateMirror();
            if (cellMirror != null) cellsMirrors.Add(cellMirror);
            return cellMirror;
        }

        /// <summary>
        /// Hides every mirror without destroying it.
        /// </summary>
        private void AllCellsBufferInvisible()
        {
            foreach (List<ICell> CellList in BufferMirrorCell.Values)
                foreach (ICell cell in CellList)
                    cell.Visibility = false;
        }

        private void ClearBufferCells()
        {
            // Drops the buffer references; DestroyCells destroys the mirrors first.
            BufferMirrorCell = new Dictionary<int, List<ICell>>();
        }

        /// <summary>
        /// Destroys every mirror; the buffer still holds them until ClearBufferCells.
        /// </summary>
        private void BufferCellsDestroy()
        {
            foreach (List<ICell> cellList in BufferMirrorCell.Values)
                foreach (ICell cell in cellList) cell.Destroy();
        }
        #endregion

    }
}
