using System;
using HashGenerator.Properties;

namespace HashGenerator.Classes
{
    /// <summary>
    /// Resource strings shown at the end of a run, trace helpers and message boxes shared across
    /// the tool.
    /// </summary>
    public class CGlobals
    {
        /* Application resource strings */
        public static string APPLICATION_NAME = Resources.ApplicationName;
        /// <summary>
        /// The text of the error a generator throws when the store holds no message without a
        /// hash; the wizard recognises it by this text.
        /// </summary>
        public static string NO_EMAILS = Resources.NoEmails;
        public static string PROCESS_CANCELLED = Resources.ProcessCancelled;
        public static string HASH_GENERATOR_FINISH_ERROR = Resources.HashGeneratorFinishError;
        /// <summary>
        /// {0} is the database (name or file), {1} the number of messages hashed.
        /// </summary>
        public static string PROCESS_COMPLETED = Resources.ProcessCompleted;

        /* Application trace */
        public const string APPLICATION_TRACEFILE = "HashGenerator";

        /// <summary>
        /// Rows read and hashed between two progress reports and cancel checks.
        /// </summary>
        public const int BATCH_SIZE = 100;

        public static void TraceError(string title, string message)
        {
            Trace("ERROR: " + title, message);
        }

        public static void Trace(string title, string message)
        {
            Trace(title, message, APPLICATION_TRACEFILE);
        }

        public static void TraceError(string title, string message, string category)
        {
            Trace("ERROR: " + title, message, category);
        }

        public static void Trace(string title, string message, string category)
        {
            string trace = String.Format("{0}: {1}", title, message);
            System.Diagnostics.Trace.WriteLine(trace, category);
        }

        public static void ErrorMessage(object obj, string message)
        {
            // obj must be null or an IWin32Window.
            LANDETRO.Common.Win.Localization.MessageBox.Show(
                (System.Windows.Forms.IWin32Window)obj,
                message, APPLICATION_NAME, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error);
        }

        public static void InformationMessage(object obj, string message)
        {
            LANDETRO.Common.Win.Localization.MessageBox.Show(
                (System.Windows.Forms.IWin32Window)obj,
                message, APPLICATION_NAME, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Information);
        }
    }
}
