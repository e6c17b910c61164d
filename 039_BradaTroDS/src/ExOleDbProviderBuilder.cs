/*
 * Turns an XML configuration string into an ExOleDbProvider or an ExOleDbProviderTest. The string
 * is deserialized into an ExOleDbLocation, and its Mailbox is passed to the AdaExchange service
 * twice, once for a file URL and once for an HTTP URL. Init must run first, since it creates the
 * AdaExchange instance and reads the batch size given to each provider. One URL may fail to
 * resolve; it is then passed on as an empty string, which the provider and the test skip.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Configuration;

using BradaTro.Ada.Services;
using BradaTro.Exceptions;

namespace BradaTro.DS
{
	public class ExOleDbProviderBuilder : BradaTro.DS.IProviderBuilder
    {
        private const string _cat = "ExOleDbBuilder";

        private string configDir;
		private AdaExchange exchange;

		/// <summary>
		/// Means no batch limit unless ExOleDbBatchSize is set.
		/// </summary>
		private int maxBatchSize = System.Int32.MaxValue;

        public ExOleDbProviderBuilder()
        {
        }

        #region Implementation of IProviderBuilder
		public bool Init(string configDir)
		{
			Trace.WriteLine("Initializing", _cat);
			this.configDir = configDir;

			Trace.WriteLine("Loading AdaExchange", _cat);
			this.exchange = AdaExchange.CreateInstance();

			// A present but non-numeric value makes Convert.ToInt32 throw out of Init; a missing
			// key keeps the default.
			string batchSize = ConfigurationSettings.AppSettings["ExOleDbBatchSize"];
			if (batchSize != null)
			{
				maxBatchSize = Convert.ToInt32(batchSize);
			}

			Trace.WriteLine("Batch size = " + maxBatchSize, _cat);

			return true;
		}

        public IProviderTest CreateTest(string configString)
        {
			Trace.WriteLine("Creating test from: " + configString, _cat);

			ExOleDbLocation location = this.ParseLocation(configString);
			Trace.WriteLine("Discovering mailbox url from: " + location.Mailbox, _cat);

			string mailboxUrlFile = "";
			string mailboxUrlHttp = "";
			// Discovery failures are remembered rather than thrown, so the other URL can still be
			// tried.
			Exception fileDiscoveryException = null;

			try
			{
				mailboxUrlFile = this.DiscoverStoreUrl(location, UrlType.FILE);
			}
			catch (Exception fileUrlException)
			{
				Trace.WriteLine("Warning: file URL failed. " + fileUrlException, _cat);
				fileDiscoveryException = fileUrlException;
			}

			try
			{
				mailboxUrlHttp = this.DiscoverStoreUrl(location, UrlType.HTTP);
			}
			catch (Exception httpUrlException)
			{
				Trace.WriteLine("Warning: http URL failed. " + httpUrlException, _cat);

				// Only when both lookups fail is the HTTP failure rethrown, as the BuilderFailed
				// DSException from DiscoverStoreUrl; the file failure is only logged.
				if (fileDiscoveryException != null)
				{
					Trace.WriteLine("Error: both urls failed", _cat);

					throw;
				}
			}

			Trace.WriteLine("Creating test...", _cat);
			IProviderTest provider = new ExOleDbProviderTest(mailboxUrlFile, mailboxUrlHttp);

			return provider;
        }

		public IProvider CreateProvider(string configString) 
        {
			Trace.WriteLine("Creating provider from: " + configString, _cat);

			ExOleDbLocation location = this.ParseLocation(configString);
			Trace.WriteLine("Discovering mailbox url from: " + location.Mailbox, _cat);

			// Same two-URL discovery as CreateTest; the provider's Process treats an empty URL as
			// unavailable.
			string mailboxUrlFile = "";
			string mailboxUrlHttp = "";
			Exception fileDiscoveryException = null;

			try
			{
				mailboxUrlFile = this.DiscoverStoreUrl(location, UrlType.FILE);
			}
			catch (Exception fileUrlException)
			{
				Trace.WriteLine("Warning: file URL failed. " + fileUrlException, _cat);
				fileDiscoveryException = fileUrlException;
			}

			try
			{
				mailboxUrlHttp = this.DiscoverStoreUrl(location, UrlType.HTTP);
			}
			catch (Exception httpUrlException)
			{
				Trace.WriteLine("Warning: http URL failed. " + httpUrlException, _cat);

				if (fileDiscoveryException != null)
				{
					Trace.WriteLine("Error: both urls failed", _cat);

					throw;
				}
			}

			Trace.WriteLine("Creating provider...", _cat);
			// Each call builds a new provider with its own stop event; the caller owns it, and it
			// is IDisposable.
			IProvider provider = new ExOleDbProvider(mailboxUrlFile, mailboxUrlHttp, this.maxBatchSize);

			return provider;
		}
        #endregion

		/// <summary>
		/// Parses location from configuration string
		/// </summary>
		/// <param name="configString">
		/// XML-serialized string containing Exchange 2000 mailbox identifier & Exchange 2000 server name
		/// </param>
		/// <returns>
		/// Deserialized location structure
		/// </returns>
		private ExOleDbLocation ParseLocation(string configString)
		{
			// Malformed XML, or a root element that does not match the name and namespace declared
			// on ExOleDbLocation, surfaces as XmlException or InvalidOperationException and
			// becomes BuilderFailed.
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ExOleDbLocation)); 
				System.IO.StringReader reader = new StringReader(configString);
				return (ExOleDbLocation)serializer.Deserialize(reader);
			}
			catch (XmlException xmlExc)
			{
				Trace.WriteLine("Error: Cannot parse config string", _cat);
				throw new DSException(DSError.BuilderFailed, xmlExc);
			}
			catch (InvalidOperationException invopExc)
			{
				Trace.WriteLine("Error: Cannot parse config string", _cat);
				throw new DSException(DSError.BuilderFailed, invopExc);
			}
		}

		/// <summary>
		/// Makes call to AdaExchange service to discover store url
		/// </summary>
		/// <param name="location">
		/// Exchange identifier which url is to be discovered
		/// </param>
		/// <param name="type">
		/// Type of url to be discovered http/file
		/// </param>
		private string DiscoverStoreUrl(ExOleDbLocation location, UrlType type)
		{
			// Any failure, including a null exchange when Init was not called, is wrapped as
			// BuilderFailed.
			try
			{
				string url = exchange.GetStoreUrl(location.Mailbox, type);
				Trace.WriteLine("Store URL: " + url, _cat);
				return url;
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Error: Cannot discover url - " + exc, _cat);
				throw new DSException(DSError.BuilderFailed, exc);
			}
		}
    }
}
