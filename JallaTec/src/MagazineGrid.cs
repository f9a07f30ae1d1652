/*
 * Defines a grid cell that can hold other cells, including nested grids. It sizes itself from its
 * parent grid's cell rectangle, or from the project work area when it is the root, then resizes or
 * creates every child cell in turn and recurses into nested grids. It can carry preview, overlay
 * and background media and draw shaded edges. In editor mode it adds an editor tab to its parent
 * grid and ruler and border tabs to its own children. Two grids can be chained one to one with a
 * scale factor derived from both cell sizes. The grid saves and loads itself as a GRID XML
 * element, chain links are stored by Id, and OnEndReadAllXML must run after the whole document is
 * read so those links can be resolved.
 */
using TalraNia.Multitouch.core;
using TalraNia.Multitouch.WPF;
using TalraNia.util;
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Authentication.ExtendedProtection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace JallaTec
{
    public class MagazineGrid : TangibleGrid, ICellMagazine, ICloneable, IXmlSerializable, IDisposable
    {
        /// <summary>
        /// Chain state shown to bindings: the GridInChain setter sets NO_CHAIN when it clears a
        /// link and CHAINED when it makes one.
        /// </summary>
        public enum TYPE_CHAIN
        {
            NO_CHAIN,
            CHAINED,
            TO_CHAIN
        }

        TYPE_CHAIN _TypeChain;
        public TYPE_CHAIN TypeChain
        {
            get { return _TypeChain; }
            set
            {
                _TypeChain = value;
                NotifyPropertyChanged("TypeChain");
            }
        }

        /// <summary>
        /// Backing field for IsChainInvert; when true, UpdateChainFactor negates both components of
        /// this grid's chain factor.
        /// </summary>
        bool _IsChainInvert;
        /// <summary>
        /// The partner is kept as the only entry of ChainsTranslation, so the getter reads the
        /// first entry and returns null when the list is empty or the linked grid is not a
        /// MagazineGrid.
        /// </summary>
        public MagazineGrid GridInChain
        {
            get
            {
                var chain = ChainsTranslation.FirstOrDefault();

                if (chain == null)
                    return null;

                return chain.LinkedGrid as MagazineGrid;
            }
            set
            {
                // These two early returns end the mutual recursion: when the partner links back
                // with value.GridInChain = this, its own call to this.GridInChain = partner finds
                // the value already set and returns.
                if (value == GridInChain)
                    return;
                // A grid cannot be chained to itself.
                if (value == this)
                    return;

                // The old partner is captured before the list is cleared, because the getter reads
                // from ChainsTranslation.
                MagazineGrid GridInChainOld = GridInChain;
                ChainsTranslation.Clear();
                TypeChain = TYPE_CHAIN.NO_CHAIN;
                // Unlinking the old partner re-enters its setter with null; that call finds this
                // grid's list already empty, so the nested call back here returns at once.
                if (GridInChainOld != null)
                    GridInChainOld.GridInChain = null;

                if (value != null)
                {
                    // A new GridChain entry starts uninverted; the axis check below may mark it
                    // inverted before the factor is computed.
                    GridChain data = new GridChain(value);
                    ChainsTranslation.Add(data);
                    TypeChain = TYPE_CHAIN.CHAINED;

                    // Inversion is decided only when each grid scrolls along one axis (neither FREE
                    // nor BLOCK); two grids with different axes then swap them in the chain factor.
                    if ((value.TypeScrolling != TangibleGrid.TYPE_SCROLLING.FREE && value.TypeScrolling != TangibleGrid.TYPE_SCROLLING.BLOCK) &&
                        (TypeScrolling != TangibleGrid.TYPE_SCROLLING.FREE && TypeScrolling != TangibleGrid.TYPE_SCROLLING.BLOCK))
                    {
                        if (value.TypeScrolling != TypeScrolling)
                            data.IsInverted = true;
                    }

                    // The factor is computed here and then also on the partner (noRecursive
                    // false), but at this point the partner's own entry may not exist yet; the
                    // partner's setter computes it again when it links back.
                    UpdateChainFactor(false);

                    //protezione per stack overflow
                    value.GridInChain = this;

                }
            }
        }
        /// <summary>
        /// Computes the translation factor from the partner's cell size divided by this grid's cell
        /// size, per axis. When called with false it also asks the partner to recompute its own
        /// factor with true, so the pair stays consistent without bouncing back and forth. It does
        /// nothing when there is no chain entry.
        /// </summary>
        void UpdateChainFactor(bool noRecursive = false)
        {
            GridChain data = ChainsTranslation.FirstOrDefault();
            if (data == null)
                return;
            MagazineGrid gridChained = data.LinkedGrid as MagazineGrid;

            // Example: partner cells 200x100 and own cells 100x100 give a factor of (2, 1); if
            // inverted, the axes swap to (100/100, 200/100) = (1, 2).
            if (data.IsInverted == false)
                data.Factor = new Vector(gridChained.CellSize.Width / CellSize.Width, gridChained.CellSize.Height / CellSize.Height);
            else
                data.Factor = new Vector(gridChained.CellSize.Height / CellSize.Width, gridChained.CellSize.Width / CellSize.Height);

            // Inversion flips the direction of the translated motion on both axes, so (2, 1)
            // becomes (-2, -1).
            if (IsChainInvert)
                data.Factor = new Vector(-data.Factor.X, -data.Factor.Y);

            //concatena nuovi fattori di scala
            if (noRecursive == false)
                gridChained.UpdateChainFactor(true);
        }
        /// <summary>
        /// Changing the flag recomputes the factor on this grid and then on the partner, so a
        /// restored flag takes effect at once.
        /// </summary>
        public bool IsChainInvert
        {
            get { return _IsChainInvert; }
            set
            {
                _IsChainInvert = value;
                UpdateChainFactor(false);
                NotifyPropertyChanged("IsChainInvert");
            }
        }

        /// <summary>
        /// The preview media is not stored in a field; it is read back from the AvatarPreview
        /// wrapper, so a value is present only while that avatar wraps an ItemMedia.
        /// </summary>
        public ItemMedia MediaPreview
        {
            get
            {
                var avatar = AvatarPreview as AvatarVisual;
                if (avatar == null)
                    return null;

                return avatar.VisualElement as ItemMedia;
            }
            set
            {
                // Reassigning the same media is ignored, which also keeps the event handler from
                // being added twice.
                if (MediaPreview == value)
                    return;

                // The old media is torn down while AvatarPreview still wraps it: the avatar is
                // destroyed, the empty-tabs handler is unhooked and the media is disposed.
                if (MediaPreview != null)
                {
                    AvatarPreview.Destroy();
                    MediaPreview.TabsData.CollectionChanged -= Preview_CollectionChanged;
                    MediaPreview.Dispose();
                }

                AvatarVisualCellPreview av = null;
                if (value != null)
                {
                    // CLONE_MODE.NONE is passed to the avatar that wraps the media.
                    av = new AvatarVisualCellPreview(value, AvatarVisual.CLONE_MODE.NONE);
                }

                // Assigning a null wrapper removes the preview entirely; from here on the getter
                // returns the new media.
                AvatarPreview = av;

                if (MediaPreview != null)
                {
                    // The media is given this grid as its ParentCell and watched for its tabs
                    // becoming empty.
                    MediaPreview.ParentCell = this;
                    MediaPreview.TabsData.CollectionChanged += Preview_CollectionChanged;
                    // A grid with a preview is always selectable; the IsSelectable setter enforces
                    // the same rule.
                    IsSelectable = true;
                }

                UpdateGrid();
                NotifyPropertyChanged("MediaPreview");
            }
        }
        /// <summary>
        /// When the last tab is removed from the preview media, the preview is cleared, which also
        /// disposes that media through the setter above.
        /// </summary>
        void Preview_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MediaPreview.TabsData.Count == 0)
                this.MediaPreview = null;
        }

        /// <summary>
        /// Works like MediaPreview, but on the AvatarOverlay slot, and it does not change
        /// IsSelectable.
        /// </summary>
        public ItemMedia MediaOverlay
        {
            get
            {
                var avatar = AvatarOverlay as AvatarVisual;
                if (avatar == null)
                    return null;
                return avatar.VisualElement as ItemMedia;
            }
            set
            {
                if (MediaOverlay == value)
                    return;

                if (MediaOverlay != null)
                {
                    AvatarOverlay.Destroy();
                    MediaOverlay.TabsData.CollectionChanged -= Overlay_CollectionChanged;
                    MediaOverlay.Dispose();
                }

                AvatarVisualCellPreview av = null;
                if (value != null)
                {
                    // With hit testing off in WPF, the overlay does not catch touch or mouse
                    // input, so input goes to the elements beneath it.
                    value.IsHitTestVisible = false;
                    av = new AvatarVisualCellPreview(value, AvatarVisual.CLONE_MODE.NONE);
                }

                // Replacing AvatarOverlay swaps the overlay; the getter reads the new media from
                // it.
                AvatarOverlay = av;

                if (MediaOverlay != null)
                {
                    MediaOverlay.ParentCell = this;
                    MediaOverlay.TabsData.CollectionChanged += Overlay_CollectionChanged;
                }

                UpdateGrid();
                NotifyPropertyChanged("MediaOverlay");
            }
        }
        /// <summary>
        /// Clears the overlay, and so disposes it, once its media has no tabs left.
        /// </summary>
        void Overlay_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MediaOverlay.TabsData.Count == 0)
                this.MediaOverlay = null;
        }

        /// <summary>
        /// Works like MediaOverlay on the AvatarBackground slot, but the background media keeps its
        /// hit testing.
        /// </summary>
        public ItemMedia MediaBackground
        {
            get
            {
                var avatar = AvatarBackground as AvatarVisual;
                if (avatar == null)
                    return null;
                return avatar.VisualElement as ItemMedia;
            }
            set
            {
                if (MediaBackground == value)
                    return;

                if (MediaBackground != null)
                {
                    AvatarBackground.Destroy();
                    MediaBackground.TabsData.CollectionChanged -= Background_CollectionChanged;
                    MediaBackground.Dispose();
                }

                AvatarVisualCellPreview av = null;
                if (value != null)
                {
                    av = new AvatarVisualCellPreview(value, AvatarVisual.CLONE_MODE.NONE);
                }

                AvatarBackground = av;

                if (MediaBackground != null)
                {
                    MediaBackground.ParentCell = this;
                    MediaBackground.TabsData.CollectionChanged += Background_CollectionChanged;
                }

                UpdateGrid();
                NotifyPropertyChanged("MediaBackground");
            }
        }

        /// <summary>
        /// Clears the background, and so disposes it, once its media has no tabs left.
        /// </summary>
        void Background_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MediaBackground.TabsData.Count == 0)
                this.MediaBackground = null;
        }

        /// <summary>
        /// Shadow strips fade from a partly transparent black at the grid's edge to fully
        /// transparent black toward the inside.
        /// </summary>
        Color ShadowColorStart = (Color)ColorConverter.ConvertFromString("#B2000000");
        Color ShadowColorStop = (Color)ColorConverter.ConvertFromString("#00000000");

        /// <summary>
        /// Per-edge shadow widths in grid units; a width of zero draws no strip on that edge.
        /// </summary>
        Thickness _ShadowThickness = new Thickness(0);
        public Thickness ShadowThickness
        {
            get { return _ShadowThickness; }
            set
            {
                _ShadowThickness = value;
                ShadowUpdate();
                NotifyPropertyChanged("ShadowThickness");
            }
        }

        /// <summary>
        /// Destroys the shadow canvas avatar and clears the slot, so the next ShadowUpdate builds a
        /// new one.
        /// </summary>
        void ShadowRemove()
        {
            if (AvatarOverlay2 != null)
            {
                AvatarOverlay2.Destroy();
                AvatarOverlay2 = null;
            }
        }
        /// <summary>
        /// Rebuilds the edge shadows on a Canvas held by AvatarOverlay2. The canvas is created once
        /// and then reused, with its children cleared on each call. It is called from the
        /// ShadowThickness setter, from UpdateGrid in editor mode and from the constructor.
        /// </summary>
        void ShadowUpdate()
        {
            // An all-zero thickness removes the canvas. In the constructor no canvas exists yet,
            // so this is a no-op there.
            if (ShadowThickness.Left == 0 && ShadowThickness.Right == 0 && ShadowThickness.Top == 0 && ShadowThickness.Bottom == 0)
            {
                ShadowRemove();
                return;
            }

            Canvas c = null;

            // The canvas avatar is created on first use with CLONE_MODE.DEFAULT.
            if (AvatarOverlay2 == null)
            {
                c = new Canvas();
                AvatarOverlay2 = new AvatarVisual(c, AvatarVisual.CLONE_MODE.DEFAULT);
            }
            else
            {
                // On later calls the existing canvas is reused and emptied, so strips from an
                // earlier thickness do not pile up.
                c = (AvatarOverlay2 as AvatarVisual).VisualElement as Canvas;
                c.Children.Clear();
            }

            // The canvas covers the grid's current Size, so ShadowUpdate has to run again after a
            // resize, as UpdateGrid does in editor mode.
            c.Width = Size.Width;
            c.Height = Size.Height;

            if (ShadowThickness.Left > 0)
            {
                // The left strip uses a gradient at angle 0 (left to right), dark at x = 0 and
                // fading inward, over the full height.
                var l = new Rectangle()
                {
                    Fill = new LinearGradientBrush(ShadowColorStart, ShadowColorStop, 0),
                    Width = ShadowThickness.Left,
                    Height = Size.Height
                };

                c.Children.Add(l);

                l.RenderTransform = new TranslateTransform
                {
                    X = 0,
                    Y = 0,
                };
            }
            if (ShadowThickness.Right > 0)
            {
                // The right strip reverses the colors so it is darkest at the right edge; it is
                // moved to Size.Width minus its width, so for a width of 400 and a thickness of 20
                // it starts at x = 380.
                var r = new Rectangle()
                {
                    Fill = new LinearGradientBrush(ShadowColorStop, ShadowColorStart, 0),
                    Width = ShadowThickness.Right,
                    Height = Size.Height
                };

                c.Children.Add(r);

                r.RenderTransform = new TranslateTransform
                {
                    X = Size.Width - ShadowThickness.Right,
                    Y = 0,
                };
            }
            if (ShadowThickness.Top > 0)
            {
                // At angle 90 the gradient runs top to bottom, so the top strip is darkest at the
                // top edge.
                var t = new Rectangle()
                {
                    Fill = new LinearGradientBrush(ShadowColorStart, ShadowColorStop, 90),
                    Width = Size.Width,
                    Height = ShadowThickness.Top
                };

                c.Children.Add(t);

                t.RenderTransform = new TranslateTransform
                {
                    X = 0,
                    Y = 0,
                };
            }
            if (ShadowThickness.Bottom > 0)
            {

                // The bottom strip reverses the colors and is moved to Size.Height minus its
                // height, so it is darkest at the bottom edge.
                var b = new Rectangle()
                {
                    Fill = new LinearGradientBrush(ShadowColorStop, ShadowColorStart, 90),
                    Width = Size.Width,
                    Height = ShadowThickness.Bottom
                };

                c.Children.Add(b);
                b.RenderTransform = new TranslateTransform
                {
                    Y = Size.Height - ShadowThickness.Bottom,
                    X = 0
                };


            }

            // Flags the content for refresh so the new shadow canvas is shown.
            this.InvalidateUpdateContentChild = true;
        }

        /// <summary>
        /// Picks the target size: the root grid fills the project work area, and a nested grid
        /// takes its own cell rectangle in the parent.
        /// </summary>
        public void UpdateGrid()
        {
            Size size;
            if (this.ParentGrid == null)
                size = Project.Instance.WorkAreaSize;
            else
                size = this.ParentGrid.GetCellRect(this.PositionCol, PositionRow).Size;

            UpdateGrid(size);
        }
        /// <summary>
        /// Lays out this grid for a given outer size, then lays out each child. It returns early
        /// while the project is loading or when the size is empty, so setters that call it during
        /// XML reading do no layout work.
        /// </summary>
        public void UpdateGrid(Size size)
        {
            if (Project.Instance.State == Project.STATE.LOADING)
                return;

            if (size == Size.Empty)
                return;

            // A root grid takes the whole size at the origin; a nested grid computes its swap
            // scale and, when it has a preview, fits itself to the work-area aspect ratio inside
            // the cell.
            if (ParentGrid == null)
            {
                Size = size;
                PositionInit.Location = new Point(0, 0);
            }
            else
            {
                //con questo fattore il cono con la dimensione originale del preview = diametro cerchio gesture + tolleranza
                if (size.Width / size.Height < Project.Instance.WorkAreaSize.Width / Project.Instance.WorkAreaSize.Height)
                    OverlayScaleSwap = (Project.Instance.WorkAreaSize.Width / size.Width) * 1.3;
                else
                    OverlayScaleSwap = (Project.Instance.WorkAreaSize.Height / size.Height) * 1.3;

                // Example for the scale above: with a 1920x1080 work area and a 400x400 cell, the
                // cell is narrower than the work area, so OverlayScaleSwap = 1920 / 400 * 1.3 =
                // 6.24.
                var av = AvatarPreview as AvatarVisual;
                if (av != null)
                {


                    // The preview avatar fills the whole cell, while the grid itself is
                    // letterboxed below.
                    av.Size = new Size(size.Width, size.Height);

                    // For the same 400x400 cell, Size becomes 400 by 1080 * 400/1920 = 225, it is
                    // centred with a top offset of (400 - 225) / 2 = 87.5, and
                    // ScaleSwapFromPreview = 4.8 * 0.8 = 3.84.
                    if (size.Width / size.Height < Project.Instance.WorkAreaSize.Width / Project.Instance.WorkAreaSize.Height)
                    {
                        Size = new Size(size.Width, Project.Instance.WorkAreaSize.Height * (size.Width / Project.Instance.WorkAreaSize.Width));
                        PositionInit.Location = new Point(0, (size.Height - Size.Height) / 2);
                        ScaleSwapFromPreview = (Project.Instance.WorkAreaSize.Width / size.Width) * 0.8;
                    }
                    else
                    {
                        Size = new Size(Project.Instance.WorkAreaSize.Width * (size.Height / Project.Instance.WorkAreaSize.Height), size.Height);
                        PositionInit.Location = new Point((size.Width - Size.Width) / 2, 0);
                        ScaleSwapFromPreview = (Project.Instance.WorkAreaSize.Height / size.Height) * 0.8;
                    }

                    // When the cell covers more than 90% of the work area in both directions, the
                    // preview mode is set to FLAG_AND_SCALE.
                    if (size.Width / Project.Instance.WorkAreaSize.Width > 0.9)
                    {
                        if (size.Height / Project.Instance.WorkAreaSize.Height > 0.9)
                        {
                            PreviewMode = TangibleGrid.PREVIEW_MODE.FLAG_AND_SCALE;
                        }
                    }

                }
                else
                {
                    // Without a preview, a nested grid simply fills its cell.
                    this.Size = size;
                    PositionInit.Location = new Point(0, 0);
                }

            }

            // Each visible cell is an equal share of Size; for example, a 400x225 grid with 2
            // visible columns and 1 visible row gives 200x225 cells, and snapping moves in the
            // same steps.
            CellSize = new Size(Size.Width / VisibleCols, Size.Height / VisibleRows);

            SnapSize = CellSize;

            // Editor chrome (editor tab, rulers, shadows) is refreshed only in editor mode.
            if (Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR)
            {
                EditorUpdate();
                RulersUpdate();
                ShadowUpdate();
            }

            //attenzione, aggiorna i figli
            for (int col = 0; col < Cols; col++)
            {
                for (int row = 0; row < Rows; row++)
                {
                    // Every slot in the full Cols x Rows array is visited, not only the visible
                    // ones; CellLink entries are skipped and keep their state.
                    var cell = Cells[col, row];
                    if (cell is CellLink)
                        continue;

                    Rect r = GetCellRect(col, row);

                    // Empty slots are filled with a fresh CellAvatarEditable sized to the slot, so
                    // after this loop every non-link slot holds a cell.
                    if (cell == null)
                    {
                        var empty = new CellAvatarEditable()
                        {
                            Size = r.Size,
                        };
                        cell = empty;
                        SetCell(col, row, cell);
                    }
                    else
                    {
                        var avatar = cell as CellAvatarEditable;
                        if (avatar != null)
                        {
                            avatar.Size = r.Size;
                        }
                        else
                        {
                            // Nested grids are laid out recursively with their slot's size.
                            MagazineGrid grid = cell as MagazineGrid;
                            if (grid != null)
                                grid.UpdateGrid(r.Size);
                        }
                    }

                    // Each magazine cell's editor is refreshed and shown only in editor mode.
                    ICellMagazine ccm = cell as ICellMagazine;
                    if (ccm != null)
                    {
                        ccm.Editor.UpdateInterface();
                        ccm.Editor.IsDisplayable = Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR;
                    }

                }
            }

            //le dimensioni mutano al resize..
            UpdateChainFactor(false);
            // Cell sizes may have changed, so the chain factor is recomputed, and the project and
            // root grid are told to refresh.
            Project.Instance.NotifyPropertyChanged("GridMain");
            this.GridRoot.InvalidateUpdateContentChild = true;
        }

        /// <summary>
        /// Sets the graph flag on the editor of every ICellMagazine cell that ForAllCell visits,
        /// skipping cells that have no editor.
        /// </summary>
        public void UpdateGraphEnabled(bool isGraphEnabled)
        {
            this.ForAllCell<ICellMagazine>((cell) =>
            {
                if (cell.Editor != null)
                    cell.Editor.IsGraphEnabled = isGraphEnabled;
            }, true);
        }

        /// <summary>
        /// The editor control for this grid; it exists only for nested grids and is created lazily
        /// by EditorUpdate.
        /// </summary>
        CntEditor _Editor;
        public CntEditor Editor
        {
            get { return _Editor; }
            protected set
            {
                _Editor = value;
                NotifyPropertyChanged("Editor");
            }
        }
        /// <summary>
        /// The tab that hosts Editor inside the parent grid's children; it is created and removed
        /// together with Editor.
        /// </summary>
        public Tab TabEditor;

        bool _InEditMode;
        /// <summary>
        /// Entering or leaving edit mode refreshes the editors of the direct cells and shows or
        /// hides the rulers; leaving edit mode does not collapse IsExpanded.
        /// </summary>
        public bool InEditMode
        {
            get { return _InEditMode; }
            set
            {
                _InEditMode = value;

                // Only the direct cells of this grid are visited here; nested grids refresh their
                // own cells only when their own flag changes.
                foreach (var c in Cells)
                {
                    var cm = c as ICellMagazine;
                    if (cm != null)
                    {
                        if (cm.Editor != null)
                            cm.Editor.UpdateInterface();
                    }
                }

                IsRulersVisible = value;
                if (_InEditMode)
                    IsExpanded = true;

                NotifyPropertyChanged("InEditMode");
            }
        }

        /// <summary>
        /// Builds the editor control bound to this grid and adds it as a tab to the parent grid, so
        /// it lives in the parent's layer. Root grids get no editor.
        /// </summary>
        void EditorCreate()
        {
            if (this.ParentGrid == null) //first level
                return;

            this.Editor = new CntEditor()
            {
                DataContext = this
            };

            // The editor is wrapped in a Tab so the parent can place it like any other child.
            var avatar = new AvatarVisual(Editor, AvatarVisual.CLONE_MODE.DEFAULT);
            TabEditor = new Tab(avatar);
            this.ParentGrid.Child.Add(TabEditor);
        }
        /// <summary>
        /// Creates the editor on first use, then sizes it to this grid's cell in the parent and
        /// moves its tab to the cell centre.
        /// </summary>
        void EditorUpdate()
        {
            if (this.ParentGrid == null) //first level
                return;

            if (Editor == null)
                EditorCreate();

            Rect r = ParentGrid.GetCellRect(PositionCol, PositionRow);

            this.Editor.Width = r.Width;
            this.Editor.Height = r.Height;

            // The location is the centre of the cell rectangle: a rectangle at (100, 50) of size
            // 400x300 puts the tab at (300, 200).
            TabEditor.PositionInit.Location = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);

            this.GridRoot.InvalidateUpdateTab = true;
        }
        /// <summary>
        /// Destroys the editor avatar and takes its tab out of the parent grid; it does nothing
        /// when no editor was created.
        /// </summary>
        void EditorRemove()
        {
            if (this.Editor != null)
            {
                TabEditor.Avatar.Destroy();
                this.ParentGrid.Child.Remove(TabEditor);
                Editor = null;
                TabEditor = null;
            }
        }

        bool _IsMouseOn;
        public bool IsMouseOn
        {
            get { return _IsMouseOn; }
            set
            {
                _IsMouseOn = value;
                NotifyPropertyChanged("IsMouseOn");
            }
        }

        /// <summary>
        /// The getter reports the first ruler's visibility; before the rulers exist it returns
        /// false.
        /// </summary>
        public bool IsRulersVisible
        {
            get
            {
                if (TabRuler1 == null || TabRuler2 == null)
                    return false;

                return TabRuler1.Avatar.IsDisplayable;
            }
            set
            {
                if (TabRuler1 == null || TabRuler2 == null)
                    return;

                // The project-wide ruler switch overrides the requested value, so rulers stay
                // hidden when it is off.
                if (Project.Instance.IsRulersVisible == false)
                    value = false;

                // The rulers are resized before they are shown, so they match the current Size and
                // scale.
                RulersUpdate(); 
                this.TabRuler1.Avatar.IsDisplayable = value;
                this.TabRuler2.Avatar.IsDisplayable = value;
                this.TabBorder.Avatar.IsDisplayable = value;

                NotifyPropertyChanged("IsRulersVisible");
            }
        }

        Tab TabRuler1;
        Tab TabRuler2;
        Tab TabBorder;

        /// <summary>
        /// Creates two stacked grid-line shapes and a border rectangle as hidden tabs in this
        /// grid's children.
        /// </summary>
        void RulersCreate()
        {
            // First layer: solid black grid lines.
            ShapeGrid g = new ShapeGrid();
            g.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
            AvatarVisual a = new AvatarVisual(g, AvatarVisual.CLONE_MODE.DEFAULT);
            TabRuler1 = new Tab(a);
            TabRuler1.Avatar.IsDisplayable = false;
            this.Child.Add(TabRuler1);

            // Second layer: white lines dashed 4 on, 4 off, drawn over the black ones, so the
            // lines stay visible on both light and dark content.
            g = new ShapeGrid();
            g.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            g.StrokeDashArray.Add(4);
            g.StrokeDashArray.Add(4);
            a = new AvatarVisual(g, AvatarVisual.CLONE_MODE.DEFAULT);
            TabRuler2 = new Tab(a);
            TabRuler2.Avatar.IsDisplayable = false;
            this.Child.Add(TabRuler2);

            // A partly transparent black rectangle that forms the border band around the grid.
            Rectangle r = new Rectangle();
            r.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4C000000"));
            a = new AvatarVisual(r, AvatarVisual.CLONE_MODE.DEFAULT);
            TabBorder = new Tab(a);
            TabBorder.Avatar.IsDisplayable = false;
            this.Child.Add(TabBorder);

            InvalidateUpdateTab = true;

        }
        /// <summary>
        /// Destroys the two ruler tabs and takes them out of the children; each one is handled only
        /// if it exists.
        /// </summary>
        void RulersRemove()
        {
            if (TabRuler1 != null)
            {
                TabRuler1.Avatar.Destroy();
                this.Child.Remove(TabRuler1);
                TabRuler1 = null;
            }
            if (TabRuler2 != null)
            {
                TabRuler2.Avatar.Destroy();
                this.Child.Remove(TabRuler2);
                TabRuler2 = null;
            }
        }
        /// <summary>
        /// Sizes the ruler layers and the border to the current grid, creating them first if
        /// needed.
        /// </summary>
        void RulersUpdate()
        {

            if (TabRuler1 == null || TabRuler2 == null)
                RulersCreate();


            // Line thickness is divided by ParentScale; at a parent scale of 2 the lines are 0.5
            // units thick.
            double scaleA = ParentScale;
            double thicknessRule = 1 / scaleA;

            var g = (TabRuler1.Avatar as AvatarVisual).VisualElement as ShapeGrid;
            g.Width = this.Size.Width;
            g.Height = this.Size.Height;
            g.Cols = VisibleCols;
            g.Rows = VisibleRows;
            g.StrokeThickness = thicknessRule;
            TabRuler1.PositionInit.Location = new Point(g.Width / 2, g.Height / 2);

            g = (TabRuler2.Avatar as AvatarVisual).VisualElement as ShapeGrid;
            g.Width = this.Size.Width;
            g.Height = this.Size.Height;
            g.Cols = VisibleCols;
            g.Rows = VisibleRows;
            g.StrokeThickness = thicknessRule;
            TabRuler2.PositionInit.Location = new Point(g.Width / 2, g.Height / 2);

            // The border uses ten times the ruler thickness, again divided by the parent scale.
            thicknessRule = 10 / scaleA;

            var r = (TabBorder.Avatar as AvatarVisual).VisualElement as Rectangle;
            r.StrokeThickness = thicknessRule;
            // Since StrokeThickness equals thicknessRule, the rectangle grows by one thickness on
            // each side: with a scale of 1 and a 400-unit width it becomes 420 wide.
            r.Width = this.Size.Width + r.StrokeThickness + thicknessRule;
            r.Height = this.Size.Height + r.StrokeThickness + thicknessRule;
            // Placing the centre at half the rectangle minus one thickness, 210 - 10 = 200 in the
            // example, centres the border on the grid, so its stroke band sits just around the
            // grid's edges.
            TabBorder.PositionInit.Location = new Point((r.Width / 2) - thicknessRule, (r.Height / 2) - thicknessRule);

        }

        /// <summary>
        /// Writes one GRID element. Attributes come first, because an XmlWriter accepts attributes
        /// only before any child content.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("GRID");
            WriteAttributeXML(writer);
            WriteContentXml(writer);
            writer.WriteEndElement();
        }
        /// <summary>
        /// Writes the grid's settings as attributes of the current element; subclasses can override
        /// it to add more.
        /// </summary>
        protected virtual void WriteAttributeXML(XmlWriter writer)
        {
            XMLHelper.IntWrite("id", Id, writer);
            XMLHelper.StringWrite("name", Name, writer);
            XMLHelper.IntWrite("cols", Cols, writer);
            XMLHelper.IntWrite("rows", Rows, writer);

            XMLHelper.BoolWrite("sel", IsSelectable, writer);

            XMLHelper.IntWrite("vis_cols", VisibleCols, writer);
            XMLHelper.IntWrite("vis_rows", VisibleRows, writer);

            XMLHelper.IntWrite("col", PositionCol, writer);
            XMLHelper.IntWrite("row", PositionRow, writer);

            XMLHelper.BoolWrite("flip", IsInFlip, writer);

            XMLHelper.IntWrite("loop_vert", (int)ModeVertical, writer);
            XMLHelper.IntWrite("loop_horz", (int)ModeHorizontal, writer);

            XMLHelper.IntWrite("over_hrz", (int)OverlayHorizzontalAllign, writer);
            XMLHelper.IntWrite("over_vrt", (int)OverlayVerticalAllign, writer);
            XMLHelper.IntWrite("over_str", (int)OverlayStretch, writer);

            XMLHelper.PositionWrite("over_pos", OverlayPosition, writer);

            XMLHelper.IntWrite("back_hrz", (int)BackgroundHorizzontalAllign, writer);
            XMLHelper.IntWrite("back_vrt", (int)BackgroundVerticalAllign, writer);
            XMLHelper.IntWrite("back_str", (int)BackgroundStretch, writer);

            XMLHelper.PositionWrite("back_pos", BackgroundPosition, writer);

            // The start position is written only when one is set; when reading, a missing
            // attribute leaves ContentStartPosition unset.
            if (ContentStartPosition != null)
                XMLHelper.PositionWrite("start_pos", ContentStartPosition.Value.Position, writer);

            // The partner grid is saved by Id, and it is resolved after the whole file has been
            // read in OnEndReadAllXML. chain_invert holds the partner's invert flag, which
            // OnEndReadAllXML gives back to the partner.
            var chain = ChainsTranslation.FirstOrDefault();
            if (chain != null && chain.LinkedGrid != null)
            {
                MagazineGrid link = chain.LinkedGrid as MagazineGrid;
                XMLHelper.IntWrite("chain_id", link.Id, writer);
                XMLHelper.BoolWrite("chain_invert", link.IsChainInvert, writer);
            }

            // Auto-scroll settings are read from GestureAutoScroll, which the constructor always
            // creates.
            XMLHelper.IntWrite("autoscroll_type", (int)GestureAutoScroll.Type, writer);
            XMLHelper.IntWrite("autoscroll_dir_v", (int)GestureAutoScroll.ScrollDirectionVert, writer);
            XMLHelper.IntWrite("autoscroll_dir_h", (int)GestureAutoScroll.ScrollDirectionHoriz, writer);
            XMLHelper.IntWrite("autoscroll_delay", GestureAutoScroll.Delay, writer);
            XMLHelper.IntWrite("autoscroll_delay_r", GestureAutoScroll.DelayRepeat, writer);
            XMLHelper.DoubleWrite("autoscroll_acc", GestureAutoScroll.Acceleration, writer);
            XMLHelper.DoubleWrite("autoscroll_max_v", GestureAutoScroll.MaxVelocity, writer);

            // The order Left, Top, Right, Bottom matches the Thickness constructor that
            // ReadAttributeXML uses.
            XMLHelper.ArrayWrite("shadow_thickness", new object[] { ShadowThickness.Left, ShadowThickness.Top, ShadowThickness.Right, ShadowThickness.Bottom }, writer);

        }
        /// <summary>
        /// Writes a MEDIA element with PREVIEW, OVERLAY and BACKGROUND slots, each left empty when
        /// that media is unset, followed by a CELLS element.
        /// </summary>
        protected virtual void WriteContentXml(XmlWriter writer)
        {
            writer.WriteStartElement("MEDIA");
            writer.WriteStartElement("PREVIEW");
            if (MediaPreview != null)
                MediaPreview.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("OVERLAY");
            if (MediaOverlay != null)
                MediaOverlay.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("BACKGROUND");
            if (this.MediaBackground != null)
                this.MediaBackground.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteStartElement("CELLS");
            // Every slot of the cell array is visited; null entries and cells that are not
            // IXmlSerializable are skipped, so each saved cell must carry its own column and row.
            foreach (var c in Cells)
            {
                IXmlSerializable o = c as IXmlSerializable;
                if (o != null)
                    o.WriteXml(writer);
            }
            writer.WriteEndElement();


        }

        /// <summary>
        /// Replaces this grid's content with the GRID element at the reader. The reader ends past
        /// that element; if the current element is not GRID, it stays where it is.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Destroy tears down the editor, the rulers and the chain link before anything is
            // loaded.
            Destroy();

            // All existing cells are cleared so the loaded ones do not mix with old ones.
            ClearAllCell(true);

            if (reader.MoveToContent() != XmlNodeType.Element)
                return;
            if (reader.LocalName != "GRID")
                return;

            // Attributes are read while the reader is still on the GRID start tag.
            ReadAttributeXML(reader);

            // Each child element (MEDIA, CELLS or anything else) is handled by ReadContentXml,
            // which must move the reader forward each time.
            if (!reader.IsEmptyElement)
            {
                reader.Read();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    ReadContentXml(reader);
                }
            }

            // Moves past the GRID end tag, or past the GRID element itself when it is empty.
            reader.Read();

        }
        /// <summary>
        /// Every attribute has a default, so elements written with fewer attributes still load.
        /// </summary>
        protected virtual void ReadAttributeXML(XmlReader reader)
        {
            Id = XMLHelper.IntReadOrDefault("id", reader, -1);
            Name = XMLHelper.StringReadOrDefault("name", reader, string.Empty);

            int cols = XMLHelper.IntReadOrDefault("cols", reader, 1);
            int rows = XMLHelper.IntReadOrDefault("rows", reader, 1);
            IsSelectable = XMLHelper.BoolReadOrDefault("sel", reader, false);

            // Dimensions are set before the visible counts, so the cell array exists when the
            // setters below call UpdateGrid.
            SetDimension(cols, rows);

            // The VisibleCols and VisibleRows setters call UpdateGrid, which does nothing while
            // the project is LOADING.
            VisibleCols = XMLHelper.IntReadOrDefault("vis_cols", reader, 1);
            VisibleRows = XMLHelper.IntReadOrDefault("vis_rows", reader, 1);

            PositionCol = XMLHelper.IntReadOrDefault("col", reader, 1);
            PositionRow = XMLHelper.IntReadOrDefault("row", reader, 1);

            IsInFlip = XMLHelper.BoolReadOrDefault("flip", reader, false);

            ModeVertical = (MODE)XMLHelper.IntReadOrDefault("loop_vert", reader, 1);
            ModeHorizontal = (MODE)XMLHelper.IntReadOrDefault("loop_horz", reader, 1);

            OverlayHorizzontalAllign = (CELL_HORIZZONTAL_ALLIGN)XMLHelper.IntReadOrDefault("over_hrz", reader, 2);
            OverlayVerticalAllign = (CELL_VERTICAL_ALLIGN)XMLHelper.IntReadOrDefault("over_vrt", reader, 2);
            OverlayStretch = (CELL_STRETCH)XMLHelper.IntReadOrDefault("over_str", reader, 1);

            OverlayPosition = XMLHelper.PositionReadOrDefault("over_pos", reader, Position.GetIdentity());


            BackgroundHorizzontalAllign = (CELL_HORIZZONTAL_ALLIGN)XMLHelper.IntReadOrDefault("back_hrz", reader, 2);
            BackgroundVerticalAllign = (CELL_VERTICAL_ALLIGN)XMLHelper.IntReadOrDefault("back_vrt", reader, 2);
            BackgroundStretch = (CELL_STRETCH)XMLHelper.IntReadOrDefault("back_str", reader, 1);

            BackgroundPosition = XMLHelper.PositionReadOrDefault("back_pos", reader, Position.GetIdentity());

            // A missing start_pos leaves ContentStartPosition as the constructor set it, which is
            // null.
            var p = XMLHelper.PositionReadOrDefault("start_pos", reader, null);
            if (p != null)
                ContentStartPosition = new GridTransform { Position = p };

            // The chain partner cannot be looked up yet, since it may appear later in the file;
            // the Id and the flag are kept for OnEndReadAllXML.
            IdChain = XMLHelper.IntReadOrDefault("chain_id", reader, -1);
            IsChainInvertLinked = XMLHelper.BoolReadOrDefault("chain_invert", reader, false);

            GestureAutoScroll.Type = (GestureAutoScroll.TYPE)XMLHelper.IntReadOrDefault("autoscroll_type", reader, 0);
            GestureAutoScroll.ScrollDirectionHoriz = (GestureAutoScroll.SCROLL_DIRECTION_HORIZ)XMLHelper.IntReadOrDefault("autoscroll_dir_h", reader, 0);
            GestureAutoScroll.ScrollDirectionVert = (GestureAutoScroll.SCROLL_DIRECTION_VERT)XMLHelper.IntReadOrDefault("autoscroll_dir_v", reader, 0);
            GestureAutoScroll.Delay = XMLHelper.IntReadOrDefault("autoscroll_delay", reader, 5);
            GestureAutoScroll.DelayRepeat = XMLHelper.IntReadOrDefault("autoscroll_delay_r", reader, 5);
            GestureAutoScroll.Acceleration = XMLHelper.DoubleReadOrDefault("autoscroll_acc", reader, 1);
            GestureAutoScroll.MaxVelocity = XMLHelper.DoubleReadOrDefault("autoscroll_max_v", reader, 5);

            // The default has four zero doubles, so the casts below work when the attribute is
            // missing; setting ShadowThickness also rebuilds the shadow canvas.
            var thickness = XMLHelper.ArrayReadOrDefault("shadow_thickness", reader, new object[] { 0.0, 0.0, 0.0, 0.0 });
            this.ShadowThickness = new Thickness((double)thickness[0], (double)thickness[1], (double)thickness[2], (double)thickness[3]);

        }
        /// <summary>
        /// Handles one child element of GRID and leaves the reader past it.
        /// </summary>
        protected virtual void ReadContentXml(XmlReader reader)
        {
            // Each child of a non-empty CELLS element becomes a cell; the final Read moves past
            // the CELLS end tag.
            if (reader.LocalName == "CELLS" && !reader.IsEmptyElement)
            {
                reader.Read();
                while (reader.MoveToContent() == XmlNodeType.Element)
                    ReadContentXmlCell(reader);
                reader.Read();
            }
            else if (reader.LocalName == "MEDIA" && !reader.IsEmptyElement)
            {
                reader.Read();

                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    // After entering a media slot, the item is created from the stream and
                    // assigned through the matching setter, which wraps it and hooks its events.
                    if (reader.LocalName == "PREVIEW" && !reader.IsEmptyElement)
                    {
                        reader.Read();
                        MediaPreview = ItemMediaBase.CreateFromStreamXML(reader) as ItemMedia;
                    }
                    else if (reader.LocalName == "OVERLAY" && !reader.IsEmptyElement)
                    {
                        reader.Read();
                        MediaOverlay = ItemMediaBase.CreateFromStreamXML(reader) as ItemMedia;
                    }
                    else if (reader.LocalName == "BACKGROUND" && !reader.IsEmptyElement)
                    {
                        reader.Read();
                        MediaBackground = ItemMediaBase.CreateFromStreamXML(reader) as ItemMedia;
                    }

                    // Moves past the current slot node, whether it was empty or already read.
                    reader.Read();
                }

                // Moves past the MEDIA end tag.
                reader.Read();
            }
            else
            {
                // Any other element, or an empty CELLS or MEDIA element, is stepped over with a
                // single Read.
                reader.Read();
            }

        }
        /// <summary>
        /// Builds a cell from the element name: CELL, CELL_LINK or a nested GRID, and lets the new
        /// cell read itself. Unknown elements are stepped over.
        /// </summary>
        void ReadContentXmlCell(XmlReader reader)
        {
            ICell cell = null;
            if (reader.Name == "CELL")
            {
                var avatar = new CellAvatarEditable();
                avatar.ReadXml(reader);
                cell = avatar;
            }
            else if (reader.Name == "CELL_LINK")
            {
                var link = new CellLink();
                link.ReadXml(reader);
                cell = link;
            }
            else if (reader.Name == "GRID")
            {
                var grid = new MagazineGrid();
                grid.ReadXml(reader);
                cell = grid;
            }
            else
                reader.Read();

            // The cell is placed at the column and row it read from its own XML.
            if (cell != null)
                this.SetCell(cell.PositionCol, cell.PositionRow, cell);
        }

        /// <summary>
        /// Returns null, so no XML schema is given for this type.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Partner Id read from chain_id; -1, or any value of 0 or less, means no pending link.
        /// </summary>
        int IdChain;
        /// <summary>
        /// Partner's invert flag read from chain_invert, kept until OnEndReadAllXML.
        /// </summary>
        bool IsChainInvertLinked;

        /// <summary>
        /// Called once all XML has been read, so every Id can be looked up. An Id of 0 or less
        /// means no link. IdChain is reset so the link is not resolved twice. The invert flag read
        /// from this grid's element is the partner's, so it is set on the partner, also when the
        /// partner has linked this grid already.
        /// </summary>
        public void OnEndReadAllXML()
        {
            if (GridInChain != null)
            {
                if (IdChain > 0)
                    GridInChain.IsChainInvert = IsChainInvertLinked;
                return;
            }

            if (IdChain > 0)
            {
                // Setting GridInChain also links the partner back to this grid, so when the
                // partner's own call comes it takes the first branch above.
                GridInChain = Project.Instance.GetChildWithId<MagazineGrid>(IdChain);
                if (GridInChain != null)
                    GridInChain.IsChainInvert = IsChainInvertLinked;
                // Reset even when the lookup finds no grid, so an unknown Id is not retried.
                IdChain = -1;
            }
        }

        /// <summary>
        /// Returns a new array on each read, holding every cell except CellLink entries.
        /// </summary>
        public ICell[] CellsChildren
        {
            get
            {
                List<ICell> children = new List<ICell>();
                foreach (ICell c in this.CellsEnumerable)
                {
                    if (c is CellLink)
                        continue;
                    children.Add(c);
                }

                return children.ToArray();
            }
        }

        bool _IsRollover;
        public bool IsRollover
        {
            get { return _IsRollover; }
            set
            {
                _IsRollover = value;
                NotifyPropertyChanged("IsRollover");
            }
        }

        bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                _IsExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// A blank name reads as "&lt;void&gt;"; because WriteAttributeXML writes this getter, a
        /// blank name is also saved as "&lt;void&gt;".
        /// </summary>
        public override string Name
        {
            get
            {
                if (string.IsNullOrWhiteSpace(base.Name))
                    return "<void>";
                return base.Name;
            }
            set
            {
                base.Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Clones by writing this grid to an in-memory XML stream and reading it back into a new
        /// grid, so only what the XML holds is copied.
        /// </summary>
        public object Clone()
        {
            MagazineGrid clone = new MagazineGrid();

            // The stream is rewound after flushing, so the reader starts at the first written
            // node.
            MemoryStream stream = new MemoryStream();
            using (XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
            {
                WriteXml(writer);
                writer.Flush();
                stream.Position = 0;
                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    // Moves to the first node before ReadXml checks that it is a GRID element.
                    reader.Read();
                    clone.ReadXml(reader);
                }
            }

            // Magazine cells that ForAllCell visits get Id -1, so each takes a fresh Id from
            // Project.LastId the next time it is read.
            clone.ForAllCell<ICellMagazine>((cm) => { cm.Id = -1; }, true);

            return clone;
        }

        public bool IsClonable
        {
            get { return true; }
        }

        /// <summary>
        /// A grid with a preview is always selectable; otherwise the given value is stored.
        /// </summary>
        bool _IsSelectable;
        public bool IsSelectable
        {
            get { return _IsSelectable; }
            set
            {
                if (MediaPreview != null)
                {
                    //nn si edita via utente, e' automatico....
                    _IsSelectable = true;
                }
                else
                    _IsSelectable = value;

                NotifyPropertyChanged("IsSelectable");
            }
        }

        /// <summary>
        /// -1 means no Id has been assigned yet.
        /// </summary>
        int _Id = -1;
        public int Id
        {
            get
            {
                // Ids are handed out lazily: the first read takes the next value of
                // Project.LastId.
                if (_Id == -1)
                {
                    Project.LastId++;
                    _Id = Project.LastId;
                }

                return _Id;
            }
            set
            {
                _Id = value;

                // Loading an Id raises the project counter past it; after loading Ids 5 and 12,
                // the next new grid gets 13.
                if (Project.LastId < _Id)
                    Project.LastId = _Id;
            }
        }

        GestureGrid _GestureGrid;
        public GestureGrid GestureGrid
        {
            get { return _GestureGrid; }
            set
            {
                // Swapping the gesture removes the old one before the new one is added, with 0 as
                // the second argument.
                if (_GestureGrid != null)
                    RemoveGesture(_GestureGrid);
                _GestureGrid = value;
                if (_GestureGrid != null)
                    AddGesture(_GestureGrid, 0);
                NotifyPropertyChanged("GestureGrid");
            }
        }

        GestureAutoScroll _GestureAutoscroll;
        public GestureAutoScroll GestureAutoScroll
        {
            get { return _GestureAutoscroll; }
            set
            {
                // Same swap as GestureGrid, added with the one-argument AddGesture. The
                // constructor assigns it before any XML is read.
                if (_GestureAutoscroll != null)
                    RemoveGesture(_GestureAutoscroll);
                _GestureAutoscroll = value;
                if (_GestureAutoscroll != null)
                    AddGesture(_GestureAutoscroll);
                NotifyPropertyChanged("GestureAutoScroll");
            }
        }

        int _VisibleCols;
        public int VisibleCols
        {
            get
            {
                return _VisibleCols;
            }
            set
            {
                // Equal or negative values are ignored, so no layout runs for them.
                if (_VisibleCols == value || value < 0)
                    return;

                _VisibleCols = value;

                // A new visible count changes CellSize, so the whole layout and chain factor are
                // recomputed.
                UpdateGrid();

                // Both names are raised, so bindings to VisibleColsEditor also refresh.
                NotifyPropertyChanged("VisibleCols");
                NotifyPropertyChanged("VisibleColsEditor");
            }
        }
        public int VisibleColsEditor
        {
            get
            {
                return _VisibleCols;
            }
            set
            {
                // The editor variant does not set the value itself; it passes an
                // AtomActionChangeProperty naming VisibleCols to ManagerAtomActions.
                ManagerAtomActions.AddAction(new AtomActionChangeProperty<int>(this, "VisibleCols", value));
            }
        }

        int _VisibleRows;
        public int VisibleRows
        {
            get
            {
                return _VisibleRows;
            }
            set
            {
                // Equal or negative values are ignored, as for VisibleCols.
                if (_VisibleRows == value || value < 0)
                    return;

                _VisibleRows = value;

                UpdateGrid();

                NotifyPropertyChanged("VisibleRows");
                NotifyPropertyChanged("VisibleRowsEditor");
            }
        }
        public int VisibleRowsEditor
        {
            get
            {
                return _VisibleRows;
            }
            set
            {
                // Passes the change to ManagerAtomActions as an AtomActionChangeProperty naming
                // VisibleRows.
                ManagerAtomActions.AddAction(new AtomActionChangeProperty<int>(this, "VisibleRows", value));
            }
        }

        /// <summary>
        /// Snap-browse gesture for flip mode; it is created and added in the constructor and only
        /// turned on and off here.
        /// </summary>
        GestureGridBrowseSnap GestureFlip;

        bool _IsInFlip;
        public bool IsInFlip
        {
            get { return _IsInFlip; }
            set
            {
                _IsInFlip = value;

                // Flip settings apply only when flipping is both allowed and requested: centred
                // snapping with smoothing 0.05, inertia 0.6, the flip gesture on, and a minimum
                // delta of 3 on both axes.
                if (_FlipEnabled == true && _IsInFlip == true)
                {
                    SnapEnable = true;
                    SnapSmooth = 0.05;
                    SnapHorizzontalAllign = TangibleGrid.CELL_HORIZZONTAL_ALLIGN.CENTER;
                    SnapVerticalAllign = TangibleGrid.CELL_VERTICAL_ALLIGN.CENTER;

                    InertiaSmooth = 0.6;
                    GestureFlip.IsEnabled = true;
                    LimitVerticalMinDelta = 3;
                    LimitHorizMinDelta = 3;
                    
                }
                else
                {
                    // Otherwise snapping is off, inertia goes back to 0.9, the flip gesture is off
                    // and the minimum deltas are 0.
                    SnapEnable = false;
                    InertiaSmooth = 0.9;

                    GestureFlip.IsEnabled = false;
                    LimitVerticalMinDelta = 0;
                    LimitHorizMinDelta = 0;

                }

                // The change is announced only while flipping is allowed, although the stored
                // value changes either way.
                if (_FlipEnabled == true)
                    NotifyPropertyChanged("IsInFlip");
            }
        }

        bool _FlipEnabled = true;
        public bool FlipEnabled
        {
            get
            {
                return _FlipEnabled;
            }
            set
            {
                if (_FlipEnabled == value)
                    return;
                _FlipEnabled = value;
                // The stored IsInFlip is applied again, so allowing or disallowing flip switches
                // the settings at once while the flip wish itself is kept.
                IsInFlip = _IsInFlip;
                NotifyPropertyChanged("FlipEnabled");
            }
        }

        /// <summary>
        /// Starts as a 1x1 grid with looping in both directions, cropping on and preview mode
        /// FLAG_AND_SCALE.
        /// </summary>
        public MagazineGrid()
            : base(1,1)
        {
            IdChain = -1;

            // The backing fields are set directly, so the VisibleCols and VisibleRows setters and
            // their UpdateGrid calls do not run during construction.
            this._VisibleCols = 1;
            this._VisibleRows = 1;
            
            IsCrop = true;

            ModeHorizontal = MODE.LOOP;
            ModeVertical = MODE.LOOP;

            PreviewMode = TangibleGrid.PREVIEW_MODE.FLAG_AND_SCALE;


            IsUpdateOutLimitTrasmitParent = true;
            

            //flipbook
            GestureFlip = new GestureGridBrowseSnap()
            {
                Mode = GestureGridBrowseSnap.MODE.PIXELS,
                ToBrowseX = 30,
                ToBrowseY = 30
            };
            // GestureFlip must exist before IsInFlip is set, because that setter turns it on or
            // off.
            this.AddGesture(GestureFlip);
            GestureFlip.IsEnabled = false;

            ContentStartPosition = null;

            // Created here so that XML reading and writing can always set and read its properties.
            GestureAutoScroll = new GestureAutoScroll();
            GestureAutoScroll.IsEnabled = false;

            // The thickness is still zero, so this call only makes sure no shadow canvas is kept.
            ShadowUpdate();
        }

        /// <summary>
        /// Runs the base teardown, then releases this grid's editor, rulers and chain link through
        /// Dispose.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            Dispose();
        }
        /// <summary>
        /// Removes the editor tab and the ruler tabs and unlinks the chain, which also unlinks the
        /// partner. If the grid being edited is this grid or one of its descendants, edit focus
        /// moves to the parent grid.
        /// </summary>
        public void Dispose()
        {
            EditorRemove();
            RulersRemove();
            GridInChain = null;

            //se l'editor era aperto per un elemento eliminato.....
            if (this.ParentGrid != null && this.HaveDescendant(Project.Instance.GridInEdit) != -1)
                Project.Instance.GridInEdit = this.ParentGrid as MagazineGrid;
        }

    }
}
