/*
 * Holds the state shared by one GET or PUT transfer: the configured HttpWebRequest, the streams,
 * the byte counts and the status flags. The constructor prepares the request without sending it.
 * Subclasses send it in Start and drive their asynchronous read or write loops, updating
 * ContentCompleted and calling NotifyObservers after each step. Done marks the end of every
 * transfer, whether it succeeded or failed, and Aborted marks failure. Observers read the state
 * through NewProgress.
 */
using System;
using System.IO;
using System.Net;
using bedrock.util;
using velvetia.client;
using velvetia.util;

namespace velvetia.http
{
  /// <summary>
  /// http get or put request in process
  /// </summary>

  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/http/HttpRequest.cs,v 1.4 2003/05/17 01:49:31 devuser Exp $")]

  public abstract class HttpRequest 
  {
    #region members

    /// <summary>
    /// Every read or write moves at most this many bytes through the one shared buffer.
    /// </summary>
    public const int BUFFER_SIZE = 1500;

    byte[] mBuffer;

    string mUsername;

    HttpWebRequest mRequest;
    HttpWebResponse mResponse;

    /// <summary>
    /// For a GET this is the local file being written; for a PUT it is the file being read.
    /// </summary>
    Stream mFileStream;
    /// <summary>
    /// For a GET this holds the response body stream; for a PUT it holds the request stream being
    /// written to.
    /// </summary>
    Stream mResponseStream;

    long mContentLength;    
    long mContentCompleted; 
    string mContentType;

    string mPath; // local file path
    string mName; // server file name

    DateTime mStartTime;

    bool mDone;
    bool mAborted;
    bool mIsInbound;
    bool mIsPartial;

    string mETag;

    object mTag;

    string mErrorMessage;

    #endregion

    #region delegates
    /// <summary>
    /// delegate for HttpRequest observer
    /// </summary>
    public delegate void RequestHandler (HttpRequest state);

    /// <summary>
    /// HttpRequestProgress
    /// </summary>
    public event RequestHandler HttpRequestProgress;
    #endregion

    #region constructor

    public HttpRequest (string username, string password, string url, string path, string etag, object tag)
    {
      mBuffer = new byte [BUFFER_SIZE];
      // The Uri constructor throws on a malformed url, before any of the state below is set.
      mRequest = (HttpWebRequest)WebRequest.Create (new Uri (url));
      // This is in milliseconds. It governs synchronous calls such as the PUT's GetResponse; the
      // asynchronous Begin calls don't use it, and the queue's watchdog covers stalls there.
      mRequest.Timeout = 30000;

      mUsername = username;

      // A null password means no credentials are attached. An empty string still gets a
      // credential.
      if (null != password)
	Request.Credentials = new NetworkCredential (username, password);

      mRequest.KeepAlive = false;
      mRequest.Referer = "putsidhere";
      mRequest.ProtocolVersion = HttpVersion.Version11;
      mRequest.SendChunked = false;
      mRequest.UserAgent = IO.MyUsername;

      // The value is sent wrapped in double quotes, while the ETag property keeps it unquoted.
      if (null != etag)
        mRequest.Headers ["ETag"] = "\"" + etag + "\"";
      mETag = etag;

      // Start resets this, so the time a request waits in the queue is not counted.
      mStartTime = DateTime.Now;

      mPath = path;
      mName = Path.GetFileName (path);

      mResponseStream = null;
      mResponse = null;

      mContentLength    = 0;
      mContentCompleted = 0;

      mDone = false;
      mAborted = false;
      mIsPartial = false;

      mTag = tag;
    }
    #endregion

    #region member functions

    public virtual void Start () {StartTime = System.DateTime.Now;}
    
    /// <summary>
    /// Closes whatever has been opened so far, in any state, then reports Done and Aborted.
    /// Observers still subscribed, including the queue, see that final notification.
    /// </summary>
    public virtual void Abort ()
    {
      Request.Abort ();
      if (Response != null) Response.Close ();
      if (ResponseStream != null) ResponseStream.Close ();
      if (FileStream != null) FileStream.Close ();
      Done = true;
      Aborted = true;
      NotifyObservers ();
    }

    /// <summary>
    /// Handlers run synchronously on the calling thread, which is usually an asynchronous I/O
    /// callback thread.
    /// </summary>
    public void NotifyObservers ()
    {
      if (HttpRequestProgress != null)
	HttpRequestProgress (this);
    }

    #endregion

    #region accessors
    public string ETag {
      get {
	return mETag;
      }
      set {
	mETag = value;
      }
    }
    
    public object Tag {
      get {
	return mTag;
      }
      set {
	mTag = value;
      }
    }
    
    public bool IsPartial {
      get {
	return mIsPartial;
      }
      set {
	mIsPartial = value;
      }
    }
    
    public bool IsInbound {
      get {
	return mIsInbound;
      }
      set {
	mIsInbound = value;
      }
    }
    
    public long ContentCompleted {
      get {
	return mContentCompleted;
      }
      set {
	mContentCompleted = value;
      }
    }
    
    public long ContentLength {
      get {
	return mContentLength;
      }
      set {
	mContentLength = value;
      }
    }
    
    public string Name {
      get {
	return mName;
      }
    }
    
    public string Username {
      get {
	return mUsername;
      }
    }
    
    public string RequestPath {
      get {
	return mPath;
      }
    }
    
    public System.DateTime StartTime {
      get {
	return mStartTime;
      }
      set {
	mStartTime = value;
      }
    }
    
    public bool Done {
      get {
	return mDone;
      }
      set {
	mDone = value;
      }
    }
    
    public bool Aborted {
      get {
	return mAborted;
      }
      set {
	mAborted = value;
      }
    }
    
    public string ErrorMessage {
      get {
	return mErrorMessage;
      }
      set {
	mErrorMessage = value;
      }
    }
    
    public string ContentType {
      get {
	return mContentType;
      }
      set {
	mContentType = value;
      }
    }
    
    protected HttpWebRequest Request {
      get {
	return mRequest;
      }
    }
    
    protected HttpWebResponse Response {
      get {
	return mResponse;
      }
      set {
	mResponse = value;
      }
    }
    
    protected byte [] Buffer {
      get {
	return mBuffer;
      }
    }

    protected Stream ResponseStream {
      get {
	return mResponseStream;
      }
      set {
	mResponseStream = value;
      }
    }

    protected Stream FileStream {
      get {
	return mFileStream;
      }
      set {
	mFileStream = value;
      }
    }
    #endregion

    #region functions

    /// <summary>
    /// Copies the current values into a new ProgressArgs, so later progress does not change an
    /// earlier snapshot.
    /// </summary>
    public ProgressArgs NewProgress ()
    {
      return new ProgressArgs (this.RequestPath, 
                               this.Name, 
			       this.Username, 
			       this.ContentCompleted,
			       this.ContentLength, 
			       this.StartTime, 
			       this.IsInbound,
			       this.Aborted,
			       false,
			       this);
    }

    public override string ToString ()
    {
      return "HttpRequest[" + Request.Method + " " + Name + "]";
    }

#endregion
  }
}
