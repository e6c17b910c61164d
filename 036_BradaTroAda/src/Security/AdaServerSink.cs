/*
 * Authenticates each incoming .NET remoting call on the server before it reaches the next channel
 * sink. The identity comes either from the transport's WindowsIdentity on the thread principal or
 * from AdaLogicalCallContextData that the client sends under "__remoteIdentity". Authenticate
 * resolves it to an AdaPrincipal, caching it per identity name with a random ticket in a
 * dictionary guarded by a ReaderWriterLock. ProcessMessage then makes that principal the thread
 * principal and enforces the PrincipalPermission demands that DemandDeclared reads with
 * Mono.Cecil. It calls the next sink and writes the principal back under "__resolvedPrincipal";
 * any failure on a method call returns to the client as a faulted ReturnMessage.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.Threading;
using BradaTro.Exceptions;
using Mono.Cecil;

namespace BradaTro.Ada.Security
{
    /// <summary>
    /// Server channel sink for .NET remoting authentication and security
    /// </summary>
    public class AdaServerSink : BaseChannelSinkWithProperties, IServerChannelSink, IDisposable
    {
        /// <summary>
        /// Category passed to every Trace.WriteLine in this sink.
        /// </summary>
        private const string _cat = "AdaSink";
        private IServerChannelSink nextSink = null;
        /// <summary>
        /// Cached authentications keyed by identity name; one holder can sit under two keys, the
        /// requested name and the resolved principal's name.
        /// </summary>
        private Dictionary<string, AdaContextHolder> contexts;
        /// <summary>
        /// Guards contexts: readers take it for the ticket lookup, writers for storing; a timed-out
        /// acquire throws ApplicationException, which Authenticate catches.
        /// </summary>
        private ReaderWriterLock contextLock;
        /// <summary>
        /// Lifetime handed to each new AdaContextHolder, so every store restarts the ticket's
        /// validity window.
        /// </summary>
        private TimeSpan ticketTtl;
        private bool disposed = false;
        /// <summary>
        /// Per-method demand cache shared by all sink instances; null entries record methods that
        /// declare no demand so metadata is read once. Both static dictionaries are touched only
        /// inside lock(declaredDemands).
        /// </summary>
        private static Dictionary<MethodBase, IPermission> declaredDemands = new Dictionary<MethodBase, IPermission>();
        /// <summary>
        /// Cecil module per runtime module; a null value marks a module with no file on disk, so it
        /// is not looked up again.
        /// </summary>
        private static Dictionary<Module, ModuleDefinition> modules = new Dictionary<Module, ModuleDefinition>();

        /// <summary>
        /// Default sink constructor
        /// </summary>
        /// <param name="next">The next sink in the chain</param>
        public AdaServerSink(IServerChannelSink next)
        {
            nextSink = next;
            // Initialize the shared context repository
            contexts = new Dictionary<string, AdaContextHolder>(10);
            contextLock = new ReaderWriterLock();
            // AdaTicketTTL is read as seconds: "90" gives a 90-second ticket lifetime. A value
            // Double.Parse rejects makes the constructor throw.
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["AdaTicketTTL"]))
            {
                this.ticketTtl = TimeSpan.FromSeconds(Double.Parse(ConfigurationManager.AppSettings["AdaTicketTTL"]));
            }
            else
            {
                // Used when the setting is absent or empty.
                this.ticketTtl = TimeSpan.FromSeconds(30);
            }
        }


        #region IDisposable Members
        /// <summary>
        /// Destructor
        /// </summary>
        ~AdaServerSink()
        {
            // Only suppresses finalization; the sink holds no unmanaged resources to release.
            Dispose();
        }

        /// <summary>
        /// Dispose method that cleans the object
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposed)
            {
                disposed = true;
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region IServerChannelSink Members
        /// <summary>
        /// Public get - next sink in the chain
        /// </summary>
        public IServerChannelSink NextChannelSink { get { return nextSink; } }

        /// <summary>
        /// Get the response stream - not accessible, as this sink doesn't modify the stream
        /// </summary>
        /// <param name="sinkStack">Sink stack</param>
        /// <param name="state">State object</param>
        /// <param name="msg">Message</param>
        /// <param name="headers">Headers</param>
        /// <returns>Always null</returns>
        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state,
                                    IMessage msg, ITransportHeaders headers)
        {
            // Returning null tells the channel this sink supplies no response stream of its own.
            return null;
        }

        /// <summary>
        /// Process incoming message, authenticating the remote user
        /// </summary>
        /// <param name="sinkStack">Sink stack</param>
        /// <param name="requestMsg">Request message</param>
        /// <param name="requestHeaders">Request headers</param>
        /// <param name="requestStream">Request stream</param>
        /// <param name="responseMsg">Response message</param>
        /// <param name="responseHeaders">Response headers</param>
        /// <param name="responseStream">Response stream</param>
        /// <returns>Processing result (Sync or Complete)</returns>
        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            // Every failure below, including the SecurityExceptions thrown on purpose, lands in
            // the catch block, which turns it into a faulted reply.
            ServerProcessing result;
            try
            {
                // Some requests are irrelevant to security...
                if (requestMsg is IMethodCallMessage)
                {
                    // .. the data requests are more or less unimportant
                    if(((IMethodCallMessage)requestMsg).MethodName == "GetTimestamp" ||
                        ((IMethodCallMessage)requestMsg).MethodName == "GetAllTimestamps" )
                    {
                        // Timestamp calls skip authentication, the demand check and the
                        // thread-principal change entirely, and get no "__resolvedPrincipal"
                        // entry.
                        return nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders,
                                                       requestStream, out responseMsg, out responseHeaders,
                                                       out responseStream);
                    }
                }

                // Variables preparation
                IIdentity identity = null;
                // Captured before the thread principal is replaced further down, so the transport
                // identity is still the one compared against.
                IPrincipal threadPrincipal = Thread.CurrentPrincipal;
                LogicalCallContext context = null;
                bool ignoreSystemPrincipal = false;
                byte[] ticket = null;
                if (requestMsg != null)
                {
                    // Remoting keeps the logical call context in the message property
                    // "__CallContext".
                    context = (LogicalCallContext)requestMsg.Properties["__CallContext"];
                }
                // The user can optionally request to ignore current principal and do a clear authentication
                if (context != null && context.GetData("__ignoreSystemPrincipal") != null)
                {
                    // The value is cast to bool; any other type throws InvalidCastException and
                    // the call fails through the catch block.
                    ignoreSystemPrincipal = (bool)context.GetData("__ignoreSystemPrincipal");
                }
                // Windows channels hand over the caller's authenticated Windows identity. Mono's
                // channels authenticate nobody (the thread has a GenericPrincipal): there the
                // identity forwarded by the client sink is the only security data, and it is
                // authenticated on its own below (forms identities by their password).
                bool transportIdentity = threadPrincipal != null && threadPrincipal.Identity is WindowsIdentity;
                // Counts as forwarded only when the slot holds AdaLogicalCallContextData; any
                // other object is ignored.
                bool forwarded = context != null && context.GetData("__remoteIdentity") is AdaLogicalCallContextData;

                // Check that we have a principal to authenticate against, otherwise trow an exception
                if (!transportIdentity && !forwarded)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: Security data is missing from the request", _cat);
                    // Neither a Windows transport identity nor forwarded data: the call is
                    // refused.
                    throw new SecurityException("Security data is missing from the request");
                }

                // Check if data exists from a remote ada sink
                if (forwarded)
                {
                    AdaLogicalCallContextData remoteData = (AdaLogicalCallContextData)context.GetData("__remoteIdentity");
                    identity = remoteData.Identity;
                    ticket = remoteData.Ticket;
                    if (!transportIdentity)
                    {
                        // Without a transport identity the forwarded identity is the only source,
                        // so it must carry a non-empty name.
                        if (identity == null || String.IsNullOrEmpty(identity.Name))
                        {
                            System.Diagnostics.Trace.WriteLine("Warning: Security data is missing from the request", _cat);
                            throw new SecurityException("Security data is missing from the request");
                        }
                    }
                    // Check whether the remote identity fits the source identity
                    else if (identity == null || identity.Name == null ||
                        !identity.Name.Equals(threadPrincipal.Identity.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A forwarded name that differs from the transport name, compared
                        // case-insensitively so "DOMAIN\Bob" matches "domain\bob", is replaced by
                        // the transport identity. The forwarded ticket is dropped so a cached
                        // principal of the other name cannot be reused.
                        System.Diagnostics.Trace.WriteLine("Warning: Request identity and embedded identity doesn't match. Request: " + threadPrincipal.Identity.Name + ", internal: " + (identity == null ? "(none)" : identity.Name), _cat);
                        identity = threadPrincipal.Identity;
                        ticket = null;
                    }
                    else if (identity is AdaWindowsIdentity)
                    {
                        ((AdaWindowsIdentity)identity).SystemIdentity = (WindowsIdentity)threadPrincipal.Identity;
                    }
                    // A forwarded identity without a ticket gets a fresh 512-byte buffer, so
                    // Authenticate always takes its caching path for forwarded calls. When a new
                    // ticket is issued, random bytes are written into this very buffer.
                    if (ticket == null)
                    {
                        System.Diagnostics.Trace.WriteLine("Call context detected for: " + identity.Name + " without ticket", _cat);
                        ticket = new byte[512];
                    }
                }
                else
                {
                    // Transport-only calls keep ticket null, so Authenticate neither reads nor
                    // writes the cache and runs the full chain every time.
                    identity = threadPrincipal.Identity;
                }

                // Perform authentication
                AdaPrincipal resolved = Authenticate(identity, ticket, ignoreSystemPrincipal);

                // Mark the new user as the thread principal
                Thread.CurrentPrincipal = resolved;

                // The called method's declared role demands, made against that principal
                if (requestMsg is IMethodCallMessage)
                {
                    // A failed role demand throws here, so the next sink is never called.
                    DemandDeclared(((IMethodCallMessage)requestMsg).MethodBase);
                }

                // Process the request
                result = this.nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg,
                                                      out responseHeaders, out responseStream);

                // Fill up the call context with our identity information
                if (result != ServerProcessing.Async && context != null)
                {
                    // Skipped for Async results; AsyncProcessResponse publishes the principal when
                    // the response arrives.
                    AdaLogicalCallContextData lccd = new AdaLogicalCallContextData(resolved);
                    context.SetData("__resolvedPrincipal", lccd);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Every failure is traced with its message before being returned or rethrown.
                System.Diagnostics.Trace.WriteLine("Warning: Exception detected - " + ex.Message, _cat);
                if (requestMsg is IMethodCallMessage)
                {
                    // Method calls get the exception back as the call's result, reported as
                    // Complete with empty headers and no stream; other message kinds rethrow.
                    responseMsg = new ReturnMessage(ex, (IMethodCallMessage)requestMsg);
                    responseStream = null;
                    responseHeaders = new TransportHeaders();
                    return ServerProcessing.Complete;
                }
                throw;
            }
        }

        /// <summary>
        /// Asynchronous process the response
        /// </summary>
        /// <param name="sinkStack">Sink stack for the channel</param>
        /// <param name="state">Channel sink additional state information</param>
        /// <param name="msg">Message to be processed</param>
        /// <param name="headers">Transport headers</param>
        /// <param name="stream">Stream</param>
        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state,
                                         IMessage msg, ITransportHeaders headers, Stream stream)
        {
            // Fill up the call context with our identity information
            LogicalCallContext context = null;
            if (msg != null)
            {
                // Reads the call context of the response message, not the request.
                context = (LogicalCallContext)msg.Properties["__CallContext"];
            }
            // Publishes only when the thread principal is an AdaPrincipal, that is, when the
            // synchronous part of processing set one.
            if (context != null && Thread.CurrentPrincipal is AdaPrincipal)
            {
                AdaLogicalCallContextData lccd = new AdaLogicalCallContextData(Thread.CurrentPrincipal as AdaPrincipal);
                context.SetData("__resolvedPrincipal", lccd);
            }

            if (state is IPrincipal)
            {
                // A principal passed as sink state becomes the thread principal before the
                // response goes on.
                Thread.CurrentPrincipal = state as IPrincipal;
            }
            // Hands the response to the rest of the sink stack.
            sinkStack.AsyncProcessResponse(msg, headers, stream);
        }
        #endregion

        /// <summary>
        /// Authenticate the user - either by accessing a context, or by checking the credentials
        /// </summary>
        /// <param name="identity">Identity of the user</param>
        /// <param name="ticket">Ticket of the user (context data)</param>
        /// <param name="ignoreSystemPrincipal">Ignore Thread's current principal</param>
        /// <returns>Authenticated principal</returns>
        private AdaPrincipal Authenticate(IIdentity identity, byte[] ticket, bool ignoreSystemPrincipal)
        {
            try
            {
                // The cached fast path runs only for callers that presented, or were given, a
                // ticket.
                if (ticket != null)
                {
                    try
                    {
                        // We don't need anything else but read lock here
                        this.contextLock.AcquireReaderLock(TimeSpan.FromSeconds(5));
                        try
                        {
                            AdaContextHolder holder;
                            // A hit needs an entry under the requested name, a holder still valid,
                            // a stored ticket, and a byte-for-byte equal presented ticket; it
                            // returns the cached principal without running the authentication
                            // chain.
                            if (contexts.TryGetValue(identity.Name, out holder) &&
                                holder.IsDataValid && holder.LccData.Ticket != null &&
                                CompareArrays(holder.LccData.Ticket, ticket))
                            {
                                // The ticket is still valid, there's no need to go through all the trouble again
                                return holder.LccData.Principal;
                            }
                        }
                        finally
                        {
                            // Released even when the fast path returns.
                            contextLock.ReleaseReaderLock();
                        }
                    } catch (ApplicationException)
                    {
                        // A lock timeout just falls through to full authentication.
                        Trace.WriteLine("Warning: RWLock timeout 1", _cat);
                    }
                }

                // Authenticate against the Authentication chain
                AdaPrincipal resolved;
                // Full authentication; OnAuthenticate fills resolved.
                AdaAuthentication authentication = AdaAuthentication.CreateInstance();
                authentication.OnAuthenticate(identity, out resolved, ignoreSystemPrincipal);

                // Results are cached only for ticket-bearing calls.
                if (ticket != null)
                {
                    try
                    {
                        // Store (and renew) the ticket - assume record is expired
                        this.contextLock.AcquireWriterLock(TimeSpan.FromSeconds(10));
                        try
                        {
                            // Check whether there's still a valid ticket for the resolved identity
                            AdaContextHolder matchingHolder = null;
                            // Looks first under the resolved name, then under the requested one: a
                            // request for "bob" resolved to "DOMAIN\bob" checks "DOMAIN\bob", then
                            // "bob".
                            contexts.TryGetValue(resolved.Identity.Name, out matchingHolder);
                            if (matchingHolder == null || !matchingHolder.IsDataValid)
                            {
                                // Check whether there's still a valid ticket for the real identity
                                contexts.TryGetValue(identity.Name, out matchingHolder);
                            }

                            // Store context according to principal identity
                            AdaLogicalCallContextData lccd = new AdaLogicalCallContextData(resolved);
                            // With no valid holder, the caller's ticket array is overwritten in
                            // place with random bytes of its own length and stored as the new
                            // ticket; otherwise the existing ticket is kept.
                            if (matchingHolder == null || !matchingHolder.IsDataValid)
                            {
                                // Issue a new ticket and store it to the internal list to optimize the authentication speed
                                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                                rng.GetBytes(ticket);
                                lccd.Ticket = ticket;
                                System.Diagnostics.Trace.WriteLine("New ticket issued for: " + resolved.Identity.Name, _cat);
                            }
                            else
                            {
                                // Issue the ticket - there's an existing and valid ticket
                                lccd.Ticket = matchingHolder.LccData.Ticket;
                                System.Diagnostics.Trace.WriteLine("Existing ticket issued for: " + resolved.Identity.Name, _cat);
                            }
                            // A new holder is built on every store, so even a reused ticket gets a
                            // renewed lifetime.
                            AdaContextHolder holder = new AdaContextHolder(lccd, this.ticketTtl);
                            // Stored under the requested name, which is the key the fast path
                            // looks up.
                            this.contexts[identity.Name] = holder;
                            // Ordinal comparison, unlike the case-insensitive match in
                            // ProcessMessage, so names differing only in case get a second key.
                            if (identity.Name != resolved.Identity.Name)
                            {
                                // Store initial identity again under the real identity
                                this.contexts[resolved.Identity.Name] = holder;
                            }
                        }
                        finally
                        {
                            contextLock.ReleaseWriterLock();
                        }
                    }
                    catch (ApplicationException)
                    {
                        Trace.WriteLine("Warning: RWLock timeout 2", _cat);
                    }
                }
                // Returned whether or not caching succeeded.
                return resolved;
            }
            catch (AdaException)
            {
                // Rethrow unmodified
                throw;
            }
            catch (Exception ex)
            {
                // Rethrow as unauthorized exception
                Trace.WriteLine("Warning: Authentication failed: " + ex, _cat);
                // Any other failure is wrapped, keeping the original as the inner exception.
                throw new SecurityException("Warning: Authentication failed", ex);
            }
        }

        /// <summary>
        /// Demands the PrincipalPermission attributes (SecurityAction.Demand) declared on the method, or on its
        /// class when the method declares none, of the current principal: Mono's runtime makes no declarative
        /// demand. The attributes of one member make one demand, met by any of them.
        /// </summary>
        /// <param name="method">The called method</param>
        private static void DemandDeclared(MethodBase method)
        {
            IPermission demand;
            // This lock also protects the modules dictionary.
            lock (declaredDemands)
            {
                // A cached null means the method declares no demand and skips the metadata read.
                if (!declaredDemands.TryGetValue(method, out demand))
                {
                    // The attributes are kept as declarative security in the metadata, which reflection does not read
                    ModuleDefinition module;
                    if (!modules.TryGetValue(method.Module, out module))
                    {
                        // Reflection cannot return declarative security, so the module file is
                        // read with Mono.Cecil. InMemory loads the whole file up front; modules
                        // with no file map to null.
                        module = File.Exists(method.Module.FullyQualifiedName) ?
                            ModuleDefinition.ReadModule(method.Module.FullyQualifiedName, new ReaderParameters { InMemory = true }) : null;
                        modules[method.Module] = module;
                    }
                    // The runtime metadata token locates the same method in the Cecil module.
                    MethodDefinition definition = module == null ? null : module.LookupToken(method.MetadataToken) as MethodDefinition;
                    if (definition != null)
                    {
                        // Method-level attributes win outright; class attributes apply only when
                        // the method declares none, and the two are never merged.
                        demand = DeclaredDemand(definition) ?? DeclaredDemand(definition.DeclaringType);
                    }
                    // Stored even when null, so methods without demands are not resolved again.
                    declaredDemands[method] = demand;
                }
            }
            if (demand != null)
            {
                // Runs outside the lock; throws SecurityException when the current principal fails
                // the check.
                demand.Demand();
            }
        }

        /// <summary>
        /// The union of the member's PrincipalPermission demands, null when it declares none
        /// </summary>
        /// <param name="member">Method or class</param>
        /// <returns>The demand</returns>
        private static IPermission DeclaredDemand(ISecurityDeclarationProvider member)
        {
            IPermission demand = null;
            foreach (SecurityDeclaration declaration in member.SecurityDeclarations)
            {
                // Only Demand declarations count; LinkDemand and other actions are ignored.
                if (declaration.Action != Mono.Cecil.SecurityAction.Demand)
                {
                    continue;
                }
                foreach (Mono.Cecil.SecurityAttribute attribute in declaration.SecurityAttributes)
                {
                    // Matched by full type name because Cecil attribute types are metadata
                    // references, not runtime types.
                    if (attribute.AttributeType.FullName != typeof(PrincipalPermissionAttribute).FullName)
                    {
                        continue;
                    }
                    // Rebuilds a runtime attribute so that CreatePermission can produce the
                    // PrincipalPermission.
                    PrincipalPermissionAttribute principal = new PrincipalPermissionAttribute(System.Security.Permissions.SecurityAction.Demand);
                    foreach (Mono.Cecil.CustomAttributeNamedArgument property in attribute.Properties)
                    {
                        // Each named argument, such as Role or Name, is copied onto the property
                        // of the same name through reflection.
                        typeof(PrincipalPermissionAttribute).GetProperty(property.Name).SetValue(principal, property.Argument.Value, null);
                    }
                    IPermission permission = principal.CreatePermission();
                    // The union of PrincipalPermissions is met by any one of them: Role="Admin"
                    // and Role="Ops" admit a member of either role.
                    demand = demand == null ? permission : demand.Union(permission);
                }
            }
            // Null when no PrincipalPermission Demand is declared on this member.
            return demand;
        }

        /// <summary>
        /// Compare two byte arrays for equality
        /// </summary>
        /// <param name="arr1">First array</param>
        /// <param name="arr2">Second array</param>
        /// <returns>True if the arrays contain the same (length, pattern), otherwise false</returns>
        private static bool CompareArrays(byte[] arr1, byte[] arr2)
        {
            // Arrays of different lengths are unequal without checking contents.
            if (arr1.Length != arr2.Length)
            {
                return false;
            }
            for (int i = 0; i < arr1.Length; ++i)
            {
                // Stops at the first differing byte.
                if (arr1[i] != arr2[i])
                {
                    return false;
                }
            }
            // Reached only when the lengths match and every byte is equal.
            return true;
        }
    }
}
