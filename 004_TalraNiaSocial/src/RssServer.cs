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
        string str = DateTime.Now.ToString("yyyyMMddhhmmss");
        return new Uri(string.Format("{0}{1}{2}", (object) this._Uri.AbsoluteUri, (object) (!string.IsNullOrWhiteSpace(this._Uri.Query) ? "&" : "?"), (object) str));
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
