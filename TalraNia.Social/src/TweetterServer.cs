/*
 * Handles a two-step OAuth login to Twitter. LogInGetUri creates the service and request token and
 * returns the authorisation page. LogInSetToken must follow with the verifier the user received
 * there, and on success it authenticates the Service that TweetterAccount uses.
 */
using System;
using System.Net;
using TweetSharp;

namespace TalraNia.Social
{
  public class TweetterServer : SocialServer
  {
    private OAuthRequestToken RequestToken;
    internal TwitterService Service;

    public TweetterServer()
      : base()
    {
    }

    public Uri LogInGetUri()
    {
      this.Service = new TwitterService("YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");
      this.RequestToken = this.Service.GetRequestToken();
      return this.Service.GetAuthorizationUri(this.RequestToken);
    }

    /// <summary>
    /// Returns false on a WebException or a missing token and true after authentication; it never
    /// returns null.
    /// </summary>
    public bool? LogInSetToken(string verifier)
    {
      OAuthAccessToken oauthAccessToken;
      try
      {
        oauthAccessToken = this.Service.GetAccessToken(this.RequestToken, verifier);
      }
      catch (WebException)
      {
        return false;
      }
      if (oauthAccessToken == null || oauthAccessToken.Token == null)
        return false;
      this.Service.AuthenticateWith(oauthAccessToken.Token, oauthAccessToken.TokenSecret);
      return true;
    }
  }
}
