/*
 * Inserts an AdaServerSink into a remoting server channel's sink chain. CreateSink first builds
 * the rest of the chain from the next provider and then wraps it, so the Ada sink sits in front of
 * the sinks that follow.
 */
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;

namespace BradaTro.Ada.Security
{
    public class AdaServerSinkProvider : IServerChannelSinkProvider
    {
        private IServerChannelSinkProvider nextProvider;

        /// <summary>
        /// Properties and provider data from the channel configuration are accepted and ignored.
        /// </summary>
        public AdaServerSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            // Next must be set by the time CreateSink is called.
            IServerChannelSink next = nextProvider.CreateSink(channel);
            return new AdaServerSink(next);
        }

        public IServerChannelSinkProvider Next
        {
            get { return nextProvider; }
            set { nextProvider = value; }
        }

        /// <summary>
        /// Adds nothing to the channel data store.
        /// </summary>
        public void GetChannelData(IChannelDataStore channelData)
        {
            // not used
        }
    }
} // namespace
