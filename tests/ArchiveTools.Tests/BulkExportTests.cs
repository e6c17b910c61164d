using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BradaTroBulkExport;
using WinTools.Tests;
using Xunit;

namespace ArchiveTools.Tests
{
	public class BulkExportTests
	{
		/// <summary>
		/// The user's path: connect to the web application, search (all of the store), download the
		/// hits as .eml files: one export folder with Folder_1 holding each message's source and
		/// its index, the start page and the page list beside it, each with its style sheet.
		/// </summary>
		[Fact]
		public void ConnectSearchAndDownloadWritesEveryMessageWithItsIndex()
		{
			using (FakeWebApplication web = new FakeWebApplication(3))
			{
				Exception failure = null;
				List<Form> before = UiThread.OpenForms();
				UiThread.Start(() =>
				{
					MainFrm main = new MainFrm("en-US");
					main.Shown += delegate { main.Connect(web.Url, "EXAMPLE\\bob", "secret", false); };
					Application.Run(main);
				}, ex => failure = ex);
				MainFrm shown = UiThread.WaitForForm<MainFrm>(30000, before);
				try
				{
					UiThread.WaitFor(shown, () => shown.MdiChildren.Length == 1, 30000, "the search window");
					EmailFrm search = (EmailFrm)UiThread.Get(shown, () => shown.MdiChildren[0]);
					ListBox stores = (ListBox)UiThread.Field(search, "dbListBox");
					UiThread.WaitFor(search, () => stores.SelectedItems.Count == 1, 30000, "the archive stores");
					string target = Path.Combine(Path.GetTempPath(), "bulkexport-" + Guid.NewGuid().ToString("N"));
					UiThread.Do(search, () => ((TextBox)UiThread.Field(search, "path")).Text = target);

					Button find = (Button)UiThread.Field(search, "findBtn");
					Button download = (Button)UiThread.Field(search, "downEmailBtn");
					UiThread.WaitFor(search, () => find.Enabled, 30000, "the search clauses");
					UiThread.Do(search, () => find.PerformClick());
					UiThread.WaitFor(search, () => download.Enabled, 30000, "the search results");
					UiThread.Do(search, () => download.PerformClick());
					UiThread.WaitFor(search, () => Directory.Exists(target) && Directory.GetFiles(target, "Footer.xml", SearchOption.AllDirectories).Length == 1
						&& download.Enabled, 60000, "the download");
					Assert.Null(failure);

					string export = Directory.GetDirectories(target).Single();
					Assert.StartsWith("GFIMArc_Export_", Path.GetFileName(export));
					string folder = Path.Combine(export, "Folder_1");
					for (int id = 1; id <= 3; id++)
					{
						string eml = File.ReadAllText(Path.Combine(folder, "mailarchiver_" + id + "_" + FakeWebApplication.StoreGuid + ".eml"));
						Assert.Contains("Subject: Message " + id, eml);
					}
					XmlDocument index = new XmlDocument();
					index.Load(Path.Combine(folder, "Folder_1.xml"));
					Assert.Equal(3, index.SelectNodes("/BradaTroBulkExportDownload/DownloadList/*").Count);
					Assert.Contains("../Styles/EmailDownload.xsl", index.OuterXml);
					XmlDocument footer = new XmlDocument();
					footer.Load(Path.Combine(export, "Footer.xml"));
					Assert.Contains("Styles/Footer.xsl", footer.OuterXml);
					Assert.True(File.Exists(Path.Combine(export, "Styles", "EmailDownload.xsl")));
					Directory.Delete(target, true);
				}
				finally
				{
					UiThread.Do(shown, () => { foreach (Form child in shown.MdiChildren) ((EmailFrm)child).CloseFrm = true; shown.Close(); });
				}
			}
		}
	}
}
