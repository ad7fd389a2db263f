// Stand-in for VelveTia's web services at www.snapshare.example and www.velvetia.example (the
// address and firewall check with the latest version, and the Welcome album) and for its relay
// gateway, which joins an "ACCEPT <guid>" connection to the request whose ETag carries that guid.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace velvetia.service
{
	public class WebService
	{
		string mWelcomeDir;
		string mLatestVersion;
		Hashtable mWaiting = new Hashtable();

		public WebService(string welcomeDir, string latestVersion)
		{
			mWelcomeDir = welcomeDir;
			mLatestVersion = latestVersion;
		}

		public void Start(int httpPort, int gatewayPort)
		{
			Listen(httpPort, new Handler(ServeHttp));
			Listen(gatewayPort, new Handler(ServeGateway));
		}

		delegate void Handler(TcpClient tcp);

		static void Listen(int port, Handler handler)
		{
			TcpListener listener = new TcpListener(IPAddress.Any, port);
			listener.Start();
			Program.Run(delegate()
			{
				while (true)
				{
					TcpClient tcp = listener.AcceptTcpClient();
					Program.Run(delegate()
					{
						try { handler(tcp); }
						catch (Exception ex) { Console.Error.WriteLine("http: " + ex.Message); tcp.Close(); }
					});
				}
			});
		}

		/// <summary>The bytes up to and including the blank line that ends a header.</summary>
		static byte[] ReadHeader(Stream s)
		{
			MemoryStream m = new MemoryStream();
			int b, crlf = 0;
			while (crlf < 4 && (b = s.ReadByte()) >= 0)
			{
				m.WriteByte((byte)b);
				crlf = (b == '\r' || b == '\n') ? crlf + 1 : 0;
			}
			return m.ToArray();
		}

		void ServeHttp(TcpClient tcp)
		{
			NetworkStream s = tcp.GetStream();
			string header = Encoding.ASCII.GetString(ReadHeader(s));
			string[] request = header.Split(' ');
			string path = request.Length > 1 ? request[1] : "";
			string welcome = "/VelveTia/Welcome/";
			string picture = Path.Combine(mWelcomeDir, Path.GetFileName(Uri.UnescapeDataString(path)));
			if (path.StartsWith("/services/ipxp.php"))
			{
				string caller = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString();
				int q = path.IndexOf("sid=");
				string sid = q < 0 ? "" : path.Substring(q + 4);
				Reply(s, "200 OK", "text/plain", Encoding.ASCII.GetBytes(caller + " " + (CallsBack(caller, sid) ? "open" : "firewalled") + " " + mLatestVersion + "\n"), 0);
			}
			else if (path == welcome + "Files.xml")
			{
				StringBuilder xml = new StringBuilder("<files xmlns=\"velvetia:files\">");
				foreach (string file in Directory.GetFiles(mWelcomeDir, "*.jpg"))
				{
					FileInfo fi = new FileInfo(file);
					xml.Append("<file owner=\"VelveTia\" name=\"" + fi.Name + "\" size=\"" + fi.Length + "\" lastmod=\"" + fi.LastWriteTimeUtc.ToString("u") + "\"/>");
				}
				xml.Append("</files>");
				Reply(s, "200 OK", "text/xml", Encoding.UTF8.GetBytes(xml.ToString()), 0);
			}
			else if (path.StartsWith(welcome + "VelveTia/") && File.Exists(picture))
			{
				byte[] body = File.ReadAllBytes(picture);
				int from = 0;
				// Only a header spelt exactly "Range: bytes=" is read and only its start offset is
				// used, so the reply always runs to the end of the file, whereas HTTP treats
				// header names without regard to case and honours an end offset.
				int r = header.IndexOf("Range: bytes=");
				if (r >= 0)
					from = int.Parse(header.Substring(r + 13, header.IndexOf('-', r + 13) - r - 13));
				Reply(s, from > 0 ? "206 Partial Content" : "200 OK", "image/jpeg", body, from);
			}
			else
				Reply(s, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("not found\n"), 0);
			tcp.Close();
		}

		/// <summary>Whether the caller's own server answers /NAT within 5 seconds.</summary>
		static bool CallsBack(string caller, string sid)
		{
			try
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://" + caller + ":52225/NAT?sid=" + sid);
				req.Timeout = 5000;
				req.Proxy = null;
				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
					return resp.StatusCode == HttpStatusCode.OK;
			}
			catch (Exception)
			{
				return false;
			}
		}

		static void Reply(Stream s, string status, string type, byte[] body, int from)
		{
			string header = "HTTP/1.0 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + (body.Length - from) + "\r\n";
			if (from > 0)
				header += "Content-Range: bytes " + from + "-" + (body.Length - 1) + "/" + body.Length + "\r\n";
			byte[] h = Encoding.ASCII.GetBytes(header + "Connection: close\r\n\r\n");
			s.Write(h, 0, h.Length);
			s.Write(body, from, body.Length - from);
		}

		/// <summary>
		/// An "ACCEPT guid" connection waits; a request carrying ETag: "guid" is joined to it, its
		/// header passed on, then bytes flow both ways until either side closes.
		/// </summary>
		void ServeGateway(TcpClient tcp)
		{
			NetworkStream s = tcp.GetStream();
			byte[] header = ReadHeader(s);
			string text = Encoding.ASCII.GetString(header);
			if (text.StartsWith("ACCEPT "))
			{
				lock (mWaiting)
				{
					mWaiting[text.Split(' ')[1]] = tcp;
					Monitor.PulseAll(mWaiting);
				}
				return;
			}
			int e = text.IndexOf("ETag: \"");
			string guid = e < 0 ? "" : text.Substring(e + 7, text.IndexOf('"', e + 7) - e - 7);
			TcpClient master = null;
			lock (mWaiting)
			{
				DateTime until = DateTime.Now.AddSeconds(30);
				while ((master = (TcpClient)mWaiting[guid]) == null && DateTime.Now < until)
					Monitor.Wait(mWaiting, 1000);
				mWaiting.Remove(guid);
			}
			if (master == null)
			{
				Reply(s, "504 Gateway Timeout", "text/plain", new byte[0], 0);
				tcp.Close();
				return;
			}
			NetworkStream m = master.GetStream();
			m.Write(header, 0, header.Length);
			Program.Run(delegate() { Pump(m, s, tcp); });
			Pump(s, m, master);
		}

		static void Pump(Stream from, Stream to, TcpClient toClient)
		{
			byte[] buf = new byte[8192];
			try
			{
				int n;
				while ((n = from.Read(buf, 0, buf.Length)) > 0)
					to.Write(buf, 0, n);
			}
			catch (Exception)
			{
			}
			toClient.Close();
		}
	}
}
