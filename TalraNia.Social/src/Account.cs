/*
 * Base for a social account that holds display details and a list of posts, raising
 * PropertyChanged when the name, picture or Id actually changes. A subclass supplies LoadPosts,
 * which reports new, changed and deleted posts in three arrays, and merges what it loads through
 * AddPost and RemovePost, which match posts by Id. AccountPolling calls BeginConnect when polling
 * starts, LoadPosts on each poll, and EndConnect when it stops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using TalraNia;

namespace TalraNia.Social
{
  public abstract class Account : INotifyPropertyChanged, ICollectable
  {
    public enum Gender
    {
      MALE,
      FEMALE,
      UNKNOW
    }

    public SocialServer Server { get; set; }
    public event PropertyChangedEventHandler PropertyChanged;
    private string _Id = string.Empty;
    private string _DisplayName;
    private Uri _DisplayUriPicture;

    public abstract void LoadPosts(out Post[] newPost,
      out Post[] changedPost, out Post[] deletedPost);

    protected void NotifyPropertyChanged(String info)
    { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(info)); }
    
    public virtual string DisplayName
    {
      get { return _DisplayName; }
      // Each setter raises the event only when the value differs, so assigning the current value
      // again is silent.
      set { if (value != _DisplayName) { _DisplayName = value;
          NotifyPropertyChanged("DisplayName"); } }
    }

    public virtual Uri DisplayUriPicture
    {
      get { return _DisplayUriPicture; }
      set { if (value != _DisplayUriPicture) { _DisplayUriPicture = value;
          NotifyPropertyChanged("DisplayUriPicture"); } }
    }

    public virtual string Id
    {
      get { return _Id; }
      set { if (value != _Id) { _Id = value;
          NotifyPropertyChanged("Id"); } }
    }

    public List<Post> Posts { get; private set; }

    public bool IsLoaded { get; protected set; }

    public Account()
    {
      Posts = new List<Post>();
    }
    
    public virtual void LoadInfo()
    {
      IsLoaded = true;
    }

    public virtual void BeginConnect() {}
    public virtual void EndConnect() {}

    protected Post AddPost(Post post)
    {
      // A post without an Id gets one built from its creation time to the second, its author's Id
      // or empty, and the summed hash codes of message and title; with neither text and author
      // "u1" it becomes "<time>_u1_0".
      if (String.IsNullOrWhiteSpace(post.Id))
      { var hash = 0.0;
        if (!String.IsNullOrWhiteSpace(post.DisplayMessage))
          hash = post.DisplayMessage.GetHashCode();
        if (!String.IsNullOrWhiteSpace(post.DisplayTitle))
          hash += post.DisplayTitle.GetHashCode();
        post.Id = String.Format("{0}_{1}_{2}", post.Creation.ToString("yyyyMMddHHmmss"),
          (post.From != null && !String.IsNullOrWhiteSpace(post.From.Id)) ?
          post.From.Id : "", hash); }
          
      var stored = Posts.SingleOrDefault(p => p.Id == post.Id);
      if (stored == null)
      { post.Account = this;
        Posts.Add(post); }
      // Returns the already stored post, left unchanged, or null when the given post was added and
      // took this account as owner.
      return stored;
    }

    protected Post RemovePost(String id)
    {
      var post = Posts.SingleOrDefault(p => p.Id == id);
      if (post != null) Posts.Remove(post);
      return post;
    }
  }
}
