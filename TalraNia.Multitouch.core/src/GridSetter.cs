/*
 * Snapshots a TangibleGrid's snap, inertia, touch, scale-limit, layout-mode, preview and gesture
 * settings into nullable properties and pushes them back onto a grid. The same values can be
 * written into a GRID_SETTING XML element, read back from one, or turned into and rebuilt from a
 * JSON-style object. Get fills the properties from a grid, and Set applies only the non-null ones,
 * so a setter that is built empty and partly filled works as a partial override. SetEqual copies
 * all values between setters and is the basis for GetDuplicate and Clone. Subclasses extend the
 * XML form through WriteXmlOverride and ReadAttributeXML.
 */
using System;
using System.Windows;
using System.Xml;
using System.Xml.Schema;

namespace TalraNia.Multitouch.core
{
    /// <summary>
    /// Every setting is nullable, and null means "not specified": Set leaves the grid's matching
    /// value unchanged, and WriteXml omits it.
    /// </summary>
    public class GridSetter : ICloneable
    {
        /// <summary>
        /// Maps to the grid's SnapEnable property, not to a property of the same name.
        /// </summary>
        public virtual bool? IsSnapEnabled { get; set; }

        public double? SnapSmooth { get; set; }

        public bool? IsSnapInScale { get; set; }

        public double? SnapScaleStep { get; set; }

        public double? OverGapStepX { get; set; }

        public double? OverGapStepY { get; set; }

        public double? OverGapSmooth { get; set; }

        /// <summary>
        /// Maps to the grid's InertiaEffectEnable property.
        /// </summary>
        public bool? IsInertiaEnabled { get; set; }

        public double? InertiaSmooth { get; set; }

        /// <summary>
        /// A System.Windows.Vector, so it carries separate X and Y coefficients as one value.
        /// </summary>
        public Vector? DragCoefficient { get; set; }

        /// <summary>
        /// 
        /// перетаскивать родителя
        /// </summary>
        public bool? IsDraggable { get; set; }

        /// <summary>
        /// 
        /// возможность мультитача для слоя
        /// </summary>
        public bool? IsTouchable { get; set; }

        public bool? IsTouchTranslateEnable { get; set; }

        public bool? IsTouchScaleEnable { get; set; }

        public bool? IsTouchRotateEnable { get; set; }

        /// <summary>
        /// Get, Set and SetEqual copy this value, but WriteXml, ReadAttributeXML, GetJson and
        /// SetJson do not include it, so it is not kept when the settings go through XML or JSON.
        /// </summary>
        public double? ScaleSwapFromPreview { get; set; }

        public TangibleGrid.PREVIEW_MODE? PreviewMode { get; set; }

        public bool? IsUpdateOutLimitTrasmitParent { get; set; }

        public TangibleGrid.MODE? ModeHorizontal { get; set; }

        public TangibleGrid.MODE? ModeVertical { get; set; }

        public bool? IsCrop { get; set; }

        public double? MinScale { get; set; }

        public double? MaxScale { get; set; }

        public double? LimitVerticalMinDelta { get; set; }

        public double? LimitHorizMinDelta { get; set; }

        /// <summary>
        /// Not stored on the grid itself but on the grid's GestureSmoothMovement gesture, and only
        /// when the grid has one.
        /// </summary>
        public double? Smooth { get; set; }

        /// <summary>
        /// This and FlipSpeedMin are stored on grid.GestureEvent rather than on the grid, so they
        /// only have meaning when that object exists.
        /// </summary>
        public double? FlipDistMin { get; set; }

        public double? FlipSpeedMin { get; set; }

        public double? TabParallax { get; set; }

        /// <summary>
        /// Leaves every property null, so calling Set with a fresh setter changes nothing on the
        /// grid.
        /// </summary>
        public GridSetter()
            : base()
        {
        }

        /// <summary>
        /// Produces a snapshot of the grid's current settings; the grid must be non-null because
        /// Get reads from it directly.
        /// </summary>
        public GridSetter(TangibleGrid grid)
            : this()
        {
            Get(grid);
        }

