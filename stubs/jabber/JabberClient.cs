// Stand-in for the jabber library's client (namespaces jabber.client and jabber.connection): a
// plain jabber connection (stream, jabber:iq:register, jabber:iq:auth, presence, message, iq) whose
// events, tracked replies and callbacks all run on InvokeControl's thread.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using bedrock;
using bedrock.io;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;
using jabber.xml;

namespace jabber.connection
{
	public delegate void IqCB(object sender, IQ iq, object data);

	public enum ProxyType
	{
		None, Socks5, HTTP
	}

	/// <summary>Sends iqs with an id of their own and calls back once with each reply.</summary>
	public class IQTracker
	{
		jabber.client.JabberClient mClient;
		Hashtable mPending = Hashtable.Synchronized(new Hashtable());
		int mNextID;

		internal IQTracker(jabber.client.JabberClient client) { mClient = client; }

		public void BeginIQ(IQ iq, IqCB cb, object state)
		{
			iq.ID = "VT" + Interlocked.Increment(ref mNextID);
			mPending[iq.ID] = new object[] { cb, state };
			mClient.Write(iq);
		}

		/// <summary>Calls back for a result or error reply to a tracked iq.</summary>
		internal bool Reply(IQ iq)
		{
			if (iq.ID == null || (iq.Type != IQType.result && iq.Type != IQType.error))
				return false;
			object[] pending = (object[])mPending[iq.ID];
			if (pending == null)
				return false;
			mPending.Remove(iq.ID);
			((IqCB)pending[0])(mClient, iq, pending[1]);
			return true;
		}

		internal void Clear() { mPending.Clear(); }
	}
}

namespace jabber.client
{
	public delegate void IQHandler(object sender, IQ iq);
	public delegate void MessageHandler(object sender, Message msg);
	public delegate void PresenceHandler(object sender, Presence pres);

	public class JabberClient : Component
	{
		delegate void StanzaHandler(XmlElement stanza);

		ElementDocument mDoc = new ElementDocument();
		IQTracker mTracker;
		XmlNamespaceManager mNamespaces;
		ArrayList mCallbacks = new ArrayList();
		ISynchronizeInvoke mInvoke;
		TcpClient mTcp;
		Stream mStream;
		int mConnection;
		string mStreamID;
		bool mAuthenticated;
		string mServer, mUser, mPassword, mResource;
		int mPort = 5222;

		public JabberClient(IContainer container) : this()
		{
			container.Add(this);
		}

		public JabberClient()
		{
			mTracker = new IQTracker(this);
			mNamespaces = new XmlNamespaceManager(mDoc.NameTable);
		}

		public event ObjectHandler OnLoginRequired;
		public event ObjectHandler OnAuthenticate;
		public event IQHandler OnAuthError;
		public event IQHandler OnRegisterInfo;
		public event IQHandler OnRegistered;
		public event ObjectHandler OnDisconnect;
		public event ProtocolHandler OnStreamError;
		public event ExceptionHandler OnError;
		public event MessageHandler OnMessage;
		public event PresenceHandler OnPresence;
		/// <summary>Each stanza's XML as it is read or written.</summary>
		public event TextHandler OnReadText;
		public event TextHandler OnWriteText;

		// Kept for the callers; this client never logs in, fetches or reconnects by itself.
		public bool AutoAgents, AutoLogin, AutoPresence, AutoRoster;
		public float AutoReconnect;

		public ProxyType Proxy;
		public string ProxyHost, ProxyUsername, ProxyPassword;
		public int ProxyPort;

		public ISynchronizeInvoke InvokeControl
		{
			get { return mInvoke; }
			set { mInvoke = value; }
		}

		public string Server { get { return mServer; } set { mServer = value; } }
		public int Port { get { return mPort; } set { mPort = value; } }
		public string User { get { return mUser; } set { mUser = value; } }
		public string Password { get { return mPassword; } set { mPassword = value; } }
		public string Resource { get { return mResource; } set { mResource = value; } }
		public XmlDocument Document { get { return mDoc; } }
		public IQTracker Tracker { get { return mTracker; } }
		public string StreamID { get { return mStreamID; } }
		public bool IsAuthenticated { get { return mAuthenticated; } }

