/*
 * Minimal account used as the sender of PostDebug posts; loading posts from it always throws
 * NotSupportedException.
 */
using TalraNia.Social;
using System;

namespace TalraNia.Social
{
  public class AccountDebug : Account
  {
    public AccountDebug()
      : base()
    {
    }

    public override void LoadPosts(out Post[] newPost, out Post[] changedPost, out Post[] deletedPost)
    {
      throw new NotSupportedException();
    }
  }
}
