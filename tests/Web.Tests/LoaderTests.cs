using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Xunit;

namespace Web.Tests
{
	/// <summary>
	/// The loader (059) in the web application: the self-tests that default.htm runs, the sign-in through the
	/// Core's directory service, and the pages the start opens through the navigation tree.
	/// </summary>
	public class LoaderTests : IClassFixture<WebSiteFixture>
	{
		private readonly WebSiteFixture site;

		public LoaderTests(WebSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void The_self_tests_sign_the_user_in_and_open_the_main_frame()
		{
			CookieContainer cookies = new CookieContainer();

			Response aspnet = site.Get(cookies, "aspnettest.ashx");
			Assert.Equal(200, aspnet.Status);
			XElement userName = aspnet.Xml.Descendants("LocalizedStrings").Single(s => (string)s.Element("key") == "Username");
			Assert.Equal("User name", (string)userName.Element("translation"));

			Response remoting = site.Get(cookies, "remotingtest.ashx");
			Assert.Equal(200, remoting.Status);
			Assert.Equal("Core service responding", remoting.Message);

			// No forms ticket yet: the loader page is told to ask for the user's name and password.
			Response security = site.Get(cookies, "securitytest.ashx");
			Assert.Equal(420, security.Status);
			Assert.Equal("DisplayLoginPopup('');", (string)security.Xml.Root.Element("Execute").Element("Script"));

			security = site.Post(cookies, "securitytest.ashx", "username=admin&password=" + Uri.EscapeDataString("Admin#2026"));
			Assert.Equal(200, security.Status);
			Assert.Equal("User LANDETRO\\admin authenticated", security.Message);

			Response settings = site.Get(cookies, "settingstest.ashx");
			Assert.Equal(200, settings.Status);
			Assert.StartsWith("Configuration loaded: version ", settings.Message);
			// Data sources, archive stores and search are skipped by web.config; no data source is active yet.
			Assert.Equal(200, site.Get(cookies, "dstest.ashx").Status);
			Assert.Equal(200, site.Get(cookies, "daltest.ashx").Status);
			Assert.Equal(202, site.Get(cookies, "cachetest.ashx").Status);
			Assert.Equal(200, site.Get(cookies, "searchtest.ashx").Status);

			Response main = site.Get(cookies, "main.aspx");
			Assert.Equal(200, main.Status);
			Assert.Contains("src=\"navigation.aspx\"", main.Body);

			// The navigation tree of web.config's XMLPath, and the administrator's home page in the content frame.
			Response navigation = site.Get(cookies, "navigation.aspx");
			Assert.Equal(200, navigation.Status);
			Assert.Contains("Welcome LANDETRO\\admin", navigation.Body);
			Assert.Contains("href=\"version.aspx\"", navigation.Body);
			Assert.Contains("src=\"productroot.aspx?nid=10\"", navigation.Body);
		}

		[Fact]
		public void A_wrong_password_leaves_the_user_signed_out()
		{
			CookieContainer cookies = new CookieContainer();
			Assert.Equal(200, site.Get(cookies, "remotingtest.ashx").Status);

			Response security = site.Post(cookies, "securitytest.ashx", "username=admin&password=wrong");
			Assert.Equal(420, security.Status);
			Assert.Equal("Not authenticated", (string)security.Xml.Root.Element("Error").Element("Details"));

			// Pages send a user who is not signed in to the loader page, with the page asked for as query.
			Response main = site.Get(cookies, "main.aspx");
			Assert.Equal(302, main.Status);
			Assert.Equal("/MailArchiver/default.htm?/MailArchiver/main.aspx", main.Location);
		}

		[Fact]
		public void Pages_are_reached_only_through_the_navigation_tree()
		{
			CookieContainer cookies = new CookieContainer();
			site.Get(cookies, "remotingtest.ashx");
			site.SignIn("alice", "Alice#2026", cookies);

			Assert.Equal(404, site.Get(cookies, "Pages/version.aspx").Status);
			Assert.Equal(404, site.Get(cookies, "nosuchpage.aspx").Status);
			// A user who is not an administrator starts on the archive's home page.
			Assert.Contains("src=\"productroot.aspx?nid=11\"", site.Get(cookies, "navigation.aspx").Body);
		}
	}

	/// <summary>
	/// The site with the loader's NTFS permission check on (NTFSPermissions in web.config).
	/// </summary>
	public class NtfsSiteFixture : WebSiteFixture
	{
		public NtfsSiteFixture()
			: base(baseDir =>
			{
				string config = Path.Combine(baseDir, "ASPNET", "web.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("\"NTFSPermissions\" value=\"false\"", "\"NTFSPermissions\" value=\"true\""));
			})
		{
		}
	}

	/// <summary>
	/// The loader with the NTFS permission check on: a page is served when its folder's permissions allow it.
	/// </summary>
	public class NtfsLoaderTests : IClassFixture<NtfsSiteFixture>
	{
		private readonly NtfsSiteFixture site;

		public NtfsLoaderTests(NtfsSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void With_the_NTFS_permission_check_on_a_mapped_page_still_opens()
		{
			CookieContainer cookies = new CookieContainer();
			site.Get(cookies, "remotingtest.ashx");
			site.SignIn("admin", "Admin#2026", cookies);
			// main.aspx has no file of its own (the loader maps it to Pages/main.aspx): its folder's permissions are checked.
			Assert.Equal(200, site.Get(cookies, "main.aspx").Status);
		}
	}
}
