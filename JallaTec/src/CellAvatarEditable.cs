/*
 * A grid cell holds one media item and an editor control in its avatar group, and it saves itself
 * to and loads itself from a CELL XML element. Slot 0 of the group holds the media's visual, or
 * null, and slot 1 holds the editor. Media reads and replaces slot 0 and subscribes to the media's
 * tab collection, so the cell drops the media when its last tab goes. A tap link is written as the
 * target's id. On read, that id is parked in TmpIdCellActionTap and only turned into ActionCellTap
 * by OnEndReadAllXML, which needs the target cell already loaded into the project. Clone copies
 * the cell by writing it to XML in memory and reading it back, then gives the copy a fresh id.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using TalraNia;
using TalraNia.Multitouch.core;
using TalraNia.Multitouch.WPF;
using TalraNia.util;

namespace JallaTec
{
    public class CellAvatarEditable : CellAvatar, ICellMagazine, INotifyPropertyChanged, ICloneable, IXmlSerializable
    {
        public void WriteXml(XmlWriter writer)
        {
            // A cell without media writes nothing at all, not even an empty CELL element.
            if(Media == null){return;}

            writer.WriteStartElement("CELL");
            WriteAttributeXML(writer);
            WriteContentXml(writer);
            writer.WriteEndElement();
        }


        protected virtual void WriteAttributeXML(XmlWriter writer)
        {
            XMLHelper.IntWrite("id", this.Id, writer);
            XMLHelper.StringWrite("name", this.Name, writer);
            XMLHelper.IntWrite("col", PositionCol, writer);
            XMLHelper.IntWrite("row", PositionRow, writer);
            XMLHelper.BoolWrite("sel", IsSelectable, writer);
            XMLHelper.PositionWrite("pos_init", PositionInit, writer);
            // The link is stored by id only, and no attribute is written when there is no link;
            // reading then falls back to -1, meaning no link.
            if (ActionCellTap != null){XMLHelper.IntWrite("act_tap_dest_id", ActionCellTap.Id, writer);}
        }


        protected virtual void WriteContentXml(XmlWriter writer)
        {
            Media.WriteXml(writer);
        }


        public void ReadXml(XmlReader reader)
        {
            // If the current content node is not a CELL element, nothing is read and the reader
            // stays where MoveToContent left it.
            if(reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "CELL")
            {
                ReadAttributeXML(reader);
                // Attributes must be read while the reader is still on the start tag. An empty
                // element has no content to read.
                if(!reader.IsEmptyElement)
                {
                    reader.Read();    //Avance d'un cran!
                    ReadContentXml(reader);
                }
               // For an empty element this steps past the element itself; otherwise it steps past
               // the node the content reader stopped on.
               reader.Read();
            }
        }


        protected virtual void ReadAttributeXML(XmlReader reader)
        {
            // The default of -1 makes the Id getter allocate a new id the first time it is read.
            Id = XMLHelper.IntReadOrDefault("id", reader, -1);
            Name = XMLHelper.StringReadOrDefault("name", reader, string.Empty);
            PositionCol = XMLHelper.IntReadOrDefault("col", reader, 0);
            PositionRow = XMLHelper.IntReadOrDefault("row", reader, 0);
            IsSelectable = XMLHelper.BoolReadOrDefault("sel", reader,  false);
            PositionInit = XMLHelper.PositionReadOrDefault("pos_init", reader, Position.GetIdentity());
            // The target cell may not have been read yet, so only its id is kept here;
            // OnEndReadAllXML resolves it later.
            TmpIdCellActionTap = XMLHelper.IntReadOrDefault("act_tap_dest_id", reader, -1 );
        }


        protected virtual void ReadContentXml(XmlReader reader)
        {
            // Any current media is disposed before the new one is installed. If the created item
            // is not an ItemMedia, the cast gives null and the cell stays empty.
            MediaDisposeAndSet(ItemMediaBase.CreateFromStreamXML(reader) as ItemMedia);
        }

        public XmlSchema GetSchema() { return null; }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion


        #region Fields

        private int _Id = -1;
        private string _Name = string.Empty;
        private Boolean _IsRollover = false;
        private Boolean _IsRolloverNoAction = false;
        private CntEditor _Editor;
        private Boolean _IsSelectable = false;
        private ICellMagazine _CellActionTap = null;
        private ACTION_STATE _ActionStateTap = ACTION_STATE.NONE;

        #endregion

        #region Properties

        /// <summary>
        /// -1 means no id yet: the first get increments Project.LastId and takes it. The setter
        /// raises LastId so that later allocations come after loaded ids. For example, with LastId
        /// 7, setting 12 moves LastId to 12, so the next new cell gets 13.
        /// </summary>
        public int Id
        {
            get
            {
                if(_Id == -1) {   
                    Project.LastId ++;
                    _Id = Project.LastId;
                }
                return _Id;
            }
            set
            {
                _Id = value;
                if (Project.LastId < _Id) { Project.LastId = _Id; }
            }
        }

        public string Name
        {
            // An empty name falls back to "[col:row] n", where n appears only when there is more
            // than one tab. Column 2, row 3 with 4 tabs gives "[2:3] 4"; with one tab it gives
            // "[2:3] ".
            get { return (string.IsNullOrWhiteSpace(_Name)) ? String.Format("[{0}:{1}] {2}",PositionCol,PositionRow,(Media != null && Media.TabsData.Count > 1) ? Media.TabsData.Count.ToString() : "") : _Name; }
            set
            {
                _Name = value; 
                NotifyPropertyChanged("Name");
            }
        }

        public Boolean IsRollover
        {
            get { return _IsRollover; }

            set
            {
                _IsRollover = value;
                if (ActionCellTap != null)
                {
                    CellAvatarEditable CellActionLinked = ActionCellTap as CellAvatarEditable;
                    if (CellActionLinked != null && CellActionLinked.ActionCellTap == this) {CellActionLinked._IsRolloverNoAction = true;}
                    if(!_IsRolloverNoAction){this.ActionCellTap.IsRollover = value;}
                    _IsRolloverNoAction = false;
                }
                NotifyPropertyChanged("IsRollover");
            }
        }

        public object Clone()
        {
            // Returns null when there is no media, which matches IsClonable.
            if (Media == null) { return null; }
            
            CellAvatarEditable clone = new CellAvatarEditable();
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            using (XmlWriter Xmlwriter = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
            {
                WriteXml(Xmlwriter);
                Xmlwriter.Flush();
                stream.Position = 0;
                using (XmlReader xmlReader = new XmlTextReader(stream))
                {
                    // The first Read moves onto the CELL element so ReadXml finds it.
                    xmlReader.Read();
                    clone.ReadXml(xmlReader);
                }
            }
            // The clone has just read the source's id. Resetting it to -1 makes the clone draw a
            // new id on first access instead of sharing the source's.
            clone.Id = -1;
            return clone;
        }

        public Boolean IsClonable { get { return Media != null; } }

        public CntEditor Editor
        {
            get { return _Editor; }
            protected set
            {
                _Editor = value;
                NotifyPropertyChanged("Editor");
            }
        }

        public Boolean IsSelectable
        {
            get { return _IsSelectable; }
            set
            {
                _IsSelectable = value;
                NotifyPropertyChanged("IsSelectable");
            }
        }

        public ItemMedia Media
        {
            get
            {
                // The media always lives in slot 0 of the group, which the constructor reserves.
                if (Avatars == null || Avatars.Children == null || Avatars.Children.Count == 0){return null;}
                AvatarVisual avatarVisual = Avatars.Children[0] as AvatarVisual;
                if (avatarVisual == null) { return null; }
                return avatarVisual.VisualElement as ItemMedia;
            }
            set
            {
                // The old media is unhooked from the tab event and its parent cleared before slot
                // 0 is replaced. Assigning null puts null back in slot 0, so the editor stays at
                // index 1.
                if (Media == value) { return; }
                if (Media != null) { Media.TabsData.CollectionChanged -= TabsData_CollectionChanged; Media.ParentCell = null; }
                Avatars.Children.RemoveAt(0);
                AvatarVisual avatar = (value != null ? new AvatarVisual(value, AvatarVisual.CLONE_MODE.DEFAULT) : null);
                Avatars.Children.Insert(0, avatar);
                if (Media != null) { Media.ParentCell = this; Media.TabsData.CollectionChanged += TabsData_CollectionChanged; }
                NotifyPropertyChanged("Media");
            }
        }

        void TabsData_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Once the last tab is removed, the cell detaches the media. It is not disposed here.
            if (Media.TabsData.Count == 0) { Media = null; }
        }

        public void MediaDisposeAndSet(ItemMedia media)
        {
           ItemMediaBase mediaOld = Media;
           // The old media is captured first because Media reads null once the setter has cleared
           // slot 0. It is disposed only after it has been detached.
           if (Media != null) { Media = null; mediaOld.Dispose(); }
           if (media != null) { Media = media; }
        }

        public override Size Size
        {
            get { return base.Size; }
            set
            {
                base.Size = value;
                // Keeps the editor's layout in step with the cell's new size.
                if (Editor != null) {Editor.UpdateInterface();}
            }
        }

        public MagazineGrid ParentMagazine{ get{ return ParentGrid as MagazineGrid; } }

        public AvatarGroup Avatars { get { return Avatar as AvatarGroup; } }

        public ICellMagazine ActionCellTap
        {
            get { return _CellActionTap; }
            set
            {
                _CellActionTap = value;
                // A target marks the state LINKED and null resets it to NONE. TRY is never set in
                // this class.
                if (_CellActionTap == null) { ActionStateTap = ACTION_STATE.NONE; }
                else { ActionStateTap = ACTION_STATE.LINKED; }
                NotifyPropertyChanged("ActionCellTap");
            }
        }

        public ACTION_STATE ActionStateTap
        {
            get { return _ActionStateTap; }
            set
            {
                _ActionStateTap = value;
                NotifyPropertyChanged("ActionStateTap");
            }
        }

        #endregion

        public enum ACTION_STATE { NONE, LINKED, TRY};

        #region Constructors

        private int TmpIdCellActionTap = -1;

        public CellAvatarEditable()
        {
            // In design mode no Avatar is created, so Avatars and Media both return null.
            if (App.IsInDesignMode) { return; }
            Editor = new CntEditor() { DataContext = this };
            Avatar = new AvatarGroup();
            // The null placeholder reserves slot 0 for the media, which keeps the editor at index
            // 1.
            Avatars.Children.Add(null);
            Avatars.Children.Add(new AvatarVisual(Editor,AvatarVisual.CLONE_MODE.DEFAULT));
        }

        #endregion

        #region Disposition
        
        override public void Destroy()
        {
            base.Destroy();
            // Destroying the cell also disposes its media.
            Dispose();
        }

        public void Dispose()
        {
            if (Media != null) { Media.Dispose(); Media = null; }
        }

        #endregion

        #region Override

        public override ICell CreateMirror()
        {
            // The mirror is built only from the media visual in slot 0, without the editor. A cell
            // with no media gives no mirror.
            AvatarBase avatarMediaBase = Avatars.Children[0];
            if (avatarMediaBase == null){return null;}
            return new CellAvatar(avatarMediaBase.CloneMirror());
        }

        #endregion

        #region XmlSerializer

        public void OnEndReadAllXML() {
            // Ids of zero or below, including the default -1, count as no link. Clearing the field
            // afterwards makes a second call do nothing.
            if(TmpIdCellActionTap >0){
                ActionCellTap = Project.Instance.GetChildWithId<ICellMagazine>(TmpIdCellActionTap);
                TmpIdCellActionTap = -1;
            }
        }

        #endregion

    }
}
