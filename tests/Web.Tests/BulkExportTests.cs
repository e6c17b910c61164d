using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BradaTroBulkExport;
using WinTools.Tests;
using Xunit;

namespace Web.Tests
{
	/// <summary>
	/// The bulk export tool (BradaTroBulkExport) against the site: alice signs in through the tool's connection
	/// (securitytest.ashx), searches the archive through search.asmx, downloads the hit as .eml with its index, then
	/// exports it to a PST.
	/// </summary>
	public class BulkExportTests : IClassFixture<SearchSiteFixture>
	{
		private readonly SearchSiteFixture site;

		public BulkExportTests(SearchSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void Alice_searches_downloads_her_message_with_its_index_and_exports_it_to_a_PST()
		{
			Exception failure = null;
			List<Form> before = UiThread.OpenForms();
			UiThread.Start(() =>
			{
				MainFrm main = new MainFrm("en-US");
				main.Shown += delegate { main.Connect(site.Url, "alice", "Alice#2026", false); };
				Application.Run(main);
			}, ex => failure = ex);
			MainFrm shown = UiThread.WaitForForm<MainFrm>(30000, before);
			string target = Path.Combine(Path.GetTempPath(), "bulkexport-" + Guid.NewGuid().ToString("N"));
			try
			{
				UiThread.WaitFor(shown, () => shown.MdiChildren.Length == 1, 30000, "the search window");
				EmailFrm search = (EmailFrm)UiThread.Get(shown, () => shown.MdiChildren[0]);
				ListBox stores = (ListBox)UiThread.Field(search, "dbListBox");
				UiThread.WaitFor(search, () => stores.SelectedItems.Count == 1, 30000, "the archive stores");
				UiThread.Do(search, () => ((TextBox)UiThread.Field(search, "path")).Text = target);

				// The indexer takes the message in within its first runs: the search is repeated until it finds it.
				Button find = (Button)UiThread.Field(search, "findBtn");
				Button download = (Button)UiThread.Field(search, "downEmailBtn");
				Connection connection = (Connection)UiThread.Field(search, "conn");
				UiThread.WaitFor(search, () => find.Enabled, 30000, "the search clauses");
				for (DateTime until = DateTime.Now.AddMinutes(2); connection.Total == 0 && DateTime.Now < until; System.Threading.Thread.Sleep(2000))
				{
					UiThread.Do(search, () => find.PerformClick());
					UiThread.WaitFor(search, () => find.Enabled, 60000, "the search results");
				}
				Assert.Equal(1, connection.Total);
				UiThread.WaitFor(search, () => download.Enabled, 30000, "the download button");
				UiThread.Do(search, () => download.PerformClick());
				UiThread.WaitFor(search, () => Directory.Exists(target) && Directory.GetFiles(target, "Footer.xml", SearchOption.AllDirectories).Length == 1 && download.Enabled, 60000, "the download");
				Assert.Null(failure);

				string folder = Path.Combine(Directory.GetDirectories(target).Single(), "Folder_1");
				Assert.Contains("Subject: " + ArchiveSiteFixture.Subject, File.ReadAllText(Path.Combine(folder, "mailarchiver_" + site.MessageId + "_" + site.StoreGuid + ".eml")));
				XmlDocument index = new XmlDocument();
				index.Load(Path.Combine(folder, "Folder_1.xml"));
				Assert.Equal(1, index.SelectNodes("/BradaTroBulkExportDownload/DownloadList/*").Count);
				Assert.Contains("../Styles/EmailDownload.xsl", index.OuterXml);

				// The PST export keeps its file (closed at the end of the run), with its index beside it.
				string pst = Path.Combine(target, "export.pst");
				UiThread.Do(search, () =>
				{
					((RadioButton)UiThread.Field(search, "downloadPSTButton")).Checked = true;
					((TextBox)UiThread.Field(search, "PSTPath")).Text = pst;
					download.PerformClick();
				});
				UiThread.WaitFor(search, () => File.Exists(Path.Combine(target, "export.xml")) && download.Enabled, 60000, "the PST export");
				Assert.True(File.Exists(pst));
				Assert.Null(failure);
			}
			finally
			{
				UiThread.Do(shown, () => { foreach (Form child in shown.MdiChildren) ((EmailFrm)child).CloseFrm = true; shown.Close(); });
				if (Directory.Exists(target))
					Directory.Delete(target, true);
			}
		}
	}
}
