using System.Xml;
using jabber.protocol;
using bedrock.util;

namespace velvetia.protocol {
	/// <summary>&lt;query xmlns="velvetia:gallery"&gt;: the payload of every AlbumIQ, and the root of Albums.xml.</summary>
	[RCS("$Header$")]
	public class AlbumQuery : Element {
		public AlbumQuery(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }
		public AlbumQuery(XmlDocument doc) : base("query", URI.ALBUM, doc) { }

		/// <summary>The first gallery in it.</summary>
		public AlbumElement Album {
			get {
				foreach (XmlNode n in ChildNodes)
					if (n is AlbumElement)
						return (AlbumElement)n;
				return null;
			}
		}
	}
}
