using System;
using System.Threading;
using jabber;
using jabber.client;
using jabber.protocol.client;
using jabber.protocol.iq;
using Xunit;

namespace velvetia.tests
{
	/// <summary>A user of the stand-in service, registered and signed on through a bare JabberClient.</summary>
	public static class Jabber
	{
		public const string Server = "users.snapshare.example";

		/// <summary>Registers the user (password secret1) and leaves.</summary>
		public static void Register(string user)
		{
			SignOn(user).Close();
		}

		public static JabberClient SignOn(string user)
		{
			JabberClient jc = new JabberClient();
			jc.Server = Server;
			jc.Resource = "VelveTiaXP";
			jc.User = user;
			jc.Password = "secret1";
			AutoResetEvent step = new AutoResetEvent(false);
			jc.OnLoginRequired += s => step.Set();
			jc.OnRegisterInfo += (s, iq) =>
			{
				Register r = new Register(jc.Document);
				r.Username = user;
				r.Password = "secret1";
				iq.Query = r;
			};
			jc.OnRegistered += (s, iq) => step.Set();
			jc.OnAuthenticate += s => step.Set();
			jc.Connect();
			Assert.True(step.WaitOne(5000), "connect");
			jc.Register(new JID(user + "@" + Server));
			Assert.True(step.WaitOne(5000), "register");
			jc.Login();
			Assert.True(step.WaitOne(5000), "sign on");
			jc.AddFactory(new velvetia.protocol.Factory());
			return jc;
		}

		/// <summary>Sends the iq and waits for its reply.</summary>
		public static IQ Ask(JabberClient jc, IQ iq)
		{
			IQ reply = null;
			AutoResetEvent answered = new AutoResetEvent(false);
			jc.Tracker.BeginIQ(iq, (s, r, d) => { reply = r; answered.Set(); }, null);
			Assert.True(answered.WaitOne(5000), "no reply");
			return reply;
		}

		/// <summary>Stores the user's name and e-mail address as VelveTia's sign-up does.</summary>
		public static void SetVCard(JabberClient jc, string first, string last, string email)
		{
			VCardIQ iq = new VCardIQ(jc.Document);
			iq.Type = IQType.set;
			iq.To = jc.User + "@" + Server;
			VCard.VEmail e = new VCard.VEmail(jc.Document);
			e.UserId = email;
			iq.VCard.SetEmail(e);
			iq.VCard.ComplexName = new VCard.VName(jc.Document);
			iq.VCard.ComplexName.Given = first;
			iq.VCard.ComplexName.Family = last;
			Ask(jc, iq);
		}

		/// <summary>The mail in the service's outbox that holds each text, waited for.</summary>
		public static string Mail(params string[] texts)
		{
			// The service's log begins with its data folder, which holds the outbox.
			string log = System.IO.Path.Combine(Environment.GetEnvironmentVariable("TMPDIR") ?? "/tmp", "velvetia-service.log");
			string first;
			using (System.IO.StreamReader r = new System.IO.StreamReader(new System.IO.FileStream(log, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
				first = r.ReadLine();
			string outbox = System.IO.Path.Combine(first.Substring(first.IndexOf("data in ") + 8).Split(',')[0], "outbox");
			for (DateTime until = DateTime.Now.AddSeconds(20); DateTime.Now < until; Thread.Sleep(200))
				if (System.IO.Directory.Exists(outbox))
					foreach (string f in System.IO.Directory.GetFiles(outbox, "*.txt"))
						if (Array.TrueForAll(texts, System.IO.File.ReadAllText(f).Contains))
							return f;
			Assert.Fail("no mail with " + string.Join(", ", texts));
			return null;
		}
	}
}
