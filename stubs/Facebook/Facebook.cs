// Stand-in for the Facebook C# SDK, which no package registry serves: only the members that
// TalraNia.Social calls (FacebookServer, FacebookAccount, FacebookImage), written from those callers.
// It builds the login address, reads the access token from the address the login returns to, and
// sends Graph API GETs and batches over HTTP to GraphUrl (setting "Facebook.GraphUrl", Facebook's
// Graph API by default). Replies come back as dynamic JSON, read as the callers read it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook
{
	public class FacebookClient
	{
		public static string GraphUrl = ConfigurationManager.AppSettings["Facebook.GraphUrl"] ?? "https://graph.facebook.com/";

		private readonly string accessToken;

		public FacebookClient(string accessToken)
		{
			this.accessToken = accessToken;
		}

		public object Get(string path)
		{
			using (var web = new WebClient { Encoding = Encoding.UTF8 })
				return JsonObject.Parse(web.DownloadString(GraphUrl.TrimEnd('/') + "/" + path.TrimStart('/')
					+ (path.Contains("?") ? "&" : "?") + "access_token=" + Uri.EscapeDataString(accessToken)));
		}

		/// <summary>One Graph request for all; gives each answer's body in order, a bare true or false as a bool.</summary>
		public object Batch(params FacebookBatchParameter[] parameters)
		{
			var batch = new JArray(parameters.Select(p => new JObject { { "method", "GET" }, { "relative_url", p.Path } }));
			using (var web = new WebClient())
			{
				var reply = web.UploadValues(GraphUrl, new NameValueCollection {
					{ "access_token", accessToken }, { "batch", batch.ToString(Formatting.None) } });
				return JArray.Parse(Encoding.UTF8.GetString(reply))
					.Select(r => r.Type == JTokenType.Object ? JsonObject.Parse((string)r["body"]) : null).ToList();
			}
		}
	}

	public class FacebookBatchParameter
	{
		internal readonly string Path;

		public FacebookBatchParameter(string path)
		{
			Path = path;
		}
	}

	public static class FacebookOAuthClient
	{
		public static Uri GetLoginUrl(string appId, Uri redirectUri, string[] extendedPermissions, IDictionary<string, object> parameters)
		{
			var query = new Dictionary<string, object> {
				{ "client_id", appId },
				{ "redirect_uri", redirectUri ?? new Uri("https://www.facebook.com/connect/login_success.html") } };
			if (extendedPermissions != null && extendedPermissions.Length > 0)
				query["scope"] = string.Join(",", extendedPermissions);
			if (parameters != null)
				foreach (var p in parameters)
					query[p.Key] = p.Value;
			return new Uri("https://www.facebook.com/dialog/oauth?"
				+ string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value.ToString()))));
		}
	}

	public class FacebookOAuthResult
	{
		public string AccessToken { get; private set; }
		public bool IsSuccess { get { return AccessToken != null; } }

		/// <summary>False for an address that holds neither a token nor an error.</summary>
		public static bool TryParse(Uri uri, out FacebookOAuthResult result)
		{
			var values = HttpUtility.ParseQueryString(uri.Query.TrimStart('?') + "&" + uri.Fragment.TrimStart('#'));
			result = values["access_token"] != null || values["error"] != null
				? new FacebookOAuthResult { AccessToken = values["access_token"] } : null;
			return result != null;
		}
	}

	/// <summary>
	/// A JSON object read through dynamic: a missing member reads null, [n] is the n-th member's value;
	/// arrays are lists, other values plain .NET values (strings, long, double, bool).
	/// </summary>
	internal class JsonObject : DynamicObject
	{
		private readonly JObject json;

		private JsonObject(JObject json)
		{
			this.json = json;
		}

		public static object Parse(string text)
		{
			return Wrap(JToken.ReadFrom(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None }));
		}

		private static object Wrap(JToken token)
		{
			if (token is JObject o) return new JsonObject(o);
			if (token is JArray a) return a.Select(Wrap).ToList();
			return (token as JValue)?.Value;
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			result = Wrap(json[binder.Name]);
			return true;
		}

		public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
		{
			result = Wrap(indexes[0] is int i ? json.Properties().ElementAtOrDefault(i)?.Value : json[indexes[0].ToString()]);
			return true;
		}
	}
}