        /// <summary>
        /// Most properties take the grid's values directly. Smooth, FlipDistMin and FlipSpeedMin
        /// are assigned only when their source objects exist, and otherwise they keep whatever they
        /// held before. Reusing one setter on several grids can therefore carry those three values
        /// over from an earlier grid.
        /// </summary>
        public virtual void Get(TangibleGrid grid)
        {
            IsSnapEnabled = grid.SnapEnable;
            SnapSmooth = grid.SnapSmooth;
            IsSnapInScale = grid.IsSnapInScale;
            SnapScaleStep = grid.SnapScaleStep;
            OverGapStepX = grid.OverGapStepX;
            OverGapStepY = grid.OverGapStepY;
            OverGapSmooth = grid.OverGapSmooth;
            IsInertiaEnabled = grid.InertiaEffectEnable;
            InertiaSmooth = grid.InertiaSmooth;
            DragCoefficient = grid.DragCoefficient;
            IsDraggable = grid.IsDraggable;
            IsTouchable = grid.IsTouchable;
            IsTouchTranslateEnable = grid.IsTouchTranslateEnable;
            IsTouchScaleEnable = grid.IsTouchScaleEnable;
            IsTouchRotateEnable = grid.IsTouchRotateEnable;
            ScaleSwapFromPreview = grid.ScaleSwapFromPreview;
            PreviewMode = grid.PreviewMode;
            IsUpdateOutLimitTrasmitParent = grid.IsUpdateOutLimitTrasmitParent;
            ModeHorizontal = grid.ModeHorizontal;
            ModeVertical = grid.ModeVertical;
            IsCrop = grid.IsCrop;
            MinScale = grid.MinScale;
            MaxScale = grid.MaxScale;
            LimitVerticalMinDelta = grid.LimitVerticalMinDelta;
            LimitHorizMinDelta = grid.LimitHorizMinDelta;
            TabParallax = grid.TabParallax;
            // For example, on a grid with no GestureSmoothMovement this returns null, and Smooth
            // stays as it was (null on a newly built setter).
            var gesture = grid.GetGesture<GestureSmoothMovement>();
            if (gesture != null)
                Smooth = gesture.Smooth;
            if (grid.GestureEvent != null)
            {
                FlipDistMin = grid.GestureEvent.FlipDistMin;
                FlipSpeedMin = grid.GestureEvent.FlipSpeedMin;
            }
        }

