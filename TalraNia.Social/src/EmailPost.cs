/*
 * Represents an email message as a post. SetData copies the message's ids, subject, body and date
 * and resolves the sender to a shared EmailAccount. It then saves attachments under a per-sender
 * folder inside the receiving account's DirAttach.
 */
using TalraNia;
using System;
using System.IO;

namespace TalraNia.Social
{
  public class EmailPost : Post
  {
    public string UId { get; private set; }

    private EmailAccount AccountEmail
    {
      get
      {
        return this.Account as EmailAccount;
      }
    }

    public EmailAccount FromEmail
    {
      get
      {
        return this.From as EmailAccount;
      }
    }

    public void SetData(AE.Net.Mail.MailMessage email)
    {
      this.UId = email.Uid;
      this.Id = email.MessageID;
      // The sender account is looked up by address in the shared collector, so every post from one
      // address shares one account. That account's DisplayName takes the value from the latest
      // message.
      EmailAccount emailAccount = EmailAccount.Collector.GetOrCreate(email.From.Address);
      emailAccount.DisplayName = email.From.DisplayName;
      this.From = emailAccount;
      this.DisplayTitle = email.Subject;
      this.DisplayMessage = email.Body;
      this.Creation = email.Date;
      // Attachments are written only when there are some and the receiving account has a folder;
      // Account must already be an EmailAccount at this point.
      if (email.Attachments.Count <= 0 || this.AccountEmail.DirAttach == null)
        return;
      string attachRoot = this.AccountEmail.DirAttach.FullName;
      string senderDir = Path.Combine(attachRoot, email.From.Address);
      // Saving is skipped when the sender address would resolve outside the attachment root.
      if (!IsInsideFolder(attachRoot, senderDir))
        return;
      DirectoryInfo directoryInfo = new DirectoryInfo(senderDir);
      if (!directoryInfo.Exists)
        directoryInfo.Create();
      foreach (AE.Net.Mail.Attachment attachment in email.Attachments)
      {
        string filename = Path.Combine(directoryInfo.FullName, attachment.Filename);
        // Each attachment filename gets the same check against the sender folder.
        if (!IsInsideFolder(directoryInfo.FullName, filename))
          continue;
        attachment.Save(filename);
      }
    }

    /// <summary>
    /// Adding a separator to the normalised root stops a sibling folder from matching by prefix.
    /// Root C:\att becomes C:\att\, so C:\attic\x fails and C:\att\x passes. Case is ignored.
    /// </summary>
    private static bool IsInsideFolder(string baseDir, string path)
    {
      string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    public EmailPost()
      : base()
    {
    }
  }
}
