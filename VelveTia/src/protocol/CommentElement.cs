/*
 * Defines the comment element in the velvetia:comment namespace; its text lives in one body child,
 * which the Body property reads and creates on demand.
 */
using System.Xml;

using jabber.protocol;

using bedrock.util;

namespace velvetia.protocol {
    [RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/protocol/CommentElement.cs,v 1.2 2003/03/22 06:42:37 devuser Exp $")]
    public class CommentElement : Element {

        XmlNamespaceManager nsmgr;
        
        ///////////////
        // constructor

        public CommentElement(XmlDocument doc)
            : base("comment", "velvetia:comment", doc)
        {
            nsmgr = new XmlNamespaceManager(OwnerDocument.NameTable);
            nsmgr.AddNamespace("comment","velvetia:comment");
        }

        public CommentElement(string prefix, XmlQualifiedName qname, XmlDocument doc)
            : base(prefix, qname, doc)
        {
            nsmgr = new XmlNamespaceManager(OwnerDocument.NameTable);
            nsmgr.AddNamespace("comment","velvetia:comment");
        }

        public CommentElement(string body, XmlDocument doc)
            : this(doc)
        {
            this.Body = body;
        }

        /// <summary>
        /// Creates its own XmlDocument as the owner.
        /// </summary>
        public CommentElement() : this(new XmlDocument())
        {
            // nothing here.
        }

        XmlNode BodyNode {
            // First child that the indexer finds under the name body, or null when there is none.
            get { return this["body"]; }
        }
        
        public string Body {
            get {
                XmlNode bn = BodyNode;
                // A comment without a body child reads as null, not as an empty string.
                return (bn == null) ? null : bn.InnerText;
            }
            set {
                XmlNode bn = BodyNode;
                // The body child is created only if missing, so later sets overwrite its text
                // instead of adding more children.
                if (bn==null) {
                    bn = new Element("body", "velvetia:comment", OwnerDocument);
                    this.AppendChild(bn);
                }
                bn.InnerText = value;
            }
        }
    }
}
