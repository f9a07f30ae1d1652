using TalraNia.Multitouch.core;
using System;
using System.Windows;
using System.Xml.Serialization;

namespace JallaTec
{
    /// <summary>
    /// Define common members for cells displayed in the magazine
    /// </summary>
    public interface ICellMagazine : ICloneable, ICell, IXmlSerializable
    {
        Int32 Id { get; set; }
        String Name { get; }

        void OnEndReadAllXML();

        Boolean IsRollover { get; set; }
        CntEditor Editor { get; }
        /// <summary>
        /// Every cell implements ICloneable, so callers check this before cloning.
        /// </summary>
        Boolean IsClonable { get; }

        Boolean IsSelectable { get; set; }
    }
}
