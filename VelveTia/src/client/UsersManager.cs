namespace velvetia.client
{
	using System;
	using System.Collections;
	using bedrock.util;
	using jabber.client;
	using jabber.protocol.client;
	using velvetia.protocol;

	/// <summary>
	/// One PresenceStatus per user of the VelveTia roster or heard from since, kept up to date
	/// from the users' presence: tells when one signs on, signs off, or goes idle and comes back.
	/// </summary>
	[RCS("$Header$")]
	public class UsersManager
	{
		public delegate void UserHandler(object sender, PresenceStatus status);
		public delegate void UserLoggedOutHandler(object sender, string username);
		public event UserHandler UserLoggedIn;
		public event UserLoggedOutHandler UserLoggedOut;
		public event UserHandler UserChangedStatus;

		private Hashtable mUsers = new Hashtable();

		public UsersManager(JabberClient jc)
		{
			jc.OnPresence += new PresenceHandler(this.GotPresence);
		}

		/// <summary>The user's status, or null for a user neither on the roster nor heard from.</summary>
		public PresenceStatus this[string username]
		{
			get { return (PresenceStatus)mUsers[username]; }
		}

		public void AddIPRosterElement(IPRosterElement e)
		{
			PresenceStatus ps = this[e.Username];
			if (ps == null)
				mUsers[e.Username] = ps = new PresenceStatus(e.Username);
			ps.FirstName = e.FirstName;
			ps.LastName = e.LastName;
			ps.EmailAddress = e.EmailAddress;
		}

		private void GotPresence(object sender, Presence pres)
		{
			if (pres.From == null || pres.From.User == null)
				return;
			PresenceStatus ps = this[pres.From.User];
			bool wasOnline = ps != null && ps.IsOnline;
			bool wasIdle = ps != null && ps.IsIdle;
			// A user new since the roster was read is taken in from the presence.
			if (ps == null)
				mUsers[pres.From.User] = ps = new PresenceStatus(pres);
			else
				ps.Update(pres);
			if (ps.IsOnline && !wasOnline) {
				if (UserLoggedIn != null)
					UserLoggedIn(this, ps);
			} else if (!ps.IsOnline && wasOnline) {
				if (UserLoggedOut != null)
					UserLoggedOut(this, ps.Username);
			} else if (ps.IsOnline && ps.IsIdle != wasIdle) {
				if (UserChangedStatus != null)
					UserChangedStatus(this, ps);
			}
		}

		/// <summary>
		/// The owner and members who are on, me too, earliest sign-on first (then by name), the
		/// same order on every client, so each elects the same master.
		/// </summary>
		public ArrayList OnlineUsersForAlbum(AlbumElement album)
		{
			ArrayList online = new ArrayList();
			ArrayList names = new ArrayList();
			names.Add(album.Owner);
			foreach (UserElement u in album.Members)
				names.Add(u.Username);
			foreach (string name in names) {
				PresenceStatus ps = this[name];
				if (ps != null && ps.IsOnline)
					online.Add(ps);
			}
			online.Sort(new SignOnOrder());
			return online;
		}

		private class SignOnOrder : IComparer
		{
			public int Compare(object a, object b)
			{
				int c = ((PresenceStatus)a).CompareTo(b);
				return (c != 0) ? c : ((PresenceStatus)a).Username.CompareTo(((PresenceStatus)b).Username);
			}
		}

		public void Clear()
		{
			mUsers.Clear();
		}
	}
}
