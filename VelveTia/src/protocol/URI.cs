/*
 * Namespace strings for the program's custom XML elements. Element classes pass them to their base
 * constructors, so built and parsed elements share one namespace.
 */
namespace velvetia.protocol {
  using bedrock.util;

  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/protocol/URI.cs,v 1.5 2003/04/30 02:30:42 devuser Exp $")]
  public class URI {
    public const string ALBUM = "velvetia:gallery";
    public const string ROSTER = "velvetia:roster";
    public const string FILES = "velvetia:files";
    public const string COMMENT = "velvetia:comment";
    public const string SMTP = "synevan:smtp";
  }
}