        /// <summary>
        /// Each non-null property overwrites the matching grid value, and null properties are
        /// skipped. Direct grid properties are written first, and the gesture-level values after
        /// them. The grid must be non-null.
        /// </summary>
        public virtual void Set(TangibleGrid grid)
        {
            if (IsSnapEnabled != null)
                grid.SnapEnable = (bool)IsSnapEnabled;
            if (SnapSmooth != null)
                grid.SnapSmooth = (double)SnapSmooth;
            if (IsSnapInScale != null)
                grid.IsSnapInScale = (bool)IsSnapInScale;
            if (SnapScaleStep != null)
                grid.SnapScaleStep = (double)SnapScaleStep;
            if (OverGapStepX != null)
                grid.OverGapStepX = (double)OverGapStepX;
            if (OverGapStepY != null)
                grid.OverGapStepY = (double)OverGapStepY;
            if (OverGapSmooth != null)
                grid.OverGapSmooth = (double)OverGapSmooth;
            if (IsInertiaEnabled != null)
                grid.InertiaEffectEnable = (bool)IsInertiaEnabled;
            if (InertiaSmooth != null)
                grid.InertiaSmooth = (double)InertiaSmooth;
            if (DragCoefficient != null)
                grid.DragCoefficient = (Vector)DragCoefficient;
            if (IsDraggable != null)
                grid.IsDraggable = (bool)IsDraggable;
            if (IsTouchable != null)
                grid.IsTouchable = (bool)IsTouchable;
            if (IsTouchTranslateEnable != null)
                grid.IsTouchTranslateEnable = (bool)IsTouchTranslateEnable;
            if (IsTouchScaleEnable != null)
                grid.IsTouchScaleEnable = (bool)IsTouchScaleEnable;
            if (IsTouchRotateEnable != null)
                grid.IsTouchRotateEnable = (bool)IsTouchRotateEnable;
            if (ScaleSwapFromPreview != null)
                grid.ScaleSwapFromPreview = (double)ScaleSwapFromPreview;
            if (PreviewMode != null)
                grid.PreviewMode = (TangibleGrid.PREVIEW_MODE)PreviewMode;
            if (IsUpdateOutLimitTrasmitParent != null)
                grid.IsUpdateOutLimitTrasmitParent = (bool)IsUpdateOutLimitTrasmitParent;
            if (ModeHorizontal != null)
                grid.ModeHorizontal = (TangibleGrid.MODE)ModeHorizontal;
            if (ModeVertical != null)
                grid.ModeVertical = (TangibleGrid.MODE)ModeVertical;
            if (IsCrop != null)
                grid.IsCrop = (bool)IsCrop;
            if (MinScale != null)
                grid.MinScale = (double)MinScale;
            if (MaxScale != null)
                grid.MaxScale = (double)MaxScale;
            if (LimitVerticalMinDelta != null)
                grid.LimitVerticalMinDelta = (double)LimitVerticalMinDelta;
            if (LimitHorizMinDelta != null)
                grid.LimitHorizMinDelta = (double)LimitHorizMinDelta;
            if (TabParallax != null)
                grid.TabParallax = (double)TabParallax;
            // If the grid has no GestureSmoothMovement, the Smooth value is dropped without any
            // error.
            if (Smooth != null)
            {
                var gesture = grid.GetGesture<GestureSmoothMovement>();
                if (gesture != null)
                    gesture.Smooth = (double)Smooth;
            }
            // When the grid has no GestureEvent, FlipDistMin and FlipSpeedMin are ignored even if
            // they are set.
            if (grid.GestureEvent != null)
            {
                if (FlipDistMin != null)
                    grid.GestureEvent.FlipDistMin = (double)FlipDistMin;
                if (FlipSpeedMin != null)
                    grid.GestureEvent.FlipSpeedMin = (double)FlipSpeedMin;
            }
        }
        /// <summary>
        /// Unlike Set, this copies nulls as well, so a null in gs clears the value here. It returns
        /// this so the call can be chained, as GetDuplicate does. gs must be non-null.
        /// </summary>
        public virtual GridSetter SetEqual(GridSetter gs)
        {
            IsSnapEnabled = gs.IsSnapEnabled;
            SnapSmooth = gs.SnapSmooth;
            IsSnapInScale = gs.IsSnapInScale;
            SnapScaleStep = gs.SnapScaleStep;
            OverGapStepX = gs.OverGapStepX;
            OverGapStepY = gs.OverGapStepY;
            OverGapSmooth = gs.OverGapSmooth;
            IsInertiaEnabled = gs.IsInertiaEnabled;
            InertiaSmooth = gs.InertiaSmooth;
            DragCoefficient = gs.DragCoefficient;
            IsDraggable = gs.IsDraggable;
            IsTouchable = gs.IsTouchable;
            IsTouchTranslateEnable = gs.IsTouchTranslateEnable;
            IsTouchScaleEnable = gs.IsTouchScaleEnable;
            IsTouchRotateEnable = gs.IsTouchRotateEnable;
            ScaleSwapFromPreview = gs.ScaleSwapFromPreview;
            PreviewMode = gs.PreviewMode;
            IsUpdateOutLimitTrasmitParent = gs.IsUpdateOutLimitTrasmitParent;
            ModeHorizontal = gs.ModeHorizontal;
            ModeVertical = gs.ModeVertical;
            IsCrop = gs.IsCrop;
            MinScale = gs.MinScale;
            MaxScale = gs.MaxScale;
            LimitVerticalMinDelta = gs.LimitVerticalMinDelta;
            LimitHorizMinDelta = gs.LimitHorizMinDelta;
            TabParallax = gs.TabParallax;
            Smooth = gs.Smooth;
            FlipDistMin = gs.FlipDistMin;
            FlipSpeedMin = gs.FlipSpeedMin;
            return this;
        }

        /// <summary>
        /// Always constructs a base GridSetter. A subclass that adds its own state has to override
        /// this method, or Clone will return a base-typed copy without that state.
        /// </summary>
        public virtual GridSetter GetDuplicate()
        {
            return new GridSetter().SetEqual(this);
        }

        /// <summary>
        /// Implements ICloneable through GetDuplicate, so overriding GetDuplicate also changes what
        /// Clone returns.
        /// </summary>
        public object Clone()
        {
            return GetDuplicate();
        }


