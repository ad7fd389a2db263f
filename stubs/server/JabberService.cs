// Stand-in for the VelveTia jabber server users.snapshare.example with the VelveTia parts behind
// it: registration and sign-on, presence and messages passed between signed-on users, the
// velvetia roster, time, vCards, the album requests with their pushes, iqs passed on between
// clients, and the smtp mail component, which writes each mail into the outbox folder.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using jabber;
using jabber.client;
using jabber.protocol;
using jabber.protocol.client;
using jabber.xml;

namespace velvetia.service
{
	public class JabberService
	{
		public const string Domain = "users.snapshare.example";

		Store mStore;
		string mOutbox;
		ElementDocument mDoc = new ElementDocument();
		Hashtable mSessions = new Hashtable();
		int mNext;

		public JabberService(Store store, string outbox)
		{
			mStore = store;
			mOutbox = outbox;
			Directory.CreateDirectory(outbox);
		}

		public void Start(int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Any, port);
			listener.Start();
			Program.Run(delegate()
			{
				while (true)
				{
					TcpClient tcp = listener.AcceptTcpClient();
					// A client that stops reading is dropped rather than holding up everyone else.
					tcp.SendTimeout = 5000;
					Program.Run(delegate() { Serve(new Session(tcp, NextID())); });
				}
			});
		}

		string NextID()
		{
			return Interlocked.Increment(ref mNext).ToString("x8");
		}

		public class Session
		{
			public readonly TcpClient Tcp;
			public readonly string StreamID;
			public string User, Resource;
			public Presence LastPresence;

			public Session(TcpClient tcp, string id) { Tcp = tcp; StreamID = id; }

			public string JID { get { return User + "@" + Domain + "/" + Resource; } }

			public void Send(string xml)
			{
				byte[] b = Encoding.UTF8.GetBytes(xml);
				lock (this)
				{
					try { Tcp.GetStream().Write(b, 0, b.Length); }
					catch (Exception) { Tcp.Close(); }
				}
			}
		}

		void Serve(Session s)
		{
			try
			{
				ElementStream es = new ElementStream(s.Tcp.GetStream());
				es.ReadHeader();
				s.Send("<?xml version='1.0'?><stream:stream from='" + Domain + "' id='" + s.StreamID +
					"' xmlns='jabber:client' xmlns:stream='" + ElementStream.StreamNS + "'>");
				XmlElement raw;
				while ((raw = es.ReadStanza()) != null)
					lock (this)
						Handle(s, (XmlElement)mDoc.ImportNode(raw, true));
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("jabber: " + ex.Message);
			}
			lock (this)
			{
				if (s.User != null && mSessions[s.User] == s)
				{
					mSessions.Remove(s.User);
					if (s.LastPresence != null)
					{
						Presence gone = new Presence(mDoc);
						gone.Type = PresenceType.unavailable;
						Broadcast(s, gone);
					}
				}
			}
			s.Send("</stream:stream>");
			s.Tcp.Close();
		}

		void Handle(Session s, XmlElement stanza)
		{
			if (stanza is IQ)
				HandleIQ(s, (IQ)stanza);
			else if (s.User == null)
				return;
			else if (stanza is Presence)
			{
				Presence p = (Presence)stanza;
				bool first = s.LastPresence == null;
				s.LastPresence = p.Type == PresenceType.available ? p : null;
				// Presence goes to every signed-on user, whereas a standard Jabber server sends it
				// only to contacts subscribed to the sender; a newcomer's first available presence
				// is likewise answered with the presence of everyone else who is on.
				Broadcast(s, p);
				if (first && s.LastPresence != null)
					foreach (Session other in mSessions.Values)
						if (other != s && other.LastPresence != null)
							s.Send(other.LastPresence.OuterXml);
			}
			else if (stanza is Message)
			{
				Session to = SessionOf(((Message)stanza).To);
				// A message for a user who is not signed on is dropped without a reply, whereas a
				// standard Jabber server stores it for later or returns an error.
				if (to != null)
				{
					((Message)stanza).From = s.JID;
					to.Send(stanza.OuterXml);
				}
			}
		}

		void Broadcast(Session from, Presence p)
		{
			p.From = from.JID;
			p.To = null;
			foreach (Session other in mSessions.Values)
				if (other != from)
					other.Send(p.OuterXml);
		}

		Session SessionOf(JID jid)
		{
			return jid == null || jid.User == null || jid.Server != Domain ? null : (Session)mSessions[jid.User];
		}

