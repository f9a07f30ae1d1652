/*
 * Reader passed to SyndicationFeed.Load that rewrites RSS pubDate text into one fixed layout
 * before the loader parses it. IsStartElement records whether the element being tested is pubDate.
 * ReadString reformats the text only while that flag is set.
 */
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
    private readonly string[] Rss20DateTimeHints = new string[]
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
      // The flag is reset on every test, so it only describes the most recently tested element.
      this.isRss2DateTime = false;
      if (this.Rss20DateTimeHints.Contains(localname))
        this.isRss2DateTime = true;
      return base.IsStartElement(localname, ns);
    }

    public override string ReadString()
    {
      string text = base.ReadString();
      if (this.isRss2DateTime)
      {
        DateTime result;
        // Tries general parsing first, then the same pattern in it-IT and then en-US; text that
        // none of them accepts becomes the current time.
        if (!DateTime.TryParse(text, out result) && !DateTime.TryParseExact(text, "dd MMM yyyy HH:mm:ss zzz", CultureInfo.CreateSpecificCulture("it-IT"), DateTimeStyles.None, out result) && !DateTime.TryParseExact(text, "dd MMM yyyy HH:mm:ss zzz", CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out result))
          result = DateTime.Now;
        // The output uses invariant month names and an offset without the colon, so +02:00 becomes
        // +0200.
        text = result.ToString("dd MMM yyyy HH:mm:ss ", DateTimeFormatInfo.InvariantInfo) + result.ToString("zzz", DateTimeFormatInfo.InvariantInfo).Replace(":", string.Empty);
      }
      return text;
    }
  }
}
