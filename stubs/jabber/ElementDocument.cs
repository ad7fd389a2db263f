// Stand-in for the jabber library's element factory (namespace jabber.xml): a document that
// builds every element it parses or creates as the type registered for its name and namespace,
// with or without a connection.
using System;
using System.Collections;
using System.Xml;
using jabber.protocol;

namespace jabber.xml
{
	public class ElementDocument : XmlDocument
	{
		Hashtable mTypes = new Hashtable();

		public ElementDocument()
		{
			AddFactory(new jabber.protocol.client.ClientTypes());
			AddFactory(new jabber.protocol.iq.IQTypes());
		}

		/// <summary>Registers the types; registering them again does no harm.</summary>
		public void AddFactory(IPacketTypes factory)
		{
			foreach (QnameType qt in factory.Types)
				mTypes[qt.Name] = qt.ElementType;
		}

		public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
		{
			XmlQualifiedName qname = new XmlQualifiedName(localName, namespaceURI);
			Type type = (Type)mTypes[qname];
			if (type == null)
				return new Element(prefix, qname, this);
			return (XmlElement)Activator.CreateInstance(type, new object[] { prefix, qname, this });
		}
	}
}
