/*
 * Represents a Twitter user as an account and reads its home timeline through the TwitterService
 * held by its TweetterServer. LoadPosts fetches the whole timeline on first use and afterwards
 * only statuses after the newest one seen. Post objects are shared through TweetterPost.Collector.
 */
using TalraNia;
using System;
using System.Collections.Generic;
using TweetSharp;

namespace TalraNia.Social
{
  public class TweetterAccount : Account
  {
    private DateTime LastPostCreation = DateTime.MinValue;
    /// <summary>
    /// Id of the status with the latest CreatedDate seen so far; 0 means nothing has been loaded
    /// yet.
    /// </summary>
    private long LastPostId;
    public static Collector<TweetterAccount> Collector = new Collector<TweetterAccount>();

    public TweetterServer ServerTweetter
    {
      get
      {
        return this.Server as TweetterServer;
      }
      set
      {
        this.Server = value;
      }
    }

    public TweetterAccount()
      : base()
    {
    }

    ~TweetterAccount()
    {
      Collector.Remove(this);
    }

    public override void LoadInfo()
    {
      base.LoadInfo();
      // The server's Service must already be authenticated through TweetterServer's login steps.
      this.SetData(this.ServerTweetter.Service.GetUserProfileFor(this.Id));
    }

    internal void SetData(TwitterUser author)
    {
      this.Id = author.ScreenName;
      this.DisplayName = author.Name;
      this.DisplayUriPicture = new Uri(author.ProfileImageUrl);
    }

    public override void LoadPosts(out Post[] nPost, out Post[] cPost, out Post[] dPost)
    {
      if (!this.IsLoaded)
        this.LoadInfo();
      IEnumerable<TwitterStatus> twitterStatuses;
      if (this.LastPostId == 0L)
      {
        twitterStatuses = this.ServerTweetter.Service.ListTweetsOnHomeTimeline();
      }
      else
      {
        twitterStatuses = this.ServerTweetter.Service.ListTweetsOnHomeTimelineSince(this.LastPostId);
      }
      List<Post> newPosts = new List<Post>();
      foreach (TwitterStatus twitterStatus in twitterStatuses)
      {
        // Because the marker starts at MinValue, the first status always sets it; later statuses
        // replace it only when they were created later.
        if (this.LastPostCreation < twitterStatus.CreatedDate)
        {
          this.LastPostId = twitterStatus.Id;
          this.LastPostCreation = twitterStatus.CreatedDate;
        }
        TweetterPost tweetterPost;
        // A post is populated only when GetOrCreate returns true.
        if (TweetterPost.Collector.GetOrCreate(twitterStatus.Id.ToString(), out tweetterPost))
          tweetterPost.SetData(twitterStatus);
        if (this.AddPost(tweetterPost) == null)
          newPosts.Add(tweetterPost);
      }
      // Changed and deleted results are always null.
      cPost = dPost = null;
      nPost = newPosts.ToArray();
    }
  }
}
