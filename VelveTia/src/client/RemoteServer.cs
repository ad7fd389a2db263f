namespace velvetia.client
{
	using System;
	using System.Collections;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Tcp;
	using System.Windows.Forms;
	using bedrock.util;

	public delegate void SetValueDelegate(string value);

	/// <summary>
	/// Lets a second start of VelveTia hand its argument ("OPEN" or a velvetia:// link) to the
	/// copy already running, through remoting on this machine's loopback.
	/// </summary>
	[RCS("$Header$")]
	public class RemoteServer : MarshalByRefObject
	{
		private const int Port = 52226;
		private const string Name = "VelveTia";
		private static SetValueDelegate mCallback;

		public RemoteServer() {}

		/// <summary>The running copy listens; messages reach callback on its form's thread.</summary>
		public RemoteServer(SetValueDelegate callback)
		{
			mCallback = callback;
			IDictionary props = new Hashtable();
			props["port"] = Port;
			props["bindTo"] = "127.0.0.1";
			props["name"] = Name;
			try {
				ChannelServices.RegisterChannel(new TcpServerChannel(props, null), false);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteServer), Name, WellKnownObjectMode.Singleton);
			} catch (Exception e) {
				Log.Message("RemoteServer", e.Message, LogType.debug);
			}
		}

		public void SetValue(string value)
		{
			Control form = mCallback.Target as Control;
			if (form != null && form.InvokeRequired)
				form.Invoke(mCallback, new object[] { value });
			else
				mCallback(value);
		}

		public static void SendStringToRemoteServer(string s)
		{
			RemoteServer server = (RemoteServer)Activator.GetObject(typeof(RemoteServer), "tcp://127.0.0.1:" + Port + "/" + Name);
			server.SetValue(s);
		}
	}
}
