using System.Xml;
using jabber.client;
using jabber.protocol.client;
using bedrock.util;

namespace velvetia.protocol {
	/// <summary>
	/// The album requests: a plain AlbumIQ lists my albums and invitations; the factories build
	/// the gallery (owner, name, action) that the service or another user's client acts on.
	/// </summary>
	[RCS("$Header$")]
	public class AlbumIQ : IQ {
		public AlbumIQ(XmlDocument doc) : base(doc) { Query = new AlbumQuery(doc); }
		public AlbumIQ(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		/// <summary>to is the service, a user (user@server) or a user's client (user@server/resource).</summary>
		private static AlbumIQ Build(JabberClient jc, IQType type, string to, string action, string owner, string albumName) {
			AlbumIQ iq = new AlbumIQ(jc.Document);
			iq.Type = type;
			iq.To = to;
			AlbumElement album = new AlbumElement(jc.Document);
			album.SetAttribute("action", action);
			album.SetAttribute("owner", owner);
			album.SetAttribute("name", albumName);
			iq.Query.AppendChild(album);
			return iq;
		}

		private static string User(JabberClient jc, string user) { return user + "@" + jc.Server; }
		private static string Client(JabberClient jc, string user) { return User(jc, user) + "/" + jc.Resource; }

		public static AlbumIQ CreateIQ(JabberClient jc, string albumName, bool viewOnly) {
			AlbumIQ iq = Build(jc, IQType.set, jc.Server, "create", jc.User, albumName);
			if (viewOnly)
				((AlbumQuery)iq.Query).Album.SetAttribute("viewonly", "true");
			return iq;
		}

		public static AlbumIQ GetAlbumIQ(JabberClient jc, string owner, string albumName, string ticket) {
			AlbumIQ iq = Build(jc, IQType.get, User(jc, owner), "get", owner, albumName);
			((AlbumQuery)iq.Query).Album.Ticket = ticket;
			return iq;
		}

		/// <summary>Invites toUser to my album; sent to myself, with a Ticket set after, it opens a ticket.</summary>
		public static AlbumIQ InviteIQ(JabberClient jc, string toUser, string albumName, bool viewOnly) {
			AlbumIQ iq = Build(jc, IQType.set, User(jc, toUser), "invite", jc.User, albumName);
			if (viewOnly)
				((AlbumQuery)iq.Query).Album.SetAttribute("viewonly", "true");
			return iq;
		}

		public static AlbumIQ JoinIQ(JabberClient jc, string owner, string albumName) {
			return Build(jc, IQType.set, User(jc, owner), "join", owner, albumName);
		}

		public static AlbumIQ LeaveIQ(JabberClient jc, string owner, string albumName) {
			return Build(jc, IQType.set, User(jc, owner), "leave", owner, albumName);
		}

		/// <summary>Tells a slave which delta file to fetch.</summary>
		public static AlbumIQ FileIQ(JabberClient jc, string toUser, string owner, string albumName, string filename) {
			AlbumIQ iq = Build(jc, IQType.set, Client(jc, toUser), "delta", owner, albumName);
			((AlbumQuery)iq.Query).Album.SetAttribute("file", filename);
			return iq;
		}

		/// <summary>Hands a member a picture's new caption: the file is the gallery's first child.</summary>
		public static AlbumIQ CaptionIQ(JabberClient jc, string toUser, AlbumElement album, FileElement file) {
			AlbumIQ iq = Build(jc, IQType.set, Client(jc, toUser), "caption", album.Owner, album.AlbumName);
			((AlbumQuery)iq.Query).Album.AppendChild(jc.Document.ImportNode(file, true));
			return iq;
		}

		/// <summary>Asks the master to serve the transfer with that etag through the gateway.</summary>
		public static AlbumIQ AcceptIQ(JabberClient jc, string master, string owner, string albumName, string etag) {
			AlbumIQ iq = Build(jc, IQType.set, Client(jc, master), "accept", owner, albumName);
			((AlbumQuery)iq.Query).Album.SetAttribute("etag", etag);
			return iq;
		}
	}
}
