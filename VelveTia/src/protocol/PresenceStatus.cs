/*
 * Holds one user's presence as a set of string fields that are filled from a Jabber presence
 * stanza. Update copies the user, type and show values. When the presence is available, it then
 * has ParseStatus split the slash-separated status text into addresses, port, session id, login
 * time and open flag. In every other case UnknownStatus blanks those fields and sets the type to
 * unknown. The IsIdle, IsOnline, IsOpen and IsLocal flags are read from these fields, and
 * CompareTo orders instances by login time.
 */
namespace velvetia.protocol
{
  using System;
  using bedrock.util;

  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/protocol/PresenceStatus.cs,v 1.1 2003/04/29 01:24:36 devuser Exp $")]
	public class PresenceStatus : EventArgs, IComparable
	{
		private string mUsername;
		private string mFirstName;
		private string mLastName;
		private string mEmailAddress;
		private jabber.protocol.client.PresenceType mType;
		private string mShow;
		private string mInternalIP;
		private string mExternalIP;
		private string mHttpPort;
		private string mSid;
		private string mLoginTime;
		private string mOpenStatus;
		private UserAction mAction;

		public string Username
		{
			get { return mUsername; }
			set { mUsername = value; }
		}
		public string FirstName
		{
			get { return mFirstName; }
			set { mFirstName = value; }
		}
		public string LastName
		{
			get { return mLastName; }
			set { mLastName = value; }
		}
		public string EmailAddress
		{
			get { return mEmailAddress; }
			set { mEmailAddress = value; }
		}


		public string InternalIPAddress
		{
			get { return mInternalIP; }
			set { mInternalIP = value; }
		}
		public string ExternalIPAddress
		{
			get { return mExternalIP; }
			set { mExternalIP = value; }
		}
		public string HttpPort
		{
			get { return mHttpPort; }
			set { mHttpPort = value; }
		}
		public string SessionId
		{
			get { return mSid; }
			set { mSid = value; }
		}
		public string LoginTime
		{
			get { return mLoginTime; }
			set { mLoginTime = value; }
		}
		public string OpenStatus
		{
			get { return mOpenStatus; }
			set { mOpenStatus = value; }
		}

		public UserAction Action
		{
			get { return mAction; }
			set { mAction = value; }
		}

		public string Show
		{
			get { return mShow; }
			set { mShow = value; }
		}

		public jabber.protocol.client.PresenceType Type
		{
			get { return mType; }
			set { mType = value; }
		}

    public bool IsIdle
    {
      get {
        // The presence show value "xa" means extended away, and only that value counts as idle. A
        // null mShow gives false rather than throwing.
        return "xa".Equals(mShow);
      }
    }
    
		public bool IsOnline
		{
			get { return Type == jabber.protocol.client.PresenceType.available; }
		}

		public bool IsOpen
		{
			// OpenStatus must not be null here. Both constructors ensure this, because every path
			// through Update sets it either from a six-part status or to the empty string.
			get { return util.IO.LocalAddress.Equals(ExternalIPAddress) || OpenStatus.Equals("open"); }
		}

		public bool IsLocal
		{
			get { return ExternalIPAddress.Equals(client.MainWindow.ExternalAddress); }
		}

		public int CompareTo(Object o)
		{
			// The login times are compared as strings, so the order is textual. Passing anything
			// other than a PresenceStatus throws InvalidCastException from the cast.
			return LoginTime.CompareTo(((PresenceStatus)o).LoginTime);
		}

		public enum UserAction {
			loggingIn,
			loggingOut,
			unknown
		};

		public void ParseStatus(string status)
		{
			// A presence with no status text is an unknown status.
			string[] parts = (status == null) ? new string[0] : status.Split('/');
			if (parts.Length == 6) { 
				InternalIPAddress = parts[0];
				ExternalIPAddress = parts[1];
				HttpPort = parts[2];
				SessionId = parts[3];
				LoginTime = parts[4];
				OpenStatus = parts[5];
			}
			else {
				UnknownStatus();
			}
		}

		public void Update(jabber.protocol.client.Presence pres) {
			this.Username = pres.From.User;
			this.Type = pres.Type;
			this.Show = pres.Show;
			// Status text is only parsed for available presences. Unavailable and other types are
			// blanked, so stale addresses from an earlier presence do not linger.
			if(this.Type == jabber.protocol.client.PresenceType.available) {
				ParseStatus(pres.Status);
			}
			else {
				UnknownStatus();
			}
		}

		/// <summary>
		/// This also resets Type, so an available presence with a malformed status reads as offline
		/// through IsOnline.
		/// </summary>
		private void UnknownStatus() {
			this.Type = jabber.protocol.client.PresenceType.unknown;
			this.Show = "";
			this.InternalIPAddress = "";
			this.ExternalIPAddress = "";
			this.HttpPort = "";
			this.SessionId = "";
			this.LoginTime = "";
			this.OpenStatus = "";
		}

		public PresenceStatus(string username)
		{
			this.Username = username;
			UnknownStatus();
		}

		/// <summary>
		/// No separate reset is needed, because Update sets the user, type and show, and then
		/// either all six status fields or the blank set.
		/// </summary>
		public PresenceStatus(jabber.protocol.client.Presence pres)
		{
			Update(pres);
		}

		public override string ToString()
		{
			return "PresenceStatus[" + Username + ", "
				+ (IsOnline ?  "online" : "offline") + ", "
				+ LoginTime + ", "
				+ (IsOpen ? "open" : "firewalled") + ", "
				+ (IsLocal ? "local" : "remote") + ", "
				+ (IsIdle ? "idle" : "active") +
				"]";
		}
  }

}
