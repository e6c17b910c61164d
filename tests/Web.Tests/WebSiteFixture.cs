using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using BradaTro.Ada.Security;
using Core.Tests;
using Xunit;

// Every fixture starts a Core on its fixed remoting port (8017): the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Web.Tests
{
	/// <summary>
	/// The web application served as the README does: an install tree from deploy/layout.sh, its Core service,
	/// and XspHost serving the tree's ASPNET folder at /MailArchiver on a free port. Also what the tests share:
	/// requests with the browser's cookies, sign-in, the forms of pages, and remoting calls to the components.
	/// </summary>
	public class WebSiteFixture : IDisposable
	{
		public const int CorePort = 8017;
		public const int StorePort = 8018;
		public const string FormType = "application/x-www-form-urlencoded";
		public string BaseDir { get; private set; }
		public string Url { get; private set; }
		private Process core;
		private Process web;
		private Process store;

		public WebSiteFixture()
			: this(null)
		{
		}

		/// <summary>
		/// prepare changes the laid-out tree (the settings in BaseDir) before Core and the site start.
		/// </summary>
		protected WebSiteFixture(Action<string> prepare)
		{
			BaseDir = InstallTree.LayOut();
			try
			{
				if (prepare != null)
					prepare(BaseDir);
				core = InstallTree.StartService(BaseDir, "Core", CorePort);
				int port = FreePort();
				string site = Path.Combine(BaseDir, "ASPNET");
				web = InstallTree.Run("mono", Path.Combine(site, "bin", "XspHost.exe") + " --root " + site + " --port " + port + " --vpath /MailArchiver", site);
				Url = "http://127.0.0.1:" + port + "/MailArchiver/";
				WaitForPort(port, "XspHost");
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>Starts the Store component (exe in the tree's Store/Bin) and waits for its remoting port.</summary>
		protected void StartStore(string exe)
		{
			try
			{
				store = InstallTree.Run("mono", exe, Path.Combine(BaseDir, "Store", "Bin"));
				WaitForPort(StorePort, exe);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static void WaitForPort(int port, string name)
		{
			DateTime until = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < until)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}
			throw new TimeoutException(name + " did not open port " + port);
		}

		/// <summary>The site, Core and Store stopped, then the install tree deleted.</summary>
		public void Dispose()
		{
			try
			{
				if (web != null && !web.HasExited)
				{
					web.Kill();
					web.WaitForExit(15000);
				}
			}
			catch (InvalidOperationException)
			{
			}
			if (core != null)
				InstallTree.Stop(core);
			if (store != null)
				InstallTree.Stop(store);
			try
			{
				Directory.Delete(BaseDir, true);
			}
			catch (IOException)
			{
				// A file still in use stays behind.
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		/// <summary>A GET of the site's path with the browser's cookies; redirects are not followed.</summary>
		public Response Get(CookieContainer cookies, string path)
		{
			return Send(cookies, path, null, null, null);
		}

		/// <summary>A POST of an url-encoded form.</summary>
		public Response Post(CookieContainer cookies, string path, string form)
		{
			return Send(cookies, path, FormType, form, null);
		}

		/// <summary>A GET when content is null, else a POST of content (a SOAP call when soapAction is given).</summary>
		public Response Send(CookieContainer cookies, string path, string contentType, string content, string soapAction)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
			request.CookieContainer = cookies;
			request.AllowAutoRedirect = false;
			request.Timeout = 120000;
			if (content != null)
			{
				byte[] body = Encoding.UTF8.GetBytes(content);
				request.Method = "POST";
				request.ContentType = contentType;
				request.ContentLength = body.Length;
				if (soapAction != null)
					request.Headers["SOAPAction"] = "\"" + soapAction + "\"";
				using (Stream stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				response = (HttpWebResponse)ex.Response;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				return new Response { Status = (int)response.StatusCode, Body = reader.ReadToEnd(), Location = response.Headers["Location"] };
			}
		}

		/// <summary>The page's text (GET, or POST of form); an error page fails with its exception and message.</summary>
		public string Page(CookieContainer cookies, string path, string form)
		{
			Response response = form == null ? Get(cookies, path) : Post(cookies, path, form);
			if (response.Status >= 400)
				throw new InvalidOperationException(path + ": " + response.Status + " " +
					Regex.Replace(response.Body, "(?s).*?<h1>(.*?)</h2>.*?<div class=\"details\">(.{0,1500}).*", "$1 $2"));
			return response.Body;
		}

		/// <summary>Signs the user in through the loader's securitytest.ashx (the forms ticket in the cookies).</summary>
		public CookieContainer SignIn(string user, string password, CookieContainer cookies = null)
		{
			cookies = cookies ?? new CookieContainer();
			Assert.Equal(200, Post(cookies, "securitytest.ashx", "username=" + user + "&password=" + Uri.EscapeDataString(password)).Status);
			return cookies;
		}

		/// <summary>The page's hidden fields (view state, event target, the script's fields).</summary>
		public static Dictionary<string, string> Hidden(string page)
		{
			return Fields(page, true);
		}

		/// <summary>What the browser posts back: the hidden fields, text boxes and ticked boxes of the page.</summary>
		public static Dictionary<string, string> FormOf(string page)
		{
			return Fields(page, false);
		}

		private static Dictionary<string, string> Fields(string page, bool hiddenOnly)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(page, "<input ([^>]*)>"))
			{
				string attributes = input.Groups[1].Value;
				string type = Regex.Match(attributes, "type=\"([^\"]*)\"").Groups[1].Value;
				string name = Regex.Match(attributes, "name=\"([^\"]*)\"").Groups[1].Value;
				// As a browser posts: "on" for a ticked box without a value, no disabled field.
				string value = type == "checkbox" && !attributes.Contains("value=") ? "on" : HttpUtility.HtmlDecode(Regex.Match(attributes, "value=\"([^\"]*)\"").Groups[1].Value);
				if (attributes.Contains("disabled=\"disabled\""))
					continue;
				if (type == "hidden" || (!hiddenOnly && (type == "text" || ((type == "checkbox" || type == "radio") && attributes.Contains("checked")))))
					form[name] = value;
			}
			return form;
		}

		/// <summary>The fields url-encoded as a form body.</summary>
		public static string Form(IEnumerable<KeyValuePair<string, string>> fields)
		{
			return string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)));
		}

		/// <summary>A section as the Core's configuration service (/CS) holds it, read as the administrator.</summary>
		public static T Read<T>(Func<BradaTro.CS.CSCoordinator, T> section)
		{
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				return section(Remote<BradaTro.CS.CSCoordinator>(CorePort, "CS"));
		}

		/// <summary>
		/// A component's remoting object on 127.0.0.1:port, called through the Ada client channel (the caller's
		/// AdaCallContext goes with each call).
		/// </summary>
		public static T Remote<T>(int port, string uri)
		{
			lock (typeof(WebSiteFixture))
			{
				if (ChannelServices.GetChannel("web-tests-client") == null)
				{
					IClientChannelSinkProvider client = new AdaClientSinkProvider(null, null);
					client.Next = new BinaryClientFormatterSinkProvider();
					Hashtable properties = new Hashtable();
					properties["name"] = "web-tests-client";
					ChannelServices.RegisterChannel(new TcpClientChannel(properties, client), false);
				}
			}
			return (T)Activator.GetObject(typeof(T), "tcp://127.0.0.1:" + port + "/" + uri);
		}
	}

	/// <summary>One answer of the site.</summary>
	public class Response
	{
		public int Status;
		public string Body;
		public string Location;

		public XDocument Xml
		{
			get { return XDocument.Parse(Body.TrimStart('\uFEFF')); }
		}

		/// <summary>The message of a passed self-test.</summary>
		public string Message
		{
			get { return (string)Xml.Root.Element("Success").Element("Message"); }
		}
	}
}
