using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BradaTro.Ada.Security;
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
            PollerHost.ConfigureRemoting(_cat);

            if (args.Length > 0 && args[0] == UMRemote.TestArgument)
            {
                string user = Console.In.ReadLine();
                Console.In.ReadLine();
                return (int)Test(user);
            }

            Mutex signal;
            if (!PollerHost.OpenSignal(args, _cat, out signal))
                return 1;
            string data = Path.Combine(PollerHost.BaseDir, "Data");
            Directory.CreateDirectory(data);
            using (Red_ICS poll = new Red_ICS(ExPollingSettings.Load(data)))
            {
                PollerHost.Rounds(signal, _cat, getFolders => PollRound(poll, getFolders));
                poll.CleanupSession();
            }
            return 0;
        }

        private static string ExchangeServer
        {
            get { return ConfigurationManager.AppSettings["UMPollingExchangeHost"]; }
        }

        /// <summary>
        /// One round over every mailbox of the directory; the folders are walked when getFolders is set.
        /// </summary>
        internal static void PollRound(Red_ICS poll, bool getFolders)
        {
            CSUMPolling settings = PollerHost.ReadSettings(_cat);
            ISharedQueue queue = UMRemote.CreateInstance();
            foreach (AdaIdentity account in PollerHost.Mailboxes())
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
                mailboxes = PollerHost.Mailboxes();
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
