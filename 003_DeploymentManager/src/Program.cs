using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace DeploymentManager
{
    static class Program
    {
        private const string _cat = "Deployment";

        /// <summary>
        /// Starts the deployment editor; the optional argument names the settings file to open.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += delegate (object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                Trace.WriteLine("Error: " + e.Exception, _cat);
                MessageBox.Show(e.Exception.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
        }
    }
}
