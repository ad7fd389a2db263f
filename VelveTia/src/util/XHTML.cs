namespace velvetia.util
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Xml;
	using System.IO;
	using bedrock.util;

	/// <summary>
	/// When an HTML message is received we have to interpret it.
	/// This class will take an XML/XHTML document and display it appropriately.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/util/XHTML.cs,v 1.4 2003/05/14 21:19:45 devuser Exp $")]
	public class XHTML
	{
		#region Parsing

		static XmlNode ParseXml(string xml_text)
		{
			XmlNode root = null;
			XmlDocument doc = new XmlDocument();
			// &nbsp; is not an XML entity, and the reader refuses it undeclared.
			XmlTextReader tr = new XmlTextReader(new StringReader(xml_text.Replace("&nbsp;", "&#160;")));
			try
			{
				tr.WhitespaceHandling = WhitespaceHandling.Significant;
				// Null resolver, so no external DTDs or entities are fetched while reading.
				tr.XmlResolver = null;

				// skip past the top level garbage, like <?xml ?>
				while(tr.Read() && (tr.NodeType != XmlNodeType.Element))
				{
				}

				// Only the first element and its subtree are read, and anything after it is
				// ignored. This stays null if the input fails to parse.
				root = doc.ReadNode(tr);
			}
			catch(XmlException e)
			{
				Console.WriteLine("xml parse error: " + e);
				Console.WriteLine("xml input: " + xml_text);
			}
			finally
			{
				tr.Close();
			}

			return root;
		}

		#endregion

		#region Rendering
		
		static void AppendText(RichTextBox rtb, string text, CSSStyle style)
		{
			// A start past the end of the text is clamped to the end, so each call appends instead
			// of inserting at the caret.
			rtb.SelectionStart = 999999;
			rtb.SelectionLength = 0;
			rtb.SelectionColor = style.ForegroundColor;
			rtb.SelectionFont = style.Font;
			// With a zero-length selection, SelectedText is empty, so this inserts the text at the
			// end with the colour and font just set.
			rtb.SelectedText += text;
		}

		static void render(RichTextBox rtb, XmlNode node, CSSStyle style)
		{
			bool newline = false;
			CSSStyle style_now = style;
			switch(node.NodeType)
			{
				// Text takes the style passed in, which is the enclosing element's style_now.
				case XmlNodeType.Text:
					if(node.InnerText.Length > 0)
						AppendText(rtb, node.InnerText, style);
					break;
				case XmlNodeType.Element:
					XmlNode style_node = node.Attributes["style"];
					if(style_node != null)
						style_now = new CSSStyle(style, style_node.Value);

					// node-type specific styles
					switch(node.Name)
					{
						case "b":
							style_now = new CSSStyle(style_now, "font-weight:bold");
							break;
						case "i":
							style_now = new CSSStyle(style_now, "font-style:italic");
							break;
						case "p":
							// some styles mean CR's n' stuff
							newline = true;
							break;
						case "br":
							AppendText(rtb, "\n", style);
							break;
						// Headings get one newline before and, through the flag, two after. With
						// the table below, h1 is 18pt and h6 is 8pt.
						case "h1":
							AppendText(rtb, "\n", style);
							newline = true;
							style_now = new CSSStyle(style_now, "font-size:xx-large");
							break;
						case "h2":
							AppendText(rtb, "\n", style);
							newline = true;
							style_now = new CSSStyle(style_now, "font-size:x-large");
							break;
						case "h3":
							AppendText(rtb, "\n", style);
							newline = true;
							style_now = new CSSStyle(style_now, "font-size:large");
							break;
						case "h4":
							AppendText(rtb, "\n", style);
							newline = true;
							style_now = new CSSStyle(style_now, "font-size:medium");
							break;
						case "h5":
							AppendText(rtb, "\n", style);
							newline = true;
							style_now = new CSSStyle(style_now, "font-size:small");
							break;
						case "h6":
							AppendText(rtb, "\n", style);
							newline = true;
							style_now = new CSSStyle(style_now, "font-size:x-small");
							break;
						case "a":
							style_now = new CSSStyle(style_now, "text-decoration:underline;color:CornflowerBlue");
							break;
					}
					break;
				case XmlNodeType.EntityReference:
					switch(node.Name)
					{
						case "nbsp":
							// A non-breaking space becomes an ordinary space.
							AppendText(rtb, " ", style);
							break;
						case "gt":
							AppendText(rtb, ">", style);
							break;
						case "lt":
							AppendText(rtb, "<", style);
							break;
						case "quot":
							AppendText(rtb, "\"", style);
							break;
						case "apos":
							AppendText(rtb, "'", style);
							break;
						case "amp":	// should always follow entity parsing, but just in case
							AppendText(rtb, "&", style);
							break;
						default:
							Console.WriteLine("entity = " + node.Name);
							break;
					}
					break;
				default:
					System.Console.WriteLine("Node type = " + node.NodeType);
					break;
			}

			// Children inherit style_now. The trailing blank line below uses the outer style, so
			// it is not sized like a heading.
			foreach(XmlNode child in node.ChildNodes)
				render(rtb, child, style_now);

			if(newline)
				AppendText(rtb, "\n\n", style);
		}

		/// <summary>
		/// Render an XHTML document into an RTB
		/// </summary>
		/// <param name="rtb">the rich text box to render the </param>
		/// <param name="xhtml">an XML document that holds some XHTML</param>
		public static void RenderXHTML(RichTextBox rtb, string xhtml)
		{
			XmlNode root = ParseXml(xhtml);
			// Text that is not well-formed XML renders nothing.
			if(root != null)
				RenderXHTML(rtb, root);
		}

		/// <summary>
		/// Render an XML document into an RTB
		/// </summary>
		/// <param name="rtb">the rich text box to render the </param>
		/// <param name="xhtml">an XML node with the rood node of some XHTML</param>
		public static void RenderXHTML(RichTextBox rtb, XmlNode xhtml)
		{
			// Root style for every render is Tahoma 8 in black on white.
			CSSStyle cs = new CSSStyle(new Font("Tahoma", 8), Color.Black, Color.White);
			render(rtb, xhtml, cs);
		}
		#endregion
	}

	#region Nasty classes

	public class CSSStyle
	{
		#region Constructors

		public CSSStyle(Font font, Color color, Color bgcolor)
		{
			mFont = font;
			mColor = color;
			mBackground = bgcolor;
		}
		
		Color ParseColor(string s)
		{
			// Colours starting with "#" go through ColorConverter. Anything else is looked up by
			// name, and an unknown name gives a colour with all components zero.
			if(s.StartsWith("#"))
			{
				ColorConverter cc = new ColorConverter();
				// A malformed value gives all components zero too.
				try
				{
					return ((Color)cc.ConvertFromString(s));
				}
				catch
				{
					return Color.FromName(s);
				}
			}
			else
			{
				return Color.FromName(s);
			}
		}

		/// <summary>
		/// Colours and font start from the parent's values, then each recognised key in the spec
		/// overrides them.
		/// </summary>
		public CSSStyle(CSSStyle style, string spec)
		{
			Font = style.Font;
			mColor = style.ForegroundColor;
			mBackground = style.BackgroundColor;

			Hashtable hash = ParseStyle(spec);
			
			string font_family = null;
			bool italic = false;
			bool bold = false;
			bool underline = false;
			int font_size = 0;

			// Keys are unique, and ParseStyle keeps the last value for a repeated property.
			foreach(string key in hash.Keys)
			{
				string val = (string) hash[key];

				switch(key)
				{
					case "color":
						ForegroundColor = ParseColor(val);
						break;
					case "background-color":
						BackgroundColor = ParseColor(val);
						break;
					case "font-family":
						font_family = val;
						break;
					case "font-style":
						// oblique and italic may be different, but afaik they are the same
						// as far as the .NET framework is concerned.
						if("italic".Equals(val) || "oblique".Equals(val))
							italic = true;
						break;
					case "font-weight":
						if("bold".Equals(val) || "bolder".Equals(val))
							bold = true;
						else
						{
							// An unparsable weight stays 0. Only values above 500, such as 600 to
							// 900, count as bold.
							int weight = 0;
							try
							{
								weight = int.Parse(val);
							}
							catch {}
							if(weight > 500)
								bold = true;
						}
						break;
					case "font-size":
						// px is treated the same as pt, so "12px" gives 12 and "10.5pt" gives 10. A bare
						// "pt" leaves the size unchanged.
						if(val.EndsWith("pt") || val.EndsWith("px"))
						{
							if(val.Length > 2)
							{
								// A fraction is cut off; a size that is no number leaves it
								// unchanged.
								try
								{
									font_size = (int)float.Parse(val.Substring(0, val.Length-2), System.Globalization.CultureInfo.InvariantCulture);
								}
								catch {}
							}
						}
						else
						{
							switch(val)
							{
								case "xx-small":
									font_size = 6;
									break;
								case "x-small":
									font_size = 8;
									break;
								case "small":
									font_size = 10;
									break;
								case "medium":
									font_size = 12;
									break;
								case "large":
									font_size = 14;
									break;
								case "x-large":
									font_size = 16;
									break;
								case "xx-large":
									font_size = 18;
									break;
								default:
									// just leave it alone if something unexpected show up
									break;
							}
						}
						break;
					case "text-decoration":
						if("underline".Equals(val))
							underline = true;
						break;
				}
			}

			// With no family or size, the font is rebuilt from Regular. Only the flags set by this
			// spec apply, and the parent's bold, italic or underline is not kept.
			if((font_family == null) && (font_size == 0))
			{
				FontStyle style2 = FontStyle.Regular;
				if(bold)
					style2 |= FontStyle.Bold;
				if(italic)
					style2 |= FontStyle.Italic;
				if(underline)
					style2 |= FontStyle.Underline;

				Font = new Font(Font, style2);
			}
			else
			{
				// Here the parent's style flags are kept and this spec's flags are added.
				FontStyle style2 = Font.Style;
				if(bold)
					style2 |= FontStyle.Bold;
				if(italic)
					style2 |= FontStyle.Italic;
				if(underline)
					style2 |= FontStyle.Underline;
				
				if(font_family == null)
					font_family = Font.FontFamily.GetName(0);
				if(font_size == 0)
					font_size = (int) Font.SizeInPoints;
				Font = new Font(font_family, font_size, style2);
			}				
		}

		Hashtable ParseStyle(string style)
		{
			Hashtable ret = new Hashtable();
			string[] pairs = style.Split(';');
			foreach(string pair in pairs)
			{
				// Only pairs with exactly one colon are kept. Keys and values are not trimmed, so
				// "font-weight: bold" yields " bold", which matches nothing.
				string[] k_v = pair.Split(':');
				if(k_v.Length == 2)
					ret[k_v[0]] = k_v[1];
			}

			return ret;
		}

		#endregion

		#region Properties

		public Color ForegroundColor
		{
			get { return mColor; }
			set { mColor = value; }
		}

		public Color BackgroundColor
		{
			get { return mBackground; }
			set { mBackground = value; }
		}

		public Font Font
		{
			get { return mFont; }
			set { mFont = value; }
		}

		#endregion

		#region Members

		Font mFont;
		Color mColor;
		Color mBackground;

		#endregion
	}

	#endregion
}
