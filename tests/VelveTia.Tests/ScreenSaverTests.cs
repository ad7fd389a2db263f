using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using velvetia.screensaver;

namespace velvetia.tests
{
	public class ScreenSaverTests
	{
		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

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
				bmp.Save(Path.Combine(album, "loose.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\SYNEVAN\\VelveTia");
			object saved = key.GetValue("ScreenSaverAlbum");
			key.SetValue("ScreenSaverAlbum", album);

			ArrayList shown = null;
			Color centre = Color.Empty;
			Thread watcher = new Thread(delegate()
			{
				Form form = null;
				for (int i = 0; i < 200 && form == null; i++)
				{
					Thread.Sleep(100);
					foreach (Form f in Application.OpenForms)
						if (f is GLSlideShowForm) form = f;
				}
				// The picture fades in over Texture.FadeTicks and then fills the screen.
				for (int i = 0; i < 100 && centre.R < 240; i++)
				{
					Thread.Sleep(100);
					form.Invoke(new MethodInvoker(delegate()
					{
						shown = (ArrayList)Field(form, "mFilePaths");
						using (Bitmap screen = new Bitmap(1, 1))
						{
							Rectangle r = form.RectangleToScreen(form.ClientRectangle);
							Graphics.FromImage(screen).CopyFromScreen(r.X + r.Width / 2, r.Y + r.Height / 2, 0, 0, new Size(1, 1));
							centre = screen.GetPixel(0, 0);
						}
					}));
				}
				form.Invoke(new MethodInvoker(form.Close));
			});
			try
			{
				Thread ui = new Thread(delegate() { watcher.Start(); new Screensaver(); });
				ui.SetApartmentState(ApartmentState.STA);
				ui.Start();
				Assert.True(ui.Join(60000));
			}
			finally
			{
				if (saved == null) key.DeleteValue("ScreenSaverAlbum", false);
				else key.SetValue("ScreenSaverAlbum", saved);
				Directory.Delete(album, true);
			}
			Assert.Equal(new string[] { picture }, shown.ToArray());
			Assert.True(centre.R >= 240 && centre.G < 60 && centre.B < 60, centre.ToString());
		}
	}
}
