// Stand-in for xsp4 (Debian mono-xsp4): xsp4.exe fails at start under Mono 6.8 with a TypeLoadException
// (Mono.Security.Protocol.Tls.PrivateKeySelectionCallback is gone from Mono.Security). This host serves one
// ASP.NET application from a folder over HttpListener, bound to 127.0.0.1 only.
// Usage: mono XspHost.exe --root SITE [--port 8080] [--address 127.0.0.1] [--vpath /]
// XspHost.exe must also be in SITE/bin (ASP.NET loads the host type from there; the host copies itself if missing).
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace XspHost
{
	/// <summary>
	/// Starts the listener and hands each request to the ASP.NET application domain.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string root = null, address = "127.0.0.1", vpath = "/";
			int port = 8080;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--root": root = args[++i]; break;
					case "--port": port = int.Parse(args[++i]); break;
					case "--address": address = args[++i]; break;
					case "--vpath": vpath = args[++i]; break;
					case "--nonstop": break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			if (root == null)
			{
				Console.Error.WriteLine("Usage: XspHost.exe --root SITE [--port N] [--address 127.0.0.1] [--vpath /]");
				return 2;
			}
			if (address != "127.0.0.1" && address != "localhost")
			{
				Console.Error.WriteLine("only 127.0.0.1 is served");
				return 2;
			}
			root = Path.GetFullPath(root);
			vpath = "/" + vpath.Trim('/');

			// The host type must be loadable from the site's bin folder.
			string self = typeof(Program).Assembly.Location;
			string bin = Path.Combine(root, "bin");
			Directory.CreateDirectory(bin);
			string target = Path.Combine(bin, Path.GetFileName(self));
			if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) < File.GetLastWriteTimeUtc(self))
				File.Copy(self, target, true);

			var host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), vpath, root);

			var listener = new HttpListener();
			string prefix = "http://127.0.0.1:" + port + vpath.TrimEnd('/') + "/";
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("Listening on " + prefix + " serving " + root);
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ =>
				{
					try
					{
						host.Process(new ListenerRequest(ctx));
					}
					catch (AppDomainUnloadedException)
					{
						// the application restarted (web.config or bin changed): make a new one
						host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), vpath, root);
						host.Process(new ListenerRequest(ctx));
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine(ex);
						try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch { }
					}
				});
			}
		}
	}
}
