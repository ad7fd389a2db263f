/*
 * Checks how the program starts: registration and its validation, saved passwords, auto-login with
 * reconnection, an offline start from the saved album list, and a second start handing its
 * argument to the running copy. It also covers the upgrade offer, preferences, hidden key tools,
 * help windows, the tray and proxies. Private controls and handlers are reached by name. Results
 * are read from the forms and from the stored settings.
 */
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
		[Fact]
		public void RegistersSignsOnAndSendsTheProfile()
		{
			string user = Ui.NewUser("reg");
			StartupForm form = Ui.NewStartupForm("", false);
			// The sign-on button is waited for, since it comes on only once the form is ready.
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
			Ui.Click(form, "loginButton");
			// Success means the user's own roster entry exists and shows him online.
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
				// A one-character name breaks the 3 to 64 rule. The error is read right after the
				// click, without waiting, so this check needs no server answer.
				Ui.Field<TextBox>(form, "username").Text = "x";
				Ui.Field<TextBox>(form, "password").Text = "secret1";
				Ui.Field<TextBox>(form, "password2").Text = "secret1";
				Ui.Field<TextBox>(form, "firstname").Text = "Ann";
				Ui.Field<TextBox>(form, "lastname").Text = "Ames";
				Ui.Field<TextBox>(form, "email").Text = "ann@example.com";
			});
			Ui.Click(form, "loginButton");
			ErrorProvider errors = Ui.Field<ErrorProvider>(form, "errorProvider");
			Assert.Contains("between 3 and 64", Ui.Run(() => errors.GetError(Ui.Field<TextBox>(form, "username"))));
			Ui.Do(() => Ui.Field<TextBox>(form, "username").Text = user);
			Ui.Click(form, "loginButton");
			// The taken name is reported by the server, so this error is waited for.
			Ui.WaitFor("the taken name", () => errors.GetError(Ui.Field<TextBox>(form, "username")) == "Username already registered");

			// Save Password shows a stored password; signing on without it forgets that one.
			IO.SetReg("password", "secret1");
			form = Ui.NewStartupForm(user, false);
			errors = Ui.Field<ErrorProvider>(form, "errorProvider");
			Ui.WaitFor("the sign-on button", () => Ui.Field<Button>(form, "loginButton").Enabled);
			Assert.True(Ui.Run(() => Ui.Field<CheckBox>(form, "savePasswordCheckBox").Checked));
			Ui.Do(() => { Ui.Field<CheckBox>(form, "savePasswordCheckBox").Checked = false; Ui.Field<TextBox>(form, "password").Text = "wrong!"; });
			Ui.Click(form, "loginButton");
			Ui.WaitFor("the wrong password", () => errors.GetError(Ui.Field<TextBox>(form, "password")) == "Incorrect Password.");
			// After the failed sign-on with the box unticked, the stored password must be empty.
			Assert.Equal("", IO.GetReg("password"));
			form = Ui.NewStartupForm(user, false);
			Assert.False(Ui.Run(() => Ui.Field<CheckBox>(form, "savePasswordCheckBox").Checked));
		}

		[Fact]
		public void AutoLoginSignsOnAndReconnectsWhenTheConnectionDrops()
		{
			StartupForm form = Ui.SignOn(Ui.NewUser("auto"));
			MainWindow main = Ui.Field<MainWindow>(form, "mMainWindow");
			StatusBar status = Ui.Field<StatusBar>(main, "statusBar");
			// Closing the client's own TcpClient drops the connection without a normal sign-off.
			Ui.Do(() => ((System.Net.Sockets.TcpClient)Ui.Field(Ui.Field(form, "jabberClient"), "mTcp")).Close());
			Ui.WaitFor("the lost connection", () => status.Text == "Lost Server Connection.");
			// 60000 ms allows for the reconnect attempt, which must set mIsConnected and bring
			// back the user's own entry.
			Ui.WaitFor("the reconnection", () => Ui.Field<bool>(main, "mIsConnected") && MainWindow.UsersManager[IO.MyUsername] != null, 60000);
		}

		[Fact]
		public void OfflineVelveTiaShowsTheAlbumsSavedLastTime()
		{
			StartupForm form = Ui.SignOn(Ui.NewUser("off"));
			string saved = Path.Combine(IO.AppRootDir, "Albums.xml");
			// A saved list with one gallery, ann/Trip. Together with the Welcome album this must
			// give exactly two rows.
			File.WriteAllText(saved, "<query xmlns='velvetia:gallery'><gallery owner='ann' name='Trip'/></query>");
			StartupForm offline = Ui.NewStartupForm(IO.MyUsername, false);
			Ui.Do(() =>
			{
				// Closes the client and sets mNoServer before calling Launch, so the form starts
				// as if no server were reachable.
				Ui.Field<jabber.client.JabberClient>(offline, "jabberClient").Close();
				offline.GetType().GetField("mNoServer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(offline, true);
				Ui.Call(offline, "Launch");
			});
			ListView albums = Ui.Field<ListView>(Ui.Field(offline, "mMainWindow"), "albumList");
			Ui.WaitFor("the saved albums", () => albums.Items.Count == 2);
			Assert.True(Ui.Run(() => MainWindow.AlbumManager["ann/Trip"] != null && MainWindow.AlbumManager["VelveTia/Welcome"] != null));
		}
	
		/// <summary>
		/// On the README's second machine, where VelveTia runs, a second start hands "OPEN" (the
		/// hidden window shows again) or a link to the running copy, and ends.
		/// </summary>
		[Fact]
		public void ASecondStartHandsItsArgumentToTheRunningCopy()
		{
			string user = Ui.NewUser("two"), title = "^VelveTia: " + user + "$";
			Jabber.Register(user);
			using (SecondMachine machine = new SecondMachine(user))
			{
				machine.Start("./velvetia");
				// The title pattern is anchored at both ends, so only this user's main window
				// counts.
				Ui.WaitFor("the running copy's window", () => SecondMachine.Windows(title).Length == 1, 120000);
				// Closing the window only hides it.
				SecondMachine.CloseWindow(SecondMachine.Windows(title)[0]);
				Ui.WaitFor("the window hidden", () => SecondMachine.Windows(title).Length == 0);
				// The second start must exit with 0 and show the hidden window again.
				Assert.Equal(0, machine.Run("./velvetia"));
				Ui.WaitFor("the window shown again", () => SecondMachine.Windows(title).Length == 1);
				string link = "velvetia://ann/Trip/T1";
				Assert.Equal(0, machine.Run("./velvetia " + link));
				// The debug log must record that the link reached the running copy's URL parser.
				Assert.Contains("ParseVelveTiaUrl [" + link + "]", File.ReadAllText(Path.Combine(machine.Home, "VelveTia", "debug.log")));
			}
		}

		[Fact]
		public void ANewerVersionOffersTheUpgrade()
		{
			StartupForm form = Ui.NewStartupForm("", false);
			Ui.WaitFor("the service's own answer", () => Ui.Field<Button>(form, "loginButton").Enabled);
			// A unique file name keeps replies from different runs apart.
			string reply = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "ip.php.txt");
			// The reply's last field is a version the test treats as newer, so the upgrade must be
			// offered.
			File.WriteAllText(reply, "10.9.8.7 open 1.3.0\n");
			bool offered = false;
			Ui.Answer("UpgradeDialog", d => { offered = true; Ui.Click(d, "cancelButton"); });
			// Feeds the reply straight to the form's download handler as a finished download of
			// ip.php.txt.
			Ui.Do(() => Ui.Call(form, "Http_FileComplete", null, new ProgressArgs(reply, "ip.php.txt", "VelveTia", 1, 1, DateTime.Now, true, false, false, null)));
			Assert.True(offered);
			// Cancelling the upgrade must also close the startup form.
			Assert.True(Ui.Run(() => form.IsDisposed));
		}

		[Fact]
		public void PreferencesAreSavedAndReadBack()
		{
			Ui.SignOn(Ui.NewUser("pref"));
			// Without a window manager nothing activates the dialog, which is when it reads the settings.
			Preferences prefs = Ui.Run(() => { Preferences p = new Preferences(); p.Show(); Ui.Call(p, "Preferences_Activated", p, EventArgs.Empty); return p; });
			// boxes and keys are parallel: each box at index i is stored under the key at the same
			// index.
			string[] boxes = { "AutoLoginCheckBox", "DeletePromptCheckBox", "AlertSoundCheckBox", "ShowTimeStampCheckBox" };
			string[] keys = { "automaticLogin", "DeleteWithoutPrompting", "PlayAlertSounds", "ChatShowTimeStamp" };
			foreach (bool on in new bool[] { true, false })
			{
				Ui.Do(() =>
				{
					foreach (string box in boxes)
						Ui.Field<CheckBox>(prefs, box).Checked = on;
					// The resample box is set opposite to the others, since it is stored as
					// ShareFullSizeImages with the reverse meaning.
					Ui.Field<CheckBox>(prefs, "ResampleImagesCheckBox").Checked = !on;
				});
				for (int i = 0; i < keys.Length; i++)
					Assert.Equal(on, IO.GetRegBool(keys[i]));
				Assert.Equal(on, IO.GetRegBool("ShareFullSizeImages"));
				Assert.Equal(on, AlbumManager.mShareFullSizeImages);
				Assert.Equal(on, ChatWindow.ShowTimeStamp);
				Assert.Equal(on, Ui.Run(() => MainWindow.Instance.UseAlertSound));
			}
			IO.SetReg("DeleteWithoutPrompting", true);
			IO.SetReg("DontPopupNewPictures", true);
			// Activating the dialog again must read back settings that were written directly.
			Ui.Do(() => Ui.Call(prefs, "Preferences_Activated", prefs, EventArgs.Empty));
			Assert.True(Ui.Run(() => Ui.Field<CheckBox>(prefs, "DeletePromptCheckBox").Checked));
			Assert.True(Ui.Run(() => Ui.Field<CheckBox>(prefs, "DontPopupPicturesCheckbox").Checked));
			// Both settings are put back to off so later tests start clean.
			IO.SetReg("DeleteWithoutPrompting", false);
			IO.SetReg("DontPopupNewPictures", false);
		}

		[Fact]
		public void TheHiddenToolsEditTheProfileShowTheXmlAndToggleFiles()
		{
			string user = Ui.NewUser("tool");
			MainWindow main = Ui.Field<MainWindow>(Ui.SignOn(user), "mMainWindow");
			bool answered = false;
			Ui.Answer("VCardEditor", d =>
			{
				((VCardEditor)d).FirstName = "Tia";
				((VCardEditor)d).LastName = "Tester";
				Ui.Click(d, "okButton");
				answered = true;
			});
			// Ctrl with the pipe key opens the vCard editor, whose answer was set up just above.
			Ui.Do(() => Ui.Call(main, "ProcessDialogKey", Keys.Control | Keys.OemPipe));
			Assert.True(answered);
			Ui.Do(() => Ui.Call(main, "ProcessDialogKey", Keys.Control | Keys.OemQuestion));
			Assert.True(Ui.Run(() => DebugXML.Instance().Visible));
			// The new first name must show up as a GIVEN element in the XML log.
			Ui.WaitFor("the new profile", () => Ui.Field(DebugXML.Instance(), "mLog").ToString().Contains("<GIVEN>Tia</GIVEN>"));
			Ui.Do(DebugXML.Instance().Hide);
			bool files = IO.GetRegBool("AllowFiles");
			// AllowFiles is toggled twice, so it ends as it started.
			Ui.Do(() => Ui.Call(main, "ProcessDialogKey", Keys.Control | Keys.Oemtilde));
			Assert.Equal(!files, IO.GetRegBool("AllowFiles"));
			Ui.Do(() => Ui.Call(main, "ProcessDialogKey", Keys.Control | Keys.Oemtilde));
		}

		[Fact]
		public void AboutAndReleaseNotesOpen()
		{
			MainWindow main = Ui.Field<MainWindow>(Ui.SignOn(Ui.NewUser("help")), "mMainWindow");
			Ui.Click(main, "aboutMenuItem");
			Assert.True(Ui.Run(() => AboutBox.Instance().Visible));
			Ui.Click(main, "releaseNotesMenuItem");
			Assert.True(Ui.Run(() =>
			{
				foreach (Form f in Application.OpenForms)
					if (f is RichTextForm && Ui.Field<RichTextBox>(f, "richTextBox").Text.Contains("Version 1.2.2"))
						return true;
				return false;
			}));
		}

		[Fact]
		public void TheTrayShowsAndHidesAndClosingOnlyHidesTheWindow()
		{
			StartupForm form = Ui.SignOn(Ui.NewUser("tray"));
			MainWindow main = Ui.Field<MainWindow>(form, "mMainWindow");
			Ui.Click(form, "notifyIconHideMenuItem");
			Assert.False(Ui.Run(() => main.Visible));
			Ui.Click(form, "notifyIconShowMenuItem");
			Assert.True(Ui.Run(() => main.Visible));
			// Closing must only hide the window, and it must store the window's position first; X
			// 40 is saved as "40".
			Ui.Do(() => { main.Location = new System.Drawing.Point(40, 30); main.Close(); });
			Assert.False(Ui.Run(() => main.Visible || main.IsDisposed));
			Assert.Equal("40", IO.GetReg("WindowX"));
			Ui.Click(form, "notifyIconExitMenuItem");
			// Exit from the tray menu must dispose of both the main window and the startup form.
			Assert.True(Ui.Run(() => main.IsDisposed && form.IsDisposed));
		}

		/// <summary>Registers the user, whose VelveTia then signs on by itself through that proxy.</summary>
		static void UseProxy(string user, string type, string host, string port)
		{
			// Sets the password and the proxy type, host and port that the sign-on reads.
			Jabber.Register(user);
			IO.SetReg("password", "secret1");
			IO.SetReg("ProxyType", type);
			IO.SetReg("ProxyHost", host);
			IO.SetReg("ProxyPort", port);
		}

		[Fact]
		public void AConnectionErrorOffersTheProxySettings()
		{
			string user = Ui.NewUser("proxy");
			// Port 1 on localhost makes the Socks5 connection fail.
			UseProxy(user, "Socks5", "localhost", "1");
			try
			{
				// The failed connection asks whether to configure the proxy; the form's None then
				// connects directly.
				Ui.Answer("MessageBoxForm", box =>
				{
					// This is set inside the message box's handling, because the proxy form opens
					// only after the box is answered.
					Ui.Answer("ProxyConfigForm", f =>
					{
						Ui.Field<ComboBox>(f, "typeComboBox").SelectedItem = "None";
						Ui.Click(f, "okButton");
					});
					box.DialogResult = DialogResult.OK;
				});
				StartupForm form = Ui.NewStartupForm(user, true);
				Ui.WaitOnline(form, user, 50000);
				Assert.Equal("None", IO.GetReg("ProxyType"));
			}
			finally
			{
				// ProxyType is reset even if the test fails, so later sign-ons connect directly.
				IO.SetReg("ProxyType", "None");
			}
		}

		/// <summary>Through an HTTP proxy (Debian's tinyproxy), VelveTia signs on at port 443.</summary>
		[Fact]
		public void SignOnThroughAnHttpProxyReachesTheServiceAtPort443()
		{
			string user = Ui.NewUser("http"), dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), user)).FullName;
			string log = Path.Combine(dir, "tinyproxy.log"), conf = Path.Combine(dir, "tinyproxy.conf");
			// The proxy listens only on the loopback address at port 8899, allows CONNECT only to
			// port 443, and logs each connection to the file read below.
			File.WriteAllText(conf, "Port 8899\nListen 127.0.0.1\nAllow 127.0.0.1\nConnectPort 443\nLogLevel Connect\nLogFile \"" + log + "\"\n");
			System.Diagnostics.Process proxy = System.Diagnostics.Process.Start("tinyproxy", "-d -c " + conf);
			UseProxy(user, "HTTP", "127.0.0.1", "8899");
			try
			{
				Ui.WaitOnline(Ui.NewStartupForm(user, true), user, 50000);
				string said = File.ReadAllText(log);
				// The log must show a CONNECT to the service at port 443, followed by an
				// established connection.
				Assert.Contains("CONNECT " + Jabber.Server + ":443 ", said);
				Assert.Contains("Established connection to host \"" + Jabber.Server + "\"", said);
			}
			finally
			{
				IO.SetReg("ProxyType", "None");
				proxy.Kill();
			}
		}
	}
}
