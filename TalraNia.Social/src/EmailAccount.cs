/*
 * Mailbox account that fetches messages over POP3 or IMAP through AE.Net.Mail and stores its
 * settings as XML. LoadPosts chooses the protocol from the attached EmailServer. It turns each
 * fetched message into an EmailPost owned by this account and returns those that AddPost does not
 * report as already held. ReadXml takes the settings from attributes and the server from the child
 * element, then registers the account in the shared static Collector. WriteXml emits the same
 * attribute names and child in the other direction.
 */
using TalraNia;
using TalraNia.Social;
using TalraNia.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TalraNia.Social
{
  public class EmailAccount : Account, IXmlSerializable, IDisposable
  {
    /// <summary>
    /// Registry shared by every EmailAccount; EmailPost.SetData also draws sender accounts from it
    /// by address, so senders and configured mailboxes sit in the same collection.
    /// </summary>
    public static Collector<EmailAccount> Collector = new Collector<EmailAccount>();
    private string _RootFolder = "INBOX";
    private string _Password = string.Empty;
    private DirectoryInfo _DirAttach;
    /// <summary>
    /// Upper bound on messages read per POP3 load; the IMAP path does not read it.
    /// </summary>
    private int _MaxEmailGet = 50;
    /// <summary>
    /// Only the IMAP path consults this flag.
    /// </summary>
    private bool _OnlyUnread = true;
    private bool _RemoveAfterRead;
    private bool _FlagReadAfterRead = true;

    /// <summary>
    /// Typed view of the inherited Server, null when Server is not an EmailServer; LoadPosts,
    /// ReadContentXml and WriteContentXml then fail on that null.
    /// </summary>
    public EmailServer ServerEmail
    {
      get
      {
        return this.Server as EmailServer;
      }
      set
      {
        this.Server = value;
        this.NotifyPropertyChanged("ServerEmail");
      }
    }

    public string RootFolder
    {
      get
      {
        return this._RootFolder;
      }
      set
      {
        this._RootFolder = value;
        this.NotifyPropertyChanged("RootFolder");
      }
    }

    public string Password
    {
      get
      {
        return this._Password;
      }
      set
      {
        this._Password = value;
        this.NotifyPropertyChanged("Password");
      }
    }

    public DirectoryInfo DirAttach
    {
      get
      {
        return this._DirAttach;
      }
      set
      {
        this._DirAttach = value;
        this.NotifyPropertyChanged("DirAttach");
      }
    }

    public int MaxEmailGet
    {
      get
      {
        return this._MaxEmailGet;
      }
      set
      {
        this._MaxEmailGet = value;
        this.NotifyPropertyChanged("MaxEmailGet");
      }
    }

    public bool OnlyUnread
    {
      get
      {
        return this._OnlyUnread;
      }
      set
      {
        this._OnlyUnread = value;
        this.NotifyPropertyChanged("OnlyUnread");
      }
    }

    public bool RemoveAfterRead
    {
      get
      {
        return this._RemoveAfterRead;
      }
      set
      {
        this._RemoveAfterRead = value;
        this.NotifyPropertyChanged("RemoveAfterRead");
      }
    }

    public bool FlagReadAfterRead
    {
      get
      {
        return this._FlagReadAfterRead;
      }
      set
      {
        this._FlagReadAfterRead = value;
        this.NotifyPropertyChanged("FlagReadAfterRead");
      }
    }

    /// <summary>
    /// Read-only duplicate of ServerEmail using the same cast.
    /// </summary>
    public EmailServer EmailServe
    {
      get
      {
        return this.Server as EmailServer;
      }
    }

    public EmailAccount()
      : base()
    {
    }

    /// <summary>
    /// Finalizer takes the instance out of the shared Collector.
    /// </summary>
    ~EmailAccount()
    {
      Collector.Remove(this);
    }

    /// <summary>
    /// Dispose only forwards to EndConnect, which is empty in this class.
    /// </summary>
    public void Dispose()
    {
      this.EndConnect();
    }

    public override void BeginConnect()
    {
    }

    public override void EndConnect()
    {
    }

    /// <summary>
    /// Each load opens and closes its own connection, which is why BeginConnect and EndConnect are
    /// empty. changedPost and deletedPost are always null; only newPost carries results.
    /// </summary>
    public override void LoadPosts(out Post[] newPost, out Post[] changedPost, out Post[] deletedPost)
    {
      List<Post> newPosts = new List<Post>();
      changedPost = null;
      deletedPost = null;
      // A protocol value outside the two cases does no fetch and yields an empty newPost array.
      switch (this.ServerEmail.Protocol)
      {
        case EmailServer.PROTOCOL.POP3:
          try
          {
            using (AE.Net.Mail.Pop3Client pop3Client = new AE.Net.Mail.Pop3Client(this.ServerEmail.Hostname, this.Id, this.Password, this.ServerEmail.Port, this.ServerEmail.UseSsl, false))
            {
              int messageCount = pop3Client.GetMessageCount();
              // Reads from the newest message downward, at most MaxEmailGet of them. With 120
              // messages and MaxEmailGet 50, lowestMessage is 70, so indexes 119 down to 70 are
              // read. With 30 messages the value -20 is clamped to 0 and all 30 are read.
              int lowestMessage = messageCount - this.MaxEmailGet;
              if (lowestMessage < 0)
                lowestMessage = 0;
              for (int messageNumber = messageCount - 1; messageNumber >= lowestMessage; --messageNumber)
              {
                AE.Net.Mail.MailMessage email = null;
                try
                {
                  email = pop3Client.GetMessage(messageNumber, false);
                }
                catch
                {
                  // A message that fails to download is skipped instead of ending the loop.
                  continue;
                }
                // Account is set in the initializer before SetData runs, because SetData needs it
                // to find the attachment folder.
                EmailPost newP = new EmailPost()
                {
                  Account = this
                };
                newP.SetData(email);
                // A result that is null or not an EmailPost counts as a new post.
                if ((this.AddPost(newP) as EmailPost) == null)
                  newPosts.Add(newP);
              }
            }
            break;
          }
          catch (Exception)
          {
            // Any failure ends the POP3 branch quietly, whether it comes from connecting, logging
            // in or counting. Posts gathered before the failure are still returned at the end.
            break;
          }
        case EmailServer.PROTOCOL.IMAP:
          using (AE.Net.Mail.ImapClient imapClient = new AE.Net.Mail.ImapClient(this.ServerEmail.Hostname, this.Id, this.Password, AE.Net.Mail.ImapClient.AuthMethods.Login, this.ServerEmail.Port, this.ServerEmail.UseSsl, false))
          {
            // Only IOException is swallowed here; other exceptions from the IMAP client reach the
            // caller.
            try
            {
              imapClient.SelectMailbox(this.RootFolder);
              // By default the search asks for messages that are both undeleted and new.
              // OnlyUnread replaces that whole condition with unseen rather than adding to it.
              AE.Net.Mail.SearchCondition searchCondition = AE.Net.Mail.SearchCondition.Undeleted().And(AE.Net.Mail.SearchCondition.New());
              if (this.OnlyUnread)
                searchCondition = AE.Net.Mail.SearchCondition.Unseen();
              // Each hit is materialised through its Lazy value, and hits that yield null are
              // skipped.
              foreach (Lazy<AE.Net.Mail.MailMessage> lazy in imapClient.SearchMessages(searchCondition, true))
              {
                AE.Net.Mail.MailMessage email = lazy.Value;
                if (email != null)
                {
                  EmailPost newP = new EmailPost()
                  {
                    Account = this
                  };
                  newP.SetData(email);
                  if ((this.AddPost(newP) as EmailPost) == null)
                  {
                    // Only messages that AddPost treats as new are fetched again by Uid and run
                    // through SetData a second time, so messages already held cost no extra
                    // request.
                    email = imapClient.GetMessage(email.Uid, false);
                    newP.SetData(email);
                    newPosts.Add(newP);
                  }
                }
              }
            }
            catch (IOException)
            {
            }
          }
          break;
      }
      newPost = newPosts.ToArray();
    }

    /// <summary>
    /// Expects the reader to be on the ACCOUNT_EMAIL element. Attributes are read first. Each child
    /// element then goes to ReadContentXml, which must move the reader past it or the loop never
    /// ends. The last Read steps past the end tag, or past the element itself when it is empty.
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
      // Missing attributes take the fallbacks given here. A missing flag_after_read yields false,
      // although a new instance starts with true.
      this.Id = XMLHelper.StringReadOrDefault("adress", reader, "unknow");
      this.DisplayName = XMLHelper.StringReadOrDefault("adress_name", reader, string.Empty);
      this.RootFolder = XMLHelper.StringReadOrDefault("root_folder", reader, "INBOX");
      this.Password = XMLHelper.StringReadOrDefault("password", reader, null);
      this.MaxEmailGet = XMLHelper.IntReadOrDefault("max_input", reader, 50);
      this.OnlyUnread = XMLHelper.BoolReadOrDefault("only_unread", reader, true);
      this.RemoveAfterRead = XMLHelper.BoolReadOrDefault("remove_after_read", reader, false);
      this.FlagReadAfterRead = XMLHelper.BoolReadOrDefault("flag_after_read", reader, false);
      // Registration comes after Id has been assigned from the adress attribute.
      Collector.AddOrReplace(this);
    }

    protected virtual void ReadContentXml(XmlReader reader)
    {
      // Each child element replaces the server with a fresh EmailServer, so when there are several
      // children the last one wins.
      this.ServerEmail = new EmailServer();
      this.ServerEmail.ReadXml(reader);
    }

    /// <summary>
    /// Attributes go straight after the start element and before the server child, because
    /// XmlWriter rejects attributes once content has been written. ServerEmail must be set before
    /// this is called.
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
      writer.WriteStartElement("ACCOUNT_EMAIL");
    }

    protected virtual void WriteAttributeXML(XmlWriter writer)
    {
      XMLHelper.StringWrite("adress", this.Id, writer);
      XMLHelper.StringWrite("adress_name", this.DisplayName, writer);
      XMLHelper.StringWrite("root_folder", this.RootFolder, writer);
      XMLHelper.StringWrite("password", this.Password, writer);
      XMLHelper.IntWrite("max_input", this.MaxEmailGet, writer);
      XMLHelper.BoolWrite("only_unread", this.OnlyUnread, writer);
      XMLHelper.BoolWrite("remove_after_read", this.RemoveAfterRead, writer);
      XMLHelper.BoolWrite("flag_after_read", this.FlagReadAfterRead, writer);
    }

    protected virtual void WriteContentXml(XmlWriter writer)
    {
      this.ServerEmail.WriteXml(writer);
    }

    /// <summary>
    /// Returns null, the usual result for IXmlSerializable implementations.
    /// </summary>
    public XmlSchema GetSchema()
    {
      return null;
    }
  }
}
