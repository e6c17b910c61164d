// The same private dovecot-imapd instance as tests/IPWorksSSL.Tests uses.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DataSources.Tests
{
	/// <summary>
	/// A private Debian dovecot-imapd instance on 127.0.0.1 (its own config, port and mail
	/// folder under a temp directory), with one user "test"/"secret" and a Maildir INBOX that
	/// tests fill with Deliver.
	/// </summary>
	public class Dovecot : IDisposable
	{
		public const string User = "test";
		public const string Password = "secret";

		private readonly string root;
		private readonly string config;
		public readonly int Port;

		public Dovecot()
		{
			root = Path.Combine(Path.GetTempPath(), "dovecot-" + Guid.NewGuid().ToString("N").Substring(0, 12));
			Directory.CreateDirectory(Path.Combine(root, "run"));
			Directory.CreateDirectory(Path.Combine(root, "state"));
			foreach (string dir in new[] { "new", "cur", "tmp" })
				Directory.CreateDirectory(Path.Combine(root, "home", User, "Maildir", dir));
			File.WriteAllText(Path.Combine(root, "users"), User + ":{PLAIN}" + Password + "\n");
			Port = FreePort();
			config = Path.Combine(root, "dovecot.conf");
			File.WriteAllText(config, string.Join("\n", new[]
			{
				"base_dir = " + root + "/run",
				"state_dir = " + root + "/state",
				"log_path = " + root + "/dovecot.log",
				"protocols = imap",
				"listen = 127.0.0.1",
				"ssl = no",
				"disable_plaintext_auth = no",
				"auth_mechanisms = plain login",
				"first_valid_uid = 1",
				"passdb {", "  driver = passwd-file", "  args = scheme=PLAIN username_format=%u " + root + "/users", "}",
				"userdb {", "  driver = static", "  args = uid=nobody gid=nogroup home=" + root + "/home/%u", "}",
				"mail_location = maildir:~/Maildir",
				"service imap-login {", "  inet_listener imap {", "    address = 127.0.0.1", "    port = " + Port, "  }",
				"  inet_listener imaps {", "    port = 0", "  }", "}",
				""
			}));
			Run("chmod", "-R a+rwX " + root);
			Run("dovecot", "-c " + config);
			for (int i = 0; i < 50; i++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", Port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new InvalidOperationException("dovecot did not start; see " + root + "/dovecot.log");
		}

		/// <summary>Puts a message into INBOX (Maildir new/).</summary>
		public void Deliver(byte[] message)
		{
			string name = DateTime.UtcNow.Ticks + "." + Guid.NewGuid().ToString("N") + ".test";
			string path = Path.Combine(root, "home", User, "Maildir", "new", name);
			File.WriteAllBytes(path, message);
			Run("chmod", "a+rw " + path);
		}

		/// <summary>The number of messages left in INBOX on disk.</summary>
		public int Stored()
		{
			string maildir = Path.Combine(root, "home", User, "Maildir");
			return Directory.GetFiles(Path.Combine(maildir, "new")).Length + Directory.GetFiles(Path.Combine(maildir, "cur")).Length;
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static void Run(string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false };
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(program + " " + arguments + " exited with " + process.ExitCode);
			}
		}

		public void Dispose()
		{
			try
			{
				Run("doveadm", "-c " + config + " stop");
				Thread.Sleep(200);
				Directory.Delete(root, true);
			}
			catch (Exception)
			{
			}
		}
	}
}
