using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Configuration;
using System.Security.Permissions;

using ML.Remoting;

namespace ML.NS
{
	/// <summary>
	/// Notification service, published by Core's remoting host at /Notifications.
	/// Takes a finished message with its envelope and leaves it as a queue file in the SMTP
	/// pickup folder (app setting SMTPPickupFolder), from where the SMTP sender plug-in sends it.
	/// The queue file holds the SMTP commands up to DATA, then the message data ending in ".".
	/// </summary>
	public class NotificationServices : MarshalByRefObject, IRemotingComponent
	{
		private const string _cat = "NotificationServices";

		/// <summary>
		/// Sub folder of the pickup folder where queue files are written before they are moved
		/// into the pickup folder whole; the sender only takes files, never folders.
		/// </summary>
		private const string _tempFolder = ".incoming";

		private string m_sPickupFolder;

		public NotificationServices()
		{
		}

		/// <summary>
		/// Infinite lifetime for the published instance.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Infrastructure=true)]
		public override object InitializeLifetimeService()
		{
			return null;
		}

	#region IRemotingComponent Members
		/// <summary>
		/// Reads the pickup folder from the app setting SMTPPickupFolder and creates it when
		/// missing. The configuration folder is not used.
		/// </summary>
		public bool Init(string configDir)
		{
			Trace.WriteLine("Init: >>", _cat);
			try
			{
				m_sPickupFolder = LoadPickupFolder();
				Trace.WriteLine("Init: pickup folder [" + m_sPickupFolder + "]", _cat);
			}
			catch (Exception e)
			{
				Trace.WriteLine("ERROR: Init: " + e.Message, _cat);
				return false;
			}
			Trace.WriteLine("Init: <<", _cat);
			return true;
		}

		private static string LoadPickupFolder()
		{
			string sFolder = ConfigurationManager.AppSettings["SMTPPickupFolder"];
			if (sFolder == null)
			{
				// Under Mono, once anything in a non-default AppDomain (a plug-in's) has touched
				// System.Web.Hosting.HostingEnvironment (CSLocalCache does), ConfigurationManager
				// gives no appSettings any more; the domain's own configuration file still has them.
				sFolder = ReadAppSetting(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, "SMTPPickupFolder");
			}
			if (sFolder == null || sFolder.Length == 0)
			{
				throw new ConfigurationErrorsException("Notification services: the app setting SMTPPickupFolder is missing");
			}
			sFolder = Path.GetFullPath(sFolder);
			Directory.CreateDirectory(Path.Combine(sFolder, _tempFolder));
			return sFolder;
		}

		public void UnInit()
		{
			Trace.WriteLine("UnInit", _cat);
		}
	#endregion

		/// <summary>
		/// An appSettings value read straight from a configuration file; null when it is not there.
		/// </summary>
		private static string ReadAppSetting(string configFile, string key)
		{
			if (configFile == null || !File.Exists(configFile))
				return null;
			XmlDocument doc = new XmlDocument();
			doc.Load(configFile);
			foreach (XmlElement add in doc.SelectNodes("/configuration/appSettings/add"))
			{
				if (add.GetAttribute("key") == key)
					return add.GetAttribute("value");
			}
			return null;
		}

		/// <summary>
		/// The pickup folder; an instance not published by the remoting host (created in the
		/// caller's process) reads it from the caller's own configuration on first use.
		/// </summary>
		internal string PickupFolder
		{
			get
			{
				if (m_sPickupFolder == null)
				{
					m_sPickupFolder = LoadPickupFolder();
				}
				return m_sPickupFolder;
			}
		}

		/// <summary>
		/// Folder where queue files are written before they enter the pickup folder.
		/// </summary>
		internal string TempFolder
		{
			get { return Path.Combine(PickupFolder, _tempFolder); }
		}

		/// <summary>
		/// Queues a message for sending: MAIL FROM the envelope sender, RCPT TO each recipient,
		/// DATA, then the message with dot-stuffed lines and the closing ".".
		/// </summary>
		/// <param name="envelope">Sender and recipients; at least one recipient.</param>
		/// <param name="message">The RFC 822 message.</param>
		public void Submit(MessageEnvelope envelope, byte[] message)
		{
			if (envelope == null)
				throw new ArgumentNullException("envelope");
			if (message == null)
				throw new ArgumentNullException("message");

			string[] recipients = envelope.Recipients;
			if (recipients.Length == 0)
				throw new ArgumentException("The envelope has no recipients", "envelope");

			Trace.WriteLine(string.Format("Submit: from [{0}] to [{1}], size [{2}]",
				envelope.Sender, string.Join(", ", recipients), message.Length), _cat);

			CustomMessage msg = new CustomMessage(this);
			StreamWriter sw = msg.GetStream();
			try
			{
				sw.Write("MAIL FROM: <" + AddressOnly(envelope.Sender) + ">\r\n");
				foreach (string recipient in recipients)
				{
					sw.Write("RCPT TO: <" + AddressOnly(recipient) + ">\r\n");
				}
				sw.Write("DATA\r\n");
				sw.Flush();
				WriteData(sw.BaseStream, message);
			}
			catch
			{
				// A queue file that was not written whole never enters the pickup folder.
				string sPartial = ((FileStream) sw.BaseStream).Name;
				sw.Close();
				File.Delete(sPartial);
				throw;
			}
			msg.CloseStream(sw);
		}

		/// <summary>
		/// Keeps only the address of "Name &lt;address&gt;"; line breaks are never let through
		/// into a command line.
		/// </summary>
		private static string AddressOnly(string address)
		{
			if (address == null)
				return "";
			string s = address.Trim();
			int iStart = s.LastIndexOf('<');
			int iEnd = s.LastIndexOf('>');
			if (iStart >= 0 && iEnd > iStart)
				s = s.Substring(iStart + 1, iEnd - iStart - 1).Trim();
			return s.Replace("\r", "").Replace("\n", "");
		}

		/// <summary>
		/// Writes the message as SMTP DATA: CRLF line ends, a dot doubled at the start of a line,
		/// and the closing "." line.
		/// </summary>
		private static void WriteData(Stream output, byte[] message)
		{
			bool bLineStart = true;
			int i = 0;
			while (i < message.Length)
			{
				byte b = message[i];
				if (bLineStart && b == (byte) '.')
				{
					output.WriteByte((byte) '.');
				}
				if (b == (byte) '\r')
				{
					output.WriteByte((byte) '\r');
					output.WriteByte((byte) '\n');
					i += (i + 1 < message.Length && message[i + 1] == (byte) '\n') ? 2 : 1;
					bLineStart = true;
					continue;
				}
				if (b == (byte) '\n')
				{
					output.WriteByte((byte) '\r');
					output.WriteByte((byte) '\n');
					i++;
					bLineStart = true;
					continue;
				}
				output.WriteByte(b);
				bLineStart = false;
				i++;
			}
			if (!bLineStart)
			{
				output.WriteByte((byte) '\r');
				output.WriteByte((byte) '\n');
			}
			byte[] end = Encoding.ASCII.GetBytes(".\r\n");
			output.Write(end, 0, end.Length);
		}
	}
}