		public void AddFactory(IPacketTypes factory)
		{
			mDoc.AddFactory(factory);
		}

		public void AddNamespace(string prefix, string uri)
		{
			mNamespaces.AddNamespace(prefix, uri);
		}

		/// <summary>Calls cb with every incoming stanza that the XPath selects from.</summary>
		public Guid AddCallback(string xpath, ProtocolHandler cb)
		{
			Guid id = Guid.NewGuid();
			mCallbacks.Add(new object[] { id, xpath, cb });
			return id;
		}

		public void RemoveCallback(Guid id)
		{
			foreach (object[] c in mCallbacks)
				if ((Guid)c[0] == id)
				{
					mCallbacks.Remove(c);
					return;
				}
		}

		/// <summary>Connects on a thread of its own; a failure comes out in OnError.</summary>
		public void Connect()
		{
			int connection = Interlocked.Increment(ref mConnection);
			Thread th = new Thread(delegate() { Run(connection); });
			th.IsBackground = true;
			th.Start();
		}

		void Run(int connection)
		{
			ElementStream es;
			try
			{
				TcpClient tcp = ProxySocket.Connect(mServer, mPort, Proxy, ProxyHost, ProxyPort, ProxyUsername, ProxyPassword);
				lock (this)
				{
					mTcp = tcp;
					mStream = tcp.GetStream();
				}
				WriteText("<?xml version='1.0'?><stream:stream to='" + mServer + "' xmlns='jabber:client' xmlns:stream='" + ElementStream.StreamNS + "'>");
				es = new ElementStream(mStream);
				mStreamID = ElementStream.HeaderAttribute(es.ReadHeader(), "id");
			}
			catch (Exception ex)
			{
				if (connection == mConnection)
					Fire(OnError, this, ex);
				return;
			}
			Fire(OnLoginRequired, this);
			StanzaHandler dispatch = new StanzaHandler(Dispatch);
			try
			{
				XmlElement stanza;
				while ((stanza = es.ReadStanza()) != null && connection == mConnection)
					Fire(dispatch, stanza);
			}
			catch (Exception)
			{
				// A read on a dropped connection.
			}
			if (connection == mConnection)
			{
				Drop();
				Fire(OnDisconnect, this);
			}
		}

		/// <summary>Runs on InvokeControl's thread.</summary>
		void Dispatch(XmlElement raw)
		{
			XmlElement stanza = (XmlElement)mDoc.ImportNode(raw, true);
			if (OnReadText != null)
				OnReadText(this, stanza.OuterXml);
			if (stanza.NamespaceURI == ElementStream.StreamNS)
			{
				if (stanza.LocalName == "error" && OnStreamError != null)
					OnStreamError(this, stanza);
				return;
			}
			if (stanza is IQ && mTracker.Reply((IQ)stanza))
				return;
			if (stanza is Message && OnMessage != null)
				OnMessage(this, (Message)stanza);
			if (stanza is Presence && OnPresence != null)
				OnPresence(this, (Presence)stanza);
			foreach (object[] c in mCallbacks.ToArray())
				if (stanza.SelectSingleNode((string)c[1], mNamespaces) != null)
					((ProtocolHandler)c[2])(this, stanza);
		}

		/// <summary>Signs on as User with Password: a digest when the server offers it.</summary>
		public void Login()
		{
			IQ iq = new IQ(mDoc);
			iq.To = mServer;
			iq.Query = Auth();
			SetElem(iq.Query, "username", mUser);
			mTracker.BeginIQ(iq, new IqCB(GotAuthFields), null);
		}

		Element Auth()
		{
			return new Element("query", "jabber:iq:auth", mDoc);
		}

		static void SetElem(XmlElement parent, string name, string text)
		{
			parent.AppendChild(parent.OwnerDocument.CreateElement(null, name, parent.NamespaceURI)).InnerText = text;
		}

