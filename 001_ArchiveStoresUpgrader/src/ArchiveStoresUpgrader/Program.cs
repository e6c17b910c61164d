/*
 * Entry point of the upgrader. It sets the working directory to the folder holding the executable,
 * reads the command-line switches, and checks any requested culture. It then runs MainForm with an
 * autostart flag and either the culture name or null. Switch parsing must finish before the form
 * is created, because the culture and autostart choice are passed to MainForm's constructor.
 */
namespace ArchiveStoresUpgrader
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.IO;
    using LANDETRO.Common.Win.Localization;
    using System.Reflection;
    using System.Globalization;
    using System.Resources;
    using MessageBox = LANDETRO.Common.Win.Localization.MessageBox;

    /// <summary>
    /// Launches the bulk schema upgrader
    /// </summary>
    static class Program
    {

        /// <summary>
        /// Entry point for the bulk schema upgrader.
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            Application.SetCompatibleTextRenderingDefault(false);

            string culName = string.Empty;
            bool autoStart = false;
            string strAssemblyDir = Assembly.GetExecutingAssembly().Location;
            // Relative paths used later, such as resource or provider files, then resolve against
            // the executable's folder and not the folder it was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(strAssemblyDir));

            // parse options before loading resources  such as store provider
            try
            {
                if (args != null && args.Length > 0)
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    string key, value = string.Empty;
                    for (int i = 0; i < args.Length; i++)
                    {


                        // A token starting with "/" or "-" is a switch name. The next token
                        // becomes its value unless it is itself a switch. For example, "-lang
                        // fr-FR /autostart" gives lang=fr-FR and autostart with an empty value.
                        if (args[i].StartsWith("/") || args[i].StartsWith("-"))
                        {  //key
                            // Every leading "/" and "-" is stripped and the name is lowercased, so
                            // "/LANG" and "--lang" both become "lang".
                            key = args[i].TrimStart(new char[] { '/', '-' }).ToLower();

                            if (i + 1 < args.Length)
                            {
                                if (args[i + 1].StartsWith("/") || args[i + 1].StartsWith("-"))
                                {
                                    value = string.Empty;
                                }
                                else
                                {
                                    value = args[i + 1];
                                    // Skips the consumed value so it is not read again as a bare
                                    // token.
                                    i++;
                                }
                            }

                            // A repeated switch makes Dictionary.Add throw. The empty catch below
                            // then drops the whole parse, so culture and autostart stay at their
                            // defaults.
                            dict.Add(key, value);
                        }
                        else
                        {
                            // Any bare token that was not taken as a switch value shows this
                            // culture error and is otherwise ignored.
                            MessageBox.Show(null, String.Format("Culture '{0}' is not supported.\nThe default locale will be loaded.", args[i]),
                                            Constants.APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    //verify the culture name
                    if (dict.ContainsKey("lang"))
                    {
                        culName = dict["lang"];
                        // "en-GB", compared case-insensitively, is accepted without the
                        // supported-culture check.
                        if (string.Compare(culName, "en-GB", StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            // A null result means the culture is not supported, so the name is
                            // cleared and the default locale is used.
                            CultureInfo ci = LocalizationProvider.IsSupportedCultureName(culName, ".");
                            if (ci == null)
                            {
                                MessageBox.Show(null, String.Format("Culture '{0}' is not supported.\nThe default locale will be loaded.", culName),
                                            Constants.APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                culName = string.Empty;
                            }
                        }
                    }

                    // Only the presence of the switch counts; any value given with it is ignored.
                    if (dict.ContainsKey("autostart"))
                    {
                        autoStart = true;
                    }
                }
            }
            catch
            {
            }


            // An empty or cleared culture name is passed as null, which leaves MainForm to use its
            // default locale.
            if (string.IsNullOrEmpty(culName))
            {
                Application.Run(new MainForm(autoStart, null));
            }
            else
            {
                Application.Run(new MainForm(autoStart, culName));
            }


        }

    }
}
