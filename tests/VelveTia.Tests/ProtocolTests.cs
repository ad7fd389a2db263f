/*
 * Checks the protocol element classes: album membership and invitations, loading saved album XML
 * back as typed elements, the file list's filtering and sorting, and the naming of free file
 * paths. Parse loads text through the protocol Factory so elements come back as their typed
 * classes, which the casts rely on.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;
using jabber.xml;
using velvetia.protocol;
using velvetia.util;

namespace velvetia.tests
{
	public class ProtocolTests
	{
		static XmlElement Parse(string xml)
		{
			ElementDocument doc = new ElementDocument();
			doc.AddFactory(new Factory());
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		[Fact]
		public void AlbumMembershipAndInvitations()
		{
			AlbumElement album = (AlbumElement)Parse(
				"<gallery xmlns='velvetia:gallery' owner='ann' name='Trip'><user name='bob'/><invitee name='cat'/><invitee ticket='T1'/></gallery>");
			// The owner counts as neither a member nor an invitee.
			Assert.True(album.isOwner("ann") && !album.isMember("ann") && !album.isInvitee("ann"));
			Assert.True(album.isMember("bob") && !album.isInvitee("bob"));
			Assert.True(album.isInvitee("cat") && !album.isMember("cat"));
			// A ticket makes whoever holds it an invitee, until the album no longer lists it.
			Assert.False(album.isInvitee("dan"));
			// dan is not named anywhere, so he passes the next check only through the invitee
			// entry that carries ticket T1.
			album.Ticket = "T1";
			Assert.True(album.isInvitee("dan"));
			album.RemoveInviteeByTicket("T1");
			Assert.False(album.isInvitee("dan"));
			// Joining uses up the invitation by name.
			album.AddMember("cat");
			Assert.True(album.isMember("cat") && !album.isInvitee("cat"));
			// bob and cat are the two members.
			Assert.Equal(2, album.MemberCount);
			album.RemoveMember("bob");
			Assert.False(album.isMember("bob"));
		}

		[Fact]
		public void SavedAlbumsLoadTyped()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			File.WriteAllText(path, "<query xmlns='velvetia:gallery'>\n  <gallery owner='ann' name='Trip'>\n    <user name='bob'/>\n  </gallery>\n</query>\n");
			// The saved file is indented, yet the query has one child, so the whitespace between
			// elements is not kept as nodes.
			XmlNode loaded = IO.LoadXmlNode(path);
			AlbumElement album = ((AlbumQuery)loaded).Album;
			// The album key joins the owner and the name with a slash.
			Assert.Equal("ann/Trip", album.Key);
			Assert.IsType<UserElement>(album.FirstChild);
			Assert.Equal(1, loaded.ChildNodes.Count);
			// Saving and loading again keeps bob as a typed member.
			IO.SaveXmlNode(loaded, path);
			Assert.Equal("bob", ((UserElement)((AlbumQuery)IO.LoadXmlNode(path)).Album.FirstChild).Username);
			File.Delete(path);
		}

		[Fact]
		public void TheFileListShowsLiveFilesNewestFirstAndImportsReplace()
		{
			// The username setting matches the album owner, ann. The album name gets a random
			// suffix so LoadFiles starts from an empty list.
			IO.SetReg("username", "ann");
			AlbumElement album = new AlbumElement("ann", "Files" + Guid.NewGuid().ToString("N"), false);
			FilesElement files = FilesElement.LoadFiles(album);
			album.FilesNode = files;
			Assert.Empty(files.AllFilesArray);
			FileElement older = files.AddNewFile("old.jpg", 10);
			older.LastMod = DateTime.Now.AddDays(-1);
			FileElement newer = files.AddNewFile("new.jpg", 20);
			files.AddNewFile("Comment.xml", 5);
			files.AddNewFile("gone.jpg", 5).Deleted = true;
			files.SortAndCacheFiles();
			// FilesArray leaves out Comment.xml and the deleted file and puts the newer LastMod
			// first, while AllFilesArray still holds all four.
			Assert.Equal(new object[] { newer, older }, files.FilesArray.ToArray());
			Assert.Equal(4, files.AllFilesArray.Count);

			FileElement remote = (FileElement)Parse("<file xmlns='velvetia:files' owner='ann' name='old.jpg' size='99' lastmod='2026-01-01 00:00:00Z'/>");
			// Importing a file with the same owner and name replaces the entry: GetFile returns
			// the same object, the size is the imported 99, and the count stays at four.
			FileElement imported = files.ImportFile(remote);
			Assert.Same(imported, files.GetFile("ann", "old.jpg"));
			Assert.Equal(99, imported.FileSize);
			Assert.Equal(4, files.AllFilesArray.Count);
		}

		[Fact]
		public void UniquePathCountsUpPastTakenNames()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			string pix = Path.Combine(dir, "Pix.jpg");
			Assert.Equal(pix, IO.UniquePath(pix));
			File.WriteAllText(pix, "");
			File.WriteAllText(Path.Combine(dir, "Pix1.jpg"), "");
			// With Pix.jpg and Pix1.jpg taken, the number goes before the extension and counts up
			// to Pix2.jpg; a free path comes back unchanged.
			Assert.Equal(Path.Combine(dir, "Pix2.jpg"), IO.UniquePath(pix));
			Directory.Delete(dir, true);
		}
	}
}
