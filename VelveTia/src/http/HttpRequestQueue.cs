/*
 * Runs HTTP requests one at a time in the order they arrive. The request at the head of the queue
 * is the one running. When it reports Done, its progress callback removes it and starts the next
 * one. A Windows Forms timer checks every 5 seconds and aborts the running request after 30
 * seconds without any progress. Every method that touches the queue or the running request takes
 * the lock on mQueue.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using bedrock.util;
using velvetia.client;
using jabber.client;
using jabber.connection;
using jabber.protocol.iq;
using jabber.protocol.client;
using velvetia.protocol;

namespace velvetia.http
{
  /// <summary>
  /// HttpRequestQueue
  /// </summary>
  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/http/HttpRequestQueue.cs,v 1.9 2003/05/17 01:49:46 devuser Exp $")]
  public class HttpRequestQueue
  {
    private JabberClient mJabberClient;
    private HttpRequest.RequestHandler mCallback;

    private Queue mQueue;

    /// <summary>
    /// Tick is raised on the thread whose message loop created the timer, not on an I/O thread.
    /// </summary>
    private Timer mWatchdog;
    private HttpRequest mRunningRequest;
    private int mLastProgress;

    public HttpRequestQueue (JabberClient jabberClient)
    {
      mJabberClient = jabberClient;
      mQueue = new Queue ();

      mWatchdog = new Timer ();
      mWatchdog.Interval = 5000; // millis
      mWatchdog.Tick += new EventHandler (WatchdogTick);
      mWatchdog.Start ();

      mCallback = new HttpRequest.RequestHandler (ProgressCallBack);
    }

    private void AbortRequest (HttpRequest req)
    {
      // Unsubscribing first keeps the abort's Done notification from dequeuing entries and
      // starting the next request while Clear or ClearUser is rebuilding the queue.
      req.HttpRequestProgress -= mCallback;
      req.Abort ();
    }

    public void Clear ()
    {
      lock (mQueue)
	{
	  foreach (HttpRequest req  in  mQueue)
	    AbortRequest (req);

	  mRunningRequest = null;
	  mQueue.Clear ();
	}
    }

    public void Enqueue (HttpRequest req)
    {
      lock (mQueue)
	{
	  req.HttpRequestProgress += mCallback;
	  mQueue.Enqueue (req);

	  // A count of one means the queue was empty, so nothing else is running. Otherwise the
	  // request starts when the ones ahead of it finish.
	  if (mQueue.Count == 1) StartRequest (req);
	}
    }

    public void ClearUser (string username)
    {
      lock (mQueue)
	{
	  // The work is done on a copy, because a Queue can't be changed while it is being enumerated.
	  ArrayList temp = new ArrayList (mQueue);
	  int count = 0;
	  bool reStart = false;

	  // find the other HttpRequests
	  foreach (HttpRequest req  in  mQueue)
	    {
	      if (username.Equals (req.Username))
		{
		  temp.Remove (req);
		  count ++;
		  AbortRequest (req);
		  if (req == mRunningRequest)
		    {
		      mRunningRequest = null;
		      reStart = true;
		    }
		}
	    }

	  // rebuild the queue
	  if (count > 0)
	    {
	      mQueue.Clear ();
	      foreach (HttpRequest req in temp)
		mQueue.Enqueue (req);

              // The next request is started only if the running one was removed. Otherwise the
              // head keeps running untouched.
              if ( reStart  &&  mQueue.Count > 0 )
                StartRequest ((HttpRequest) mQueue.Peek ());
	      Debug.WriteLine ("HttpRequestQueue: cleared " + username + ", cleared " + count + " requests.");
	    }
	}
    }

    private void ProgressCallBack (HttpRequest req)
    {
      // Any notification, not only completion, resets the watchdog's idle time.
      mLastProgress = Environment.TickCount;
      if (req.Done)
	{
	  HttpRequest first;
	  lock (mQueue)
	    {
	      if (mQueue.Count == 0) 
		{
		  Debug.WriteLine ("progress callback on " + req.RequestPath +
				   " but queue was empty! SNH");
		  mRunningRequest = null;
		  return;
		}
	      // This removes the head, which is taken to be the request that finished, since only the
	      // head is ever started.
	      first = (HttpRequest)mQueue.Dequeue ();
	      req.HttpRequestProgress -= mCallback;

	      if (mQueue.Count > 0) StartRequest ((HttpRequest)mQueue.Peek ());
	      else mRunningRequest = null;
	    }
	}
    }

    private void AcceptCallback (object sender, IQ i, object data)
    {
    }

    private void StartRequest (HttpRequest req)
    {
      mLastProgress = Environment.TickCount;
      mRunningRequest = req;

      // send a gateway accept packet to tell the master to proceed. It goes first: a PUT's Start
      // can block until the answer comes, which through the gateway needs the master.
      if (req.Tag != null)
        {
          // The cast throws InvalidCastException if a tag of any other type is given.
          AlbumElement tag = (AlbumElement) req.Tag;
          if (tag.UseGateway)
            {
              AlbumIQ acceptIq = AlbumIQ.AcceptIQ (mJabberClient,
                                                   tag.Master,
                                                   tag.Owner,
                                                   tag.AlbumName,
                                                   req.ETag);
              mJabberClient.Tracker.BeginIQ (acceptIq, new IqCB (AcceptCallback), null);
            }
        }
      req.Start ();
    }

    private void WatchdogTick (object sender, EventArgs e)
    {
      lock (mQueue)
	{
	  if (mRunningRequest != null)
	    {
	      int dt = Environment.TickCount - mLastProgress;
	      // The limit of 30000 ms is about six ticks of the timer. Abort is called with the
	      // callback still subscribed, so its Done notification re-enters the lock on this same
	      // thread, which C# lock allows, and starts the next request.
	      if (dt > 30000)
		mRunningRequest.Abort ();
	    }
	}
    }
  }
}
