using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using BradaTro.CS;
using BradaTro.UMPolling.Remote;

namespace BradaTro.UMPolling.EWSPolling
{
	/// <summary>
	/// BradaTro.UMPolling.EWSPolling.exe, started by the UMPolling Core plug-in (MonitorPolling) with
	/// the name of the mutex it holds: polls every mailbox of the directory through Exchange Web
	/// Services and hands the changes to UMRemote, round after round, until the plug-in lets the
	/// mutex go. "-once" polls one round; "-test" (UMRemote.TestUMPolling) reads user and password
	/// from standard input, tests them and ends with a TestResult as exit code.
	/// </summary>
	static class Program
	{
		const string _cat = "UMPoll.EWS";
		/// <summary>What EWSPoll.Test returns when the mailbox opened.</summary>
		const int TestPassed = 55;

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
				string password = Console.In.ReadLine();
				return (int)Test(user, password);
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
			int round = 0;
			do
			{
				try
				{
					PollRound(round % folderRounds == 0);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("error: " + ex.Message, _cat);
				}
				round++;
			}
			while (signal != null && !ParentGone(signal, interval));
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
		/// One round over every mailbox of the directory.
		/// </summary>
		internal static void PollRound(bool getFolders)
		{
			CSUMPolling settings = ReadSettings();
			string host = ConfigurationManager.AppSettings["UMPollingExchangeHost"];
			Directory.CreateDirectory(Path.Combine(BaseDir, "UMPolling"));
			Directory.CreateDirectory(Path.Combine(BaseDir, "Data"));

			EWSPoll poll = new EWSPoll(host, settings.Username, settings.Password, EWSPollingSettings.Load(Path.Combine(BaseDir, "Data")));
			poll.csUMPolling = settings;
			poll.sharedQueue = UMRemote.CreateInstance();

			foreach (AdaIdentity account in Mailboxes())
			{
				try
				{
					string failed;
					int count = poll.Polling(account.PrimaryEmail, account.Guid, getFolders, out failed);
					Trace.WriteLine(account.PrimaryEmail + ": " + count + " item(s)" + (failed.Length > 0 ? ", failed folders " + failed : ""), _cat);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("error: " + account.PrimaryEmail + " " + ex.Message, _cat);
				}
			}
		}

		/// <summary>
		/// Opens the first mailbox of the directory with the account.
		/// </summary>
		internal static TestResult Test(string user, string password)
		{
			string host = ConfigurationManager.AppSettings["UMPollingExchangeHost"];
			if (String.IsNullOrEmpty(host))
				return TestResult.FailAutodiscovery;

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

			try
			{
				return EWSPoll.Test(mailboxes[0].PrimaryEmail, user, password, host) == TestPassed ? TestResult.OK : TestResult.Unknown;
			}
			catch (WebException ex)
			{
				Trace.WriteLine("error: " + ex.Message, _cat);
				return ex.Status == WebExceptionStatus.ProtocolError ? TestResult.ExchangeLoginFailed : TestResult.ExchangeFailed;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: " + ex.Message, _cat);
				return TestResult.QueryFailed;
			}
		}
	}
}
