// Stand-in for jabber.protocol.iq, the jabber library's iq payloads that VelveTia sends and reads:
// registration, vCard, time and roster.
using System;
using System.Xml;
using jabber.protocol;
using jabber.protocol.client;

namespace jabber.protocol.iq
{
	internal class IQTypes : IPacketTypes
	{
		public QnameType[] Types
		{
			get
			{
				return new QnameType[] {
					new QnameType("query", "jabber:iq:register", typeof(Register)),
					new QnameType("query", "jabber:iq:time", typeof(Time)),
					new QnameType("query", "jabber:iq:roster", typeof(Roster)),
					new QnameType("item", "jabber:iq:roster", typeof(Item)),
					new QnameType("vCard", "vcard-temp", typeof(VCard)),
				};
			}
		}
	}

	public class Register : Element
	{
		public Register(XmlDocument doc) : base("query", "jabber:iq:register", doc) { }
		public Register(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public string Username
		{
			get { return GetElem("username"); }
			set { SetElem("username", value); }
		}

		public string Password
		{
			get { return GetElem("password"); }
			set { SetElem("password", value); }
		}
	}

	/// <summary>A request for the server's time.</summary>
	public class TimeIQ : IQ
	{
		public TimeIQ(XmlDocument doc) : base(doc) { Query = new Time(doc); }
	}

	public class Time : Element
	{
		public Time(XmlDocument doc) : base("query", "jabber:iq:time", doc) { }
		public Time(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		/// <summary>The time in UTC, as yyyyMMddTHH:mm:ss.</summary>
		public string UTC
		{
			get { return GetElem("utc"); }
		}
	}

	/// <summary>
	/// Only remove is defined in this stub, so reading Item.Subscription throws when the attribute
	/// holds to, from, both or none, unlike the jabber library's enum, which also defines those
	/// values.
	/// </summary>
	public enum Subscription
	{
		remove
	}

	public class RosterIQ : IQ
	{
		public RosterIQ(XmlDocument doc) : base(doc) { Query = new Roster(doc); }
	}

	public class Roster : Element
	{
		public Roster(XmlDocument doc) : base("query", "jabber:iq:roster", doc) { }
		public Roster(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public Item AddItem()
		{
			return (Item)AppendChild(new Item(OwnerDocument));
		}
	}

	public class Item : Element
	{
		public Item(XmlDocument doc) : base("item", "jabber:iq:roster", doc) { }
		public Item(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public JID JID
		{
			get { return GetAttribute("jid"); }
			set { SetAttribute("jid", value.ToString()); }
		}

		public Subscription Subscription
		{
			get { return (Subscription)Enum.Parse(typeof(Subscription), GetAttribute("subscription")); }
			set { SetAttribute("subscription", value.ToString()); }
		}
	}

	/// <summary>INTERNET marks an internet address; InetPref also marks it preferred.</summary>
	[Flags]
	public enum EmailType
	{
		INTERNET = 1,
		InetPref = 3
	}

	public class VCardIQ : IQ
	{
		public VCardIQ(XmlDocument doc) : base(doc) { Query = new VCard(doc); }

		public VCard VCard
		{
			get { return (VCard)Query; }
		}
	}

	public class VCard : Element
	{
		public VCard(XmlDocument doc) : base("vCard", "vcard-temp", doc) { }
		public VCard(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		public string FullName
		{
			get { return GetElem("FN"); }
			set { SetElem("FN", value); }
		}

		public VName ComplexName
		{
			get { return this["N"] as VName; }
			set { Replace("N", value); }
		}

		public void SetEmail(VEmail email)
		{
			Replace("EMAIL", email);
		}

		void Replace(string name, XmlElement child)
		{
			XmlElement old = this[name];
			if (old != null)
				RemoveChild(old);
			AppendChild(child);
		}

		public class VName : Element
		{
			public VName(XmlDocument doc) : base("N", "vcard-temp", doc) { }

			public string Given
			{
				get { return GetElem("GIVEN"); }
				set { SetElem("GIVEN", value); }
			}

			public string Family
			{
				get { return GetElem("FAMILY"); }
				set { SetElem("FAMILY", value); }
			}
		}

		public class VEmail : Element
		{
			public VEmail(XmlDocument doc) : base("EMAIL", "vcard-temp", doc) { }

			public string UserId
			{
				get { return GetElem("USERID"); }
				set { SetElem("USERID", value); }
			}

			public EmailType Type
			{
				set
				{
					SetElem("INTERNET", "");
					if (value == EmailType.InetPref)
						SetElem("PREF", "");
				}
			}
		}
	}
}
