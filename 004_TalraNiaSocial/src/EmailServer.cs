using TalraNia.util;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TalraNia.Social
{
  public class EmailServer : SocialServer, INotifyPropertyChanged, IXmlSerializable
  {
    private int _Port = 993;
    private bool _UseSsl = true;
    private string _Hostname;
    private EmailServer.PROTOCOL _ConnectionType;

    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string info)
    {
      if (this.PropertyChanged == null)
        return;
      this.PropertyChanged((object)this, new PropertyChangedEventArgs(info));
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

    public EmailServer.PROTOCOL Protocol
    {
      get
      {
        return this._ConnectionType;
      }
      set
      {
        this._ConnectionType = value;
        this.NotifyPropertyChanged("Protocol");
      }
    }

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
      this.Protocol = (EmailServer.PROTOCOL)XMLHelper.IntReadOrDefault("protocol", reader, 1);
    }

    protected virtual void ReadContentXml(XmlReader reader)
    {
    }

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
      XMLHelper.IntWrite("port", new int?(this.Port), writer);
      XMLHelper.BoolWrite("ssl", new bool?(this.UseSsl), writer);
      XMLHelper.IntWrite("protocol", new int?((int)this.Protocol), writer);
    }

    protected virtual void WriteContentXml(XmlWriter writer)
    {
    }

    public XmlSchema GetSchema()
    {
      return (XmlSchema) null;
    }

    public enum PROTOCOL
    {
      [Description("POP")]
      POP3,
      [Description("IMAP")]
      IMAP,
    }
  }
}
