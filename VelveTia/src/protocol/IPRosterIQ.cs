using System.Xml;
using jabber.protocol.client;
using bedrock.util;

namespace velvetia.protocol {
	/// <summary>Asks the service for the VelveTia roster.</summary>
	[RCS("$Header$")]
	public class IPRosterIQ : IQ {
		public IPRosterIQ(XmlDocument doc) : base(doc) { Query = new IPRosterQuery(doc); }
	}
}
