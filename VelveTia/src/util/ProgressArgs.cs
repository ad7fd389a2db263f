using System;
using bedrock.util;

namespace velvetia.util {
	public delegate void ProgressHandler(object sender, ProgressArgs args);

	/// <summary>
	/// One moment of an HTTP transfer: what, whose, how far, and whether it is coming in, was
	/// aborted, or is served by our own HttpServer.
	/// </summary>
	[RCS("$Header$")]
	public class ProgressArgs : EventArgs {
		public string path, name, username;
		public long completed, length;
		public DateTime startTime;
		public bool inbound, isAborted, isServer;
		public object state;

		public ProgressArgs(string path, string name, string username, long completed, long length, DateTime startTime, bool inbound, bool isAborted, bool isServer, object state) {
			this.path = path;
			this.name = name;
			this.username = username;
			this.completed = completed;
			this.length = length;
			this.startTime = startTime;
			this.inbound = inbound;
			this.isAborted = isAborted;
			this.isServer = isServer;
			this.state = state;
		}
	}
}
