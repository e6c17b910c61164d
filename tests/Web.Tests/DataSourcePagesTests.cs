using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Core.Tests;
using IPWorksSSL.Tests;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>The site and Core, with Core2 (the data source tests, /DSTests) and an IMAP server to archive from.</summary>
	public class DataSourceSiteFixture : WebSiteFixture, IDisposable
	{
		public const int Core2Port = 8014;
		public readonly Dovecot Imap;
		private readonly System.Diagnostics.Process core2;

		public DataSourceSiteFixture()
		{
			Imap = new Dovecot();
			core2 = InstallTree.StartService(BaseDir, "Core2", Core2Port);
		}

		void IDisposable.Dispose()
		{
			InstallTree.Stop(core2);
			Imap.Dispose();
			Dispose();
		}
	}

	/// <summary>
	/// The administrator's summary (Mar6UI/summary.aspx), the mail servers (datasources.aspx) and the mail-server
	/// wizard popup (datasourcewizard.aspx): what the pages' script and the popup's RadWindow do in a browser is
	/// done here with the same posts.
	/// </summary>
	public class DataSourcePagesTests : IClassFixture<DataSourceSiteFixture>
	{
		private const string Wizard = "datasourcewizard.aspx?locid=-1";
		private const string Content = "ctl00$plhContent$";
		private readonly DataSourceSiteFixture site;
		private readonly CookieContainer cookies = new CookieContainer();

		public DataSourcePagesTests(DataSourceSiteFixture site)
		{
			this.site = site;
			Send("remotingtest.ashx", null);
			site.SignIn("admin", "Admin#2026", cookies);
		}

		[Fact]
		public void The_summary_shows_its_sections_from_the_configuration()
		{
			string page = Send("summary.aspx", null);
			Assert.Contains("Licensed users:", page);
			Assert.Contains(">Not configured<", page);
			Assert.Contains("Mail servers archived from", page);
			Assert.Contains("Archive stores and indexes", page);
			string tree = Send("navigation.aspx", null);
			Assert.Contains("summary.aspx", tree);
			Assert.Contains("datasources.aspx", tree);
		}

		[Fact]
		public void The_wizard_adds_an_IMAP_mail_server_to_the_configuration()
		{
			Dictionary<string, string> page;
			string step = OpenWizard(out page);

			// general (another mail server: IMAP), config, then the verify callback through Core2's /DSTests.
			step = Next(step, "ctlWizardStepds_general$ServerType", "rbCustom");
			step = Next(step, "ctlWizardStepds_config$Provider", "rbImap", "ctlWizardStepds_config$txtImapServer", "127.0.0.1",
				"ctlWizardStepds_config$txtImapPort", site.Imap.Port.ToString(), "ctlWizardStepds_config$txtImapLogin", Dovecot.User,
				"ctlWizardStepds_config$txtImapPassword", Dovecot.Password, "ctlWizardStepds_config$txtImapFolder", "INBOX");
			VerifyFinishAndSave(step, "Mail server: 127.0.0.1", page);

			Location location = Read(cs => cs.DataSources).Locations.Single(l => l.Type == LocationType.Imap && l.DatasourceName.StartsWith(Dovecot.User + "-"));
			Assert.Equal(LocationType.Imap, location.Type);
			Assert.True(location.Active);
			Assert.Equal(Dovecot.User + "-INBOX-127.0.0.1", location.DatasourceName);
			Assert.Contains("<Port>" + site.Imap.Port + "</Port>", location.Config.OuterXml);
		}

		[Fact]
		public void The_wizard_adds_an_Exchange_journal_mailbox_to_the_configuration()
		{
			// alice's mailbox as the ADODB stand-in serves it to Core2 (ExchangeStoreRoot: its Bin folder).
			Directory.CreateDirectory(Path.Combine(site.BaseDir, "Core2", "Bin", "backofficestorage", "landetro.test", "MBX", "alice"));
			Dictionary<string, string> page;
			string step = Next(OpenWizard(out page), "ctlWizardStepds_general$ServerType", "rbExchange");
			Assert.Contains("alice@example.test</td><td>Local server</td>", step);
			Assert.Contains("bob@example.test</td><td>Remote server</td>", step);

			// Next posts the ticked row (alice's) and the other rows' radios, each alone in its group, with nothing.
			Dictionary<string, string> form = FormOf(step);
			form["btnNext"] = "Next";
			step = Next(Send(Wizard, Form(form)), "ctlWizardStepds_config$Provider", "rbExOleDb");
			VerifyFinishAndSave(step, "Mail server: MAIL01", page);

			Location location = Read(cs => cs.DataSources).Locations.Single(l => l.Type == LocationType.ExOleDb);
			Assert.Equal("LDAP://CN=Alice Archer,CN=Users,DC=landetro,DC=test", location.DatasourceName);
			Assert.Contains("<Mailbox>alice@example.test</Mailbox>", location.Config.OuterXml);
		}

		[Fact]
		public void The_summary_activates_an_inactive_mail_server()
		{
			XmlDocument config = new XmlDocument();
			config.LoadXml("<ImapLocation xmlns=\"http://www.landetro.com/bradatro\"><Server>127.0.0.1</Server><User>other</User>" +
				"<Mailbox>INBOX</Mailbox><Port>" + site.Imap.Port + "</Port><UseSSL>false</UseSSL></ImapLocation>");
			CSDataSources sources = new CSDataSources();
			sources.Locations = new[] { new Location(LocationType.Imap, config.DocumentElement, false, "other-INBOX-127.0.0.1", LocationSourceType.Mailbox, "") };
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				Remote<CSCoordinator>(CorePort, "CS").DataSources = sources;

			// The site's configuration cache polls the Core (every 10 s). The inactive row has the Activate command; it
			// marks the page unsaved, and Save writes the data sources.
			string page = Send("summary.aspx", null);
			for (DateTime until = DateTime.Now.AddSeconds(40); !page.Contains("other-INBOX") && DateTime.Now < until; page = Send("summary.aspx", null))
				System.Threading.Thread.Sleep(1000);
			Assert.Contains("Some mail servers are not archived from.", page);
			Dictionary<string, string> form = Hidden(page);
			form["__EVENTTARGET"] = Regex.Match(page, "__doPostBack\\((?:'|&#39;)([^'&]*btnActivate)").Groups[1].Value;
			Dictionary<string, string> activated = Hidden(Send("summary.aspx", Form(form)));
			activated["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", Send("summary.aspx", Form(activated)));
			Assert.True(Read(cs => cs.DataSources).Locations.Single().Active);
		}

		/// <summary>
		/// Add on the mail servers page (page: its fields then) opens the popup, which reads the page's hidden fields
		/// (GetConfigXml...) and posts them back; the popup's first step.
		/// </summary>
		private string OpenWizard(out Dictionary<string, string> page)
		{
			page = Hidden(Send("datasources.aspx", null));
			page[Content + "btnAdd"] = "Add...";
			page = Hidden(Send("datasources.aspx", Form(page)));
			Dictionary<string, string> popup = Hidden(Send(Wizard, null));
			foreach (string field in new[] { "configXml", "configId", "configExchange" })
				popup[field] = page[field];
			popup["__EVENTTARGET"] = "__Page";
			return Send(Wizard, Form(popup));
		}

		/// <summary>
		/// The verify step: its callback tests the connection through Core2's /DSTests, then Next to the summary
		/// (holding summary), Finish, and the popup's return value back on the page (WindowCallback), which Save stores.
		/// </summary>
		private void VerifyFinishAndSave(string step, string summary, Dictionary<string, string> page)
		{
			Dictionary<string, string> state = Hidden(step);
			state["ctrlid"] = "ctlWizardStepds_verify_RadCallback";
			state["ctrlevent"] = Regex.Match(step, "MakeCallback\\('ctlWizardStepds_verify_RadCallback', '(\\w+)'").Groups[1].Value;
			string answer = Send(Wizard, Form(state));
			// The answer's script says how the test went; its html the progress text (the error when it failed).
			Assert.True(Regex.Unescape(Regex.Match(answer, "\"script\":\"([^\"]*)\"").Groups[1].Value) == "finished=true;", answer);
			state["__VIEWSTATE"] = Regex.Unescape(Regex.Match(answer, "\"viewstate\":\"([^\"]*)\"").Groups[1].Value);
			state.Remove("ctrlid");
			state.Remove("ctrlevent");
			state["btnNext"] = "Next";
			step = Send(Wizard, Form(state));
			Assert.Contains(summary, step);
			Dictionary<string, string> finish = Hidden(step);
			finish["btnFinish"] = "Finish";
			Match returned = Regex.Match(Send(Wizard, Form(finish)), "radWindow.Close\\('([^']*)'\\)");
			Assert.True(returned.Success);

			page["ctl00_plhContent_newdbs"] = returned.Groups[1].Value;
			page["__EVENTTARGET"] = "__Page";
			page.Remove(Content + "btnAdd");
			Dictionary<string, string> added = Hidden(Send("datasources.aspx", Form(page)));
			added["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", Send("datasources.aspx", Form(added)));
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
