using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using jabber.protocol;
using jabber.xml;
using bedrock.util;
using velvetia.client;
using velvetia.util;

namespace velvetia.protocol {
	/// <summary>
	/// One shared album: &lt;gallery owner name viewonly&gt; with a &lt;user name&gt; per member and
	/// an &lt;invitee name&gt; or &lt;invitee ticket&gt; per open invitation. Its pictures live in
	/// Dir (AppRootDir\owner\album), one folder per picture owner, listed in Files.xml, with each
	/// user's album comment in their folder's Comment.xml.
	/// </summary>
	[RCS("$Header$")]
	public class AlbumElement : Element, IComparable, IIconViewDatasource {
		private FilesElement mFilesNode;
		private string mMaster;
		private bool mMasterIsLocal, mUseGateway;
		private DateTime mLastMod = DateTime.Now;
		private Bitmap mPreviewStrip;

		public AlbumElement(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		internal AlbumElement(XmlDocument doc) : base("gallery", URI.ALBUM, doc) { }

		public AlbumElement(string owner, string albumName, bool viewOnly) : this(new ElementDocument()) {
			((ElementDocument)OwnerDocument).AddFactory(new Factory());
			SetAttribute("owner", owner);
			SetAttribute("name", albumName);
			if (viewOnly)
				SetAttribute("viewonly", "true");
		}

		#region attributes
		public string Owner { get { return GetAttribute("owner"); } }
		public string AlbumName { get { return GetAttribute("name"); } }
		public string Key { get { return Owner + "/" + AlbumName; } }
		public bool ViewOnly { get { return GetAttribute("viewonly").Equals("true"); } }
		/// <summary>A tell-a-friend ticket; null when there is none.</summary>
		public string Ticket {
			get { return HasAttribute("ticket") ? GetAttribute("ticket") : null; }
			set {
				if (value == null || value.Length == 0)
					RemoveAttribute("ticket");
				else
					SetAttribute("ticket", value);
			}
		}
		/// <summary>The transfer an accept asks the master to push through the gateway.</summary>
		public string ETag { get { return GetAttribute("etag"); } }
		/// <summary>The delta file a master tells a slave to fetch.</summary>
		public string DeltaFile { get { return GetAttribute("file"); } }
		#endregion

		#region sync state
		public string Master { get { return mMaster; } set { mMaster = value; } }
		public bool MasterIsLocal { get { return mMasterIsLocal; } set { mMasterIsLocal = value; } }
		public bool UseGateway { get { return mUseGateway; } set { mUseGateway = value; } }
		public DateTime LastMod { get { return mLastMod; } set { mLastMod = value; } }
		#endregion

		#region places
		public string Dir { get { return Path.Combine(Path.Combine(IO.AppRootDir, Owner), AlbumName); } }
		public string FilesPath { get { return Path.Combine(Dir, "Files.xml"); } }
		#endregion

		#region members and invitations
		public IEnumerable Members { get { return Children("user", "name", null); } }
		public int MemberCount { get { return Children("user", "name", null).Count; } }
		public bool isOwner(string user) { return Owner.Equals(user); }
		public bool isMember(string user) { return Children("user", "name", user).Count > 0; }
		/// <summary>Invited by name, or holding a ticket the album still lists, and not yet in.</summary>
		public bool isInvitee(string user) {
			if (isOwner(user) || isMember(user))
				return false;
			return Children("invitee", "name", user).Count > 0 || (Ticket != null && Children("invitee", "ticket", Ticket).Count > 0);
		}
		/// <summary>Joining uses up the user's invitation by name.</summary>
		public void AddMember(string user) {
			Remove(Children("invitee", "name", user));
			if (!isMember(user))
				AppendChild(new UserElement(user, OwnerDocument));
		}
		public void RemoveMember(string user) { Remove(Children("user", "name", user)); }
		public void AddInvitee(string user) {
			if (Children("invitee", "name", user).Count == 0)
				((XmlElement)AppendChild(new Element("invitee", URI.ALBUM, OwnerDocument))).SetAttribute("name", user);
		}
		public void RemoveInviteeByTicket(string ticket) {
			if (ticket != null)
				Remove(Children("invitee", "ticket", ticket));
		}
		/// <summary>The child elements of that name, those whose attr is value (any, when null).</summary>
		private ArrayList Children(string name, string attr, string value) {
			ArrayList list = new ArrayList();
			foreach (XmlNode n in ChildNodes)
				if (n.LocalName == name && n.NamespaceURI == URI.ALBUM && (value == null || ((XmlElement)n).GetAttribute(attr) == value))
					list.Add(n);
			return list;
		}
		private void Remove(ArrayList nodes) {
			foreach (XmlNode n in nodes)
				RemoveChild(n);
		}
		/// <summary>Keeps the album as this user last knew it in Dir\Members.xml.</summary>
		public void SaveMembersFile() {
			Directory.CreateDirectory(Dir);
			IO.SaveXmlNode(this, Path.Combine(Dir, "Members.xml"));
		}
		#endregion

		#region files
		public FilesElement FilesNode {
			get { return mFilesNode; }
			set {
				mFilesNode = value;
				if (value != null)
					value.Album = this;
			}
		}
		public ArrayList FilesArray { get { return (mFilesNode == null) ? new ArrayList() : mFilesNode.FilesArray; } }
		public ArrayList AllFilesArray { get { return (mFilesNode == null) ? new ArrayList() : mFilesNode.AllFilesArray; } }
		public int FileCount { get { return FilesArray.Count; } }
		public FileElement GetFileAtIndex(int i) { return (FileElement)FilesArray[i]; }
		public void SaveFiles() { IO.SaveXmlNode(mFilesNode, FilesPath); }
		public void UpdateLastMod() {
			foreach (FileElement f in AllFilesArray)
				if (f.LastMod > mLastMod)
					mLastMod = f.LastMod;
		}
		public int GetTotalSize() {
			int size = 0;
			foreach (FileElement f in FilesArray)
				size += (int)f.FileSize;
			return size;
		}
		/// <summary>Marks the files at those icon indices deleted; the indices then shift.</summary>
		public void DeleteIcons(int[] indices) {
			ArrayList files = new ArrayList();
			foreach (int i in indices)
				files.Add(GetFileAtIndex(i));
			foreach (FileElement f in files)
				f.DeleteFile();
			mFilesNode.SortAndCacheFiles();
			SaveFiles();
		}
		public PictureProperties PictureProperties(int i) { return new PictureProperties(GetFileAtIndex(i)); }
		#endregion

		#region comments
		/// <summary>Each user's comment, by username, from their Comment.xml.</summary>
		public Hashtable Comments {
			get {
				Hashtable comments = new Hashtable();
				if (Directory.Exists(Dir))
					foreach (string dir in Directory.GetDirectories(Dir)) {
						string path = Path.Combine(dir, "Comment.xml");
						if (File.Exists(path))
							comments[Path.GetFileName(dir)] = IO.LoadXmlNode(path);
					}
				return comments;
			}
		}
		public CommentElement GetComment(string user) { return (CommentElement)Comments[user]; }
		/// <summary>Setting it writes my Comment.xml and lists it in Files.xml, so it is shared.</summary>
		public string MyComment {
			get {
				CommentElement c = GetComment(IO.MyUsername);
				return (c == null) ? "" : c.Body;
			}
			set {
				string path = Path.Combine(Path.Combine(Dir, IO.MyUsername), "Comment.xml");
				IO.SaveXmlNode(new CommentElement(value, new XmlDocument()), path);
				long size = new FileInfo(path).Length;
				FileElement f = mFilesNode.GetFile(IO.MyUsername, "Comment.xml");
				if (f == null)
					f = mFilesNode.AddNewFile("Comment.xml", size);
				f.FileSize = f.ActualSize = size;
				f.LastMod = DateTime.Now;
				SaveFiles();
			}
		}
		#endregion

		#region display
		public string Details {
			get {
				StringBuilder sb = new StringBuilder();
				sb.Append("<body>");
				sb.Append("<span style='font-size:12pt'>" + IO.XmlEncode(AlbumName) + "</span><br/>");
				sb.Append("<b>Owner:</b> " + IO.XmlEncode(Owner) + "<br/>");
				sb.Append("<b>Members:</b>");
				foreach (UserElement u in Members)
					sb.Append(" " + IO.XmlEncode(u.Username));
				sb.Append("<br/>");
				sb.Append(FileCount + " pictures, " + (GetTotalSize() / 1024) + " KB<br/>");
				sb.Append("<b>Modified:</b> " + LastMod.ToShortDateString());
				sb.Append("</body>");
				return sb.ToString();
			}
		}
		/// <summary>Up to four 32x32 thumbnails side by side, for the album list.</summary>
		public Bitmap PreviewStrip {
			get {
				if (mPreviewStrip == null)
					UpdatePreviewStrip();
				return mPreviewStrip;
			}
		}
		public void UpdatePreviewStrip() {
			Bitmap strip = new Bitmap(128, 32);
			Graphics g = Graphics.FromImage(strip);
			g.Clear(Color.White);
			for (int i = 0; i < Math.Min(4, FileCount); i++) {
				Bitmap thumb = GetFileAtIndex(i).Thumbnail;
				g.DrawImage(thumb, Geometry.FitSizeCenteredIn(thumb.Size, new Rectangle(i * 32, 0, 32, 32)));
			}
			g.Dispose();
			mPreviewStrip = strip;
		}
		#endregion

		#region icon datasource
		public int IconCount() { return FileCount; }
		public Bitmap IconImage(int i) { return GetFileAtIndex(i).Thumbnail; }
		public bool IconIsMissing(int i) { return GetFileAtIndex(i).MissingThumbnail; }
		public string ImagePath(int i) { return GetFileAtIndex(i).FullPath; }
		/// <summary>New or changed since this user last opened it.</summary>
		public bool IconIsHighlighted(int i) { return !GetFileAtIndex(i).SeenSinceLastmod; }
		public string IconCaption(int i) {
			FileElement f = GetFileAtIndex(i);
			return (f.Caption == null) ? f.Filename : f.Caption;
		}
		public void SetIconCaption(int i, string caption) {
			GetFileAtIndex(i).Caption = caption;
			SaveFiles();
		}
		/// <summary>Only a picture's owner changes it.</summary>
		public bool CanEditCaption(int i) { return GetFileAtIndex(i).Owner.Equals(IO.MyUsername); }
		public string Tip(int i) {
			FileElement f = GetFileAtIndex(i);
			return IconCaption(i) + "\n" + f.Owner + ", " + (f.FileSize / 1024) + " KB";
		}
		#endregion

		public int CompareTo(object o) { return Key.CompareTo(((AlbumElement)o).Key); }
	}
}
