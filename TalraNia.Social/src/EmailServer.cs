/*
 * Holds the connection settings for a mail server: host, port, SSL flag and POP3 or IMAP. Each
 * setter raises PropertyChanged for the property it changed. ReadXml and WriteXml map the settings
 * to attributes of a SERVER_EMAIL element, which EmailAccount reads and writes as its child. This
 * class writes no children of its own into that element.
 */
using TalraNia.util;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TalraNia.Social
{
  public class EmailServer : SocialServer, INotifyPropertyChanged, IXmlSerializable
  {
    /// <summary>
    /// These initial values match the XML fallbacks for port and SSL.
    /// </summary>
    private int _Port = 993;
    private bool _UseSsl = true;
    private string _Hostname;
    /// <summary>
    /// Starts as POP3, the enum's zero value, whereas ReadAttributeXML falls back to IMAP when the
    /// attribute is missing.
    /// </summary>
    private PROTOCOL _Protocol;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Does nothing when no handler is attached.
    /// </summary>
    private void NotifyPropertyChanged(string info)
    {
      if (this.PropertyChanged == null)
        return;
      this.PropertyChanged(this, new PropertyChangedEventArgs(info));
    }

    public string Hostname
    {
      get
      {
        return this._Hostname;
      }
      set
      {
        this._Hostname = value;
        this.NotifyPropertyChanged("Hostname");
      }
    }

    public int Port
    {
      get
      {
        return this._Port;
      }
      set
      {
        this._Port = value;
        this.NotifyPropertyChanged("Port");
      }
    }

    public bool UseSsl
    {
      get
      {
        return this._UseSsl;
      }
      set
      {
        this._UseSsl = value;
        this.NotifyPropertyChanged("UseSsl");
      }
    }

    public PROTOCOL Protocol
    {
      get
      {
        return this._Protocol;
      }
      set
      {
        this._Protocol = value;
        this.NotifyPropertyChanged("Protocol");
      }
    }

    /// <summary>
    /// Same shape as EmailAccount.ReadXml: attributes first, then children handed to
    /// ReadContentXml, then a Read past the element. Any override of ReadContentXml must consume
    /// each child element it is given.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
      if (reader.MoveToContent() != XmlNodeType.Element)
        return;
      this.ReadAttributeXML(reader);
      if (!reader.IsEmptyElement)
      {
        reader.Read();
        while (reader.MoveToContent() == XmlNodeType.Element)
          this.ReadContentXml(reader);
      }
      reader.Read();
    }

    protected virtual void ReadAttributeXML(XmlReader reader)
    {
      this.Hostname = XMLHelper.StringReadOrDefault("host", reader, "local");
      this.Port = XMLHelper.IntReadOrDefault("port", reader, 993);
      this.UseSsl = XMLHelper.BoolReadOrDefault("ssl", reader, true);
      // The protocol is stored as its integer value, so 1 reads back as IMAP.
      this.Protocol = (PROTOCOL)XMLHelper.IntReadOrDefault("protocol", reader, (int)PROTOCOL.IMAP);
    }

    protected virtual void ReadContentXml(XmlReader reader)
    {
    }

    /// <summary>
    /// Attributes follow the start element immediately, as XmlWriter requires.
    /// </summary>
    public virtual void WriteXml(XmlWriter writer)
    {
      this.WriteCreationXML(writer);
      this.WriteAttributeXML(writer);
      this.WriteContentXml(writer);
      writer.WriteEndElement();
    }

    protected void WriteCreationXML(XmlWriter writer)
    {
      writer.WriteStartElement("SERVER_EMAIL");
    }

    protected virtual void WriteAttributeXML(XmlWriter writer)
    {
      XMLHelper.StringWrite("host", this.Hostname, writer);
      XMLHelper.IntWrite("port", this.Port, writer);
      XMLHelper.BoolWrite("ssl", this.UseSsl, writer);
      XMLHelper.IntWrite("protocol", (int)this.Protocol, writer);
    }

    protected virtual void WriteContentXml(XmlWriter writer)
    {
    }

    public XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// The members take the implicit values POP3 = 0 and IMAP = 1, which is what the protocol
    /// attribute stores. Reordering them would change the meaning of saved files. The Description
    /// attributes hold display text.
    /// </summary>
    public enum PROTOCOL
    {
      [Description("POP")]
      POP3,
      [Description("IMAP")]
      IMAP,
    }
  }
}
