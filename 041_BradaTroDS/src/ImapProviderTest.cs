/*
 * Checks an IMAP location by connecting and selecting its mailbox once, then disposing the
 * connection. Any failure is rethrown as DSException with SourceOpenFailed, and IPWorks errors
 * keep only their message. It derives from MarshalByRefObject, so it can be called across
 * application-domain boundaries.
 */
using System;
using System.Diagnostics;
using System.Threading;
using nsoftware.IPWorksSSL;
using LANDETRO.Common;
using BradaTro.Exceptions;

namespace BradaTro.DS
{
	public class ImapProviderTest : MarshalByRefObject, IProviderTest
	{
		private const string _cat = "ImapProvider";

		private ImapLocation _location;
		private int _iTimeout;

		public ImapProviderTest(ImapLocation location, int iTimeout)
		{
			_location = location;
			_iTimeout = iTimeout;
		}

		/// <summary>
		/// Produces an IMAP quoted string, for example turning a"b into "a\"b".
		/// </summary>
		private string EscapeCredentials(string s)
		{
			string ret = "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			return ret;
		}

		#region IProviderTest Members

		public void Test()
		{
			Trace.WriteLine("Test: >>", _cat);
			bool fConnected = false;
			Imaps imap = null;
			try
			{
				Trace.WriteLine("Test: creating imap connection...", _cat);
				imap = new Imaps();
				imap.MailServer = _location.Server;
				imap.MailPort = _location.Port;
				imap.User = EscapeCredentials(_location.User);
				imap.Password= EscapeCredentials(_location.Password);
				imap.SSLStartMode = _location.UseSSL ? ImapsSSLStartModes.sslAutomatic : ImapsSSLStartModes.sslNone;
				imap.OnSSLServerAuthentication += new Imaps.OnSSLServerAuthenticationHandler(imap_OnSSLServerAuthentication);

				imap.Timeout = _iTimeout;
				Trace.WriteLine("Test: connecting...", _cat);
				imap.Connect();
				// Marks that Disconnect is needed in the catch blocks; a failure during Connect
				// skips it.
				fConnected = true;

				Trace.WriteLine("Test: selecting mailbox...", _cat);
				imap.Mailbox = "\"" + _location.Mailbox + "\"";
				imap.SelectMailbox();
				Trace.WriteLine("Test: selecting mailbox...ok", _cat);
				imap.OnSSLServerAuthentication -= new Imaps.OnSSLServerAuthenticationHandler(imap_OnSSLServerAuthentication);
			}
			catch(IPWorksSSLImapsException e)
			{
				Trace.WriteLine("ERROR: Test: exception while connecting: " + e.Message, _cat);
				if (fConnected)
				{
					imap.Disconnect();
				}
				throw new DSException(DSError.SourceOpenFailed, new ApplicationException(e.Message));
			}
			catch(Exception e)
			{
				Trace.WriteLine("ERROR: Test: exception while connecting: " + e.Message, _cat);
				if (fConnected)
					imap.Disconnect();
				throw new DSException(DSError.SourceOpenFailed, e);
			}
			finally
			{
				// The component is disposed on both success and failure.
				if (imap != null)
					imap.Dispose();
			}
			
			Trace.WriteLine("Test: <<", _cat);
		}

		#endregion


		private void imap_OnSSLServerAuthentication(object sender, ImapsSSLServerAuthenticationEventArgs e)
		{
			if (!e.Accept)
			{
				Trace.WriteLine("ERROR: server certificate rejected: " + e.Status, _cat);
			}
		}
	}
}
