using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace TalraNia.Social
{
  public class SyndicationFeedXmlReader : XmlTextReader
  {
    private readonly string[] Rss20DateTimeHints = new string[1]
    {
      "pubDate"
    };
    private bool isRss2DateTime;

    public SyndicationFeedXmlReader(Stream stream)
      : base(stream)
    {
    }

    public override bool IsStartElement(string localname, string ns)
    {
      this.isRss2DateTime = false;
      if (Enumerable.Contains<string>((IEnumerable<string>) this.Rss20DateTimeHints, localname))
        this.isRss2DateTime = true;
      return base.IsStartElement(localname, ns);
    }

    public override string ReadString()
    {
      string s = base.ReadString();
      if (this.isRss2DateTime)
      {
        DateTime result;
        if (!DateTime.TryParse(s, out result) && !DateTime.TryParseExact(s, "dd MMM yyyy HH:mm:ss zzz", (IFormatProvider) CultureInfo.CreateSpecificCulture("it-IT"), DateTimeStyles.None, out result) && !DateTime.TryParseExact(s, "dd MMM yyyy HH:mm:ss zzz", (IFormatProvider) CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out result))
          result = DateTime.Now;
        s = result.ToString("dd MMM yyyy HH:mm:ss ", (IFormatProvider) DateTimeFormatInfo.InvariantInfo) + result.ToString("zzz", (IFormatProvider) DateTimeFormatInfo.InvariantInfo).Replace(":", string.Empty);
      }
      return s;
    }
  }
}
