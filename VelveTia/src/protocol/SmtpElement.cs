/*
 * Builds the XML payload of an IQ set, addressed to "smtp", that asks the server to send an email.
 * GetSmtpIQ creates an SmtpQuery, puts a fresh SmtpElement under it and fills the sender details
 * from the local user's PresenceStatus. It then adds the caller's recipient, subject, album,
 * ticket, message and template. The named helpers each pick a template string. An SmtpImgElement
 * carries an image file as base64 text with its file name, and GetPathForImage writes that text
 * back to a temporary file. TAF only bundles the fields of a tell-a-friend request.
 */
using System;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using jabber.xml;
using jabber.protocol;
using jabber.protocol.iq;
using jabber.protocol.client;
using bedrock.util;

namespace velvetia.protocol {
    /** Implements the element of this protocol */
    [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/protocol/SmtpElement.cs,v 1.8 2003/05/17 01:54:26 devuser Exp $")]
	public class SmtpImgElement : Element {
    public XmlNamespaceManager nsmgr;

    private SmtpImgElement(string localName, string namespaceURI, XmlDocument doc)
      : base(localName, namespaceURI, doc) {
      // Prefix map for XPath queries on this element. The literal namespace string equals
      // URI.SMTP.
      this.nsmgr = new XmlNamespaceManager(OwnerDocument.NameTable);
      this.nsmgr.AddNamespace("smtp", "synevan:smtp");
    }

    /** Used when parsing */
    public SmtpImgElement(string prefix, XmlQualifiedName qname, XmlDocument doc)
      : this (qname.Name, qname.Namespace, doc) {
    }

    public SmtpImgElement(string path, XmlDocument doc)
      : this("img", URI.SMTP, doc) {
      SetImage(path);
    }
    public void SetImage(string path) {
      // The filename attribute is set before the file is read, so it is already updated even if
      // opening the file fails.
      this.Filename = Path.GetFileName(path);

      StringBuilder sb = new StringBuilder();
      // ToBase64Transform turns the bytes into base64 characters as they are read. Each Read
      // result is appended followed by a newline, so the text is split into lines of at most 72
      // characters, and the last chunk also ends with a newline.
      byte[] buf = new byte[72];
      CryptoStream imgin = null;
      try {
        FileStream fsin = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        imgin = new CryptoStream(fsin, new ToBase64Transform(), CryptoStreamMode.Read);
        for (int len = imgin.Read(buf, 0, buf.Length);
             len > 0;
             sb.Append('\n'), len = imgin.Read(buf, 0, buf.Length))
          sb.Append(System.Text.Encoding.ASCII.GetString(buf, 0, len));
      } finally {
        // Closing the CryptoStream also closes the FileStream it wraps.
        if (imgin != null) imgin.Close();
      }
      this.Base64Image = sb.ToString();
    }
    public string GetPathForImage() {
      byte[] b = System.Text.Encoding.ASCII.GetBytes(this.Base64Image);
      MemoryStream ms = new MemoryStream(b,0,b.Length);
      // FromBase64Transform ignores whitespace by default, so the newlines that SetImage inserts
      // decode without error.
      CryptoStream imgin = new CryptoStream(ms, new FromBase64Transform(), CryptoStreamMode.Read);
      // GetTempFileName creates an empty file and returns its name. The path written here is that
      // name with ".jpg" appended, so it is a second file. The extension is always .jpg, whatever
      // the original image was.
      string path = Path.GetTempFileName() + ".jpg";
      this.Filename = Path.GetFileName(path);
      FileStream fsout = null;
      try {
        fsout = new FileStream(path, FileMode.Create, FileAccess.Write);
        byte[] buf = new byte[4096];
        for (int len = imgin.Read(buf, 0, buf.Length);
             len > 0;
             len = imgin.Read(buf, 0, buf.Length))
          fsout.Write(buf, 0, len);
      } finally {
        // A file that failed to open leaves its own error to tell.
        if (fsout != null) fsout.Close();
      }
      return path;
    }

    public string Filename {
      get { return this.GetAttribute("filename"); }
      set { this.SetAttribute("filename",value); }
    }

    public string Base64Image {
      get { return InnerText; }
      set { InnerText = value; }
    }
  }

	public class SmtpElement : Element {
    public XmlNamespaceManager nsmgr;

    private SmtpElement(string localName, string namespaceURI, XmlDocument doc)
      : base(localName, namespaceURI, doc) {
      this.nsmgr = new XmlNamespaceManager(OwnerDocument.NameTable);
      this.nsmgr.AddNamespace("smtp", URI.SMTP);
    }

    /** Used when parsing */
    public SmtpElement(string prefix, XmlQualifiedName qname, XmlDocument doc)
      : this (qname.Name, qname.Namespace, doc) {
    }

    public SmtpElement(XmlDocument doc)
      : this ("smtp", URI.SMTP, doc) {
    }
    public string FromName {
			get { return GetAttribute("name"); }
			set { SetAttribute("name",value); }
		}
    public string FromEmail {
			get { return GetAttribute("from"); }
			set { SetAttribute("from",value); }
		}
    public string ToEmail {
			get { return GetAttribute("to"); }
			set { SetAttribute("to",value); }
		}
    public string Subject {
			get { return GetAttribute("subject"); }
			set { SetAttribute("subject",value); }
		}
    public string AlbumName {
			get { return GetAttribute("galleryname"); }
			set { SetAttribute("galleryname",value); }
		}
    public string Username {
			get { return GetAttribute("username"); }
			set { SetAttribute("username",value); }
		}
    public string Template {
			get { return GetAttribute("template"); }
			set { SetAttribute("template",value); }
		}
    public string Ticket {
			get { return GetAttribute("ticket"); }
			// A null ticket removes the attribute entirely instead of writing an empty one. The
			// short GetSmtpIQ overload relies on this.
			set { if(value == null)
              RemoveAttribute("ticket");
            else
              SetAttribute("ticket",value);
		}
		}
    public SmtpImgElement Img {
			// Returns null when there is no "img" child, or when that child is not an
			// SmtpImgElement. The setter appends rather than replaces, so a second AddImage leaves
			// two img children and the getter returns the first.
			get { return (this["img"] as SmtpImgElement); }
			set { AppendChild(value); }
		}
    public string Message {
			get { 
        XmlNode n = (this["message"]);
        return (n != null) ? n.InnerText : null;
			}
			set { 
        // The message is kept as a child element in the SMTP namespace, not as an attribute. Null
        // removes that child; otherwise the child is created once and its text replaced on later
        // sets.
        XmlNode n = (this["message"]);
        if (value == null) {
          if (n != null)
            RemoveChild(n);
        } else {
          if (n == null) {
            n = new Element("message", URI.SMTP, OwnerDocument);
            AppendChild(n);
          }
          n.InnerText = value;
        }
			}
		}
    public void AddImage(string path) {
      SmtpImgElement img = new SmtpImgElement(path, OwnerDocument);
      Img = img; 
    }
		public override string ToString() {
			return "Smtp[From: " + FromName + "<" + FromEmail
				+ ">, To: " + ToEmail
				+ ", Subject: " + Subject
				+ "]";
		}
	}

	public class SmtpQuery : Element {
		public SmtpQuery(XmlDocument doc) : base("query", URI.SMTP, doc) { }
		public SmtpQuery(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }
		public SmtpElement Smtp {
			get { return (SmtpElement)this["smtp"]; }
			set {
				// RemoveAll clears all children and attributes, so the query holds exactly one
				// smtp element after assignment.
				RemoveAll();
				AppendChild(value);
			}
		}
		public void AddImage(string path) { Smtp.AddImage(path); }
	}
	
  public class TAF {
    public readonly string albumname, toEmail, subject, message, ticket;
    public TAF(string albumname, string toEmail, string subject, string message, string ticket) {
      this.albumname = albumname;
      this.toEmail = toEmail;
      this.subject = subject;
      this.message = message;
      this.ticket = ticket;
    }
  }  

	public class SmtpIQ : IQ {
		/// <summary>
		/// Only this constructor attaches an empty SmtpQuery. The parsing constructor relies on the
		/// incoming XML to supply the query.
		/// </summary>
		public SmtpIQ(XmlDocument doc) : base(doc) { Query = new SmtpQuery(doc); }
		public SmtpIQ(string prefix, XmlQualifiedName qname, XmlDocument doc) : base (prefix, qname, doc) { }

    public static SmtpIQ GetSmtpIQ (jabber.client.JabberClient jc, string template, string to, string subject, string albumname, string ticket, string message ) {
      SmtpIQ iq = new SmtpIQ(jc.Document);
      SmtpQuery q = (SmtpQuery)iq.Query;
      iq.Type = IQType.set;
      iq.To = "smtp";
      q.Smtp = new SmtpElement(jc.Document);
      // Sender name and email come from the UsersManager entry for the local user. FromName joins
      // first and last name with one space.
      PresenceStatus ps = client.MainWindow.UsersManager[util.IO.MyUsername];
      q.Smtp.FromName = ps.FirstName + " " + ps.LastName;
      q.Smtp.FromEmail = ps.EmailAddress;
      q.Smtp.ToEmail = to;
      q.Smtp.Subject = subject;
      q.Smtp.Message = message;
      q.Smtp.Username = jc.User;
      q.Smtp.AlbumName = albumname;
      q.Smtp.Ticket = ticket;
      q.Smtp.Template = template;
      return iq;
    }

    public static SmtpIQ GetSmtpIQ (jabber.client.JabberClient jc, string template, string to, string subject, string albumname ) {
      // Passes null for both ticket and message, so the request carries neither a ticket attribute
      // nor a message child.
      return GetSmtpIQ(jc, template, to, subject, albumname, null, null );
    }

    public static SmtpIQ TellAFriendIQ(jabber.client.JabberClient jc, string to, string subject, string albumname, string ticket, string message ) {
      return GetSmtpIQ(jc, "tellafriend", to, subject, albumname, ticket, message );
    }

    public static SmtpIQ EmailReminderIQ(jabber.client.JabberClient jc, string to, string subject, string albumname ) {
      return GetSmtpIQ(jc, "remind", to, subject, albumname);
    }

    public static SmtpIQ EmailInvitationIQ(jabber.client.JabberClient jc, string to, string subject, string albumname ) {
      return GetSmtpIQ(jc, "notify", to, subject, albumname);
    }

    public void AddImage(string path) {
      ((SmtpQuery)Query).AddImage(path);
    }

    public void SetMessage(string msg) {
      // An empty message leaves any existing message child unchanged.
      if (msg.Length > 0)
        ((SmtpQuery)Query).Smtp.Message = msg;
    }
    public void SetTemplate(string template) {
      ((SmtpQuery)Query).Smtp.Template = template;
    }
  }
}
