using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using BradaTro.CS;
using BradaTro.UMPolling.Remote;

namespace BradaTro.UMPolling.ExPolling
{
	/// <summary>
	/// BradaTro.UMPolling.ExPolling.exe, started by the UMPolling Core plug-in (MonitorPolling) with
	/// the name of the mutex it holds: polls every mailbox of the directory through MAPI (Redemption
	/// ICS) and hands the changes to UMRemote, round after round, until the plug-in lets the mutex
	/// go. "-once" polls one round; "-test" (UMRemote.TestUMPolling) reads user and password from
	/// standard input (the process already runs as that account), opens its mailbox and ends
	/// with a TestResult as exit code. The Exchange server is the app setting UMPollingExchangeHost.
	/// </summary>
	static class Program
	{
		const string _cat = "UMPoll.ExPoll";
		/// <summary>What Red_ICS.TestMailbox returns when the mailbox opened, and when MAPI did not start.</summary>
		const int TestPassed = 55;
		const int TestMapiFailed = -95;

		static int Main(string[] args)
		{
			try
			{
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("warning: remoting configuration " + ex.Message, _cat);
			}

			if (args.Length > 0 && args[0] == UMRemote.TestArgument)
			{
				string user = Console.In.ReadLine();
				Console.In.ReadLine();
				return (int)Test(user);
			}

			string mutexName = args.Length > 0 ? args[0] : null;
			Mutex signal = null;
			if (mutexName != null && mutexName != "-once")
			{
				if (!Mutex.TryOpenExisting(mutexName, out signal))
				{
					Trace.WriteLine("error: no mutex " + mutexName, _cat);
					return 1;
				}
			}

			int interval = ReadInt("UMPollingInterval", 300);
			int folderRounds = ReadInt("UMPollingFolderRounds", 12);
			Directory.CreateDirectory(Path.Combine(BaseDir, "Data"));
			using (Red_ICS poll = new Red_ICS(ExPollingSettings.Load(Path.Combine(BaseDir, "Data"))))
			{
				int round = 0;
				do
				{
					try
					{
						PollRound(poll, round % folderRounds == 0);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("error: " + ex.Message, _cat);
					}
					round++;
				}
				while (signal != null && !ParentGone(signal, interval));
				poll.CleanupSession();
			}
			return 0;
		}

		private static int ReadInt(string key, int defaultValue)
		{
			int value;
			return Int32.TryParse(ConfigurationManager.AppSettings[key], out value) && value > 0 ? value : defaultValue;
		}

		/// <summary>
		/// Waits one interval; true when the plug-in released (or abandoned) its mutex.
		/// </summary>
		private static bool ParentGone(Mutex signal, int seconds)
		{
			try
			{
				if (signal.WaitOne(seconds * 1000, false))
				{
					signal.ReleaseMutex();
					return true;
				}
				return false;
			}
			catch (AbandonedMutexException)
			{
				return true;
			}
		}

		private static string BaseDir
		{
			get
			{
				string bin = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				return bin.Remove(bin.LastIndexOf(Path.DirectorySeparatorChar));
			}
		}

		private static string ExchangeServer
		{
			get { return ConfigurationManager.AppSettings["UMPollingExchangeHost"]; }
		}

		private static CSUMPolling ReadSettings()
		{
			using (AdaCallContext.Enter(false))
			{
				CSLocalCache csl = new CSLocalCache();
				try
				{
					return csl.UMPolling ?? new CSUMPolling();
				}
				catch (Exception ex)
				{
					Trace.WriteLine("warning: CS " + ex.Message, _cat);
					return csl.GetSafeUMPolling() ?? new CSUMPolling();
				}
			}
		}

		private static AdaIdentity[] Mailboxes()
		{
			using (AdaCallContext.Enter(false))
			{
				return Array.FindAll(AdaInformation.CreateInstance().GetAccounts(), a => !String.IsNullOrEmpty(a.PrimaryEmail));
			}
		}

		/// <summary>
		/// One round over every mailbox of the directory; the folders are walked when getFolders is set.
		/// </summary>
		internal static void PollRound(Red_ICS poll, bool getFolders)
		{
			CSUMPolling settings = ReadSettings();
			ISharedQueue queue = UMRemote.CreateInstance();
			foreach (AdaIdentity account in Mailboxes())
			{
				try
				{
					string failed;
					int count = poll.processMailbox(account.Guid, account.PrimaryEmail, account.Name, ExchangeServer, queue, getFolders, settings, out failed);
					if (count == Int32.MinValue)
						continue;
					Trace.WriteLine(account.PrimaryEmail + ": " + (count < 0 ? "failed" : count + " new item(s)") + (failed.Length > 0 ? ", failed folders " + failed : ""), _cat);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("error: " + account.PrimaryEmail + " " + ex.Message, _cat);
				}
			}
		}

		/// <summary>
		/// Opens the mailbox of the account (DOMAIN\user, user or address), else the first mailbox of the directory.
		/// </summary>
		internal static TestResult Test(string user)
		{
			AdaIdentity[] mailboxes;
			try
			{
				mailboxes = Mailboxes();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: directory " + ex.Message, _cat);
				return TestResult.DataSourceFailed;
			}
			if (mailboxes.Length == 0)
				return TestResult.NoMailboxSyncFailed;

			string account = user == null ? "" : user.Substring(user.IndexOf('\\') + 1);
			AdaIdentity mailbox = Array.Find(mailboxes, m => String.Equals(m.PrimaryEmail, account, StringComparison.OrdinalIgnoreCase)
				|| String.Equals((m.Name ?? "").Substring((m.Name ?? "").IndexOf('\\') + 1), account, StringComparison.OrdinalIgnoreCase)) ?? mailboxes[0];
			int result = Red_ICS.TestMailbox(mailbox.PrimaryEmail, ExchangeServer);
			if (result == TestPassed)
				return TestResult.OK;
			return result == TestMapiFailed ? TestResult.MAPIFailed : TestResult.ExchangeFailed;
		}
	}
}