        /// <summary>
        /// Called by WriteXml after the base values and before the end tag, so anything a subclass
        /// writes here ends up inside the GRID_SETTING element.
        /// </summary>
        protected virtual void WriteXmlOverride(XmlWriter writer)
        {

        }
        /// <summary>
        /// Writes one GRID_SETTING element. Null properties are omitted, and enum settings are
        /// written as their integer values.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("GRID_SETTING");
            if (IsSnapEnabled != null)
                util.XMLHelper.BoolWrite("IsSnapEnabled", IsSnapEnabled, writer);
            if (SnapSmooth != null)
                util.XMLHelper.DoubleWrite("SnapSmooth", (double)SnapSmooth, writer);
            if (IsSnapInScale != null)
                util.XMLHelper.BoolWrite("IsSnapInScale", IsSnapInScale, writer);
            if (SnapScaleStep != null)
                util.XMLHelper.DoubleWrite("SnapScaleStep", (double)SnapScaleStep, writer);
            if (OverGapStepX != null)
                util.XMLHelper.DoubleWrite("OverGapStepX", (double)OverGapStepX, writer);
            if (OverGapStepY != null)
                util.XMLHelper.DoubleWrite("OverGapStepY", (double)OverGapStepY, writer);
            if (OverGapSmooth != null)
                util.XMLHelper.DoubleWrite("OverGapSmooth", (double)OverGapSmooth, writer);
            if (IsInertiaEnabled != null)
                util.XMLHelper.BoolWrite("IsInertiaEnabled", IsInertiaEnabled, writer);
            if (InertiaSmooth != null)
                util.XMLHelper.DoubleWrite("InertiaSmooth", (double)InertiaSmooth, writer);
            if (DragCoefficient != null)
                util.XMLHelper.VectorWrite("DragCoefficient", (Vector)DragCoefficient, writer);
            if (IsDraggable != null)
                util.XMLHelper.BoolWrite("IsDraggable", IsDraggable, writer);
            if (IsTouchable != null)
                util.XMLHelper.BoolWrite("IsTouchable", IsTouchable, writer);
            if (IsTouchTranslateEnable != null)
                util.XMLHelper.BoolWrite("IsTouchTranslateEnable", IsTouchTranslateEnable, writer);
            if (IsTouchScaleEnable != null)
                util.XMLHelper.BoolWrite("IsTouchScaleEnable", IsTouchScaleEnable, writer);
            if (IsTouchRotateEnable != null)
                util.XMLHelper.BoolWrite("IsTouchRotateEnable", IsTouchRotateEnable, writer);
            // The enum is stored as its integer value, so renumbering PREVIEW_MODE or MODE would
            // change the meaning of XML that was saved earlier.
            if (PreviewMode != null)
                util.XMLHelper.IntWrite("PreviewMode", (int)PreviewMode, writer);
            if (IsUpdateOutLimitTrasmitParent != null)
                util.XMLHelper.BoolWrite("IsUpdateOutLimitTrasmitParent", IsUpdateOutLimitTrasmitParent, writer);
            if (ModeHorizontal != null)
                util.XMLHelper.IntWrite("ModeHorizontal", (int)ModeHorizontal, writer);
            if (ModeVertical != null)
                util.XMLHelper.IntWrite("ModeVertical", (int)ModeVertical, writer);
            if (IsCrop != null)
                util.XMLHelper.BoolWrite("IsCrop", IsCrop, writer);
            if (MinScale != null)
                util.XMLHelper.DoubleWrite("MinScale", (double)MinScale, writer);
            if (MaxScale != null)
                util.XMLHelper.DoubleWrite("MaxScale", (double)MaxScale, writer);
            if (LimitVerticalMinDelta != null)
                util.XMLHelper.DoubleWrite("LimitVerticalMinDelta", (double)LimitVerticalMinDelta, writer);
            if (LimitHorizMinDelta != null)
                util.XMLHelper.DoubleWrite("LimitHorizMinDelta", (double)LimitHorizMinDelta, writer);
            if (TabParallax != null)
                util.XMLHelper.DoubleWrite("TabParallax", (double)TabParallax, writer);
            if (Smooth != null)
                util.XMLHelper.DoubleWrite("Smooth", (double)Smooth, writer);
            if (FlipDistMin != null)
                util.XMLHelper.DoubleWrite("FlipDistMin", (double)FlipDistMin, writer);
            if (FlipSpeedMin != null)
                util.XMLHelper.DoubleWrite("FlipSpeedMin", (double)FlipSpeedMin, writer);
            // Must come before WriteEndElement so that subclass data stays inside this element.
            WriteXmlOverride(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// MoveToContent skips whitespace, comments and processing instructions. If the resulting
        /// node is not a GRID_SETTING element, nothing is read and the properties keep their
        /// current values.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "GRID_SETTING")
            {
                // Reads the values while the reader is still positioned on the element start,
                // before it moves on.
                ReadAttributeXML(reader);
                // Moves the reader past the GRID_SETTING start node so the caller continues after
                // it.
                reader.Read();
            }
        }

