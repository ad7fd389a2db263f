/*
 * Read-only view of one user in the VelveTia roster: the constructor just passes prefix, name and
 * document on to Element, and each property returns its attribute's text as stored, with no
 * parsing or checks.
 */
using System.Xml;
using jabber.protocol;
using bedrock.util;

namespace velvetia.protocol {
	/// <summary>&lt;item username firstname lastname email&gt;: one user of the VelveTia roster.</summary>
	[RCS("$Header$")]
	public class IPRosterElement : Element {
		public IPRosterElement(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public string Username { get { return GetAttribute("username"); } }
		public string FirstName { get { return GetAttribute("firstname"); } }
		public string LastName { get { return GetAttribute("lastname"); } }
		public string EmailAddress { get { return GetAttribute("email"); } }
	}
}
