/*
 * Treats a syndication feed as an account. LoadPosts downloads the feed from the attached
 * RssServer through SyndicationFeedXmlReader and takes the account name and image from the feed.
 * It compares each item with the posts already held and sorts them into new, changed and vanished
 * posts. Posts no longer in the feed are removed from the account. A static Collector is shared by
 * all instances, and each instance leaves it when finalised.
 */
using TalraNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Xml;

namespace TalraNia.Social
{
  public class RssAccount : Account
  {
    public static Collector<RssAccount> Collector = new Collector<RssAccount>();
    private Action _ChangePost;

    public RssServer ServerRss
    {
      get
      {
        return this.Server as RssServer;
      }
      set
      {
        this.Server = value;
      }
    }

    /// <summary>
    /// Lock-free add and remove. Each reads the delegate and builds the combined one, then swaps it
    /// in only if the field still holds what was read, retrying otherwise, so concurrent
    /// subscriptions are not lost.
    /// </summary>
    public event Action ChangePost
    {
      add
      {
        Action action = this._ChangePost;
        Action comparand;
        do
        {
          comparand = action;
          Action value2 = (Action) Delegate.Combine((Delegate) comparand, (Delegate) value);
          action = System.Threading.Interlocked.CompareExchange<Action>(ref this._ChangePost, value2, comparand);
        }
        while (action != comparand);
      }
      remove
      {
        Action action = this._ChangePost;
        Action comparand;
        do
        {
          comparand = action;
          Action value2 = (Action) Delegate.Remove((Delegate) comparand, (Delegate) value);
          action = System.Threading.Interlocked.CompareExchange<Action>(ref this._ChangePost, value2, comparand);
        }
        while (action != comparand);
      }
    }

    public RssAccount()
      : base()
    {
    }

    ~RssAccount()
    {
      Collector.Remove(this);
    }

    /// <summary>
    /// Example: the account holds A, B and C, and the feed brings A unchanged, B edited and D. The
    /// result is new [D], changed [B] and deleted [C]. On success each array may be empty but is
    /// never null.
    /// </summary>
    public override void LoadPosts(out Post[] nPost, out Post[] cPost, out Post[] dPost)
    {
      List<Post> newPosts = new List<Post>();
      List<Post> changedPosts = new List<Post>();
      // Starts as every held post; each post matched in the feed is taken out, leaving only the
      // ones to delete.
      List<Post> deletedPosts = this.Posts.ToList();
      try
      {
        using (WebClient webClient = new WebClient())
        {
          using (XmlReader syndicationFeedXmlReader = new SyndicationFeedXmlReader(webClient.OpenRead(this.ServerRss.Uri)))
          {
            SyndicationFeed syndicationFeed = SyndicationFeed.Load(syndicationFeedXmlReader);
            if (syndicationFeed != null)
            {
              this.SetData(syndicationFeed);
              foreach (SyndicationItem syndicationItem in syndicationFeed.Items)
              {
                RssPost rssPost = new RssPost();
                rssPost.SetData(syndicationItem);
                Post post;
                // A null result counts as a new post; otherwise the result is the post already
                // held for that item.
                if ((post = this.AddPost(rssPost)) == null)
                  newPosts.Add(rssPost);
                else
                {
                  // Uses RssPost.Equals, which also compares the raw summary. The held post is
                  // updated in place, so existing references to it stay valid.
                  if (!rssPost.Equals(post))
                  {
                    post.SetData(rssPost);
                    changedPosts.Add(post);
                  }
                  deletedPosts.Remove(post);
                }
              }
            }
          }
        }
      }
      catch (Exception)
      {
        // A failure while downloading or parsing yields three null arrays. Because removal happens
        // after this block, the held posts stay untouched.
        nPost = dPost = cPost = null;
        return;
      }
      foreach (Post post in deletedPosts)
        this.RemovePost(post.Id);
      nPost = newPosts.ToArray();
      cPost = changedPosts.ToArray();
      dPost = deletedPosts.ToArray();
    }

    /// <summary>
    /// The first category wins, then a non-blank first author; otherwise DisplayName keeps its
    /// current value.
    /// </summary>
    internal RssAccount SetData(SyndicationItem item)
    {
      if (item.Categories.Count > 0)
      {
        this.DisplayName = item.Categories[0].Name;
      }
      else if (item.Authors.Count > 0 && !string.IsNullOrWhiteSpace(item.Authors[0].Name))
      {
        this.DisplayName = item.Authors[0].Name;
      }
      return this;
    }

    internal RssAccount SetData(SyndicationFeed feed)
    {
      this.DisplayName = feed.Title.Text;
      this.DisplayUriPicture = feed.ImageUrl;
      return this;
    }
  }
}
