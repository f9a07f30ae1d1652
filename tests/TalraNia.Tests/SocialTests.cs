/*
 * Exercises the social accounts (RSS, POP3, IMAP, Facebook and Twitter) against real local
 * endpoints: a throwaway loopback HTTP server stands in for feeds and web APIs, and a local mail
 * server answers the mail tests. Each test calls LoadPosts, whose three out arrays hold, by these
 * assertions, the new, changed and deleted posts since the previous call. Repeating the call shows
 * how an account remembers what it has already delivered. The polling tests drive AccountPolling's
 * timer and hand its results back through a BlockingCollection with a timeout. The Facebook and
 * Twitter tests point static API base URLs at the local server before building their clients.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using TalraNia.Social;
using Xunit;

namespace TalraNia.Tests
{
	/// <summary>An HTTP server on a free loopback port: answers each path from Pages (404 if missing) and logs every request.</summary>
	sealed class LocalHttp : IDisposable
	{
		/// <summary>
		/// Responses keyed by absolute path without the query string; tests may swap a page between
		/// loads to simulate a changed feed.
		/// </summary>
		public readonly ConcurrentDictionary<string, string> Pages = new ConcurrentDictionary<string, string>();
		/// <summary>
		/// One entry per request: method, path with query, Authorization header and body,
		/// space-separated, so tests can match on a trailing space to pin where the query ends.
		/// </summary>
		public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
		public readonly string Url;
		private readonly HttpListener listener = new HttpListener();

		public LocalHttp()
		{
			// Binding port 0 makes the OS pick a free port; the probe is stopped so HttpListener
			// can take that port for its prefix.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Url);
			listener.Start();
			// A background thread serves requests one at a time, so it cannot keep the test
			// process alive.
			new Thread(() =>
			{
				HttpListenerContext c;
				// The loop ends when Next returns null, which happens once Dispose closes the
				// listener and GetContext throws.
				while ((c = Next()) != null)
				{
					string page;
					// The request is logged before the response is sent, so it is already in
					// Requests when the client's call returns.
					Requests.Enqueue(c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + " " + c.Request.Headers["Authorization"]
						+ " " + new StreamReader(c.Request.InputStream).ReadToEnd());
					c.Response.StatusCode = Pages.TryGetValue(c.Request.Url.AbsolutePath, out page) ? 200 : 404;
					// A missing page leaves page null, so a 404 is sent with an empty body.
					var bytes = Encoding.UTF8.GetBytes(page ?? "");
					c.Response.OutputStream.Write(bytes, 0, bytes.Length);
					c.Response.Close();
				}
			}) { IsBackground = true }.Start();
		}

		private HttpListenerContext Next()
		{
			try { return listener.GetContext(); } catch { return null; }
		}

		public void Dispose()
		{
			listener.Close();
		}
	}

	public class SocialTests
	{
		/// <summary>
		/// One RSS item with placeholders for guid, title and description; its category becomes the
		/// author and its +0100 time is checked against UTC.
		/// </summary>
		private const string Item = "<item><guid>{0}</guid><title>{1}</title><category>News</category>"
			+ "<pubDate>Mon, 01 Jan 2024 10:00:00 +0100</pubDate><description>{2}</description></item>";

		private static string Feed(params string[] items)
		{
			return "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Local</title><link>http://127.0.0.1/</link>"
				+ "<description>feed</description>" + string.Concat(items) + "</channel></rss>";
		}

		private static RssAccount Rss(LocalHttp http)
		{
			return new RssAccount { ServerRss = new RssServer(new Uri(http.Url + "feed.xml")) };
		}

		/// <summary>
		/// Lets JSON fixtures be written with single quotes; every single quote is turned into a
		/// double quote, so fixtures cannot contain a literal apostrophe.
		/// </summary>
		private static string Q(string json)
		{
			return json.Replace('\'', '"');
		}

		[Fact]
		public void RssGivesNewPostsThenNoneThenTheChanges()
		{
			using (var http = new LocalHttp())
			{
				// The description is escaped HTML with an image tag; the image becomes the post's
				// media and is stripped from the message, leaving a double space.
				http.Pages["/feed.xml"] = Feed(string.Format(Item, "a", "First", "Hello &lt;img src=\"http://127.0.0.1/a.png\"/&gt; world"),
					string.Format(Item, "b", "Second", "Two"));
				var account = Rss(http);
				Post[] n, c, d;
				account.LoadPosts(out n, out c, out d);
				Assert.Equal(new[] { "First", "Second" }, n.Select(p => p.DisplayTitle));
				Assert.Equal("Local", account.DisplayName);
				Assert.Equal("Hello  world", n[0].DisplayMessage);
				Assert.Equal(new Uri("http://127.0.0.1/a.png"), n[0].DisplayMedia);
				Assert.Equal("News", n[0].From.DisplayName);
				// 10:00 at +0100 is 09:00 UTC, and Creation is compared in local time.
				Assert.Equal(new DateTimeOffset(2024, 1, 1, 9, 0, 0, TimeSpan.Zero).LocalDateTime, n[0].Creation);

				// The unchanged feed must yield three empty arrays, not nulls.
				account.LoadPosts(out n, out c, out d);
				Assert.Empty(n.Concat(c).Concat(d));

				// Item a changes, b disappears and c is new, so each out array gets exactly one
				// post, and Posts keeps only a and c in feed order.
				http.Pages["/feed.xml"] = Feed(string.Format(Item, "a", "First", "Changed"), string.Format(Item, "c", "Third", "Three"));
				account.LoadPosts(out n, out c, out d);
				Assert.Equal("Third", n.Single().DisplayTitle);
				Assert.Equal("Changed", c.Single().DisplayMessage);
				Assert.Equal("Second", d.Single().DisplayTitle);
				Assert.Equal(new[] { "a", "c" }, account.Posts.Select(p => p.Id));
			}
		}

		[Fact]
		public void RssReadsAnItemWithoutSummaryAndKeepsItsPostsWhileTheServerIsDown()
		{
			// No using block: the server is disposed partway through to simulate an unreachable
			// feed.
			var http = new LocalHttp();
			http.Pages["/feed.xml"] = Feed("<item><guid>x</guid><title>No summary</title></item>");
			var account = Rss(http);
			Post[] n, c, d;
			account.LoadPosts(out n, out c, out d);
			Assert.Null(n.Single().DisplayMessage);
			account.LoadPosts(out n, out c, out d);
			Assert.Empty(n.Concat(c).Concat(d));

			http.Dispose();
			account.LoadPosts(out n, out c, out d);
			// While the server is down, all three arrays are null rather than empty, and the
			// previously loaded post stays in Posts.
			Assert.True(n == null && c == null && d == null);
			Assert.Equal("No summary", account.Posts.Single().DisplayTitle);
		}

		[Fact]
		public void PollingDeliversNewPostsOnItsTimer()
		{
			using (var http = new LocalHttp())
			{
				http.Pages["/feed.xml"] = Feed(string.Format(Item, "a", "First", "One"));
				var polling = new AccountPolling { AccountTarget = Rss(http), PollingMillisec = 100 };
				var received = new BlockingCollection<Post[]>();
				// The handler runs on the polling thread, so posts are passed back through a
				// thread-safe collection.
				polling.OnReceivePosts += (account, n, c, d) => received.Add(n);
				polling.InStart = true;
				Post[] posts;
				// Each TryTake waits up to ten seconds for a 100 ms poll.
				Assert.True(received.TryTake(out posts, 10000));
				Assert.Equal("First", posts.Single().DisplayTitle);

				http.Pages["/feed.xml"] = Feed(string.Format(Item, "a", "First", "One"), string.Format(Item, "b", "Second", "Two"));
				// The second delivery carries only the added item, since a was already delivered.
				Assert.True(received.TryTake(out posts, 10000));
				// Polling is stopped before the assertion so the timer does not keep running if it
				// fails.
				polling.InStart = false;
				Assert.Equal("Second", posts.Single().DisplayTitle);
			}
		}

		// The mail tests read the Maildir that .ci/run gives user "talra" on the local dovecot (tests/TalraNia.Tests/mail).
		private static EmailAccount Mailbox(EmailServer.PROTOCOL protocol, int port, DirectoryInfo attach = null)
		{
			return new EmailAccount { Id = "talra", Password = "talra", DirAttach = attach,
				ServerEmail = new EmailServer { Hostname = "127.0.0.1", Port = port, UseSsl = false, Protocol = protocol } };
		}

		[Fact]
		public void Pop3GivesEachMessageOnce()
		{
			var account = Mailbox(EmailServer.PROTOCOL.POP3, 10110);
			Post[] n, c, d;
			account.LoadPosts(out n, out c, out d);
			// The mailbox returns "Attachment" before "Hello" over POP3; the IMAP test expects the
			// opposite order.
			Assert.Equal(new[] { "Attachment", "Hello" }, n.Select(p => p.DisplayTitle));
			Assert.Equal("Hi there.", n[1].DisplayMessage);
			Assert.Equal("sender@example.org", n[1].From.Id);
			Assert.Equal("Sender Name", n[1].From.DisplayName);
			// A second load returns no new messages, so messages already fetched are not delivered
			// again.
			account.LoadPosts(out n, out c, out d);
			Assert.Empty(n);
		}

		[Fact]
		public void ImapSavesAttachmentsUnderTheSender()
		{
			// A fresh random temp folder receives the saved attachments and is deleted at the end.
			var attach = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			var account = Mailbox(EmailServer.PROTOCOL.IMAP, 10143, attach);
			Post[] n, c, d;
			account.LoadPosts(out n, out c, out d);
			Assert.Equal(new[] { "Hello", "Attachment" }, n.Select(p => p.DisplayTitle));
			Assert.Equal("See the note.", n[1].DisplayMessage);
			// Attachments are stored in a subfolder named after the sender's address, under their
			// own file name.
			Assert.Equal("attached text\n", File.ReadAllText(Path.Combine(attach.FullName, "sender@example.org", "note.txt")));
			account.LoadPosts(out n, out c, out d);
			Assert.Empty(n);
			attach.Delete(true);
		}

		[Fact]
		public void EmailAccountSavesAndLoadsAsXml()
		{
			var saved = Mailbox(EmailServer.PROTOCOL.POP3, 995);
			saved.DisplayName = "Me";
			saved.MaxEmailGet = 7;
			saved.OnlyUnread = false;
			saved.ServerEmail.UseSsl = true;
			var xml = new StringBuilder();
			using (var writer = XmlWriter.Create(xml))
				saved.WriteXml(writer);
			var loaded = new EmailAccount();
			using (var reader = XmlReader.Create(new StringReader(xml.ToString())))
				loaded.ReadXml(reader);
			// RootFolder and FlagReadAfterRead are not set on the saved account, so their expected
			// values are the ones the defaults give after the round trip.
			Assert.Equal(new object[] { "talra", "Me", "talra", "INBOX", 7, false, true },
				new object[] { loaded.Id, loaded.DisplayName, loaded.Password, loaded.RootFolder, loaded.MaxEmailGet, loaded.OnlyUnread, loaded.FlagReadAfterRead });
			Assert.Equal(new object[] { "127.0.0.1", 995, true, EmailServer.PROTOCOL.POP3 },
				new object[] { loaded.ServerEmail.Hostname, loaded.ServerEmail.Port, loaded.ServerEmail.UseSsl, loaded.ServerEmail.Protocol });
		}

		[Fact]
		public void FacebookLogsInAndReadsFeedCommentsAndLikes()
		{
			using (var http = new LocalHttp())
			{
				// The Graph base URL is static, so every later Facebook client in the process also
				// talks to this local server.
				Facebook.FacebookClient.GraphUrl = http.Url;
				var server = new FacebookServer(new FacebookApp { Id = "42" });
				var login = server.LogInGetUri().Query;
				Assert.Contains("client_id=42", login);
				Assert.Contains("response_type=token", login);
				Assert.Contains("scope=user_about_me%2Cpublish_stream", login);
				// A page that is neither a success nor an error yields null (undecided); an error
				// query yields false; a token in the fragment yields true and stores the token
				// used by later requests.
				Assert.Null(server.LogInParseResponse(new Uri("https://www.facebook.com/login.php?next=x")));
				Assert.False(server.LogInParseResponse(new Uri("https://www.facebook.com/connect/login_success.html?error=access_denied")));
				Assert.True(server.LogInParseResponse(new Uri("https://www.facebook.com/connect/login_success.html#access_token=TOKEN&expires_in=0")));

				http.Pages["/7"] = Q("{'id':'7','name':'Ann Lee','gender':'female','timezone':2}");
				http.Pages["/7/feed"] = Q("{'data':[{'id':'7_1','type':'status','from':{'id':'7','name':'Ann Lee'},'message':'Hello',"
					+ "'created_time':'2024-01-01T10:00:00+0000','likes':{'count':1},'comments':{'count':2,'data':[{'id':'c1','message':'Hi'}]}},"
					+ "{'id':'7_2','type':'photo','object_id':'p1','picture':'http://127.0.0.1/p1_s.jpg'},{'id':'7_4','type':'photo','object_id':'p2'},"
					+ "{'id':'7_3','type':'video','message':'Clip','source':'http://www.youtube.com/v/abc?f=1'},{'id':'7_5','type':'video','message':'No source'}]}");
				// Photo details come from the root path as a batch-style array of code/body pairs;
				// one body is "false" and the other describes p1 with its full-size source, which
				// replaces the feed thumbnail as n[1]'s media.
				http.Pages["/"] = JsonConvert.SerializeObject(new[] { new { code = 200, body = "false" },
					new { code = 200, body = Q("{'id':'p1','source':'http://127.0.0.1/p1.jpg','width':720,'height':480,'images':[]}") } });
				http.Pages["/7_1/comments"] = Q("{'data':[{'id':'c1','message':'Hi'},{'id':'c2','from':{'id':'8','name':'Bob'},'message':'Yes'}]}");
				http.Pages["/7_1/likes"] = Q("{'data':[{'id':'9','name':'Cy'}]}");
				var account = new FacebookAccount { Id = "7", ServerFacebook = server };
				Post[] n, c, d;
				account.LoadPosts(out n, out c, out d);
				Assert.Equal("Ann Lee", account.DisplayName);
				Assert.Equal(2, account.Timezone);
				Assert.Equal(new[] { "7_1", "7_2", "7_4", "7_3", "7_5" }, n.Select(p => p.Id));
				Assert.Equal(new Uri("http://127.0.0.1/p1.jpg"), n[1].DisplayMedia);
				// The video's own query string is dropped and replaced by the player options; a
				// video with no source gets no media.
				Assert.Equal(new Uri("http://www.youtube.com/v/abc?autohide=1&autoplay=0"), n[3].DisplayMedia);
				Assert.Null(n[4].DisplayMedia);

				var post = (FacebookPost)n[0];
				Assert.Equal("Hello", post.DisplayTitle);
				// The feed lists two comments but embeds only one, so UpdateComments has to fetch
				// the full list from the comments path.
				account.UpdateComments(post);
				account.UpdateLikes(post);
				Assert.Equal(new[] { "Hi", "Yes" }, post.Comments.Select(x => x.Message));
				Assert.Equal("Bob", post.Comments[1].From.DisplayName);
				Assert.Equal("Cy", post.Likes.Single().DisplayName);
				// The likes request carries a limit of 100 and the token taken from the login
				// response.
				Assert.Contains(http.Requests, r => r.StartsWith("GET /7_1/likes?limit=100&access_token=TOKEN "));
			}
		}

		[Fact]
		public void TwitterLogsInAndReadsTheHomeTimeline()
		{
			using (var http = new LocalHttp())
			{
				// The API base URL is static, so every later Twitter client in the process also
				// talks to this local server.
				TweetSharp.TwitterService.ApiUrl = http.Url;
				// OAuth token endpoints answer form-encoded pairs; the request token appears in
				// the authorize URI and the access token signs later calls.
				http.Pages["/oauth/request_token"] = "oauth_token=req&oauth_token_secret=rs";
				http.Pages["/oauth/access_token"] = "oauth_token=acc&oauth_token_secret=as";
				http.Pages["/1.1/users/show.json"] = Q("{'screen_name':'ann','name':'Ann','profile_image_url':'http://127.0.0.1/ann.png'}");
				http.Pages["/1.1/statuses/home_timeline.json"] = Q("[{'id':2,'created_at':'Mon Jan 01 11:00:00 +0000 2024','text':'Look http://t.co/x',"
					+ "'user':{'screen_name':'bob','name':'Bob','profile_image_url':'http://127.0.0.1/bob.png'},'entities':{'urls':[{'url':'http://t.co/x'}]}},"
					+ "{'id':1,'created_at':'Mon Jan 01 10:00:00 +0000 2024','text':'Hi','user':{'screen_name':'ann','profile_image_url':'http://127.0.0.1/ann.png'},'entities':{'urls':[]}}]");
				var server = new TweetterServer();
				Assert.Equal(http.Url + "oauth/authorize?oauth_token=req", server.LogInGetUri().AbsoluteUri);
				Assert.True(server.LogInSetToken("1234"));
				var account = new TweetterAccount { Id = "ann", ServerTweetter = server };
				Post[] n, c, d;
				account.LoadPosts(out n, out c, out d);
				Assert.Equal("Ann", account.DisplayName);
				Assert.Equal(new[] { "Look", "Hi" }, n.Select(p => p.DisplayTitle));
				Assert.Equal("Bob", n[0].From.DisplayName);
				// The timeline page still lists both tweets, yet the second load reports none new,
				// and its request carries since_id=2, the highest id already seen.
				account.LoadPosts(out n, out c, out d);
				Assert.Empty(n);
				// The verifier is sent in the OAuth header together with the request token.
				Assert.Contains(http.Requests, r => r.Contains("oauth_verifier=\"1234\"") && r.Contains("oauth_token=\"req\""));
				Assert.Contains(http.Requests, r => r.Contains("home_timeline.json?since_id=2 ") && r.Contains("oauth_token=\"acc\""));
			}
		}

		[Fact]
		public void RssReadsAnItemWithTwoImagesAnHtmlSummaryAndItsPublishTime()
		{
			using (var http = new LocalHttp())
			{
				// Two image enclosures and an HTML summary: the first enclosure becomes the media,
				// and the double-escaped ampersand decodes to a single & after the tag is removed.
				http.Pages["/feed.xml"] = Feed("<item><guid>a</guid><title>Two images</title><enclosure url=\"http://127.0.0.1/a.jpg\" type=\"image/jpeg\" length=\"1\"/>"
					+ "<enclosure url=\"http://127.0.0.1/b.jpg\" type=\"image/jpeg\" length=\"1\"/></item>", string.Format(Item, "b", "Html", "One&lt;br&gt; two &amp;amp; three"));
				Post[] n, c, d;
				Rss(http).LoadPosts(out n, out c, out d);
				Assert.Equal(new Uri("http://127.0.0.1/a.jpg"), n[0].DisplayMedia);
				Assert.Equal("One two & three", n[1].DisplayMessage);
			}
			// SyndicationFeedXmlReader is read on its own to check that an RSS pubDate comes back
			// as text DateTimeOffset.Parse accepts, keeping its offset.
			using (var reader = new SyndicationFeedXmlReader(new MemoryStream(Encoding.UTF8.GetBytes("<pubDate>Mon, 01 Jan 2024 10:00:00 +0100</pubDate>"))))
			{
				Assert.True(reader.IsStartElement("pubDate", ""));
				Assert.Equal(new DateTimeOffset(2024, 1, 1, 9, 0, 0, TimeSpan.Zero), DateTimeOffset.Parse(reader.ReadString(), CultureInfo.InvariantCulture));
			}
		}

		[Fact]
		public void PollingGoesOnAfterALoadFails()
		{
			using (var http = new LocalHttp())
			{
				// Only a request token is served, so the account has no access token and its
				// timeline path is 404 at first.
				TweetSharp.TwitterService.ApiUrl = http.Url;
				http.Pages["/oauth/request_token"] = "oauth_token=req&oauth_token_secret=rs";
				var server = new TweetterServer();
				server.LogInGetUri();
				var polling = new AccountPolling { AccountTarget = new TweetterAccount { Id = "dan", ServerTweetter = server }, PollingMillisec = 100 };
				var received = new BlockingCollection<Post[]>();
				polling.OnReceivePosts += (account, n, c, d) => received.Add(n);
				// Starting the polling runs the first load inside the setter, so its WebException
				// surfaces there, yet the timer must keep going.
				Assert.Throws<WebException>(() => polling.InStart = true);

				http.Pages["/1.1/statuses/home_timeline.json"] = Q("[{'id':5,'created_at':'Mon Jan 01 10:00:00 +0000 2024','text':'Back',"
					+ "'user':{'screen_name':'dan','profile_image_url':'http://127.0.0.1/dan.png'},'entities':{'urls':[]}}]");
				Post[] posts;
				// Once the timeline page exists, a later poll succeeds and delivers the tweet.
				Assert.True(received.TryTake(out posts, 10000));
				polling.InStart = false;
				Assert.Equal("Back", posts.Single().DisplayTitle);
			}
		}

		[Fact]
		public void TwitterRefusesAWrongVerifierAndKeepsItsCachedAuthors()
		{
			using (var http = new LocalHttp())
			{
				TweetSharp.TwitterService.ApiUrl = http.Url;
				http.Pages["/oauth/request_token"] = "oauth_token=req&oauth_token_secret=rs";
				var server = new TweetterServer();
				server.LogInGetUri();
				// With no access_token page the server answers 404, and an explicit oauth_problem
				// reply is refused too.
				Assert.False(server.LogInSetToken("0000"));
				http.Pages["/oauth/access_token"] = "oauth_problem=verifier_invalid";
				Assert.False(server.LogInSetToken("0000"));
			}

			TweetterAccount cached;
			// GetOrCreate caches the account for "eve"; a second account with the same id is then
			// built and left unreferenced.
			TweetterAccount.Collector.GetOrCreate("eve", out cached);
			OpenAndDropAccount("eve");
			// Forcing a collection checks that dropping the temporary account does not evict the
			// instance held in the cache.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Same(cached, TweetterAccount.Collector.Get("eve"));
		}

		/// <summary>
		/// NoInlining keeps the temporary account inside its own frame, so nothing in the caller
		/// holds a reference to it during the collection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void OpenAndDropAccount(string id)
		{
			new TweetterAccount { Id = id };
		}
	}
}
