namespace nsoftware.IPWorksSSL {
	using System;
	using System.ComponentModel;
	using nsoftware.core;
	using nsoftware.core.j2cs;

	/// <summary>
	/// The SMTP component: connects to a mail server and sends the messages of a queue directory
	/// (ProcessQueue) through the SMTP engine. Only plain connections work on this platform; a
	/// connection that needs SSL fails with an error.
	/// </summary>
	[LicenseProviderAttribute(typeof(SmtpsExtraValues))]
	public class Smtps : Component, ips62c23bg {
		internal ips62c23a2 obj = null;

		private License lob = null;

		/// <summary>
		/// Creates the engine with its defaults (port 25, automatic SSL start, 60 second
		/// timeout), then checks the licence: LicenseManager.Validate throws LicenseException
		/// when the licence provider gives no licence.
		/// </summary>
		public Smtps() {
			obj = new ips62c23a2(this, new object());
			obj.l(25);
			obj.o((int)SmtpsSSLStartModes.sslAutomatic);
			obj.a5(60);
			lob = LicenseManager.Validate(typeof(Smtps), this);
		}

		/// <summary>
		/// The licence is disposed before the engine, and lob is nulled so that a second Dispose
		/// call will not dispose it again.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				if (lob != null) {
					lob.Dispose();
					lob = null;
				}
				obj.Dispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		private OnErrorHandler errorHandler;

		/// <summary>
		/// Fired for errors reported while connected, with the error code and its description.
		/// </summary>
		public event OnErrorHandler OnError {
			add { lock (this) { errorHandler += value; } }
			remove { lock (this) { errorHandler -= value; } }
		}

		private OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;

		/// <summary>
		/// Fired when the server's certificate is checked during the SSL handshake. SSL is not
		/// available on this platform, so no handshake takes place and the event does not fire.
		/// </summary>
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			add { lock (this) { sslServerAuthenticationHandler += value; } }
			remove { lock (this) { sslServerAuthenticationHandler -= value; } }
		}

		public delegate void OnErrorHandler(object sender, SmtpsErrorEventArgs e);

		public delegate void OnSSLServerAuthenticationHandler(object sender, SmtpsSSLServerAuthenticationEventArgs e);

		void ips62c23bg.a(int errorCode, ips62c23f description) {
			OnErrorHandler handler = errorHandler;
			if (handler != null) {
				SmtpsErrorEventArgs e = new SmtpsErrorEventArgs();
				e._ErrorCode = errorCode;
				e._Description = ips62c23f.a(description);
				handler(this, e);
			}
		}

		// The engine's other events (connection status, PI trail, expand, transfer) have no
		// public event in this component.
		void ips62c23bg.a(ips62c23f connectionEvent, int statusCode, ips62c23f description) {
		}

		void ips62c23bg.b(int direction, ips62c23f message) {
		}

		void ips62c23bg.a(ips62c23f address) {
		}

		void ips62c23bg.b() {
		}

		void ips62c23bg.a(long bytesTransferred) {
		}

		void ips62c23bg.a() {
		}

		/// <summary>
		/// The name or address of the mail server.
		/// </summary>
		[DefaultValueAttribute("")]
		public string MailServer {
			get {
				return ips62c23f.a(obj.au());
			}
			set {
				try {
					obj.g(ips62c23f.a(value));
				}
				catch (ips62c23aw __ex) {
					throw new IPWorksSSLSmtpsException(__ex);
				}
			}
		}

		/// <summary>
		/// The server port (default 25).
		/// </summary>
		[DefaultValueAttribute(25)]
		public int MailPort {
			get {
				return obj.a0();
			}
			set {
				try {
					obj.l(value);
				}
				catch (ips62c23aw __ex) {
					throw new IPWorksSSLSmtpsException(__ex);
				}
			}
		}

		/// <summary>
		/// The user name for AUTH LOGIN; with User and Password empty no authentication is sent.
		/// </summary>
		[DefaultValueAttribute("")]
		public string User {
			get {
				return ips62c23f.a(obj.a4());
			}
			set {
				obj.v(ips62c23f.a(value));
			}
		}

		/// <summary>
		/// The password for AUTH LOGIN.
		/// </summary>
		[DefaultValueAttribute("")]
		public string Password {
			get {
				return ips62c23f.a(obj.ah());
			}
			set {
				obj.x(ips62c23f.a(value));
			}
		}

		/// <summary>
		/// Whether a connection starts secured (sslImplicit), is upgraded with STARTTLS
		/// (sslExplicit), either depending on the port (sslAutomatic: STARTTLS on port 25,
		/// implicit elsewhere), or is not secured at all (sslNone).
		/// </summary>
		[DefaultValueAttribute(0)]
		public SmtpsSSLStartModes SSLStartMode {
			get {
				return (SmtpsSSLStartModes)obj.cr();
			}
			set {
				try {
					obj.o((int)value);
				}
				catch (ips62c23aw __ex) {
					throw new IPWorksSSLSmtpsException(__ex);
				}
			}
		}

		/// <summary>
		/// True while a connection to the mail server is open.
		/// </summary>
		public bool Connected {
			get {
				return obj.br();
			}
		}

		/// <summary>
		/// Connects to the mail server and logs in (HELO/EHLO, AUTH LOGIN when User and Password
		/// are set).
		/// </summary>
		public void Connect() {
			try {
				obj.am();
			}
			catch (ips62c23aw __ex) {
				throw new IPWorksSSLSmtpsException(__ex);
			}
		}

		/// <summary>
		/// Sends QUIT and closes the connection.
		/// </summary>
		public void Disconnect() {
			try {
				obj.aj();
			}
			catch (ips62c23aw __ex) {
				throw new IPWorksSSLSmtpsException(__ex);
			}
		}

		/// <summary>
		/// Stops the operation in progress: the connection is closed.
		/// </summary>
		public void Interrupt() {
			try {
				obj.a1();
			}
			catch (ips62c23aw __ex) {
				throw new IPWorksSSLSmtpsException(__ex);
			}
		}

		/// <summary>
		/// Sends every *.queued file of queueDir: each is renamed .sending, sent (its command
		/// lines up to DATA, then its message data) and deleted, or renamed .failed when sending
		/// fails, which ends the run with an exception.
		/// </summary>
		public void ProcessQueue(string queueDir) {
			try {
				obj.z(ips62c23f.a(queueDir));
			}
			catch (ips62c23aw __ex) {
				throw new IPWorksSSLSmtpsException(__ex);
			}
		}
	}
}
