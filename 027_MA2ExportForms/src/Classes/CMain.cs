using System;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Microsoft.Win32;
using LANDETRO.Common.Win.Localization;

namespace MA2Export.Classes
{
    public class CMain
    {	
        /// <summary>
        /// Loads the en-US set on first use. Main replaces it with the culture chosen at start-up.
        /// </summary>
        public static ResourceSet Resource
        {
            get 
            {
                if (resource == null)
                {
                    rm = new ResourceManager("MA2Export.AppResources", Assembly.GetExecutingAssembly());
                    resource = rm.GetResourceSet(new CultureInfo("en-US"), true, false);
                }
                return resource; 
            }
        }

        private static ResourceManager rm;
        private static ResourceSet resource; 
        
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.DoEvents();

            CGlobals.Trace(".NET Version", Environment.Version.ToString());
            CGlobals.Trace("Program Version", Application.ProductVersion);

            string culture = string.Empty;
            if(args != null && args.Length > 0)
            {
                Hashtable hashParam = new Hashtable();
                string param = string.Empty;
                for(int i=0 ; i < args.Length ; i++)
                {
                    if (args[i].StartsWith("/") || args[i].StartsWith("-"))
                    {
                        // Keys are matched case-insensitively. A key followed by another key, or
                        // by nothing, gets an empty value.
                        string key = args[i].TrimStart(new char[]{'/', '-'}).ToLower();
                        if(i + 1 < args.Length)
                        {
                            // if the inputted value is actually a new key...
                            if (args[i+1].StartsWith("/") || args[i+1].StartsWith("-"))
                                param = string.Empty;
                            else
                            {
                                param = args[i+1];
                                ++i;
                            }
                        }
                        // A repeated key makes Hashtable.Add throw an ArgumentException, the same
                        // way a bare value without a key does.
                        hashParam.Add(key, param);
                    }
                    else
                        throw new ArgumentException( 
                            string.Format("Invalid input parameter '{0}' in command line arguments.", args[i]));
                }

                if(hashParam.ContainsKey("lang"))
                {
                    culture = hashParam["lang"].ToString();
                    // The match is case-sensitive, so only "en-Us" skips the support check, and
                    // "en-US" is still checked.
                    if(string.Compare(culture, "en-Us")!=0)
                    {
                        CultureInfo ci = LocalizationProvider.IsSupportedCultureName(culture, ".");
                        if(ci == null)
                        {
                            LANDETRO.Common.Win.Localization.MessageBox.Show(null, string.Format("Culture '{0}' is not supported.\nThe default locale will be loaded.", culture), "L10n");
                            culture = string.Empty;
                        }
                    }
                }
            }
            // Falls back to the registry Language value when no supported lang was given.
            if(culture == null || culture == "")
            {
                RegistryKey landetroSubKey = null;
                string productCode = "MAR6";
                try
                {
                    landetroSubKey = Registry.LocalMachine.OpenSubKey(
                        string.Format("SOFTWARE\\LANDETRO\\{0}\\Config",productCode ));
                    if(landetroSubKey == null)
                    {
                        //we got a x64 machine ?
                        landetroSubKey = Registry.LocalMachine.OpenSubKey(
                            string.Format("SOFTWARE\\Wow6432Node\\LANDETRO\\{0}\\Config",productCode ));
                    }
                    if(landetroSubKey != null)
                        culture = (string)landetroSubKey.GetValue("Language", string.Empty);
                }
                catch{}
                finally
                {
                    if(landetroSubKey != null)
                        landetroSubKey.Close();
                }
                culture = getCulture( culture );

                CGlobals.Trace("Reading Culture from Registry : ", culture);
            }

            // rm is created here if the Resource getter has not run yet. An empty culture gives the invariant
            // culture.
            if (rm == null)
                rm = new ResourceManager("MA2Export.AppResources", Assembly.GetExecutingAssembly());
            resource = rm.GetResourceSet(new CultureInfo(culture), true, false);
            
            Application.Run(new MA2Export.Forms.FrmMain(culture));
        }

        /// <summary>
        /// Quickly put culture string from locale to ISO Format.
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        private static string getCulture(string culture)
        {
            string sameCulture;
            switch (culture.ToLower())
            {
                case "en":
                case "english":
                    sameCulture = "en-US";
                    break;
                case "de":
                case "german":
                    sameCulture = "de-DE";
                    break;
                case "fr":
                case "french":
                    sameCulture = "fr-FR";
                    break;
                case "it":
                case "italian":
                    sameCulture = "it-IT";
                    break;
                case "es":
                case "spanish":
                    sameCulture = "es-ES";
                    break;
                case "ru":
                case "russian":
                    sameCulture = "ru-RU";
                    break;
                case "cs":
                    sameCulture = "cs-CZ";
                    break;
                case "nl":
                    sameCulture = "nl-NL";
                    break;
                case "ja":
                    sameCulture = "ja-JP";
                    break;
                case "ko":
                    sameCulture = "ko-KR";
                    break;
                case "he":
                    sameCulture = "he-IL";
                    break;
                case "ar":
                    sameCulture = "ar-AE";
                    break;
                case "zh-cht":
                case "zh-hant":
                    sameCulture = "zh-hk";
                    break;
                case "zh-chs":
                case "zh-hans":
                    sameCulture = "zh-cn";
                    break;
                default:
                    try
                    {
                        sameCulture = System.Globalization.CultureInfo.CreateSpecificCulture(culture).Name;
                    }
                    catch 
                    {
                        sameCulture = "";
                    }
                    break;
            }
            return sameCulture;
        }
    }
}
