/*
 * Uploads a local file, or its tail from a given offset, as the body of an HTTP PUT. The
 * constructor opens the file, seeks to the offset and sets the body length and any Content-Range
 * before anything is sent. After Start, the request stream is fetched asynchronously and
 * BeginWrite and GotWrite alternate, one buffer at a time, until ContentCompleted reaches
 * ContentLength. The final GotWrite then waits for the server's answer and closes everything.
 */
using bedrock.util;
using velvetia.client;
using velvetia.util;
using System;
using System.Net;
using System.IO;

namespace velvetia.http
{
  /// <summary>
  /// HttpPutRequest
  /// </summary>
  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/http/HttpPutRequest.cs,v 1.5 2003/05/17 01:48:18 devuser Exp $")]
  public class HttpPutRequest : HttpRequest 
  {
    AsyncCallback mGotWriteCallback;
    private BinaryReader mFileReader;
    /// <summary>
    /// Holds the size of the chunk in flight, because ContentCompleted only grows once GotWrite
    /// confirms the write.
    /// </summary>
    private int mLastBytesRead;

    public HttpPutRequest (string username, string password, string url, string path, long offset, string etag, Object tag)
      :base (username, password, url, path, etag, tag)
    {
      IsInbound = false;

      Request.Method = "PUT";

      // Observers can't have subscribed yet, so a failure here reaches the caller only as the
      // exception.
      try 
	{ 
	  FileStream = new AtomicFileStream (path); 
	}
      catch (FileNotFoundException) 
	{
	  Done = true;
	  Aborted = true;
	  throw new InvalidOperationException ("PUT file source missing: " + path);
	}

      long length = FileStream.Length;
      if (offset > 0)
	{
	  // The check makes a byte available past the offset: with a 1000-byte file, offset 999 sends
	  // one byte, while offset 1000 throws.
	  if (offset >= length)
	    {
	      FileStream.Close ();
	      Done = true;
	      Aborted = true;
	      throw new InvalidOperationException ("Master asked for data beyond end of file: offset=" + offset + " n=" + length);
	    }
	  FileStream.Seek (offset, SeekOrigin.Begin);
	  // For offset 100 of a 1000-byte file, this gives "bytes 100-999/1000", and ContentLength is
	  // 900.
	  Request.Headers ["Content-Range"] = "bytes " + offset + "-" + (length-1) + "/" + length;
	  // The request's ContentLength must be set because the base turns off chunked sending.
	  ContentLength = Request.ContentLength = length - offset;
          IsPartial = true;
	}
      else
        {
	  ContentLength = Request.ContentLength = length;
          IsPartial = false;
        }

      mFileReader = new BinaryReader (FileStream);
      // For an extension that isn't in the table, ContentType is null.
      ContentType = HttpHeader.GetContentTypeFor (Path.GetExtension (path));
      mGotWriteCallback = new AsyncCallback(GotWrite);
    }

    public override void Start ()
    {
      base.Start();
      Request.BeginGetRequestStream (new AsyncCallback (GotRequestStream), this);
    }
  
    public void GotRequestStream (IAsyncResult ar)
    {
      try
	{
          ResponseStream = Request.EndGetRequestStream (ar);
          BeginWrite ();
        }
      catch (WebException we)
        {
          Console.WriteLine ("PutRequest got error from server: " + we.Message);
          ErrorMessage = we.Message;
          Done = true;
          Aborted = true;
          NotifyObservers ();
        }
    }

    public void BeginWrite ()
    {
      if (mFileReader == null) 
        { System.Diagnostics.Debug.WriteLine ("Put request failed... no file open."); return; }

      // This reads from the current file position, which the constructor may have set to the
      // offset.
      mLastBytesRead = mFileReader.Read (Buffer, 0, HttpRequest.BUFFER_SIZE);

      // An empty file still gets its empty write, whose callback asks for the response.
      if (mLastBytesRead > 0 || ContentCompleted >= ContentLength)
        ResponseStream.BeginWrite (Buffer, 0, mLastBytesRead, mGotWriteCallback, this);
      else
        { System.Diagnostics.Debug.WriteLine ("holy crap, i read and got " + mLastBytesRead); return; }
    }

    public void GotWrite (IAsyncResult ar)
    {
      try
	{
	  ResponseStream.EndWrite (ar);
	}
      catch (Exception e)
	{
          Console.WriteLine ("PutRequest got error from server: " + e.Message);
          try
            {
              // The inner try makes sure one failed close doesn't skip the others or the Done and
              // Aborted notification.
              if (e is WebException && ((WebException)e).Response != null)
		((WebException)e).Response.Close ();
	      ResponseStream.Close ();
              FileStream.Close ();
              mFileReader.Close ();
            }
          catch {}
          ErrorMessage = e.Message;
          Done = true;
          Aborted = true;
          NotifyObservers ();
          return;
        }
      
      // Progress counts the bytes the stream has accepted, not the bytes the server has
      // acknowledged.
      ContentCompleted += mLastBytesRead;
      
      NotifyObservers ();
      
      // For example, 2000 bytes with a 1500-byte buffer take two writes, of 1500 and 500 bytes.
      if (ContentCompleted < ContentLength)
	{
	  BeginWrite ();
	  return;
	}
      // Blocks the callback thread until the server answers, after the whole body has been
      // written. An error answer or a time-out ends the transfer as aborted.
      try
	{
	  Response = (HttpWebResponse)Request.GetResponse ();
	  Response.Close ();
	}
      catch (WebException we)
	{
	  Console.WriteLine ("PutRequest got error from server: " + we.Message);
	  if (we.Response != null)
	    we.Response.Close ();
	  ErrorMessage = we.Message;
	  Aborted = true;
	}
      // Even after an error answer, the request stream, the file and the reader are closed before
      // Done is reported.
      ResponseStream.Flush ();
      ResponseStream.Close ();
      FileStream.Close ();
      mFileReader.Close ();
      Done = true;
      NotifyObservers ();
    }
    
    /// <summary>
    /// Besides the base teardown, this closes the reader too; it wraps the FileStream that the base
    /// also closes.
    /// </summary>
    public override void Abort ()
    {
      base.Abort ();
      if (mFileReader != null)
	{
	  mFileReader.Close ();
	}
    }
  }
}
