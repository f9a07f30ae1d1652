// Stand-in for the AE.Net.Mail library, which no package registry serves: only the members that
// TalraNia.Social calls (EmailAccount, EmailPost), written from those callers. The POP3 and IMAP
// work itself is done by the MailKit package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace AE.Net.Mail
{
	public class Pop3Client : IDisposable
	{
		private readonly MailKit.Net.Pop3.Pop3Client client = new MailKit.Net.Pop3.Pop3Client();

		public Pop3Client(string host, string username, string password, int port, bool secure, bool skipSslValidation)
		{
			MailMessage.Open(client, host, username, password, port, secure, skipSslValidation);
		}

		public int GetMessageCount()
		{
			return client.Count;
		}

		/// <summary>index counts from 0.</summary>
		public MailMessage GetMessage(int index, bool headersOnly)
		{
			return new MailMessage(headersOnly ? MailMessage.FromHeaders(client.GetMessageHeaders(index)) : client.GetMessage(index), null);
		}

		public void Dispose()
		{
			client.Disconnect(true);
			client.Dispose();
		}
	}

	public class ImapClient : IDisposable
	{
		public enum AuthMethods { Login }

		private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
		private IMailFolder folder;

		/// <summary>
		/// This stub ignores the method argument and always logs in with the plain LOGIN command.
		/// Its AuthMethods holds only Login, whereas AE.Net.Mail's enum also names CRAM-MD5 and
		/// OAuth methods and logs in by the one given.
		/// </summary>
		public ImapClient(string host, string username, string password, AuthMethods method, int port, bool secure, bool skipSslValidation)
		{
			MailMessage.Open(client, host, username, password, port, secure, skipSslValidation);
		}

		public void SelectMailbox(string name)
		{
			folder = client.GetFolder(name);
			folder.Open(FolderAccess.ReadWrite);
		}

		/// <summary>Each message is fetched when its Value is first read.</summary>
		public Lazy<MailMessage>[] SearchMessages(SearchCondition criteria, bool headersOnly)
		{
			return folder.Search(criteria.Query).Select(uid => new Lazy<MailMessage>(() => GetMessage(uid.ToString(), headersOnly))).ToArray();
		}

		public MailMessage GetMessage(string uid, bool headersOnly)
		{
			var id = UniqueId.Parse(uid);
			return new MailMessage(headersOnly ? MailMessage.FromHeaders(folder.GetHeaders(id)) : folder.GetMessage(id), uid);
		}

		public void Dispose()
		{
			client.Disconnect(true);
			client.Dispose();
		}
	}

	public class SearchCondition
	{
		internal readonly SearchQuery Query;

		private SearchCondition(SearchQuery query)
		{
			Query = query;
		}

		public static SearchCondition Undeleted() { return new SearchCondition(SearchQuery.NotDeleted); }
		public static SearchCondition New() { return new SearchCondition(SearchQuery.New); }
		public static SearchCondition Unseen() { return new SearchCondition(SearchQuery.NotSeen); }

		public SearchCondition And(params SearchCondition[] others)
		{
			return new SearchCondition(others.Aggregate(Query, (q, o) => q.And(o.Query)));
		}
	}

	public class MailMessage
	{
		public string Uid, MessageID, Subject, Body;
		public System.Net.Mail.MailAddress From;
		public DateTime Date;
		public List<Attachment> Attachments;

		internal MailMessage(MimeMessage message, string uid)
		{
			Uid = uid;
			MessageID = message.MessageId;
			Subject = message.Subject;
			Body = message.TextBody ?? message.HtmlBody;
			Date = message.Date.LocalDateTime;
			var from = message.From.Mailboxes.FirstOrDefault();
			if (from != null)
				From = new System.Net.Mail.MailAddress(from.Address, from.Name);
			Attachments = message.Attachments.OfType<MimePart>().Select(p => new Attachment(p)).ToList();
		}

		// Logs in with the plain commands (POP3 USER/PASS, IMAP LOGIN), as AuthMethods.Login asks.
		internal static void Open(MailService client, string host, string username, string password, int port, bool secure, bool skipSslValidation)
		{
			if (skipSslValidation)
				client.ServerCertificateValidationCallback = (s, c, ch, e) => true;
			client.Connect(host, port, secure ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
			client.AuthenticationMechanisms.Clear();
			client.Authenticate(username, password);
		}

		internal static MimeMessage FromHeaders(HeaderList headers)
		{
			var stream = new MemoryStream();
			headers.WriteTo(stream);
			stream.Position = 0;
			return MimeMessage.Load(stream);
		}
	}

	public class Attachment
	{
		private readonly MimePart part;

		internal Attachment(MimePart part)
		{
			this.part = part;
		}

		public string Filename { get { return part.FileName; } }

		public void Save(string path)
		{
			using (var file = File.Create(path))
				part.Content.DecodeTo(file);
		}
	}
}
