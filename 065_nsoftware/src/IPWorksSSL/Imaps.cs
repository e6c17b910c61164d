namespace nsoftware.IPWorksSSL {
    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;
    using nsoftware.IPWorksSSL;
    using nsoftware.core;
    using nsoftware.core.j2cs;
    using ips62c31i = nsoftware.core.ips62c31i;

    [LicenseProviderAttribute(typeof(ImapsExtraValues))]
    public class Imaps : Component, ips62c31ax {
        internal ips62c31a5 obj = null;
        
        
        private License lob = null;
        private static readonly object licenseManagerLock = new object();
        /// <summary>
        /// Reading HttpContext.Current is kept inside its own method so that GetHttpContext can
        /// catch anything that fails when the member is touched.
        /// </summary>
        private static object GetHttpContextBase() {
            object o = HttpContext.Current;
            return o;
        }

        /// <summary>
        /// Returns null outside ASP.NET, and also when the web context cannot be read at all.
        /// </summary>
        private static object GetHttpContext() {
            try {
                return GetHttpContextBase();
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Returns true only during a web request whose client address equals this host's first
        /// resolved address, or starts with "127.0.0.". Outside a web request, and whenever
        /// resolving or reading the request throws, it returns false.
        /// </summary>
        private static bool FromLocalHostBase() {
            object ctx = GetHttpContext();
            if (ctx != null) {
                try{
                    HttpContext hctx;
                    string localip4;
                    hctx = (HttpContext) ctx;
                    localip4 = Dns.Resolve(Dns.GetHostName()).AddressList[0].ToString();
                    if (hctx.Request.UserHostAddress.Equals(localip4)) {
                        return true;
                    }
                    if (hctx.Request.UserHostAddress.StartsWith("127.0.0.")) {
                        return true;
                    }
                }
				catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// A second catch layer, so that the license check never fails because of the localhost
        /// test itself.
        /// </summary>
        private static bool FromLocalHost() {
            try{
                return FromLocalHostBase();
            } catch {
            }
            return false;
        }
        public Imaps() : 
                this(null, null) {
        }

        public Imaps(IContainer container) : 
                this(container, null) {
        }

        public Imaps(string initstr) : 
                this(null, initstr) {
        }

        /// <summary>
        /// All the other constructors lead here. The steps run in this order: join the container,
        /// create the engine and load the default property values, then check the license. A null
        /// initstr means that no runtime license string was supplied.
        /// </summary>
        public Imaps(IContainer container, string initstr) {
            string runtimeLicense = initstr;
            if (container != null) {
                container.Add(this);
            }
            try {
                // The same object is passed twice, probably once as the event sink and once as the
                // SSL callback target. This one instance implements both ips62c31b6 and ips62c31s,
                // and the explicit interface methods below are the ones the engine calls back.
                obj = new ips62c31a5(this, this);
                // The indexers hold the engine reference they are given here, so they have to be
                // built after obj exists. Assigning a new engine later would leave them reading
                // from the old one.
                MessageBCc = new MessageBCcIndexer(obj);
                MessageCc = new MessageCcIndexer(obj);
                MessageTo = new MessageToIndexer(obj);
                ((ips62c31bp)(obj)).m(0);
                obj.ah(ips62c31b.a(((string)(""))));
                obj.ae(ips62c31b.a(((string)(""))));
                ((ips62c31i)(obj)).r(0);
                ((ips62c31i)(obj)).q(0);
                obj.af(ips62c31b.a(((string)(""))));
                obj.ac(ips62c31b.a(((string)(""))));
                // Loads the defaults that the DefaultValue attributes advertise: "Inbox" for
                // Mailbox, 0 for the numeric and enum settings, and empty strings for the text
                // settings. If one of these changes, the matching attribute must change with it,
                // or the designer will treat the new value as a non-default and serialize it.
                obj.k(ips62c31b.a(((string)("Inbox"))));
                obj.x(ips62c31b.a(((string)(""))));
                obj.q(ips62c31b.a(((string)(""))));
                obj.v(ips62c31b.a(((string)(""))));
                obj.m(ips62c31b.a(((string)(""))));
                obj.aa(ips62c31b.a(((string)(""))));
                ((ips62c31i)(obj)).n(ips62c31a.b(ips62c31b.a(((string)("MY")))));
                obj.aj(ips62c31b.a(((string)(""))));
                obj.p(0);
                obj.p(ips62c31b.a(((string)(""))));
                ((ips62c31i)(obj)).n(0);
                // 60 matches the DefaultValue(60) on Timeout and is measured in seconds.
                obj.a5(60);
                obj.o(ips62c31b.a(((string)(""))));
            }
			catch (ips62c31g)
            {
            }
            // An explicit runtime license string takes priority, and with one present the
            // LicenseManager path is never entered.
            if (runtimeLicense != null) {
                ips62c31aj.a(31, typeof(Imaps), runtimeLicense);
            }
            else {
                // Requests that come from this machine skip license validation entirely. In that
                // case lob stays null, and nothing is disposed for it later.
                if (!FromLocalHost()) {
                    // Inside a web request at run time, validation runs against a custom
                    // LicenseContext. Everywhere else, which covers design time and desktop use,
                    // it goes through the default context.
                    if (((GetHttpContext() != null) 
                                && (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime))) {
                        // LicenseManager.CurrentContext is process-wide state. Locking on
                        // typeof(LicenseManager) keeps other instances from swapping the context
                        // while this one is using it.
                        lock (typeof(LicenseManager)) {
                            LicenseContext salvaged = LicenseManager.CurrentContext;
                            try {
                                LicenseManager.CurrentContext = new ips62c31a8();
                                // The context is locked so that other code cannot replace it
                                // during Validate. The matching unlock in the finally block uses
                                // the same key object, which is required for UnlockContext to
                                // succeed.
                                LicenseManager.LockContext(licenseManagerLock);
                                LicenseManager.Validate(typeof(Imaps), this);
                            }
							catch (System.Exception)
                            {
                                // If validation fails, the failure is recorded through the runtime
                                // license routine with a state of 0 and is not allowed to escape
                                // the constructor.
                                int licenseState = 0;
                                ips62c31aj.a(31, typeof(Imaps), ref licenseState);
                            }
							finally
                            {
                                // Unlocking must happen before the previous context is restored,
                                // because setting CurrentContext while the context is locked
                                // throws.
                                LicenseManager.UnlockContext(licenseManagerLock);
                                LicenseManager.CurrentContext = salvaged;
                            }
                        }
                    }
                    else {
                        // Validate throws LicenseException when no valid license is found, and
                        // that exception propagates out of the constructor on this path. The
                        // License it returns is kept so that it can be disposed later.
                        lob = LicenseManager.Validate(typeof(Imaps), this);
                    }
                }
            }
        }
        
        /// <summary>
        /// The license is disposed before the engine, and lob is nulled so that a second Dispose
        /// call will not dispose it again.
        /// </summary>
        private void MyDispose() {
            if (lob != null) {
                lob.Dispose();
                lob = null;
            }
            obj.Dispose();
        }
        
        /// <summary>
        /// base.Dispose runs in the finally block, so the Component is still removed from its
        /// container even if releasing the engine throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                MyDispose();
            }
			finally
            {
                base.Dispose(disposing);
            }
        }
        
        /// <summary>
        /// The credits for the component.
        /// </summary>
        public string About {
            // The getter always returns an empty string, and the setter ignores whatever it is
            // given.
            get {
                return "";
            }
            set {
            }
        }
        
        // --- Events ---
        
        private OnConnectionStatusHandler connectionStatusHandler;
        /// <summary>
        /// Every add and remove accessor is synchronized on this instance, so subscribing from
        /// several threads does not lose handlers.
        /// </summary>
        public event OnConnectionStatusHandler OnConnectionStatus {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                connectionStatusHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                connectionStatusHandler -= value;
            }
        }
        
        private OnEndTransferHandler endTransferHandler;
        public event OnEndTransferHandler OnEndTransfer {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                endTransferHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                endTransferHandler -= value;
            }
        }
        
        private OnErrorHandler errorHandler;
        public event OnErrorHandler OnError {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                errorHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                errorHandler -= value;
            }
        }
        
        private OnMailboxACLHandler mailboxACLHandler;
        public event OnMailboxACLHandler OnMailboxACL {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                mailboxACLHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                mailboxACLHandler -= value;
            }
        }
        
        private OnMailboxListHandler mailboxListHandler;
        public event OnMailboxListHandler OnMailboxList {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                mailboxListHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                mailboxListHandler -= value;
            }
        }
        
        private OnMessageInfoHandler messageInfoHandler;
        public event OnMessageInfoHandler OnMessageInfo {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                messageInfoHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                messageInfoHandler -= value;
            }
        }
        
        private OnMessagePartHandler messagePartHandler;
        public event OnMessagePartHandler OnMessagePart {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                messagePartHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                messagePartHandler -= value;
            }
        }
        
        private OnPITrailHandler piTrailHandler;
        public event OnPITrailHandler OnPITrail {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                piTrailHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                piTrailHandler -= value;
            }
        }
        
        private OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;
        public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                sslServerAuthenticationHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                sslServerAuthenticationHandler -= value;
            }
        }
        
        private OnSSLStatusHandler sslStatusHandler;
        public event OnSSLStatusHandler OnSSLStatus {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                sslStatusHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                sslStatusHandler -= value;
            }
        }
        
        private OnStartTransferHandler startTransferHandler;
        public event OnStartTransferHandler OnStartTransfer {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                startTransferHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                startTransferHandler -= value;
            }
        }
        
        private OnTransferHandler transferHandler;
        public event OnTransferHandler OnTransfer {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                transferHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                transferHandler -= value;
            }
        }
        
        /// <summary>
        /// When this is null, or when the call is already on the control's thread, events are
        /// raised on whatever thread the engine is using.
        /// </summary>
        private Control invoker;
        
        /// <summary>
        /// The control through which events are marshalled to the UI thread.
        /// </summary>
        [BrowsableAttribute(true)]
        public Control InvokeThrough {
            get {
                return invoker;
            }
            set {
                invoker = value;
            }
        }
        
        /// <summary>
        /// Runs an event handler and routes any exception it throws. When InvokeThrough is set and
        /// the caller is not on that control's thread, the handler is queued to the control's
        /// thread with (this, args) and this method polls every 10 ms until it completes, so the
        /// event stays synchronous for the caller. Otherwise callDirect runs the handler on the
        /// current thread. Whatever the handler throws is wrapped in ips62c31g, and it is rethrown
        /// only when obj.c7() is false; when c7() is true the exception is dropped and the
        /// operation in progress carries on.
        /// </summary>
        private void FireEvent(Delegate handler, EventArgs args, Action callDirect) {
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    IAsyncResult result = invoker.BeginInvoke(handler, new object[] { this, args });
                    while (!result.IsCompleted) {
                        result.AsyncWaitHandle.WaitOne(10, false);
                    }
                    // EndInvoke rethrows, on this thread, any exception the handler threw on the
                    // control's thread, so the catch below sees it just as it would on the direct
                    // path.
                    invoker.EndInvoke(result);
                }
                else {
                    callDirect();
                }
            }
            catch (Exception ex) {
                ips62c31g wrapped = new ips62c31g(ex);
                if (!obj.c7()) {
                    throw wrapped;
                }
            }
        }
        
        /// <summary>
        /// Each ips62c31b6 and ips62c31s method below follows one pattern. It does nothing when no
        /// handler is attached. Otherwise it copies the engine values into a new args object,
        /// converting ips62c31b values to strings, and then fires the event through FireEvent.
        /// </summary>
        void ips62c31b6.a(ips62c31b connectionEvent, int statusCode, ips62c31b description) {
            if (connectionStatusHandler != null) {
                ImapsConnectionStatusEventArgs e = new ImapsConnectionStatusEventArgs();
                e._ConnectionEvent = ips62c31b.a(connectionEvent);
                e._StatusCode = statusCode;
                e._Description = ips62c31b.a(description);
                // The lambda reads the handler field again when it runs, so a handler removed in
                // the meantime is no longer called directly.
                FireEvent(connectionStatusHandler, e, delegate { connectionStatusHandler.Invoke(this, e); });
            }
        }
        
        void ips62c31b6.a() {
            if (endTransferHandler != null) {
                ImapsEndTransferEventArgs e = new ImapsEndTransferEventArgs();
                FireEvent(endTransferHandler, e, delegate { endTransferHandler.Invoke(this, e); });
            }
        }
        
        void ips62c31b6.a(int errorCode, ips62c31b description) {
            if (errorHandler != null) {
                ImapsErrorEventArgs e = new ImapsErrorEventArgs();
                e._ErrorCode = errorCode;
                e._Description = ips62c31b.a(description);
                FireEvent(errorHandler, e, delegate { errorHandler.Invoke(this, e); });
            }
        }
        
        void ips62c31b6.a(ips62c31b mailbox, ips62c31b user, ips62c31b rights) {
            if (mailboxACLHandler != null) {
                ImapsMailboxACLEventArgs e = new ImapsMailboxACLEventArgs();
                e._Mailbox = ips62c31b.a(mailbox);
                e._User = ips62c31b.a(user);
                e._Rights = ips62c31b.a(rights);
                FireEvent(mailboxACLHandler, e, delegate { mailboxACLHandler.Invoke(this, e); });
            }
        }
        
        void ips62c31b6.b(ips62c31b mailbox, ips62c31b separator, ips62c31b flags) {
            if (mailboxListHandler != null) {
                ImapsMailboxListEventArgs e = new ImapsMailboxListEventArgs();
                e._Mailbox = ips62c31b.a(mailbox);
                e._Separator = ips62c31b.a(separator);
                e._Flags = ips62c31b.a(flags);
                FireEvent(mailboxListHandler, e, delegate { mailboxListHandler.Invoke(this, e); });
            }
        }
        
        void ips62c31b6.a(ips62c31b messageId, ips62c31b subject, ips62c31b messageDate, ips62c31b from, ips62c31b flags, int size) {
            if (messageInfoHandler != null) {
                ImapsMessageInfoEventArgs e = new ImapsMessageInfoEventArgs();
                e._MessageId = ips62c31b.a(messageId);
                e._Subject = ips62c31b.a(subject);
                e._MessageDate = ips62c31b.a(messageDate);
                e._From = ips62c31b.a(from);
                e._Flags = ips62c31b.a(flags);
                e._Size = size;
                FireEvent(messageInfoHandler, e, delegate { messageInfoHandler.Invoke(this, e); });
            }
        }
        
        void ips62c31b6.a(ips62c31b partId, int size, ips62c31b contentType, ips62c31b filename, ips62c31b contentEncoding, ips62c31b parameters, ips62c31b multipartMode) {
            if (messagePartHandler != null) {
                ImapsMessagePartEventArgs e = new ImapsMessagePartEventArgs();
                e._PartId = ips62c31b.a(partId);
                e._Size = size;
                e._ContentType = ips62c31b.a(contentType);
                e._Filename = ips62c31b.a(filename);
                e._ContentEncoding = ips62c31b.a(contentEncoding);
                e._Parameters = ips62c31b.a(parameters);
                e._MultipartMode = ips62c31b.a(multipartMode);
                FireEvent(messagePartHandler, e, delegate { messagePartHandler.Invoke(this, e); });
            }
        }
        
        /// <summary>
        /// direction is passed through unchanged from the engine.
        /// </summary>
        void ips62c31b6.b(int direction, ips62c31b message) {
            if (piTrailHandler != null) {
                ImapsPITrailEventArgs e = new ImapsPITrailEventArgs();
                e._Direction = direction;
                e._Message = ips62c31b.a(message);
                FireEvent(piTrailHandler, e, delegate { piTrailHandler.Invoke(this, e); });
            }
        }
        
        /// <summary>
        /// Raises OnSSLServerAuthentication. accept is a one-element array used as an in/out slot:
        /// its value is copied into the event args before the handler runs, and the handler's
        /// decision is written back afterwards. With no handler attached, accept[0] is left exactly
        /// as the caller passed it.
        /// </summary>
        void ips62c31s.a2(byte[] certEncoded, ips62c31b certSubject, ips62c31b certIssuer, ips62c31b status, bool[] accept) {
            if (sslServerAuthenticationHandler != null) {
                ImapsSSLServerAuthenticationEventArgs e = new ImapsSSLServerAuthenticationEventArgs();
                e._CertEncodedB = certEncoded;
                e._CertSubject = ips62c31b.a(certSubject);
                e._CertIssuer = ips62c31b.a(certIssuer);
                e._Status = ips62c31b.a(status);
                e._Accept = accept[0];
                FireEvent(sslServerAuthenticationHandler, e, delegate { sslServerAuthenticationHandler.Invoke(this, e); });
                // This write-back must come after FireEvent returns, because the marshalled path
                // only returns once the handler has finished. If FireEvent throws, this line is
                // skipped and accept[0] keeps its incoming value.
                accept[0] = e._Accept;
            }
        }
        
        void ips62c31s.a1(ips62c31b message) {
            if (sslStatusHandler != null) {
                ImapsSSLStatusEventArgs e = new ImapsSSLStatusEventArgs();
                e._Message = ips62c31b.a(message);
                FireEvent(sslStatusHandler, e, delegate { sslStatusHandler.Invoke(this, e); });
            }
        }
        
        void ips62c31b6.b() {
            if (startTransferHandler != null) {
                ImapsStartTransferEventArgs e = new ImapsStartTransferEventArgs();
                FireEvent(startTransferHandler, e, delegate { startTransferHandler.Invoke(this, e); });
            }
        }
        
        /// <summary>
        /// bytesTransferred is a long, so transfers larger than 2 GB are counted without overflow.
        /// </summary>
        void ips62c31b6.a(long bytesTransferred, ips62c31b text) {
            if (transferHandler != null) {
                ImapsTransferEventArgs e = new ImapsTransferEventArgs();
                e._BytesTransferred = bytesTransferred;
                e._Text = ips62c31b.a(text);
                FireEvent(transferHandler, e, delegate { transferHandler.Invoke(this, e); });
            }
        }
        
        public delegate void OnConnectionStatusHandler(object sender, ImapsConnectionStatusEventArgs e);
        
        public delegate void OnEndTransferHandler(object sender, ImapsEndTransferEventArgs e);
        
        public delegate void OnErrorHandler(object sender, ImapsErrorEventArgs e);
        
        public delegate void OnMailboxACLHandler(object sender, ImapsMailboxACLEventArgs e);
        
        public delegate void OnMailboxListHandler(object sender, ImapsMailboxListEventArgs e);
        
        public delegate void OnMessageInfoHandler(object sender, ImapsMessageInfoEventArgs e);
        
        public delegate void OnMessagePartHandler(object sender, ImapsMessagePartEventArgs e);
        
        public delegate void OnPITrailHandler(object sender, ImapsPITrailEventArgs e);
        
        public delegate void OnSSLServerAuthenticationHandler(object sender, ImapsSSLServerAuthenticationEventArgs e);
        
        public delegate void OnSSLStatusHandler(object sender, ImapsSSLStatusEventArgs e);
        
        public delegate void OnStartTransferHandler(object sender, ImapsStartTransferEventArgs e);
        
        public delegate void OnTransferHandler(object sender, ImapsTransferEventArgs e);
        
        /// <summary>
        ///   <para>When connecting, this property controls how the component should authenticate to the email server.</para>
        /// </summary>
        /// <remarks>
        ///   By default, the component will use the first mechanism it recognizes (in the order as they appear here) specified as supported by the server. If this property is set to any value other than amNone, that mechanism will be forced. The following mechanisms may be forced:
        ///   <ul>
        ///   <li><b>amNone</b>: (Default) The most secure mechanism supported by the server will be used when authenticating with the server.</li>
        ///   <li><b>amUser</b>: The USER and PASS commands will be used to authenticate with the server. Password authentication can be used with both clear and SSL channels, however since the password is placed on the wire as clear text, its use over clear channels is not recommended. The SSL argument to the connect method can specify whether the connection should be made over a secure SSL channel.</li>
        ///   <li><b>amLogin</b>: The LOGIN command and username and password will be used to authenticate with the server. LOGIN authentication can be used with both clear and SSL channels, however since the password is placed on the wire as clear text, its use over clear channels is not recommended. The SSL argument to the connect method can specify whether the connection should be made over a secure SSL channel.</li>
        ///   <li><b>amPlain</b>: The AUTHENTICATE PLAIN command and security mechanism will be used to authenticate with the server. PLAIN authentication can be used with both clear and SSL channels, however since the password is placed on the wire as clear text, its use over clear channels is not recommended. The SSL argument to the connect method can specify whether the connection should be made over a secure SSL channel.</li>
        ///   <li><b>amCramMD5</b>: The AUTHENTICATE CRAM-MD5 command and security mechanism will be used to authenticate with the server. CRAM-MD5 authentication is available with both the clear and SSL channels. The password is hashed with the session challenge prior to transmission, therefore it is not susceptible to replay attacks as is PLAIN and USER authentication. However, because it does not render a strong key it probably does not provide a sufficient level of security to be used by itself. Over an SSL channel, however, CRAM-MD5 authentication is quite secure. The SSL argument to the connect method can specify whether the connection should be made over a secure SSL channel.</li>
        ///   <li><b>amCramMD5NoHash</b>: The AUTHENTICATE CRAM-MD5 command and security mechanism will be used to authenticate with the server, but without hashing the password with the session challenge prior to transmission. Hashing the password with the channel in CRAM-MD5 authentication is to prevent sending the password over the wire and also to prevent replay attacks from being successful. For certain intermediary software, this form of authentication is not possible, and so this mode can be forced. Over a clear or hostile channel, this form of authentication is not more secure than PLAIN or USER. The SSL argument to the connect method can specify whether the connection should be made over a secure SSL channel.</li>
        ///   <li><b>amDigestMD5</b>: The component sends the AUTHENTICATE DIGEST-MD5 command to the server to begin DIGEST-MD5 authentication.</li>
        ///   <li><b>amGssApi</b>: The component sends the AUTHENTICATE command to begin the GSSAPI authentication process and specifies "Kerberos_V5" as the GSSAPI security mechanism.</li>
        ///   <li><b>amNtlm</b>: The component sends an NTLM handshake to the server and validates the NTLM handshake sent by the server. If the server supports SSL, the client can request a secure connection with the connect method's SSL parameter.</li>
        ///   <li><b>amXOAuth2</b>: The component sends an XOAUTH2 handshake to the provided endpoint in the form of a JSON Web Token using the user-provided email and OAuth 2.0 access token.</li>
        ///   </ul>
        /// </remarks>
        [DefaultValueAttribute(0)]
        public ImapsAuthMechanisms AuthMechanism {
            get {
                // The engine stores the mechanism as an int, and the enum is cast straight from
                // it. That means its numeric values must line up with the engine's codes.
                return ((ImapsAuthMechanisms)(((ips62c31bp)(obj)).b8()));
            }
            // Every setter in this class converts ips62c31g into IPWorksSSLImapsException, so
            // callers only ever see the public exception type.
            set {
                try {
                    ((ips62c31bp)(obj)).m(((int)(value)));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>IMAP command as specified by the IMAP RFC.</para>
        /// </summary>
        /// <remarks>
        ///   The IMAP Command property is for sending IMAP commands directly to the mail server. A command is composed of one or more line-command pairs. Line-command pairs are separated by CR-LF (Chr(13) + Chr(10)) pairs. Command lines are restricted to 512 bytes including the terminating CR-LF pair.
        ///   
        ///   The IMAP Command property is not meant for storing a result, and is write-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string Command {
            // Write-only: there is no getter, and the reply can be read from LastReply instead.
            set {
                try {
                    obj.u(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Opens or closes a connection to the email server.</para>
        /// </summary>
        /// <remarks>
        ///   This property can be used to connect and disconnect from the specified email server by setting its value to true or false respectively.
        ///   
        ///   In general, is recommended to use Connect and Disconnect instead to connect and disconnect from a mail server. In the odd case that a finer level of control is needed, use Connected in conjunction with Connect or Disconnect.
        /// </remarks>
        [DefaultValueAttribute(false)]
        public bool Connected {
            get {
                // The getter reports the engine's state directly, and because it has no try block,
                // a failure here is not converted to the public exception type.
                return ((bool)(obj.cn()));
            }
            set {
                try {
                    ((ips62c31i)(obj)).g(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Specifies the index of the byte to end a transfer at.</para>
        /// </summary>
        /// <remarks>
        ///   The EndByte property is set to the byte index that the caller wants the transfer to end at. A value of 0 indicates the whole transfer will be downloaded.
        /// </remarks>
        [DefaultValueAttribute(0)]
        public int EndByte {
            get {
                return obj.bq();
            }
            set {
                try {
                    // 0 means the transfer runs to the end of the data. Together with StartByte it
                    // selects a byte range of the fetch.
                    obj.d(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Contains the address of the firewall machine.</para>
        /// </summary>
        /// <remarks>
        ///   When FirewallType has been set to a valid type, such as cftTunnel, FirewallHost should contain the address of the firewall machine. If a port number is required after the address, set FirewallPort.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string FirewallHost {
            get {
                return ips62c31b.a(obj.cq());
            }
            set {
                try {
                    obj.ah(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Contains a password if the firewall requires authentication.</para>
        /// </summary>
        /// <remarks>
        ///   If the firewall requires authentication, the component will automatically submit the credentials in FirewallPassword and FirewallUser when FirewallType has been set to a valid type (such as cftTunnel).
        /// </remarks>
        [DefaultValueAttribute("")]
        public string FirewallPassword {
            get {
                return ips62c31b.a(obj.cy());
            }
            set {
                try {
                    obj.ae(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>The Transport port for the FirewallHost.</para>
        /// </summary>
        /// <remarks>
        ///   This property indicates the Port for the value set in the FirewallHost property. This property, along with FirewallHost, FirewallPassword, FirewallUser, and FirewallType describes the firewall the component will connect through in order to reach the destination host. The firewall is disabled by default. Setting the FirewallHost and FirewallType properties (such as cftTunnel) enables the firewall functionality.
        /// </remarks>
        [DefaultValueAttribute(0)]
        public int FirewallPort {
            get {
                return obj.cw();
            }
            set {
                try {
                    ((ips62c31i)(obj)).r(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Determines the type of firewall to connect through.</para>
        /// </summary>
        /// <remarks>
        ///   If the component is deployed behind a firewall, FirewallType, FirewallHost, and FirewallPort should be set to tell the component which firewall type, machine, and port to traverse. The component supports several firewall types including SOCKS 4 and 5, Web Proxy (CONNECT, GET, or POST), and Tunneling. The firewall is disabled by default.
        /// </remarks>
        [DefaultValueAttribute(0)]
        public ImapsFirewallTypes FirewallType {
            get {
                return ((ImapsFirewallTypes)(obj.cz()));
            }
            set {
                try {
                    ((ips62c31i)(obj)).q(((int)(value)));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Contains a user name if the firewall requires authentication.</para>
        /// </summary>
        /// <remarks>
        ///   This property contains a username the component can use to authenticate itself with the firewall. The component will automatically submit the username and password specified when FirewallType is set to a valid type such as cftTunnel. By default, the FirewallUser property is empty.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string FirewallUser {
            get {
                return ips62c31b.a(obj.cf());
            }
            set {
                try {
                    obj.af(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Returns true when the component is idle or false otherwise.</para>
        /// </summary>
        /// <remarks>
        ///   This property indicates whether any component activity is currently taking place. The value is false when the component is active and true when it is idle.
        /// </remarks>
        [DefaultValueAttribute(true)]
        public bool Idle {
            get {
                return ((bool)(obj.aa()));
            }
        }
        
        /// <summary>
        ///   <para>Shows the last reply received from the server.</para>
        /// </summary>
        [DefaultValueAttribute("")]
        public string LastReply {
            get {
                return ips62c31b.a(obj.cb());
            }
        }
        
        /// <summary>
        ///   <para>Determines the filename under which inbox mail will be stored.</para>
        /// </summary>
        /// <remarks>
        ///   If this property is empty when a message is being downloaded, the message will be delivered through MessageText.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string LocalFile {
            get {
                return ips62c31b.a(obj.cc());
            }
            set {
                try {
                    obj.ac(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>This property specifies which network interface to bind to.</para>
        /// </summary>
        /// <remarks>
        ///   To specify which local interface should be used when making or accepting connections, set LocalHost to a nonempty string. The IP address of a local interface should be assigned to LocalHost.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string LocalHost {
            get {
                return ips62c31b.a(obj.cg());
            }
            set {
                try {
                    obj.ag(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>This property defines the current mailbox.</para>
        /// </summary>
        /// <remarks>
        ///   Before using any commands the user must first call <b>SelectMailbox</b> or <b>ExamineMailbox</b> to select the Mailbox that is to be used. These commands will ensure that the Mailbox property is set to a valid mailbox. It is ok for the Mailbox property to specify a mailbox that has not yet been opened for use. However, it is not ok for the Mailbox property to specify a mailbox that does not exist.
        /// </remarks>
        [DefaultValueAttribute("Inbox")]
        public string Mailbox {
            get {
                return ips62c31b.a(obj.b6());
            }
            set {
                try {
                    obj.k(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>This property specifies to the flags set for a mailbox.</para>
        /// </summary>
        /// <remarks>
        ///   This property specifies the flags set for the selected Mailbox.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MailboxFlags {
            get {
                return ips62c31b.a(obj.by());
            }
        }
        
        /// <summary>
        ///   <para>Determines the port to be used for mail.</para>
        /// </summary>
        /// <remarks>
        ///   The MailPort property indicates the port number used for IMAP mail sessions. The mail host is specified by <b>MailServer</b>.
        /// </remarks>
        [DefaultValueAttribute(143)]
        public int MailPort {
            get {
                return obj.bh();
            }
            set {
                try {
                    obj.l(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Specifies the mail server or host.</para>
        /// </summary>
        /// <remarks>
        ///   The MailServer property holds a fully qualified domain name or IP address of the IMAP server to connect to. The component will connect to this server when <b>Connect</b> is called. The default value is an empty string.
        ///   
        ///   The port of this server is specified by MailPort and defaults to a value of 143.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MailServer {
            get {
                return ips62c31b.a(obj.bk());
            }
            set {
                try {
                    obj.x(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        /// An array of strings representing the bcc recipients of the message.
        /// </summary>
        public class MessageBCcIndexer {
            private ips62c31a5 obj;
            /// <summary>
            /// Takes object rather than ips62c31a5 and casts it. Any other type fails immediately
            /// with InvalidCastException.
            /// </summary>
            internal MessageBCcIndexer(object obj) {
                this.obj = (ips62c31a5)obj;
            }

            /// <summary>
            /// Read-only by position. The valid range of index is decided by the engine, and an
            /// out-of-range index surfaces as IPWorksSSLImapsException only if the engine signals
            /// it with ips62c31g.
            /// </summary>
            public string this[int index]  {
                get {
                    try {
                        return ips62c31b.a(obj.h(index));
                    }
					catch (ips62c31g __ex) {
                        throw new IPWorksSSLImapsException(__ex);
                    }
                }
            }
        }

        /// <summary>
        /// The setter allows the indexer to be replaced, and a null assigned here will make later
        /// reads through MessageBCc throw.
        /// </summary>
        private MessageBCcIndexer _MessageBCc;
        public MessageBCcIndexer MessageBCc {
            get {
                return this._MessageBCc;
            }
            set {
                this._MessageBCc = value;
            }
        }
        
        /// <summary>
        /// An array of strings representing the cc recipients of the message.
        /// </summary>
        public class MessageCcIndexer {
            private ips62c31a5 obj;
            internal MessageCcIndexer(object obj) {
                this.obj = (ips62c31a5)obj;
            }

            public string this[int index]  {
                get {
                    try {
                        return ips62c31b.a(obj.f(index));
                    }
					catch (ips62c31g __ex) {
                        throw new IPWorksSSLImapsException(__ex);
                    }
                }
            }
        }

        private MessageCcIndexer _MessageCc;
        public MessageCcIndexer MessageCc {
            get {
                return this._MessageCc;
            }
            set {
                this._MessageCc = value;
            }
        }
        
        /// <summary>
        ///   <para>Contains the content encoding used on the inbox message contents.</para>
        /// </summary>
        /// <remarks>
        ///   This property is populated with the content encoding used on the message or message part. This property is updated after FetchMessageText or FetchMessagePart are called.
        ///   
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageContentEncoding {
            get {
                return ips62c31b.a(obj.bu());
            }
        }
        
        /// <summary>
        ///   <para>Contains the content type of inbox message contents.</para>
        /// </summary>
        /// <remarks>
        ///   This property is populated with the content type of the message or message part. This property is updated after FetchMessageText or FetchMessagePart are called.
        ///   
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageContentType {
            get {
                return ips62c31b.a(obj.bv());
            }
        }
        
        /// <summary>
        ///   <para>Total number of messages in the selected mailbox.</para>
        /// </summary>
        /// <remarks>
        ///   This property contains the total number of messages in the selected mailbox.
        ///   
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute(0)]
        public int MessageCount {
            get {
                return obj.bi();
            }
        }
        
        /// <summary>
        ///   <para>Contains the date of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageDate {
            get {
                return ips62c31b.a(obj.bp());
            }
        }
        
        /// <summary>
        ///   <para>This property shows the time the message was delivered to the server.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageDeliveryTime {
            get {
                return ips62c31b.a(obj.a0());
            }
        }
        
        /// <summary>
        ///   <para>Flags set on the current message.</para>
        /// </summary>
        /// <remarks>
        ///   Flags are used to mark messages as deleted, read, etc. To unset flags on a message call <b>UnsetMessageFlags</b>. To add flags to a message without affecting existing flags call <b>AddMessageFlags</b>.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageFlags {
            get {
                return ips62c31b.a(obj.bd());
            }
            set {
                try {
                    obj.t(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Contains the "From:" header of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageFrom {
            get {
                return ips62c31b.a(obj.bb());
            }
        }
        
        /// <summary>
        ///   <para>This property controls the headers of the message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is used to read or set the full headers of the message.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageHeaders {
            get {
                return ips62c31b.a(obj.b4());
            }
            set {
                try {
                    obj.r(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Contains the Message ID header of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageId {
            get {
                return ips62c31b.a(obj.ar());
            }
        }
        
        /// <summary>
        ///   <para>Contains the In-Reply-To header of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageInReplyTo {
            get {
                return ips62c31b.a(obj.b2());
            }
        }
        
        /// <summary>
        ///   <para>Contains the network id of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageNetId {
            get {
                return ips62c31b.a(obj.ba());
            }
        }
        
        /// <summary>
        ///   <para>Contains the "Reply-To:" header of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageReplyTo {
            get {
                return ips62c31b.a(obj.av());
            }
        }
        
        /// <summary>
        ///   <para>Contains the "Sender:" header of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageSender {
            get {
                return ips62c31b.a(obj.ak());
            }
        }
        
        /// <summary>
        ///   <para>Identifies a set of messages by sequence number or range.</para>
        /// </summary>
        /// <remarks>
        ///   The users must set this property to identify the mailbox messages that the different model commands will reference. The MessageSet property must be set before using any commands that operate on messages (e.g., FetchMessageInfo, AddMessageFlags, etc.). The message set can be specified in any of the IMAP standard formats for identifying sets of messages.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageSet {
            get {
                return ips62c31b.a(obj.ax());
            }
            set {
                try {
                    // Every message command acts on this set, and its meaning depends on UIDMode:
                    // sequence numbers by default, UIDs when UIDMode is true.
                    obj.q(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Contains the size of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute(0)]
        public int MessageSize {
            get {
                return obj.b0();
            }
        }
        
        /// <summary>
        ///   <para>Contains the Subject header of the current message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is read-only.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageSubject {
            get {
                return ips62c31b.a(obj.z());
            }
        }
        
        /// <summary>
        ///   <para>Headers and body of a message part or mail message.</para>
        /// </summary>
        /// <remarks>
        ///   This property is used to read or set the full text of a message part or the entire message.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string MessageText {
            get {
                return ips62c31b.a(obj.bm());
            }
            set {
                try {
                    obj.y(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        /// An array of strings representing the recipients of the message.
        /// </summary>
        public class MessageToIndexer {
            private ips62c31a5 obj;
            internal MessageToIndexer(object obj) {
                this.obj = (ips62c31a5)obj;
            }

            public string this[int index]  {
                get {
                    try {
                        return ips62c31b.a(obj.c(index));
                    }
					catch (ips62c31g __ex) {
                        throw new IPWorksSSLImapsException(__ex);
                    }
                }
            }
        }

        private MessageToIndexer _MessageTo;
        public MessageToIndexer MessageTo {
            get {
                return this._MessageTo;
            }
            set {
                this._MessageTo = value;
            }
        }
        
        /// <summary>
        ///   <para>Identifies the mime part to access (FetchMessagePart).</para>
        /// </summary>
        /// <remarks>
        ///   The PartId property identifies a message part ID that the user wants to retrieve (by calling FetchMessagePart). Using this property, the user can see and access parts of a multipart message, or nested message parts.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string PartId {
            get {
                return ips62c31b.a(obj.bo());
            }
            set {
                try {
                    obj.l(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Contains a password if the IMAP server requires authentication.</para>
        /// </summary>
        /// <remarks>
        ///   Passwords are only required if the mail server requires authentication. In those cases, this property is set to a password. Password authentication is usually done before any other action, and after the User property has been set.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string Password {
            get {
                return ips62c31b.a(obj.aq());
            }
            set {
                try {
                    obj.v(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>When true, messages are fetched without changing their flags on the server.</para>
        /// </summary>
        [DefaultValueAttribute(false)]
        public bool PeekMode {
            get {
                return ((bool)(obj.au()));
            }
            set {
                try {
                    obj.a(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        /// Counts the messages marked recent in the selected mailbox. CheckMailbox refreshes this
        /// value.
        /// </summary>
        [DefaultValueAttribute(0)]
        public int RecentMessageCount {
            get {
                return obj.am();
            }
        }
        
        /// <summary>
        ///   <para>Identifies the search criteria for SearchMailbox.</para>
        /// </summary>
        [DefaultValueAttribute("")]
        public string SearchCriteria {
            get {
                return ips62c31b.a(obj.an());
            }
            set {
                try {
                    obj.m(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>If the IMAP server supports SORT this string identifies the sort order of the messages.</para>
        /// </summary>
        [DefaultValueAttribute("")]
        public string SortCriteria {
            get {
                return ips62c31b.a(obj.bn());
            }
            set {
                try {
                    obj.aa(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</para>
        /// </summary>
        public byte[] SSLAcceptServerCertB{
            // The byte and string forms share one engine field, obj.cd(), so setting either one
            // replaces the other.
            get {
                return ((byte[])(obj.cd()));
            }
            set {
                try {
                    ((ips62c31i)(obj)).e(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        [BrowsableAttribute(true)]
        public string SSLAcceptServerCert {
            get {
                // Converts the stored bytes to a string through ips62c31i.a. The setter uses the
                // reverse conversion, so the string form goes through that helper's encoding in
                // both directions.
                return nsoftware.core.j2cs.ips62c31i.a(((byte[])(obj.cd())));
            }
            set {
                try {
                    ((ips62c31i)(obj)).e(nsoftware.core.j2cs.ips62c31i.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        /// Stores only value[offset .. offset+length) without copying the whole array first.
        /// Checking the range against the array is left to the engine.
        /// </summary>
        public void SetSSLAcceptServerCert(byte[] value, int offset, int length) {
            try {
                ((ips62c31i)(obj)).c(value, offset, length);
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>This is the certificate (PEM/base64 encoded).</para>
        /// </summary>
        /// <remarks>
        ///   Certificate to be loaded, in PEM/base64 format.
        /// </remarks>
        public byte[] SSLCertEncodedB{
            // Shares the field obj.ci() with SSLCertEncoded.
            get {
                return ((byte[])(obj.ci()));
            }
            set {
                try {
                    ((ips62c31i)(obj)).c(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        /// <summary>
        /// Hidden in the designer, unlike the other string forms, so that the certificate is not
        /// displayed there.
        /// </summary>
        [BrowsableAttribute(false)]
        public string SSLCertEncoded {
            get {
                return nsoftware.core.j2cs.ips62c31i.a(((byte[])(obj.ci())));
            }
            set {
                try {
                    ((ips62c31i)(obj)).c(nsoftware.core.j2cs.ips62c31i.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        public void SetSSLCertEncoded(byte[] value, int offset, int length) {
            try {
                ((ips62c31i)(obj)).a(value, offset, length);
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>The name of the certificate store for the client certificate.</para>
        /// </summary>
        /// <remarks>
        ///   The name of the certificate store for the client certificate. The SSLCertStoreType property denotes the type of the certificate (file) store specified by SSLCertStore. If the store is password protected, specify the password in SSLCertStorePassword.
        ///   
        ///   SSLCertStore is used in conjunction with the SSLCertSubject property to specify client certificates. If SSLCertStore has a value, and SSLCertSubject or SSLCertEncoded is set, a search for a certificate is initiated. Please see the SSLCertSubject property for details.
        ///   
        ///   SSLCertStoreB is also available to set the certificate store for binary data.
        /// </remarks>
        public byte[] SSLCertStoreB{
            // Shares the field obj.o() with SSLCertStore. The constructor sets it to "MY".
            get {
                return ((byte[])(obj.o()));
            }
            set {
                try {
                    ((ips62c31i)(obj)).n(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        [BrowsableAttribute(true)]
        public string SSLCertStore {
            get {
                return nsoftware.core.j2cs.ips62c31i.a(((byte[])(obj.o())));
            }
            set {
                try {
                    ((ips62c31i)(obj)).n(nsoftware.core.j2cs.ips62c31i.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        public void SetSSLCertStore(byte[] value, int offset, int length) {
            try {
                ((ips62c31i)(obj)).b(value, offset, length);
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Password for a password-protected certificate store.</para>
        /// </summary>
        /// <remarks>
        ///   The password for a password-protected certificate store. This property is used in conjunction with SSLCertStore, SSLCertStoreType, and SSLCertSubject properties.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string SSLCertStorePassword {
            get {
                return ips62c31b.a(obj.ae());
            }
            set {
                try {
                    obj.aj(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>The type of certificate store for this certificate.</para>
        /// </summary>
        /// <remarks>
        ///   The type of certificate store for this certificate. The following types are supported:
        ///   <ul>
        ///   <li><b>cstUser</b>: (Default) For Microsoft Platforms the certificate store is read from the user certificate store unless otherwise noted.</li>
        ///   <li><b>cstMachine</b>: For Microsoft Platforms this specifies that the certificate store is a machine store, and not a user store.</li>
        ///   <li><b>cstPFXFile</b>: The certificate store is the name of a PFX (PKCS12) file containing certificates.</li>
        ///   <li><b>cstPFXBlob</b>: The certificate store is a PFX (PKCS#12) encoded certificate store. Use SSLCertStoreB to set the certificate store.</li>
        ///   <li><b>cstPuTTYKeyFile</b>: The certificate store is the name of a file that contains a PuTTY Private Key.</li>
        ///   <li><b>cstPuTTYKeyBlob</b>: The certificate store is a buffer containing a PuTTY Private Key. Use SSLCertStoreB to set the certificate store.</li>
        ///   <li><b>cstPEMKeyFile</b>: The certificate store is the name of a file that contains a PEM-encoded certificate and key.</li>
        ///   <li><b>cstPEMKeyBlob</b>: The certificate store is a buffer containing a PEM-encoded certificate and key. Use SSLCertStoreB to set the certificate store.</li>
        ///   <li><b>cstPublicKeyFile</b>: The certificate store is the name of a file that contains a PEM/Base64 encoded public key - either an RSA PUBLIC KEY or PUBLIC KEY block.</li>
        ///   <li><b>cstPublicKeyBlob</b>: The certificate store is a binary array containing a PEM/Base64 encoded public key - either an RSA PUBLIC KEY or PUBLIC KEY block. Use SSLCertStoreB to set the certificate store.</li>
        ///   <li><b>cstSSHPublicKeyFile</b>: The certificate store is the name of a file that contains a SSH-encoded public key block.</li>
        ///   <li><b>cstSSHPublicKeyBlob</b>: The certificate store is a buffer containing a SSH-encoded public key block. Use SSLCertStoreB to set the certificate store.</li>
        ///   <li><b>cstP7BFile</b>: The certificate store is the name of a PKCS#7 file containing certificates.</li>
        ///   <li><b>cstP7BBlob</b>: The certificate store is a PKCS#7 encoded certificate store. Use SSLCertStoreB to set the certificate store.</li>
        ///   <li><b>cstJWKFile</b>: Used when the certificate store is a JSON Web Key file.</li>
        ///   <li><b>cstJWKBlob</b>: Used when the certificate store is a buffer containing a JSON Web Key. Use SSLCertStoreB to set the certificate store.</li>
        ///   </ul>
        /// </remarks>
        [DefaultValueAttribute(0)]
        public ImapsSSLCertStoreTypes SSLCertStoreType {
            get {
                return ((ImapsSSLCertStoreTypes)(obj.ad()));
            }
            set {
                try {
                    // Only the int value of the enum is passed on, so an undefined enum value
                    // reaches the engine unchecked.
                    obj.p(((int)(value)));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>The subject of the certificate used for client authentication.</para>
        /// </summary>
        /// <remarks>
        ///   The subject of the certificate used for client authentication.
        ///   
        ///   This field may contain a subset of the subject, which will be used to locate a certificate. The search is not case-sensitive.
        ///   
        ///   If no certificates are found matching the search criteria, the client authentication proceeds without using any client certificate.
        ///   
        ///   The special value "*" will cause the first certificate in the certificate store to be used. The special value "" means that no certificate will be used and thus authentication will be performed without a certificate.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string SSLCertSubject {
            get {
                return ips62c31b.a(obj.q());
            }
            set {
                try {
                    obj.p(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>The server certificate for the last established connection.</para>
        /// </summary>
        /// <remarks>
        ///   The server certificate for the last established connection. This property holds information regarding the certificate supplied by the server, if TLS/SSL has been negotiated and the server has supplied a certificate.
        ///   
        ///   SSLServerCertB is also available to retrieve the certificate as a binary array.
        /// </remarks>
        public byte[] SSLServerCertB{
            // Read-only, and it reflects only the last connection that was established.
            get {
                return ((byte[])(obj.cp()));
            }
        }
        [BrowsableAttribute(true)]
        public string SSLServerCert {
            get {
                return nsoftware.core.j2cs.ips62c31i.a(((byte[])(obj.cp())));
            }
        }
        
        /// <summary>
        ///   <para>The status of the server certificate for the last established connection.</para>
        /// </summary>
        /// <remarks>
        ///   The validation result and any additional error information for the last established connection.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string SSLServerCertStatus {
            get {
                return ips62c31b.a(obj.cl());
            }
        }
        
        /// <summary>
        ///   <para>Determines whether a connection starts secured, is upgraded to secured using STARTTLS before transmitting or receiving the email, or is not secured at all.</para>
        /// </summary>
        [DefaultValueAttribute(0)]
        public ImapsSSLStartModes SSLStartMode {
            get {
                return ((ImapsSSLStartModes)(obj.cr()));
            }
            set {
                // The same overloaded n method that sets the store name takes this int, and
                // overload resolution keeps the two apart.
                try {
                    ((ips62c31i)(obj)).n(((int)(value)));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Specifies the index of the byte to start a transfer from.</para>
        /// </summary>
        /// <remarks>
        ///   The StartByte property is set to the byte index that the caller wants the transfer to start from. A value of 0 indicates the whole message will be downloaded.
        /// </remarks>
        [DefaultValueAttribute(0)]
        public int StartByte {
            get {
                // "@as" escapes the C# keyword "as" so that it can be used as a method name.
                return obj.@as();
            }
            set {
                try {
                    obj.e(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>The timeout for the component.</para>
        /// </summary>
        /// <remarks>
        ///   If TimeOut is 0, all actions will be uninterruptable: the component will not allow the program to continue until the action has been completed or has failed. If TimeOut is positive, the component will wait for up to Timeout seconds for any given action.
        /// </remarks>
        [DefaultValueAttribute(60)]
        public int Timeout {
            get {
                return obj.a6();
            }
            set {
                try {
                    // 0 makes operations wait without limit. A positive value gives the number of
                    // seconds allowed for each action.
                    obj.a5(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Specifies whether the component is in UID mode.</para>
        /// </summary>
        /// <remarks>
        ///   The IMAP protocol uses message sequence numbers and message UIDs to identify messages. Message sequence numbers change when messages are deleted.
        ///   
        ///   By default the component uses message sequence numbers when referring to messages in a mailbox. Setting UIDMode to true will force the component to use message UIDs when referring to messages in a mailbox.
        /// </remarks>
        [DefaultValueAttribute(false)]
        public bool UIDMode {
            get {
                // This is the no-argument a5 overload, the getter. The one-argument a5 sets
                // Timeout.
                return ((bool)(obj.a5()));
            }
            set {
                try {
                    obj.c(value);
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Contains the username to login to the IMAP server, usually an email address.</para>
        /// </summary>
        /// <remarks>
        ///   This property contains a valid user name in order to access the specified email server.
        /// </remarks>
        [DefaultValueAttribute("")]
        public string User {
            get {
                return ips62c31b.a(obj.af());
            }
            set {
                try {
                    obj.o(ips62c31b.a(value));
                }
				catch (ips62c31g __ex) {
                    throw new IPWorksSSLImapsException(__ex);
                }
            }
        }
        
        /// <summary>
        ///   <para>Sets or retrieves a configuration setting.</para>
        /// </summary>
        /// <remarks>
        ///   Config is a generic mechanism for setting internal configuration settings in IPWorksSSL. As a user, you can set or retrieve the value of any setting at anytime.
        /// </remarks>
        public string Config(string configurationString) {
            try {
                // The same call both sets and reads a setting, with the format of the string
                // deciding which one happens. The result is returned as a string.
                return ips62c31b.a(obj.am(ips62c31b.a(configurationString)));
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Adds a flag (or flags) to the messages in MessageSet, without affecting existing flags.</para>
        /// </summary>
        public void AddMessageFlags(string flags) {
            try {
                obj.s(ips62c31b.a(flags));
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Appends a message to the end of a mailbox.</para>
        /// </summary>
        public void AppendToMailbox() {
            try {
                obj.ay();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Checks for new messages and updates MessageCount and RecentMessageCount.</para>
        /// </summary>
        public void CheckMailbox() {
            try {
                obj.bf();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Closes the current selected mailbox.</para>
        /// </summary>
        public void CloseMailbox() {
            try {
                obj.y();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Connects to a mail server and authenticates the user to the mail server.</para>
        /// </summary>
        /// <remarks>
        ///   This method is used to connect to a given IMAP server specified by the MailServer property and authenticate the user specified by the User and Password properties. Select a mailbox using SelectMailbox or ExamineMailbox.
        /// </remarks>
        public void Connect() {
            try {
                obj.a2();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Copies messages from the current mailbox to a destination mailbox.</para>
        /// </summary>
        public void CopyToMailbox() {
            try {
                obj.a3();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Creates a new mailbox on the IMAP server.</para>
        /// </summary>
        public void CreateMailbox() {
            try {
                obj.bx();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Deletes the messages in MessageSet from the selected mailbox.</para>
        /// </summary>
        public void DeleteFromMailbox() {
            try {
                obj.br();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Deletes the mailbox specified in the Mailbox property.</para>
        /// </summary>
        public void DeleteMailbox() {
            try {
                obj.be();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Removes an ACL entry (access control) from the mailbox.</para>
        /// </summary>
        public void DeleteMailboxACL(string user) {
            try {
                obj.w(ips62c31b.a(user));
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Disconnects from the IMAP server.</para>
        /// </summary>
        public void Disconnect() {
            try {
                obj.at();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Processes events in the internal message queue.</para>
        /// </summary>
        public void DoEvents() {
            try {
                // Lets queued engine events be dispatched while the caller is waiting.
                obj.c0();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Opens an IMAP mailbox for access (read-only).</para>
        /// </summary>
        /// <remarks>
        ///   This method sets the selected mailbox to the mailbox specified by the Mailbox property. Use SelectMailbox to open a mailbox for read-write access.
        /// </remarks>
        public void ExamineMailbox() {
            try {
                obj.ac();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Deletes any messages marked for deletion in the currently selected mailbox.</para>
        /// </summary>
        public void ExpungeMailbox() {
            try {
                obj.ai();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Fetches the headers of the messages specified in the MessageSet property.</para>
        /// </summary>
        public void FetchMessageHeaders() {
            try {
                obj.b3();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Fetches the data items for the specified message set.</para>
        /// </summary>
        /// <remarks>
        ///   This method is used to fetch the data about messages identified by the MessageSet property and fires OnMessageInfo for every message.
        /// </remarks>
        public void FetchMessageInfo() {
            try {
                obj.a7();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Fetches the part of a MIME message identified by PartId.</para>
        /// </summary>
        public void FetchMessagePart() {
            try {
                obj.aw();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Fetches the text of a message from the server.</para>
        /// </summary>
        public void FetchMessageText() {
            try {
                obj.al();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Retrieves information about a mailbox's access control list.</para>
        /// </summary>
        /// <remarks>
        ///   Each access control entry will fire the OnMailboxACL event.
        /// </remarks>
        public void GetMailboxACL() {
            try {
                obj.b5();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Will interrupt the current operation.</para>
        /// </summary>
        public void Interrupt() {
            try {
                // Cancels the operation currently in progress. The caller should expect that
                // operation to end with an exception.
                obj.bt();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Lists the mailboxes on the server.</para>
        /// </summary>
        /// <remarks>
        ///   The OnMailboxList event fires for each mailbox listed.
        /// </remarks>
        public void ListMailboxes() {
            try {
                obj.az();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Lists all the mailboxes to which the user has subscribed.</para>
        /// </summary>
        public void ListSubscribedMailboxes() {
            try {
                obj.bj();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Converts a date-time string in UTC (GMT) time to the local time.</para>
        /// </summary>
        public string LocalizeDate(string dateTime) {
            try {
                // The engine does the conversion. Input it cannot parse surfaces as
                // IPWorksSSLImapsException.
                return ips62c31b.a(obj.z(ips62c31b.a(dateTime)));
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Moves messages to another mailbox on the server.</para>
        /// </summary>
        public void MoveToMailbox() {
            try {
                obj.bc();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Sends a NOOP command to the IMAP server to keep the connection from timing out.</para>
        /// </summary>
        public void Noop() {
            try {
                obj.a1();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Renames a mailbox.</para>
        /// </summary>
        /// <remarks>
        ///   This method renames the mailbox on the server using the name specified in the newName parameter.
        /// </remarks>
        public void RenameMailbox(string newName) {
            try {
                obj.n(ips62c31b.a(newName));
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Replaces the flags on the messages in MessageSet.</para>
        /// </summary>
        public void ResetMessageFlags() {
            try {
                obj.a8();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Searches a mailbox using the search criteria in the SearchCriteria property.</para>
        /// </summary>
        public void SearchMailbox() {
            try {
                obj.bs();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Selects an IMAP mailbox on the server.</para>
        /// </summary>
        /// <remarks>
        ///   This method selects a mailbox on the server using the name set in Mailbox, in read-write mode (as opposed to read-only mode, which is done with <b>ExamineMailbox</b>). Use <b>CreateMailbox</b> to create a new mailbox on the server with the name set in Mailbox.
        /// </remarks>
        public void SelectMailbox() {
            try {
                obj.bw();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Sets access control information for the mailbox.</para>
        /// </summary>
        /// <remarks>
        ///   The list of rights identifiers are:
        /// 
        ///                   <ul>
        ///                     <li>l: lookup - mailbox is visible to IMAP LIST/LSUB commands </li>
        ///                     <li>r: read - SELECT the mailbox </li>
        ///                     <li>s: seen - keep the \Seen message flag per user </li>
        ///                     <li>w: write - set flags other than \Seen and \Deleted </li>
        ///                     <li>i: insert - APPEND and COPY into the mailbox </li>
        ///                     <li>p: post - send mail to the submission address for the mailbox </li>
        ///                     <li>c: create - create new sub-mailboxes </li>
        ///                     <li>d: delete - STORE \Deleted flag and perform EXPUNGE </li>
        ///                     <li>a: administer - SETACL on the mailbox </li>
        ///                   </ul>
        /// </remarks>
        public void SetMailboxACL(string user, string rights) {
            try {
                // rights uses the letter codes listed above, and user is sent unchanged.
                obj.b(ips62c31b.a(user), ips62c31b.a(rights));
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Subscribes to a mailbox.</para>
        /// </summary>
        public void SubscribeMailbox() {
            try {
                obj.ao();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Unsets the flags given in MessageFlags on the messages in MessageSet.</para>
        /// </summary>
        public void UnsetMessageFlags() {
            try {
                obj.ah();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
        
        /// <summary>
        ///   <para>Unsubscribes from a mailbox.</para>
        /// </summary>
        public void UnsubscribeMailbox() {
            try {
                obj.bg();
            }
			catch (ips62c31g __ex) {
                throw new IPWorksSSLImapsException(__ex);
            }
        }
    }
}
