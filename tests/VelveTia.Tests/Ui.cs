using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using velvetia.client;

namespace velvetia.tests
{
	/// <summary>
	/// Runs VelveTia's forms on a UI thread of their own, as the program does, and lets a test
	/// act on them there and wait for what they do.
	/// </summary>
	public static class Ui
	{
		static Control sInvoker;

		static Ui()
		{
			// The thread touches no static of this class, whose initialisation waits for it.
			ManualResetEvent ready = new ManualResetEvent(false);
			Control invoker = null;
			Thread ui = new Thread(delegate()
			{
				invoker = new Control();
				invoker.CreateControl();
				ready.Set();
				// A form run modally here (the screen saver's slide show) ends the loop when it
				// closes, so the loop starts again.
				for (;;)
					Application.Run();
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			ready.WaitOne();
			sInvoker = invoker;
		}

		public static T Run<T>(Func<T> f)
		{
			return (T)sInvoker.Invoke(f);
		}

		public static void Do(Action a)
		{
			sInvoker.Invoke(a);
		}

		/// <summary>Polls the condition on the UI thread until it holds; fails after the timeout.</summary>
		public static void WaitFor(string what, Func<bool> condition, int ms = 45000)
		{
			for (DateTime until = DateTime.Now.AddMilliseconds(ms); DateTime.Now < until; Thread.Sleep(100))
				if (Run(condition))
					return;
			Assert.Fail("timed out waiting for " + what);
		}

		public static object Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
				if (f != null)
					return f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		public static T Field<T>(object o, string name)
		{
			return (T)Field(o, name);
		}

		public static object Call(object o, string name, params object[] args)
		{
			for (Type t = o.GetType(); ; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (m != null)
					return m.Invoke(o, args);
			}
		}

		/// <summary>Clicks a menu item or button that is a field of the form.</summary>
		public static void Click(object form, string item)
		{
			Do(() =>
			{
				object o = Field(form, item);
				if (o is MenuItem)
					((MenuItem)o).PerformClick();
				else
					((Button)o).PerformClick();
			});
		}

		/// <summary>
		/// The newest visible form of that type, or null; an older one may have been left open.
		/// Runs on the UI thread.
		/// </summary>
		public static Form Newest(string typeName)
		{
			Form last = null;
			foreach (Form f in Application.OpenForms)
				if (f.GetType().Name == typeName && f.Visible)
					last = f;
			return last;
		}

		/// <summary>
		/// Answers the next T (a dialog that blocks the UI thread until closed) from another
		/// thread, once it shows.
		/// </summary>
		public static void Answer(string typeName, Action<Form> answer)
		{
			Thread answerer = new Thread(delegate()
			{
				for (DateTime until = DateTime.Now.AddSeconds(20); DateTime.Now < until; Thread.Sleep(100))
				{
					Form dialog = Run(() => Newest(typeName));
					if (dialog != null)
					{
						Do(() => answer(dialog));
						return;
					}
				}
			});
			answerer.IsBackground = true;
			answerer.Start();
		}

		/// <summary>
		/// Signs a newly registered user on through a new StartupForm with automatic sign-on, as
		/// VelveTia starts for a returning user, and waits until the main window is online.
		/// </summary>
		public static StartupForm SignOn(string user)
		{
			Jabber.Register(user);
			velvetia.util.IO.SetReg("password", "secret1");
			StartupForm form = NewStartupForm(user, true);
			WaitOnline(form, user, 120000);
			return form;
		}

		/// <summary>Waits until the form's main window has sent its first presence.</summary>
		public static void WaitOnline(StartupForm form, string user, int ms)
		{
			WaitFor(user + " online", () => Field(form, "mMainWindow") != null && Field(Field(form, "mMainWindow"), "mMyPresence") != null, ms);
		}

		/// <summary>
		/// A new StartupForm, shown, for that stored user (none: register mode). VelveTia starts
		/// one a process, so the debug log the last one holds open is let go first.
		/// </summary>
		public static StartupForm NewStartupForm(string username, bool autoLogin)
		{
			return Run(() =>
			{
				EndSession();
				foreach (TraceListener l in new ArrayList(Debug.Listeners))
					if (l is TextWriterTraceListener)
					{
						Debug.Listeners.Remove(l);
						l.Close();
					}
				velvetia.util.IO.SetReg("username", username);
				velvetia.util.IO.SetReg("automaticLogin", autoLogin);
				StartupForm f = new StartupForm(null);
				f.Show();
				return sLast = f;
			});
		}

		static StartupForm sLast;

		/// <summary>
		/// One session at a time, as one VelveTia runs: the last one signs off, and its HTTP server
		/// lets go of the port. Runs on the UI thread.
		/// </summary>
		public static void EndSession()
		{
			if (sLast != null && !sLast.IsDisposed)
				sLast.Close();
			if (sLast != null && Field(sLast, "mHttpServer") != null)
				Field<velvetia.http.HttpServer>(sLast, "mHttpServer").Stop();
		}

		/// <summary>A user name no other run has taken.</summary>
		public static string NewUser(string prefix)
		{
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
		}
	}
}
