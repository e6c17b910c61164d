using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Utilities;
using Store.Audit;
using Tests.Shared;
using Store.Core;
using WELBETRA.Configuration;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class BixImportTests
	{
		public const int WelbetraPort = 8020;
		private readonly CoreServiceFixture core;

		public BixImportTests(CoreServiceFixture core)
		{
			this.core = core;
		}

		/// <summary>
		/// WELBETRA, started from the install tree beside Core, Core2 and the Store, takes a .bix file dropped into its
		/// pickup folder through its .bix plug-in, Enveloper, Worker and Transfer into the store the Configurator assigns
		/// the message's year to; the Store audits the upload as a bulk import in the shipped audit database.
		/// </summary>
		[Fact]
		public void BixFileInWelbetrasPickupIsArchivedAndAuditedAsImport()
		{
			Guid db = StoreHostTests.CreateActiveStore(core);
			AdaFormsIdentity admin = new AdaFormsIdentity("admin", "Admin#2026");
			BradaTro.Store.AuditDataRetrieval audit = (BradaTro.Store.AuditDataRetrieval)Activator.GetObject(
				typeof(BradaTro.Store.AuditDataRetrieval), core.Url(CoreServiceFixture.StorePort, "AuditRetrieval"));
			string enveloper = Path.Combine(core.BaseDir, "WELBETRA", "Data", "ESettings.xml");
			File.WriteAllText(enveloper, File.ReadAllText(enveloper).Replace("Interval=\"1\"", "Interval=\"0.1\""));
			Process welbetra = InstallTree.StartService(core.BaseDir, "WELBETRA", WelbetraPort);
			try
			{
				// As the WELBETRA Configurator does: change settings, add the store for 2026, apply.
				Config config = (Config)Activator.GetObject(typeof(Config), core.Url(WelbetraPort, "WELBETRA/Configuration"));
				config.PrepareForUpdates();
				DatabaseInfo store = new DatabaseInfo(db, "Embedded", "Store host", "", "", null);
				store.FromDate = new DateTime(2026, 1, 1);
				store.ToDate = new DateTime(2026, 12, 31);
				config.Add(store);
				config.Save();

				byte[] mail = Encoding.ASCII.GetBytes("From: Ann <ann@example.org>\r\nTo: Bob Baker <bob@example.test>\r\n" +
					"Subject: Imported\r\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@example.org>\r\n" +
					"Date: Mon, 7 Dec 2026 10:00:00 +0000\r\n\r\nHello Bob\r\n");
				using (FileStream file = File.Create(Path.Combine(core.BaseDir, "WELBETRA", "Pickup", "import.bix")))
				using (ENStream bix = new ENStream(file, true))
				{
					bix.Write(mail, 0, mail.Length);
				}

				using (new AdaCallContext(admin))
				{
					int total = 0;
					for (int i = 0; i < 240 && total == 0; i++)
					{
						Thread.Sleep(1000);
						audit.GetImportData(db, null, null, SortColumn.DateDesc, 0, 10, out total);
					}
					Assert.Equal(1, Assert.Single(audit.GetImportData(db, null, null, SortColumn.DateDesc, 0, 10, out total)).TotalMessages);
					audit.GetArchiveData(db, null, null, SortColumn.DateDesc, 0, 10, out total);
					Assert.Equal(0, total);
				}
				using (new AdaCallContext(new AdaFormsIdentity("bob", "Bob#2026")))
				{
					EmailMessageRetrieval retrieval = (EmailMessageRetrieval)Activator.GetObject(typeof(EmailMessageRetrieval),
						core.Url(CoreServiceFixture.StorePort, "EmailRetrieval"));
					Assert.Equal(1, retrieval.GetMessagesCount(db, "ann@example.org", "0d2a5b7e-1c3f-4e6a-9b8d-000000000004"));
				}
			}
			finally
			{
				InstallTree.Stop(welbetra);
			}
		}

	}
}
