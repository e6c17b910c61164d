using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Xunit;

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
			Assert.Contains("User LANDETRO\\admin authenticated", Send("securitytest.ashx", "username=admin&password=" + Uri.EscapeDataString("Admin#2026")));
		}

		[Fact]
		public void Saving_the_general_settings_writes_them_to_the_configuration_service()
		{
			Assert.Contains("href=\"generalinfo.aspx\"", Send("navigation.aspx", null));
			Dictionary<string, string> form = FormOf(Send("generalinfo.aspx", null));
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

		/// <summary>A section as the Core's configuration service (/CS) holds it, read as the administrator.</summary>
		private T Read<T>(Func<CSCoordinator, T> section)
		{
			if (ChannelServices.GetChannel("web-tests-client") == null)
			{
				IClientChannelSinkProvider client = new AdaClientSinkProvider(null, null);
				client.Next = new BinaryClientFormatterSinkProvider();
				Hashtable properties = new Hashtable();
				properties["name"] = "web-tests-client";
				ChannelServices.RegisterChannel(new TcpClientChannel(properties, client), false);
			}
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				return section((CSCoordinator)Activator.GetObject(typeof(CSCoordinator), "tcp://127.0.0.1:" + WebSiteFixture.CorePort + "/CS"));
		}

		/// <summary>What the browser posts back: the hidden fields, text boxes and ticked boxes of the page.</summary>
		private static Dictionary<string, string> FormOf(string page)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(page, "<input ([^>]*)>"))
			{
				string attributes = input.Groups[1].Value;
				string type = Regex.Match(attributes, "type=\"([^\"]*)\"").Groups[1].Value;
				string name = Regex.Match(attributes, "name=\"([^\"]*)\"").Groups[1].Value;
				string value = HttpUtility.HtmlDecode(Regex.Match(attributes, "value=\"([^\"]*)\"").Groups[1].Value);
				if (type == "hidden" || type == "text" || ((type == "checkbox" || type == "radio") && attributes.Contains("checked")))
					form[name] = value;
			}
			return form;
		}

		private string Post(string path, Dictionary<string, string> form)
		{
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> field in form)
				body.Append(body.Length > 0 ? "&" : "").Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
			return Send(path, body.ToString());
		}

		private string Send(string path, string form)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(site.Url + path);
			request.CookieContainer = cookies;
			request.AllowAutoRedirect = false;
			request.Timeout = 120000;
			if (form != null)
			{
				byte[] body = Encoding.UTF8.GetBytes(form);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				using (Stream stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				return reader.ReadToEnd();
		}
	}
}
