using System;
using System.Text;

namespace MA2Export.Classes
{
    /// <summary>
    /// Static resource strings, trace helpers and message boxes shared across the tool.
    /// </summary>
    public class CGlobals
    {
        /* Application resource strings */
        public static string APPLICATION_NAME = CMain.Resource.GetString("ApplicationName");
        public static string STATISTICS_NA = CMain.Resource.GetString("StatisticsNa");
        public static string NO_EMAILS = CMain.Resource.GetString("NoEmails");
        public static string VALIDATION_FAILED = CMain.Resource.GetString("ValidationFailed");
        public static string NO_ERROR = CMain.Resource.GetString("NoError");
        /// <summary>
        /// Holds {0} (the number of e-mails that failed), so it is passed through String.Format.
        /// </summary>
        public static string DB_MIGRATE_FINISH_ERROR = "{0}" + CMain.Resource.GetString("DBMigrateFinishError");

        /// <summary>
        /// State of the export as the progress timer reads it.
        /// </summary>
        public enum StateEnumeration
        {
            Download = 0,
            Lock,
            Finish,
            None
        };

        /* Application trace */
        public const string APPLICATION_TRACEFILE = "MA2Export";

        /// <summary>
        /// The second line of the stop lock (the reason the export is paused); "" when there is
        /// no lock, NO_ERROR when it cannot be read.
        /// </summary>
        public static string ReadStopLck(string path)
        {
            string infoLine = "";
            try
            {
                if (System.IO.File.Exists(path))
                {
                    using (System.IO.FileStream fs = System.IO.File.Open(path, System.IO.FileMode.Open,
                        System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    using (System.IO.TextReader file = new System.IO.StreamReader(fs, Encoding.UTF8))
                    {
                        file.ReadLine();
                        infoLine = file.ReadLine();
                    }
                }
            }
            catch
            {
                infoLine = NO_ERROR;
            }
            return infoLine;
        }

        public static void TraceError(string title, string message)
        {
            Trace("ERROR: " + title, message);
        }

        public static void Trace(string title, string message)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", title, message), APPLICATION_TRACEFILE);
        }

        public static void TraceError(string title, string message, string category)
        {
            Trace("ERROR: " + title, message, category);
        }

        public static void Trace(string title, string message, string category)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", title, message), category);
        }

        public static void ErrorMessage(object owner, string message)
        {
            // The worker thread reports through this too: the box is shown on the form's thread.
            System.Windows.Forms.Control control = owner as System.Windows.Forms.Control;
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(new System.Windows.Forms.MethodInvoker(delegate { ErrorMessage(owner, message); }));
                return;
            }
            LANDETRO.Common.Win.Localization.MessageBox.Show((System.Windows.Forms.IWin32Window)owner,
                message, APPLICATION_NAME, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error);
        }
    }
}
