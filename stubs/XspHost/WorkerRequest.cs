// Stand-in for xsp4: the HttpWorkerRequest that ASP.NET reads the request from and writes the response to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace XspHost
{
	/// <summary>
	/// Maps an HttpListener request onto ASP.NET's worker request.
	/// </summary>
	public class WorkerRequest : SimpleWorkerRequest
	{
		private readonly ListenerRequest req;
		private readonly string[][] headers;
		private readonly string path;
		private readonly string query;
		private readonly ManualResetEvent done = new ManualResetEvent(false);

		public WorkerRequest(ListenerRequest req)
			: base(string.Empty, string.Empty, null)
		{
			this.req = req;
			headers = req.Headers;
			string raw = req.RawUrl;
			int q = raw.IndexOf('?');
			path = HttpUtility.UrlDecode(q < 0 ? raw : raw.Substring(0, q));
			query = q < 0 ? string.Empty : raw.Substring(q + 1);
		}

		public void WaitForEnd()
		{
			done.WaitOne(TimeSpan.FromMinutes(10));
		}

		public override string GetUriPath() { return path; }
		public override string GetQueryString() { return query; }
		public override byte[] GetQueryStringRawBytes() { return Encoding.UTF8.GetBytes(query); }
		public override string GetRawUrl() { return req.RawUrl; }
		public override string GetHttpVerbName() { return req.Verb; }
		public override string GetHttpVersion() { return req.Protocol; }
		public override string GetRemoteAddress() { return req.RemoteAddress; }
		public override int GetRemotePort() { return req.RemotePort; }
		public override string GetLocalAddress() { return req.LocalAddress; }
		public override int GetLocalPort() { return req.LocalPort; }
		public override string GetServerName() { return "127.0.0.1"; }
		// A CGI gateway keeps Mono's HttpResponse from chunking a streamed body itself: the listener chunks it.
		public override string GetServerVariable(string name)
		{
			return name == "GATEWAY_INTERFACE" ? "CGI/1.1" : base.GetServerVariable(name);
		}
		public override string GetFilePath() { return path; }
		public override string GetPathInfo() { return string.Empty; }

		public override string GetFilePathTranslated()
		{
			return MapPath(path);
		}

		public override string MapPath(string virtualPath)
		{
			string appVPath = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/";
			string rel = virtualPath ?? string.Empty;
			if (rel.StartsWith(appVPath, StringComparison.OrdinalIgnoreCase))
				rel = rel.Substring(appVPath.Length);
			else if (appVPath.StartsWith(rel.TrimEnd('/') + "/", StringComparison.Ordinal))
				rel = string.Empty; // a folder above the application (parent web.config lookups): the site folder
			rel = rel.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
			return Path.Combine(HttpRuntime.AppDomainAppPath, rel);
		}

		public override string GetKnownRequestHeader(int index)
		{
			string name = GetKnownRequestHeaderName(index);
			foreach (string[] h in headers)
				if (string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase))
					return h[1];
			return null;
		}

		public override string GetUnknownRequestHeader(string name)
		{
			foreach (string[] h in headers)
				if (string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase))
					return h[1];
			return null;
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			var list = new List<string[]>();
			foreach (string[] h in headers)
				if (GetKnownRequestHeaderIndex(h[0]) < 0)
					list.Add(h);
			return list.ToArray();
		}

		public override byte[] GetPreloadedEntityBody() { return req.Body; }
		public override int GetPreloadedEntityBodyLength() { return req.Body.Length; }
		public override int GetTotalEntityBodyLength() { return req.Body.Length; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

		public override void SendStatus(int statusCode, string statusDescription)
		{
			req.SetStatus(statusCode, statusDescription);
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			req.AddHeader(GetKnownResponseHeaderName(index), value);
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			req.AddHeader(name, value);
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			if (length > 0) req.Write(data, length);
		}

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				SendFromStream(fs, offset, length);
		}

		public override void SendResponseFromFile(IntPtr handle, long offset, long length)
		{
			throw new NotSupportedException();
		}

		private void SendFromStream(Stream s, long offset, long length)
		{
			if (length < 0) length = s.Length - offset;
			s.Seek(offset, SeekOrigin.Begin);
			var buf = new byte[64 * 1024];
			while (length > 0)
			{
				int n = s.Read(buf, 0, (int)Math.Min(buf.Length, length));
				if (n <= 0) break;
				req.Write(buf, n);
				length -= n;
			}
		}

		public override void FlushResponse(bool finalFlush)
		{
			req.Flush();
		}

		public override void EndOfRequest()
		{
			req.Close();
			done.Set();
		}

		public override void CloseConnection()
		{
			req.Close();
		}
	}
}
