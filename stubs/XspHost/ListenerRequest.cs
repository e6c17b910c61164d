// Stand-in for xsp4: carries one HttpListener request across the application-domain boundary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace XspHost
{
	/// <summary>
	/// The listener's request and response, reachable from the ASP.NET application domain.
	/// </summary>
	public class ListenerRequest : MarshalByRefObject
	{
		private readonly HttpListenerContext ctx;
		private byte[] body;

		public ListenerRequest(HttpListenerContext ctx)
		{
			this.ctx = ctx;
		}

		public string Verb { get { return ctx.Request.HttpMethod; } }
		public string RawUrl { get { return ctx.Request.RawUrl; } }
		public string Protocol { get { return "HTTP/" + ctx.Request.ProtocolVersion; } }
		public string LocalAddress { get { return ctx.Request.LocalEndPoint.Address.ToString(); } }
		public int LocalPort { get { return ctx.Request.LocalEndPoint.Port; } }
		public string RemoteAddress { get { return ctx.Request.RemoteEndPoint.Address.ToString(); } }
		public int RemotePort { get { return ctx.Request.RemoteEndPoint.Port; } }

		public string[][] Headers
		{
			get
			{
				var list = new List<string[]>();
				foreach (string key in ctx.Request.Headers.AllKeys)
					list.Add(new[] { key, ctx.Request.Headers[key] });
				return list.ToArray();
			}
		}

		public byte[] Body
		{
			get
			{
				if (body == null)
				{
					var ms = new MemoryStream();
					if (ctx.Request.HasEntityBody)
						ctx.Request.InputStream.CopyTo(ms);
					body = ms.ToArray();
				}
				return body;
			}
		}

		public void SetStatus(int code, string description)
		{
			ctx.Response.StatusCode = code;
			if (!string.IsNullOrEmpty(description)) ctx.Response.StatusDescription = description;
		}

		public void AddHeader(string name, string value)
		{
			switch (name.ToLowerInvariant())
			{
				case "content-length":
					ctx.Response.ContentLength64 = long.Parse(value);
					break;
				case "content-type":
					ctx.Response.ContentType = value;
					break;
				case "transfer-encoding":
				case "connection":
				case "server":
				case "date":
				case "keep-alive":
					break;
				case "location":
					ctx.Response.RedirectLocation = value;
					break;
				default:
					ctx.Response.AppendHeader(name, value);
					break;
			}
		}

		public void Write(byte[] data, int length)
		{
			ctx.Response.OutputStream.Write(data, 0, length);
		}

		public void Flush()
		{
			ctx.Response.OutputStream.Flush();
		}

		public void Close()
		{
			try { ctx.Response.Close(); } catch (Exception) { }
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
