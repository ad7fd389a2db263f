/*
 * Checks album sharing end to end between the signed-on client and other accounts. It covers
 * invitations, joining, tell-a-friend mail, accepting, declining and leaving, chat and presence,
 * received pictures, reminders, removing users, and syncing with a member on another machine. The
 * other side is either a second JabberClient sending album queries itself, or a SecondMachine
 * running the program. Each test starts from a new user name, so albums and rosters from other
 * tests stay apart. Most results arrive from the server asynchronously, so they are waited for
 * rather than read right after the step that causes them.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using jabber.client;
using jabber.protocol.client;
using velvetia.client;
using velvetia.protocol;
using velvetia.util;
using static velvetia.tests.SecondMachine;

namespace velvetia.tests
{
	public class SharingTests
	{
		/// <summary>
		/// Invites a registered user and a name with no account in one call. The refusal for the
		/// unknown name comes back as a message box whose text is captured. The invitee then lists
		/// and joins the album over his own connection.
		/// </summary>
		[Fact]
		public void AnInvitedUserJoinsAndAnUnknownOneIsRefused()
		{
			Ui.SignOn(Ui.NewUser("own"));
			string owner = IO.MyUsername, bob = Ui.NewUser("bob");
			JabberClient his = Jabber.SignOn(bob);
			AlbumElement album = AlbumTests.CreateAlbum("Shared");

			string refusal = null;
			// This is set before the invitation, because the refusal for the unknown name raises
			// the box while that invitation is running.
			Ui.Answer("MessageBoxForm", b => { refusal = Ui.Field<string>(b, "msgbox_text"); b.DialogResult = System.Windows.Forms.DialogResult.OK; });
			// The unknown name is built from bob's name (for bob named x it is "nobodyx"), so it
			// cannot match an account that really exists.
			Ui.Do(() => MainWindow.AlbumManager.InviteUsers(album, new ArrayList(new string[] { bob, "nobody" + bob })));
			// Both are waited for together, since the invitation and the refusal come back
			// independently.
			Ui.WaitFor("the invitation", () => album.isInvitee(bob) && refusal != null);
			Assert.Contains("no user named nobody" + bob, refusal);

			// Bob's list shows the invitation; he joins, and the owner's album gets him as a member.
			AutoResetEvent answered = new AutoResetEvent(false);
			IQ list = null;
			// An AutoResetEvent clears itself after a successful WaitOne, so the same event serves
			// first the list query and then the join; the 5000 ms limit fails the test if no
			// answer comes.
			his.Tracker.BeginIQ(new AlbumIQ(his.Document), (s, iq, d) => { list = iq; answered.Set(); }, null);
			Assert.True(answered.WaitOne(5000));
			// Before joining, the listed album has bob only as an invitee.
			Assert.True(((AlbumQuery)list.Query).Album.isInvitee(bob));
			his.Tracker.BeginIQ(AlbumIQ.JoinIQ(his, owner, "Shared"), (s, iq, d) => answered.Set(), null);
			Assert.True(answered.WaitOne(5000));
			// The owner's own AlbumElement changes only when the join is relayed back; the invitee
			// flag must clear too, so bob is never both.
			Ui.WaitFor("bob as a member", () => album.isMember(bob) && !album.isInvitee(bob));
			his.Close();
		}

		/// <summary>
		/// Sends tell-a-friend for an album of two pictures and reads the mail produced. It checks
		/// the preview picture's size and the link, then lets a new user start the program with
		/// that link on a SecondMachine, which must make him a member.
		/// </summary>
		[Fact]
		public void TellAFriendMailsAPreviewAndItsLinkAdmitsTheFriend()
		{
			Ui.SignOn(Ui.NewUser("taf"));
			// The address is built from the owner's name, so the mail can later be found by its To
			// line alone.
			string owner = IO.MyUsername, email = owner + "@friends.example";
			MainWindow main = MainWindow.Instance;
			AlbumElement album = AlbumTests.CreateAlbum("Party");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { AlbumTests.Picture("a.jpg", 40, 30, System.Drawing.Color.Red), AlbumTests.Picture("b.jpg", 40, 30, System.Drawing.Color.Blue) }, album));
			Ui.Do(() => main.SelectAlbum(album));
			// The form's handling is set up before the menu click that opens it.
			Ui.Answer("TellAFriendForm", d =>
			{
				Ui.Field<TextBox>(d, "toTextBox").Text = email;
				Ui.Field<TextBox>(d, "messageTextBox").Text = "Come and see";
				Ui.Click(d, "sendButton");
			});
			Ui.Click(main, "tellAFriendMenuItem");
			// The preview file the mail names is resolved against the mail's own directory.
			string mailPath = Jabber.Mail("To: " + email), mail = File.ReadAllText(mailPath);
			Assert.Contains("Template: tellafriend\n", mail);
			Assert.Contains("Come and see", mail);
			// The preview holds the two pictures side by side.
			string picture = mail.Split(new string[] { "Picture: " }, StringSplitOptions.None)[1].Split('\n')[0];
			// Two 40 by 30 pictures must give a preview of exactly 424 by 216 pixels.
			using (System.Drawing.Bitmap preview = new System.Drawing.Bitmap(Path.Combine(Path.GetDirectoryName(mailPath), picture)))
				Assert.Equal(new System.Drawing.Size(424, 216), preview.Size);
			string link = mail.Split(new string[] { "Link: " }, StringSplitOptions.None)[1].Split('\n')[0];
			// The link must carry the scheme, the owner and the album name, followed by one more
			// segment.
			Assert.StartsWith("velvetia://" + owner + "/Party/", link);

			// A click on the link starts the friend's VelveTia with it, which joins the album.
			string friend = Ui.NewUser("friend");
			// The friend needs an account before the second machine's client can sign on as him.
			Jabber.Register(friend);
			using (SecondMachine machine = new SecondMachine(friend))
			{
				machine.Start("./velvetia " + link);
				// 120000 ms leaves time for the second program to start, connect and join.
				Ui.WaitFor("the friend's membership", () => album.isMember(friend), 120000);
			}
		}

		/// <summary>
		/// Pal creates two albums and invites the user over his own connection. One album is
		/// accepted with always-accept ticked and the other is declined. Then leaving the album,
		/// automatic acceptance of a third album, the member's context menu and the owner's
		/// deletion are checked.
		/// </summary>
		[Fact]
		public void InvitationsAreAcceptedOrDeclinedAndAlbumsAreLeftOrDeleted()
		{
			string pal = Ui.NewUser("pal");
			JabberClient his = Jabber.SignOn(pal);
			Ui.SignOn(Ui.NewUser("inv"));
			string me = IO.MyUsername;
			MainWindow main = MainWindow.Instance;
			foreach (string name in new string[] { "One", "Two" })
			{
				// The invitation names the album created by the call just before it, so the two
				// calls stay in this order.
				Jabber.Ask(his, AlbumIQ.CreateIQ(his, name, false));
				Jabber.Ask(his, AlbumIQ.InviteIQ(his, me, name, false));
			}
			// Other owners' albums are keyed as owner name, a slash, then album name, for example
			// pal's name followed by "/One".
			Ui.WaitFor("the invitations", () => MainWindow.AlbumManager[pal + "/One"] != null && MainWindow.AlbumManager[pal + "/Two"] != null);
			AlbumElement one = Ui.Run(() => MainWindow.AlbumManager[pal + "/One"]), two = Ui.Run(() => MainWindow.AlbumManager[pal + "/Two"]);
			Assert.True(one.isInvitee(me));
			// The log's items are joined with "|", so one Contains check covers every line.
			Assert.Contains("New Invitation", Ui.Run(() => string.Join("|", new ArrayList(Ui.Field<ListBox>(Log.Progress, "logListBox").Items).ToArray())));

			AlbumView view = Ui.Field<AlbumView>(main, "albumView");
			InvitationControl invitation = Ui.Field<InvitationControl>(view, "invitationControl");
			Ui.Do(() => main.SelectAlbum(one));
			// The box is ticked before Accept, so accepting also records pal as always accepted,
			// which is checked right after.
			Ui.Do(() => Ui.Field<CheckBox>(invitation, "alwaysAcceptCheckBox").Checked = true);
			Ui.Click(invitation, "AcceptButton");
			Ui.WaitFor("the membership", () => one.isMember(me) && !one.isInvitee(me));
			Assert.True(Ui.Run(() => MainWindow.AlbumManager.AlwaysAcceptForUser(pal)));
			Ui.Do(() => main.SelectAlbum(two));
			Ui.Click(invitation, "DeclineButton");
			// Declining must remove both the album's entry and its folder on disk.
			Ui.WaitFor("the declined album gone", () => MainWindow.AlbumManager[pal + "/Two"] == null && !Directory.Exists(two.Dir));

			// Leaving takes the album away here and from the owner's list of members.
			Ui.Do(() => { main.SelectAlbum(one); view.leaveAlbumMenuItem_Click(null, null); });
			Ui.WaitFor("the album left", () => MainWindow.AlbumManager[pal + "/One"] == null);
			// Pal's own album list from the server must show the user as neither member nor
			// invitee in any album.
			AlbumQuery albums = (AlbumQuery)Jabber.Ask(his, new AlbumIQ(his.Document)).Query;
			foreach (System.Xml.XmlNode a in albums.ChildNodes)
				Assert.False(((AlbumElement)a).isMember(me) || ((AlbumElement)a).isInvitee(me));

			// Always-accept takes the next invitation from the owner in; his deleting the album
			// takes the member's copy away.
			Jabber.Ask(his, AlbumIQ.CreateIQ(his, "Three", false));
			Jabber.Ask(his, AlbumIQ.InviteIQ(his, me, "Three", false));
			// No Accept click is made here; the always-accept setting from before must bring the
			// album in with the user as a member.
			Ui.WaitFor("the album accepted", () => MainWindow.AlbumManager[pal + "/Three"] != null && MainWindow.AlbumManager[pal + "/Three"].isMember(me));
			// The folder path is kept now, since the album's entry is gone by the time its folder
			// is checked.
			string copy = Ui.Run(() => MainWindow.AlbumManager[pal + "/Three"].Dir);
			// A member's context menu on the album: new album, leave and add pictures, but no inviting.
			ListView albumList = Ui.Field<ListView>(main, "albumList");
			Ui.Do(() => { main.SelectAlbum(MainWindow.AlbumManager[pal + "/Three"]); Ui.Call(albumList.ContextMenu, "OnPopup", EventArgs.Empty); });
			// Skip(1) passes over the first menu item; the string pins the Enabled state of items
			// two to six, in order.
			Assert.Equal("True False False True True", Ui.Run(() => string.Join(" ", albumList.ContextMenu.MenuItems.Cast<MenuItem>().Skip(1).Take(5).Select(i => i.Enabled))));
			// The owner's deletion takes the row away with no row selected too.
			Ui.Do(() => { foreach (ListViewItem row in albumList.Items) row.Selected = false; });
			// The owner leaving his own album is the deletion that the member's side sees.
			Jabber.Ask(his, AlbumIQ.LeaveIQ(his, pal, "Three"));
			// The entry, the folder and the list row must all be gone; the row is found by the Key
			// of the AlbumElement in its Tag.
			Ui.WaitFor("the member's copy gone", () => MainWindow.AlbumManager[pal + "/Three"] == null && !Directory.Exists(copy) && !albumList.Items.Cast<ListViewItem>().Any(row => ((AlbumElement)row.Tag).Key == pal + "/Three"));
			his.Close();
		}

		/// <summary>
		/// Follows pal from the offline list to the online list. It checks the users' menu, opens
		/// chat both ways and exchanges a message each way. It then sees pal go idle and go offline
		/// again.
		/// </summary>
		[Fact]
		public void OnlineUsersChatGoIdleAndSignOff()
		{
			string pal = Ui.NewUser("pal");
			Jabber.Register(pal);
			Ui.SignOn(Ui.NewUser("chat"));
			MainWindow main = MainWindow.Instance;
			ListView online = Ui.Field<ListView>(main, "onlineUsersListView"), offline = Ui.Field<ListView>(main, "offlineUsersListView");
			// Finds pal's row by its text in the given list, or returns null. Online means a row
			// in the online list and none in the offline one.
			Func<ListView, ListViewItem> palIn = list => Ui.Run(() => { foreach (ListViewItem i in list.Items) if (i.Text == pal) return i; return null; });
			Assert.NotNull(palIn(offline));

			JabberClient his = Jabber.SignOn(pal);
			// Presence with show "chat", which moves pal to the online list.
			his.Presence(PresenceType.available, "10.1.1.2/ext/52225/s/20260101T00:00:01/open", "chat", 0);
			Ui.WaitFor("pal online", () => palIn(online) != null && palIn(offline) == null);
			// The users' context menu: with nobody chosen its items are off; choosing pal turns
			// chat and always-accept on again.
			ContextMenu menu = Ui.Run(() => online.ContextMenu);
			// With every row deselected, the list click and the menu's popup run so the menu works
			// out its items for an empty selection.
			Ui.Do(() => { foreach (ListViewItem i in online.Items) i.Selected = false; Ui.Call(main, "usersListView_Click", online, EventArgs.Empty); Ui.Call(menu, "OnPopup", EventArgs.Empty); });
			Assert.False(Ui.Run(() => menu.MenuItems[0].Enabled || menu.MenuItems[3].Enabled));
			Ui.Do(() => { palIn(online).Selected = true; Ui.Call(menu, "OnPopup", EventArgs.Empty); });
			Assert.True(Ui.Run(() => menu.MenuItems[0].Enabled && menu.MenuItems[1].Enabled));
			// The chat opens from the menu and from a double-click on the user.
			foreach (string open in new string[] { "chatUserMenuItem_Click", "onlineUsersListView_DoubleClick" })
			{
				// Each pass hides the chat window first, so its Visible state afterwards shows
				// that this handler opened it.
				ListViewItem item = palIn(online);
				Ui.Do(() =>
				{
					ChatWindow.GetWindow(MainWindow.JabberClient, pal).Hide();
					item.Selected = true;
					Ui.Call(main, "usersListView_Click", online, EventArgs.Empty);
					Ui.Call(main, open, online, EventArgs.Empty);
				});
				Assert.True(Ui.Run(() => ChatWindow.GetWindow(MainWindow.JabberClient, pal).Visible));
			}
			string heard = null;
			// The handler is attached before the reply is sent, so the reply cannot be missed.
			his.OnMessage += (s, m) => heard = m.Body;
			his.Message(IO.MyUsername + "@" + Jabber.Server, "Hello there");
			ChatWindow chat = null;
			// chat is assigned inside the condition, so the later step types into the same window
			// that showed the message.
			Ui.WaitFor("the chat window", () => (chat = ChatWindow.GetWindow(MainWindow.JabberClient, pal)).Visible && Ui.Field<RichTextBox>(chat, "historyTextBox").Text.Contains("Hello there"));
			Ui.Do(() => { Ui.Field<TextBox>(chat, "messageTextBox").Text = "Hi back"; Ui.Click(chat, "sendButton"); });
			for (DateTime until = DateTime.Now.AddSeconds(5); heard == null && DateTime.Now < until; )
				Thread.Sleep(100);
			// heard is written by pal's message event; the loop above waits up to 5 seconds for
			// it, and null fails here.
			Assert.Equal("Hi back", heard);

			// Show "xa" is what turns pal's icon to the idle one.
			his.Presence(PresenceType.available, "10.1.1.2/ext/52225/s/20260101T00:00:01/open", "xa", 0);
			// The idle icon is the third of the users' icons.
			Ui.WaitFor("pal idle", () => palIn(online).ImageIndex == 2);
			// Closing pal's connection must move him back to the offline list.
			his.Close();
			Ui.WaitFor("pal offline", () => palIn(offline) != null && palIn(online) == null);
		}

		[Fact]
		public void ReceivedPicturesPopUpOpenOnAClickAndShowAsTransfers()
		{
			// The Welcome album's pictures come in again at sign-on when they are missing.
			string welcome = Path.Combine(IO.AppRootDir, "VelveTia", "Welcome");
			// Deleting the Welcome folder makes sign-on fetch its pictures again, and that
			// incoming transfer raises the pop-up.
			if (Directory.Exists(welcome))
				Directory.Delete(welcome, true);
			Ui.SignOn(Ui.NewUser("pop"));
			NotifyPictureForm popup = Ui.Run(() => NotifyPictureForm.Instance());
			FileElement shown = null;
			// The pop-up's current file is captured inside the condition, so it is read only once
			// the pop-up is showing.
			Ui.WaitFor("the pop-up", () => popup.Visible && (shown = Ui.Field<FileElement>(popup, "mCurrentFile")) != null);
			Ui.Do(() => Ui.Call(popup, "NotifyPictureForm_Click", popup, EventArgs.Empty));
			// Clicking the pop-up must open a picture window showing that same file.
			Assert.Equal(shown.FullPath, Ui.Run(() => Ui.Field<PictureView>(Ui.Newest("PictureWindow"), "pictureView").ImagePath));

			Ui.Do(() => Ui.Call(MainWindow.Instance, "progressMenuItem_Click", null, EventArgs.Empty));
			Assert.True(Ui.Run(() => Log.Progress.Visible));
			ListView transfers = Ui.Field<ListView>(Log.Progress, "transfersListView");
			// The file's row must show "receiving" in column 2 and "done" in column 3.
			Assert.True(Ui.Run(() =>
			{
				foreach (ListViewItem row in transfers.Items)
					if (row.Text == shown.Filename && row.SubItems[2].Text == "receiving" && row.SubItems[3].Text == "done")
						return true;
				return false;
			}));
			Ui.Do(Log.Progress.Hide);
		}

		/// <summary>
		/// Invites mem while he is offline, which is expected to send a notify mail to his vCard
		/// address. Once mem has joined, a reminder mail is sent to him. Deleting users is then
		/// tried on both mem and a stranger; only the stranger, who shares no album, may be
		/// removed.
		/// </summary>
		[Fact]
		public void MailsOfflineMembersAndRemovesOnlyUnsharedUsers()
		{
			string mem = Ui.NewUser("mem"), stranger = Ui.NewUser("str");
			JabberClient his = Jabber.SignOn(mem);
			// The email address in the vCard is where the notify and remind mails are expected to
			// go.
			Jabber.SetVCard(his, "Mem", "Ber", mem + "@members.example");
			// Closing the connection leaves mem offline when he is invited.
			his.Close();
			Jabber.Register(stranger);
			Ui.SignOn(Ui.NewUser("rem"));
			string me = IO.MyUsername;
			MainWindow main = MainWindow.Instance;
			AlbumElement album = AlbumTests.CreateAlbum("Kept");
			Ui.Do(() => MainWindow.AlbumManager.InviteUsers(album, new ArrayList(new string[] { mem })));
			Jabber.Mail("To: " + mem + "@members.example", "Template: notify");
			his = Jabber.SignOn(mem);
			Jabber.Ask(his, AlbumIQ.JoinIQ(his, me, "Kept"));
			his.Close();
			Ui.WaitFor("the member", () => album.isMember(mem));

			ListView offline = Ui.Field<ListView>(main, "offlineUsersListView");
			// Selects the album, selects only the named user's row in the offline list, raises the
			// list click, then calls the named menu handler.
			Action<string, string> click = (user, item) => Ui.Do(() =>
			{
				main.SelectAlbum(album);
				foreach (ListViewItem i in offline.Items)
					i.Selected = i.Text == user;
				Ui.Call(main, "usersListView_Click", offline, EventArgs.Empty);
				Ui.Call(main, item, null, EventArgs.Empty);
			});
			click(mem, "sendEmailReminderMenuItem_Click");
			Jabber.Mail("To: " + mem + "@members.example", "Template: remind", "Album: Kept");
			// Both deletions are requested; the wait below expects mem to stay, since he shares
			// the album.
			click(mem, "deleteUserMenuItem_Click");
			click(stranger, "deleteUserMenuItem_Click");
			Ui.WaitFor("the stranger removed", () => Ui.Run(() =>
			{
				string names = "";
				foreach (ListViewItem i in offline.Items)
					names += i.Text + " ";
				// Names are joined with spaces and searched as one text.
				return names.Contains(mem) && !names.Contains(stranger);
			}));
		}

		/// <summary>
		/// With neither side open, the transfers go through the gateway: another program holds
		/// each one's port, so the service's call back goes unanswered, and the member reaches the
		/// service from an address other than his own, as from behind a router.
		/// </summary>
		[Theory, InlineData(false), InlineData(true)]
		public void AnAlbumSyncsWithAMemberOnAnotherMachine(bool neitherOpen)
		{
			// The member runs VelveTia on the README's second machine; this side then reaches the
			// service at the address the member reaches it by.
			string member = Ui.NewUser("far");
			// The machine is created before the try block, so the finally block always disposes of
			// it.
			SecondMachine machine = new SecondMachine(member);
			// Points the service's host name in /etc/hosts from the loopback address to the
			// address the member's side uses; the finally block writes it back.
			Shell("sed \"s/^127.0.0.1 users.snapshare.example/10.200.0.1 users.snapshare.example/\" /etc/hosts > /tmp/hosts.near && cat /tmp/hosts.near > /etc/hosts");
			System.Diagnostics.Process nearPort = null, farPort = null;
			// A Python one-liner that binds and listens on port 52225 and then sleeps 600 seconds,
			// holding that port for the whole run.
			string hold = "python3 -c \"import socket, time; s = socket.socket(); s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1); s.bind((str(), 52225)); s.listen(1); time.sleep(600)\"";
			// Mono's web requests keep a host's address for two minutes.
			int dnsRefresh = System.Net.ServicePointManager.DnsRefreshTimeout;
			// A zero refresh makes the rewritten hosts entry take effect at once; the old value is
			// restored in the finally block.
			System.Net.ServicePointManager.DnsRefreshTimeout = 0;
			try
			{
				// Ends the session, holds port 52225 on both sides (the far one inside the
				// velvetia2 namespace), and gives the far side a second address as its source for
				// the subnet. The pause gives the holders a second to bind.
				if (neitherOpen)
				{
					Ui.Do(Ui.EndSession);
					nearPort = Shell("exec " + hold, false);
					farPort = Shell("exec ip netns exec velvetia2 " + hold, false);
					Shell("ip netns exec velvetia2 ip addr add 10.200.0.3/24 dev vt-guest && ip netns exec velvetia2 ip route replace 10.200.0.0/24 dev vt-guest src 10.200.0.3");
					Thread.Sleep(1000);
				}
				Ui.SignOn(Ui.NewUser("near"));
				string owner = IO.MyUsername;
				// The member is new since the owner signed on.
				Jabber.Register(member);
				AlbumElement album = AlbumTests.CreateAlbum("Sync");
				Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { AlbumTests.Picture("a.jpg", 40, 30, System.Drawing.Color.Red) }, album));
				Ui.Do(() => MainWindow.AlbumManager.InviteUsers(album, new ArrayList(new string[] { member })));
				JabberClient his = Jabber.SignOn(member);
				Jabber.Ask(his, AlbumIQ.JoinIQ(his, owner, "Sync"));
				his.Close();
				Ui.WaitFor("the member", () => album.isMember(member));

				// The member has a picture of his own in the album, which goes to the owner.
				string farAlbum = Path.Combine(machine.Home, "VelveTia", owner, "Sync");
				// The member's own picture goes into a folder named after him under his copy of
				// the album, and Files.xml lists it with its size.
				Directory.CreateDirectory(Path.Combine(farAlbum, member));
				File.Copy(AlbumTests.Picture("c.jpg", 30, 40, System.Drawing.Color.Green), Path.Combine(farAlbum, member, "c.jpg"));
				long size = new FileInfo(Path.Combine(farAlbum, member, "c.jpg")).Length;
				string files = Path.Combine(farAlbum, "Files.xml");
				// lastmod uses the "u" format, which is UTC written in sortable form.
				File.WriteAllText(files, "<files xmlns=\"velvetia:files\"><file owner=\"" + member + "\" name=\"c.jpg\" size=\"" + size +
					"\" lastmod=\"" + DateTime.UtcNow.ToString("u") + "\" actualsize=\"" + size + "\" /></files>");
				machine.Start("./velvetia");
				ListView online = Ui.Field<ListView>(MainWindow.Instance, "onlineUsersListView");
				Ui.WaitFor("the member online", () => online.Items.Cast<ListViewItem>().Any(i => i.Text == member), 90000);
				string copy = Path.Combine(farAlbum, owner);
				// Checks for a file in the owner's folder inside the member's copy of the album.
				Func<string, bool> there = name => File.Exists(Path.Combine(copy, name));
				Ui.WaitFor("the picture at the member's", () => there("a.jpg"), 90000);
				string received = Path.Combine(IO.AppRootDir, owner, "Sync", member, "c.jpg");
				// The picture must be listed and must exist on disk at its full length, so a
				// partial transfer does not pass.
				Ui.WaitFor("the member's picture at the owner's", () => album.FilesNode.GetFile(member, "c.jpg") != null && File.Exists(received) && new FileInfo(received).Length == size, 30000);

				Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { AlbumTests.Picture("b.jpg", 40, 30, System.Drawing.Color.Blue) }, album));
				Ui.WaitFor("the new picture at the member's", () => there("b.jpg"), 60000);
				Func<string, bool> listed = text => File.Exists(files) && File.ReadAllText(files).Contains(text);
				AlbumView view = Ui.Field<AlbumView>(MainWindow.Instance, "albumView");
				IconView icons = Ui.Field<IconView>(view, "iconView");
				Action<string> select = name => Ui.Do(() =>
				{
					MainWindow.Instance.SelectAlbum(album);
					// The icon is selected by the picture's position in FilesArray.
					icons.SelectedIndex = album.FilesArray.IndexOf(album.FilesNode.GetFile(owner, name));
				});
				// A caption typed under the picture is saved when its editor loses the focus.
				select("a.jpg");
				// EditorLostFocus is called with a new TextBox as sender, carrying the caption
				// text.
				Ui.Do(() => Ui.Call(icons, "EditorLostFocus", new TextBox { Text = "Sunset" }, EventArgs.Empty));
				Ui.WaitFor("the caption at the member's", () => listed("Sunset"), 30000);
				Ui.Do(() => MainWindow.AlbumManager.SetComment(album, "Lovely"));
				Ui.WaitFor("the comment at the member's", () => there("Comment.xml") && File.ReadAllText(Path.Combine(copy, "Comment.xml")).Contains("Lovely"), 30000);
				// Prompting is turned off so the deletion opens no dialog; it is set back right
				// after.
				IO.SetReg("DeleteWithoutPrompting", true);
				select("b.jpg");
				Ui.Do(() => Ui.Call(view, "DeleteSelectedIcons", icons, EventArgs.Empty));
				IO.SetReg("DeleteWithoutPrompting", false);
				// The member's list keeps the deleted picture as a tombstone; his copy and its thumbnail go.
				Ui.WaitFor("the deletion at the member's", () => System.Text.RegularExpressions.Regex.IsMatch(File.ReadAllText(files), "<file [^>]*name=\"b.jpg\"[^>]*deleted=\"true\"|<file [^>]*deleted=\"true\"[^>]*name=\"b.jpg\"") && !there("b.jpg") && !there("b.thumb.jpg"), 30000);
				// The member's log mentions port 9999 on the gateway only when neither side is
				// open, so equality checks both cases.
				Assert.Equal(neitherOpen, File.ReadAllText(Path.Combine(machine.Home, "VelveTia", "debug.log")).Contains(IO.GatewayAddress + ":9999/"));
			}
			finally
			{
				System.Net.ServicePointManager.DnsRefreshTimeout = dnsRefresh;
				machine.Dispose();
				// Restores the far side's original source address and removes the added one.
				if (neitherOpen)
					Shell("ip netns exec velvetia2 ip route replace 10.200.0.0/24 dev vt-guest src 10.200.0.2; ip netns exec velvetia2 ip addr del 10.200.0.3/24 dev vt-guest");
				// A holder may already have ended on its own; only running ones are killed.
				foreach (System.Diagnostics.Process port in new System.Diagnostics.Process[] { nearPort, farPort })
					if (port != null && !port.HasExited)
						port.Kill();
				Shell("sed \"s/^10.200.0.1 users.snapshare.example/127.0.0.1 users.snapshare.example/\" /etc/hosts > /tmp/hosts.near && cat /tmp/hosts.near > /etc/hosts");
			}
		}
	}
}
