// Stand-in for the TweetSharp library, which no package registry serves: only the members that
// TalraNia.Social calls (TweetterServer, TweetterAccount, TweetterPost), written from those callers.
// A small Twitter API client: OAuth 1.0a (HMAC-SHA1) signed requests over HTTP to ApiUrl (setting
// "TweetSharp.ApiUrl", Twitter's API by default), JSON replies read with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace TweetSharp
{
	public class TwitterService
	{
		public static string ApiUrl = ConfigurationManager.AppSettings["TweetSharp.ApiUrl"] ?? "https://api.twitter.com/";

		private readonly string consumerKey, consumerSecret;
		private string token, tokenSecret;

		public TwitterService(string consumerKey, string consumerSecret)
		{
			this.consumerKey = consumerKey;
			this.consumerSecret = consumerSecret;
		}

		public OAuthRequestToken GetRequestToken()
		{
			var reply = HttpUtility.ParseQueryString(Send("POST", "oauth/request_token", null, null, "oauth_callback", "oob"));
			return new OAuthRequestToken { Token = reply["oauth_token"], TokenSecret = reply["oauth_token_secret"] };
		}

		public Uri GetAuthorizationUri(OAuthRequestToken requestToken)
		{
			return new Uri(Url("oauth/authorize") + "?oauth_token=" + Uri.EscapeDataString(requestToken.Token));
		}

		public OAuthAccessToken GetAccessToken(OAuthRequestToken requestToken, string verifier)
		{
			var reply = HttpUtility.ParseQueryString(Send("POST", "oauth/access_token", requestToken.Token, requestToken.TokenSecret, "oauth_verifier", verifier));
			return new OAuthAccessToken { Token = reply["oauth_token"], TokenSecret = reply["oauth_token_secret"] };
		}

		public void AuthenticateWith(string token, string tokenSecret)
		{
			this.token = token;
			this.tokenSecret = tokenSecret;
		}

		public TwitterUser GetUserProfileFor(string screenName)
		{
			return JsonConvert.DeserializeObject<TwitterUser>(Send("GET", "1.1/users/show.json", token, tokenSecret, "screen_name", screenName));
		}

		public IEnumerable<TwitterStatus> ListTweetsOnHomeTimeline()
		{
			return JsonConvert.DeserializeObject<List<TwitterStatus>>(Send("GET", "1.1/statuses/home_timeline.json", token, tokenSecret));
		}

		public IEnumerable<TwitterStatus> ListTweetsOnHomeTimelineSince(long sinceId)
		{
			return JsonConvert.DeserializeObject<List<TwitterStatus>>(Send("GET", "1.1/statuses/home_timeline.json", token, tokenSecret, "since_id", sinceId.ToString()));
		}

		private static string Url(string path)
		{
			return ApiUrl.TrimEnd('/') + "/" + path;
		}

		private static string Escape(string s)
		{
			return Uri.EscapeDataString(s);
		}

		/// <summary>args: name, value pairs; oauth_* ones go in the signed Authorization header, the others in the query.</summary>
		private string Send(string method, string path, string token, string secret, params string[] args)
		{
			var pairs = Enumerable.Range(0, args.Length / 2).Select(i => new KeyValuePair<string, string>(args[2 * i], args[2 * i + 1])).ToList();
			var oauth = pairs.Where(p => p.Key.StartsWith("oauth_")).ToDictionary(p => p.Key, p => p.Value);
			var query = pairs.Where(p => !p.Key.StartsWith("oauth_")).ToList();
			oauth["oauth_consumer_key"] = consumerKey;
			oauth["oauth_nonce"] = Guid.NewGuid().ToString("N");
			oauth["oauth_signature_method"] = "HMAC-SHA1";
			oauth["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
			oauth["oauth_version"] = "1.0";
			if (token != null)
				oauth["oauth_token"] = token;
			var signed = string.Join("&", oauth.Concat(query).Select(p => Escape(p.Key) + "=" + Escape(p.Value)).OrderBy(p => p, StringComparer.Ordinal));
			using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Escape(consumerSecret) + "&" + Escape(secret ?? ""))))
				oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(method + "&" + Escape(Url(path)) + "&" + Escape(signed))));
			var url = Url(path) + (query.Count > 0 ? "?" + string.Join("&", query.Select(p => Escape(p.Key) + "=" + Escape(p.Value))) : "");
			using (var web = new WebClient { Encoding = Encoding.UTF8 })
			{
				web.Headers[HttpRequestHeader.Authorization] = "OAuth " + string.Join(", ", oauth.Select(p => Escape(p.Key) + "=\"" + Escape(p.Value) + "\""));
				// A failed request throws WebException from WebClient here, whereas TweetSharp
				// returns null and keeps the reply in the service's Response property.
				return method == "POST" ? web.UploadString(url, "") : web.DownloadString(url);
			}
		}
	}

	public class OAuthRequestToken
	{
		/// <summary>
		/// These are internal fields in this stub, so callers can only hand the token back to the
		/// service; TweetSharp exposes Token and TokenSecret as public properties.
		/// </summary>
		internal string Token, TokenSecret;
	}

	public class OAuthAccessToken
	{
		public string Token, TokenSecret;
	}

	public class TwitterUser
	{
		[JsonProperty("screen_name")] public string ScreenName;
		[JsonProperty("name")] public string Name;
		[JsonProperty("profile_image_url")] public string ProfileImageUrl;
	}

	public class TwitterStatus
	{
		[JsonProperty("id")] public long Id;
		[JsonProperty("text")] public string Text;
		[JsonProperty("user")] public TwitterUser Author;
		[JsonProperty("entities")] public TwitterEntities Entities = new TwitterEntities();
		public DateTime CreatedDate;

		// Twitter's form, e.g. "Wed Aug 27 13:08:45 +0000 2008".
		[JsonProperty("created_at")]
		private string CreatedAt
		{
			set { CreatedDate = DateTime.ParseExact(value, "ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture); }
		}
	}

	public class TwitterEntities
	{
		[JsonProperty("urls")] public List<TwitterUrl> Urls = new List<TwitterUrl>();
	}

	public class TwitterUrl
	{
		/// <summary>The address as it stands in the text.</summary>
		[JsonProperty("url")] public string Value;
	}
}
