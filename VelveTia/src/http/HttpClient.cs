/*
 * Queues HTTP file downloads and uploads for the caller and passes their progress on as events.
 * Each Async call builds a GET or PUT request, hooks this client's ProgressCallBack to it and
 * hands it to an HttpRequestQueue, which runs the requests one at a time. Every progress
 * notification from a request becomes a ProgressArgs snapshot raised through HttpClientProgress,
 * and through HttpClientComplete once the request is done. When InvokeControl is set and needs
 * invoking, the events are posted to its thread instead of running on the I/O callback thread.
 */
using bedrock.util;
using velvetia.client;
using velvetia.util;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace velvetia.http
{
  /// <summary>
  /// HTTP client with a basic blocking API.
  /// </summary>
  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/http/HttpClient.cs,v 1.5 2003/03/26 19:08:39 devuser Exp $")]
  public class HttpClient
  {
    private HttpRequestQueue mQueue;

    ISynchronizeInvoke mInvoker = null;

    public HttpClient (jabber.client.JabberClient jabberClient)
    {
      mQueue = new HttpRequestQueue (jabberClient);
    }

    public void Clear ()
    {
      mQueue.Clear ();
    }

    public void ClearRequestQueueForUser (string username)
    {
      mQueue.ClearUser (username);
    }

    public void AsyncGetUrlToFile (string username, string url, string path,
                                   long offset, string etag, Object tag)
    {
      Log.Message ("getting " + url + " to " + path);

      // The empty password is not null, so the base constructor still attaches credentials built
      // from the username.
      HttpGetRequest getter = 
        new HttpGetRequest (username, "", url, path, offset, etag, tag);

      getter.HttpRequestProgress += new HttpRequest.RequestHandler (ProgressCallBack);
      // Fires once before queueing, so listeners see the transfer at zero bytes before it starts.
      // The queue subscribes only inside Enqueue, so it never sees this first notification.
      getter.NotifyObservers ();

      mQueue.Enqueue (getter);
    }

    public void AsyncPutFileToUrl (string username, string path, string url,
                                   long offset, string etag, Object tag)
    {
      Log.Message ("putting " + path + " to " + url);

      // The PUT constructor throws when the source file is missing or the offset is at or past its
      // end. Catching here means nothing is enqueued and no event is raised for that upload.
      try 
        {
          HttpPutRequest putter = 
            new HttpPutRequest (username, "", url, path, offset, etag, tag);
          
          putter.HttpRequestProgress += new HttpRequest.RequestHandler (ProgressCallBack);
          putter.NotifyObservers ();

          mQueue.Enqueue (putter);
        }
      catch (Exception e)
        {
          System.Diagnostics.Debug.WriteLine ("PUT got exception" + e);
        }
    }

    public event velvetia.util.ProgressHandler HttpClientProgress;
    public event velvetia.util.ProgressHandler HttpClientComplete;

    public ISynchronizeInvoke InvokeControl {
      get {
	return mInvoker;
      }
      set {
	mInvoker = value;
      }
    }
    
    private void ProgressCallBack (HttpRequest rs)
    {
      ProgressArgs progressargs = rs.NewProgress ();
      
      if (HttpClientProgress != null)
	{
	  CheckedInvoke (HttpClientProgress, new object [] {this, progressargs});
	}
      
      // An aborted request also has Done set, so HttpClientComplete fires for failures too; the
      // args carry the aborted flag.
      if (rs.Done)
	{
	  if (HttpClientComplete != null)
	    {
	      CheckedInvoke (HttpClientComplete, new object [] {this, progressargs});
	    }
	}
    }

    /// <summary>
    /// BeginInvoke returns at once and runs the handlers later on the invoker's thread.
    /// DynamicInvoke runs them now on the calling thread and wraps their exceptions, so the inner
    /// exception is rethrown to the caller.
    /// </summary>
    protected void CheckedInvoke (MulticastDelegate method, object [] args)
    {
      try {
	if (mInvoker != null && mInvoker.InvokeRequired)
	  {
	    mInvoker.BeginInvoke (method, args);
	  }
	else
	  {
	    method.DynamicInvoke (args);
	  }
      } catch (TargetInvocationException e) {
	throw e.InnerException;
      }
    }

  }
}
