using System;
using System.Globalization;
using System.Windows.Forms;
using LANDETRO.Common.Win.Localization;

namespace BradaTroBulkExport
{
    /// <summary>
    /// Starts the bulk export tool: "/lang culture" picks the user interface language.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string cultureName = null;
            for (int i = 0; i < args.Length; i++)
            {
                string key = args[i].TrimStart('/', '-').ToLowerInvariant();
                if (key == "lang" && i + 1 < args.Length)
                {
                    cultureName = args[++i];
                    if (LocalizationProvider.IsSupportedCultureName(cultureName, ".") == null)
                    {
                        LANDETRO.Common.Win.Localization.MessageBox.Show(null,
                            string.Format("Culture '{0}' is not supported.\nThe default locale will be loaded.", cultureName),
                            Properties.Resources.LANDETROBradatroEmailSearch, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        cultureName = null;
                    }
                }
            }
            if (cultureName != null)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
            }

            Application.Run(new MainFrm(cultureName));
        }
    }
}
