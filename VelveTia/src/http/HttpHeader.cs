/*
 * Parses the text of an incoming HTTP request header into a verb, a resource and a table of header
 * fields, and maps file extensions to MIME types. The constructor walks the string once: the
 * request line first, then each field line up to the blank line. Field names are stored
 * upper-cased, so every lookup through Get is case-insensitive. The range properties and
 * ContentLength read their values back out of that table.
 */
using System;
using System.Collections;
using bedrock.util;
using velvetia.util;

namespace velvetia.http
{
  /// <summary>
  /// HTTP header
  /// </summary>
  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/http/HttpHeader.cs,v 1.2 2003/03/27 01:28:35 devuser Exp $")]
  public class HttpHeader 
  {
    public const string CRLF = "\r\n";

    public enum RequestType
    {
      BAD = -1,
      GET = 0,
      PUT = 1,
      OPTIONS = 2,
      PROPFIND = 3
    }

    RequestType mRequestType;

    int mHeaderLength;
    long mContentLength;
    string mResource;
    /// <summary>
    /// Keys are the upper-cased field names, plus the pseudo-fields REQUESTTYPE and PROTOCOL that
    /// come from the request line.
    /// </summary>
    Hashtable mAttribute;

    #region static stuff

    /// <summary>
    /// Keys are upper-cased extensions that include the dot, matching what GetContentTypeFor builds
    /// from Path.GetExtension.
    /// </summary>
    static Hashtable TypeForExt; 
    static HttpHeader ()
    {
      TypeForExt = new Hashtable ();
      TypeForExt.Add (".TXT", "text/plain");
      TypeForExt.Add (".CSS", "text/css");
      TypeForExt.Add (".HTML", "text/html");
      TypeForExt.Add (".HTM", "text/html");
      TypeForExt.Add (".XML", "text/xml");
      TypeForExt.Add (".GIF", "image/gif");
      TypeForExt.Add (".JPEG", "image/jpeg");
      TypeForExt.Add (".JPG", "image/jpeg");
      TypeForExt.Add (".PNG", "Image/png");
      TypeForExt.Add (".TIF", "image/tiff");
      TypeForExt.Add (".TIFF", "image/tiff");
      TypeForExt.Add (".PDF", "application/pdf");
      TypeForExt.Add (".AI", "application/postscript");
      TypeForExt.Add (".EPS", "application/postscript");
      TypeForExt.Add (".PS", "application/postscript");
      TypeForExt.Add (".RTF", "application/rtf");
      TypeForExt.Add (".AU", "audio/basic");
      TypeForExt.Add (".SND", "audio/basic");
      TypeForExt.Add (".AIF", "audio/x-aiff");
      TypeForExt.Add (".AIFF", "audio/x-aiff");
      TypeForExt.Add (".MP3", "audio/mpeg");
      TypeForExt.Add (".MOV", "video/quicktime");
      TypeForExt.Add (".QT", "video/quicktime");
      TypeForExt.Add (".MPEG", "video/mpeg");
      TypeForExt.Add (".MPG", "video/mpeg");
      TypeForExt.Add (".MPE", "video/mpeg");
      TypeForExt.Add (".AVI", "video/x-msvideo");
    }

