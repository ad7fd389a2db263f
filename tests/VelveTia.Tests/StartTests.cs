using System;
using System.Windows.Forms;
using Xunit;
using velvetia.client;
using velvetia.util;

namespace velvetia.tests
{
	public class StartTests
	{
		[Fact]
		public void RegistersSignsOnAndSendsTheProfile()
		{
			string user = Ui.NewUser("reg");
			StartupForm form = Ui.Run(() => { IO.SetReg("username", ""); StartupForm f = new StartupForm(null); f.Show(); return f; });
			Ui.WaitFor("the sign-on button", () => Ui.Field<Button>(form, "loginButton").Enabled);
			Ui.Do(() =>
			{
				Ui.Field<TextBox>(form, "username").Text = user;
				Ui.Field<TextBox>(form, "password").Text = "secret1";
				Ui.Field<TextBox>(form, "password2").Text = "secret1";
				Ui.Field<TextBox>(form, "firstname").Text = "Ann";
				Ui.Field<TextBox>(form, "lastname").Text = "Ames";
				Ui.Field<TextBox>(form, "email").Text = "ann@example.com";
				Ui.Field<Button>(form, "loginButton").PerformClick();
			});
			Ui.WaitFor("the main window's roster", () => MainWindow.Instance != null && MainWindow.UsersManager != null && MainWindow.UsersManager[user] != null && MainWindow.UsersManager[user].IsOnline);
			Assert.Equal("Ann", Ui.Run(() => MainWindow.UsersManager[user].FirstName));
		}
	}
}
