/*
 * Drives the screen saver and its Options dialog as a user would. The slide show test lays out an
 * album folder in a temp directory, points the saved ScreenSaverAlbum setting at it, runs the
 * screen saver on another thread and reads the screen until the red picture shows. The Options
 * test clicks the start button with HOME swapped, then waits for the started program to write its
 * debug log.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using velvetia.screensaver;

namespace velvetia.tests
{
	public class ScreenSaverTests
	{
		[Fact]
		public void ShowsTheAlbumOwnersPicturesUntilClosed()
		{
			string album = Path.Combine(Path.GetTempPath(), "ss-album-" + Guid.NewGuid());
			Directory.CreateDirectory(Path.Combine(album, "alice"));
			string picture = Path.Combine(album, "alice", "a.jpg");
			using (Bitmap bmp = new Bitmap(64, 48))
			{
				Graphics.FromImage(bmp).Clear(Color.Red);
				bmp.Save(picture, System.Drawing.Imaging.ImageFormat.Jpeg);
				bmp.Save(Path.Combine(album, "alice", "a.thumb.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
				// The thumbnail and the loose file at the album root are decoys: only alice/a.jpg
				// may end up in the slide show's list.
				bmp.Save(Path.Combine(album, "loose.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			Registry.CurrentUser.CreateSubKey("Software\\SYNEVAN\\VelveTia").SetValue("ScreenSaverAlbum", album);

			// The screen saver runs the slide show's message loop on the UI thread until the form
			// closes; meanwhile the test looks at it from here.
			Thread saver = new Thread(delegate() { Ui.Do(delegate() { new Screensaver(); }); });
			ArrayList shown = null;
			Color centre = Color.Empty;
			try
			{
				saver.Start();
				Form form = null;
				Ui.WaitFor("the slide show", delegate()
				{
					foreach (Form f in Application.OpenForms)
						if (f is GLSlideShowForm) form = f;
					return form != null;
				});
				// The list of paths is read as soon as the form exists and is checked after
				// cleanup.
				shown = Ui.Field<ArrayList>(form, "mFilePaths");
				// The picture fades in over Texture.FadeTicks and then fills the screen.
				Ui.WaitFor("the picture on screen", delegate()
				{
					using (Bitmap screen = new Bitmap(1, 1))
					{
						Rectangle r = form.RectangleToScreen(form.ClientRectangle);
						Graphics.FromImage(screen).CopyFromScreen(r.X + r.Width / 2, r.Y + r.Height / 2, 0, 0, new Size(1, 1));
						centre = screen.GetPixel(0, 0);
					}
					// A near-red centre pixel, allowing for JPEG loss, means the picture has faded
					// in fully.
					return centre.R >= 240 && centre.G < 60 && centre.B < 60;
				});
				Ui.Do(form.Close);
				// Closing the form must end the screen saver's thread within ten seconds.
				Assert.True(saver.Join(10000));
			}
			finally
			{
				// If the thread is still running, any slide show form left open is closed so the
				// UI thread is freed.
				if (saver.IsAlive) Ui.Do(delegate() { foreach (Form f in Application.OpenForms) if (f is GLSlideShowForm) f.Close(); });
				Directory.Delete(album, true);
			}
			Assert.Equal(new string[] { picture }, shown.ToArray());
		}

		/// <summary>The Options' button starts VelveTia (here with a home of its own) through the velvetia: URL.</summary>
		[Fact]
		public void TheOptionsButtonStartsVelveTia()
		{
			string home = Path.Combine(Path.GetTempPath(), "ss-home-" + Guid.NewGuid()), tests = Environment.GetEnvironmentVariable("HOME");
			Options options = Ui.Run(() => { Options o = new Options(); o.Show(); return o; });
			// HOME is swapped only around the click, so the started program takes the new home
			// while the test's own value is restored right after.
			Environment.SetEnvironmentVariable("HOME", home);
			try
			{
				Ui.Click(options, "startVelvetiaButton");
			}
			finally
			{
				Environment.SetEnvironmentVariable("HOME", tests);
			}
			Ui.WaitFor("VelveTia's debug log", () => File.Exists(Path.Combine(home, "VelveTia", "debug.log")), 60000);
			// The started program is ended by matching its command line.
			System.Diagnostics.Process.Start("pkill", "-f net48/VelveTia.exe").WaitForExit();
			Ui.Do(options.Close);
		}
	}
}
