using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace velvetia.tests
{
	/// <summary>
	/// The README's second user, as another machine: a shell in the checkout, in a network and PID
	/// namespace of its own (set up as the README says), with a home whose VelveTia signs the user
	/// on by itself. Disposing it ends the shell, and with it every process of its namespace.
	/// </summary>
	public class SecondMachine : IDisposable
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SecondMachine).Assembly.Location), "../../../../.."));
		public readonly string Home;
		Process mShell;

		public SecondMachine(string user)
		{
			Shell("cd " + Root + " && sed -n \"/^    ip netns add/,/^$/p\" README.md | sh -e 2>/dev/null");
			Home = Path.Combine(Path.GetTempPath(), user);
			string registry = Path.Combine(Home, ".mono/registry/CurrentUser/software/synevan/velvetia");
			Directory.CreateDirectory(registry);
			File.WriteAllText(Path.Combine(registry, "values.xml"), "<values><value name=\"username\" type=\"string\">" + user +
				"</value><value name=\"password\" type=\"string\">secret1</value><value name=\"automaticLogin\" type=\"string\">True</value></values>");
			mShell = Process.Start(new ProcessStartInfo("bash", "-c 'cd " + Root + " && exec ip netns exec velvetia2 unshare --pid --fork --mount-proc env HOME=" + Home + " bash'")
				{ UseShellExecute = false, RedirectStandardInput = true });
		}

		/// <summary>Runs a shell command as the README gives it, and waits for it unless asked not to.</summary>
		public static Process Shell(string command, bool wait = true)
		{
			Process p = Process.Start(new ProcessStartInfo("bash", "-c '" + command + "'") { UseShellExecute = false });
			if (wait)
				p.WaitForExit();
			return p;
		}

		/// <summary>Starts the command in the machine's shell, in the background.</summary>
		public void Start(string command)
		{
			mShell.StandardInput.WriteLine(command + " &");
		}

		/// <summary>Runs the command in the machine's shell; its exit code, once it has ended.</summary>
		public int Run(string command, int ms = 60000)
		{
			string rc = Path.Combine(Home, Guid.NewGuid().ToString("N") + ".rc");
			mShell.StandardInput.WriteLine(command + "; echo $? > " + rc + ".new && mv " + rc + ".new " + rc);
			for (DateTime until = DateTime.Now.AddMilliseconds(ms); DateTime.Now < until; Thread.Sleep(100))
				if (File.Exists(rc))
					return int.Parse(File.ReadAllText(rc).Trim());
			Assert.Fail("still running: " + command);
			return -1;
		}

		/// <summary>The ids of the shown X windows whose title matches, as xdotool lists them.</summary>
		public static string[] Windows(string title)
		{
			Process p = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --name \"" + title + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
			string ids = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return ids.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		[StructLayout(LayoutKind.Sequential, Size = 192)]
		struct ClientMessage { public int type; public IntPtr serial; public int sendEvent; public IntPtr display, window, messageType; public int format; public IntPtr data; }
		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
		[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
		[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref ClientMessage e);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

		/// <summary>Asks the window to close (WM_DELETE_WINDOW), as a window manager's close button does.</summary>
		public static void CloseWindow(string id)
		{
			IntPtr display = XOpenDisplay(null);
			ClientMessage m = new ClientMessage { type = 33, window = (IntPtr)long.Parse(id), format = 32 };
			m.messageType = XInternAtom(display, "WM_PROTOCOLS", false);
			m.data = XInternAtom(display, "WM_DELETE_WINDOW", false);
			XSendEvent(display, m.window, false, IntPtr.Zero, ref m);
			XCloseDisplay(display);
		}

		public void Dispose()
		{
			// The shell is the first process of its PID namespace, whose other processes end with it.
			Shell("pkill -KILL -P " + mShell.Id);
			mShell.WaitForExit();
		}
	}
}