		void HandleIQ(Session s, IQ iq)
		{
			Element q = iq.Query;
			string ns = q == null ? "" : q.NamespaceURI;
			JID to = iq.To;
			bool toService = to == null || to.ToString() == Domain;
			XmlElement gallery = q == null ? null : q["gallery", Store.GalleryNS];
			string action = gallery == null ? "" : gallery.GetAttribute("action");

			if (ns == "jabber:iq:register" && toService)
				Register(s, iq);
			else if (ns == "jabber:iq:auth" && toService)
				Auth(s, iq);
			else if (s.User == null)
				Error(s, iq, 401, "Not Authorized", null);
			else if (to != null && to.ToString() == "smtp")
				Mail(s, iq);
			else if (ns == Store.GalleryNS && (gallery == null || Array.IndexOf(new string[] { "create", "get", "invite", "join", "leave" }, action) >= 0))
				Album(s, iq, gallery, action);
			else if (!toService && !(ns == "vcard-temp" && to.User == s.User))
			{
				Session peer = SessionOf(to);
				if (peer == null)
					Error(s, iq, 503, "Service Unavailable", null);
				else
				{
					iq.From = s.JID;
					peer.Send(iq.OuterXml);
				}
			}
			else if (ns == "velvetia:roster")
				Roster(s, iq);
			else if (ns == "jabber:iq:roster")
			{
				// Any jabber:iq:roster iq, get or set, gets an empty result after removals are
				// noted, whereas a standard Jabber server answers a get with the user's roster
				// items.
				XmlElement account = mStore.Account(s.User);
				foreach (XmlElement item in q.GetElementsByTagName("item", ns))
					if (item.GetAttribute("subscription") == "remove")
						Store.Add(account, "removed", "").SetAttribute("name", new JID(item.GetAttribute("jid")).User);
				mStore.Save();
				Result(s, iq, null);
			}
			else if (ns == "jabber:iq:time")
			{
				Element t = Query("jabber:iq:time");
				Text(t, "utc", DateTime.UtcNow.ToString("yyyyMMddTHH:mm:ss"));
				Result(s, iq, t);
			}
			else if (ns == "vcard-temp")
			{
				// Every vcard-temp iq to the service or to oneself is stored as the account's
				// names and email and answered with an empty result, whereas a standard Jabber
				// server answers a get with the stored vCard.
				XmlElement account = mStore.Account(s.User);
				account.SetAttribute("firstname", Find(q, "N/vc:GIVEN"));
				account.SetAttribute("lastname", Find(q, "N/vc:FAMILY"));
				account.SetAttribute("email", Find(q, "EMAIL/vc:USERID"));
				mStore.Save();
				Result(s, iq, null);
			}
			else
				Error(s, iq, 501, "Not Implemented", null);
		}

		static string Find(XmlElement vcard, string path)
		{
			XmlNamespaceManager ns = new XmlNamespaceManager(vcard.OwnerDocument.NameTable);
			ns.AddNamespace("vc", "vcard-temp");
			XmlNode n = vcard.SelectSingleNode("vc:" + path, ns);
			return n == null ? "" : n.InnerText;
		}

		void Register(Session s, IQ iq)
		{
			Element q = iq.Query;
			if (iq.Type == IQType.get)
			{
				Element fields = Query("jabber:iq:register");
				Text(fields, "username", "");
				Text(fields, "password", "");
				Result(s, iq, fields);
				return;
			}
			string user = Child(q, "username"), password = Child(q, "password");
			if (user.Length == 0)
				Error(s, iq, 406, "Not Acceptable", q);
			else if (mStore.Account(user) != null)
				Error(s, iq, 409, "Username already registered", q);
			else
			{
				mStore.AddAccount(user, password);
				mStore.Save();
				Result(s, iq, null);
			}
		}

		void Auth(Session s, IQ iq)
		{
			Element q = iq.Query;
			if (iq.Type == IQType.get)
			{
				Element fields = Query("jabber:iq:auth");
				Text(fields, "username", Child(q, "username"));
				Text(fields, "password", "");
				Text(fields, "digest", "");
				Text(fields, "resource", "");
				Result(s, iq, fields);
				return;
			}
			string user = Child(q, "username");
			XmlElement account = mStore.Account(user);
			string password = account == null ? null : account.GetAttribute("password");
			bool ok = account != null && (q["digest"] != null
				? Child(q, "digest") == JabberClient.Digest(s.StreamID + password)
				: Child(q, "password") == password);
			if (!ok)
			{
				Error(s, iq, 401, "Unauthorized", null);
				return;
			}
			// Only one session per username is kept: a new sign-on replaces the old and closes its
			// connection whatever the resources, and an empty resource is accepted, whereas a
			// standard Jabber server keeps sessions with different resources side by side and
			// requires a resource.
			Session old = (Session)mSessions[user];
			s.User = user;
			s.Resource = Child(q, "resource");
			mSessions[user] = s;
			if (old != null && old != s)
				old.Tcp.Close();
			Result(s, iq, null);
		}

