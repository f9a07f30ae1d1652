using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using TalraNia.util;

namespace JallaTec
{
    /// <summary>
    /// One tab of an ItemMedia: a media that the item shows in its FrmDraw, one tab at a time, with
    /// its stretch. Each tab is saved as one element without content inside the item's element.
    /// </summary>
    public abstract class TabData : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); } }

        /// <summary>
        /// The item that holds the tab; set and cleared by ItemMedia.TabsData.
        /// </summary>
        public ItemMedia Parent { get; set; }

        private MediaBase.STRETCH _Stretch = MediaBase.STRETCH.FILL;
        public MediaBase.STRETCH Stretch
        {
            get { return _Stretch; }
            set
            {
                _Stretch = value;
                NotifyPropertyChanged("Stretch");
            }
        }

        /// <summary>
        /// Made on Show and kept while it stays the item's current media.
        /// </summary>
        protected MediaBase Media;

        protected abstract MediaBase CreateMedia();

        /// <summary>
        /// Makes this tab's media the current one of the parent. A media that was swapped out is
        /// disposed and made anew, since a media loads only once.
        /// </summary>
        public virtual void Show()
        {
            if (Media != null && Parent.FrmDraw.Current != Media)
                Dispose();
            if (Media == null)
            {
                Media = CreateMedia();
                if (Media != null)
                    Media.OnShowComplete += OnShowComplete;
            }
            if (Media != null)
                Media.Stretch = Stretch;
            Parent.FrmDraw.Show(Media);
        }

        public virtual void Hide()
        {
            if (Media != null)
                Media.InPlay = false;
        }

        /// <summary>
        /// The item became visible again.
        /// </summary>
        public virtual void Visible()
        {
        }

        /// <summary>
        /// The item is no more visible.
        /// </summary>
        public virtual void Invisible()
        {
        }

        /// <summary>
        /// Raised by the media when it has been shown to the end.
        /// </summary>
        public virtual void OnShowComplete()
        {
        }

        /// <summary>
        /// Frees the media; the tab stays usable and makes it again on the next Show.
        /// </summary>
        public void Dispose()
        {
            if (Media == null)
                return;
            Media.OnShowComplete -= OnShowComplete;
            Media.Dispose();
            Media = null;
        }

        #region Xml

        public void WriteXml(XmlWriter writer)
        {
            WriteCreationXML(writer);
            WriteAttributeXML(writer);
            writer.WriteEndElement();
        }

        protected abstract void WriteCreationXML(XmlWriter writer);

        protected virtual void WriteAttributeXML(XmlWriter writer)
        {
            XMLHelper.IntWrite("stretch", (int)Stretch, writer);
        }

        protected virtual void ReadAttributeXML(XmlReader reader)
        {
            Stretch = (MediaBase.STRETCH)XMLHelper.IntReadOrDefault("stretch", reader, (int)MediaBase.STRETCH.FILL);
        }

        /// <summary>
        /// Reads the tab element at the reader and leaves the reader after it; an element that is
        /// no tab gives null and is not read.
        /// </summary>
        public static TabData CreateFromStreamXML(XmlReader reader)
        {
            if (reader.MoveToContent() != XmlNodeType.Element)
                return null;
            TabData tab;
            switch (reader.LocalName)
            {
                case "DATA_RES": tab = new TabDataResource(); break;
                case "DATA_ANI": tab = new TabDataAnimation(); break;
                default: return null;
            }
            tab.ReadAttributeXML(reader);
            reader.Skip();
            return tab;
        }

        #endregion

        /// <summary>
        /// A tab for the file, copied into the project's resources: videos and folders of frames
        /// play in a TabDataAnimation, images, vector xaml/svg, flash and 3-D models show in a
        /// TabDataResource. Null for any other file, or when the file cannot be copied.
        /// </summary>
        public static TabData CreateFromFile(FileInfo file)
        {
            TabDataResource tab;
            switch (ResourceCollection.GetFileMediaType(file.FullName))
            {
                case ResourceCollection.FILE_MEDIA_TYPE.VIDEO:
                case ResourceCollection.FILE_MEDIA_TYPE.DIRECTORY:
                    tab = new TabDataAnimation();
                    break;
                case ResourceCollection.FILE_MEDIA_TYPE.IMAGE:
                case ResourceCollection.FILE_MEDIA_TYPE.XAML:
                case ResourceCollection.FILE_MEDIA_TYPE.SWF:
                case ResourceCollection.FILE_MEDIA_TYPE.MODEL3D:
                    tab = new TabDataResource();
                    break;
                default:
                    return null;
            }
            tab.Resource = Project.Instance.ResourceGetOrCreate(file.FullName);
            return tab.Resource == null ? null : tab;
        }
    }
}
