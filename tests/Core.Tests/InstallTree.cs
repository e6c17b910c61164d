using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Core.Tests
{
	/// <summary>
	/// Lays out the install tree in a temporary folder (deploy/layout.sh) and starts components from it
	/// the way the README does.
	/// </summary>
	public static class InstallTree
	{
		public static string Root
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
				{
					dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
				}
				return dir;
			}
		}

		public static string LayOut()
		{
			string target = Path.Combine(Path.GetTempPath(), "bradatro-install-" + Guid.NewGuid().ToString("N"));
			Run("bash", Path.Combine(Root, "deploy", "layout.sh") + " " + target, Root).WaitForExit();
			return target;
		}

		public static Process Run(string file, string arguments, string workingDirectory, bool output = false)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, arguments);
			info.WorkingDirectory = workingDirectory;
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = output;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			// Embedded Firebird keeps its lock files apart from other processes of this machine.
			string locks = Path.GetFullPath(Path.Combine(workingDirectory, "..", "..", "firebird-lock"));
			Directory.CreateDirectory(locks);
			info.EnvironmentVariables["FIREBIRD_LOCK"] = locks;
			// So does Core's ipc port (Mono: the unix socket <temp folder>/MAR6).
			string temp = Path.GetFullPath(Path.Combine(workingDirectory, "..", "..", "tmp"));
			Directory.CreateDirectory(temp);
			info.EnvironmentVariables["TMPDIR"] = temp;
			return Process.Start(info);
		}

		/// <summary>
		/// Starts BradaTro.&lt;component&gt;.exe and waits until its remoting port accepts connections.
		/// </summary>
		public static Process StartService(string baseDir, string component, int port)
		{
			string bin = Path.Combine(baseDir, component, "Bin");
			Process process = Run("mono", "BradaTro." + component + ".exe", bin);
			DateTime until = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < until)
			{
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", port))
					{
						return process;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}
			Stop(process);
			throw new TimeoutException(component + " did not open port " + port);
		}

		public static void Stop(Process process)
		{
			try
			{
				process.StandardInput.WriteLine();
				if (!process.WaitForExit(15000))
				{
					process.Kill();
				}
			}
			catch (InvalidOperationException)
			{
			}
			catch (IOException)
			{
				// The component died: its standard input is gone.
				if (!process.HasExited)
				{
					process.Kill();
				}
			}
		}
	}
}
