/*
 * Polls one account on a timer and raises OnReceivePosts with the new, changed and deleted posts,
 * but only when at least one of the arrays is non-empty. Setting InStart to true connects the
 * account and loads at once; setting it to false stops the timer and disconnects the account.
 */
using System;
using System.Timers;


namespace TalraNia.Social
{
  public class AccountPolling
  {
    public Account AccountTarget;
    public double PollingMillisec = 50000;
    
    public event Action<Account, Post[], Post[], Post[]>
      OnReceivePosts;
    
    private Timer TimerPolling;
    private bool _InStart;
    public virtual bool InStart { get {
      return _InStart; } set { if (_InStart == value) return;
      _InStart = value;
      // The timer is not started here: the first load runs inside this setter, and its finally
      // block enables the timer, which starts it. PollingMillisec is read only at this point.
      if (_InStart) { TimerPolling = new Timer();
        TimerPolling.Interval = PollingMillisec;
        TimerPolling.Elapsed += TimerPolling_Elapsed;
          AccountTarget.BeginConnect();
          PollingLoadPosts(); } else {
          TimerPolling.Stop();
          TimerPolling.Elapsed -= TimerPolling_Elapsed;
          TimerPolling = null;
          AccountTarget.EndConnect(); } } }

    private void TimerPolling_Elapsed(object sender, ElapsedEventArgs e)
    {
      PollingLoadPosts();
    }

    protected virtual void PollingLoadPosts()
    {
      // Disabling the timer while a load runs keeps a slow load from overlapping the next tick.
      TimerPolling.Enabled = false;
      try
      {
        Post[] newPost, chgPost, delPost;
        AccountTarget.LoadPosts(out newPost, out chgPost, out delPost);
        if (OnReceivePosts != null)
          if ((newPost != null && newPost.Length > 0) ||
            (chgPost != null && chgPost.Length > 0) ||
            (delPost != null && delPost.Length > 0))
            OnReceivePosts(AccountTarget,
              newPost, chgPost, delPost);
      }
      finally
      {
        // A load that throws still turns the timer back on. Polling may have been switched off
        // during the load, which leaves the timer null.
        if (TimerPolling != null)
          TimerPolling.Enabled = true;
      }
    }
  }
}
