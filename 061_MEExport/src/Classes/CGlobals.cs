/*
 * Holds application-wide static helpers: caption and message text loaded through CMain.Resource
 * when the class is first used, a download state enumeration, trace wrappers around
 * System.Diagnostics.Trace, message box helpers, and a reader for the second line of a stop-lock
 * file. Every Trace and TraceError overload writes a line of the form "title: message" under a
 * category. That category is APPLICATION_TRACEFILE or one the caller passes, and TraceError only
 * adds ERROR: in front of the title.
 */
using System;
using System.Text;

namespace MEExport.Classes
{
    public class CGlobals
    {
        /* Application resource strings */
        public static string APPLICATION_NAME = CMain.Resource.GetString("ApplicationName");
        public static string STATISTICS_NA = CMain.Resource.GetString("StatisticsNa");
        public static string WAIT_REQUEST = CMain.Resource.GetString("WaitRequest");
        public static string NO_EMAILS = CMain.Resource.GetString("NoEmails");
        public static string VALIDATION_FAILED = CMain.Resource.GetString("ValidationFailed");
        
        public static string NO_ERROR = CMain.Resource.GetString("NoError");
        /// <summary>
        /// The leading {0} is a String.Format slot, so callers format this string with a value
        /// placed before the resource text.
        /// </summary>
        public static string DB_EXPORT_FINISH_ERROR = "{0}" + CMain.Resource.GetString("DBExportFinishError");

        /* Used for determining to begin or continue a download */
        public enum StateEnumeration 
        { 
            /// <summary>
            /// Download is pinned to 0, so Lock, Finish and None take 1, 2 and 3.
            /// </summary>
            Download = 0,
            Lock,
            Finish,
            None
        };

        /* Application trace */
        public const string APPLICATION_TRACEFILE = "MEExport";
        public const string LANDETRO_DLE_DB_ID_ARCHIVE_IN_GUID = "C2740E35-19B9-4d5c-8C63-7CBA1A878925";
        public const string LANDETRO_DLE_DB_ID_ARCHIVE_OUT_GUID ="E78FC5CC-A7FA-4f01-B4D2-1115B2AC50FC";


        /*****************************************************************************
         * ReadStopLck
         * 
         * Read Contents of stop lock
         *****************************************************************************/
        public static string ReadStopLck(string path)
        {
            // Result rules: an empty string when the file does not exist, the second line when it
            // does, null when the file has fewer than two lines, and NO_ERROR if opening or
            // reading throws.
            string infoLine = "";

            try
            {
                if (System.IO.File.Exists(path))
                {
                    // FileShare.Read lets other readers keep the file open alongside, but the open
                    // fails and lands in the catch if another handle already holds it for writing.
                    System.IO.FileStream fs = System.IO.File.Open(
                        path,
                        System.IO.FileMode.Open,
                        System.IO.FileAccess.Read,
                        System.IO.FileShare.Read);

                    System.IO.TextReader file = new System.IO.StreamReader(fs, Encoding.UTF8);
                    // The first line is skipped; only the second is returned.
                    file.ReadLine();
                    infoLine = file.ReadLine();
                    file.Close();
                    fs.Close();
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
            string trace = String.Format("{0}: {1}", title, message);
            // The second argument of Trace.WriteLine is a category, so listeners see the MEExport
            // category alongside the "title: message" text.
            System.Diagnostics.Trace.WriteLine(trace, APPLICATION_TRACEFILE);
        }

        public static void TraceError(string title, string message, string filename) 
        {
            Trace("ERROR: " + title, message, filename);
        }

        public static void Trace(string title, string message, string filename) 
        {
            string trace = String.Format("{0}: {1}", title, message);
            // Despite the parameter name, filename is passed as the Trace category, not used as a
            // file path.
            System.Diagnostics.Trace.WriteLine(trace, filename);
        }

        public static void ErrorMessage(object obj, string message)
        {
            // obj is cast to IWin32Window for the owner; null gives no owner, and an object that
            // is not a window throws InvalidCastException.
            LANDETRO.Common.Win.Localization.MessageBox.Show(
                (System.Windows.Forms.IWin32Window)obj,
                message, APPLICATION_NAME, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error);
        }

        public static void InformationMessage(object obj, string message)
        {
            // Same call as ErrorMessage but with the information icon.
            LANDETRO.Common.Win.Localization.MessageBox.Show(
                (System.Windows.Forms.IWin32Window)obj,
                message, APPLICATION_NAME, System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Information);
        }
    }
}
