// Stand-in for jabber.protocol.client, the jabber library's stanzas: iq, message and presence,
// with the error element an iq may carry. Stanzas live in no namespace in the DOM (the stream
// supplies jabber:client), so an XPath such as "self::iq" matches them.
using System;
using System.Xml;
using jabber.protocol;

namespace jabber.protocol.client
{
	/// <summary>The type attribute of an iq; the upper-case names are the same values.</summary>
	public enum IQType
	{
		get, set, result, error,
		GET = get, SET = set, RESULT = result, ERROR = error
	}

	public enum PresenceType
	{
		available, unavailable, error, unknown
	}

	internal class ClientTypes : IPacketTypes
	{
		public QnameType[] Types
		{
			get
			{
				return new QnameType[] {
					new QnameType("iq", "", typeof(IQ)),
					new QnameType("message", "", typeof(Message)),
					new QnameType("presence", "", typeof(Presence)),
					new QnameType("error", "", typeof(Error)),
				};
			}
		}
	}

	/// <summary>An addressed stanza: to, from, id.</summary>
	public class Packet : Element
	{
		public Packet(string localName, XmlDocument doc) : base(localName, "", doc) { }
		public Packet(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public JID To
		{
			get { return Attr("to"); }
			set { SetAttr("to", value == null ? null : value.ToString()); }
		}

		public JID From
		{
			get { return Attr("from"); }
			set { SetAttr("from", value == null ? null : value.ToString()); }
		}

		public string ID
		{
			get { return Attr("id"); }
			set { SetAttr("id", value); }
		}

		protected string Attr(string name)
		{
			return HasAttribute(name) ? GetAttribute(name) : null;
		}

		protected void SetAttr(string name, string value)
		{
			if (value == null)
				RemoveAttribute(name);
			else
				SetAttribute(name, value);
		}
	}

	public class IQ : Packet
	{
		/// <summary>An empty get; the caller adds the query.</summary>
		public IQ(XmlDocument doc) : base("iq", doc) { }
		public IQ(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public IQType Type
		{
			get { return HasAttribute("type") ? (IQType)Enum.Parse(typeof(IQType), GetAttribute("type"), true) : IQType.get; }
			set { SetAttribute("type", value.ToString().ToLower()); }
		}

		/// <summary>The first child element other than an error.</summary>
		public Element Query
		{
			get
			{
				foreach (XmlNode n in ChildNodes)
					if (n is Element && !(n is Error))
						return (Element)n;
				return null;
			}
			set
			{
				Element q = Query;
				if (q != null)
					RemoveChild(q);
				if (value != null)
					AppendChild(value);
			}
		}

		/// <summary>The error child, or null when there is none.</summary>
		public Error Error
		{
			get { return this["error"] as Error; }
		}
	}

	public class Error : Element
	{
		public Error(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public Error(int code, string text, XmlDocument doc) : base("error", "", doc)
		{
			SetAttribute("code", code.ToString());
			InnerText = text;
		}

		public int IntCode
		{
			get { return HasAttribute("code") ? int.Parse(GetAttribute("code")) : 0; }
		}
	}

	public class Message : Packet
	{
		public Message(XmlDocument doc) : base("message", doc) { }
		public Message(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public string Body
		{
			get { return GetElem("body"); }
			set { SetElem("body", value); }
		}
	}

	public class Presence : Packet
	{
		public Presence(XmlDocument doc) : base("presence", doc) { }
		public Presence(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		/// <summary>available when the type attribute is absent.</summary>
		public PresenceType Type
		{
			get { return HasAttribute("type") ? (PresenceType)Enum.Parse(typeof(PresenceType), GetAttribute("type")) : PresenceType.available; }
			set { SetAttr("type", value == PresenceType.available ? null : value.ToString()); }
		}

		public string Show
		{
			get { return GetElem("show"); }
			set { if (value != null) SetElem("show", value); }
		}

		public string Status
		{
			get { return GetElem("status"); }
			set { if (value != null) SetElem("status", value); }
		}
	}
}
