/*
 * A touch-enabled button whose image is the Resource held in its DataContext and whose position
 * lives in the fourth transform of its RenderTransform group. Its behaviour follows
 * Project.Instance.PlayMode. In EDITOR a tap or a file drop sets or clears the image, and the
 * margin and label are shown. In other modes those are collapsed, and taps and persistence
 * gestures raise Click when the project's gesture settings allow; in PLAYER, press and release
 * also drive visual states. Once loaded, it follows PlayMode through the project's
 * PropertyChanged. As IXmlSerializable it writes a BUTTON element holding the resource id and
 * location, and reads them back.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
using TalraNia.util;
using TalraNia.Multitouch.WPF;
using System.Windows.Media;
using TalraNia.Multitouch.core;
using TalraNia.Multitouch.WPF.controls;

namespace JallaTec
{
    public partial class CommandControl : UserControlTangible, INotifyPropertyChanged, IXmlSerializable
    {
        #region MemberCommand

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); } }

        public event Action<CommandControl> Click;

        #endregion

        public bool IsCommandVisible
        {
            get { return _IsCommandVisible; }
            set
            {
                // Only a change of value has any effect.
                if (_IsCommandVisible == value) { return; }
                _IsCommandVisible = value;

                if (Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR)
                {
                    // In EDITOR the button stays shown and hittable whatever the value, so it can
                    // still be edited. The switch there is not animated, unlike the one below.
                    VisualStateManager.GoToState(this, "ShowState", false);
                    IsHitTestVisible = true;
                    return;
                }
                // Outside the editor, the button hides and stops hit testing when it is set
                // invisible or has no image.
                if (!_IsCommandVisible || ResImage == null)
                {
                    VisualStateManager.GoToState(this, "HideState", true);
                    IsHitTestVisible = false;
                }
                else
                {
                    VisualStateManager.GoToState(this, "ShowState", true);
                    IsHitTestVisible = true;
                }
            }
        }
        private bool _IsCommandVisible = true;


        public Resource ResImage
        {
            get { return DataContext as Resource; }
            set { DataContext = value; }
        }

        private void ResImageUpdate()
        {
            if (ResImage != null)
            {
                // The resource loads a source for its own media type. A source that is not an
                // ImageSource leaves Img empty.
                Img.Source = ResImage.LoadSource(ResImage.MediaType) as ImageSource;
            }
            else
            { Img.Source = null; }
        }

        public string Label
        {
            // The label is kept only in the TxtType text block.
            get { return TxtType.Text; }
            set { TxtType.Text = value; NotifyPropertyChanged("Label"); }
        }

        public CommandControl()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            AllowDrop = true;

            // Touch input goes through a TangibleAvatar built around this control. Its persistence
            // gesture is routed to GestureEvent_OnPersistence.
            Tangible = new TangibleAvatar(new AvatarVisual(this, AvatarVisual.CLONE_MODE.DEFAULT));

            DataContextChanged += CommandControl_DataContextChanged;
            Loaded += CommandControl_Loaded;

            Tangible.GestureEvent.OnPersistence += new GestureEvent.OnTangiblePointGesture3(GestureEvent_OnPersistence);
        }

        private void CommandControl_Loaded(object sender, RoutedEventArgs e)
        {
            Project.Instance.PropertyChanged += Instance_PropertyChanged;

            // Runs the handler as if PlayMode had just changed, so the interface matches the
            // current mode at load.
            Instance_PropertyChanged(null, new PropertyChangedEventArgs("PlayMode"));
        }

        #region Event handler

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PlayMode":
                    UpdateInterface();
                    break;
            }
        }

        private void CommandControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        { ResImageUpdate(); }

        protected override void OnDrop(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) { return; }
            // Drops are accepted only in EDITOR. Only the first file is used, and a blank path is
            // ignored.
            if (Project.Instance.PlayMode != Project.PLAY_MODE.EDITOR) { return; }

            string[] _files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (_files.Length == 0) { return; }
            string _path = _files[0];
            if (!string.IsNullOrWhiteSpace(_path))
            { ResImage = Project.Instance.ResourceGetOrCreate(_path); }
        }

        /// <summary>
        /// A static flag shared by every CommandControl. It is set while an editor tap is handled,
        /// so a tap arriving during that time, such as while the modal file dialog is open, is
        /// ignored.
        /// </summary>
        static bool TmpNoRepeat = false;

        /// <summary>
        /// In EDITOR a tap toggles the image: with none, a dialog picks one; with one, it is
        /// cleared. The return keeps Click from firing while editing.
        /// </summary>
        public override void OnTap(TangiblePoint point, ITangibleElement source)
        {
            base.OnTap(point, source);

            if (Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR)
            {
                if (TmpNoRepeat == false)
                {
                    TmpNoRepeat = true;

                    if (ResImage == null)
                    {
                        FileInfo[] _fileArray = Window_magazine.OpenFileDialog("Images", ".png", Project.DIALOG_FILE_FILTER_IMAGES, false);
                        if (_fileArray != null)
                        { ResImage = Project.Instance.ResourceGetOrCreate(_fileArray[0].FullName); }
                    }
                    else
                    { ResImage = null; }
                    TmpNoRepeat = false;
                }

                return;
            }

            if (Project.Instance.GestureInPlay.IsTapEnabled)
            {
                if (Click != null)
                { Click(this); }
            }
        }

        void GestureEvent_OnPersistence(TangibleBase source, TangibleBase dest, TangiblePoint point)
        {
            // No PlayMode check is made here, so this raises Click in any mode when the project
            // enables persistence gestures.
            if (Project.Instance.GestureInPlay.IsPersistenceEnabled)
            {
                if (Click != null)
                { Click(this); }
            }
        }

        public override void OnPress(TangiblePoint tp, ITangibleElement source)
        {
            base.OnPress(tp, source);

            // Press and release visuals run only in PLAYER, and are skipped in every other mode,
            // not only EDITOR.
            if (Project.Instance.PlayMode != Project.PLAY_MODE.PLAYER) { return; }

            VisualStateManager.GoToElementState(LayoutRoot, "VisualPress", true);
        }

        public override void OnRelease(TangiblePoint tp, ITouchable hitTouchable, ITangibleElement source)
        {
            base.OnRelease(tp, hitTouchable, source);

            if (Project.Instance.PlayMode != Project.PLAY_MODE.PLAYER) { return; }

            VisualStateManager.GoToElementState(LayoutRoot, "VisualRelease", true);
        }
        #endregion

        #region Xml

        /// <summary>
        /// Any mode other than EDITOR collapses the margin and the label.
        /// </summary>
        private void UpdateInterface()
        {
            switch (Project.Instance.PlayMode)
            {
                case Project.PLAY_MODE.EDITOR:
                    RctMargin.Visibility = Visibility.Visible;
                    TxtType.Visibility = Visibility.Visible;
                    break;

                default:
                    RctMargin.Visibility = Visibility.Collapsed;
                    TxtType.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Reads and writes the TranslateTransform at index 3 of a TransformGroup with exactly four
        /// children. Any other shape reads as (0,0) and ignores writes; a group of three children,
        /// for example, gives (0,0).
        /// </summary>
        private Vector Location
        {
            get
            {
                TransformGroup _transformGroup = this.RenderTransform as TransformGroup;
                if (_transformGroup != null && _transformGroup.Children.Count == 4)
                {
                    TranslateTransform _translateTransform = _transformGroup.Children[3] as TranslateTransform;
                    if (_translateTransform != null) { return new Vector(_translateTransform.X, _translateTransform.Y); }
                }
                return new Vector(0, 0);
            }
            set
            {
                TransformGroup _transformGroup = this.RenderTransform as TransformGroup;
                if (_transformGroup != null && _transformGroup.Children.Count == 4)
                {
                    TranslateTransform _translateTransform = _transformGroup.Children[3] as TranslateTransform;
                    if (_translateTransform != null)
                    {
                        _translateTransform.X = value.X;
                        _translateTransform.Y = value.Y;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("BUTTON");
            WriteAttributeXML(writer);
            writer.WriteEndElement();
        }

        protected virtual void WriteAttributeXML(XmlWriter writer)
        {
            // The resource is stored as an id in the "res" attribute, not inline.
            Project.Instance.Resources.WriteAttributeId(ResImage, "res", writer);
            XMLHelper.VectorWrite("location", Location, writer);
        }

        /// <summary>
        /// Nothing is read, and the reader is not moved, unless the current content is a BUTTON
        /// element. Read() then moves past that element, which WriteXml writes with attributes
        /// only.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "BUTTON")
            {
                ReadAttributeXML(reader);

                reader.Read();
            }
        }

        protected virtual void ReadAttributeXML(XmlReader reader)
        {
            ResImage = Project.Instance.Resources.ReadAttributeId("res", reader);
            // A missing location attribute yields (0,0).
            Location = XMLHelper.VectorReadOrDefault("location", reader, new Vector(0, 0));
        }


        public XmlSchema GetSchema() { return null; }
        #endregion
    }
}
