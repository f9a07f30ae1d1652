/*
 * Builds posts from plain values. The sender is a freshly made AccountDebug, the media is always
 * marked as an image, and the post type is recalculated at the end.
 */
using TalraNia.Social;
using System;

namespace TalraNia.Social
{
  public class PostDebug : Post
  {
    public PostDebug()
      : base()
    {
    }

    public PostDebug(string fromName, Uri displayAvatar, string displayTitle, string displayCreation, string displayMessage, Uri displayImage)
      : this()
    {
      this.From = new AccountDebug()
      {
        DisplayName = fromName,
        DisplayUriPicture = displayAvatar
      };
      this.DisplayTitle = displayTitle;
      this.DisplayMessage = displayMessage;
      this.DisplayMedia = displayImage;
      this.MediaType = Post.MEDIA_TYPE.IMAGE;
      // Called last, once every display field has been filled.
      this.CalculatePostType();
    }
  }
}
