using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using BradaTro.Ada.Security;
using Core.Tests;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// The site and Core, with the Store component, whose /StoreManagement the store wizard uses, and the Search
	/// component, whose /Query gives the wizard's index step its root folder.
	/// </summary>
	public class StoreWizardSiteFixture : WebSiteFixture, IDisposable
	{
		private Process search;

		public StoreWizardSiteFixture()
		{
			StartStore("BradaTro.Store.exe");
			try
			{
				search = InstallTree.StartService(BaseDir, "Search", SearchSiteFixture.SearchPort);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		void IDisposable.Dispose()
		{
			if (search != null)
				InstallTree.Stop(search);
			search = null;
			Dispose();
		}
	}

	/// <summary>
	/// Archive stores (databases.aspx) and the archive-store wizard popup (databases_configure.aspx) that adds a
	/// store: what the page's script and the popup's RadWindow do in a browser is done here with the same posts.
	/// </summary>
	public class ArchiveStoresPagesTests : IClassFixture<StoreWizardSiteFixture>
	{
		private const string Wizard = "databases_configure.aspx?dblocid=-1&dbType=&active=0";
		private readonly StoreWizardSiteFixture site;
		private readonly CookieContainer cookies = new CookieContainer();

		public ArchiveStoresPagesTests(StoreWizardSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void The_wizard_creates_a_Firebird_store_that_the_list_then_shows()
		{
			Send("remotingtest.ashx", null);
			site.SignIn("admin", "Admin#2026", cookies);
			string dir = Path.Combine(site.BaseDir, "Store", "Data", "Wizard");
			string file = Path.Combine(dir, "Wizard.fdb");

			// Add opens the popup, which reads the page's hidden fields (GetConfigXml...) and posts them back.
			Dictionary<string, string> page = Hidden(Send("databases.aspx", null));
			page["ctl00$plhContent$BTN_Add"] = "Add...";
			page = Hidden(Send("databases.aspx", Form(page)));
			Dictionary<string, string> popup = Hidden(Send(Wizard, null));
			foreach (string field in new[] { "configXml", "configId", "configIndex", "configAudit" })
				popup[field] = page[field];
			popup["__EVENTTARGET"] = "__Page";
			string step = Send(Wizard, Form(popup));

			// The Firebird path: general, storetype, metapath, binarypath, then the dbverify callbacks.
			step = Next(step, "ctlWizardStepgeneral$TXB_ConnectionName", "Wizard", "ctlWizardStepgeneral$CHK_Visible", "on");
			step = Next(step, "ctlWizardStepstoretype$StoreType", "RB_FireBird");
			Assert.Contains("ctlWizardStepmetapath_TXB_Filename", step);
			step = Next(step, "ctlWizardStepmetapath$TXB_Filename", file);
			step = Next(step, "ctlWizardStepbinarypath$tbBinaryPath", Path.Combine(dir, "Binary"));
			Dictionary<string, string> state = Hidden(step);
			string callbackEvent = Regex.Match(step, "MakeCallback\\('ctlWizardStepdbverify_RadCallback', '(\\w+)'").Groups[1].Value;
			string script = "";
			for (int i = 0; i < 10 && callbackEvent.Length > 0; i++)
			{
				state["ctrlid"] = "ctlWizardStepdbverify_RadCallback";
				state["ctrlevent"] = callbackEvent;
				string answer = Send(Wizard, Form(state));
				script = Regex.Unescape(Regex.Match(answer, "\"script\":\"([^\"]*)\"").Groups[1].Value);
				state["__VIEWSTATE"] = Regex.Unescape(Regex.Match(answer, "\"viewstate\":\"([^\"]*)\"").Groups[1].Value);
				callbackEvent = Regex.Match(script, "MakeCallback\\('[^']*', '(\\w+)'").Groups[1].Value;
			}
			Assert.Equal("finished=true;", script);
			state.Remove("ctrlid");
			state.Remove("ctrlevent");
			state["btnNext"] = "Next";
			step = Send(Wizard, Form(state));
			// The index step opens with the index folder under the Search component's root.
			string index = Path.Combine(site.BaseDir, "Search", "Bin", "Indexes", "Wizard");
			Assert.Contains("value=\"" + index + "\"", step);
			step = Next(step, "ctlWizardStepindex$TXB_Filename", index);
			Assert.Contains("Type: Firebird database and file system", step);
			Dictionary<string, string> finish = Hidden(step);
			finish["btnFinish"] = "Finish";
			Match returned = Regex.Match(Send(Wizard, Form(finish)), "retvals = new Array\\s*\\('([^']*)','([^']*)','([^']*)', '([^']*)'\\)");
			Assert.True(returned.Success);

			// The popup's return value goes back to the page (WindowCallback), and Save stores the list.
			page["ctl00_plhContent_newdbs"] = string.Join(",", returned.Groups.Cast<Group>().Skip(1).Select(g => g.Value));
			page["__EVENTTARGET"] = "__Page";
			page.Remove("ctl00$plhContent$BTN_Add");
			Dictionary<string, string> added = Hidden(Send("databases.aspx", Form(page)));
			added["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", Send("databases.aspx", Form(added)));
			string list = Send("databases.aspx", null);
			Assert.Contains("<td>Wizard</td><td>Database: ", list);

			// The store's Firebird database exists and its schema verifies through the Store.
			Assert.True(File.Exists(file));
			string connection = "<Config xmlns=\"http://www.landetro.com/bradatro\"><FileSystem><BinPath>" + Path.Combine(dir, "Binary") +
				"</BinPath><AuthenticationType>WindowsProcess</AuthenticationType></FileSystem><SqlDatabase><AuthenticationType>SqlServer" +
				"</AuthenticationType><File>" + file + "</File></SqlDatabase></Config>";
			Store.Management.SchemaDetails details = new Store.Management.SchemaDetails(Store.Management.MessageType.Eml,
				Store.Management.DatabaseType.FS, Store.Management.DatabaseType.FireBird);
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
			{
				BradaTro.Store.Management management = Remote<BradaTro.Store.Management>(StorePort, "StoreManagement");
				Assert.True(management.GetSchemaType(connection, ref details));
				Assert.Equal(Store.Management.SchemaTypes.Current, details.SchemaType);
				Assert.True(management.VerifySchema(connection, ref details, false));
			}
			Assert.Contains("Guid=\"" + details.DbGuid + "\"", File.ReadAllText(Path.Combine(site.BaseDir, "Core", "Data", "BradaTroSettings.xml")));

			// Picked as the active archive store (the combo posts back) and saved, it stays picked.
			Dictionary<string, string> pick = Hidden(Send("databases.aspx", null));
			pick["ctl00$plhContent$ActiveDatabaseList$index"] = "0";
			pick["ctl00$plhContent$ActiveDatabaseList$value"] = details.DbGuid;
			pick["__EVENTTARGET"] = "ctl00$plhContent$ActiveDatabaseList";
			Dictionary<string, string> picked = Hidden(Send("databases.aspx", Form(pick)));
			picked["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", Send("databases.aspx", Form(picked)));
			Assert.Equal(details.DbGuid, Read(cs => cs.Store.GetActiveDatabase(BradaTro.CS.MessageType.Eml)), true);
			Assert.Equal(details.DbGuid, Hidden(Send("databases.aspx", null))["ctl00$plhContent$ActiveDatabaseList$value"], true);

			// A user who is not an administrator gets the list without the locations the service withholds.
			Assert.Contains("<td>Wizard</td><td></td>", site.Page(site.SignIn("alice", "Alice#2026"), "databases.aspx", null));
		}

		/// <summary>Posts the wizard's step with the given field values and its Next button; the next step's page.</summary>
		private string Next(string step, params string[] fields)
		{
			Dictionary<string, string> form = Hidden(step);
			for (int i = 0; i < fields.Length; i += 2)
				form[fields[i]] = fields[i + 1];
			form["btnNext"] = "Next";
			return Send(Wizard, Form(form));
		}

		private string Send(string path, string form)
		{
			return site.Page(cookies, path, form);
		}
	}
}
