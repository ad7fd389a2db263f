/*
 * Keeps the client's albums keyed by "owner/albumName", plus a per-user index of albums, and
 * drives the album protocol over the Jabber connection. Incoming invite, join and leave requests
 * arrive through callbacks registered in the constructor. Outgoing create, get, join, invite and
 * mail requests go through the client's IQ tracker and finish in matching callback methods.
 * AddAlbum and DeleteAlbum keep mAlbums, mUserAlbums and the album folders in step, and events
 * tell the GUI about added albums, membership changes and changed files. SetAlbumsNode must run
 * before anything saves or appends to the albums node.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections;
using System.Diagnostics;
using jabber;
using jabber.client;
using jabber.connection;
using jabber.protocol.client;
using velvetia.protocol;
using velvetia.util;
using System.Text;

namespace velvetia.client
{
	[bedrock.util.RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/GalleriesManager.cs,v 1.25 2003/05/17 01:26:38 devuser Exp $")]
	public class AlbumManager
	{
		#region callback/event handlers
		public delegate void AlbumHandler(object source, AlbumElement album);
		public delegate void AlbumUserHandler(object source, string username, AlbumElement album);
		/// <summary>
		/// be sure to do any parts of your own gui stuff on the control that requested it
		/// </summary>
		public delegate void CreateAlbumResult(bool created, AlbumElement album);
		/// <summary>
		/// files holds FileElement objects, as built by SetComment, SaveImage and AddFilesToAlbum.
		/// </summary>
		public delegate void FilesChangedHandler(AlbumElement album, ArrayList files);
		/// <summary>
		/// Raised at the end of AddAlbum, so it also fires for albums read back through
		/// SetAlbumsNode.
		/// </summary>
		public event AlbumHandler AlbumAdded;
		/// <summary>
		/// Raised after the member is recorded both in the album and in the per-user index.
		/// </summary>
		public event AlbumUserHandler MemberJoinedAlbum;
		/// <summary>
		/// Raised after the leave is applied, including when the album was deleted, so handlers may
		/// get an album no longer held in mAlbums.
		/// </summary>
		public event AlbumUserHandler MemberLeftAlbum;
		/// <summary>
		/// Raised only after the server accepts the invite; see InvitationReplyCallback.
		/// </summary>
		public event AlbumUserHandler UserInvited;
		public event FilesChangedHandler LocalFilesChanged;
		public event FilesChangedHandler RemoteFilesChanged;
		#endregion
		#region vars
		private JabberClient mJabberClient;
		/// <summary>
		/// Albums by Key ("username/albumName"). DeleteAlbum stores null under the key instead of
		/// removing it, so the Albums values can contain nulls and must be skipped, as ToString
		/// does.
		/// </summary>
		private Hashtable mAlbums;
		/// <summary>
		/// Usernames whose invitations are accepted without asking. Only the presence of a key
		/// matters; the list is loaded from and saved to AlwaysAccept.xml.
		/// </summary>
		private Hashtable mAlwaysAcceptUsers;
		/// <summary>
		/// Username to ArrayList of albums that user owns or belongs to. It is filled by AddAlbum
		/// and AddMemberToAlbum and trimmed by DeleteAlbum and LeaveAlbum.
		/// </summary>
		private Hashtable mUserAlbums;
		/// <summary>
		/// Handles returned by AddCallback, kept so that Dispose can unregister the same handlers.
		/// </summary>
		private System.Guid mInviteGuid, mJoinGuid, mLeaveGuid;
		/// <summary>
		/// The saved list of albums. New albums are appended here, and the whole node is written to
		/// Albums.xml.
		/// </summary>
		private AlbumQuery mAlbumsNode;		
		#endregion
		#region static consts
		/// <summary>
		/// Limit on files per album, checked against FileCount by AddBitmapToAlbum and both before
		/// and during AddFilesToAlbum.
		/// </summary>
		public const int MAX_IMAGES = 36;
		private static char[] InvalidPathChars = System.IO.Path.GetInvalidPathChars();
		/// <summary>
		/// A username must start with a lowercase letter, followed by letters, digits, hyphen,
		/// underscore, apostrophe or dot. InviteUsers lowercases and trims first, so "Ann " is
		/// checked as "ann".
		/// </summary>
		private static Regex mLegalUserName = new Regex(@"^[a-z]+[-a-z\d_'.]*$");
		/// <summary>
		/// Read once at type load. When false, imported images are resampled and saved as JPEG
		/// instead of being copied as they are.
		/// </summary>
		public static bool mShareFullSizeImages = IO.GetRegBool("ShareFullSizeImages");
		/// <summary>
		/// Bounding box handed to Geometry.FitSize in LoadResampledBitmap.
		/// </summary>
		public static Size mMaxImageSize = new Size(1024, 768);
		#endregion

		#region parse/save the private albums node
		/// <summary>
		/// Adopts query as the saved albums node and registers each AlbumElement child through
		/// AddAlbum, so loaded albums get the same cache updates and events as new ones. Other
		/// child elements are ignored.
		/// </summary>
		public void SetAlbumsNode(AlbumQuery query)
		{
			mAlbumsNode = query;

			foreach (jabber.protocol.Element e in (XmlNode)query)
			{
				if (e is AlbumElement)
				{
					AlbumElement album = (AlbumElement)e;
					AddAlbum(album);
				}
			}
		}
		/// <summary>
		/// Writes the whole node, so callers append a new album to mAlbumsNode first. mAlbumsNode
		/// must be set, since Clear nulls it.
		/// </summary>
		public void SaveAlbumsNode()
		{
			IO.SaveXmlNode(mAlbumsNode, "Albums.xml");
		}
		#endregion
		#region jabber handlers
		/// <summary>
		/// Unregisters the three handlers added in the constructor. Nothing is removed when the
		/// manager was built without a client.
		/// </summary>
		public void Dispose()
		{
			if (mJabberClient != null)
			{
				mJabberClient.RemoveCallback(mInviteGuid);
				mJabberClient.RemoveCallback(mJoinGuid);
				mJabberClient.RemoveCallback(mLeaveGuid);
			}
		}
		#endregion
		#region constructor/accessors
		/// <summary>
		/// The always-accept list is loaded even without a client. With a client, the namespaces
		/// are added before the callbacks because the callback filters use the ip prefix.
		/// </summary>
		public AlbumManager(JabberClient jabberClient)
		{
			mJabberClient = jabberClient;
			mAlbums = new Hashtable();
			mUserAlbums = new Hashtable();
			LoadAlwaysAcceptUsers();
			if (jabberClient != null)
			{
				//register stuff with jabber
				jabberClient.AddNamespace("ip", "velvetia:gallery");
				jabberClient.AddNamespace("files", "velvetia:files");
				// Each filter matches an iq of type set whose album query carries a gallery
				// element with the given action attribute.
				mInviteGuid = jabberClient.AddCallback("self::iq[@type='set']/ip:query/ip:gallery[@action='invite']", new jabber.protocol.ProtocolHandler(this.GotInvite));
				mJoinGuid = jabberClient.AddCallback("self::iq[@type='set']/ip:query/ip:gallery[@action='join']", new jabber.protocol.ProtocolHandler(this.GotJoin));
				mLeaveGuid = jabberClient.AddCallback("self::iq[@type='set']/ip:query/ip:gallery[@action='leave']", new jabber.protocol.ProtocolHandler(this.GotLeave));
			}
		}
		public ICollection Albums{get{return mAlbums.Values;}}
		/// <summary>
		/// Drops all albums, the per-user index and the albums node, but keeps the always-accept
		/// list and the registered callbacks. SetAlbumsNode must run again before anything saves.
		/// </summary>
		public void Clear()
		{
			mAlbums = new Hashtable();
			mUserAlbums = new Hashtable();

			this.mAlbumsNode = null;
		}

		#region album accessors
		/// <summary>
		/// the key format is "username/albumName"
		/// </summary>
		public AlbumElement this[string key]
		{
			get
			{
				return (AlbumElement) mAlbums[key];
			}
			set
			{
				mAlbums[key] = value;
			}
		}
		/// <summary>
		/// Returns null, not an empty list, for a user with no indexed albums.
		/// </summary>
		public ArrayList AlbumsForUser(string user)
		{
			return (ArrayList) mUserAlbums[user];
		}
		#region album-user cache functions
		/// <summary>
		/// Creates the user's list on first use and adds the album only once. An album the user
		/// neither owns nor belongs to is only logged, which still leaves an empty list behind for
		/// a new user.
		/// </summary>
		private void AddAlbumForUser(AlbumElement album, string username)
		{
			ArrayList ua = (ArrayList) mUserAlbums[username];
			if (ua == null)
			{
				ua = new ArrayList();
				mUserAlbums[username] = ua;
			}
			if (!ua.Contains(album))
				if (album.isMember(username) || album.isOwner(username))
					ua.Add(album);
				else Log.Message("tried to add " + username + " to " + album.Key, " failed assertion!", LogType.debug);
		}
		/// <summary>
		/// A user with no list is only logged.
		/// </summary>
		private void RemoveAlbumForUser(AlbumElement album, string username)
		{
			ArrayList ua = (ArrayList) mUserAlbums[username];
			if (ua != null)
				ua.Remove(album);
			else Log.Message("tried to remove " + album.Key + " from " + username + "'s list", "assertion failed", LogType.debug);
		}
		#endregion
		#endregion
		#endregion

		#region album add/leave support functions
		/// <summary>
		/// Order matters: the key is nulled and the album is unindexed for its owner and each
		/// member, cached thumbnails are dropped, and only then is its directory removed
		/// recursively. The folder above it is removed too once it has no subdirectories left.
		/// </summary>
		private void DeleteAlbum(AlbumElement album)
		{
			this[album.Key] = null;
			RemoveAlbumForUser(album, album.Owner);
			foreach (UserElement u in album.Members)
			{
				RemoveAlbumForUser(album, u.Username);
			}
			foreach (FileElement f in album.FilesArray)
			{
				f.UncacheThumbnail();
			}
			Directory.Delete(album.Dir, true);
			string pdir = Path.GetDirectoryName(album.Dir);
			string[] subDirs = Directory.GetDirectories(pdir);
			if (subDirs.Length == 0)
				Directory.Delete(pdir, true);
		}
		#endregion
		#region adding albums/invitations
		/// <summary>
		/// Stores the album under its key, which replaces any album already there, then writes its
		/// members file and loads its files. Owner and members are indexed last, and AlbumAdded is
		/// raised.
		/// </summary>
		public void AddAlbum(AlbumElement album)
		{
			this[album.Key] = album;
			album.SaveMembersFile();
			album.FilesNode = FilesElement.LoadFiles(album);
			if (album.FilesNode != null)
			{
				// LastMod becomes the newest file date; for example, files changed on two days
				// give the later one.
				DateTime maxdate = DateTime.MinValue;
				foreach (FileElement f in album.AllFilesArray)
					if (DateTime.Compare(f.LastMod, maxdate) > 0)
						maxdate = f.LastMod;
				// If maxdate is still MinValue, no file carried a date, so the current time is
				// used instead.
				album.LastMod = (maxdate == DateTime.MinValue) ? DateTime.Now : maxdate;
			}
			AddAlbumForUser(album, album.Owner);
			foreach (UserElement u in album.Members)
			{
				AddAlbumForUser(album, u.Username);
			}
			if (AlbumAdded != null)
				AlbumAdded(this, album);
		}
		/// <summary>
		/// data is the invitation album given to SendJoinMessage, and the stored album is looked up
		/// again by its key. On success the invitee entry for its Ticket is removed and this user
		/// becomes a member. The album is selected in the window only when a non-empty Ticket was
		/// present. On error only a debug line is written and nothing changes.
		/// </summary>
		private void JoinAlbumCallback(object sender, IQ i, object data)
		{
			AlbumElement invitationAlbum = (AlbumElement)data;
			AlbumElement album = this[invitationAlbum.Key];
			if (i.Error == null)
			{
				album.RemoveInviteeByTicket(invitationAlbum.Ticket);
				AddMemberToAlbum(IO.MyUsername, album);
				if (invitationAlbum.Ticket != null && invitationAlbum.Ticket.Length > 0)
					MainWindow.Instance.SelectAlbum(album);
			}
			else
			{
				System.Diagnostics.Debug.WriteLine("failed to join album: " + album.Key);
			}
		}
		/// <summary>
		/// The album travels as tracker state and comes back as data in JoinAlbumCallback, so it
		/// must already be stored under its Key.
		/// </summary>
		public void SendJoinMessage(AlbumIQ joinIQ, AlbumElement album)
		{
			mJabberClient.Tracker.BeginIQ(joinIQ, new IqCB(this.JoinAlbumCallback), album);
		}
		/// <summary>
		/// Builds a join request to the owner for this album and copies the album's Ticket into the
		/// request's album element.
		/// </summary>
		public void AcceptInvitation(AlbumElement album)
		{
			AlbumIQ joinIQ = AlbumIQ.JoinIQ(mJabberClient, album.Owner, album.AlbumName);
			((AlbumQuery)joinIQ.Query).Album.Ticket = album.Ticket;
			this.SendJoinMessage(joinIQ, album);
		}
		/// <summary>
		/// Handles the reply to AddInvitation. The album sent back by the owner is added, appended
		/// to the saved node, given back the Ticket passed as data, and saved. It is accepted at
		/// once when that Ticket is non-empty or the owner is on the always-accept list; otherwise
		/// it waits for AcceptInvitation.
		/// </summary>
		private void GetInvitationAlbumCallback(object sender, IQ i, object data)
		{
			AlbumQuery query = (AlbumQuery)i.Query;
			AlbumElement album = query.Album;
			if (i.Error == null)
			{
				AddAlbum(album);
				mAlbumsNode.AddChild((XmlElement)album);
				album.Ticket = (string) data;	// we're converting it from a gotten album to a pending invitation
				SaveAlbumsNode();
				if (((album.Ticket != null) && (album.Ticket.Length > 0)) ||
					AlwaysAcceptForUser(album.Owner))
				AcceptInvitation(album);
			}
			else
			{
				System.Diagnostics.Debug.WriteLine("tried to get bogus album: " + album.Key);
			}
		}
		/// <summary>
		/// Asks the owner for the full album named in the invitation. The Ticket rides along as
		/// tracker state and is put back on the fetched album in the callback.
		/// </summary>
		public void AddInvitation(AlbumElement album)
		{	
			AlbumIQ iq = AlbumIQ.GetAlbumIQ(mJabberClient, album.Owner, album.AlbumName, album.Ticket);
			mJabberClient.Tracker.BeginIQ(iq, new IqCB(this.GetInvitationAlbumCallback), album.Ticket);
		}
		/// <summary>
		/// This is called when we have been invited to join an album
		/// </summary>
		private void GotInvite(object sender, XmlElement element)
		{
			// The callback filter matches only iq elements, so this cast yields an IQ.
			IQ iq = element as IQ;
			AlbumQuery aQuery = (AlbumQuery) iq.Query;
			AlbumElement album = aQuery.Album;
			AddInvitation(album);
		}
		#endregion
		#region always accept stuff
		/// <summary>
		/// Any stored value counts; SetAlwaysAcceptForUser only ever stores true or removes the
		/// key.
		/// </summary>
		public bool AlwaysAcceptForUser(string user)
		{
			return (mAlwaysAcceptUsers[user] != null);
		}
		/// <summary>
		/// AlwaysAccept.xml is rewritten only when the setting actually changes.
		/// </summary>
		public void SetAlwaysAcceptForUser(string user, bool alwaysAccept)
		{
			bool old = (mAlwaysAcceptUsers[user] != null);
			if (old != alwaysAccept)
			{
				if (alwaysAccept)
					mAlwaysAcceptUsers[user] = alwaysAccept;
				else mAlwaysAcceptUsers.Remove(user);
				SaveAlwaysAcceptUsers();
			}
		}
		#endregion

		#region joining/leaving albums
		/// <summary>
		/// The member is added to the album before indexing, because AddAlbumForUser only indexes
		/// users the album already lists as member or owner.
		/// </summary>
		private void AddMemberToAlbum(string username, AlbumElement album)
		{
			album.AddMember(username);
			AddAlbumForUser(album, username);
			if (MemberJoinedAlbum != null)
				MemberJoinedAlbum(this, username, album);
		}
		
		/// <summary>
		/// Another user joined one of our albums; the user part of From is the new member. A join
		/// for an unknown key is only logged.
		/// </summary>
		private void GotJoin(object sender, XmlElement element)
		{
			IQ iq = element as IQ;
			AlbumQuery aQuery = (AlbumQuery) iq.Query;
			AlbumElement invitationAlbum = aQuery.Album;
			AlbumElement album = this[invitationAlbum.Key];

			string username = iq.From.User;
			if (album == null)
				System.Diagnostics.Debug.WriteLine("GotJoin: " + iq.OuterXml + " We don't have that album! SNH");
			else	AddMemberToAlbum(username, album);

		}
		/// <summary>
		/// When the owner or this user leaves, the whole album is deleted locally, folders
		/// included. Any other user is just removed from the album and the index. MemberLeftAlbum
		/// fires in both cases.
		/// </summary>
		public void LeaveAlbum(string username, AlbumElement album)
		{
			if (username.Equals(album.Owner) || username.Equals(IO.MyUsername))
			{
				DeleteAlbum(album);
			}
			else
			{
				album.RemoveMember(username);
				RemoveAlbumForUser(album, username);
			}
			if (MemberLeftAlbum != null)
				MemberLeftAlbum(this, username, album);
		}
		public void LeaveAlbum(AlbumElement album)
		{
			LeaveAlbum(IO.MyUsername, album);
		}
		/// <summary>
		/// Applies a leave sent by another user. A leave from the album's owner therefore deletes
		/// the album here too.
		/// </summary>
		private void GotLeave(object sender, XmlElement element)
		{
			IQ iq = element as IQ;
			AlbumQuery aQuery = (AlbumQuery) iq.Query;
			AlbumElement leftAlbum = aQuery.Album;
			AlbumElement album = this[leftAlbum.Key];

			string username = iq.From.User;
			if (album == null)
				System.Diagnostics.Debug.WriteLine("Got a Leave for " + leftAlbum.Key + " but we don't think we're in it! SNH");
			else LeaveAlbum(username, album);
		}
		#endregion
		#region creating new albums
		/// <summary>
		/// Rejects empty names and names containing any character from Path.GetInvalidPathChars,
		/// e.g. "a&lt;b". A null name throws.
		/// </summary>
		public bool IsValidAlbumName(string name)
		{
			return (name.Length > 0 && (name.IndexOfAny(InvalidPathChars /* invalid path chars*/ , 0, name.Length) == -1));
		}
		/// <summary>
		/// An invalid name returns without sending a request and without calling callback.
		/// Otherwise name, viewonly and callback ride along as an object array for
		/// CreatedAlbumCallBack.
		/// </summary>
		public void CreateNewAlbum(string name, bool viewonly, CreateAlbumResult callback)
		{
			if (IsValidAlbumName(name))
			{
				AlbumIQ iq = AlbumIQ.CreateIQ(mJabberClient, name, viewonly);
				
				mJabberClient.Tracker.BeginIQ(iq, new IqCB(this.CreatedAlbumCallBack), new object[]{name, viewonly, callback});
			}
		}
		/// <summary>
		/// Unpacks the array in the order CreateNewAlbum built it. On error, codes 503, 404 and 401
		/// set a message and jump to the generic box via goto default; 405 shows its own box; other
		/// codes keep the reply text and code. callback gets false for every error. On success the
		/// album is built for the client's own user, added, appended, saved and selected, and only
		/// then handed to callback with true.
		/// </summary>
		private void CreatedAlbumCallBack(object sender, IQ i, object data)
		{
			object[] odata = data as object[];
			string name = odata[0] as string;
			bool viewonly = (bool) odata[1];
			CreateAlbumResult createResult = odata[2] as CreateAlbumResult;
			if (i.Error != null)
			{
				string errmsg = i.InnerText + " code is: " + i.Error.IntCode;
				switch (i.Error.IntCode)
				{
					case 503:
						errmsg = "Unauthorized User";
						goto default;
					case 404:
						errmsg = "Not found or Not Owner";
						goto default;
					case 401:
						errmsg = "Not Allowed";
						goto default;
					case 405:	// already exists
						errmsg = "Already Exists";
						MessageBox.Show("VelveTia: An album named '" + name + "' already exists.", errmsg);
						createResult(false, null);
						break;
					default:
						MessageBox.Show("VelveTia: Couldn't create that album", errmsg);
						createResult(false, null);
						break;
				}
			}
			else
			{
				AlbumElement album = new AlbumElement(mJabberClient.User, name, viewonly);
				this.AddAlbum(album);
				mAlbumsNode.AddChild((XmlElement)album);
				this.SaveAlbumsNode();
				MainWindow.Instance.SelectAlbum(album);


				createResult(true, album);
			}

		}
		#endregion

		#region album comments
		/// <summary>
		/// Stores the text on the album, then reports this user's Comment.xml entry as a local
		/// change.
		/// </summary>
		public void SetComment(AlbumElement album, string comment)
		{
			album.MyComment = comment;
			FileElement commentFile = album.FilesNode.GetFile(IO.MyUsername, "Comment.xml");
			ArrayList files = new ArrayList(1);files.Add(commentFile);
			this.ChangeLocalFiles(album, files);
		}
		#endregion
		#region inviting users
		/// <summary>
		/// Each name is lowercased and trimmed, then checked in this order: legal characters, not
		/// the owner, not yet invited, not yet a member. Each rejection shows its own box and moves
		/// on to the next name. Each accepted name gets its own invite request, with the album as
		/// state.
		/// </summary>
		public void InviteUsers(AlbumElement album, ArrayList usernames)
		{
			foreach (string u in usernames)
			{
				string username = u.ToLower().Trim();
				if (!mLegalUserName.IsMatch(username))
					MessageBox.Show("Illegal charecters in: " + username);
				else if (album.isOwner(username))
					MessageBox.Show("You don't have to invite yourself!");
				else if (album.isInvitee(username))
					MessageBox.Show(username + " has already been invited!");
				else if (album.isMember(username))
					MessageBox.Show(username + " is already a member!");
				else
				{
					AlbumIQ iq = AlbumIQ.InviteIQ(mJabberClient, username, album.AlbumName, album.ViewOnly);
					mJabberClient.Tracker.BeginIQ(iq, new IqCB(this.InvitationReplyCallback), album);
				}
			}
		}
		/// <summary>
		/// data is the recipient's display name passed from InvitationReplyCallback.
		/// </summary>
		private void EmailInvitationCallback(object sender, IQ i, object data)
		{
			Log.Message("Invitation Email", "Sent to offline user " + data, LogType.all);
		}
		/// <summary>
		/// The invitee's name comes from the reply's From, not from the request. An error reply is
		/// shown as an unknown user. On success the user is recorded as invitee. The UserInvited
		/// event, and the mail sent to a user whose presence is offline, happen only when
		/// UserInvited has subscribers.
		/// </summary>
		private void InvitationReplyCallback(object sender, IQ i, object data)
		{
			AlbumElement album = data as AlbumElement;
			string username = i.From.User;
			if (i.Type == IQType.error)
			{
				MessageBox.Show("There is no user named " + username + " on the system.", "Try again");
			}
			else
			{
				album.AddInvitee(username);
				if (UserInvited != null)
				{
					UserInvited(this, username, album);
					PresenceStatus ps = MainWindow.Instance.PresenceStatusFor(username);
					if (ps != null && !ps.IsOnline)
					{
						PresenceStatus myps = MainWindow.Instance.PresenceStatusFor(mJabberClient.User);
						string fromName = myps.FirstName + " " + myps.LastName;
						// Without a last name the recipient is addressed by username; otherwise by
						// first and last name.
						string toName = (ps.LastName == null) ? ps.Username : ps.FirstName + " " + ps.LastName;
						SmtpIQ iq = SmtpIQ.EmailInvitationIQ(mJabberClient, ps.EmailAddress, fromName + " has invited you to an VelveTia album", album.AlbumName);
						mJabberClient.Tracker.BeginIQ(iq, new IqCB(this.EmailInvitationCallback), toName);
					}
				}
			}
		}
		#endregion
		#region adding new files
		/// <summary>
		/// The lowercased path must end in .bmp, .gif, .jpg, .jpeg or .png, and the file must then
		/// open as an Image; any load exception means false. The image is disposed at once so the
		/// file isn't held open.
		/// </summary>
		public bool IsImage(string path)
		{
			if (imageFileExt.IsMatch(path.ToLower()))
			{
				try
				{
					Image image = Image.FromFile(path);
					image.Dispose();
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			return false;
		}
		/// <summary>
		/// This function loads an image at a path and resamples it to the size and locks the file
		/// </summary>
		/// <param name="path">Full path to file</param>
		/// <returns>Bitmap (null on failure)</returns>
		public static Bitmap LoadResampledBitmap(string path)
		{
			FileInfo fi = new FileInfo(path);
			Bitmap newImage = null;
			if (fi.Exists)
			{
				try
				{
					Bitmap originalImage;
					// Only the file read happens under AtomicFileStream.FileLock; resizing happens
					// outside it.
					lock (AtomicFileStream.FileLock)
					{
						originalImage = new Bitmap(path);
					}
					// FitSize gets the source size and the 1024x768 box, and its result sets the
					// size of a 24-bit RGB canvas drawn with bicubic interpolation.
					Size newSize = Geometry.FitSize(originalImage.Size, mMaxImageSize);
					newImage = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format24bppRgb);
					Graphics imageCanvas = Graphics.FromImage(newImage);
					imageCanvas.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					imageCanvas.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					imageCanvas.DrawImage(originalImage, 0, 0, newSize.Width, newSize.Height);
					originalImage.Dispose();
					imageCanvas.Dispose();
				}
				catch (Exception)
				{	
					// A missing file skips the try block and also returns null, with no log line.
					System.Diagnostics.Debug.WriteLine("LoadResampledBitmap: Failed to load image at " + path);
				}
			}
			return newImage;
		}
		/// <summary>
		/// At the limit the paste is refused with a message. Otherwise the bitmap goes into this
		/// user's folder of the album under a unique name based on Pix.jpg. The entry is added
		/// first with size 0 because SaveImage finds it by path and fills in the size and dates.
		/// Exceptions are only logged.
		/// </summary>
		public void AddBitmapToAlbum(AlbumElement album, System.Drawing.Bitmap bitmap)
		{
			if (album.FileCount >= MAX_IMAGES)
			{
				string message = "You can't have more than " + MAX_IMAGES + " pictures in an album";
				Log.Message(message, "Paste Skipped", LogType.catchable);
				MessageBox.Show(message, "Import Skipped");
				return;
			}
			try
			{
				string ownerDir = Path.Combine(album.Dir, IO.MyUsername);
				Directory.CreateDirectory(ownerDir);
				string filePath = IO.UniquePath(Path.Combine(ownerDir, "Pix.jpg"));
				FileElement fileEl = album.FilesNode.AddNewFile(Path.GetFileName(filePath), 0);
				SaveImage(bitmap, filePath);
			}
			catch (Exception e)
			{
				Log.Message(e.Message, e.StackTrace, LogType.debug);
			}

		}
		/// <summary>
		/// Puts one file into this user's folder of the album and returns its new entry, or null
		/// when a picture can't be resampled. Unless full-size sharing is on, images are resampled
		/// and saved as JPEG at quality 80; other files, and all files when full-size sharing is
		/// on, are copied unchanged.
		/// </summary>
		private FileElement CopyFile(string filePath, AlbumElement album, bool isImage)
		{
			string fileName = Path.GetFileName(filePath);
			// Browser-cache names carry a bracketed suffix. The part before the last "[" gets the
			// original extension and goes through IO.UrlDecode, e.g. "beach[1].jpg" becomes
			// "beach.jpg".
			if (filePath.IndexOf("Temporary Internet Files") > -1)
			{
				string fileTemplate = Path.GetFileNameWithoutExtension(filePath);
				fileName = IO.UrlDecode(fileTemplate.Substring(0, fileTemplate.LastIndexOf("[")) + Path.GetExtension(filePath));
			}

			string ownerDir = Path.Combine(album.Dir, IO.MyUsername);
			Directory.CreateDirectory(ownerDir);
			string targetFilePath = "";
			if (!mShareFullSizeImages && isImage)
			{
				// Only a lowercase .jpg ending is kept, so "a.JPG" or "a.jpeg" becomes "a.jpg".
				if (!fileName.EndsWith(".jpg"))
					fileName = Path.GetFileNameWithoutExtension(fileName) + ".jpg";
				Bitmap newImage = LoadResampledBitmap(filePath);
				// A picture that can't be read is skipped.
				if (newImage == null)
					return null;
				// DoEvents lets the import form repaint and take a cancel between the slow steps.
				Application.DoEvents();
				targetFilePath = IO.UniquePath(Path.Combine(ownerDir, fileName));
				ImageCodecInfo imageInfo = IO.GetEncoderInfo("image/jpeg");
				EncoderParameters eps = new EncoderParameters(1);
				long level = 80L;
				eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, level);
				newImage.Save(targetFilePath, imageInfo, eps);
				newImage.Dispose();
			}
			else
			{
				targetFilePath = IO.UniquePath(Path.Combine(ownerDir, fileName));
				Log.Message("Copying from " + filePath, " to " + targetFilePath, LogType.debug);
				File.Copy(filePath, targetFilePath, true);
			}

			// The final name is whatever IO.UniquePath chose, read back from the target path.
			fileName = Path.GetFileName(targetFilePath);
			Application.DoEvents();
			FileInfo fi = new FileInfo(targetFilePath);
			long fileSize = fi.Length;
			album.UpdateLastMod();
			// The size is taken from the written file, so for resampled images it is the JPEG's
			// size, not the source's.
			FileElement fileEl = album.FilesNode.AddNewFile(fileName, fileSize);
			fileEl.ActualSize = fileSize;
			Application.DoEvents();

			fileEl.UncacheThumbnail();
			Bitmap bitmap = fileEl.Thumbnail;
			return fileEl;
		}
		/// <summary>
		/// Imports files one at a time behind a progress form. Non-images are skipped unless the
		/// AllowFiles registry setting is on. The loop stops on cancel or once the count reaches
		/// MAX_IMAGES; then the files list is saved and every new entry is reported as a local
		/// change. Exceptions are logged and end the import. For example, with 34 files in the
		/// album and 5 selected, two are imported and the loop stops at 36.
		/// </summary>
		public void AddFilesToAlbum(string[] files, AlbumElement album)
		{
			try
			{
				ImageImportForm importForm = new ImageImportForm(files.Length);
				int imgs = album.FileCount;
				if (imgs >= MAX_IMAGES)
				{
					string message = "You can't have more than " + MAX_IMAGES + " pictures in an album";
					Log.Message(message, "Import Skipped", LogType.catchable);
					MessageBox.Show(message, "Import Skipped");
					return;
				}
				importForm.Show();
				importForm.Activate();
				importForm.Message = "Starting Import";
				ArrayList changedFiles = new ArrayList();
				foreach (string filePath in files)
				{
					string fileName = Path.GetFileName(filePath);
					importForm.Message = "Importing: " + fileName;
					bool isImage = this.IsImage(filePath);
					if (!IO.GetRegBool("AllowFiles") && !isImage)
					{
						Log.Message(fileName + " is not a valid image file", "Import Skipped", LogType.catchable);
						continue;
					}
					FileElement fileEl = album.FilesNode.GetFile(IO.MyUsername, fileName);
					// For a visible, undeleted entry with the same name, the dialog decides: Yes
					// replaces the entry without raising the count, OK adds another copy and
					// counts it, and anything else skips. A hidden or deleted entry is dropped and
					// the file re-imported.
					if (fileEl != null && !fileEl.Deleted && !fileEl.Hidden)
					{
						ReplaceSkipDialog result = new ReplaceSkipDialog(fileName + " already exists");
						DialogResult dResult = result.ShowDialog();
						if (dResult.Equals(DialogResult.Yes))
						{
							album.FilesNode.RemoveFile(fileEl);
							fileEl = CopyFile(filePath, album, isImage);
						}
						else if (dResult.Equals(DialogResult.OK))
						{
							fileEl = CopyFile(filePath, album, isImage);
							++imgs;
						}
						// else do nothing!
					}
					else
					{
						if (fileEl != null) album.FilesNode.RemoveFile(fileEl);
						fileEl = CopyFile(filePath, album, isImage);
						++imgs;
					}
					if (fileEl != null)
						changedFiles.Add(fileEl);
					importForm.Step++;
					Application.DoEvents();
					if (importForm.Cancelled)
						break;
					if (imgs >= MAX_IMAGES)
					{
						string message = "You can't have more than " + MAX_IMAGES + " pictures in an album";
						Log.Message(message, "Import Skipped", LogType.catchable);
						break;
					}
				}
				importForm.Hide();
				album.SaveFiles();
				MainWindow.AlbumManager.ChangeLocalFiles(album, changedFiles);
			}
			catch (Exception e)
			{
				Log.Message("AlbumView:AddFilesToAlbum:" + e.Message, e.StackTrace, LogType.debug);
			}
		}
		#endregion	
		#region email to a friend
		/// <summary>
		/// Draws up to four thumbnails, each 200 pixels square with 8 pixels between them, on
		/// white. The result is saved as preview.jpg in the temp folder at quality 60, and its path
		/// is returned. One icon gives 216x216, two give 424x216, and three or four give 424x424,
		/// because the row wraps after the second icon.
		/// </summary>
		private string TafPreviewPath(AlbumElement album)
		{

			int iconCount = Math.Min(album.IconCount(), 4);
			string pImg = Path.Combine(Path.GetTempPath(), "preview.jpg");
			int imgsize = 200;
			int spacing = 8;

			int pWidth = (imgsize + spacing) * ((iconCount > 1) ? 2 : 1) + spacing;
			int pHeight = (imgsize + spacing) * ((iconCount > 2) ? 2 : 1) + spacing;

			Bitmap previewImg = new Bitmap(pWidth, pHeight);
			Graphics canvas = Graphics.FromImage(previewImg);
			canvas.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			canvas.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			canvas.FillRectangle(Brushes.White, 0, 0, pWidth, pHeight);
			int x = spacing;
			int y = spacing;
			for (int i = 0; i < iconCount; i++)
			{
				FileElement f = album.GetFileAtIndex(i);
				Bitmap b = f.Thumbnail;
				// CenterSquare picks the source region of the thumbnail that is scaled into the
				// 200x200 cell.
				canvas.DrawImage(b, new Rectangle(x, y, imgsize, imgsize), Geometry.CenterSquare(b.Size, 200), GraphicsUnit.Pixel);
				if (i == 1)
				{
					y += imgsize + spacing;
					x = spacing;
				}
				else
					x += imgsize + spacing;
			}

			IO.SaveBitmap(previewImg, pImg, 60L);
			canvas.Dispose();
			previewImg.Dispose();
			return pImg;
		}
	
		/// <summary>
		/// Sends an invite addressed to this user for their own album, carrying a fresh Guid as
		/// Ticket. When the reply arrives, the callback mails the recipient using that same Ticket.
		/// </summary>
		public void TellAFriend(AlbumElement album, string to, string subject, string message)
		{
			AlbumIQ iq = AlbumIQ.InviteIQ(mJabberClient, IO.MyUsername, album.AlbumName, album.ViewOnly);
			AlbumQuery query = (AlbumQuery) iq.Query;
			AlbumElement a = query.Album;
			a.Ticket = Guid.NewGuid().ToString();
			mJabberClient.Tracker.BeginIQ(iq, new IqCB(TAFInvitationResponseCallback), new TAF(album.AlbumName, to, subject, message, a.Ticket));
		}
		/// <summary>
		/// The album is looked up under this user's own key, matching the invite built in
		/// TellAFriend. The no-image template is used only when the preview path is null.
		/// </summary>
		private void TAFInvitationResponseCallback(object sender, IQ i, object data)
		{
			TAF taf = data as TAF;
			string previewImg = TafPreviewPath(this[IO.MyUsername + "/" + taf.albumname]);
			string templateName = (previewImg == null) ? "tellafriendnoimg" : "tellafriend";
			SmtpIQ smtpIQ = SmtpIQ.GetSmtpIQ(mJabberClient, templateName, taf.toEmail, taf.subject, taf.albumname, taf.ticket, taf.message);
			if (previewImg != null)
				smtpIQ.AddImage(previewImg);
			mJabberClient.Tracker.BeginIQ(smtpIQ, new IqCB(TellAFriendCallback), null);
		}
		private void TellAFriendCallback(object sender, IQ i, object data)
		{
			Debug.WriteLine("mail sent");
		}

		#endregion
		#region save an image back
		/// <summary>
		/// Reads the last four path parts as host, album, file owner and file name; e.g.
		/// "...\owner\trip\guest\a.jpg" gives key "owner/trip" and guest's file a.jpg. Returns null
		/// for an unknown album or file.
		/// </summary>
		public FileElement FileElementAtPath(string path)
		{
			string[] comp = IO.PathComponents(path);
			string filename = comp[comp.Length-1];
			string user = comp[comp.Length-2];
			string album = comp[comp.Length-3];
			string host = comp[comp.Length-4];
			string key = host + "/" + album;
			AlbumElement a = this[key];
			if (a == null)
				return null;
			FileElement f = a.FilesNode.GetFile(user, filename);
			return f;
		}
		/// <summary>
		/// Only a file whose owner is this user may be saved back.
		/// </summary>
		public bool CanISave(string path)
		{
			FileElement f = this.FileElementAtPath(path);
			return (f != null) && IO.MyUsername == f.Owner;
		}
		/// <summary>
		/// Writes the bitmap at quality 80, then takes the entry's sizes and LastMod from the file
		/// on disk. It then bumps the album date, saves the album's files list, drops the cached
		/// thumbnail and reports the file as a local change. An entry for path must already exist,
		/// which is why AddBitmapToAlbum adds it first.
		/// </summary>
		public void SaveImage(Bitmap image, string path)
		{
			FileElement f = this.FileElementAtPath(path);
			IO.SaveBitmap(image, path, 80);
			FileInfo fi = new FileInfo(f.FullPath);
			f.ActualSize = f.FileSize = fi.Length;
			f.LastMod = fi.LastWriteTime;
			f.Album.UpdateLastMod();
			f.Album.SaveFiles();
			f.UncacheThumbnail();
			if (LocalFilesChanged != null)
			{
				ArrayList files = new ArrayList(1);
				files.Add(f);
				this.LocalFilesChanged(f.Album, files);
			}
		}
		#endregion

		#region changedFiles
		public void ChangeLocalFiles(AlbumElement album, ArrayList files)
		{
			if (LocalFilesChanged != null) LocalFilesChanged(album, files);
		}
		public void ChangeRemoteFiles(AlbumElement album, ArrayList files)
		{
			if (RemoteFilesChanged != null) RemoteFilesChanged(album, files);
		}
		#endregion
		#region album info
		/// <summary>
		/// Null entries left by DeleteAlbum are skipped. Albums where this user is still an invitee
		/// count as invitations, the rest as albums. Under 1 MB the size is shown in whole KB, e.g.
		/// 600000 bytes gives "585 KB"; above that, MB with one decimal, e.g. 1572864 gives "1.5
		/// MB".
		/// </summary>
		public override string ToString()
		{
			int albumCount = 0, inviteCount = 0, imageCount = 0, byteCount = 0;
			foreach (AlbumElement album in this.Albums)
			{
				if (album == null)
					continue;
				if (album.isInvitee(IO.MyUsername))
					++inviteCount;
				else
					++albumCount;
				imageCount += album.FileCount;
				byteCount += album.GetTotalSize();
			}
			string sizeString;
			if (byteCount < (1024 * 1024)) // less than a megabyte
				sizeString = String.Format("{0} KB",byteCount / 1024);
			else sizeString = String.Format("{0:N1} MB",(double)byteCount / 1024.0 / 1024.0);
			string ret = albumCount + " Albums, ";
			if (inviteCount > 0) ret = ret + inviteCount + " invitations, ";
			ret = ret + imageCount + " pictures, " + sizeString;
			return ret;
		}
		#endregion
		#region always accept xml file load/save
		/// <summary>
		/// Each child's name attribute becomes a key. A missing or unreadable file leaves the list
		/// empty and is only logged.
		/// </summary>
		private void LoadAlwaysAcceptUsers()
		{
			mAlwaysAcceptUsers = new Hashtable();
			try
			{
				XmlNode list = IO.LoadXmlNode(Path.Combine(IO.AppRootDir, "AlwaysAccept.xml"));
				foreach (XmlElement child in list.ChildNodes)
				{
					mAlwaysAcceptUsers[child.GetAttribute("name")] = true;
				}
			}
			catch
			{
				Log.Message("couldn't load AlwaysAccept.xml", "Shouldn't happen", LogType.debug);
			}
		}
		/// <summary>
		/// Rewrites the whole file as an alwaysaccept element with one user child per key.
		/// </summary>
		private void SaveAlwaysAcceptUsers()
		{
			XmlDocument doc = new XmlDocument();
			XmlNode root = doc.CreateElement("alwaysaccept");
			foreach (object ip in mAlwaysAcceptUsers.Keys)
			{
				string username = (string) ip;
				XmlElement childEl = doc.CreateElement("user");
				childEl.SetAttribute("name", username);
				root.AppendChild(childEl);
			}
			IO.SaveXmlNode(root, Path.Combine(IO.AppRootDir, "AlwaysAccept.xml"));
		}
		#endregion
		#region regexes
		/// <summary>
		/// Matches lowercase extensions only; IsImage lowercases the path before testing.
		/// </summary>
		private static Regex imageFileExt = new Regex(@"^.+(\.bmp|\.gif|\.jpg|\.jpeg|\.png)$");
		private static Regex mLegalEmailAddress = new Regex(@"^([0-9a-z]([-.\w]*[0-9a-z])*@(([0-9a-z])+([-\w]*[0-9a-z])*\.)+[a-z]{2,9})$");
		#endregion
	}
}
