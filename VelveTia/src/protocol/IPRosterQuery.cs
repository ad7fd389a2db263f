using System;
using System.Xml;
using jabber.protocol;
using bedrock.util;

namespace velvetia.protocol {
	/// <summary>&lt;query xmlns="velvetia:roster" registered&gt; with an item per user.</summary>
	[RCS("$Header$")]
	public class IPRosterQuery : Element {
		public IPRosterQuery(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }
		public IPRosterQuery(XmlDocument doc) : base("query", URI.ROSTER, doc) { }

		/// <summary>When this user signed up.</summary>
		public DateTime RegistrationTime {
			get { return DateTime.Parse(GetAttribute("registered")); }
		}
	}
}
