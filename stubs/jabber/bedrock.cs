// Stand-in for the bedrock library's delegates and its RCS attribute (namespaces bedrock and
// bedrock.util), as VelveTia calls them.
using System;

namespace bedrock
{
	public delegate void ObjectHandler(object sender);
	public delegate void ExceptionHandler(object sender, Exception ex);
	/// <summary>The XML text read from or written to the jabber stream, for an XML console.</summary>
	public delegate void TextHandler(object sender, string text);
}

namespace bedrock.util
{
	/// <summary>Carries a class's CVS header.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public class RCSAttribute : Attribute
	{
		public readonly string Header;
		public RCSAttribute(string header) { Header = header; }
	}
}
