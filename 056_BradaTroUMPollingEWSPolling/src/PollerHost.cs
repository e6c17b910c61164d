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

namespace BradaTro.UMPolling
{
    /// <summary>
    /// What the two mailbox pollers share (BradaTro.UMPolling.EWSPolling.exe, and ExPolling.exe, which
    /// links this file): the remoting start-up, the mutex the UMPolling Core plug-in (MonitorPolling)
    /// names on the command line, the rounds until the plug-in lets it go, and the settings and
    /// mailboxes each round reads.
    /// </summary>
    internal static class PollerHost
    {
        /// <summary>
        /// Configures remoting from the program's .config (a failure is traced).
        /// </summary>
        internal static void ConfigureRemoting(string category)
        {
            try
            {
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("warning: remoting configuration " + ex.Message, category);
            }
        }

        /// <summary>
        /// The plug-in's mutex named by the first argument: null (one round) for none or "-once".
        /// False when the named mutex does not exist. On Linux, where Mono keeps named mutexes inside
        /// one process, a mutex of this process held until the standard input ends stands in for it:
        /// MonitorPolling closes the poller's input when it lets the poller go.
        /// </summary>
        internal static bool OpenSignal(string[] args, string category, out Mutex signal)
        {
            signal = null;
            string mutexName = args.Length > 0 ? args[0] : null;
            if (mutexName != null && mutexName != "-once" && Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Mutex input = new Mutex(false);
                ManualResetEvent held = new ManualResetEvent(false);
                Thread reader = new Thread(delegate ()
                {
                    input.WaitOne();
                    held.Set();
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    input.ReleaseMutex();
                });
                reader.IsBackground = true;
                reader.Start();
                held.WaitOne();
                signal = input;
            }
            else if (mutexName != null && mutexName != "-once" && !Mutex.TryOpenExisting(mutexName, out signal))
            {
                Trace.WriteLine("error: no mutex " + mutexName, category);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Polls round after round (UMPollingInterval seconds apart) until the plug-in lets the mutex
        /// go; one round without a mutex. Every UMPollingFolderRounds-th round, the first included,
        /// walks the folders. A failed round is traced and the next one follows.
        /// </summary>
        internal static void Rounds(Mutex signal, string category, Action<bool> pollRound)
        {
            int interval = ReadInt("UMPollingInterval", 300);
            int folderRounds = ReadInt("UMPollingFolderRounds", 12);
            int round = 0;
            do
            {
                try
                {
                    pollRound(round % folderRounds == 0);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: " + ex.Message, category);
                }
                round++;
            }
            while (signal != null && !ParentGone(signal, interval));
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

        /// <summary>
        /// The component's folder: the parent of the program's Bin folder.
        /// </summary>
        internal static string BaseDir
        {
            get
            {
                string bin = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return bin.Remove(bin.LastIndexOf(Path.DirectorySeparatorChar));
            }
        }

        /// <summary>
        /// The mailbox synchronisation settings from the configuration service, else its safe copy.
        /// </summary>
        internal static CSUMPolling ReadSettings(string category)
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
                    Trace.WriteLine("warning: CS " + ex.Message, category);
                    return csl.GetSafeUMPolling() ?? new CSUMPolling();
                }
            }
        }

        /// <summary>
        /// The directory's accounts that have a mailbox (a primary address).
        /// </summary>
        internal static AdaIdentity[] Mailboxes()
        {
            using (AdaCallContext.Enter(false))
            {
                return Array.FindAll(AdaInformation.CreateInstance().GetAccounts(), a => !String.IsNullOrEmpty(a.PrimaryEmail));
            }
        }
    }
}
