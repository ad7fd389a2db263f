/*
 * An element named "user" in the album namespace, whose "name" attribute holds a username. One
 * constructor serves the XML parser, and the other builds the element for a given name.
 */
namespace velvetia.protocol {
  using System.Xml;
  using jabber.protocol;
  using bedrock.util;

  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/protocol/UserElement.cs,v 1.2 2003/04/30 02:30:42 devuser Exp $")]
  public class UserElement : Element {
  	public UserElement(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }
  	/** Sets the owner of the album */
  	public UserElement(string name, XmlDocument doc) : base("user", URI.ALBUM, doc) {
      Username = name;
  	}
  	public string Username {
  		get { return GetAttribute("name"); }
  		set { SetAttribute("name",value); }
  	}
  }
}
