/*
 * Wraps a WPF FrameworkElement as a multitouch avatar. It links itself to the element through an
 * attached property, tracks the element's Loaded, Unloaded and SizeChanged events, and maps the
 * avatar's position matrix to and from the element's RenderTransform. Those updates run on the
 * element's dispatcher, with a blocking Invoke when called from another thread. Positions refer to
 * the element's centre, so a layout offset (Canvas Left/Top plus half the size) is subtracted on
 * write and added back on read. Visibility, depth, crop and size are pushed onto the element, and
 * CloneMirror builds a second avatar by a strategy picked from the clone mode. Two derived types
 * add an opacity fade and construction from a XAML string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalraNia.Multitouch.core;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace TalraNia.Multitouch.WPF
{
    /// <summary>
    /// Avatar whose visual is a single FrameworkElement held in VisualElement; most members
    /// dereference that element and expect it to be assigned.
    /// </summary>
    public class AvatarVisual : AvatarBase
    {
        /// <summary>
        /// Selects how CloneMirror copies the element; the two BORDER modes also make the
        /// VisualElement setter wrap the assigned element in a Border sized to the avatar.
        /// </summary>
        public enum CLONE_MODE
        {
            DEFAULT,
            NONE,
            XAML,
            BORDER_VISUAL_BRUSH,
            BORDER_BITMAP
        }

        #region Static
        /// <summary>
        /// Links an element back to its avatar: the VisualElement setter sets it on the new element
        /// and clears it on the old one, so GetAvatar on the current element returns this instance.
        /// </summary>
        public static DependencyProperty AvatarProperty =
            DependencyProperty.RegisterAttached(
                "Avatar",
                typeof(AvatarVisual),
                typeof(AvatarVisual),
                new PropertyMetadata(null));

        /// <summary>
        /// Copied into CloneModeLocal by its field initialiser, but the constructor then overwrites
        /// it with its own argument, except in design mode where its early return leaves this value
        /// in place.
        /// </summary>
        public static AvatarVisual.CLONE_MODE CloneMode = CLONE_MODE.XAML;

        public static AvatarVisual GetAvatar(DependencyObject target)
        {
            return target.GetValue(AvatarProperty) as AvatarVisual;
        }
        public static void SetAvatar(DependencyObject target, AvatarVisual value)
        {
            target.SetValue(AvatarProperty, value);
        }

        /// <summary>
        /// Returns null for anything that is not a FrameworkElement; otherwise wraps it in XAML
        /// clone mode.
        /// </summary>
        public static AvatarVisual CreateAvatar(object target)
        {
            if (target is FrameworkElement)
            {
                return new AvatarVisual(target as FrameworkElement);
            }
            return null;
        }
        #endregion

        #region Variables privées

        /// <summary>
        /// Multicast delegate behind OnChangeTransform, invoked after each position write on the
        /// element's thread.
        /// </summary>
        private AvatarChangeTransformEvent cb;
        private FrameworkElement _ParentVisual;

        private FrameworkElement _VisualElement;
        /// <summary>
        /// XAML snapshot taken when an element is assigned in XAML mode; CloneMirror parses it back
        /// only when the element is neither ICloneable nor an Image.
        /// </summary>
        private string CloningString = string.Empty;

        public CLONE_MODE CloneModeLocal = CloneMode;

        /// <summary>
        /// Carries the requested position from OnSetPositionOfVisualElement to _UpdateFunctionSet,
        /// which may run on the dispatcher thread.
        /// </summary>
        private core.Position _UpdateTransform;
        /// <summary>
        /// Built once in the constructor so every cross-thread Invoke reuses the same delegate.
        /// </summary>
        private Action _UpdateActionSet;
        private Action _UpdateActionGet;
        /// <summary>
        /// One transform reused for the avatar's life: each position update replaces its Matrix and
        /// reassigns it as the RenderTransform.
        /// </summary>
        private System.Windows.Media.MatrixTransform TmpMtxTransform = new System.Windows.Media.MatrixTransform();

        private bool _IsDisplayable = true;

        /// <summary>
        /// NaN means not yet computed: the Loaded handler computes it only while X is NaN, and
        /// Unloaded resets it to NaN.
        /// </summary>
        private Point OffsetLayout = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Kept for the avatar's life so Crop only changes its Rect and the element's Clip keeps
        /// pointing at the same geometry.
        /// </summary>
        private RectangleGeometry _Crop = new RectangleGeometry();
        #endregion

        #region Contructeurs
        /// <summary>
        /// In design mode the early return leaves both update delegates null.
        /// </summary>
        protected AvatarVisual(CLONE_MODE cloneMode = CLONE_MODE.XAML)
        {
            if (IIUtilWPF.IsInDesignMode)
                return;

            _UpdateActionSet = new Action(_UpdateFunctionSet);
            _UpdateActionGet = new Action(_UpdateFunctionGet);
            CloneModeLocal = cloneMode;
        }

        /// <summary>
        /// Assigning VisualElement does the real setup: event hooks, the back-link and, in XAML
        /// mode, serialisation.
        /// </summary>
        public AvatarVisual(FrameworkElement Visual, CLONE_MODE cloneMode = CLONE_MODE.XAML)
            : this(cloneMode)
        {
            if (IIUtilWPF.IsInDesignMode)
                return;

            VisualElement = Visual;
        }
        #endregion

        #region Events
        public event AvatarChangeTransformEvent OnChangeTransform
        {
            add { cb += value; }
            remove { cb -= value; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Without an explicit value, this resolves the manager's VisualRoot on every read, so it
        /// follows whatever Parent the avatar has at that moment.
        /// </summary>
        public FrameworkElement ParentVisual
        {
            get
            {
                if (_ParentVisual == null && Parent != null && Parent.Manager != null)
                {
                    return ((Parent.Manager as CursorsManagerWPF).VisualRoot);
                }
                return _ParentVisual;
            }
            set
            {
                _ParentVisual = value;
            }
        }

        public FrameworkElement VisualElement
        {
            get { return _VisualElement; }
            set
            {
                // Reassigning the same element is a no-op, so its handlers are never hooked twice.
                if (value == _VisualElement) return;

                // Detaches the old element: clears its back-link, unhooks the handlers and marks
                // the avatar unloaded, so later events from that element cannot reach this avatar.
                if (_VisualElement != null)
                {
                    CloningString = string.Empty;
                    SetAvatar(_VisualElement, null);
                    _VisualElement.Loaded -= VisualElement_Loaded;
                    _VisualElement.Unloaded -= VisualElement_Unloaded;
                    _VisualElement.SizeChanged -= VisualElement_SizeChanged;
                    IsLoad = false;
                }

                _VisualElement = value;
                // After wrapping, VisualElement returns the Border and CloneMirror reaches the
                // original through Border.Child. The Border is sized from Size, which at this
                // point already reads the unwrapped new element.
                if (CloneModeLocal == CLONE_MODE.BORDER_VISUAL_BRUSH || CloneModeLocal == CLONE_MODE.BORDER_BITMAP)
                {
                    Border ThisVisual_BR = new Border() { Width = Size.Width, Height = Size.Height };
                    ThisVisual_BR.Child = _VisualElement;
                    _VisualElement = ThisVisual_BR;
                }

                // XamlWriter.Save captures the element tree as it is now, so later changes to the
                // element do not reach clones parsed from CloningString.
                if (_VisualElement != null && CloneModeLocal == CLONE_MODE.XAML)
                {
                    CloningString = XamlWriter.Save(_VisualElement);
                }

                if (_VisualElement != null)
                {
                    SetAvatar(_VisualElement, this);
                    // An element that is already loaded will not raise Loaded again, so the
                    // handler is run directly before subscribing.
                    if (_VisualElement.IsLoaded)
                        VisualElement_Loaded(this, null);
                    _VisualElement.Loaded += new RoutedEventHandler(VisualElement_Loaded);
                    _VisualElement.Unloaded += new RoutedEventHandler(VisualElement_Unloaded);
                    _VisualElement.SizeChanged += new SizeChangedEventHandler(VisualElement_SizeChanged);
                }
              
                NotifyPropertyChanged("VisualElement");
            }
        }

        /// <summary>
        /// Stores the target, then applies it on the element's dispatcher; the comparison with
        /// CurrentDispatcher avoids a synchronous Invoke onto the calling thread itself.
        /// </summary>
        protected override void OnSetPositionOfVisualElement(core.Position newPos)
        {
            _UpdateTransform = newPos;
            if (VisualElement.Dispatcher == System.Windows.Threading.Dispatcher.CurrentDispatcher)
                _UpdateFunctionSet();
            else
                VisualElement.Dispatcher.Invoke(_UpdateActionSet);
        }
        protected override void OnGetPositionOfVisualElement()
        {
            if (VisualElement.Dispatcher == System.Windows.Threading.Dispatcher.CurrentDispatcher)
                _UpdateFunctionGet();
            else
                VisualElement.Dispatcher.Invoke(_UpdateActionGet);
        }
        /// <summary>
        /// Turns a centre-based position into the element's RenderTransform. Example: Canvas Left
        /// 100, Top 50 and size 200x100 give OffsetLayout (200,100), so a position offset of
        /// (300,200) becomes a render offset of (100,100).
        /// </summary>
        private void _UpdateFunctionSet()
        {
            if (VisualElement == null)
                return;
            InvalidatePosition = true;
            Matrix m = _UpdateTransform.Matrix;
            m.OffsetX -= OffsetLayout.X;
            m.OffsetY -= OffsetLayout.Y;

            TmpMtxTransform.Matrix = m;
            VisualElement.RenderTransform = TmpMtxTransform;

            // Subscribers run synchronously, after the new transform is already on the element.
            if (cb != null)
                cb();
        }
        /// <summary>
        /// Inverse of _UpdateFunctionSet: adding OffsetLayout back makes _Position hold the same
        /// coordinates that were written.
        /// </summary>
        private void _UpdateFunctionGet()
        {
            Matrix m = VisualElement.RenderTransform.Value;
            m.OffsetX += OffsetLayout.X;
            m.OffsetY += OffsetLayout.Y;
            _Position.Matrix = m;
        }

        /// <summary>
        /// The offset includes half the size, so it must be recomputed on every resize.
        /// </summary>
        void VisualElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateOffsetLayout(e.NewSize);
            NotifyPropertyChanged("Size");
        }

        /// <summary>
        /// Tries, in order, explicit Width/Height, ActualWidth/ActualHeight, RenderSize, then
        /// DesiredSize, and returns the first that IsSizeOk accepts, else base.Size. Example: auto
        /// Width (NaN) with an actual size of 120x80 returns 120x80.
        /// </summary>
        public override Size Size
        {
            get
            {
                if (VisualElement == null)
                    return base.Size;

                Size size = new Size(VisualElement.Width, VisualElement.Height);
                if (IsSizeOk(size))
                    return size;

                size = new Size(VisualElement.ActualWidth, VisualElement.ActualHeight);
                if (IsSizeOk(size))
                    return size;

                size = VisualElement.RenderSize;
                if (IsSizeOk(size))
                    return size;

                // Measuring with unlimited space gives the content's natural size without waiting
                // for a layout pass.
                if (!VisualElement.IsMeasureValid)
                    VisualElement.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                size = VisualElement.DesiredSize;
                if (IsSizeOk(size))
                    return size;

                return base.Size;
            }
            // Pins the element's Width/Height and recomputes the offset, but only when base.Size
            // is not Empty after the assignment.
            set
            {
                base.Size = value;
                if (!base.Size.IsEmpty)
                {
                    VisualElement.Width = value.Width;
                    VisualElement.Height = value.Height;
                    UpdateOffsetLayout(value);
                }
            }
        }
        /// <summary>
        /// Canvas position plus half the size, so avatar positions refer to the element's centre.
        /// An element without Canvas Left/Top (NaN) is treated as sitting at (0,0); for example,
        /// size 60x40 then gives (30,20).
        /// </summary>
        private void UpdateOffsetLayout(Size size)
        {
            OffsetLayout = new Point(Canvas.GetLeft(VisualElement), Canvas.GetTop(VisualElement));
            if (Double.IsNaN(OffsetLayout.X) || Double.IsNaN(OffsetLayout.Y))
                OffsetLayout = new Point(0, 0);
            OffsetLayout.Offset(size.Width/2, size.Height/2);
        }

        /// <summary>
        /// Rejects NaN, zero-width or zero-height and Empty sizes; only a size passing all checks
        /// is used by the Size getter.
        /// </summary>
        private static bool IsSizeOk(Size size)
        {
            if (Double.IsNaN(size.Width) || Double.IsNaN(size.Height) || size.Width == 0 || size.Height == 0 || size.IsEmpty)
                return false;
            return true;
        }


        public override event Action<AvatarBase> OnChangeVisibility;

        /// <summary>
        /// Reads false until loaded. The setter creates the element in its panel on first show,
        /// keeps a non-displayable avatar Hidden even when asked to show, and raises
        /// OnChangeVisibility on every set, unchanged or not.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                if (!IsLoad) return false;
                return VisualElement.IsVisible;
            }
            set
            {
                if (value && !IsCreate && IsDisplayable) Create();
                if (VisualElement != null)
                {
                    if (value)
                    {
                        if (IsDisplayable)
                            VisualElement.Visibility = Visibility.Visible;
                        else
                            VisualElement.Visibility = Visibility.Hidden;
                    }
                    else
                        VisualElement.Visibility = Visibility.Hidden;
                }
                if (OnChangeVisibility != null)
                    OnChangeVisibility(this);
            }
        }

        /// <summary>
        /// Before loading, only the flag is recorded; the Loaded handler applies it later. After
        /// loading, true takes visibility from the parent cell's Visibility, else the parent tab's
        /// IsInBound, else shows; false hides.
        /// </summary>
        public override bool IsDisplayable
        {
            get { return _IsDisplayable; }
            set
            {
                if (_IsDisplayable == value) return;
                _IsDisplayable = value;
                if (!IsLoad) return;

                if (_IsDisplayable)
                {
                    ICell cell = Parent as ICell;
                    if (cell != null)
                        IsVisible = cell.Visibility;
                    else
                    {
                        Tab tab = Parent as Tab;
                        if (tab != null)
                            IsVisible = tab.IsInBound;
                        else
                            IsVisible = true;
                    }
                }
                if (!_IsDisplayable)
                    IsVisible = false;
                _IsDisplayable = value;
            }
        }

        /// <summary>
        /// Depth maps directly onto Canvas.ZIndex of the element, which only affects ordering
        /// inside a Canvas.
        /// </summary>
        public override int Depth
        {
            get
            {
                return base.Depth;
            }
            set
            {
                Canvas.SetZIndex(VisualElement, value);
                base.Depth = value;
            }
        }

        /// <summary>
        /// Native content size: the image source's size, a media element's natural video size, or
        /// what an IAvatarElement reports. A Border from the BORDER modes matches none of these and
        /// falls back to base.
        /// </summary>
        public override Size SizeOriginal
        {
            get
            {
                if (VisualElement != null)
                {
                    {
                        Image visual = VisualElement as Image;
                        if (visual != null) return new Size(visual.Source.Width, visual.Source.Height);
                    }
                    {
                        MediaElement visual = VisualElement as MediaElement;
                        if (visual != null) return new Size(visual.NaturalVideoWidth, visual.NaturalVideoHeight);
                    }
                    {
                        IAvatarElement visual = VisualElement as IAvatarElement;
                        if (visual != null) return visual.SizeOriginal;
                    }
                }

                return base.SizeOriginal;
            }
        }

        #endregion

        #region Fonction

        /// <summary>
        /// The result comes from the manager's most recent hit test rather than from point: true
        /// when the last hit element lies under this element.
        /// </summary>
        public override bool HitTest(Point point)
        {
            if (!IsLoad || !IsVisible) return false;
            CursorsManagerWPF mgr = (Parent.Manager as CursorsManagerWPF);
            PointHitTestResult pht = mgr.LastHitTestResult as PointHitTestResult;
            if (pht != null)
                if (mgr.LastHitElement != null && VisualElement.IsAncestorOf(mgr.LastHitElement))
                    return true;
            return false;
        }

        /// <summary>
        /// Compares both avatars as rectangles in ParentVisual coordinates; any overlap or
        /// containment counts as a hit, an empty intersection does not.
        /// </summary>
        public override bool HitTest(AvatarBase avatar)
        {
            Geometry this_Geometry = GetGeometry();
            Geometry other_Geometry = (avatar as AvatarVisual).GetGeometry();

            IntersectionDetail intersectionDetail = this_Geometry.FillContainsWithDetail(other_Geometry);
            if (intersectionDetail == IntersectionDetail.Intersects
                || intersectionDetail == IntersectionDetail.FullyContains
                || intersectionDetail == IntersectionDetail.FullyInside)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a rectangle of Size at the local origin, carried into ParentVisual space. If the
        /// transform is not an affine Transform, the cast yields null and the rectangle stays in
        /// local coordinates.
        /// </summary>
        Geometry GetGeometry()
        {
            Visual OTHER_Visual = ParentVisual;
            if (VisualElement != null)
            {
                Geometry this_Geometry = new RectangleGeometry(new Rect(Size));
                if (OTHER_Visual != null)
                {
                    GeneralTransform transform = VisualElement.TransformToVisual(OTHER_Visual);
                    this_Geometry.Transform = transform as Transform;
                }
                return this_Geometry;
            }
            return Geometry.Empty;
        }
        /// <summary>
        /// The Parent variants use the element's logical Parent as the source visual; every variant
        /// returns Identity when the other avatar has no element.
        /// </summary>
        public override Matrix TransformFromThisParentToOther(AvatarBase to)
        {
            Visual other = (to as AvatarVisual).VisualElement;
            if (other == null)
                return Matrix.Identity;
            Transform t = (VisualElement.Parent as Visual).TransformToVisual(other) as Transform;
            return t.Value;
        }
        public override Matrix TransformFromOtherParentToThis(AvatarBase from)
        {
            Visual other = (from as AvatarVisual).VisualElement;
            if (other == null)
                return Matrix.Identity;
            Transform t = other.TransformToVisual(VisualElement.Parent as Visual) as Transform;
            return t.Value;
        }
        public override Matrix TransformFromThisToOther(AvatarBase to)
        {
            Visual other = (to as AvatarVisual).VisualElement;
            if (other == null)
                return Matrix.Identity;
            Transform t = VisualElement.TransformToVisual(other) as Transform;
            return t.Value;
        }
        public override Matrix TransformFromOtherToThis(AvatarBase from)
        {
            Visual other = (from as AvatarVisual).VisualElement;
            if (other == null)
                return Matrix.Identity;
            Transform t = other.TransformToVisual(VisualElement) as Transform;
            return t.Value;
        }
        /// <summary>
        /// Maps from the element's parent into the root visual that ParentVisual resolves to.
        /// </summary>
        public override Matrix TransformFromThisParentToRoot()
        {
            FrameworkElement other = ParentVisual;
            if (other == null)
                return Matrix.Identity;
            Transform t = (VisualElement.Parent as Visual).TransformToVisual(other) as Transform;
            return t.Value;
        }
        public Matrix TransformFromThisVisualParentToOther(Visual other)
        {
            Transform t = (VisualElement.Parent as Visual).TransformToVisual(other) as Transform;
            return t.Value;
        }

        /// <summary>
        /// IsCreate guards against adding the element twice; the Loaded handler also sets it, so an
        /// element placed in the tree elsewhere is not added again.
        /// </summary>
        public override AvatarBase Create()
        {
            if (IsCreate == false)
            {
                (ParentVisual as Panel).Children.Add(VisualElement);
                IsCreate = true;
            }
            return this;
        }

        /// <summary>
        /// IsCreate is reset even when ParentVisual is not a Panel and nothing was removed.
        /// </summary>
        public override void Destroy()
        {
            Panel panel = ParentVisual as Panel;
            if (panel != null)
                panel.Children.Remove(VisualElement);
            IsCreate = false;
        }

        #endregion

        /// <summary>
        /// Logs a notice and returns whatever the base implementation produces.
        /// </summary>
        public override AvatarBase Clone()
        {
            Console.WriteLine("AvatarVisual:Clone:no_implement");
            return base.Clone();
        }

        /// <summary>
        /// Builds an independent avatar showing the same content, by mode. DEFAULT and XAML use
        /// ICloneable or an Image copy sharing the same Source. XAML can also reparse
        /// CloningString. BORDER_VISUAL_BRUSH gives a live painted copy, and BORDER_BITMAP a
        /// one-off snapshot. Returns null when nothing could be built.
        /// </summary>
        public override AvatarBase CloneMirror()
        {
            FrameworkElement visual = null;
            AvatarVisual avatar = null;
            switch (CloneModeLocal)
            {
                case CLONE_MODE.NONE:
                    return null;
                case CLONE_MODE.DEFAULT:
                    if (VisualElement is ICloneable)
                    {
                        visual = (VisualElement as ICloneable).Clone() as FrameworkElement;
                        if (visual != null)
                        {
                            avatar = new AvatarVisual(visual, CLONE_MODE.XAML);
                            avatar.ParentVisual = ParentVisual;
                        }
                    }
                    else if (VisualElement is System.Windows.Controls.Image)
                    {
                        System.Windows.Controls.Image im = VisualElement as System.Windows.Controls.Image;
                        System.Windows.Controls.Image imNEW = new System.Windows.Controls.Image();
                        imNEW.Source = im.Source;
                        imNEW.Stretch = im.Stretch;
                        imNEW.Width = im.Width;
                        imNEW.Height = im.Height;
                        visual = imNEW;
                        avatar = new AvatarVisual(visual, CLONE_MODE.XAML);
                        avatar.ParentVisual = ParentVisual;
                    }
                    break;

                // The VisualBrush keeps rendering the inner element, so the mirror follows later
                // changes to the original. Unlike the other branches, it gets no explicit
                // ParentVisual.
                case CLONE_MODE.BORDER_VISUAL_BRUSH:
                    visual = ((VisualElement as Border).Child as FrameworkElement);
                    VisualBrush vb = new VisualBrush(visual);
                    vb.Stretch = Stretch.Fill;
                    Rectangle rect = new Rectangle();
                    rect.Width = Size.Width;
                    rect.Height = Size.Height;
                    rect.Fill = vb;
                    rect.Stretch = Stretch.Fill;
                    avatar = new AvatarVisual(rect, CLONE_MODE.XAML);
                    break;

                // A one-off render of the inner element at the current size, truncated to whole
                // pixels; later changes to the original do not show in this copy.
                case CLONE_MODE.BORDER_BITMAP:
                    visual = ((VisualElement as Border).Child as FrameworkElement);
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Size.Width, (int)Size.Height, 72, 72, PixelFormats.Default);
                    bitmap.Render(visual);
                    visual = new System.Windows.Controls.Image();
                    (visual as System.Windows.Controls.Image).Source = bitmap;
                    visual.Width = Size.Width;
                    visual.Height = Size.Height;
                    (visual as System.Windows.Controls.Image).Stretch = Stretch.None;
                    avatar = new AvatarVisual(visual, CLONE_MODE.XAML);
                    break;

                case CLONE_MODE.XAML:
                    if (VisualElement is ICloneable)
                    {
                        visual = (VisualElement as ICloneable).Clone() as FrameworkElement;
                    }
                    else if (VisualElement is System.Windows.Controls.Image)
                    {
                        System.Windows.Controls.Image im = VisualElement as System.Windows.Controls.Image;
                        System.Windows.Controls.Image imNEW = new System.Windows.Controls.Image();
                        imNEW.Source = im.Source;
                        imNEW.Stretch = im.Stretch;
                        imNEW.Width = im.Width;
                        imNEW.Height = im.Height;
                        visual = imNEW;
                    }
                    else
                    {
                        // If the XAML cannot be turned back into an element, the mode switches to
                        // NONE so later calls on this avatar return null at once.
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(CloningString);
                        try
                        {
                            visual = (FrameworkElement)XamlReader.Load(new XmlNodeReader(doc));

                        }
                        catch (Exception)
                        {
                            CloneModeLocal = CLONE_MODE.NONE;
                        }
                    }
                    if (visual != null)
                    {
                        avatar = new AvatarVisual(visual, CLONE_MODE.XAML);
                        avatar.ParentVisual = ParentVisual;
                    }
                    break;
            }
            if (avatar == null)
                Console.WriteLine("AvatarVisual:CloneMirror:NULL ");

            return avatar;
        }

        /// <summary>
        /// Clip rectangle in the element's local coordinates; the shared RectangleGeometry is
        /// assigned to Clip only once.
        /// </summary>
        public override Rect Crop
        {
            get
            {
                return _Crop.Rect;
            }
            set
            {
                _Crop.Rect = value;
                if (VisualElement.Clip != _Crop)
                    VisualElement.Clip = _Crop;
            }
        }

        /// <summary>
        /// Marks the avatar loaded and created, and centres RenderTransformOrigin so rotations and
        /// scales pivot on the same centre the position offset refers to. It computes the offset if
        /// still NaN, then reapplies any position set before loading.
        /// </summary>
        private void VisualElement_Loaded(object sender, RoutedEventArgs e)
        {
            _IsLoad = true;
            IsCreate = true;
            VisualElement.RenderTransformOrigin = new Point(0.5, 0.5);
            if (Double.IsNaN(OffsetLayout.X))
                UpdateOffsetLayout(Size);
            if (_Position.IsLocationDefined)
                UpdatePosition();

            // The setter returns at once on an unchanged value, so the flag is flipped first and
            // the stored value then set back, which applies the visibility.
            _IsDisplayable = !_IsDisplayable;
            IsDisplayable = !_IsDisplayable;
            IsLoad = true;
        }

        /// <summary>
        /// Resetting the offset to NaN makes the next Loaded recompute it against the new layout.
        /// </summary>
        private void VisualElement_Unloaded(object sender, RoutedEventArgs e)
        {
            OffsetLayout = new Point(Double.NaN,Double.NaN);
            IsLoad = false;
            IsCreate = false;
        }
    }
    #region Types dérivés
    /// <summary>
    /// Preview avatar that fades opacity over 300 ms using one shared animation. A new Show or Hide
    /// replaces any pending callback, so only the latest runs, and it is cleared after running.
    /// </summary>
    public class AvatarVisualCellPreview : AvatarVisual, ICellPreview
    {

        DoubleAnimation animation;
        Action CallbackEndAnimation;
        protected AvatarVisualCellPreview(CLONE_MODE cloneMode = CLONE_MODE.XAML)
            : base(cloneMode)
        {

        }
        public AvatarVisualCellPreview(FrameworkElement Visual, CLONE_MODE cloneMode = CLONE_MODE.XAML)
            : base(Visual,cloneMode)
        {
            animation = new DoubleAnimation();
            animation.Duration = TimeSpan.FromMilliseconds(300);
            animation.Completed += new EventHandler(animation_Completed);
        }

        void animation_Completed(object sender, EventArgs e)
        {
            if (CallbackEndAnimation != null)
            {
                CallbackEndAnimation();
                CallbackEndAnimation = null;
            }
        }
        /// <summary>
        /// Fades from fully transparent to opaque, then calls the callback when the animation
        /// completes.
        /// </summary>
        public void ShowPreview(Action callback)
        {
            CallbackEndAnimation = callback;
            animation.From = 0;
            animation.To = 1;
            this.VisualElement.BeginAnimation(FrameworkElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Fades from opaque to fully transparent, then calls the callback when the animation
        /// completes.
        /// </summary>
        public void HidePreview(Action callback)
        {
            CallbackEndAnimation = callback;
            animation.From = 1;
            animation.To = 0;
            this.VisualElement.BeginAnimation(FrameworkElement.OpacityProperty, animation);
        }
    }

    /// <summary>
    /// Builds the element by parsing markup; its root must be a FrameworkElement or the cast throws
    /// InvalidCastException.
    /// </summary>
    public class AvatarVisualXAML : AvatarVisual
    {
        public AvatarVisualXAML(string XAML)
            :base(CLONE_MODE.XAML)
        {
            if (IIUtilWPF.IsInDesignMode)
                return;
            XmlDocument doc = new XmlDocument();
            // With no resolver, external references in the document are not fetched while it
            // loads.
            doc.XmlResolver = null;
            doc.LoadXml(XAML);

            VisualElement = (FrameworkElement)XamlReader.Load(new XmlNodeReader(doc));
        }
    }
    #endregion
}
