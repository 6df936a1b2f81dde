/*
 * Runs a TCP client connection to a server. It sends each InformantMsg as UTF-8 text and reads
 * incoming bytes in chunks of up to 8192 bytes, which it passes to an InformantProtocol parser.
 * Public calls go through Post, and the do* methods that change socket, stream and activeHost run
 * from those posts. Reads are chained: each completed chunk is copied and posted back, parsed, and
 * only then is the next read started. A zero-byte read or any send or read error leads to
 * handleDisconnected, which closes the connection and hands ConnectionLost to Owner.
 */
using BriraTor.CGCommon;
using BriraTor.InformantAPI;
using System;
using System.Net.Sockets;
using System.Text;


namespace BriraTor.CGCommon
{
	public abstract class CGPort : CGThread
	{
		/// <summary>
		/// A single read returns at most this many bytes, so longer data arrives over several
		/// reads.
		/// </summary>
		private const int buffersize = 8192;
		private Action<string> fConnectionLost;
		private object clLocker = new object();

		/// <summary>
		/// The constructor routes its two callbacks to the abstract handlers.
		/// </summary>
		private InformantProtocol parser = new InformantProtocol();
		/// <summary>
		/// Set by doConnect and nulled by doDisconnect; a read callback compares its captured
		/// stream with this one to tell the current connection from an older one.
		/// </summary>
		private NetworkStream stream;
		protected string activeHost;
		private TcpClient socket;
		private IAsyncResult latestAr;

		protected abstract void handleMsgFromSrv(InformantMsg apiMsg);


		/// <summary>
		/// The base is built unstarted and Start runs only after the parser callbacks are set, so
		/// no data can reach the parser before it has handlers.
		/// </summary>
		public CGPort(CGMsgHandler owner, bool CreateStarted, double timeoutMilliSec = DefaultTimeoutMilliSec) : base(owner, false, timeoutMilliSec)
		{
			parser.CompleteMessage = handleMsgFromSrv;
			parser.IncompleteRequest = handleIncompleteRequestFromSrv;

			if (CreateStarted)
				Start();
		}

		#region public interface
		public bool Connected
		{
			get
			{
				// Asks doGetConnected for the state through a posted request built with Timeout,
				// then waits for its result.
				Request<object, bool> cmd = new Request<object, bool>(doGetConnected, this, Timeout);
				Post(cmd);
				return cmd.GetResult();
			}
		}

		public bool Connect(string host, int port)
		{
			Post(new EventMsg<string, int>(doConnect, host, port));

			// The result comes from Connected, whose request is posted after the connect message.
			return Connected;
		}

		/// <summary>
		/// Locked because it can be set from any thread and is read again each time a disconnect is
		/// handled.
		/// </summary>
		public Action<string> ConnectionLost
		{
			get
			{
				lock (clLocker)
				{
					return fConnectionLost;
				}
			}
			set
			{
				lock (clLocker)
				{
					fConnectionLost = value;
				}
			}
		}

		public void Disconnect()
		{
			Post(new EventMsg(doDisconnect));
		}

		public void SendToSrv(InformantMsg ApiMsg)
		{
			Post(new EventMsg<InformantMsg>(doSendToSrv, ApiMsg));
		}

		#endregion public interface

		#region next layer
		/// <summary>
		/// Writes the whole message text in one call; any exception, including a write when no
		/// stream is open, is treated as a lost connection to activeHost.
		/// </summary>
		protected void doSendToSrv(InformantMsg Msg)
		{
			LogHandler.LogDebug(this, "doSendToSrv", "Sending message to server.", Msg);
			try
			{
				var buffer = Encoding.UTF8.GetBytes(Msg.ToString());
				stream.Write(buffer, 0, buffer.Length);
			}
			catch (Exception ex)
			{
				LogHandler.LogDebug(this, "doSendToSrv", "Failed to send message to server.", Msg, ex.Message);
				handleDisconnected(activeHost);
			}
		}

		#endregion end next layer

		#region Helpers, send data to Srv


