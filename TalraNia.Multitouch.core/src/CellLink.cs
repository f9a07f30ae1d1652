using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using TalraNia.util;

namespace TalraNia.Multitouch.core
{
	/// <summary>
	/// Placeholder in the slots covered by a joined cell. Col/Row point at the owner cell,
	/// PositionCol/PositionRow at the link's own slot. The owner draws the joined area, so the link
	/// draws nothing. Saved as CELL_LINK (col, row: own slot; link_col, link_row: owner).
	/// </summary>
	public class CellLink : ICell, IXmlSerializable
	{
		public CellLink()
		{
		}

		public CellLink(int col, int row)
		{
			Col = col;
			Row = row;
		}

		public int Col { get; set; }
		public int Row { get; set; }

		/// <summary>
		/// The owner cell.
		/// </summary>
		public ICell Cell
		{
			get { return ParentGrid == null ? null : ParentGrid.GetCell(Col, Row); }
		}

		public TangibleGrid ParentGrid { get; set; }
		public int PositionCol { get; set; }
		public int PositionRow { get; set; }
		public bool Visibility { get; set; }
		public bool VisibilityTemp { get; set; }
		public int Depth { get; set; }
		public Size Size { get; set; }

		public Position PositionInit { get; set; } = Position.GetIdentity();

		public void Update(Matrix matrix)
		{
		}

		public ICell CreateMirror()
		{
			return null;
		}

		public void Destroy()
		{
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "CELL_LINK")
			{
				PositionCol = XMLHelper.IntReadOrDefault("col", reader, 0);
				PositionRow = XMLHelper.IntReadOrDefault("row", reader, 0);
				Col = XMLHelper.IntReadOrDefault("link_col", reader, 0);
				Row = XMLHelper.IntReadOrDefault("link_row", reader, 0);
				reader.Skip();
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("CELL_LINK");
			XMLHelper.IntWrite("col", PositionCol, writer);
			XMLHelper.IntWrite("row", PositionRow, writer);
			XMLHelper.IntWrite("link_col", Col, writer);
			XMLHelper.IntWrite("link_row", Row, writer);
			writer.WriteEndElement();
		}
	}
}
