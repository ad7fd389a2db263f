/*
 * Runs an HttpServer and HttpClients in one process to check a download, an upload, an empty
 * upload and a download relayed through the gateway. The server and clients are created on the UI
 * thread. Completion events land in synchronized lists whose counts only grow, so each wait looks
 * for the running total. The server is stopped in the finally block so its port is freed even when
 * a check fails.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;
using velvetia.http;
using velvetia.util;

namespace velvetia.tests
{
	public class HttpTests
	{
		/// <summary>One user's HttpClient fetches a file from another's HttpServer and puts one there.</summary>
		[Fact]
		public void TheServerServesAGetAndAPutFromTheClient()
		{
			string root = Path.Combine(Path.GetTempPath(), "http-" + Guid.NewGuid());
			string mine = Path.Combine(Path.GetTempPath(), "mine-" + Guid.NewGuid());
			// Files under the server root sit at the same relative path as in the URL,
			// ann/Trip/ann/a.txt.
			Directory.CreateDirectory(Path.Combine(root, "ann/Trip/ann"));
			Directory.CreateDirectory(mine);
			File.WriteAllText(Path.Combine(root, "ann/Trip/ann/a.txt"), "from ann's album");
			File.WriteAllText(Path.Combine(mine, "b.txt"), "from bob");
			ArrayList served = ArrayList.Synchronized(new ArrayList());
			ArrayList fetched = ArrayList.Synchronized(new ArrayList());
			HttpServer server = Ui.Run(() =>
			{
				HttpServer s = new HttpServer(52301, root, "42");
				s.HttpServerComplete += (o, a) => served.Add(a);
				HttpClient c = new HttpClient(null);
				c.HttpClientComplete += (o, a) => fetched.Add(a);
				c.AsyncGetUrlToFile("bob", "http://localhost:52301/ann/Trip/ann/a.txt", Path.Combine(mine, "a.txt"), 0, null, null);
				// The upload targets ann/Trip/bob, a folder that does not exist yet; the later
				// read shows the server creates it.
				c.AsyncPutFileToUrl("bob", Path.Combine(mine, "b.txt"), "http://localhost:52301/ann/Trip/bob/b.txt", 0, null, null);
				return s;
			});
			try
			{
				Ui.WaitFor("both transfers", () => served.Count == 2 && fetched.Count == 2);
				Assert.Equal("from ann's album", File.ReadAllText(Path.Combine(mine, "a.txt")));
				Assert.Equal("from bob", File.ReadAllText(Path.Combine(root, "ann/Trip/bob/b.txt")));
				// Neither served transfer may have been aborted.
				foreach (ProgressArgs a in served)
					Assert.False(a.isAborted);

				// An empty file is put too.
				File.WriteAllText(Path.Combine(mine, "empty.txt"), "");
				Ui.Do(() =>
				{
					HttpClient c = new HttpClient(null);
					c.HttpClientComplete += (o, a) => fetched.Add(a);
					c.AsyncPutFileToUrl("bob", Path.Combine(mine, "empty.txt"), "http://localhost:52301/ann/Trip/bob/empty.txt", 0, null, null);
				});
				// Counts of three on both sides mean the empty upload has finished at each end.
				Ui.WaitFor("the empty file", () => fetched.Count == 3 && served.Count == 3);
				Assert.False(((ProgressArgs)fetched[2]).isAborted);
				Assert.Equal("", File.ReadAllText(Path.Combine(root, "ann/Trip/bob/empty.txt")));

				// Through the gateway: the request waits there until the server, asked by the etag,
				// connects out to it.
				string etag = Guid.NewGuid().ToString();
				Ui.Do(() =>
				{
					HttpClient c = new HttpClient(null);
					c.HttpClientComplete += (o, a) => fetched.Add(a);
					c.AsyncGetUrlToFile("bob", "http://" + IO.GatewayAddress + ":9999/ann/Trip/ann/a.txt", Path.Combine(mine, "relayed.txt"), 0, etag, null);
					// The client is started first, and then the server is called with the same
					// etag, which pairs the waiting request with the server's outgoing connection.
					server.AcceptSocket(IO.GatewayAddress, 9999, etag);
				});
				Ui.WaitFor("the relayed transfer", () => fetched.Count == 4 && served.Count == 4);
				Assert.Equal("from ann's album", File.ReadAllText(Path.Combine(mine, "relayed.txt")));
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
