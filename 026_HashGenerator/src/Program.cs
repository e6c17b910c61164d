using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using LANDETRO.Common.Win.Localization;

namespace HashGenerator
{
    static class Program
    {
        /// <summary>
        /// Starts the wizard. "/lang &lt;culture&gt;" picks the UI culture; a culture without
        /// resources next to the program is reported and the default culture is used.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string culture = string.Empty;
            if (args != null && args.Length > 0)
            {
                Dictionary<string, string> arguments = new Dictionary<string, string>();
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].StartsWith("/") || args[i].StartsWith("-"))
                    {
                        string key = args[i].TrimStart(new char[] { '/', '-' }).ToLower();
                        string value = string.Empty;
                        if (i + 1 < args.Length && !args[i + 1].StartsWith("/") && !args[i + 1].StartsWith("-"))
                        {
                            value = args[i + 1];
                            i++;
                        }
                        arguments[key] = value;
                    }
                    else
                    {
                        throw new ArgumentException(
                            string.Format("Invalid input parameter '{0}' in command line arguments.", args[i]));
                    }
                }
                if (arguments.ContainsKey("lang"))
                {
                    culture = arguments["lang"];
                    if (String.Compare(culture, "en-US", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        CultureInfo ci = LocalizationProvider.IsSupportedCultureName(culture, AppDomain.CurrentDomain.BaseDirectory);
                        if (ci == null)
                        {
                            LANDETRO.Common.Win.Localization.MessageBox.Show(null, string.Format("Culture '{0}' is not supported.\nThe default locale will be loaded.", culture), "L10n");
                            culture = string.Empty;
                        }
                        else
                        {
                            culture = ci.Name;
                        }
                    }
                }
            }

            Application.Run(new WizardForm(culture));
        }
    }
}
