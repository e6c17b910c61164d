using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// SQL Server auditing (auditing.aspx), its wizard popup (auditing_configure.aspx) and the audit logins popup
	/// (database_auditing.aspx), with the Store component the popups check the SQL Server through: the page's Save
	/// writes the auditing settings to the Core's configuration service; the popups' work needs Microsoft SQL Server,
	/// which is not here, so they stop with their own error at the login check.
	/// </summary>
	public class AuditingConfigurationPagesTests : IClassFixture<StoreWizardSiteFixture>
	{
		private const string Content = "ctl00$plhContent$";
		private const string AuditGuid = "5b1c4c2e-7d1a-4f43-9a52-3f0e2a6d9c11";
		private readonly StoreWizardSiteFixture site;
		private readonly CookieContainer cookies = new CookieContainer();

		public AuditingConfigurationPagesTests(StoreWizardSiteFixture site)
		{
			this.site = site;
			Send("remotingtest.ashx", null);
			site.SignIn("admin", "Admin#2026", cookies);
		}

		[Fact]
		public void Saving_the_auditing_page_enables_auditing_on_the_primary_audit_database()
		{
			string page = SeededPage();
			Assert.Contains("href=\"auditing.aspx\"", Send("navigation.aspx", null));
			Assert.Contains("AuditDb (primary)", page);
			Assert.Contains("Date and time: ", page);

			// Enable auditing (the box posts back at once), show the reports' dates short (so does the list), then Save.
			page = Post(page, "cbAuditingEnable", f => f[Content + "cbAuditingEnable"] = "on");
			Assert.Contains("There are unsaved changes", page);
			page = Post(page, "ddlDateFormat", f =>
			{
				f[Content + "ddlDateFormat$index"] = "0";
				f[Content + "ddlDateFormat$value"] = "short";
				f[Content + "ddlDateFormat$text"] = "Short";
			});
			Assert.Contains("Date: " + DateTime.Now.ToString("d", System.Globalization.CultureInfo.GetCultureInfo("en-US")), page);
			Dictionary<string, string> form = BrowserForm(page);
			form["ctl00$butSave"] = "Save";
			Assert.Contains("DisplaySuccessMessage(\"The settings were saved.\")", Send("auditing.aspx", Form(form)));

			CSAuditing auditing = Read(cs => cs.Auditing);
			Assert.True(auditing.Enabled);
			Assert.Equal(AuditGuid, auditing.PrimaryAuditDatabase.DbGuid);
			Assert.Equal(AuditGuid, auditing.Databases.Single().Guid);
			Assert.Matches("<option value=\"short\" selected", Send("auditing.aspx", null));
		}

		[Fact]
		public void The_wizard_opens_on_its_first_step_and_stops_where_SQL_Server_is_needed()
		{
			// Configure on the server's row registers the audit database for the popup and opens it.
			string page = SeededPage();
			Dictionary<string, string> form = BrowserForm(page);
			form["__EVENTTARGET"] = Regex.Match(page, "__doPostBack\\((?:'|&#39;)([^'&]*btnConfigure)").Groups[1].Value;
			string opened = Send("auditing.aspx", Form(form));
			string url = Regex.Match(opened, "openWindow\\('(auditing_configure\\.aspx\\?[^']*)'\\)").Groups[1].Value;
			Assert.Contains("edit=True", url);
			Dictionary<string, string> fields = Hidden(opened);
			Dictionary<string, string> popup = Hidden(Send(url, null));
			popup["configXml"] = fields["configXml"];
			popup["configId"] = fields["configId"];
			popup["__EVENTTARGET"] = "__Page";
			string step = Send(url, Form(popup));

			// general: the server and the archive stores on it; Back and Finish are off on the first step.
			Assert.Contains("SQL Server: SQLAUDIT", step);
			Assert.Matches("<input type=\"submit\" name=\"btnPrev\"[^>]*disabled", step);
			step = Next(url, step);
			Assert.Contains("ctlWizardStepserverselect_TXB_Login", step);

			// serverselect checks the login on the SQL Server through the Store: there is none here.
			form = Hidden(step);
			form["ctlWizardStepserverselect$Auth"] = "RB_SQLServer";
			form["ctlWizardStepserverselect$TXB_Login"] = "sa";
			form["ctlWizardStepserverselect$TXB_Password"] = "secret";
			form["btnNext"] = "Next >";
			step = Send(url, Form(form));
			Assert.Contains("The SQL Server cannot be reached: auditing needs Microsoft SQL Server.", step);
			Assert.Contains("ctlWizardStepserverselect_TXB_Login", step);
		}

		[Fact]
		public void The_SQL_Server_of_an_archive_store_is_listed_to_set_up_its_audit_database()
		{
			// An archive store on the SQL Server SQLSTORE, which has no audit database yet.
			string page = ListedStore("0d6f7a0e-3c55-4a8e-9e0b-6c2f5d1e4b21", "Sales archive", "<AuthenticationType>SqlServer</AuthenticationType>" +
				"<DB>Sales</DB><Login>arch</Login><Password>arch</Password><Server>127.0.0.2</Server><ServerName>SQLSTORE</ServerName>", "SQLSTORE");

			// Its row has Configure, which opens the wizard for a new audit database with the server's stores.
			string url = ConfigureUrl(page, "SQLSTORE");
			Assert.Contains("edit=False", url);
			string step = NewAuditDatabaseStep(url);
			Assert.Contains("SQL Server: SQLSTORE", step);
			Assert.Contains("<td>Sales archive</td><td>Sales</td><td>Not audited</td>", step);
		}

		[Fact]
		public void The_SQL_Server_of_an_archive_store_is_listed_beside_the_shipped_Firebird_audit_database()
		{
			// The shipped auditing settings: one Firebird audit database, a file with no server.
			XmlDocument file = new XmlDocument();
			file.LoadXml("<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><File>../Data/audit.fdb</File></SqlDatabase></Config>");
			AuditDatabase audit = new AuditDatabase();
			audit.Guid = "84db3f43-6a15-4ba7-ad0d-426c3c0f1a48";
			audit.DatabaseName = "Audit";
			audit.DatabaseType = DatabaseType.FireBird;
			audit.MetaEngine = MetaDbEngine.FireBird;
			audit.MessageType = MessageType.Audit;
			audit.Enabled = true;
			audit.ConfigArchive = file.DocumentElement;
			audit.ConfigBrowse = file.DocumentElement;
			CSAuditing auditing = new CSAuditing();
			auditing.Enabled = true;
			auditing.Databases = new[] { audit };
			auditing.PrimaryAuditDatabase = new PrimaryAuditDatabase(audit.Guid);
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				Remote<CSCoordinator>(CorePort, "CS").Auditing = auditing;

			// An archive store on the SQL Server SQLHR: the page lists the audit database's row and the store's SQL Server,
			// which has no audit database yet.
			string page = ListedStore("3e8a1d52-9f47-4c0b-a6e3-5b7d9c2f1e84", "HR archive", "<AuthenticationType>SqlServer</AuthenticationType>" +
				"<DB>HR</DB><Login>arch</Login><Password>arch</Password><Server>127.0.0.4</Server><ServerName>SQLHR</ServerName>", "SQLHR");
			Assert.Contains(">SQLHR<", page);
			Assert.Contains(">(localhost)<", page);
		}

		[Fact]
		public void An_archive_store_that_logs_in_as_the_service_account_is_listed_to_set_up_its_audit_database()
		{
			// An archive store on the SQL Server SQLWIN with Windows authentication: its configs hold no login.
			string page = ListedStore("7c2e9b14-5a3d-4f6e-8b1c-2d4f6a8e0c35", "Legal archive", "<AuthenticationType>WindowsProcess</AuthenticationType>" +
				"<DB>Legal</DB><Server>127.0.0.3</Server><ServerName>SQLWIN</ServerName>", "SQLWIN");

			// Configure on its server's row opens the wizard with the store among the server's stores.
			string step = NewAuditDatabaseStep(ConfigureUrl(page, "SQLWIN"));
			Assert.Contains("SQL Server: SQLWIN", step);
			Assert.Contains("<td>Legal archive</td><td>Legal</td><td>Not audited</td>", step);
		}

		[Fact]
		public void The_audit_logins_popup_asks_a_login_per_audited_server_and_stops_where_SQL_Server_is_needed()
		{
			// The opener's auditing settings and audit data (radWindow.Argument.GetConfigXml, GetConfigAudit), as the
			// archive stores page hands them over when a save changes stores on an audited SQL Server.
			string settings = "<AuditSettings xmlns=\"http://www.vendor.example/bradatro\"><Audit Enabled=\"true\"><Databases /></Audit></AuditSettings>";
			string audit = "<AuditData xmlns=\"http://www.landetro.com/bradatro\"><AuditServers><AuditData><Server>SQLAUDIT</Server><Config>" +
				HttpUtility.HtmlEncode("<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><AuthenticationType>SqlServer</AuthenticationType>" +
				"<Login>sa</Login><Password>secret</Password><Server>127.0.0.1</Server></SqlDatabase></Config>") + "</Config></AuditData></AuditServers></AuditData>";
			Dictionary<string, string> popup = Hidden(Send("database_auditing.aspx", null));
			popup["configXml"] = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(settings));
			popup["configAudit"] = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(audit));
			popup["__EVENTTARGET"] = "__Page";
			string page = Send("database_auditing.aspx", Form(popup));
			Assert.Contains("<input type=\"text\" value=\"sa\" name=\"SQLAUDIT$TXB_Login\"", page);

			// OK checks the login on the SQL Server through the Store before it sets up the server's traces.
			Dictionary<string, string> form = FormOf(page);
			form["SQLAUDIT$Auth"] = "RB_SQLServer";
			form["btnOK"] = "OK";
			page = Send("database_auditing.aspx", Form(form));
			Assert.Contains("The SQL Server cannot be reached: auditing needs Microsoft SQL Server.", page);
			Assert.DoesNotContain("radWindow.Close(retvals)", page);
		}

		/// <summary>
		/// The auditing settings with one audit database on the SQL Server SQLAUDIT (at 127.0.0.1), written to the
		/// Core; the page once the site's configuration cache (polled every 10 s) has them.
		/// </summary>
		private string SeededPage()
		{
			XmlDocument config = new XmlDocument();
			config.LoadXml("<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><AuthenticationType>SqlServer</AuthenticationType>" +
				"<DB>AuditDb</DB><Login>audit</Login><Password>audit</Password><Server>127.0.0.1</Server><ServerName>SQLAUDIT</ServerName></SqlDatabase></Config>");
			AuditDatabase database = new AuditDatabase();
			database.Guid = AuditGuid;
			database.DatabaseName = "AuditDb";
			database.DatabaseType = DatabaseType.MsSql;
			database.MessageType = MessageType.Audit;
			database.ConfigArchive = config.DocumentElement;
			database.TracePath = "C:\\Traces";
			CSAuditing auditing = new CSAuditing();
			auditing.Databases = new[] { database };
			auditing.PrimaryAuditDatabase = new PrimaryAuditDatabase(AuditGuid);
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				Remote<CSCoordinator>(CorePort, "CS").Auditing = auditing;

			string page = Send("auditing.aspx", null);
			for (DateTime until = DateTime.Now.AddSeconds(40); !page.Contains(">SQLAUDIT<") && DateTime.Now < until; page = Send("auditing.aspx", null))
				System.Threading.Thread.Sleep(1000);
			Assert.Contains(">SQLAUDIT<", page);
			return page;
		}

		/// <summary>
		/// The Store settings with one read-only archive store on a SQL Server (its archive and browse configs hold the
		/// given SqlDatabase elements), written to the Core; the auditing page once it lists that server.
		/// </summary>
		private string ListedStore(string guid, string name, string sqlDatabase, string serverName)
		{
			XmlDocument config = new XmlDocument();
			config.LoadXml("<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase>" + sqlDatabase + "</SqlDatabase></Config>");
			Database store = new Database();
			store.Guid = guid;
			store.DatabaseName = name;
			store.DatabaseType = DatabaseType.MsSql;
			store.MessageType = MessageType.Eml;
			store.ReadOnly = true;
			store.ConfigArchive = config.DocumentElement;
			store.ConfigBrowse = config.DocumentElement;
			CSDatabases databases = new CSDatabases();
			databases.Databases = new[] { store };
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				Remote<CSCoordinator>(CorePort, "CS").Store = databases;
			string page = Send("auditing.aspx", null);
			for (DateTime until = DateTime.Now.AddSeconds(40); !page.Contains(">" + serverName + "<") && DateTime.Now < until; page = Send("auditing.aspx", null))
				System.Threading.Thread.Sleep(1000);
			return page;
		}

		/// <summary>Configure on the server's row of the auditing page; the wizard popup's address it opens.</summary>
		private string ConfigureUrl(string page, string serverName)
		{
			Dictionary<string, string> form = BrowserForm(page);
			form["__EVENTTARGET"] = Regex.Match(page, ">" + serverName + "<[\\s\\S]*?__doPostBack\\((?:'|&#39;)([^'&]*btnConfigure)").Groups[1].Value;
			string url = Regex.Match(Send("auditing.aspx", Form(form)), "openWindow\\('(auditing_configure\\.aspx\\?[^']*)'\\)").Groups[1].Value;
			Assert.Contains("serverName=" + serverName, url);
			return url;
		}

		/// <summary>The wizard popup loaded for a new audit database (no configuration handed over); its first step.</summary>
		private string NewAuditDatabaseStep(string url)
		{
			Dictionary<string, string> popup = Hidden(Send(url, null));
			popup["configXml"] = "";
			popup["configId"] = "";
			popup["__EVENTTARGET"] = "__Page";
			return Send(url, Form(popup));
		}

		/// <summary>
		/// What a browser posts from the auditing page: its fields and the primary server chosen in its list.
		/// </summary>
		private static Dictionary<string, string> BrowserForm(string page)
		{
			Dictionary<string, string> form = FormOf(page);
			Match primary = Regex.Match(page, "<select name=\"ctl00\\$plhContent\\$ServerList\"[^>]*>\\s*<option selected=\"selected\" value=\"([^\"]*)\"");
			if (primary.Success)
				form[Content + "ServerList"] = primary.Groups[1].Value;
			return form;
		}

		/// <summary>The auditing page posted back by one of its controls (AutoPostBack), with the fields change made.</summary>
		private string Post(string page, string control, Action<Dictionary<string, string>> change)
		{
			Dictionary<string, string> form = BrowserForm(page);
			change(form);
			form["__EVENTTARGET"] = Content + control;
			return Send("auditing.aspx", Form(form));
		}

		/// <summary>Posts the wizard's step with its Next button; the next step's page.</summary>
		private string Next(string url, string step)
		{
			Dictionary<string, string> form = Hidden(step);
			form["btnNext"] = "Next >";
			return Send(url, Form(form));
		}

		private string Send(string path, string form)
		{
			return site.Page(cookies, path, form);
		}
	}
}
