using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using bedrock.util;
using jabber.xml;

namespace velvetia.util {
	/// <summary>
	/// Settings under HKCU\Software\SYNEVAN\VelveTia, the data folder, and the file, bitmap, XML
	/// and shell helpers the rest of VelveTia shares.
	/// </summary>
	[RCS("$Header$")]
	public class IO {
		private static RegistryKey mRegistry = Registry.CurrentUser.CreateSubKey("Software\\SYNEVAN\\VelveTia");

		public enum BeepType { Information = 0x40, Warning = 0x30 }

		[DllImport("user32.dll")]
		private static extern bool MessageBeep(uint type);

		[DllImport("user32.dll", CharSet=CharSet.Ansi)]
		private static extern bool SystemParametersInfo(uint action, uint param, string value, uint winIni);

		private const uint SPI_SETDESKWALLPAPER = 20;
		private const uint SPIF_UPDATEINIFILE = 1;

		#region settings
		/// <summary>The value stored under key, or "" when there is none.</summary>
		public static string GetReg(string key) {
			object v = mRegistry.GetValue(key);
			return (v == null) ? "" : v.ToString();
		}
		public static bool GetRegBool(string key) {
			return GetReg(key).Equals(true.ToString());
		}
		public static int GetRegInt(string key, int defaultValue) {
			string v = GetReg(key);
			return (v.Length == 0) ? defaultValue : int.Parse(v);
		}
		public static void SetReg(string key, string value) {
			mRegistry.SetValue(key, value);
		}
		public static void SetReg(string key, bool value) {
			SetReg(key, value.ToString());
		}
		#endregion

		#region identity and places
		/// <summary>My Documents\VelveTia: albums live in AppRootDir\owner\album.</summary>
		public static string AppRootDir {
			get {
				string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "VelveTia");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		/// <summary>The user who last signed on or registered here.</summary>
		public static string MyUsername {
			get { return GetReg("username"); }
		}
		/// <summary>This machine's own IPv4 address.</summary>
		public static string LocalAddress {
			get {
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
					if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
						foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
							if (a.Address.AddressFamily == AddressFamily.InterNetwork)
								return a.Address.ToString();
				return "127.0.0.1";
			}
		}
		/// <summary>The relay that joins two firewalled users, on port 9999.</summary>
		public static string GatewayAddress {
			get { return "www.snapshare.example"; }
		}
		#endregion

		#region sounds and the shell
		/// <summary>Plays the wave file named under key, or the bundled default.</summary>
		public static void PlayRegSound(string key, string defaultWav) {
			try {
				string path = GetReg(key);
				Stream wav = (path.Length > 0 && File.Exists(path)) ? File.OpenRead(path) : Assembly.GetExecutingAssembly().GetManifestResourceStream(defaultWav);
				new SoundPlayer(wav).Play();
			} catch (Exception e) {
				System.Diagnostics.Debug.WriteLine("PlayRegSound: " + e.Message);
			}
		}
		public static void MessageBeep(BeepType type) {
			MessageBeep((uint)type);
		}
		public static void SetDeskWallpaper(string bmpPath) {
			SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, bmpPath, SPIF_UPDATEINIFILE);
		}
		/// <summary>The shell's icon for a file that is not a picture.</summary>
		public static Bitmap ExtractIconAsBitmap(string path) {
			return Icon.ExtractAssociatedIcon(path).ToBitmap();
		}
		#endregion

		#region bitmaps
		/// <summary>A picture embedded as img.*.png.</summary>
		public static Bitmap ResourceBitmapNamed(string name) {
			using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
			using (Bitmap b = new Bitmap(s))
				return new Bitmap(b);
		}
		/// <summary>Loads a copy, so the file stays free; null when it can't be read.</summary>
		public static Bitmap LoadBitmap(string path) {
			try {
				using (AtomicFileStream s = new AtomicFileStream(path))
				using (Bitmap b = new Bitmap(s))
					return new Bitmap(b);
			} catch (Exception) {
				return null;
			}
		}
		/// <summary>Saves a JPEG of that quality (0 to 100).</summary>
		public static void SaveBitmap(Bitmap b, string path, long quality) {
			EncoderParameters eps = new EncoderParameters(1);
			eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
			AtomicFileStream s = new AtomicFileStream(path, 0);
			b.Save(s, GetEncoderInfo("image/jpeg"), eps);
			s.Close();
		}
		public static ImageCodecInfo GetEncoderInfo(string mimeType) {
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
				if (codec.MimeType == mimeType)
					return codec;
			return null;
		}
		#endregion

		#region xml
		/// <summary>Loads a file with the velvetia elements typed, connected or not.</summary>
		public static XmlNode LoadXmlNode(string path) {
			ElementDocument doc = new ElementDocument();
			doc.AddFactory(new velvetia.protocol.Factory());
			lock (AtomicFileStream.FileLock)
				doc.Load(path);
			return doc.DocumentElement;
		}
		/// <summary>A relative path is taken from AppRootDir.</summary>
		public static void SaveXmlNode(XmlNode node, string path) {
			AtomicFileStream s = new AtomicFileStream(Path.Combine(AppRootDir, path), 0);
			XmlTextWriter w = new XmlTextWriter(s, System.Text.Encoding.UTF8);
			node.WriteTo(w);
			w.Flush();
			s.Close();
		}
		public static string XmlEncode(string s) {
			return System.Security.SecurityElement.Escape(s);
		}
		#endregion

		#region paths
		public static void SafeDelete(string path) {
			try {
				File.Delete(path);
			} catch (Exception) {
			}
		}
		/// <summary>path, or the first of name1.ext, name2.ext ... that is free.</summary>
		public static string UniquePath(string path) {
			string dir = Path.GetDirectoryName(path);
			string name = Path.GetFileNameWithoutExtension(path);
			string ext = Path.GetExtension(path);
			for (int i = 1; File.Exists(path); i++)
				path = Path.Combine(dir, name + i + ext);
			return path;
		}
		/// <summary>Whether path, taken relative to dir unless it is rooted, resolves inside dir.</summary>
		public static bool IsInside(string dir, string path) {
			string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(dir, path));
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
		public static string[] PathComponents(string path) {
			return path.Split(new char[] { '/', '\\' });
		}
		public static string UrlEncode(string s) {
			return Uri.EscapeDataString(s);
		}
		public static string UrlDecode(string s) {
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
		#endregion
	}
}
