/*
 * A client-side remoting message sink that sends the caller's identity with each call and adopts
 * the principal the server sends back. Before forwarding, both paths read the __remoteIdentity and
 * __setPrincipal thread slots, set __ignoreSystemPrincipal and copy the identity into the call
 * context. The synchronous path reads __resolvedPrincipal from the reply. It stamps the client's
 * Windows identity on it, optionally installs it as the current principal, strips the Ada entries
 * and stores the data back in the thread slot. The asynchronous path wraps the reply sink in
 * AdaClientReplySink, which handles the reply. Every IClientChannelSink member throws, so the
 * class works only as a message sink.
 */
namespace BradaTro.Ada.Security
{
	using System.Diagnostics;
	using System.IO;
    using System.Threading;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Activation;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Lifetime;
	using System.Runtime.Remoting.Messaging;
	using System.Security.Principal;
	using System.Web.Configuration;
	using BradaTro.Ada;
	using BradaTro.Ada.Security;


    public class AdaClientSink : BaseChannelSinkWithProperties, IClientChannelSink, IMessageSink
	{
        /// <summary>
        /// Trace category for this sink.
        /// </summary>
        const string _cat = "AdaClient";
		IMessageSink nextSink;

		/// <summary>
		/// If next is not an IMessageSink, nextSink is null and forwarding calls fail.
		/// </summary>
		public AdaClientSink(object next)
		{
			nextSink = next as IMessageSink;
		}

        #region IClientChannelSink (untouched)
        
        /// <summary>
        /// Channel-sink entry points always throw, because messages must reach this sink through
        /// IMessageSink and not the byte-stream channel chain.
        /// </summary>
        public void AsyncProcessRequest( IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            throw new RemotingException("Wrong sink sequence");

		}

		public void AsyncProcessResponse( IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
		{
			throw new RemotingException("Wrong sink sequence");

        }

        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
        {
            throw new RemotingException("Wrong sink sequence");
        }

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            throw new RemotingException("Wrong sink sequence");

        }

        public IClientChannelSink NextChannelSink
        {
            get { throw new RemotingException("Wrong sink sequence"); }
        }

        #endregion

		#region AdaClientSink (impl. IMessageSink)

		/// <summary>
		/// Windows channels carry the process's Windows identity by themselves; Mono's channels
		/// carry none, so there the process identity is forwarded when no caller identity is set.
		/// </summary>
		private static AdaLogicalCallContextData ProcessIdentityOnMono(AdaLogicalCallContextData rid)
		{
			// Type.GetType("Mono.Runtime") resolves only under Mono, so on Windows runtimes a null
			// rid stays null.
			if (rid != null || System.Type.GetType("Mono.Runtime") == null)
				return rid;
			return new AdaLogicalCallContextData(new AdaWindowsIdentity(WindowsIdentity.GetCurrent()));
		}

		public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
		{
                // The message must carry a __CallContext entry; the SetData calls below rely on
                // it.
                LogicalCallContext lcc = (LogicalCallContext)msg.Properties["__CallContext"];
                // Filled by other code or by a previous synchronous call on this thread (see the
                // SetData at the end of SyncProcessMessage).
                AdaLogicalCallContextData rid = Thread.GetData(Thread.GetNamedDataSlot("__remoteIdentity")) as AdaLogicalCallContextData;
                rid = ProcessIdentityOnMono(rid);
                bool setPrincipal=false;
				// The slot holds a boxed bool; an empty slot means the principal is not installed.
				if (Thread.GetData(Thread.GetNamedDataSlot("__setPrincipal"))!=null)
				{
					setPrincipal=(bool)Thread.GetData(Thread.GetNamedDataSlot("__setPrincipal"));
				}
                // Set on every call, whether or not an identity is forwarded.
                lcc.SetData("__ignoreSystemPrincipal", true);
                if (rid != null)
                {
                    lcc.SetData("__remoteIdentity", rid);
                    if (rid.TrustedConnection)
                    {
                        Trace.WriteLine("Error: trusted connection is not implemented", _cat);
                    }
                }
                // The setPrincipal flag is captured now, so the reply sink does not have to read
                // thread slots when the reply arrives.
                IMessageSink newSink = new AdaClientReplySink(replySink, setPrincipal);
                return nextSink.AsyncProcessMessage(msg, newSink);
		}

