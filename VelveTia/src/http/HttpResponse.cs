/*
 * Serves one HTTP connection from a document root. The first read parses the request header and
 * sends a GET reply, a PUT reply or an error page. Later reads append PUT body bytes to the target
 * file. Each completed write pulls the next GET chunk of BufSize bytes until ContentLength is
 * reached. The socket layer drives OnRead, OnWrite, OnClose and OnError, and flags tell the first
 * read and first write apart from later ones. Every change in progress raises
 * HttpResponseProgress, and the socket is closed here once the reply has been written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

using bedrock.util;
using bedrock.net;

using velvetia.util;

namespace velvetia.http {
    [RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/http/HttpResponse.cs,v 1.3 2003/05/17 01:50:38 devuser Exp $")]
    public class HttpResponse : SocketEventListener {
        public const string CRLF = "\r\n";
        /// <summary>
        /// Size of each chunk read from a GET file and written to the socket, and the length of
        /// mReadBuffer.
        /// </summary>
        public const int BufSize = 1500;

        public delegate void ResponseHandler(HttpResponse state);
        /// <summary>
        /// Raised after each counted GET chunk, each PUT body chunk and on error, on whatever
        /// thread delivers that socket callback.
        /// </summary>
        public event ResponseHandler HttpResponseProgress;

        //////////
        // fields

        private string mSid; // session id for authentication
        
        // state
        private bool mGotFirstRead;
        /// <summary>
        /// Set on the first OnWrite completion, which is always a reply header in this class, so
        /// header bytes are never added to ContentCompleted.
        /// </summary>
        private bool mDidFirstWrite;
        private bool mDone;
        /// <summary>
        /// Set only by OnError.
        /// </summary>
        private bool mAborted;

        // request path and filename
        private string mPath;
        /// <summary>
        /// File-name part of mPath.
        /// </summary>
        private string mName;
        private string mUserAgent;
        /// <summary>
        /// Raw request target taken from the header, either a NAT probe or a path under the doc
        /// root.
        /// </summary>
        private string mResource;

        // content length and user-reported progress
        private long mContentLength;
        private long mContentCompleted;
        
        private bool mIsInbound; // true for PUT, false for GET
        
        /// <summary>
        /// Prefix put in front of every resource path, and the boundary that IsUnderDocRoot checks
        /// against.
        /// </summary>
        private string mDocRoot;
        private DateTime mStartTime;
        
        /// <summary>
        /// Set true when the request header is parsed and false in OnClose. Writes are skipped once
        /// it is false, and a GET stops at its next write completion.
        /// </summary>
        private bool mSocketIsOpen;

        // for PUT
        private bool mPutFileExists;
        /// <summary>
        /// Non-null only while a PUT body is still expected; OnRead uses this to route later reads
        /// into the file.
        /// </summary>
        private Stream mPutFileStream;

        // for GET
        private Stream mGetFileStream;
        /// <summary>
        /// Holds one chunk of the GET file between a read and the socket write that sends it.
        /// </summary>
        private byte[] mReadBuffer;
        
        /////////////
        // accessors
        
        public string Name { get { return mName; } }
        public string ResponsePath { get { return mPath; } }
        public string UserAgent { get { return mUserAgent; } }
        public string Resource { get { return mResource; } }

        public bool IsInbound {
            get { return mIsInbound; }
            set { mIsInbound = value; }
        }

        
        //
        // count of completed bytes.
        //
        // for PUTs, this is the number of bytes handed off to OS.
        //
        // for GETs, this is the number of bytes written to the read
        // callback.
        //
        // not a reliable measure of what actually made it through.

        public long ContentCompleted {
            get { return mContentCompleted; }
            set { mContentCompleted = value; }
        }
        
        public long ContentLength {
            get { return mContentLength; }
            set { mContentLength = value; }
        }

        public bool Done {
            get { return mDone; }
            set { mDone = value; }
        }

        public bool Aborted {
            get { return mAborted; }
            set { mAborted = value; }
        }

        public DateTime StartTime {
            get { return mStartTime; }
        }

        ///////////
        // methods
        
        public ProgressArgs NewProgress() {
            // Packs the path, name, agent, counters, start time, direction and abort flag,
            // together with this response, into a ProgressArgs for HttpServer's events.
            return new ProgressArgs(ResponsePath, Name, UserAgent,
                ContentCompleted, ContentLength, StartTime,
                IsInbound, Aborted, true,
                this);
        }
        
        //////////////
        // constructor
        public HttpResponse(string doc_root, string sid) {
            mDocRoot = doc_root;
            mGotFirstRead = false;
            mDidFirstWrite = false;
            // Taken when the listener object is built, not when the request header arrives.
            mStartTime = DateTime.Now;
            mPath = null;
            mName = null;
            mContentCompleted = 0;
            mDone = false;
            mSid = sid;
        }

        ////////////////////////////////
        // observer mgmt

        // notify that our completed len has changed

        private void NotifyObservers() {
            if (HttpResponseProgress!=null)
                HttpResponseProgress(this);
        }

        //////////////////////////
        // our socket event listeners

        // we finished sending some data to client
        // for GETs, this is the body
        
        public override void OnWrite(AsyncSocket aSocket, byte[] buf, int offset, int length) {
            // The first completion is always the reply header. A PUT has nothing more to send, so
            // its socket closes at once; a GET counts only the completions that follow.
            if (!mDidFirstWrite) {
                mDidFirstWrite = true;
                // for inbound sockets, only deal w/ first write
                if (IsInbound)
                    aSocket.Close();
            }
            else {
                if (!IsInbound) {
                    ContentCompleted += length;
                    // Stops when the peer has gone or the whole body is out. Example: a 4000-byte
                    // body goes out as writes of 1500, 1500 and 1000 bytes, and after the third
                    // completion the count is 4000 and the socket closes. An error page sends its
                    // body in one write, so it closes after the second completion.
                    if ((!mSocketIsOpen) || (ContentCompleted >= ContentLength)) { // done
                        if (mGetFileStream != null)
                            mGetFileStream.Close();
                        aSocket.Close();
                        // A served file whose path ends in _Delta.xml and lies under the doc root
                        // is deleted once it has been sent in full.
                        if (ResponsePath.EndsWith("_Delta.xml") && IsUnderDocRoot(ResponsePath)) // dirty dirty dirty
                            IO.SafeDelete(ResponsePath);
                        Done = true;
                    } else {
                        if (mGetFileStream != null) { 
                            // Each completed write triggers the next read. A short read near the
                            // end of the file sends fewer bytes, and the count still reaches
                            // ContentLength.
                            int nBytes = mGetFileStream.Read(mReadBuffer, 0, BufSize);
                            aSocket.Write(mReadBuffer, 0, nBytes);
                        } else {
                            Debug.WriteLine("*** should never happen... a GET write just completed, but the mGetFileStream is null!!!");
                        }
                    }
                    // Reported after every body completion, including the last one.
                    NotifyObservers();
                }
            }
        }

        // client closed
        public override void OnClose(AsyncSocket aSocket) {
            // From here on, the reply writes are skipped and the next GET write completion ends
            // the transfer.
            mSocketIsOpen = false;
            // A PUT cut short keeps what came, so that a later PUT can resume from there.
            if (mPutFileStream != null) {
                mPutFileStream.Close();
                mPutFileStream = null;
            }
        }

        //////////
        // GET

        // For GET:
        //
        // OnRead can only be called once, for the GET header.
        // there will be no body.  in fact, any other OnRead
        // after the first is bogus, and indicats a client bug.
        //
        // unlike POST, we don't close the socket until after
        // the response is sent (in OnWrite).

        //
        // server error
        //

        private void SendError(AsyncSocket aSocket, int code, string message) {
            // Builds a small HTML page with the message as its title and heading plus the current
            // UTC time. The header and the body go out as two writes, so OnWrite counts only the
            // body. ContentLength is set to the body length so that OnWrite closes the socket once
            // the body is sent.
            string body =
                Wrap("html",
                Wrap("head", Wrap("title", message)) +
                Wrap("body", Wrap("h1", message) + Wrap("p", DateTime.UtcNow.ToString("r"))));
            ContentLength = body.Length;
            string header =
                MakeResponseHeader("text/html", code, message, body.Length, 0, true);
            if (mSocketIsOpen)
                aSocket.Write(Encoding.UTF8.GetBytes(header));
            if (mSocketIsOpen)
                aSocket.Write(Encoding.UTF8.GetBytes(body));
        }

        //
        // GET response body
        //

        // return whether we expect response body (ignored)

        private bool RespondWithGet(AsyncSocket aSocket, int offset) { 
            // offset is the requested range start; zero asks for the whole file.
            IsInbound = false;
            ContentLength = 0;
            // NAT probe: the text after the 9-character prefix is compared with the session id
            // given to the constructor, so "/NAT?sid=abc" checks "abc". The reply is a 200 or 401
            // page, and no file is touched.
            if (Resource.StartsWith("/NAT?sid=")) {
                string sid = Resource.Substring(9);
                Debug.WriteLine("checking nat " + sid + " vs " + mSid);
                if (sid.Equals(mSid))
                    SendError(aSocket, 200, "OK");
                else
                    SendError(aSocket, 401, "Unauthorized");
                return false;
            }

            // A path that resolves outside the doc root gets the same 404 as a missing file.
            if (!IsUnderDocRoot(ResponsePath)) {
                SendError(aSocket, 404, "Not Found");
                return false;
            }
            
            if (File.Exists(ResponsePath)) {
                FileInfo f = new FileInfo(ResponsePath);
                // Example: a 1000-byte file asked for from offset 200 gives ContentLength 800,
                // code 206 and the range bytes 200-999/1000.
                ContentLength = f.Length - offset;

                int responseCode = (offset == 0) ? 200 : 206;
                string responseText = (offset == 0) ? "OK" : "Partial Content";
                string ch = MakeResponseHeader(
                    HttpHeader.GetContentTypeFor(f.Extension),
                    responseCode, responseText, ContentLength, offset, false);
                // Only the header and the first chunk are written here; OnWrite sends the rest one
                // chunk per completion. The stream is positioned at offset before the first read.
                if (mSocketIsOpen) {
                    mGetFileStream = new AtomicFileStream(ResponsePath);
                    mReadBuffer = new byte[BufSize];
                    mGetFileStream.Seek(offset, SeekOrigin.Begin);
                    int nBytes = mGetFileStream.Read(mReadBuffer, 0, BufSize);
                    aSocket.Write(Encoding.UTF8.GetBytes(ch));
                    aSocket.Write(mReadBuffer, 0, nBytes);
                }
            } else {
                Debug.WriteLine("sending 404");
                SendError(aSocket, 404, "Not Found");
            }
            // don't expect response body for GET (return value ignored)
            return false;           
        }

        //////////
        // PUT

        // return whether we expect response body

        public bool RespondWithPut(AsyncSocket aSocket, byte[] buf,
                                    int offset, int length, int fileOffset) {
            // buf, offset and length cover what followed the header in the first read, which may
            // already be body data. fileOffset is where writing starts in the target file.
            if (!IsUnderDocRoot(ResponsePath)) {
                SendError(aSocket, 403, "Forbidden");
                return false;
            }
            IsInbound = true;
            FileInfo path = new FileInfo(ResponsePath);
            // Whether the file existed beforehand decides the final reply: 204 No Content for an
            // existing file, 201 Created for a new one.
            mPutFileExists = path.Exists;

            // open file for output at the given offset
            mPutFileStream = new AtomicFileStream(ResponsePath, fileOffset);

            // write anything else we got
            return ReceiveMorePutBytes(aSocket, buf, offset, length);
        }

        ///////////
        // dispatcher
        
        // return whether we expect body

        private bool StartResponse (AsyncSocket aSocket,
                                    byte[] buf, int offset, int length) {
            // Treats this first read as holding the complete request header, and HeaderLength
            // marks where any body starts.
            HttpHeader header = new HttpHeader(Encoding.UTF8.GetString(buf, offset, length));
            mResource = header.Resource;
            mPath = mDocRoot + Resource.Replace("/", @"\");
            mName = Path.GetFileName(mPath);
            mUserAgent = header.UserAgent;
            ContentCompleted = 0;
            // Marked open for this request so the reply writes below go out; only OnClose clears
            // it.
            mSocketIsOpen = true;            

            switch (header.Verb) {
                case HttpHeader.RequestType.GET:
                    return RespondWithGet(aSocket, header.RangeStart);
                case HttpHeader.RequestType.PUT:
                    // For a PUT, ContentLength is the declared body length of this request.
                    // Completion is measured in body bytes, starting from fileOffset in the file.
                    ContentLength = header.ContentLength;
                    return RespondWithPut(aSocket, buf, offset + header.HeaderLength, length - header.HeaderLength, header.ContentRangeStart);
                default:
                    Console.WriteLine("unsupported request type");
                    // Any other verb gets a 405 page, whose header carries the Allow line.
                    SendError(aSocket, 405, "Method Not Allowed");
                    return false;
            }
        }

        // write PUT body bytes; return whether we expect more body
        
        private bool ReceiveMorePutBytes(AsyncSocket aSocket, byte[] buf, int offset, int length) {
            // write data to outfile
            mPutFileStream.Write(buf, offset, length);
            // update progress
            ContentCompleted += length;
            // Done once the body bytes written reach the declared length. Example: with
            // ContentLength 3000, 1200 bytes in the header read return true to keep reading, and
            // the next 1800 bytes return false.
            Done = ContentCompleted >= ContentLength;
            if (Done) {
                // The file is closed before the reply goes out. Clearing the field stops OnRead
                // from routing further bytes into it.
                mPutFileStream.Close();
                mPutFileStream = null;
                string ch = MakeResponseHeader(
                    null,
                    mPutFileExists ? 204 : 201,
                    mPutFileExists ? "No Content" : "Created",
                    0, 0, false);
                if (mSocketIsOpen) {
                    aSocket.Write(Encoding.UTF8.GetBytes(ch));
                }
                NotifyObservers();
                return false;
            } else {
                NotifyObservers();
                return true;
            }
        }

        ///////////////////////
        // continued progress
        //
        // run StartResponse for first read
        
        public override bool OnRead(AsyncSocket aSocket, byte[] buf, int offset, int length) {
            // The return value tells the socket layer whether to keep reading; it is true only
            // while a PUT body is incomplete or a stray read arrives on an open socket.
            if (!mGotFirstRead) {
                mGotFirstRead = true;
                return StartResponse(aSocket, buf, offset, length);
            } else if (mPutFileStream != null) {
                return ReceiveMorePutBytes(aSocket, buf, offset, length);
            } else {
                // we shouldn't ever get reads for the body of a GET
                Debug.WriteLine("HttpResponse.OnRead: client sent more data after header: " + length + " bytes");
                // Bytes after a GET header are dropped, and reading continues only while the
                // socket is open.
                return mSocketIsOpen;
            }
        }

        ////////////////////////////////////////
        // response header formatting

        // does the given path resolve to a location inside the doc root?
        private bool IsUnderDocRoot(string path) {
            // Any exception from IO.IsInside counts as outside, so a path it cannot handle is
            // refused.
            try {
                return IO.IsInside(mDocRoot, path);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// guts is inserted as it is. Example: Wrap("h1", "Hi") gives "&lt;h1&gt;Hi&lt;/h1&gt;"
        /// followed by CRLF.
        /// </summary>
        private string Wrap(string tag, string guts) {
            return "<" + tag + ">" + guts + "</" + tag + ">\r\n";
        }

        // make response header
        
        private string MakeResponseHeader(string contentType,
                                          int responseCode, string responseText,
                                          long contentLength, int offset, bool allow)
        {
            // Builds an HTTP/1.0 header that always ends with Connection: close and a blank line.
            // Content-Type, Allow, Content-Length and Content-Range appear only when given, and a
            // zero length leaves out Content-Length. With offset 200 and length 800, the range
            // line reads bytes 200-999/1000, where the total is offset plus length.
            string header =
                                             "HTTP/1.0 " + responseCode + " " + responseText + CRLF;
            header +=                        "Date: " + DateTime.UtcNow.ToString("r") + CRLF;
            header +=                        "Server: Velvetia.http.server 0.0\r\n";
            header +=                        (contentType != null) ? "Content-Type: " + contentType + CRLF : "";
            header +=                        allow ? "Allow: GET, PUT\r\n" : "";
            header +=                        (contentLength>0) ? "Content-Length: " + contentLength + CRLF : "";
            header +=                        (offset>0) ? "Content-Range: bytes " + offset + "-" + (offset + contentLength - 1) + "/" + (offset + contentLength) + CRLF : "";
            header +=                        "Connection: close\r\n";
            header +=                        CRLF;
            return header;
        }
        
        ////////////////////////////////
        // overridable event listeners
        
        // validate accepted connections
        public override ISocketEventListener GetListener(AsyncSocket listen_sock) {
            // A response never listens, so it supplies no listener for accepted sockets.
            return null;
        }

        // overridable event listeners
        public override bool OnAccept(AsyncSocket aSocket) {
            // Asks for the first read, which carries the request header.
            aSocket.RequestRead();
            return true;
        }

        /// <summary>
        /// Releases whichever file stream is open, marks the response aborted and notifies once
        /// more so observers see the flag. The socket itself is not closed here.
        /// </summary>
        public override void OnError(AsyncSocket aSocket, Exception ex) {
            System.Diagnostics.Debug.WriteLine("HttpResponse:OnError " + aSocket.GetHashCode() + "\n Exception: " + ex);
            if (mPutFileStream != null) {
                mPutFileStream.Close();
                mPutFileStream = null;
            }
            if (mGetFileStream != null)
                mGetFileStream.Close();
            Aborted = true;
            NotifyObservers();
        }
    }
}
