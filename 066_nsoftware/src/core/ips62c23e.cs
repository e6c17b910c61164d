using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// The TCP layer of the SMTP engine: a blocking client socket with a timeout, line reading
	/// (line end d(byte[]), default CRLF) and sending. The secure channel of the product is made
	/// with Windows SChannel, which does not exist on this platform: connections that need SSL
	/// fail with a clear error, plain connections work.
	/// </summary>
	internal class ips62c23e : ips62c23bj {
		private string host = "";
		private int port;
		private int timeout = 60;
		private int sslStartMode = 0;
		private int bufferSize = 65536;
		private byte[] eol = new byte[] { 13, 10 };
		private Socket socket;
		private NetworkStream stream;
		private MemoryStream received = new MemoryStream();
		private bool interrupted;

		/// <summary>The effective SSL start mode of the connection (1 implicit, 2 explicit, 3 none).</summary>
		protected internal int ax = 3;

		/// <summary>The error of the running action.</summary>
		protected internal ips62c23aw cz;

		internal ips62c23e(object syncRoot) : base(syncRoot) {
		}

		/// <summary>Receive buffer size.</summary>
		internal void t(int size) {
			bufferSize = size;
		}

		/// <summary>Receive buffer size.</summary>
		internal int bx() {
			return bufferSize;
		}

		/// <summary>Sets the remote port (not while connected).</summary>
		internal void s(int value) {
			lock (((ips62c23bj)this).s) {
				if (br()) {
					throw new ips62c23aw(100, ips62c23f.a("You cannot change the RemotePort at this time. A connection is in progress."));
				}
				port = value;
			}
		}

		internal int by() {
			return port;
		}

		/// <summary>Sets the remote host (not while connected).</summary>
		internal void af(ips62c23f value) {
			lock (((ips62c23bj)this).s) {
				if (br()) {
					throw new ips62c23aw(101, ips62c23f.a("You cannot change the RemoteHost at this time. A connection is in progress."));
				}
				host = (ips62c23f.a(value) ?? "").Trim();
			}
		}

		internal ips62c23f r() {
			return ips62c23f.a(host);
		}

		/// <summary>Records the error of the running action (the first one is kept).</summary>
		internal void f(ips62c23aw error) {
			if (error == null || cz == null) {
				cz = error;
			}
		}

		/// <summary>The protocol's plain port (SSL start mode automatic uses STARTTLS there).</summary>
		internal virtual int ca() {
			return 0;
		}

		/// <summary>Sets the SSL start mode (0 automatic, 1 implicit, 2 explicit, 3 none).</summary>
		internal void o(int value) {
			lock (((ips62c23bj)this).s) {
				if (br()) {
					throw new ips62c23aw(212, ips62c23f.a("Action impossible while connected."));
				}
				sslStartMode = value;
			}
		}

		internal int cr() {
			return sslStartMode;
		}

		/// <summary>Timeout in seconds (0: none).</summary>
		internal void a5(int value) {
			timeout = value;
		}

		internal int a6() {
			return timeout;
		}

		/// <summary>Line end of received lines.</summary>
		internal void d(byte[] value) {
			eol = (value == null || value.Length == 0) ? ips62c23bj.ce : value;
		}

		/// <summary>Connected (true when a connection is open).</summary>
		internal bool br() {
			return socket != null;
		}

		/// <summary>Setting false closes the connection.</summary>
		internal void d(bool value) {
			if (value) {
				ba();
			}
			else {
				a(false, true);
			}
		}

		/// <summary>
		/// Connects to the remote host and port within the timeout and raises the connection
		/// events.
		/// </summary>
		internal void ba() {
			lock (((ips62c23bj)this).s) {
				if (br()) {
					return;
				}
				interrupted = false;
				ax = sslStartMode == 0 ? (port == ca() ? 2 : 1) : sslStartMode;
				if (ax != 3) {
					ips62c23aw error = new ips62c23aw(10250, ips62c23f.a("SSL is not available on this platform: the secure channel needs Windows SChannel."));
					a3(ips62c23f.a("SSL connection status"), error.b(), error.be(), ips62c23bj.d);
					throw error;
				}
				Socket s = null;
				try {
					IPAddress address;
					if (!IPAddress.TryParse(host, out address)) {
						address = null;
						foreach (IPAddress candidate in Dns.GetHostAddresses(host)) {
							if (candidate.AddressFamily == AddressFamily.InterNetwork) { address = candidate; break; }
						}
						if (address == null) address = Dns.GetHostAddresses(host)[0];
					}
					s = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					IAsyncResult pending = s.BeginConnect(new IPEndPoint(address, port), null, null);
					if (!pending.AsyncWaitHandle.WaitOne(timeout > 0 ? timeout * 1000 : -1)) {
						s.Close();
						throw new ips62c23aw(201, ips62c23f.a("Timeout while connecting."));
					}
					s.EndConnect(pending);
					s.ReceiveBufferSize = bufferSize;
				}
				catch (ips62c23aw e) {
					a3(ips62c23f.a("Connection status"), e.b(), e.be(), ips62c23bj.d);
					a4(e.b(), e.be());
					throw;
				}
				catch (Exception e) {
					if (s != null) s.Close();
					ips62c23aw error = new ips62c23aw(e);
					a3(ips62c23f.a("Connection status"), error.b(), error.be(), ips62c23bj.d);
					a4(error.b(), error.be());
					throw error;
				}
				socket = s;
				stream = new NetworkStream(s, false);
				received.SetLength(0);
				a3(ips62c23f.a("Connection status"), 0, ips62c23f.a("OK"), ips62c23bj.d);
				a4(0, ips62c23f.a("OK"));
			}
		}

		/// <summary>Closes the connection (open false); raises Disconnected when one was open.</summary>
		internal void a(bool open, bool wait) {
			if (open) {
				ba();
				return;
			}
			Close(null);
		}

		/// <summary>
		/// Closes the connection without taking the lock, so another thread can stop a blocked
		/// read or send. Disconnected carries the error that closed it, if any.
		/// </summary>
		private void Close(ips62c23aw error) {
			Socket s = System.Threading.Interlocked.Exchange(ref socket, null);
			stream = null;
			if (s != null) {
				try {
					s.Shutdown(SocketShutdown.Both);
				}
				catch (Exception) {
				}
				s.Close();
				if (error == null) {
					a5(0, ips62c23f.a("OK"));
				}
				else {
					a5(error.b(), error.be());
				}
			}
		}

		/// <summary>Stops what runs: the connection is closed.</summary>
		internal void bw() {
			interrupted = true;
			a(false, true);
		}

		/// <summary>Sends bytes.</summary>
		internal void c(byte[] buffer, int offset, int length) {
			NetworkStream st = stream;
			if (st == null) {
				throw new ips62c23aw(interrupted ? 301 : 1117, interrupted ? null : ips62c23f.a("Not connected."));
			}
			try {
				socket.SendTimeout = timeout > 0 ? timeout * 1000 : 0;
				st.Write(buffer, offset, length);
			}
			catch (Exception e) {
				ips62c23aw error = interrupted ? new ips62c23aw(301) : new ips62c23aw(e);
				Close(interrupted ? null : error);
				throw error;
			}
		}

		/// <summary>Reads one line (without its line end) within the timeout.</summary>
		internal ips62c23f bv() {
			while (true) {
				byte[] data = received.GetBuffer();
				int length = (int)received.Length;
				int index = IndexOf(data, length, eol);
				if (index >= 0) {
					ips62c23f line = ips62c23a0.a(Slice(data, index));
					int rest = length - index - eol.Length;
					byte[] remaining = new byte[rest];
					Array.Copy(data, index + eol.Length, remaining, 0, rest);
					received.SetLength(0);
					received.Write(remaining, 0, rest);
					return line;
				}
				NetworkStream st = stream;
				if (st == null) {
					throw new ips62c23aw(interrupted ? 301 : 1117, interrupted ? null : ips62c23f.a("Not connected."));
				}
				byte[] buffer = new byte[bufferSize];
				int count;
				try {
					socket.ReceiveTimeout = timeout > 0 ? timeout * 1000 : 0;
					count = st.Read(buffer, 0, buffer.Length);
				}
				catch (Exception e) {
					SocketException se = e.InnerException as SocketException;
					ips62c23aw error;
					if (interrupted) error = new ips62c23aw(301);
					else if (se != null && se.SocketErrorCode == SocketError.TimedOut) error = new ips62c23aw(201, ips62c23f.a("Timeout."));
					else error = new ips62c23aw(e);
					Close(interrupted ? null : error);
					throw error;
				}
				if (count <= 0) {
					ips62c23aw error = new ips62c23aw(1117, ips62c23f.a("Connection closed by the server."));
					Close(error);
					throw error;
				}
				received.Position = received.Length;
				received.Write(buffer, 0, count);
			}
		}

		private static byte[] Slice(byte[] data, int length) {
			byte[] result = new byte[length];
			Array.Copy(data, result, length);
			return result;
		}

		/// <summary>Index of needle in the first length bytes of data, or -1.</summary>
		private static int IndexOf(byte[] data, int length, byte[] needle) {
			for (int i = 0; i + needle.Length <= length; i++) {
				int k = 0;
				while (k < needle.Length && data[i + k] == needle[k]) k++;
				if (k == needle.Length) return i;
			}
			return -1;
		}

		/// <summary>ConnectionStatus.</summary>
		public virtual void a3(ips62c23f eventName, int statusCode, ips62c23f description, ips62c23f details) {
		}

		/// <summary>Connected.</summary>
		public virtual void a4(int statusCode, ips62c23f description) {
		}

		/// <summary>Disconnected.</summary>
		public virtual void a5(int statusCode, ips62c23f description) {
		}

		internal override void dispose(bool disposing) {
			a(false, true);
			base.dispose(disposing);
		}
	}
}
