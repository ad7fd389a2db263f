using bedrock.util;
using velvetia.client;
using velvetia.util;
using System;
using System.Net;
using System.IO;

namespace velvetia.http
{
  /// <summary>
  /// HttpGetRequest
  /// </summary>
  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/http/HttpGetRequest.cs,v 1.4 2003/05/17 01:48:28 devuser Exp $")]
  public class HttpGetRequest : HttpRequest 
  {
    AsyncCallback mGotReadCallback;
    private long mOffset;

    public HttpGetRequest (string username, string password, string url, string path, long offset, string etag, Object tag)
      :base (username, password, url, path, etag, tag)
    {
      mOffset = offset;

      // A positive offset asks the server for the rest of the file from that byte. The cast to int
      // means offsets above Int32.MaxValue do not fit.
      if (offset > 0)
        {
          Request.AddRange ((int)offset);
          IsPartial = true;
        }
      else IsPartial = false;
      
      mGotReadCallback = new AsyncCallback (GotRead);
    }

    public override void Start ()
    {
      base.Start();
      // The response arrives on a thread-pool thread in GotResponse.
      IAsyncResult result = Request.BeginGetResponse (new AsyncCallback (GotResponse), (System.Object)this);
    }

    public void GotResponse (IAsyncResult ar)
    {
      try
        {
	  Response = (HttpWebResponse)Request.EndGetResponse (ar);
        }
      
      catch (System.Net.WebException we) // server error like 404
        {
          Console.WriteLine ("GetRequest got error from server: " + we.Message);
          try
            {
              // Some WebExceptions, such as a timeout, have no response. The empty catch covers
              // that case.
              we.Response.Close ();
            }
          catch {}
          ErrorMessage = we.Message;
          Done = true;
          Aborted = true;
          NotifyObservers ();
          return;
        }

      // ContentLength is -1 when the server sends no Content-Length header, for example on chunked
      // responses.
      ResponseStream = Response.GetResponseStream ();
      ContentLength = Response.ContentLength;
      ContentType = Response.ContentType;
      // The file is opened at mOffset, so resumed data goes after the bytes already on disk.
      FileStream = new AtomicFileStream (RequestPath, mOffset);
      IsInbound = true;

      BeginRead ();
    }
  
    public void BeginRead ()
    {
      ResponseStream.BeginRead (Buffer, 0, HttpRequest.BUFFER_SIZE, mGotReadCallback, this);
    }
      
    public void GotRead (IAsyncResult ar)
    {
      // Zero bytes read means the server closed the stream. It falls through to the completion
      // code even when fewer bytes than ContentLength arrived, and so does a dropped connection,
      // as aborted.
      int bytesRead = 0;
      try
	{
	  bytesRead = ResponseStream.EndRead (ar);
	}
      catch (Exception e)
	{
	  Console.WriteLine ("GetRequest lost the connection: " + e.Message);
	  ErrorMessage = e.Message;
	  Aborted = true;
	}
      if (bytesRead > 0)
        {
	  // Observers are notified before ContentCompleted is updated, so each report lags one buffer
	  // behind.
	  NotifyObservers ();
          FileStream.Write (Buffer, 0, bytesRead);
	  ContentCompleted += bytesRead;

          // some http servers (apache 2.0) terminate chunked transmissions
	  // without sending the CRLF. Therefore we can't trust ContentLength
	  // for chunked responses (content-length of -1)
	  if ((ContentLength == -1) || (ContentCompleted < ContentLength))
	    {
	      BeginRead ();
	      return;
	    }
        }
      FileStream.Close ();
      ResponseStream.Close ();
      Response.Close ();
      Done = true;
      NotifyObservers ();
    }
  }

}
