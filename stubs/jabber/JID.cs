// Stand-in for the jabber library's JID: a jabber address user@server/resource.
namespace jabber
{
	public class JID
	{
		string mJid;

		public JID(string jid) { mJid = jid; }

		/// <summary>The part before '@', or null when there is none (the server itself).</summary>
		public string User
		{
			get
			{
				int at = mJid.IndexOf('@');
				return at < 0 ? null : mJid.Substring(0, at);
			}
		}

		public string Server
		{
			get
			{
				string s = mJid.Substring(mJid.IndexOf('@') + 1);
				int slash = s.IndexOf('/');
				return slash < 0 ? s : s.Substring(0, slash);
			}
		}

		/// <summary>user@server, without the resource.</summary>
		public string Bare
		{
			get { return User == null ? Server : User + "@" + Server; }
		}

		public static implicit operator JID(string jid) { return jid == null ? null : new JID(jid); }

		public override string ToString() { return mJid; }
	}
}
