/*
 * Reads the command-line switches into three static flags, then runs the wizard form on this
 * thread with the current UI culture name. Each argument is echoed to the console and compared
 * with a long and a short spelling of each switch. Unknown arguments are ignored, and a repeated
 * switch just sets the same flag again. The flags are read later by the form, so they are all set
 * before Application.Run starts it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace eewiz2
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            for (int k = 0; k < args.Length; k++)
            {
                Console.WriteLine("Arg: "+args[k]);
                if ((args[k] == "-markitems") || (args[k] == "-m"))
                {
                    Console.WriteLine("-markitem");
                    Program.EmailFlagNoMark = true;
                }
                if ((args[k] == "-processmarkitems") || (args[k] == "-p"))
                {
                    Console.WriteLine("-processmarkitems");
                    Program.EmailFlagIgnore = true;
                }
                if ((args[k] == "-showownerpanel") || (args[k] == "-owner"))
                {
                    Console.WriteLine("-showownerpanel");
                    Program.ShowOwnerPanel = true;                    
                }
            }


            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Exceptions from UI-thread event handlers are only written to the trace, so the form
            // keeps running after them and no error dialog is shown.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            eewiz2.EEWiz form = new eewiz2.EEWiz(Thread.CurrentThread.CurrentUICulture.Name);
            Application.Run(form);
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Trace.WriteLine("App Thread Exception: " + e.Exception.Message, "eewiz");           
        }

        /// <summary>
        /// Set by -markitems or -m; ProcessEmails then sets the markitems option to false on every
        /// DAL, and wizard1_Load shows a notice.
        /// </summary>
        public static bool EmailFlagNoMark = false;
        /// <summary>
        /// Set by -processmarkitems or -p; ProcessEmails then sets the processmarkitems option to
        /// true on every DAL, and wizard1_Load shows a notice.
        /// </summary>
        public static bool EmailFlagIgnore = false;
        /// <summary>
        /// Set by -showownerpanel or -owner; it stops the date page and the destination page from
        /// jumping past the owner page for mailbox-server sources.
        /// </summary>
        public static bool ShowOwnerPanel = false;
    }
}
