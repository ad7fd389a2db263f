// Stand-in for the jabber library's stream reader (namespace jabber.xml): reads the header of a
// jabber stream by hand, then each stanza into a document of the reader's own, for the caller to
// import into its ElementDocument on its own thread. Stanzas are read outside the header's default
// namespace, so they come out in no namespace.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace jabber.xml
{
	public class ElementStream
	{
		public const string StreamNS = "http://etherx.jabber.org/streams";

		Stream mStream;
		XmlDocument mDoc = new XmlDocument();
		XmlReader mReader;

		public ElementStream(Stream stream)
		{
			mStream = stream;
		}

		/// <summary>Reads up to the end of the stream:stream start tag and returns that tag.</summary>
		public string ReadHeader()
		{
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				int b = mStream.ReadByte();
				if (b < 0)
					throw new EndOfStreamException();
				sb.Append((char)b);
				if (b != '>')
					continue;
				string tag = sb.ToString();
				int start = tag.IndexOf("<stream:stream");
				if (start >= 0)
					return tag.Substring(start);
				if (!tag.TrimStart().StartsWith("<?xml"))
					throw new XmlException("not a jabber stream: " + tag);
				sb.Length = 0;
			}
		}

		/// <summary>An attribute of the header, or null.</summary>
		public static string HeaderAttribute(string header, string name)
		{
			Match m = Regex.Match(header, "\\s" + name + "=['\"]([^'\"]*)['\"]");
			return m.Success ? m.Groups[1].Value : null;
		}

		/// <summary>The next stanza, or null when the stream ends.</summary>
		public XmlElement ReadStanza()
		{
			if (mReader == null)
			{
				XmlNamespaceManager ns = new XmlNamespaceManager(mDoc.NameTable);
				ns.AddNamespace("stream", StreamNS);
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.ConformanceLevel = ConformanceLevel.Fragment;
				settings.IgnoreWhitespace = true;
				settings.CloseInput = false;
				// Read from the stream itself: a StreamReader that gets a full buffer reads again,
				// and would wait there for the next stanza before handing on this one.
				mReader = XmlReader.Create(mStream, settings,
					new XmlParserContext(mDoc.NameTable, ns, null, XmlSpace.None, new UTF8Encoding(false)));
			}
			try
			{
				while (mReader.Read())
				{
					if (mReader.NodeType == XmlNodeType.EndElement)
						return null;
					if (mReader.NodeType == XmlNodeType.Element)
						return (XmlElement)mDoc.ReadNode(mReader.ReadSubtree());
				}
			}
			catch (XmlException)
			{
				// The closing </stream:stream> has no start tag in this reader.
			}
			return null;
		}
	}
}