		void Roster(Session s, IQ iq)
		{
			XmlElement me = mStore.Account(s.User);
			Element q = Query("velvetia:roster");
			q.SetAttribute("registered", me.GetAttribute("registered"));
			foreach (XmlElement a in mStore.Elements("account", ""))
			{
				string name = a.GetAttribute("username");
				if (Store.Child(me, "removed", "name", name) != null)
					continue;
				XmlElement item = Store.Add(q, "item", "velvetia:roster");
				item.SetAttribute("username", name);
				item.SetAttribute("firstname", a.GetAttribute("firstname"));
				item.SetAttribute("lastname", a.GetAttribute("lastname"));
				item.SetAttribute("email", a.GetAttribute("email"));
			}
			Result(s, iq, q);
		}

		/// <summary>list, create, get, invite, join and leave, as the protocol page gives them.</summary>
		void Album(Session s, IQ iq, XmlElement g, string action)
		{
			string me = s.User;
			Element reply = Query(Store.GalleryNS);
			if (g == null)
			{
				foreach (XmlElement a in mStore.Elements("gallery", Store.GalleryNS))
					if (a.GetAttribute("owner") == me || Store.Child(a, "user", "name", me) != null || Store.Child(a, "invitee", "name", me) != null)
						reply.AppendChild(mDoc.ImportNode(a, true));
				Result(s, iq, reply);
				return;
			}
			string owner = g.HasAttribute("owner") ? g.GetAttribute("owner") : me;
			string name = g.GetAttribute("name"), ticket = g.GetAttribute("ticket");
			XmlElement album = mStore.Album(owner, name);
			if (action == "create")
			{
				if (mStore.Album(me, name) != null)
					Error(s, iq, 405, "Already Exists", null);
				else
				{
					mStore.AddAlbum(me, name, g.GetAttribute("viewonly") == "true");
					mStore.Save();
					Result(s, iq, null);
				}
				return;
			}
			if (album == null)
			{
				Error(s, iq, 404, "Not Found", iq.Query, iq.To);
				return;
			}
			bool member = owner == me || Store.Child(album, "user", "name", me) != null;
			XmlElement invitation = Store.Child(album, "invitee", "name", me);
			XmlElement ticketed = Store.Child(album, "invitee", "ticket", ticket);
			if (action == "get")
			{
				if (member || invitation != null || ticketed != null)
				{
					reply.AppendChild(mDoc.ImportNode(album, true));
					Result(s, iq, reply);
				}
				else
					Error(s, iq, 401, "Not Allowed", iq.Query, iq.To);
			}
			else if (action == "invite")
			{
				string invitee = iq.To.User;
				if (!member)
					Error(s, iq, 401, "Not Allowed", null, iq.To.Bare);
				else if (ticket.Length > 0)
				{
					Store.Add(album, "invitee", Store.GalleryNS).SetAttribute("ticket", ticket);
					mStore.Save();
					Result(s, iq, null, iq.To.Bare);
				}
				else if (mStore.Account(invitee) == null)
					Error(s, iq, 404, "Not Found", null, iq.To.Bare);
				else
				{
					if (Store.Child(album, "invitee", "name", invitee) == null && Store.Child(album, "user", "name", invitee) == null)
						Store.Add(album, "invitee", Store.GalleryNS).SetAttribute("name", invitee);
					mStore.Save();
					Session peer = (Session)mSessions[invitee];
					if (peer != null)
					{
						g.RemoveAttribute("ticket");
						peer.Send(Push(s, g).OuterXml);
					}
					Result(s, iq, null, iq.To.Bare);
				}
			}
			else if (action == "join")
			{
				if (invitation == null && ticketed == null)
				{
					Error(s, iq, 401, "Not Allowed", null, iq.To);
					return;
				}
				album.RemoveChild(invitation != null ? invitation : ticketed);
				if (!member)
					Store.Add(album, "user", Store.GalleryNS).SetAttribute("name", me);
				mStore.Save();
				Notify(s, album, g);
				Result(s, iq, null, iq.To);
			}
			else
			{
				if (owner == me)
				{
					mStore.RemoveAlbum(album);
					foreach (XmlElement i in album.GetElementsByTagName("invitee", Store.GalleryNS))
						if (mSessions[i.GetAttribute("name")] != null)
							((Session)mSessions[i.GetAttribute("name")]).Send(Push(s, g).OuterXml);
				}
				else if (member)
					album.RemoveChild(Store.Child(album, "user", "name", me));
				else if (invitation != null)
					album.RemoveChild(invitation);
				mStore.Save();
				Notify(s, album, g);
				Result(s, iq, null, iq.To);
			}
		}

