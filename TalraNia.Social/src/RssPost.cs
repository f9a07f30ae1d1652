/*
 * Turns a feed item into a post. SetData(SyndicationItem) fills the id, title and date and a
 * per-item sender account. It picks an image from an image link or else from the first img tag,
 * and derives plain message text from the summary HTML. The raw summary is kept in
 * OriginalMessage, which also takes part in Equals, and RssAccount relies on that to detect edited
 * items.
 */
using TalraNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace TalraNia.Social
{
  public class RssPost : Post
  {
    public string OriginalMessage;

    public RssPost()
      : base()
    {
    }

    /// <summary>
    /// Copies the base fields, then the raw summary as well when the source is an RssPost.
    /// </summary>
    public override void SetData(Post post)
    {
      base.SetData(post);
      RssPost rssPost = post as RssPost;
      if (rssPost == null)
        return;
      this.OriginalMessage = rssPost.OriginalMessage;
    }

    internal void SetData(SyndicationItem item)
    {
      int accountId = 0;
      this.Id = item.Id;
      if (item.Title != null)
        this.DisplayTitle = item.Title.Text.Trim();
      this.Creation = item.PublishDate.DateTime;
      this.From = new RssAccount()
      {
        Id = accountId.ToString()
      }.SetData(item);
      // The first link whose media type starts with image/ becomes the media, taking precedence
      // over any img inside the summary.
      SyndicationLink syndicationLink = item.Links.FirstOrDefault(link => !string.IsNullOrWhiteSpace(link.MediaType) && link.MediaType.StartsWith("image/"));
      if (syndicationLink != null)
      {
        this.DisplayMedia = syndicationLink.Uri;
        this.MediaType = Post.MEDIA_TYPE.IMAGE;
      }
      this.OriginalMessage = item.Summary != null ? item.Summary.Text : null;
      try
      {
        XmlDocument xmlDocument = new XmlDocument();
        // Wrapping the summary in a single element lets well-formed HTML parse as XML, and
        // InnerText then drops the tags.
        string xml = string.Format("<summary>{0}</summary>", this.OriginalMessage);
        xmlDocument.LoadXml(xml);
        this.DisplayMessage = xmlDocument.InnerText;
        // The img lookup runs only when no image link was found.
        if (this.DisplayMedia != null)
          return;
        XmlNode xmlNode = xmlDocument.SelectSingleNode("//img");
        if (xmlNode == null)
          return;
        this.DisplayMedia = new Uri(xmlNode.Attributes["src"].Value);
        this.MediaType = Post.MEDIA_TYPE.IMAGE;
      }
      catch (Exception)
      {
        // Reached when the summary is not well-formed XML. Tags are stripped by regex and entities
        // decoded, so a<br>b &amp; c becomes ab & c. A DisplayMessage set before a later failure,
        // such as an img without src, is kept.
        if (this.DisplayMessage == null)
          this.DisplayMessage = WebUtility.HtmlDecode(Regex.Replace(this.OriginalMessage, "<[^>]*>", string.Empty));
      }
    }

    /// <summary>
    /// Equal only when the base comparison holds and, when the other object is an RssPost, the raw
    /// summaries also match ignoring case.
    /// </summary>
    public override bool Equals(object obj)
    {
      bool equal = base.Equals(obj);
      if (!equal)
        return false;
      RssPost rssPost = obj as RssPost;
      if (rssPost != null)
        equal = string.Equals(this.OriginalMessage, rssPost.OriginalMessage, StringComparison.InvariantCultureIgnoreCase);
      return equal;
    }

    /// <summary>
    /// Lists title, message, media and sender on separate lines, leaving out any that are blank.
    /// </summary>
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      if (!string.IsNullOrWhiteSpace(this.DisplayTitle))
        stringBuilder.Append("Title: ").AppendLine(this.DisplayTitle);
      if (!string.IsNullOrWhiteSpace(this.DisplayMessage))
        stringBuilder.Append("Message: ").AppendLine(this.DisplayMessage);
      if (this.DisplayMedia != null)
        stringBuilder.Append("Media: ").AppendLine(this.DisplayMedia.AbsoluteUri);
      if (this.From != null && !string.IsNullOrWhiteSpace(this.From.DisplayName))
        stringBuilder.Append("From: ").AppendLine(this.From.DisplayName);
      return stringBuilder.ToString();
    }
  }
}