		/// <summary>
		/// Only acts on the active host; activeHost is not cleared by doDisconnect, so
		/// ConnectionLost still receives its name.
		/// </summary>
		protected void handleDisconnected(string host)
		{
			LogHandler.LogDebug(this, "handleDisconnected", "Socket disconnected for host: " + host);

			if (activeHost == host)
			{
				doDisconnect();
				if (ConnectionLost != null)
					Owner.RunCode(ConnectionLost, activeHost);
			}
			else
			{
				LogHandler.LogDebug(this, "handleDisconnected", "Disconnect for a host not used anymore: " + host);
			}
		}

		protected abstract void handleIncompleteRequestFromSrv(string faultyRequest);
		#endregion Helpers

		#region next layer send data to app
		// -- Data from server handling --------------------------------
		private void handleData(IAsyncResult ar, NetworkStream readStream)
		{
			// No point in staying alive if we got disconnected
			if (stream == null)
				return;

			// A callback from a read on an earlier connection is only logged: its stream is
			// closed, and the current stream and host are not its own. The port thread, where
			// the stream changes, checks this again before it acts on what is posted here.
			if (readStream != stream)
			{
				LogHandler.LogDebug(this, "handleData", "Result on old BeginRead");
				return;
			}

			try
			{
				// NetworkStream.EndRead returns 0 when the remote side has closed the connection,
				// which goes to the else branch.
				int noOfBytes = readStream.EndRead(ar);
				if (noOfBytes > 0)
				{
					var buffer = ar.AsyncState as byte[];
					// Copies only the received bytes: a 100-byte read yields a 100-byte array, not
					// the full 8192-byte buffer.
					var trimmedBuffer = new byte[noOfBytes];

					Array.Copy(buffer, trimmedBuffer, noOfBytes);

					// The check is repeated on the port thread, because a reconnect may replace
					// the stream between this callback and the posted handler.
					Post(new EventMsg(() => { if (readStream == stream) doHandleData(trimmedBuffer); }));
				}
				else
				{
					LogHandler.LogDebug(this, "handleData", "Failed to read socket.");
					Post(new EventMsg(() => { if (readStream == stream) handleDisconnected(activeHost); }));
				}
			}
			catch (Exception e)
			{
				LogHandler.LogDebug(this, "handleData", "Failed to read socket.", e.Message);
				Post(new EventMsg(() => { if (readStream == stream) handleDisconnected(activeHost); }));
			}
		}
		#endregion next layer send data to app

		#region actions
		// -- Actions --------------------------------------------------
		private void doDisconnect()
		{
			if (socket != null) socket.Close();
			socket = null;
			if (stream != null) stream.Dispose();
			stream = null;
			// A pending callback's stream is no longer the current one, so it counts as an old read.
			latestAr = null;
		}

		private bool doGetConnected(object o)
		{
			return connected;
		}

		/// <summary>
		/// A failed connect leaves the new TcpClient unconnected, so connected stays false and
		/// activeHost keeps its old value.
		/// </summary>
		private void doConnect(string host, int port)
		{
			if (connected)
				doDisconnect();

			try
			{
				socket = new TcpClient();

				LogHandler.LogDebug(this, "doConnect", "Open socket to BriraTor Agent Server.", host, port);
				socket.Connect(host, port);

				stream = socket.GetStream();
				activeHost = host;

				// The first read starts after stream is set, so its callback captures this
				// connection's stream.
				askSocketForData();
			}
			catch (Exception)
			{
				LogHandler.LogDebug(this, "doConnect", "Failed to connect to BriraTor Agent Server.", host, port);
			}
		}

		private bool connected
		{
			get
			{
				return socket != null && socket.Connected;
			}
		}
		#endregion actions

		private void askSocketForData()
		{
			var buffer = new byte[buffersize];
			var readStream = stream;

			latestAr = readStream.BeginRead(buffer, 0, buffersize, ar => handleData(ar, readStream), buffer);
		}


		/// <summary>
		/// The next read starts only after parsing, so chunks reach the parser in the order they
		/// arrived.
		/// </summary>
		private void doHandleData(byte[] buffer)
		{
			parser.Parse(buffer);
			askSocketForData();
		}
	}
}
