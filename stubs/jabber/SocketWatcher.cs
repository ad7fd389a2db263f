// Stand-in for bedrock.net, the bedrock library's asynchronous sockets, as VelveTia's HttpServer and
// HttpResponse call them: accepts, reads and writes run on worker threads and call the socket's
// listener; they are not marshalled to any UI thread.
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace bedrock.net
{
	/// <summary>A host (any interface when none is given) and a port.</summary>
	public class Address
	{
		public readonly string Hostname;
		public readonly int Port;
		public Address(int port) : this(null, port) { }
		public Address(string host, int port) { Hostname = host; Port = port; }
	}

	public interface ISocketEventListener
	{
		ISocketEventListener GetListener(AsyncSocket sock);
		bool OnAccept(AsyncSocket newSock);
		void OnConnect(AsyncSocket sock);
		bool OnRead(AsyncSocket sock, byte[] buf, int offset, int length);
		void OnWrite(AsyncSocket sock, byte[] buf, int offset, int length);
		void OnClose(AsyncSocket sock);
		void OnError(AsyncSocket sock, Exception ex);
	}

	/// <summary>A listener whose callbacks do nothing until overridden.</summary>
	public class SocketEventListener : ISocketEventListener
	{
		public virtual ISocketEventListener GetListener(AsyncSocket sock) { return null; }
		public virtual bool OnAccept(AsyncSocket newSock) { return true; }
		public virtual void OnConnect(AsyncSocket sock) { }
		public virtual bool OnRead(AsyncSocket sock, byte[] buf, int offset, int length) { return true; }
		public virtual void OnWrite(AsyncSocket sock, byte[] buf, int offset, int length) { }
		public virtual void OnClose(AsyncSocket sock) { }
		public virtual void OnError(AsyncSocket sock, Exception ex) { }
	}

	/// <summary>Creates sockets and closes those still open when disposed.</summary>
	public class SocketWatcher : IDisposable
	{
		ArrayList mSockets = new ArrayList();

		/// <summary>Binds at once, so a port in use throws SocketException here.</summary>
		public AsyncSocket CreateListenSocket(ISocketEventListener listener, Address addr, int backlog)
		{
			IPAddress ip = addr.Hostname == null ? IPAddress.Any : Dns.GetHostAddresses(addr.Hostname)[0];
			TcpListener tcp = new TcpListener(ip, addr.Port);
			tcp.Start(backlog);
			return Add(new AsyncSocket(this, listener, tcp, null));
		}

		/// <summary>Returns at once; the connection ends in the listener's OnConnect or OnError.</summary>
		public AsyncSocket CreateConnectSocket(ISocketEventListener listener, Address addr)
		{
			AsyncSocket sock = Add(new AsyncSocket(this, listener, null, null));
			sock.Connect(addr);
			return sock;
		}

		internal AsyncSocket Add(AsyncSocket sock)
		{
			lock (mSockets) mSockets.Add(sock);
			return sock;
		}

		internal void Remove(AsyncSocket sock)
		{
			lock (mSockets) mSockets.Remove(sock);
		}

		public void Dispose()
		{
			AsyncSocket[] open;
			lock (mSockets) open = (AsyncSocket[])mSockets.ToArray(typeof(AsyncSocket));
			foreach (AsyncSocket sock in open)
				sock.Close();
		}
	}

	public class AsyncSocket
	{
		const int BufferSize = 4096;
		static readonly byte[] HeaderEnd = { 13, 10, 13, 10 };

		SocketWatcher mWatcher;
		TcpListener mTcpListener;
		Socket mSocket;
		ISocketEventListener mListener;
		Queue mWrites = new Queue();
		bool mWriting;
		bool mClosed;

		internal AsyncSocket(SocketWatcher watcher, ISocketEventListener listener, TcpListener tcp, Socket sock)
		{
			mWatcher = watcher;
			mListener = listener;
			mTcpListener = tcp;
			mSocket = sock;
		}

		public ISocketEventListener Listener
		{
			get { return mListener; }
			set { mListener = value; }
		}

		internal void Connect(Address addr)
		{
			Run(delegate()
			{
				try
				{
					TcpClient tcp = new TcpClient(addr.Hostname, addr.Port);
					mSocket = tcp.Client;
				}
				catch (Exception ex)
				{
					Fail(ex);
					return;
				}
				mListener.OnConnect(this);
			});
		}

		/// <summary>
		/// Keeps accepting: each new connection gets the listener that this socket's listener's
		/// GetListener returns (or this socket's own), whose OnAccept is then called.
		/// </summary>
		public void RequestAccept()
		{
			Run(delegate()
			{
				while (!mClosed)
				{
					Socket client;
					try
					{
						client = mTcpListener.AcceptSocket();
					}
					catch (Exception ex)
					{
						Fail(ex);
						return;
					}
					AsyncSocket sock = mWatcher.Add(new AsyncSocket(mWatcher, null, null, client));
					sock.mListener = mListener.GetListener(sock);
					if (sock.mListener == null)
						sock.mListener = mListener;
					sock.mListener.OnAccept(sock);
				}
			});
		}

		/// <summary>
		/// Reads until the listener's OnRead returns false or the peer closes. The first OnRead
		/// holds everything up to the end of a header (a blank line) when one comes.
		/// </summary>
		public void RequestRead()
		{
			Run(delegate()
			{
				byte[] buf = new byte[BufferSize];
				int length = 0;
				bool first = true;
				try
				{
					while (!mClosed)
					{
						if (length == buf.Length)
						{
							byte[] bigger = new byte[buf.Length * 2];
							Buffer.BlockCopy(buf, 0, bigger, 0, length);
							buf = bigger;
						}
						int n = mSocket.Receive(buf, length, buf.Length - length, SocketFlags.None);
						if (n == 0)
						{
							if (length > 0)
								mListener.OnRead(this, buf, 0, length);
							Close();
							mListener.OnClose(this);
							return;
						}
						length += n;
						if (first && IndexOf(buf, length, HeaderEnd) < 0 && length < 65536)
							continue;
						first = false;
						bool more = mListener.OnRead(this, buf, 0, length);
						length = 0;
						if (!more)
							return;
						buf = new byte[BufferSize];
					}
				}
				catch (Exception ex)
				{
					Fail(ex);
				}
			});
		}

		static int IndexOf(byte[] buf, int length, byte[] what)
		{
			for (int i = 0; i + what.Length <= length; i++)
			{
				int j = 0;
				while (j < what.Length && buf[i + j] == what[j])
					j++;
				if (j == what.Length)
					return i;
			}
			return -1;
		}

		public void Write(byte[] buf)
		{
			Write(buf, 0, buf.Length);
		}

		/// <summary>
		/// Sends in order; each write is reported by one OnWrite, once it is sent, to the listener
		/// the socket had when the write was asked for.
		/// </summary>
		public void Write(byte[] buf, int offset, int length)
		{
			lock (mWrites)
			{
				mWrites.Enqueue(new object[] { buf, offset, length, mListener });
				if (mWriting)
					return;
				mWriting = true;
			}
			Run(delegate()
			{
				while (true)
				{
					object[] w;
					lock (mWrites)
					{
						if (mWrites.Count == 0 || mClosed)
						{
							mWriting = false;
							return;
						}
						w = (object[])mWrites.Dequeue();
					}
					byte[] b = (byte[])w[0];
					int off = (int)w[1], len = (int)w[2];
					try
					{
						while (len > 0)
						{
							int n = mSocket.Send(b, off, len, SocketFlags.None);
							off += n;
							len -= n;
						}
					}
					catch (Exception ex)
					{
						lock (mWrites) mWriting = false;
						Fail(ex);
						return;
					}
					((ISocketEventListener)w[3]).OnWrite(this, b, (int)w[1], (int)w[2]);
				}
			});
		}

		public void Close()
		{
			lock (mWrites)
			{
				if (mClosed)
					return;
				mClosed = true;
				mWrites.Clear();
			}
			mWatcher.Remove(this);
			if (mTcpListener != null)
				mTcpListener.Stop();
			if (mSocket != null)
			{
				try { mSocket.Shutdown(SocketShutdown.Both); }
				catch (SocketException) { }
				mSocket.Close();
			}
		}

		void Fail(Exception ex)
		{
			if (mClosed)
				return;
			Close();
			mListener.OnError(this, ex);
		}

		static void Run(ThreadStart work)
		{
			Thread th = new Thread(work);
			th.IsBackground = true;
			th.Start();
		}
	}
}
