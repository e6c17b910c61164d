using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace ArchiveTools.Tests
{
	/// <summary>
	/// The parts of the MailArchiver web application the bulk export tool calls, on 127.0.0.1: the
	/// search service (search.asmx: Connect, GetAllowedMailBoxes, PerformQuery,
	/// PerformQueryForSpecificUsers), the store service (Store.asmx: GetConnectionsList,
	/// GetTagsList), answering in SOAP as the ASMX services do, and source.aspx, which gives each
	/// archived message's source (POST, "BulkExport: NoRedirect"). The archive is a list of
	/// messages of one store.
	/// </summary>
	internal sealed class FakeWebApplication : IDisposable
	{
		public const string StoreGuid = "6f1b2c3d-0000-4a5b-8c7d-112233445566";
		public readonly Guid SeqGuid = Guid.NewGuid();

		private readonly HttpListener listener = new HttpListener();
		private readonly Thread thread;
		private readonly Dictionary<int, string> messages = new Dictionary<int, string>();
		public readonly List<string> Requests = new List<string>();

		public string Url { get; private set; }

		public FakeWebApplication(int count)
		{
			for (int id = 1; id <= count; id++)
			{
				messages[id] = "From: Alice <alice@example.com>\r\nTo: Bob <bob@example.com>\r\nSubject: Message " + id +
					"\r\nDate: Mon, 1 Dec 2025 10:00:00 +0000\r\nMessage-ID: <" + id + "@example.com>\r\n\r\nBody " + id + "\r\n";
			}
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Url = "http://127.0.0.1:" + port + "/MailArchiver";
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				try { Answer(context); }
				catch (Exception) { context.Response.StatusCode = 500; }
				finally { context.Response.Close(); }
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
			lock (Requests) Requests.Add(context.Request.HttpMethod + " " + path + " " + action + context.Request.Url.Query);

			if (path.EndsWith("/source.aspx"))
			{
				int id = int.Parse(context.Request.QueryString["id"]);
				if (context.Request.HttpMethod != "POST" || context.Request.Headers["BulkExport"] != "NoRedirect" ||
					context.Request.QueryString["connectionId"] != StoreGuid || !messages.ContainsKey(id))
				{
					context.Response.StatusCode = 404;
					return;
				}
				Write(context, "message/rfc822", messages[id]);
				return;
			}

			string name = action.Substring(action.LastIndexOf('/') + 1);
			string ns = path.EndsWith("/Store.asmx") ? "http://www.vendor.example/bradatro" : "http://www.landetro.com/bradatro";
			string result;
			switch (name)
			{
				case "Connect":
					result = "<ConnectResult>6.0</ConnectResult>";
					break;
				case "GetAllowedMailBoxes":
					result = "<GetAllowedMailBoxesResult><User><DisplayName>Bob</DisplayName><UserId>bob-guid</UserId><Name>bob</Name></User></GetAllowedMailBoxesResult>";
					break;
				case "PerformQuery":
				case "PerformQueryForSpecificUsers":
					StringBuilder hits = new StringBuilder();
					foreach (int id in messages.Keys)
					{
						hits.Append("<SimpleMessage><DatabaseId>" + StoreGuid + "</DatabaseId><BradatroId>" + id + "</BradatroId>" +
							"<SentDate>2025-12-01T10:00:00</SentDate><RecvDate>2025-12-01T10:00:01</RecvDate><Subject>Message " + id + "</Subject>" +
							"<Sender>" + SecurityElement.Escape("<e l=\"0\" a=\"alice@example.com\" d=\"Alice\" />") + "</Sender>" +
							"<Recipients>" + SecurityElement.Escape("<e l=\"0\" a=\"bob@example.com\" d=\"Bob\" />") + "</Recipients>" +
							"<Size>2048</Size><HasAttachments>false</HasAttachments></SimpleMessage>");
					}
					result = "<" + name + "Result><Done>true</Done><Hitcount>" + messages.Count + "</Hitcount><Q /><Hits>" + hits +
						"</Hits></" + name + "Result><seqNo>" + SeqGuid + "</seqNo>";
					break;
				case "GetConnectionsList":
					result = "<GetConnectionsListResult><ConnectionName><DatabaseId>" + StoreGuid +
						"</DatabaseId><DatabaseName>Archive</DatabaseName><DatabaseType>FireBird</DatabaseType><IsActive>true</IsActive></ConnectionName></GetConnectionsListResult>";
					break;
				case "GetTagsList":
					result = "<GetTagsListResult />";
					break;
				default:
					context.Response.StatusCode = 500;
					return;
			}
			Write(context, "text/xml; charset=utf-8",
				"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
				"<" + name + "Response xmlns=\"" + ns + "\">" + result + "</" + name + "Response></soap:Body></soap:Envelope>");
		}

		private static void Write(HttpListenerContext context, string type, string body)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.ContentType = type;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		public void Dispose()
		{
			listener.Stop();
			listener.Close();
		}
	}
}
