using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using velvetia.client;
using velvetia.protocol;
using velvetia.util;

namespace velvetia.tests
{
	public class StartTests
	{
		static void Click(Form form, string button)
		{
			Ui.Do(() => Ui.Field<Button>(form, button).PerformClick());
		}

		[Fact]
		public void RegistersSignsOnAndSendsTheProfile()
		{
			string user = Ui.NewUser("reg");
			StartupForm form = Ui.NewStartupForm("", false);
			Ui.WaitFor("the sign-on button", () => Ui.Field<Button>(form, "loginButton").Enabled);
			Ui.Do(() =>
			{
				Ui.Field<TextBox>(form, "username").Text = user;
				Ui.Field<TextBox>(form, "password").Text = "secret1";
				Ui.Field<TextBox>(form, "password2").Text = "secret1";
				Ui.Field<TextBox>(form, "firstname").Text = "Ann";
				Ui.Field<TextBox>(form, "lastname").Text = "Ames";
				Ui.Field<TextBox>(form, "email").Text = "ann@example.com";
			});
			Click(form, "loginButton");
			Ui.WaitFor("the main window's roster", () => MainWindow.Instance != null && MainWindow.UsersManager != null && MainWindow.UsersManager[user] != null && MainWindow.UsersManager[user].IsOnline);
			Assert.Equal("Ann", Ui.Run(() => MainWindow.UsersManager[user].FirstName));
			Assert.Equal(user, IO.MyUsername);
		}

		[Fact]
		public void ATakenNameAndAWrongPasswordAreRefused()
		{
			string user = Ui.NewUser("taken");
			Jabber.Register(user);
			StartupForm form = Ui.NewStartupForm("", false);
			Ui.WaitFor("the sign-on button", () => Ui.Field<Button>(form, "loginButton").Enabled);
			Ui.Do(() =>
			{
				Ui.Field<TextBox>(form, "username").Text = "x";
				Ui.Field<TextBox>(form, "password").Text = "secret1";
				Ui.Field<TextBox>(form, "password2").Text = "secret1";
				Ui.Field<TextBox>(form, "firstname").Text = "Ann";
				Ui.Field<TextBox>(form, "lastname").Text = "Ames";
				Ui.Field<TextBox>(form, "email").Text = "ann@example.com";
			});
			Click(form, "loginButton");
			ErrorProvider errors = Ui.Field<ErrorProvider>(form, "errorProvider");
			Assert.Contains("between 3 and 64", Ui.Run(() => errors.GetError(Ui.Field<TextBox>(form, "username"))));
			Ui.Do(() => Ui.Field<TextBox>(form, "username").Text = user);
			Click(form, "loginButton");
			Ui.WaitFor("the taken name", () => errors.GetError(Ui.Field<TextBox>(form, "username")) == "Username already registered");

			form = Ui.NewStartupForm(user, false);
			errors = Ui.Field<ErrorProvider>(form, "errorProvider");
			Ui.WaitFor("the sign-on button", () => Ui.Field<Button>(form, "loginButton").Enabled);
			Ui.Do(() => Ui.Field<TextBox>(form, "password").Text = "wrong!");
			Click(form, "loginButton");
			Ui.WaitFor("the wrong password", () => errors.GetError(Ui.Field<TextBox>(form, "password")) == "Incorrect Password.");
		}

		[Fact]
		public void AutoLoginSignsOnAndReconnectsWhenTheConnectionDrops()
		{
			StartupForm form = Ui.SignOn(Ui.NewUser("auto"));
			MainWindow main = Ui.Field<MainWindow>(form, "mMainWindow");
			StatusBar status = Ui.Field<StatusBar>(main, "statusBar");
			Ui.Do(() => ((System.Net.Sockets.TcpClient)Ui.Field(Ui.Field(form, "jabberClient"), "mTcp")).Close());
			Ui.WaitFor("the lost connection", () => status.Text == "Lost Server Connection.");
			Ui.WaitFor("the reconnection", () => status.Text == "Reconnected to Server." && MainWindow.UsersManager[IO.MyUsername] != null, 30000);
		}

		[Fact]
		public void OfflineVelveTiaShowsTheAlbumsSavedLastTime()
		{
			StartupForm form = Ui.SignOn(Ui.NewUser("off"));
			string saved = Path.Combine(IO.AppRootDir, "Albums.xml");
			File.WriteAllText(saved, "<query xmlns='velvetia:gallery'><gallery owner='ann' name='Trip'/></query>");
			StartupForm offline = Ui.NewStartupForm(IO.MyUsername, false);
			Ui.Do(() =>
			{
				Ui.Field<jabber.client.JabberClient>(offline, "jabberClient").Close();
				offline.GetType().GetField("mNoServer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(offline, true);
				Ui.Call(offline, "Launch");
			});
			ListView albums = Ui.Field<ListView>(Ui.Field(offline, "mMainWindow"), "albumList");
			Ui.WaitFor("the saved albums", () => albums.Items.Count == 2);
			Assert.True(Ui.Run(() => MainWindow.AlbumManager["ann/Trip"] != null && MainWindow.AlbumManager["VelveTia/Welcome"] != null));
		}
	}
}
