/*
 * Represents a tweet as a post, with author accounts shared through TweetterAccount.Collector and
 * posts kept in their own static collector.
 */
using System;
using TweetSharp;

namespace TalraNia.Social
{
  public class TweetterPost : Post
  {
    public static Collector<TweetterPost> Collector = new Collector<TweetterPost>();

    public TweetterPost()
      : base()
    {
    }

    public void SetData(TwitterStatus data)
    {
      this.Id = data.Id.ToString();
      TweetterAccount tweetterAccount;
      if (TweetterAccount.Collector.GetOrCreate(data.Author.ScreenName, out tweetterAccount))
        tweetterAccount.SetData(data.Author as TwitterUser);
      this.From = tweetterAccount;
      this.DisplayTitle = data.Text;
      if (data.Entities.Urls.Count > 0)
      {
        string url = data.Entities.Urls[0].Value;
        // Cuts the text at the last occurrence of the first URL entity, so read this U, where U is
        // that URL, becomes read this followed by its trailing space.
        this.DisplayTitle = this.DisplayTitle.Substring(0, this.DisplayTitle.LastIndexOf(url));
      }
      this.Creation = data.CreatedDate;
    }
  }
}
