/*
 * Tests the client side against a live chat server and the desktop: presence from signed-on users
 * reaching UsersManager's events, the order of online album users, idle detection from real input,
 * and where log messages land. The presence test signs several accounts on through Jabber and
 * collects events in a synchronized list, since they arrive on other threads. Each wait polls that
 * list for up to ten seconds until the next expected count is reached. The UI tests build their
 * objects through Ui.Run or Ui.Do so they live on the UI thread.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using jabber.client;
using jabber.protocol.client;
using jabber.xml;
using velvetia.client;
using velvetia.protocol;
using velvetia.util;

namespace velvetia.tests
{
	public class ClientTests
	{
		/// <summary>
		/// Loads the item through the protocol Factory so the root element comes back typed as an
		/// IPRosterElement; the username and first name are spliced into the attribute text as
		/// given, so they must not contain quotes.
		/// </summary>
		static IPRosterElement RosterItem(string user, string first)
		{
			ElementDocument doc = new ElementDocument();
			doc.AddFactory(new Factory());
			doc.LoadXml("<item xmlns='velvetia:roster' username='" + user + "' firstname='" + first + "' lastname='X' email='x@example.com'/>");
			return (IPRosterElement)doc.DocumentElement;
		}

		/// <summary>A user on the roster, and one new since it was read, are taken in from presence.</summary>
		[Fact]
		public void PresenceSignsUsersOnGoesIdleAndSignsThemOff()
		{
			string me = Ui.NewUser("me"), bob = Ui.NewUser("bob"), stranger = Ui.NewUser("xx");
			JabberClient mine = Jabber.SignOn(me);
			UsersManager users = new UsersManager(mine);
			users.AddIPRosterElement(RosterItem(bob, "Bob"));
			ArrayList events = ArrayList.Synchronized(new ArrayList());
			// Users that other tests left signed on are heard from too.
			Func<string, bool> ours = name => name == bob || name == stranger;
			// The expected events take the second slash-separated field of the status string as
			// ExternalIPAddress and the last as OpenStatus, so bob's string yields "ext
			// firewalled".
			users.UserLoggedIn += (s, ps) => { if (ours(ps.Username)) events.Add("in " + ps.Username + " " + ps.ExternalIPAddress + " " + ps.OpenStatus); };
			users.UserChangedStatus += (s, ps) => { if (ours(ps.Username)) events.Add((ps.IsIdle ? "idle " : "back ") + ps.Username); };
			users.UserLoggedOut += (s, name) => { if (ours(name)) events.Add("out " + name); };
			mine.Presence(PresenceType.available, "a/b/52225/s/20260101T00:00:00/open", null, 0);

			JabberClient other = Jabber.SignOn(stranger);
			other.Presence(PresenceType.available, "a/b/52225/s/20260101T00:00:00/open", null, 0);
			// The test waits for the stranger's sign-on before bob signs on, which fixes the event
			// order the final assert checks.
			for (int i = 0; i < 100 && events.Count < 1; i++)
				Thread.Sleep(100);
			JabberClient his = Jabber.SignOn(bob);
			his.Presence(PresenceType.available, "10.1.1.2/ext/52225/s/20260101T00:00:01/firewalled", null, 0);
			// The show value xa marks bob idle and chat marks him back, each raising
			// UserChangedStatus rather than another sign-on.
			his.Presence(PresenceType.available, "10.1.1.2/ext/52225/s/20260101T00:00:01/firewalled", "xa", 0);
			his.Presence(PresenceType.available, "10.1.1.2/ext/52225/s/20260101T00:00:01/firewalled", "chat", 0);
			for (int i = 0; i < 100 && events.Count < 4; i++)
				Thread.Sleep(100);
			his.Close();
			// Closing bob's connection should add the fifth event, his sign-off.
			for (int i = 0; i < 100 && events.Count < 5; i++)
				Thread.Sleep(100);
			Assert.Equal(new object[] { "in " + stranger + " b open", "in " + bob + " ext firewalled", "idle " + bob, "back " + bob, "out " + bob }, events.ToArray());
			// bob's first name still comes from the roster item after presence has updated him.
			Assert.Equal("Bob", users[bob].FirstName);
			mine.Close();
			other.Close();
		}

		[Fact]
		public void OnlineAlbumUsersComeInSignOnOrderTheSameEverywhere()
		{
			UsersManager users = new UsersManager(new JabberClient());
			string[] names = { "ann", "bob", "cat", "dan" };
			// ann signs on last, bob and cat share one login time, and dan has none, so dan stays
			// offline and is left out.
			string[] logins = { "20260101T10:00:05", "20260101T10:00:01", "20260101T10:00:01", "" };
			for (int i = 0; i < names.Length; i++)
			{
				users.AddIPRosterElement(RosterItem(names[i], names[i]));
				if (logins[i].Length > 0)
				{
					users[names[i]].Type = PresenceType.available;
					users[names[i]].LoginTime = logins[i];
				}
			}
			AlbumElement album = new AlbumElement("ann", "Trip", false);
			album.AddMember("cat");
			album.AddMember("bob");
			album.AddMember("dan");
			// ann owns the album without being added as a member, yet she is listed. bob comes
			// before cat although cat was added first, and ann, with the latest login, comes last.
			ArrayList online = users.OnlineUsersForAlbum(album);
			string[] order = new string[online.Count];
			for (int i = 0; i < order.Length; i++)
				order[i] = ((PresenceStatus)online[i]).Username;
			Assert.Equal(new string[] { "bob", "cat", "ann" }, order);
		}

		[Fact]
		public void IdleReportsIdleAndBackOnInput()
		{
			ArrayList changes = ArrayList.Synchronized(new ArrayList());
			Idle idle = Ui.Run(() =>
			{
				// The Idle is built on the UI thread with the 1500 it is given and is left
				// untouched, so the first change it reports is going idle.
				Idle i = new Idle(1500);
				i.IdleStateChanged += isIdle => changes.Add(isIdle);
				return i;
			});
			Ui.WaitFor("idle", () => changes.Count == 1, 10000);
			// xdotool moves the pointer five pixels, which is the input that must bring the state
			// back.
			System.Diagnostics.Process.Start("xdotool", "mousemove_relative 5 5").WaitForExit();
			Ui.WaitFor("back", () => changes.Count == 2, 10000);
			Assert.Equal(new object[] { true, false }, changes.ToArray());
			// On the UI thread, where the windows' idle timers use the same X connection.
			Ui.Do(idle.Dispose);
		}

		[Fact]
		public void LogMessagesGoWhereTheirFlagsSay()
		{
			ListBox log = Ui.Run(() =>
			{
				// A debug message stays out of the progress list. Catchable and all messages reach
				// it as the message and its detail joined by two spaces.
				Log.Message("only debug", "", LogType.debug);
				Log.Message("skipped", "import", LogType.catchable);
				Log.Message("online", "now", LogType.all);
				// The list box is private, so it is read by name through Ui.Field.
				return Ui.Field<ListBox>(Log.Progress, "logListBox");
			});
			// The items are read on the UI thread too and joined with bars into one string for the
			// checks.
			string text = Ui.Run(() => string.Join("|", new ArrayList(log.Items).ToArray()));
			Assert.DoesNotContain("only debug", text);
			Assert.Contains("skipped  import", text);
			Assert.Contains("online  now", text);
		}
	}
}
