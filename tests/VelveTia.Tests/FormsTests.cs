/*
 * Smoke tests for the Windows Forms side. Every form is created, shown and hidden on the UI thread
 * to prove its resources load, and toolbar and other images are looked up by name. Proxy settings
 * typed into the form are checked in the registry and on a freshly created form.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using velvetia.client;
using velvetia.protocol;
using velvetia.util;

namespace velvetia.tests
{
	public class FormsTests
	{
		[Fact]
		public void EveryFormOpensWithItsResources()
		{
			string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
			new Bitmap(40, 30).Save(picture, System.Drawing.Imaging.ImageFormat.Jpeg);
			ArrayList files = new ArrayList(new string[] { picture, picture });
			Ui.Do(() =>
			{
				Form[] forms = {
					new Preferences(), new PictureWindow(picture, null, null), new PrintForm(picture),
					new RichTextForm("Release Notes", "docs.ReleaseNotes.rtf"), AboutBox.Instance(), new UpgradeDialog(),
					new ProxyConfigForm(), new CommentEditorForm("Comment", "hi"), new DeletePictureDialog("?"),
					new ReplaceSkipDialog("?"), new VCardEditor(), new SlideShow(files), Log.Progress,
				};
				foreach (Form f in forms)
				{
					f.Show();
					f.Hide();
				}
			});
			// Each window's non-public nested Tool enum lists its toolbar buttons. Every name
			// except the separators must have an image, and MainWindow's image names carry a 32
			// suffix.
			foreach (Type form in new Type[] { typeof(MainWindow), typeof(PictureWindow) })
				foreach (string tool in Enum.GetNames(form.GetNestedType("Tool", BindingFlags.NonPublic)))
					if (!tool.StartsWith("seperator"))
						Assert.NotNull(IO.ResourceBitmapNamed("img." + tool + (form == typeof(MainWindow) ? "32" : "") + ".png"));
			foreach (string name in new string[] { "Missing", "Invitation", "Offline", "emptyalbum", "footer", "loginMasthead" })
				Assert.NotNull(IO.ResourceBitmapNamed("img." + name + ".png"));
		}

		[Fact]
		public void ProxySettingsSaveAndComeBack()
		{
			Ui.Do(() =>
			{
				ProxyConfigForm f = new ProxyConfigForm();
				f.Show();
				Ui.Field<ComboBox>(f, "typeComboBox").SelectedItem = "Socks5";
				Ui.Field<TextBox>(f, "hostTextBox").Text = "proxy.example";
				Ui.Field<TextBox>(f, "portTextBox").Text = "1081";
				Ui.Field<TextBox>(f, "usernameTextBox").Text = "pat";
				Ui.Field<TextBox>(f, "passwordTextBox").Text = "pw";
				Ui.Field<Button>(f, "okButton").PerformClick();
				f.Close();
			});
			Assert.Equal("Socks5", IO.GetReg("ProxyType"));
			// The default of 1080 would come back if nothing had been saved, so 1081 proves the
			// port was written.
			Assert.Equal(1081, IO.GetRegInt("ProxyPort", 1080));
			Assert.Equal("pat", IO.GetReg("ProxyUsername"));
			// A new form reads the saved host back into its field.
			Assert.Equal("proxy.example", Ui.Run(() => Ui.Field<TextBox>(new ProxyConfigForm(), "hostTextBox").Text));
			// ProxyType goes back to None so later tests do not connect through the made-up proxy.
			IO.SetReg("ProxyType", "None");
		}
	}
}