        /// <summary>
        /// Reassigns every property it reads from whatever the helpers return, so a read replaces
        /// the earlier values instead of merging with them the way Set does. Subclasses override
        /// this to read their own entries and should call the base version to keep these values.
        /// </summary>
        protected virtual void ReadAttributeXML(XmlReader reader)
        {
            IsSnapEnabled = util.XMLHelper.BoolReadNullable("IsSnapEnabled", reader);
            SnapSmooth = util.XMLHelper.DoubleReadNullable("SnapSmooth", reader);
            IsSnapInScale = util.XMLHelper.BoolReadNullable("IsSnapInScale", reader);
            SnapScaleStep = util.XMLHelper.DoubleReadNullable("SnapScaleStep", reader);
            OverGapStepX = util.XMLHelper.DoubleReadNullable("OverGapStepX", reader);
            OverGapStepY = util.XMLHelper.DoubleReadNullable("OverGapStepY", reader);
            OverGapSmooth = util.XMLHelper.DoubleReadNullable("OverGapSmooth", reader);
            IsInertiaEnabled = util.XMLHelper.BoolReadNullable("IsInertiaEnabled", reader);
            IsDraggable = util.XMLHelper.BoolReadNullable("IsDraggable", reader);
            IsTouchable = util.XMLHelper.BoolReadNullable("IsTouchable", reader);
            IsTouchTranslateEnable = util.XMLHelper.BoolReadNullable("IsTouchTranslateEnable", reader);
            IsTouchScaleEnable = util.XMLHelper.BoolReadNullable("IsTouchScaleEnable", reader);
            IsTouchRotateEnable = util.XMLHelper.BoolReadNullable("IsTouchRotateEnable", reader);
            IsUpdateOutLimitTrasmitParent = util.XMLHelper.BoolReadNullable("IsUpdateOutLimitTrasmitParent", reader);
            IsCrop = util.XMLHelper.BoolReadNullable("IsCrop", reader);
            InertiaSmooth = util.XMLHelper.DoubleReadNullable("InertiaSmooth", reader);
            DragCoefficient = util.XMLHelper.VectorReadNullable("DragCoefficient", reader);
            {
                // The stored integer is cast back to the enum. C# allows the cast even for an
                // integer that matches no named member, so such a value passes through unchanged.
                var stored = util.XMLHelper.IntReadNullable("PreviewMode", reader);
                PreviewMode = stored == null ? null : (TangibleGrid.PREVIEW_MODE?)((TangibleGrid.PREVIEW_MODE)stored);
            }
            {
                var stored = util.XMLHelper.IntReadNullable("ModeHorizontal", reader);
                ModeHorizontal = stored == null ? null : (TangibleGrid.MODE?)((TangibleGrid.MODE)stored);
            }
            {
                var stored = util.XMLHelper.IntReadNullable("ModeVertical", reader);
                ModeVertical = stored == null ? null : (TangibleGrid.MODE?)((TangibleGrid.MODE)stored);
            }
            MinScale = util.XMLHelper.DoubleReadNullable("MinScale", reader);
            MaxScale = util.XMLHelper.DoubleReadNullable("MaxScale", reader);
            LimitVerticalMinDelta = util.XMLHelper.DoubleReadNullable("LimitVerticalMinDelta", reader);
            LimitHorizMinDelta = util.XMLHelper.DoubleReadNullable("LimitHorizMinDelta", reader);
            TabParallax = util.XMLHelper.DoubleReadNullable("TabParallax", reader);
            Smooth = util.XMLHelper.DoubleReadNullable("Smooth", reader);
            FlipDistMin = util.XMLHelper.DoubleReadNullable("FlipDistMin", reader);
            FlipSpeedMin = util.XMLHelper.DoubleReadNullable("FlipSpeedMin", reader);
        }
        /// <summary>
        /// Returns null; no XML schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Builds an anonymous object whose member names are the property names. These are the same
        /// keys that SetJson looks up, so the output of this method and the input of SetJson match
        /// name for name.
        /// </summary>
        public virtual object GetJson()
        {
            return new
            {
                IsSnapEnabled,
                SnapSmooth,
                IsSnapInScale,
                SnapScaleStep,
                OverGapStepX,
                OverGapStepY,
                OverGapSmooth,
                IsInertiaEnabled,
                InertiaSmooth,
                DragCoefficient,
                IsDraggable,
                IsTouchable,
                IsTouchTranslateEnable,
                IsTouchScaleEnable,
                IsTouchRotateEnable,
                PreviewMode,
                IsUpdateOutLimitTrasmitParent,
                ModeHorizontal,
                ModeVertical,
                IsCrop,
                MinScale,
                MaxScale,
                LimitVerticalMinDelta,
                LimitHorizMinDelta,
                TabParallax,
                Smooth,
                FlipDistMin,
                FlipSpeedMin
            };
        }

