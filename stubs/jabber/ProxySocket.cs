// Stand-in for the bedrock library's proxied connect (namespace bedrock.io): opens a TCP
// connection to a host directly, or through a SOCKS5 or an HTTP CONNECT proxy.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using jabber.connection;

namespace bedrock.io
{
	internal class ProxySocket
	{
		public static TcpClient Connect(string host, int port, ProxyType proxy, string proxyHost, int proxyPort, string user, string password)
		{
			if (proxy == ProxyType.None)
				return new TcpClient(host, port);
			TcpClient tcp = new TcpClient(proxyHost, proxyPort);
			NetworkStream s = tcp.GetStream();
			if (proxy == ProxyType.HTTP)
			{
				string auth = user == null || user.Length == 0 ? "" :
					"Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password)) + "\r\n";
				Send(s, Encoding.ASCII.GetBytes("CONNECT " + host + ":" + port + " HTTP/1.0\r\n" + auth + "\r\n"));
				string reply = "";
				while (!reply.EndsWith("\r\n\r\n"))
				{
					int b = s.ReadByte();
					if (b < 0)
						break;
					reply += (char)b;
				}
				if (!reply.StartsWith("HTTP/1.0 200") && !reply.StartsWith("HTTP/1.1 200"))
					throw Refused(reply);
				return tcp;
			}
			// SOCKS5 (RFC 1928), with user name and password (RFC 1929) when given.
			bool login = user != null && user.Length > 0;
			Send(s, new byte[] { 5, 1, (byte)(login ? 2 : 0) });
			byte[] choice = Read(s, 2);
			if (choice[1] == 2)
			{
				byte[] u = Encoding.ASCII.GetBytes(user), p = Encoding.ASCII.GetBytes(password);
				MemoryStream m = new MemoryStream();
				m.WriteByte(1); m.WriteByte((byte)u.Length); m.Write(u, 0, u.Length);
				m.WriteByte((byte)p.Length); m.Write(p, 0, p.Length);
				Send(s, m.ToArray());
				if (Read(s, 2)[1] != 0)
					throw Refused("SOCKS5 login refused");
			}
			else if (choice[1] != 0)
				throw Refused("SOCKS5 method refused");
			byte[] h = Encoding.ASCII.GetBytes(host);
			MemoryStream req = new MemoryStream();
			req.Write(new byte[] { 5, 1, 0, 3, (byte)h.Length }, 0, 5);
			req.Write(h, 0, h.Length);
			req.WriteByte((byte)(port >> 8)); req.WriteByte((byte)port);
			Send(s, req.ToArray());
			byte[] head = Read(s, 4);
			if (head[1] != 0)
				throw Refused("SOCKS5 connect refused: " + head[1]);
			Read(s, head[3] == 1 ? 6 : head[3] == 4 ? 18 : Read(s, 1)[0] + 2);
			return tcp;
		}

		static void Send(NetworkStream s, byte[] b) { s.Write(b, 0, b.Length); }

		static byte[] Read(NetworkStream s, int n)
		{
			byte[] b = new byte[n];
			for (int got = 0; got < n; )
			{
				int r = s.Read(b, got, n - got);
				if (r <= 0)
					throw new EndOfStreamException();
				got += r;
			}
			return b;
		}

		static IOException Refused(string why)
		{
			return new IOException("proxy: " + why);
		}
	}
}
