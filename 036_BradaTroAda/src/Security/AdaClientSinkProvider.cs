/*
 * Inserts an AdaClientSink into a remoting client channel's sink chain. CreateSink first asks the
 * next provider for the rest of the chain and then wraps it, so the Ada sink sits in front of the
 * sinks that follow.
 */
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;

namespace BradaTro.Ada.Security
{
    public class AdaClientSinkProvider : IClientChannelSinkProvider
    {
        private IClientChannelSinkProvider nextProvider;

        /// <summary>
        /// Properties and provider data from the channel configuration are accepted and ignored.
        /// </summary>
        public AdaClientSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        public IClientChannelSink CreateSink(IChannelSender channel,
            string url, object remoteChannelData)
        {
            // Next must be set by the time CreateSink is called.
            IClientChannelSink next = nextProvider.CreateSink(
                channel, url, remoteChannelData);
            return new AdaClientSink(next);
        }

        public IClientChannelSinkProvider Next
        {
            get { return nextProvider; }
            set { nextProvider = value; }
        }
    } // class
} // namespace