    #endregion
    public HttpHeader (string header)
    {
      int s=0;
      int e;
      // If no blank line is found, headerEnd is -1 and Length becomes 3; the field loop below then
      // never runs.
      int headerEnd = header.IndexOf ("\r\n\r\n", 0);
      mHeaderLength = headerEnd + 4;
      mContentLength = 0;
      mResource = "";
      mRequestType = HttpHeader.RequestType.BAD;
      mAttribute = new Hashtable ();

      e = header.IndexOf (" ", s);
      if (e == -1) return;
      string requestStr = header.Substring (s, e-s);
      mAttribute.Add ("REQUESTTYPE", requestStr);
      try
	{
	  // Matching ignores case, so "get" gives GET. A verb that isn't in the enum, such as POST,
	  // makes Parse throw and falls back to BAD, but REQUESTTYPE still keeps the raw text.
	  mRequestType = (HttpHeader.RequestType) Enum.Parse (mRequestType.GetType (), requestStr, true);
	}
      catch
	{
	  mRequestType = HttpHeader.RequestType.BAD;
	}

      s = e + 1;

      s = header.IndexOf (" ", e) + 1;
      e = header.IndexOf (" ", s);
      // The resource is the text between the first and second spaces, passed through IO.UrlDecode.
      Resource = IO.UrlDecode (header.Substring (s, e-s));

      s = e + 1;
      e = header.IndexOf (HttpHeader.CRLF, s);
      mAttribute.Add ("PROTOCOL", header.Substring (s, e-s));
      s = e + 2;

      // Each pass reads one "Name: value" line. s ends on the character after a CRLF, and the loop
      // stops when s reaches the blank line at headerEnd.
      while (s < headerEnd)
	{
	  e = header.IndexOf (":", s);
	  string a = header.Substring (s, e-s).ToUpper ();
	  s = e + 1;
	  e = header.IndexOf (HttpHeader.CRLF, s);
	  // The space after the colon is optional.
	  string v = header.Substring (s, e-s).Trim ();
	  string combined = (string)mAttribute [a];

          // Repeated fields are joined with a comma: "Accept: a" followed by "Accept: b" stores
          // "a, b" under ACCEPT.
          if (null == combined)
	    combined = v;
	  else
	    combined += ", " + v;
          
	  mAttribute [a] = combined;
	  s = e + 2;
	}

      // Int32.Parse throws on a value that isn't numeric. It caps the header's length at the range
      // of int, although the property is a long.
      if (Get ("CONTENT-LENGTH") != null)
	ContentLength = Int32.Parse (Get ("CONTENT-LENGTH"));
    }

    public string RequestTypeAsString ()
    {
      return Get ("REQUESTTYPE");
    }

    public string UserAgent {
      get {
	return Get ("User-Agent");
      }
    }

    /// <summary>
    /// Assumes the form "bytes=start-end". For example, "bytes=500-999" becomes "500-999", then
    /// "500", and returns 500. It returns 0 when the field is absent.
    /// </summary>
    public int RangeStart {
      get 
	{
          string range = Get ("range");
          if (range == null) return 0;
          string trimmedRange = range.Substring ("bytes=".Length);
          string splitRange = trimmedRange.Substring (0, trimmedRange.IndexOf ("-"));
          return Int32.Parse (splitRange);
	}
    }

    /// <summary>
    /// Same as RangeStart, but for the "bytes start-end/total" form: "bytes 500-999/1000" returns
    /// 500.
    /// </summary>
    public int ContentRangeStart {
      get 
	{
          string range = Get ("content-range");
          if (range == null) return 0;
          string trimmedRange = range.Substring ("bytes " .Length);
          string splitRange = trimmedRange.Substring (0, trimmedRange.IndexOf ("-"));
          return Int32.Parse (splitRange);
	}
    }

    public string Get (string key)
    {
      return (string)mAttribute [key.ToUpper ()];
    }

    /// <summary>
    /// Returns null for an extension that isn't in the table, or for an empty one.
    /// </summary>
    public static string GetContentTypeFor (string ext)
    {
      return (string) TypeForExt [ext.ToUpper ()];
    }

    /// <summary>
    /// The request line ends with "\n" and each field line with CRLF. The order of the fields
    /// follows the Hashtable, not the header.
    /// </summary>
    public override string ToString ()
    {
      string status = RequestTypeAsString() + " " + Resource + "\n";
      IDictionaryEnumerator i = mAttribute.GetEnumerator ();
      while (i.MoveNext ()) 
	status += "" + i.Key + ": " + i.Value + CRLF;
            
      return status;
    }

    /// <summary>
    /// Length and HeaderLength read and write the same field: the header's byte count including the
    /// final blank line.
    /// </summary>
    public int Length
    {
      get
        {
          return mHeaderLength;
        }
      set 
	{
	  mHeaderLength = value;
	}
    }

    public long ContentLength
    {
      get
        {
          return mContentLength;
        }
      set 
	{
	  mContentLength = value;
	}
    }

    public int HeaderLength
    {
      get
        {
          return mHeaderLength;
        }
      set 
	{
	  mHeaderLength = value;
	}
    }

    public RequestType Verb
    {
      get
        {
          return mRequestType;
        }
      set 
	{
	  mRequestType = value;
	}
    }

    public string Resource
    {
      get
        {
          return mResource;
        }
      set 
	{
	  mResource = value;
	}
    }

  }
}
