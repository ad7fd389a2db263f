// Stand-in for jabber.protocol, the jabber library's typed XML elements: Element and the tables
// (IPacketTypes, QnameType) that map an element's name and namespace to its type.
using System;
using System.Xml;

namespace jabber.protocol
{
	public delegate void ProtocolHandler(object sender, XmlElement element);

	/// <summary>Maps the local name and namespace of an element to the type built for it.</summary>
	public class QnameType
	{
		public readonly XmlQualifiedName Name;
		public readonly Type ElementType;
		public QnameType(string localName, string namespaceURI, Type type)
		{
			Name = new XmlQualifiedName(localName, namespaceURI);
			ElementType = type;
		}
	}

	public interface IPacketTypes
	{
		QnameType[] Types { get; }
	}

	/// <summary>
	/// An XML element; typed subclasses have a (prefix, XmlQualifiedName, XmlDocument) constructor
	/// with which parsing builds them.
	/// </summary>
	public class Element : XmlElement
	{
		public Element(string localName, string namespaceURI, XmlDocument doc)
			: base("", localName, namespaceURI, doc) { }

		public Element(string prefix, XmlQualifiedName qname, XmlDocument doc)
			: base(prefix, qname.Name, qname.Namespace, doc) { }

		/// <summary>Appends the element, or a copy of it when it belongs to another document.</summary>
		public XmlElement AddChild(XmlElement child)
		{
			if (child.OwnerDocument != OwnerDocument)
				child = (XmlElement)OwnerDocument.ImportNode(child, true);
			return (XmlElement)AppendChild(child);
		}

		/// <summary>The text of the first child element of that name, or null.</summary>
		protected string GetElem(string name)
		{
			XmlElement e = this[name];
			return e == null ? null : e.InnerText;
		}

		/// <summary>Sets the text of the first child element of that name, creating it.</summary>
		protected void SetElem(string name, string value)
		{
			XmlElement e = this[name];
			if (e == null)
				e = (XmlElement)AppendChild(OwnerDocument.CreateElement(null, name, NamespaceURI));
			e.InnerText = value;
		}
	}
}
