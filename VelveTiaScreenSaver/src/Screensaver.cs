using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;

namespace velvetia.screensaver
{
	public class Screensaver : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private static RegistryKey mRegistry;

		public Screensaver()
		{
			// GetReg returns an empty string rather than null when the value is absent, so the
			// length check below is safe.
			string				path = Screensaver.GetReg("ScreenSaverAlbum");

			ArrayList			paths = new ArrayList();

			if (path.Length <= 0) {
				// With no album chosen, fall back to the Welcome album under the user's documents
				// folder.
				path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal),"VelveTia\\VelveTia\\Welcome");
			}

			DirectoryInfo		dir = new DirectoryInfo(path);

			if (dir.Exists)
			{
				// Only the album's direct subfolders are scanned; pictures lying in the album
				// folder itself are never shown.
				foreach (DirectoryInfo di in dir.GetDirectories())
				{
					foreach (FileInfo fi in di.GetFiles("*.jpg"))
					{
						// Thumbnails share the .jpg extension, so they are excluded by their
						// ".thumb.jpg" suffix.
						if (!fi.FullName.EndsWith(".thumb.jpg"))
							paths.Add(fi.FullName);
					}
				}
			}

			// The list may be empty if the folder is missing or holds no pictures.
			GLSlideShowForm	form = new GLSlideShowForm(paths);
			form.Show();

			// The constructor runs the slideshow's message loop itself, so it only returns once
			// that form closes.
			Application.Run(form);
	}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "Form1";
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			IntPtr		preview = IntPtr.Zero;	

			if (args.Length > 0) 
			{
				// Preview only parses the window handle and shows nothing.
				if (args[0].ToLower()=="/p") 
				{
					// preview mode
					preview = (IntPtr)uint.Parse(args[1]);
					if (IntPtr.Zero != preview) {
						// we can't really use preview mode
					}
				}
				else if (args[0].ToLower().Trim().Substring(0,2) == "/c")
				{
					// configuration mode
					Options		opts = new Options();
					opts.ShowDialog();
					Application.Exit();
				}
				else if (args[0].ToLower()=="/s")
				{
					new Screensaver();
				}
				else if (args[0].ToLower()=="/a") 
				{
					// change password
					MessageBox.Show("Passwords are not yet available for this screen saver",
									" C# Screen Saver",
									MessageBoxButtons.OK,
									MessageBoxIcon.Information);
					Application.Exit();
				}
				else 
				{
					Options		opts = new Options();
					opts.ShowDialog();
					Application.Exit();
				}
			} 
			else
			{
				// no params
				new Screensaver();
			}
		}
		
		/// <summary>
		/// Returns the value stored under the given name in the user's settings, or an empty string.
		/// </summary>
		public static string GetReg(string key) {
			if (mRegistry == null) {
				// CreateSubKey opens the key or creates it; the second call replaces the first
				// handle, keeping the VelveTia subkey.
				mRegistry = Registry.CurrentUser.CreateSubKey("Software\\SYNEVAN");
				mRegistry = Registry.CurrentUser.CreateSubKey("Software\\SYNEVAN\\VelveTia");
			}
			string v = (string)mRegistry.GetValue(key);
			if (v == null) {
				v = "";
			}
			return v;
		}
	}
}
