using System;
using System.Collections;
using System.Threading;
using Xunit;
using jabber.client;
using jabber.protocol.client;
using velvetia.client;
using velvetia.protocol;
using velvetia.util;

namespace velvetia.tests
{
	public class SharingTests
	{
		[Fact]
		public void AnInvitedUserJoinsAndAnUnknownOneIsRefused()
		{
			Ui.SignOn(Ui.NewUser("own"));
			string owner = IO.MyUsername, bob = Ui.NewUser("bob");
			JabberClient his = Jabber.SignOn(bob);
			Ui.Do(() => MainWindow.AlbumManager.CreateNewAlbum("Shared", false, (created, a) => { }));
			Ui.WaitFor("the album", () => MainWindow.AlbumManager[owner + "/Shared"] != null);
			AlbumElement album = Ui.Run(() => MainWindow.AlbumManager[owner + "/Shared"]);

			string refusal = null;
			Ui.Answer("MessageBoxForm", b => { refusal = Ui.Field<string>(b, "msgbox_text"); b.DialogResult = System.Windows.Forms.DialogResult.OK; });
			Ui.Do(() => MainWindow.AlbumManager.InviteUsers(album, new ArrayList(new string[] { bob, "nobody" + bob })));
			Ui.WaitFor("the invitation", () => album.isInvitee(bob) && refusal != null);
			Assert.Contains("no user named nobody" + bob, refusal);

			// Bob's list shows the invitation; he joins, and the owner's album gets him as a member.
			AutoResetEvent answered = new AutoResetEvent(false);
			IQ list = null;
			his.Tracker.BeginIQ(new AlbumIQ(his.Document), (s, iq, d) => { list = iq; answered.Set(); }, null);
			Assert.True(answered.WaitOne(5000));
			Assert.True(((AlbumQuery)list.Query).Album.isInvitee(bob));
			his.Tracker.BeginIQ(AlbumIQ.JoinIQ(his, owner, "Shared"), (s, iq, d) => answered.Set(), null);
			Assert.True(answered.WaitOne(5000));
			Ui.WaitFor("bob as a member", () => album.isMember(bob) && !album.isInvitee(bob));
			his.Close();
		}
	}
}
