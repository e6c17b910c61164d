/*
 * Builds IMAP providers and connection tests from an XML configuration string. The string is
 * deserialized into an ImapLocation, which holds the server, credentials, mailbox, port and SSL
 * choice. Both factory methods take the timeout from the ImapTimeout app setting and use 60 when
 * it is absent. CreateProvider also reads ImapBatchSize.
 */
using System;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

using LANDETRO.Common;
using BradaTro.Exceptions;

namespace BradaTro.DS
{
	/// <summary>
	/// The XML root must be named ImapLocation and must use the given namespace, or deserialization
	/// fails.
	/// </summary>
	[Serializable()]
	[XmlRootAttribute("ImapLocation", Namespace="http://www.landetro.com/bradatro", IsNullable=false)]
	public class ImapLocation
	{
		#region Members

		private string server;
		private string user;
		private string password;
		private string mailbox;
		private int port;
		private bool useSSL;

		#endregion

		#region Constructors / Destructors

		public ImapLocation()
		{
		}

		#endregion

		#region Properties

		public string Server
		{
			get { return server; }
			set { server = value; }
		}

		public string User
		{
			get { return user; }
			set { user = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public string Mailbox
		{
			get { return mailbox; }
			set { mailbox = value; }
		}

		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		public bool UseSSL
		{
			get { return useSSL; }
			set { useSSL = value; }
		}

		#endregion
	}

	public class ImapProviderBuilder : IProviderBuilder
	{
		private const string _cat = "ImapProviderBuilder";

		public ImapProviderBuilder()
		{
		}

		/// <summary>
		/// Turns both malformed XML and a schema mismatch into a BuilderFailed error.
		/// Other exceptions pass through unchanged.
		/// </summary>
		ImapLocation ParseLocation(string sLocation)
		{
			try
			{
				XmlSerializer ser = new XmlSerializer(typeof(ImapLocation));
				StringReader sr = new StringReader(sLocation);
				return (ImapLocation)ser.Deserialize(sr);
			}
			catch (XmlException e)
			{
				Trace.WriteLine(string.Format("ERROR: Cannot parse config string[{0}]", e.Message), _cat);
				throw new DSException(DSError.BuilderFailed, e);
			}
			catch (InvalidOperationException e)
			{
				Trace.WriteLine(string.Format("ERROR: Cannot parse config string[{0}]", e.Message), _cat);
				throw new DSException(DSError.BuilderFailed, e);
			}
		}

		#region IProviderBuilder Members

		public bool Init(string configDir)
		{
			Trace.WriteLine("Init: >>", _cat);
			Trace.WriteLine("Init: <<", _cat);
			return true;
		}

		/// <summary>
		/// Errors from ParseLocation reach the caller as DSException; a non-numeric ImapTimeout
		/// raises FormatException from int.Parse.
		/// </summary>
		public IProviderTest CreateTest(string configString)
		{
			Trace.WriteLine("CreateTest: >>", _cat);
			ImapLocation loc = ParseLocation(configString);

			string sTimeout = ConfigurationManager.AppSettings["ImapTimeout"];
			int iTimeout = 60;
			if (sTimeout != null && sTimeout.Length > 0)
			{
				iTimeout = int.Parse( sTimeout );
			}

			ImapProviderTest test = new ImapProviderTest(loc, iTimeout);
			Trace.WriteLine("CreateTest: <<", _cat);

			return test;
		}

		/// <summary>
		/// Only constructs the provider; nothing connects until Process is called on it.
		/// </summary>
		public IProvider CreateProvider(string configString)
		{
			Trace.WriteLine("CreateProvider: >>", _cat);
			
			ImapLocation loc = ParseLocation(configString);

			int iTimeout = 60; //1 min
			string sTimeout = ConfigurationManager.AppSettings["ImapTimeout"];
			if (sTimeout != null && sTimeout.Length > 0)
			{
				iTimeout = int.Parse( sTimeout );
			}

			// With no setting, the batch size is int.MaxValue, which leaves the mailbox's message
			// count as the only limit.
			int iBatchSize = int.MaxValue;
			sTimeout = ConfigurationManager.AppSettings["ImapBatchSize"];
			if (sTimeout != null && sTimeout.Length > 0)
			{
				iBatchSize = int.Parse( sTimeout );
			}
			
			ImapProvider provider = null;
                                    
			try
			{
				provider = new ImapProvider(loc, iBatchSize, iTimeout);
			}
			catch (Exception e)
			{
				Trace.WriteLine("ERROR: CreateProvider: exception while creating provider: " + e.Message, _cat);
				throw;
			}
			
			Trace.WriteLine("CreateProvider: <<", _cat);
			return (provider);
		}
		#endregion
	}
}
