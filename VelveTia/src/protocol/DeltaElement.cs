/*
 * Defines the delta element in velvetia:files, which holds a have list and a need list of file
 * elements. The parameterless constructor adds empty have and need children. AddHave and AddNeed
 * copy a FileElement into this document under the matching child. Need and Have list those file
 * children through XPath queries that use the files prefix bound in each constructor.
 */
using System.Xml;

using jabber.protocol;

using bedrock.util;

namespace velvetia.protocol {
    [RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/protocol/DeltaElement.cs,v 1.1.1.1 2003/02/27 03:52:54 devuser Exp $")]
    public class DeltaElement : Element {

        XmlNamespaceManager nsmgr;
        
        ///////////////
        // constructor

        public DeltaElement(XmlDocument doc)
            : base("delta", "velvetia:files", doc)
        {
            // The XPath queries below depend on the files prefix bound here.
            nsmgr = new XmlNamespaceManager(OwnerDocument.NameTable);
            nsmgr.AddNamespace("files", "velvetia:files");
        }

        public DeltaElement(string prefix, XmlQualifiedName qname, XmlDocument doc)
            : base(prefix, qname, doc)
        {
            nsmgr = new XmlNamespaceManager(OwnerDocument.NameTable);
            nsmgr.AddNamespace("files", "velvetia:files");
        }

        public DeltaElement() : this(new XmlDocument())
        {
            // add canned subelements
            this.AppendChild(new Element("have", "velvetia:files", this.OwnerDocument));
            // Only this constructor creates the have and need children; with the other
            // constructors, HaveNode and NeedNode stay null until such children exist.
            this.AppendChild(new Element("need", "velvetia:files", this.OwnerDocument));
        }

        ////////////
        // accessors
        
        public void AddNeed(FileElement fe) {
            // ImportNode makes a deep copy owned by this document, so the caller's element stays
            // where it was. This call needs an existing need child.
            NeedNode.AppendChild(
                this.OwnerDocument.ImportNode(fe, true));
        }

        public void AddHave(FileElement fe) {
            HaveNode.AppendChild(
                this.OwnerDocument.ImportNode(fe, true));
        }

        public XmlNode NeedNode {
            get {
                // First need child of this element, or null.
                return SelectSingleNode("files:need", nsmgr);
            }
        }

        public XmlNode HaveNode {
            get {
                return SelectSingleNode("files:have", nsmgr);
            }
        }

        public XmlNodeList Need {
            get {
                // File elements directly under need, in document order.
                return SelectNodes("files:need/files:file", nsmgr);
            }
        }

        public XmlNodeList Have {
            get {
                return SelectNodes("files:have/files:file", nsmgr);
            }
        }
    }
}
