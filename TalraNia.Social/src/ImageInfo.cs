/*
 * Builds an image description from a dynamic object, reading its width, height and optional source
 * members by name.
 */
using System;

namespace TalraNia.Social
{
    public struct ImageInfo
    {
        public long Width;
        public long Height;
        public Uri Source;

        public static ImageInfo CreateFromData(dynamic data)
        {
            ImageInfo img = new ImageInfo();
           img.Width = data.width;
           img.Height = data.height;
           // A blank source leaves Source null.
           if (!string.IsNullOrWhiteSpace(data.source))
           {
               img.Source = new Uri(data.source);
           }
           return img;
        }
    }
}
