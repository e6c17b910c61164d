using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Xunit;
using static Web.Tests.WebSiteFixture;

namespace Web.Tests
{
	/// <summary>
	/// The administrator's configuration pages (ConfigurationViewMaster): a page posted back with the master's Save
	/// button writes its section to the Core's configuration service, and the licence page keeps the licence checks.
	/// </summary>
	public class ConfigurationPagesTests : IClassFixture<WebSiteFixture>
	{
		private const string Content = "ctl00$plhContent$";
		private readonly WebSiteFixture site;
		private readonly CookieContainer cookies = new CookieContainer();

		public ConfigurationPagesTests(WebSiteFixture site)
		{
			this.site = site;
			Send("remotingtest.ashx", null);
			site.SignIn("admin", "Admin#2026", cookies);
		}

		[Fact]
		public void Saving_the_general_settings_writes_them_to_the_configuration_service()
		{
			// A user's save is refused by the service's role demand: the settings file stays as it was.
			string file = Path.Combine(site.BaseDir, "Core", "Data", "BradaTroSettings.xml");
			string before = File.ReadAllText(file);
			CookieContainer user = new CookieContainer();
			site.Get(user, "remotingtest.ashx");
			site.SignIn("alice", "Alice#2026", user);
			Dictionary<string, string> form = FormOf(site.Page(user, "generalinfo.aspx", null));
			form[Content + "adminEmailValue"] = "alice@example.test";
			form["ctl00$butSave"] = "Save";
			Assert.Contains("DisplayWarning(\"", site.Page(user, "generalinfo.aspx", Form(form)));
			Assert.Equal(before, File.ReadAllText(file));

			Assert.Contains("href=\"generalinfo.aspx\"", Send("navigation.aspx", null));
			form = FormOf(Send("generalinfo.aspx", null));
			form[Content + "adminEmailValue"] = "archive.admin@example.test";
			form[Content + "smtpServerValue"] = "127.0.0.1";
			form[Content + "portValue"] = "2525";
			form["ctl00$butSave"] = "Save";
			Assert.Contains("DisplaySuccessMessage(\"The settings were saved.\")", Post("generalinfo.aspx", form));

			CSOther other = Read(cs => cs.Other);
			Assert.Equal("archive.admin@example.test", other.AdminEmail);
			Assert.Equal(2525, other.SmtpPort);
			Assert.Contains("value=\"archive.admin@example.test\"", Send("generalinfo.aspx", null));

			// A port that is not a number is refused on the page and not saved.
			form = FormOf(Send("generalinfo.aspx", null));
			form[Content + "portValue"] = "smtp";
			form["ctl00$butSave"] = "Save";
			Assert.Contains("The port must be a number.", Post("generalinfo.aspx", form));
			Assert.Equal(2525, Read(cs => cs.Other).SmtpPort);
		}

		[Fact]
		public void The_licence_page_shows_the_key_refused_and_does_not_save_a_new_one()
		{
			string before = Read(cs => cs.Licensing).Key;
			string page = Send("licensing.aspx", null);
			Assert.Contains("The licence key is not valid or has expired.", page);

			Dictionary<string, string> form = FormOf(page);
			form[Content + "txtLicenseKey"] = "MAR6-0000-1111-2222-3333";
			form["ctl00$butSave"] = "Save";
			Assert.Contains("DisplayWarning(\"The licence key was not saved: it is not valid.\")", Post("licensing.aspx", form));
			Assert.Equal(before, Read(cs => cs.Licensing).Key);
		}

		[Fact]
		public void The_summary_shows_the_refused_licence_key()
		{
			string page = Send("summary.aspx", null);
			Assert.Contains("The licence key is not valid or has expired.", page);
			Assert.DoesNotContain("The licence key is valid.", page);
		}

		private string Post(string path, Dictionary<string, string> form)
		{
			return Send(path, Form(form));
		}

		private string Send(string path, string form)
		{
			return site.Page(cookies, path, form);
		}
	}
}