		public IMessage SyncProcessMessage(IMessage msg)
		{
                LogicalCallContext lcc = (LogicalCallContext)msg.Properties["__CallContext"];
                AdaLogicalCallContextData rid = Thread.GetData(Thread.GetNamedDataSlot("__remoteIdentity")) as AdaLogicalCallContextData;
                rid = ProcessIdentityOnMono(rid);
                bool setPrincipal=false;
				if (Thread.GetData(Thread.GetNamedDataSlot("__setPrincipal"))!=null)
				{
					setPrincipal=(bool)Thread.GetData(Thread.GetNamedDataSlot("__setPrincipal"));
				}
                lcc.SetData("__ignoreSystemPrincipal", true);
                if (rid != null)
                {
                    lcc.SetData("__remoteIdentity", rid);
                    if (rid.TrustedConnection)
                    {
                        Trace.WriteLine("Error: trusted connection is not implemented", _cat);
                    }
                }
                // Reply handling below applies only to this synchronous path.
                IMessage ret = nextSink.SyncProcessMessage(msg);

                LogicalCallContext lcc1 = (LogicalCallContext)ret.Properties["__CallContext"];
                // Does nothing unless the server put an AdaLogicalCallContextData under
                // __resolvedPrincipal.
                if ((lcc1 != null) && (lcc1.GetData("__resolvedPrincipal") is AdaLogicalCallContextData))
                {
                    AdaLogicalCallContextData acp =
                        (AdaLogicalCallContextData)lcc1.GetData("__resolvedPrincipal");
                    // Only an AdaWindowsIdentity gets the client's current Windows identity as its
                    // SystemIdentity.
                    AdaWindowsIdentity awi = acp.Principal.Identity as AdaWindowsIdentity;
                    if (awi != null)
                        awi.SystemIdentity = WindowsIdentity.GetCurrent();
                    // When requested, the principal becomes the thread principal and, inside an
                    // ASP.NET request, HttpContext.User too.
                    if (setPrincipal)
                    {
                        Thread.CurrentPrincipal = (IPrincipal)acp.Principal;
                        if (System.Web.HttpContext.Current != null)
                        {
                            System.Web.HttpContext.Current.User = (IPrincipal)acp.Principal;
                        }
                    }
                    // Removes the Ada entries from the reply context so they do not travel any
                    // further.
                    lcc1.FreeNamedDataSlot("__resolvedPrincipal");
                    lcc1.FreeNamedDataSlot("__ignoreSystemPrincipal");
                    lcc1.FreeNamedDataSlot("__remoteIdentity");
                    // The next call from this thread reads this slot and sends the resolved data
                    // as __remoteIdentity.
                    Thread.SetData(
                        Thread.GetNamedDataSlot("__remoteIdentity"), acp);
                }

				return ret;
        }

		public IMessageSink NextSink
		{
			get { return nextSink; }
		}
		#endregion
    }

	/// <summary>
	/// Reply sink for asynchronous calls: it installs the resolved principal on the replying thread
	/// and clears the Ada context entries before passing the reply on.
	/// </summary>
	public class AdaClientReplySink : IMessageSink
	{
		IMessageSink nextSink;
		/// <summary>
		/// Flag captured by AdaClientSink when the call was sent.
		/// </summary>
		bool setPrincipal=false;
		public AdaClientReplySink(IMessageSink next, bool setPrincipal)
		{
			nextSink = next;
			this.setPrincipal=setPrincipal;
		}
		// IMessageSink Members
		public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
		{
			// Nested asynchronous replies pass through untouched.
			return nextSink.AsyncProcessMessage(msg, replySink);
		}

		public IMessageSink NextSink
		{
			get { return nextSink; }
		}

        public IMessage SyncProcessMessage(IMessage msg)
		{
            // Unlike the synchronous path, this sets only Thread.CurrentPrincipal; it leaves
            // HttpContext.User, SystemIdentity and the thread slot unchanged.
            LogicalCallContext lcc1 = (LogicalCallContext)msg.Properties["__CallContext"];
            if ((lcc1 != null) && (lcc1.GetData("__resolvedPrincipal") is AdaLogicalCallContextData))
            {
                AdaLogicalCallContextData acp = (AdaLogicalCallContextData) lcc1.GetData("__resolvedPrincipal");
				if (setPrincipal)
				{
					Thread.CurrentPrincipal = (IPrincipal)acp.Principal;
				}
            }
            // The entries are cleared whenever a call context exists, even without a resolved
            // principal.
            if (lcc1 != null)
            {
                lcc1.FreeNamedDataSlot("__resolvedPrincipal");
                lcc1.FreeNamedDataSlot("__ignoreSystemPrincipal");
                lcc1.FreeNamedDataSlot("__remoteIdentity");
            }
            return nextSink.SyncProcessMessage(msg);
		}
	}
}
