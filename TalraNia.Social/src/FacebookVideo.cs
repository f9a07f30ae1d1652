/*
 * Fills a video's source, duration and preview from a dynamic data object, skipping absent fields.
 */
using System;
using System.Dynamic;

namespace TalraNia.Social
{
    public class FacebookVideo : FacebookMedia
    {
        public TimeSpan Duration { get; set; }
        public Uri Preview { get; set; }

        public override void SetData(dynamic data)
        {
            if (data.source != null)
                this.Source = new Uri(data.source);


            TimeSpan timeSpan = new TimeSpan();
            // Prefixing "00:" makes minute:second text parse as hours:minutes:seconds, so "3:25"
            // becomes 3 minutes 25 seconds rather than 3 hours 25 minutes.
            if (data.properties != null && TimeSpan.TryParse("00:" + data.properties[0].text, out timeSpan) == true)
            {
                this.Duration = timeSpan;
                this.IsDisponible = false;
            }


            if(String.IsNullOrWhiteSpace(data.picture) == false)
                this.Preview = new Uri(data.picture);

            // Set even when every field was missing.
            this.IsComplete = true;
        }
    }
}
