// Stand-in for the VelveTia service's storage: accounts (with vCard names and removed roster
// entries), albums with their members, invitations and tell-a-friend tickets, in one XML file in
// the data folder, so that a restart keeps them.
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace velvetia.service
{
	public class Store
	{
		public const string GalleryNS = "velvetia:gallery";

		XmlDocument mDoc = new XmlDocument();
		string mPath;

		public Store(string dir)
		{
			Directory.CreateDirectory(dir);
			mPath = Path.Combine(dir, "state.xml");
			if (File.Exists(mPath))
				mDoc.Load(mPath);
			else
				mDoc.AppendChild(mDoc.CreateElement("service"));
		}

		public void Save()
		{
			mDoc.Save(mPath);
		}

		public XmlElement Account(string user)
		{
			foreach (XmlElement a in Elements("account", ""))
				if (a.GetAttribute("username") == user)
					return a;
			return null;
		}

		public ArrayList Elements(string name, string ns)
		{
			ArrayList list = new ArrayList();
			foreach (XmlNode n in mDoc.DocumentElement.ChildNodes)
				if (n.LocalName == name && n.NamespaceURI == ns)
					list.Add(n);
			return list;
		}

		public XmlElement AddAccount(string user, string password)
		{
			XmlElement a = Add(mDoc.DocumentElement, "account", "");
			a.SetAttribute("username", user);
			a.SetAttribute("password", password);
			a.SetAttribute("registered", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
			return a;
		}

		public XmlElement Album(string owner, string name)
		{
			foreach (XmlElement g in Elements("gallery", GalleryNS))
				if (g.GetAttribute("owner") == owner && g.GetAttribute("name") == name)
					return g;
			return null;
		}

		public XmlElement AddAlbum(string owner, string name, bool viewOnly)
		{
			XmlElement g = Add(mDoc.DocumentElement, "gallery", GalleryNS);
			g.SetAttribute("owner", owner);
			g.SetAttribute("name", name);
			if (viewOnly)
				g.SetAttribute("viewonly", "true");
			return g;
		}

		public void RemoveAlbum(XmlElement album)
		{
			mDoc.DocumentElement.RemoveChild(album);
		}

		/// <summary>The album's child with that attribute value (user name, invitee name or ticket).</summary>
		public static XmlElement Child(XmlElement album, string name, string attr, string value)
		{
			if (value == null || value.Length == 0)
				return null;
			foreach (XmlElement e in album.GetElementsByTagName(name, GalleryNS))
				if (e.GetAttribute(attr) == value)
					return e;
			return null;
		}

		public static XmlElement Add(XmlElement parent, string name, string ns)
		{
			return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name, ns));
		}
	}
}
