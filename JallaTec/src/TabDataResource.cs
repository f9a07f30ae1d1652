using System.Xml;
using TalraNia.util;

namespace JallaTec
{
    /// <summary>
    /// A tab that shows a resource of the project (image, vector xaml/svg, flash, 3-D model; a
    /// video or a folder of frames in TabDataAnimation) through the media that MediaBase makes
    /// for its file type. Saved as DATA_RES with the resource id.
    /// </summary>
    public class TabDataResource : TabData
    {
        Resource _Resource;
        /// <summary>
        /// A new resource drops the media made from the old one; when the tab is the one its item
        /// shows, it is shown again with the new one.
        /// </summary>
        public Resource Resource
        {
            get { return _Resource; }
            set
            {
                _Resource = value;
                Dispose();
                if (Parent != null && Parent.TabDataSelect == this && Parent.IsInShow)
                    Show();
            }
        }

        protected override MediaBase CreateMedia()
        {
            return MediaBase.CreateFromResource(Resource);
        }

        protected override void WriteCreationXML(XmlWriter writer)
        {
            writer.WriteStartElement("DATA_RES");
        }

        /// <summary>
        /// Writing the id also marks the resource used, so that Save keeps its file.
        /// </summary>
        protected override void WriteAttributeXML(XmlWriter writer)
        {
            Project.Instance.Resources.WriteAttributeId(Resource, "res", writer);
            base.WriteAttributeXML(writer);
        }

        protected override void ReadAttributeXML(XmlReader reader)
        {
            base.ReadAttributeXML(reader);
            Resource = Project.Instance.Resources.ReadAttributeId("res", reader);
        }
    }
}
