using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// The site with the Store component and the shipped auditing section (a Firebird audit database, the Store's
	/// Data/audit.fdb): the reports read it through the Store's /AuditRetrieval.
	/// </summary>
	public class AuditSiteFixture : WebSiteFixture
	{
		public AuditSiteFixture()
		{
			StartStore("BradaTro.Store.exe");
		}
	}

	/// <summary>
	/// The auditing reports of the navigation tree (Auditing reports): each binds its list on the view master's Load
	/// request. The Firebird audit database keeps the store and retention audit only, so these reports show their
	/// own error message; the detail pages read their query strings.
	/// </summary>
	public class AuditTrailPagesTests : IClassFixture<AuditSiteFixture>
	{
		private readonly AuditSiteFixture site;
		private readonly CookieContainer cookies;

		public AuditTrailPagesTests(AuditSiteFixture site)
		{
			this.site = site;
			cookies = site.SignIn("admin", "Admin#2026");
		}

		[Fact]
		public void The_access_control_report_shows_its_error_for_the_Firebird_audit_database()
		{
			Assert.Contains("href=\"auditing_accesscontrol.aspx\"", site.Page(cookies, "navigation.aspx", null));
			Assert.Contains("The access control audit could not be read from the audit database.", Load("auditing_accesscontrol.aspx"));
		}

		[Fact]
		public void The_configuration_changes_report_shows_its_error_and_a_change_opens_its_settings()
		{
			Assert.Contains("The audit data could not be read from the audit database.", Load("audit_configmanagement.aspx"));

			// A row's link: the change's fields, each Base64 (UTF-16), joined and encoded again.
			string query = Encode(string.Join("|", new[] { "dateD=7", "dateM=12", "dateY=2026", "dateH=10", "dateMN=5", "dateS=0",
				"user=LANDETRO\\admin", "section=General settings", "configid=42" }));
			string view = site.Page(cookies, "auditing_configmanagementview.aspx?" + query, null);
			Assert.Contains(">LANDETRO\\admin</span>", view);
			Assert.Contains(">General settings</span>", view);
			Assert.Contains("src=\"auditing_getConfigXml.aspx?configid=42&prev=true&flag=config\"", view);
			Assert.Contains("src=\"auditing_getConfigXml.aspx?configid=42&prev=false&flag=config\"", view);
			Assert.Contains("The link does not name", site.Page(cookies, "auditing_configmanagementview.aspx?" + Encode("user=x"), null));
		}

		[Fact]
		public void The_data_leakage_prevention_report_shows_its_error_for_the_Firebird_audit_database()
		{
			// The provider's own message (a NotSupportedException through the Store's remoting) reaches the page.
			Assert.Contains("DisplayWarning(\"Error: The Firebird audit database keeps the store and retention audit only; this audit needs the MS SQL audit database.\")",
				Load("DataLeakagePrevention.aspx"));
		}

		[Fact]
		public void The_user_audit_trail_report_shows_its_error_for_the_Firebird_audit_database()
		{
			Assert.Contains("The audit data could not be read from the audit database.", Load("auditing_useraudittrail.aspx"));
		}

		[Fact]
		public void The_data_integrity_report_chooses_the_primary_audit_database_server()
		{
			// The SQL Server trace data are read per server; the server menu is enabled with the shipped primary audit
			// database's server chosen, and the Firebird audit database has no trace data, so the list stays empty.
			string page = Load("auditing_dataintegrity.aspx", "(localhost)");
			string servers = Regex.Match(page, "(?s)<span id=\"[^\"]*comboServer\".*?</select>").Value;
			Assert.Matches("<option value=\"84db3f43-6a15-4ba7-ad0d-426c3c0f1a48\" selected=\"selected\">\\s*\\(localhost\\)\\s*</option>", servers);
			Assert.Contains("No e-mails found.", page);
		}

		/// <summary>
		/// The report after the view master's Load request, once it shows expected (a warning by default), asked again
		/// every 2 seconds for up to 40 seconds.
		/// </summary>
		private string Load(string path, string expected = "DisplayWarning(\"")
		{
			string loaded = null;
			for (DateTime until = DateTime.Now.AddSeconds(40); ; System.Threading.Thread.Sleep(2000))
			{
				string page = site.Page(cookies, path, null);
				Dictionary<string, string> form = Hidden(page);
				form["__EVENTTARGET"] = Regex.Match(page, @"__doPostBack\('([^']*AjaxManager1)'").Groups[1].Value;
				form["__EVENTARGUMENT"] = "Load";
				loaded = site.Page(cookies, path, Form(form));
				if (loaded.Contains(expected) || DateTime.Now > until)
					return loaded;
			}
		}

		private static string Encode(string fields)
		{
			List<string> parts = new List<string>();
			foreach (string field in fields.Split('|'))
			{
				string[] pair = field.Split(new[] { '=' }, 2);
				parts.Add(pair[0] + "=" + Convert.ToBase64String(Encoding.Unicode.GetBytes(pair[1])));
			}
			return Uri.EscapeDataString(Convert.ToBase64String(Encoding.Unicode.GetBytes(string.Join("|", parts))));
		}
	}
}