        public virtual void SetJson(object j)
        {
            // Expects a string-keyed dictionary. If j is some other type, o is null and the first
            // lookup throws. A key missing from a dictionary typically makes its indexer throw, so
            // every listed key must be present, even if its value is null.
            var o = j as System.Collections.Generic.IDictionary<string, object>;
            IsSnapEnabled = (bool?)o["IsSnapEnabled"];
            // This is an unboxing cast, so the stored object must be null or a boxed double. A
            // boxed int or long, for example from a JSON number 2 parsed as an integer, throws
            // InvalidCastException.
            SnapSmooth = (double?)o["SnapSmooth"];
            IsSnapInScale = (bool?)o["IsSnapInScale"];
            SnapScaleStep = (double?)o["SnapScaleStep"];
            OverGapStepX = (double?)o["OverGapStepX"];
            OverGapStepY = (double?)o["OverGapStepY"];
            OverGapSmooth = (double?)o["OverGapSmooth"];
            IsInertiaEnabled = (bool?)o["IsInertiaEnabled"];
            InertiaSmooth = (double?)o["InertiaSmooth"];
            // The value must be null or a boxed System.Windows.Vector. A dictionary or list
            // holding the X and Y parts will not unbox into a Vector.
            DragCoefficient = (Vector?)o["DragCoefficient"];
            IsDraggable = (bool?)o["IsDraggable"];
            IsTouchable = (bool?)o["IsTouchable"];
            IsTouchTranslateEnable = (bool?)o["IsTouchTranslateEnable"];
            IsTouchScaleEnable = (bool?)o["IsTouchScaleEnable"];
            IsTouchRotateEnable = (bool?)o["IsTouchRotateEnable"];
            // The enum settings are read back by unboxing, so the stored value must be null or a
            // boxed value of the enum type itself, or of its matching underlying integer type.
            PreviewMode = (TangibleGrid.PREVIEW_MODE?)o["PreviewMode"];
            IsUpdateOutLimitTrasmitParent = (bool?)o["IsUpdateOutLimitTrasmitParent"];
            ModeHorizontal = (TangibleGrid.MODE?)o["ModeHorizontal"];
            ModeVertical = (TangibleGrid.MODE?)o["ModeVertical"];
            IsCrop = (bool?)o["IsCrop"];
            MinScale = (double?)o["MinScale"];
            MaxScale = (double?)o["MaxScale"];
            LimitVerticalMinDelta = (double?)o["LimitVerticalMinDelta"];
            LimitHorizMinDelta = (double?)o["LimitHorizMinDelta"];
            TabParallax = (double?)o["TabParallax"];
            Smooth = (double?)o["Smooth"];
            FlipDistMin = (double?)o["FlipDistMin"];
            // The last key read. ScaleSwapFromPreview is not among the keys, so SetJson leaves
            // that property as it was.
            FlipSpeedMin = (double?)o["FlipSpeedMin"];
        }
    }
}
