using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using BradaTro.Ada.Security;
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
            PollerHost.ConfigureRemoting(_cat);

            if (args.Length > 0 && args[0] == UMRemote.TestArgument)
            {
                string user = Console.In.ReadLine();
                string password = Console.In.ReadLine();
                return (int)Test(user, password);
            }

            Mutex signal;
            if (!PollerHost.OpenSignal(args, _cat, out signal))
                return 1;
            PollerHost.Rounds(signal, _cat, PollRound);
            return 0;
        }

        /// <summary>
        /// One round over every mailbox of the directory.
        /// </summary>
        internal static void PollRound(bool getFolders)
        {
            CSUMPolling settings = PollerHost.ReadSettings(_cat);
            string host = ConfigurationManager.AppSettings["UMPollingExchangeHost"];
            Directory.CreateDirectory(Path.Combine(PollerHost.BaseDir, "UMPolling"));
            Directory.CreateDirectory(Path.Combine(PollerHost.BaseDir, "Data"));

            EWSPoll poll = new EWSPoll(host, settings.Username, settings.Password, EWSPollingSettings.Load(Path.Combine(PollerHost.BaseDir, "Data")));
            poll.csUMPolling = settings;
            poll.sharedQueue = UMRemote.CreateInstance();

            foreach (AdaIdentity account in PollerHost.Mailboxes())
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
                mailboxes = PollerHost.Mailboxes();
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
