// Polls an RSS feed or a mail account with AccountPolling and prints each new post.
//   SocialPoll.exe <feed address>
//   SocialPoll.exe pop3|imap <host> <port> <user> <password> [ssl]
using System;
using TalraNia.Social;

namespace SocialPoll
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Account account;
			// One argument means an RSS feed, and five or more mean a mail account. Any protocol
			// word but pop3 gives IMAP, and SSL is on only when a sixth argument is exactly ssl.
			if (args.Length == 1)
				account = new RssAccount { ServerRss = new RssServer(new Uri(args[0])) };
			else if (args.Length >= 5)
				account = new EmailAccount { Id = args[3], Password = args[4], ServerEmail = new EmailServer {
					Protocol = args[0] == "pop3" ? EmailServer.PROTOCOL.POP3 : EmailServer.PROTOCOL.IMAP,
					Hostname = args[1], Port = int.Parse(args[2]), UseSsl = args.Length > 5 && args[5] == "ssl" } };
			else
			{
				Console.Error.WriteLine("usage: SocialPoll.exe <feed address>\n       SocialPoll.exe pop3|imap <host> <port> <user> <password> [ssl]");
				// No arguments, or two to four, print the usage and exit with code 2.
				return 2;
			}

			var polling = new AccountPolling { AccountTarget = account, PollingMillisec = 30000 };
			polling.OnReceivePosts += (from, newPosts, changed, deleted) =>
			{
				// Only new posts are printed, and changed and deleted ones are ignored. A null
				// list counts as empty.
				foreach (var post in newPosts ?? new Post[0])
					Console.WriteLine("{0:g}  {1}: {2}\n  {3}\n", post.Creation, post.From != null ? post.From.DisplayName : "", post.DisplayTitle, post.DisplayMessage);
			};
			// Polling runs from here until Enter sets InStart back to false.
			polling.InStart = true;
			Console.WriteLine("Polling every 30 s; press Enter to stop.");
			Console.ReadLine();
			polling.InStart = false;
			return 0;
		}
	}
}
