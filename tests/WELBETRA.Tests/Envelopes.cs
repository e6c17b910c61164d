using System;
using System.IO;
using BradaTro.Enveloping;

namespace WELBETRA.Tests
{
	/// <summary>
	/// Writes a queued message the way the Enveloper leaves it: name.envelope beside name.eml.
	/// </summary>
	internal static class Envelopes
	{
		public static void Write(string dir, string name, DateTime date)
		{
			File.WriteAllText(Path.Combine(dir, name + ".eml"), "Subject: " + name + "\r\n\r\nbody of " + name + "\r\n");
			Envelope e = new Envelope();
			e.Header = new EmailHeader();
			e.Body = new EmailBody();
			e.Source = new EmailSource();
			e.Header.MessageDate = date;
			e.Header.ReceivedDate = date;
			e.Source.File = name + ".eml";
			Envelope.Save(Path.Combine(dir, name + ".envelope"), e);
		}

		public static readonly Guid Store = new Guid("6f1c2a3e-0b4d-4c55-9a77-1d2e3f405162");

		/// <summary>
		/// A WELBETRA Configuration.xml assigning 2024 to one store.
		/// </summary>
		public static void WriteConfiguration(string dataDir)
		{
			File.WriteAllText(Path.Combine(dataDir, "Configuration.xml"),
				"<?xml version=\"1.0\"?><Databases><Configuration><StoreType>Embedded</StoreType><StoreGuid>" + Store +
				"</StoreGuid><StoreName>Archive 2024</StoreName><Location>Database: a.fdb;</Location>" +
				"<FromDate>2024-01-01T00:00:00</FromDate><ToDate>2024-12-31T23:59:59.999</ToDate></Configuration></Databases>");
		}
	}
}