		/// <summary>Pushes the gallery to the album's owner and members who are on, but the sender.</summary>
		void Notify(Session from, XmlElement album, XmlElement g)
		{
			ArrayList names = new ArrayList();
			names.Add(album.GetAttribute("owner"));
			foreach (XmlElement u in album.GetElementsByTagName("user", Store.GalleryNS))
				names.Add(u.GetAttribute("name"));
			foreach (string name in names)
			{
				Session peer = (Session)mSessions[name];
				if (peer != null && peer != from)
					peer.Send(Push(from, g).OuterXml);
			}
		}

		IQ Push(Session from, XmlElement g)
		{
			IQ push = new IQ(mDoc);
			push.Type = IQType.set;
			push.ID = "push" + NextID();
			push.From = from.JID;
			push.AppendChild(Query(Store.GalleryNS)).AppendChild(mDoc.ImportNode(g, true));
			return push;
		}

		void Mail(Session s, IQ iq)
		{
			XmlElement smtp = iq.Query["smtp", "synevan:smtp"];
			string file = Path.Combine(mOutbox, DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + NextID());
			StringBuilder mail = new StringBuilder();
			mail.Append("From: " + smtp.GetAttribute("name") + " <" + smtp.GetAttribute("from") + ">\n");
			mail.Append("To: " + smtp.GetAttribute("to") + "\n");
			mail.Append("Subject: " + smtp.GetAttribute("subject") + "\n");
			mail.Append("Template: " + smtp.GetAttribute("template") + "\n");
			mail.Append("Username: " + smtp.GetAttribute("username") + "\n");
			mail.Append("Album: " + smtp.GetAttribute("galleryname") + "\n");
			string ticket = smtp.GetAttribute("ticket");
			if (ticket.Length > 0)
			{
				string owner = smtp.GetAttribute("username");
				foreach (XmlElement a in mStore.Elements("gallery", Store.GalleryNS))
					if (Store.Child(a, "invitee", "ticket", ticket) != null)
						owner = a.GetAttribute("owner");
				mail.Append("Link: velvetia://" + owner + "/" + smtp.GetAttribute("galleryname") + "/" + ticket + "\n");
			}
			XmlElement img = smtp["img", "synevan:smtp"];
			if (img != null)
			{
				string picture = file + "-" + Path.GetFileName(img.GetAttribute("filename"));
				File.WriteAllBytes(picture, Convert.FromBase64String(img.InnerText));
				mail.Append("Picture: " + Path.GetFileName(picture) + "\n");
			}
			XmlElement message = smtp["message", "synevan:smtp"];
			mail.Append("\n" + (message == null ? "" : message.InnerText) + "\n");
			File.WriteAllText(file + ".txt", mail.ToString());
			Result(s, iq, null);
		}

		Element Query(string ns)
		{
			return new Element("query", ns, mDoc);
		}

		static void Text(XmlElement parent, string name, string text)
		{
			parent.AppendChild(parent.OwnerDocument.CreateElement(name, parent.NamespaceURI)).InnerText = text;
		}

		static string Child(XmlElement q, string name)
		{
			XmlElement e = q[name, q.NamespaceURI];
			return e == null ? "" : e.InnerText;
		}

		void Result(Session s, IQ iq, XmlElement query)
		{
			Result(s, iq, query, iq.To);
		}

		void Result(Session s, IQ iq, XmlElement query, JID from)
		{
			IQ reply = Reply(iq, IQType.result, from);
			if (query != null)
				reply.AppendChild(query);
			s.Send(reply.OuterXml);
		}

		void Error(Session s, IQ iq, int code, string text, XmlElement echo)
		{
			Error(s, iq, code, text, echo, iq.To);
		}

		void Error(Session s, IQ iq, int code, string text, XmlElement echo, JID from)
		{
			IQ reply = Reply(iq, IQType.error, from);
			if (echo != null)
				reply.AppendChild(echo.CloneNode(true));
			reply.AppendChild(new jabber.protocol.client.Error(code, text, mDoc));
			s.Send(reply.OuterXml);
		}

		IQ Reply(IQ iq, IQType type, JID from)
		{
			IQ reply = new IQ(mDoc);
			reply.Type = type;
			reply.ID = iq.ID;
			reply.From = from == null ? Domain : from.ToString();
			return reply;
		}
	}
}