		void GotAuthFields(object sender, IQ fields, object state)
		{
			IQ iq = new IQ(mDoc);
			iq.Type = IQType.set;
			iq.To = mServer;
			iq.Query = Auth();
			SetElem(iq.Query, "username", mUser);
			SetElem(iq.Query, "resource", mResource);
			if (fields.Query != null && fields.Query["digest"] != null)
				SetElem(iq.Query, "digest", Digest(mStreamID + mPassword));
			else
				SetElem(iq.Query, "password", mPassword);
			mTracker.BeginIQ(iq, new IqCB(GotAuth), null);
		}

		public static string Digest(string text)
		{
			byte[] hash = new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(text));
			return BitConverter.ToString(hash).Replace("-", "").ToLower();
		}

		void GotAuth(object sender, IQ iq, object state)
		{
			if (iq.Type == IQType.error)
			{
				if (OnAuthError != null)
					OnAuthError(this, iq);
				return;
			}
			mAuthenticated = true;
			if (OnAuthenticate != null)
				OnAuthenticate(this);
		}

		/// <summary>
		/// Asks the server for its registration fields, hands them to OnRegisterInfo, which fills
		/// them in, sends that iq and gives the reply to OnRegistered.
		/// </summary>
		public void Register(JID jid)
		{
			IQ iq = new IQ(mDoc);
			iq.To = jid.Server;
			iq.Query = new Register(mDoc);
			mTracker.BeginIQ(iq, new IqCB(GotRegisterFields), jid.Server);
		}

		void GotRegisterFields(object sender, IQ iq, object server)
		{
			if (iq.Type != IQType.error)
			{
				if (OnRegisterInfo != null)
					OnRegisterInfo(this, iq);
				iq.RemoveAttribute("from");
				iq.Type = IQType.set;
				iq.To = (string)server;
				mTracker.BeginIQ(iq, new IqCB(GotRegistered), null);
			}
			else
				GotRegistered(sender, iq, null);
		}

		void GotRegistered(object sender, IQ iq, object state)
		{
			if (OnRegistered != null)
				OnRegistered(this, iq);
		}

		/// <summary>Sends this user's presence; show may be null.</summary>
		public void Presence(PresenceType type, string status, string show, int priority)
		{
			Presence p = new Presence(mDoc);
			p.Type = type;
			p.Status = status;
			p.Show = show;
			SetElem(p, "priority", priority.ToString());
			Write(p);
		}

		/// <summary>Sends a chat message.</summary>
		public void Message(string to, string body)
		{
			Message m = new Message(mDoc);
			m.To = to;
			m.SetAttribute("type", "chat");
			m.Body = body;
			Write(m);
		}

		/// <summary>Throws when there is no connection.</summary>
		public void Write(XmlElement stanza)
		{
			WriteText(stanza.OuterXml);
			if (OnWriteText != null)
				Fire(OnWriteText, this, stanza.OuterXml);
		}

		void WriteText(string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			lock (this)
			{
				if (mStream == null)
					throw new IOException("not connected");
				mStream.Write(b, 0, b.Length);
			}
		}

		/// <summary>Ends the stream; OnDisconnect is raised before this returns.</summary>
		public void Close()
		{
			Interlocked.Increment(ref mConnection);
			bool wasOpen = mStream != null;
			try
			{
				WriteText("</stream:stream>");
			}
			catch (IOException)
			{
			}
			Drop();
			if (wasOpen && OnDisconnect != null)
				OnDisconnect(this);
		}

		void Drop()
		{
			lock (this)
			{
				if (mTcp != null)
					mTcp.Close();
				mTcp = null;
				mStream = null;
			}
			mAuthenticated = false;
			mTracker.Clear();
		}

		/// <summary>Calls d on InvokeControl's thread and waits for it.</summary>
		void Fire(Delegate d, params object[] args)
		{
			if (d == null)
				return;
			ISynchronizeInvoke invoke = mInvoke;
			try
			{
				if (invoke != null && invoke.InvokeRequired)
					invoke.Invoke(d, args);
				else
					d.DynamicInvoke(args);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("jabber: " + d.Method.Name + ": " + ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Interlocked.Increment(ref mConnection);
				Drop();
			}
			base.Dispose(disposing);
		}
	}
}
