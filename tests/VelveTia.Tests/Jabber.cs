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
	}
}
