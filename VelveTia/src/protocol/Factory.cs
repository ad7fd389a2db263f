/*
 * Lists which element class is built for each local name and namespace of the velvetia protocols,
 * and hands this table to the jabber library through IPacketTypes.Types.
 */
using jabber;
using jabber.protocol;
using jabber.protocol.iq;
using jabber.protocol.client;

using bedrock.util;

namespace velvetia.protocol {
    [RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/protocol/Factory.cs,v 1.4 2003/04/30 02:30:42 devuser Exp $")]
    public class Factory : IPacketTypes
    {
        /// <summary>
        /// One static array shared by every Factory instance. Entries match on name and namespace
        /// together, so query maps to AlbumQuery in velvetia:gallery and to IPRosterQuery in
        /// velvetia:roster.
        /// </summary>
        private static QnameType[] s_qnt = new QnameType[] {

            new QnameType("query", "velvetia:gallery", typeof(AlbumQuery)),
            new QnameType("query", "velvetia:roster", typeof(IPRosterQuery)),
            new QnameType("item", "velvetia:roster", typeof(IPRosterElement)),
            new QnameType("gallery", "velvetia:gallery", typeof(AlbumElement)),
            new QnameType("user", "velvetia:gallery", typeof(UserElement)),
            new QnameType("delta", "velvetia:files", typeof(DeltaElement)),
            new QnameType("comment", "velvetia:comment", typeof(CommentElement)),
            new QnameType("files", "velvetia:files", typeof(FilesElement)),
            new QnameType("file", "velvetia:files", typeof(FileElement)),
    };
        QnameType[] IPacketTypes.Types
        {
            get
            {
                return s_qnt;
            }
        }
    }
}
