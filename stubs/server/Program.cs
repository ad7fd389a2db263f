// Stand-in for VelveTia's service: starts the jabber server (port 5222, and 443 for clients
// behind an HTTP proxy), the web services (port 80) and the relay gateway (port 9999).
//   mono VelveTiaService.exe [--data DIR] [--latest-version a.b.c]
// DIR (default ~/.velvetia-service) keeps accounts, vCards, rosters, albums and tickets, and the
// outbox folder where each mail is written.
using System;
using System.IO;
using System.Threading;

namespace velvetia.service
{
	public class Program
	{
		public static void Main(string[] args)
		{
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".velvetia-service");
			string latest = "1.2.2";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--data")
					data = args[i + 1];
				else if (args[i] == "--latest-version")
					latest = args[i + 1];
			}
			string welcome = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "welcome");
			JabberService jabber = new JabberService(new Store(data), Path.Combine(data, "outbox"));
			jabber.Start(5222);
			jabber.Start(443);
			new WebService(welcome, latest).Start(80, 9999);
			Console.WriteLine("VelveTia service: data in " + data + ", latest version " + latest);
			Thread.Sleep(Timeout.Infinite);
		}

		public static void Run(ThreadStart work)
		{
			Thread th = new Thread(work);
			th.IsBackground = true;
			th.Start();
		}
	}
}
