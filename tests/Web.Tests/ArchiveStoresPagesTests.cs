using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using BradaTro.Ada.Security;
using Core.Tests;
using Xunit;

namespace Web.Tests
{
	/// <summary>The site and Core, with the Store component, whose /StoreManagement the store wizard uses.</summary>
	public class StoreWizardSiteFixture : WebSiteFixture, IDisposable
	{
		public const int StorePort = 8018;
		private readonly Process store;

		public StoreWizardSiteFixture()
		{
			try
			{
				store = InstallTree.StartService(BaseDir, "Store", StorePort);
			}
			catch
			{
				base.Dispose();
				throw;
			}
		}

		public new void Dispose()
		{
			base.Dispose();
			InstallTree.Stop(store);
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
			Assert.Contains("authenticated", Send("securitytest.ashx", "username=admin&password=" + Uri.EscapeDataString("Admin#2026")));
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
			step = Next(step, "ctlWizardStepindex$TXB_Filename", Path.Combine(site.BaseDir, "Search", "Data", "Indexes", "Wizard"));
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
			if (ChannelServices.GetChannel("web-tests-client") == null)
			{
				IClientChannelSinkProvider client = new AdaClientSinkProvider(null, null);
				client.Next = new BinaryClientFormatterSinkProvider();
				Hashtable properties = new Hashtable();
				properties["name"] = "web-tests-client";
				ChannelServices.RegisterChannel(new TcpClientChannel(properties, client), false);
			}
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
			{
				BradaTro.Store.Management management = (BradaTro.Store.Management)Activator.GetObject(typeof(BradaTro.Store.Management),
					"tcp://127.0.0.1:" + StoreWizardSiteFixture.StorePort + "/StoreManagement");
				Assert.True(management.GetSchemaType(connection, ref details));
				Assert.Equal(Store.Management.SchemaTypes.Current, details.SchemaType);
				Assert.True(management.VerifySchema(connection, ref details, false));
			}
			Assert.Contains("Guid=\"" + details.DbGuid + "\"", File.ReadAllText(Path.Combine(site.BaseDir, "Core", "Data", "BradaTroSettings.xml")));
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

		private static Dictionary<string, string> Hidden(string body)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (Match hidden in Regex.Matches(body, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				fields[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);
			return fields;
		}

		private static string Form(Dictionary<string, string> fields)
		{
			return string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)));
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
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
					return reader.ReadToEnd();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				// The error page's exception and message, so that a failing step says why.
				using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
					throw new InvalidOperationException(path + ": " + Regex.Replace(reader.ReadToEnd(), "(?s).*?<h1>(.*?)</h2>.*?<div class=\"details\">(.{0,1500}).*", "$1 $2"), ex);
			}
		}
	}
}
