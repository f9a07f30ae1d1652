/*
 * Holds a feed address whose getter appends a timestamp to the stored URI on every read.
 */
using System;

namespace TalraNia.Social
{
  public class RssServer : SocialServer
  {
    private Uri _Uri;

    public Uri Uri
    {
      get
      {
        string stamp = DateTime.Now.ToString("yyyyMMddhhmmss");
        // The stamp joins any existing query: a/feed gets ? plus the stamp, while a/feed?x=1 gets
        // & plus the stamp.
        return new Uri(string.Format("{0}{1}{2}", this._Uri.AbsoluteUri, !string.IsNullOrWhiteSpace(this._Uri.Query) ? "&" : "?", stamp));
      }
      private set
      {
        this._Uri = value;
      }
    }

    public RssServer(Uri uri)
    {
      this.Uri = uri;
    }
  }
}
