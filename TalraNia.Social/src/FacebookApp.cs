/*
 * Holds an app's Id, Name and AppSecret; all instances share one static Collector.
 */
using System.Collections.Generic;

namespace TalraNia.Social
{
    public class FacebookApp : ICollectable
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string AppSecret { get; set; }
        /// <summary>
        /// Runs at garbage collection, so removal timing is not fixed.
        /// </summary>
        ~FacebookApp() { Collector.Remove(this); }

        public static Collector<FacebookApp> Collector = new Collector<FacebookApp>();
    }
}
