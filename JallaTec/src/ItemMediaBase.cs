using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TalraNia.Multitouch.core;
using TalraNia.Multitouch.WPF;

namespace JallaTec
{
    /// <summary>
    /// Base and XAML root of ItemMedia, the media of a cell or of a grid's preview, overlay or
    /// background. It is saved as one element (WriteCreationXML opens it) whose children are
    /// written by WriteContentXml and read back one at a time by ReadContentXml.
    /// </summary>
    public abstract class ItemMediaBase : UserControl, INotifyPropertyChanged, IDisposable, ICloneable, IAvatarElement
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); } }

        /// <summary>
        /// The cell or grid that shows this media; set and cleared by it.
        /// </summary>
        public ICellMagazine ParentCell { get; set; }

        /// <summary>
        /// The size of the media itself, read through IAvatarElement by the grid to stretch an
        /// overlay or background; Size.Empty makes it fill.
        /// </summary>
        public abstract Size SizeOriginal { get; }

        AvatarBase IAvatarElement.Avatar { get { return AvatarVisual.GetAvatar(this); } }

        /// <summary>
        /// A copy for a mirror avatar (AvatarVisual.CloneMirror), or null when there is none.
        /// </summary>
        public abstract object Clone();

        public virtual void Dispose()
        {
        }

        #region Xml

        public void WriteXml(XmlWriter writer)
        {
            WriteCreationXML(writer);
            WriteContentXml(writer);
            writer.WriteEndElement();
        }

        protected abstract void WriteCreationXML(XmlWriter writer);

        protected virtual void WriteContentXml(XmlWriter writer)
        {
        }

        /// <summary>
        /// Reads one child element, or skips one node, so that the reader moves on.
        /// </summary>
        protected virtual void ReadContentXml(XmlReader reader)
        {
        }

        /// <summary>
        /// Leaves the reader after the end of the element.
        /// </summary>
        private void ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
                return;
            while (reader.MoveToContent() == XmlNodeType.Element)
                ReadContentXml(reader);
            reader.Read();
        }

        /// <summary>
        /// A media with one tab for the file, or null when the file is of no known media type.
        /// </summary>
        public static ItemMediaBase CreateFromPath(string path)
        {
            TabData tab = TabData.CreateFromFile(new FileInfo(path));
            if (tab == null)
                return null;
            ItemMedia media = new ItemMedia();
            media.TabsData.Add(tab);
            return media;
        }

        /// <summary>
        /// Reads the MEDIA element at the reader and leaves the reader after it; any other node
        /// gives null and is not read.
        /// </summary>
        public static ItemMediaBase CreateFromStreamXML(XmlReader reader)
        {
            if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != "MEDIA")
                return null;
            ItemMediaBase media = new ItemMedia();
            media.ReadXml(reader);
            return media;
        }

        #endregion
    }
}
