using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// The configuration pages of the services: the store pool (dbmanagement.aspx) and the user mailbox
	/// synchronization (exchange.aspx) with its folder rule wizard popup (exchange_configure.aspx). What the pages'
	/// scripts and the popup's RadWindow do in a browser is done here with the same posts.
	/// </summary>
	public class ServiceConfigurationPagesTests : IClassFixture<WebSiteFixture>
	{
		private const string Content = "ctl00$plhContent$";
		private readonly WebSiteFixture site;
		private readonly CookieContainer cookies = new CookieContainer();

		public ServiceConfigurationPagesTests(WebSiteFixture site)
		{
			this.site = site;
			Send("remotingtest.ashx", null);
			site.SignIn("admin", "Admin#2026", cookies);
		}

		[Fact]
		public void The_store_pool_moved_and_scheduled_on_the_page_is_saved()
		{
			Assert.Contains("href=\"dbmanagement.aspx\"", Send("navigation.aspx", null));
			CSDbPool seeded = new CSDbPool();
			seeded.Databases = new[] { PoolStore("Pool 2027", 1), PoolStore("Pool 2028", 2) };
			using (Admin())
				Remote<CSCoordinator>(CorePort, "CS").PoolConnections = seeded;

			// Row 0 down (the row's button selects its row first), then the schedule: every 3 months from now on.
			string page = Send("dbmanagement.aspx", null);
			Assert.Contains("Pool 2027", page);
			Assert.Contains("E-mails: /srv/pool/Pool 2028", page);
			Dictionary<string, string> form = FormOf(page);
			string down = Regex.Match(page, "name=\"([^\"]*\\$btnDown)\"").Groups[1].Value;
			form[Content + "gridPoolDbs$selected"] = "0";
			form[down + ".x"] = "4";
			form[down + ".y"] = "4";
			form = FormOf(Post("dbmanagement.aspx", form));
			form[Content + "cbStatus"] = "on";
			form[Content + "ltMonth$index"] = "2";
			form = FormOf(AutoPostBack("dbmanagement.aspx", form, Content + "ltMonth"));
			form["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", Post("dbmanagement.aspx", form));

			CSDbPool pool = Read(cs => cs.PoolConnections);
			Assert.Equal("Pool 2028", pool.Databases.OrderBy(d => d.Priority).First().DatabaseName);
			Assert.Equal(3, pool.Schedule.Month);
			Assert.True(Convert.ToBoolean(pool.Enabled));
			Assert.True(Convert.ToDateTime(pool.NextSwapDate) >= DateTime.Today);
		}

		[Fact]
		public void The_mailbox_synchronization_settings_are_saved_and_the_connection_test_fails_without_exchange()
		{
			Assert.Contains("href=\"exchange.aspx\"", Send("navigation.aspx", null));
			// The settings apply to the users of the mail servers: with none, the page asks for one first.
			XmlDocument config = new XmlDocument();
			config.LoadXml("<ImapLocation xmlns=\"http://www.landetro.com/bradatro\"><Server>127.0.0.1</Server><User>sync</User>" +
				"<Mailbox>INBOX</Mailbox><Port>143</Port><UseSSL>false</UseSSL></ImapLocation>");
			CSDataSources sources = new CSDataSources();
			sources.Locations = new[] { new Location(LocationType.Imap, config.DocumentElement, true, "sync-INBOX-127.0.0.1", LocationSourceType.Mailbox, "") };
			using (Admin())
				Remote<CSCoordinator>(CorePort, "CS").DataSources = sources;
			// The site's configuration cache polls the Core every 10 s.
			string page = Send("exchange.aspx", null);
			for (DateTime until = DateTime.Now.AddSeconds(40); page.Contains("Add a mail server first") && DateTime.Now < until; page = Send("exchange.aspx", null))
				System.Threading.Thread.Sleep(1000);

			// Enabling the synchronization (an AutoPostBack) enables the connection settings.
			Dictionary<string, string> form = FormOf(page);
			form[Content + "cbPollingEnable"] = "on";
			form = FormOf(AutoPostBack("exchange.aspx", form, Content + "cbPollingEnable"));
			form[Content + "connection"] = "rbEWS";
			form[Content + "tbLogin"] = "LANDETRO\\sync";
			form[Content + "tbPassword"] = "Sync#2026";

			// The test runs the Exchange Web Services poller in its test mode on the Core: no Exchange server here.
			form[Content + "btnTest"] = "Test connection";
			string tested = Post("exchange.aspx", form);
			Assert.Contains("DisplayWarning(\"The Exchange server could not be reached with this account.\")", tested);

			form = FormOf(tested);
			form["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", Post("exchange.aspx", form));
			CSUMPolling polling = Read(cs => cs.UMPolling);
			Assert.True(polling.Enabled);
			Assert.Equal(ConnectionType.EWS, polling.ConnectionType);
			Assert.Equal("LANDETRO\\sync", polling.Username);
			Assert.Equal("Sync#2026", polling.Password);
		}

		[Fact]
		public void A_folder_rule_made_in_the_wizard_and_saved_is_in_the_configuration()
		{
			const string Wizard = "exchange_configure.aspx";
			const string Step = "ctlWizardStepexch_";
			Dictionary<string, string> page = FormOf(Send("exchange.aspx", null));
			page[Content + "btnAdd"] = "Add...";
			page = FormOf(Send("exchange.aspx", Form(page)));
			Dictionary<string, string> popup = Hidden(Send(Wizard, null));
			popup["configXml"] = page["configXml"];
			popup["configId"] = page["configId"];
			popup["__EVENTTARGET"] = "__Page";

			// general, folders (one folder), users (all users), review, Finish.
			string step = Send(Wizard, Form(popup));
			step = PostStep(step, Wizard, "btnNext", Step + "general$txtName", "Private folders", Step + "general$cbEnabled", "on");
			step = PostStep(step, Wizard, Step + "folders$btnAdd", Step + "folders$txtFolder", "Private");
			step = PostStep(step, Wizard, "btnNext");
			step = PostStep(step, Wizard, "btnNext");
			step = PostStep(step, Wizard, "btnNext");
			Assert.Contains("'Private'", step);
			Match returned = Regex.Match(PostStep(step, Wizard, "btnFinish"), "radWindow.Close\\('([^']*)'\\)");
			Assert.True(returned.Success);

			// WindowCallback puts the rule in the page's hidden field and posts back; then the master's Save.
			page["ctl00_plhContent_newdbs"] = returned.Groups[1].Value;
			page["__EVENTTARGET"] = "__Page";
			page.Remove(Content + "btnAdd");
			string added = Send("exchange.aspx", Form(page));
			Assert.Contains("Private folders", added);
			Dictionary<string, string> save = FormOf(added);
			save["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", Send("exchange.aspx", Form(save)));

			FolderRule rule = Read(cs => cs.UMPolling).ExcludeFolderRules.Single(r => r.Name == "Private folders");
			Assert.True(rule.Enabled);
			Assert.Equal("Private", rule.Folders.Single());
			Assert.Equal("*", rule.Mailboxes.Single().Data);
		}

		/// <summary>A pool store on the file system (its e-mails under /srv/pool/name).</summary>
		private static PoolDatabase PoolStore(string name, int priority)
		{
			XmlDocument config = new XmlDocument();
			config.LoadXml("<Config xmlns=\"http://www.landetro.com/bradatro\"><FileSystem><BinPath>/srv/pool/" + name + "</BinPath></FileSystem></Config>");
			PoolDatabase db = new PoolDatabase();
			db.Guid = Guid.NewGuid().ToString();
			db.DatabaseName = name;
			db.DatabaseType = BradaTro.CS.DatabaseType.FS;
			db.Visible = true;
			db.Priority = priority;
			db.ConfigArchive = config.DocumentElement;
			db.ConfigBrowse = config.DocumentElement;
			return db;
		}

		/// <summary>Posts the wizard's step as the browser would, with the given field values and button.</summary>
		private string PostStep(string step, string wizard, string button, params string[] fields)
		{
			Dictionary<string, string> form = FormOf(step);
			for (int i = 0; i < fields.Length; i += 2)
				form[fields[i]] = fields[i + 1];
			form[button] = "x";
			string next = Send(wizard, Form(form));
			Assert.DoesNotContain("class=\"error\"", next);
			return next;
		}

		private static AdaCallContext Admin()
		{
			return new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026"));
		}

		private string Post(string path, Dictionary<string, string> form)
		{
			return Send(path, Form(form));
		}

		/// <summary>The postback of a changed AutoPostBack control (the page shows its changes unsaved).</summary>
		private string AutoPostBack(string path, Dictionary<string, string> form, string control)
		{
			form["__EVENTTARGET"] = control;
			string page = Post(path, form);
			Assert.Contains("There are unsaved changes", page);
			return page;
		}

		private string Send(string path, string form)
		{
			return site.Page(cookies, path, form);
		}
	}

	/// <summary>
	/// The search index management page (search_configuration.aspx) over the Search component with the archive
	/// store's index: the index with its state, and the schedule and default language saved to the configuration.
	/// </summary>
	public class SearchConfigurationPageTests : IClassFixture<SearchSiteFixture>
	{
		private const string Content = "ctl00$plhContent$";
		private readonly SearchSiteFixture site;

		public SearchConfigurationPageTests(SearchSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void The_indexes_are_listed_and_the_schedule_and_language_are_saved()
		{
			CookieContainer cookies = site.SignIn("admin", "Admin#2026");
			Assert.Contains("href=\"search_configuration.aspx\"", site.Page(cookies, "navigation.aspx", null));
			string page = site.Page(cookies, "search_configuration.aspx", null);
			Assert.Contains("<td>Archive 2026</td>", page);
			Assert.Matches("<td>(Online|Initialising|Rebuilding|Pending)</td>", page);

			// Daily at 07:30, German (the languages are the Search component's: HKLM ContentIndex\Language).
			Dictionary<string, string> form = FormOf(page);
			string german = Regex.Match(page, "cmbDefaultLanguage.*?</select>", RegexOptions.Singleline).Value;
			int index = Regex.Matches(german, "<option value=\"(\\d+)\"").Cast<Match>().ToList().FindIndex(m => m.Groups[1].Value == "1031");
			Assert.True(index >= 0);
			form[Content + "schedule"] = "RB_Daily";
			form[Content + "DDL_Hour$index"] = "7";
			form[Content + "DDL_Minute$index"] = "2";
			form[Content + "cmbDefaultLanguage$index"] = index.ToString();
			form["__EVENTTARGET"] = Content + "RB_Daily";
			form = FormOf(site.Page(cookies, "search_configuration.aspx", Form(form)));
			form["ctl00$butSave"] = "Save";
			Assert.Contains("The settings were saved.", site.Page(cookies, "search_configuration.aspx", Form(form)));

			CSSearch search;
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				search = Remote<CSCoordinator>(CorePort, "CS").Search;
			Assert.Equal(SchedulerConf.SchedulerMethod.Daily, search.SchedulerConfiguration.Method);
			Assert.Equal(730, search.SchedulerConfiguration.DailyTime);
			Assert.Equal(1031, search.WordBreakerSettings.LocaleID);
		}
	}
}
