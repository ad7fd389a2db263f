/*
 * Runs a listening socket and hands each accepted connection to its own HttpResponse, which serves
 * files under the doc root. It can also dial out to a host, announce an etag with an ACCEPT line,
 * and then serve requests over that same connection. Progress from every response funnels into
 * Response_HttpResponseProgress, which re-raises it as HttpServerProgress and, once a response is
 * done, as HttpServerComplete. When InvokeControl is set and the caller is on another thread,
 * those events are posted to the control's thread. Stop closes the listener and disposes the
 * SocketWatcher that created the sockets.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections;
using System.Text;

using bedrock;
using bedrock.io;
using bedrock.net;
using bedrock.util;

using velvetia.util;

namespace velvetia.http {
    [RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/http/HttpServer.cs,v 1.4 2003/04/09 23:35:13 devuser Exp $")]
    public class HttpServer : SocketEventListener
    {
        /////////
        // data
        
        private int mPort;
        private string mDocRoot;
        private SocketWatcher mWatcher;
        private AsyncSocket mListenSocket = null;
        private string mSid;
        /// <summary>
        /// Maps each outbound socket to the etag it must announce. An entry lives from AcceptSocket
        /// until OnConnect removes it.
        /// </summary>
        private Hashtable mPendingAccepts = new Hashtable(); 
        /// <summary>
        /// Optional target for marshalling events; when it is null, handlers run on the socket's
        /// thread.
        /// </summary>
        private ISynchronizeInvoke mInvoker = null;

        // events
        public event ProgressHandler HttpServerProgress;
        public event ProgressHandler HttpServerComplete;
        
        //////////////
        // constructor
        
        public HttpServer(int port, string docRoot, string sid) {
            // data
            mPort = port;
            mDocRoot = docRoot;
            mSid = sid;
            mWatcher = new SocketWatcher();

            // listen
            try {
                // If listening fails, the exception is logged and swallowed, and mListenSocket
                // stays null; Stop allows for that.
                mListenSocket = mWatcher.CreateListenSocket (this, new Address(mPort), 32);
                mListenSocket.RequestAccept();
            } catch (System.Net.Sockets.SocketException) {
                Debug.WriteLine("Can't listen on port " + mPort + " this shouldn't happen.");
            }
        }

        //////////////////
        // stopping the server

        public void Stop() {
            if (mListenSocket != null)
                mListenSocket.Close();
            mWatcher.Dispose();
        }
        
        ///////////////
        // overriables
        
        // SocketEventListener interface requires this.

        public override ISocketEventListener GetListener(AsyncSocket socket) {
            // Called for each accepted connection and from OnConnect for outbound ones. Every
            // connection gets a fresh HttpResponse with the same doc root and session id, and its
            // progress routed back here.
            HttpResponse r = new HttpResponse(mDocRoot, mSid);
            r.HttpResponseProgress += new HttpResponse.ResponseHandler(Response_HttpResponseProgress);
            return r;
        }

        //////////////
        // PUSH

        public void AcceptSocket(string host, int port, string etag) {

            // create an outbound request
            Address listener = new Address(host, port);
            // OnConnect may run on the socket's thread before this returns; the lock makes it
            // wait until the etag is stored.
            lock (mPendingAccepts) {
                AsyncSocket push = mWatcher.CreateConnectSocket(this, listener);
                mPendingAccepts[push] = etag;
            }
        }

        public override void OnConnect(AsyncSocket socket) {
            string etag;
            lock (mPendingAccepts) {
                // A socket with no recorded etag yields null, and the request line then carries an
                // empty etag.
                etag = (string)mPendingAccepts[socket];
                mPendingAccepts.Remove(socket);
            }

            // Example: etag abc sends "ACCEPT abc HTTP/1.1", then a User-Agent line holding
            // IO.MyUsername, then a blank line.
            string response =
                "ACCEPT " + etag + " HTTP/1.1\r\n"
                + "User-Agent: "
                + velvetia.util.IO.MyUsername
                + "\r\n\r\n";
            socket.Write(Encoding.UTF8.GetBytes(response));
            
            // After the announcement, the socket's reads go to a fresh HttpResponse, so the peer's
            // next bytes are parsed as an ordinary GET or PUT request.
            socket.Listener = GetListener(socket);
            socket.RequestRead();
        }
        
        /////////////////////////////////////
        // accessors

        public string DocRoot {
            get { return mDocRoot; }
            set { mDocRoot = value; }
        }
        public int Port {
            get { return mPort; }
            set { mPort = value; }
        }
        public ISynchronizeInvoke InvokeControl {
            get { return mInvoker; }
            set { mInvoker = value; }
        }
        
        //////////////////
        // event delegates
        
        private void Response_HttpResponseProgress(HttpResponse response) {
            // One ProgressArgs is built and passed to both events, so the completion handlers get
            // the same object as the progress handlers.
            ProgressArgs pa = response.NewProgress();
            if(HttpServerProgress != null) {
                ProgressHandler ph = HttpServerProgress;
                object[] txArray = { this, pa};
                CheckedInvoke(ph, txArray);
            }
            if (response.Done && HttpServerComplete != null) {
                ProgressHandler cd = HttpServerComplete;
                object[] txArray = { this, pa };
                CheckedInvoke(cd, txArray);
            }
        }

        // we're being accessed by another thread.  use the
        // invoker.  synchronize invoke doesn't seem to work w/
        // C# events yet, though ::sigh::

        protected void CheckedInvoke(MulticastDelegate method, object[] args) {
            try {
                // BeginInvoke queues the call and returns at once, so exceptions from handlers on
                // that path never come back here. On the direct path, DynamicInvoke wraps a
                // handler's exception, and the inner exception is rethrown.
                if(mInvoker != null && mInvoker.InvokeRequired)
                    mInvoker.BeginInvoke(method, args);
                else
                    method.DynamicInvoke(args);
            } catch (System.Reflection.TargetInvocationException tie) {
                throw tie.InnerException;
            }
        }
        
        // socketevent listeners when traffic comes in on LISTEN sockets
        
        public override bool OnAccept(AsyncSocket aSocket) {
            Debug.WriteLine("Server:OnAccept: new connection on socket " + aSocket);
            // the HttpResponse will observe the socket directly...
            return true;
        }

        public override void OnError(AsyncSocket aSocket, Exception ex) {
            // Errors on the listen socket or on outbound sockets are only logged.
            Debug.WriteLine("Server: error: " + ex);
        }

    }

}
