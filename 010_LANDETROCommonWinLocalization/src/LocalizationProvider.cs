#region using directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Drawing;

#endregion

namespace LANDETRO.Common.Win.Localization
{
    public class LocalizationProvider : Component
    {
        /// <summary>
        /// This string is the category shown on every trace line from this class.
        /// </summary>
        private static string CATEGORY = "LocalizationProvider";
        private List<Form> forms; 
        
        #region private data members

        private IContainer components;
        private bool applyRightToLeftLayout;
        private bool applyText;
        private bool applySize;
        private bool applyLocation;
        private bool applyRightToLeft;
        private bool applyToolTip;
        private bool applyHelp;
        private bool preserveFormSize;
        private bool preserveFormLocation;
        
        #endregion

        #region Element's public properties

        [
        Browsable(true),
        DefaultValue(true),
        Category("Behavior"),
        Description("Indicates whether localized Text values are applied when changing the UI culture.")
        ]
        public bool ApplyText
        {
            get { return applyText; }
            set { applyText = value; }
        }

        [
        Browsable(true),
        DefaultValue(false),
        Category("Behavior"),
        Description("Indicates whether localized Size values are applied when changing the UI culture.")
        ]
        public bool ApplySize
        {
            get { return applySize; }
            set { applySize = value; }
        }

        [
        Browsable(true),
        DefaultValue(false),
        Category("Behavior"),
        Description("Indicates whether localized Location values are applied when changing the UI culture.")
        ]
        public bool ApplyLocation
        {
            get { return applyLocation; }
            set { applyLocation = value; }
        }

        [
        Browsable(true),
        DefaultValue(false),
        Category("Behavior"),
        Description("Indicates whether localized RightToLeft values are applied when changing the UI culture.")
        ]
        public bool ApplyRightToLeft
        {
            get { return applyRightToLeft; }
            set { applyRightToLeft = value; }
        }

        [
        Browsable(true),
        DefaultValue(false),
        Category("Behavior"),
        Description("Indicates whether localized RightToLeftLayout values are applied when changing the UI culture.")
        ]
        public bool ApplyRightToLeftLayout
        {
            get { return applyRightToLeftLayout; }
            set { applyRightToLeftLayout = value; }
        }

        [
        Browsable(true),
        DefaultValue(false),
        Category("Behavior"),
        Description("Indicates whether localized tooltips are applied when changing the UI culture.")
        ]
        public bool ApplyToolTip
        {
            get { return applyToolTip; }
            set { applyToolTip = value; }
        }

        [
        Browsable(true),
        DefaultValue(false),
        Category("Behavior"),
        Description("Indicates whether localized help contents are applied when changing the UI culture.")
        ]
        public bool ApplyHelp
        {
            get { return applyHelp; }
            set { applyHelp = value; }
        }

        [
        Browsable(true),
        DefaultValue(true),
        Category("Behavior"),
        Description("Indicates whether the Size values of forms are preserved when changing the UI culture.")
        ]
        public bool PreserveFormSize
        {
            get { return preserveFormSize; }
            set { preserveFormSize = value; }
        }
        [Browsable(true),
        Category("Behavior"),
        Description("Indicates whether the Location values of forms are preserved when changing the UI culture.")
        ,DefaultValue(true)]
        public bool PreserveFormLocation
        {
            get { return preserveFormLocation; }
            set { preserveFormLocation = value; }
        }

        #endregion

        #region public methods

        public LocalizationProvider()
        {
            InitializeComponent();
            InitLocalMembers();
        }

        /// <summary>
        /// The component joins the container before its own setup, so it is disposed along with the
        /// container's other components.
        /// </summary>
        public LocalizationProvider(IContainer container)
        {            
            container.Add(this);
            InitializeComponent();
            InitLocalMembers();
        }

        /// <summary>
        /// Add a form which have the localization process applied in case culture changed
        /// </summary>
        /// <param name="form">The form to be added</param>        
        public void AddForm(Form form)
        {
            if (form != null)
            {
                forms.Add(form);
                // The subscription drops the form from the list when it closes, so closed forms
                // are never re-localized.
                form.FormClosed += new FormClosedEventHandler(Form_FormClosed);
            }
        }

        /// <summary>
        /// Remove a form from the localization process
        /// </summary>
        /// <param name="form">The form to be removed</param>
        /// <returns>True in case the form was removed (actually inserted into local list), otherwise false</returns>
        public bool RemoveForm(Form form)
        {
            if (form == null)
            {
                return false;
            }

            // Unsubscribing with a new delegate works because delegates are compared by target and
            // method. Each call removes one subscription.
            form.FormClosed -= new FormClosedEventHandler(Form_FormClosed);
            return forms.Remove(form);
        }

        /// <summary>
        /// Changes the CurrentCulture and CurrentUICulture of the 
        /// application to the Culture associated with the current thread
        /// </summary>
        public void ApplyCulture()
        {
            ApplyCultureFromCultureInfo(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Changes the CurrentCulture and CurrentUICulture of the 
        /// application to the specified Culture
        /// </summary>
        /// <param name="cultureInfo">A CultureInfo object that indicates
        ///     the culture which will be used to retrieve resources from</param>
        public void ApplyCulture(CultureInfo cultureInfo)
        {
            ApplyCultureFromCultureInfo(cultureInfo);
        }

        /// <summary>
        /// The name may be a short code or an English language name, such as "de" or "german". Both
        /// map to "de-DE" before the CultureInfo is built. The CultureInfo constructor throws for
        /// names it doesn't recognize.
        /// </summary>
        public void ApplyCulture(string cultureName)
        {
            // Use the cultureName as cultureCode
            string cultureCode = ConvertToLocaleCode(cultureName);
            
            CultureInfo cultureInfo = new CultureInfo(cultureCode);            
            ApplyCultureFromCultureInfo(cultureInfo);                                   
        }

        /// <summary>
        /// The culture named on the command line comes first; without one (or when it can't be
        /// built) the product's registry Language value is used, and failing both the thread's
        /// current culture.
        /// </summary>
        public bool ApplyCulture(string productCode, string cultureName)
        {
            return ApplyCulture(productCode, cultureName, LocalizationOrder.CultureNameThenRegistry);
        }

        /// <summary>
        /// Returns true only when the registry value or the given name was applied. In every other
        /// case the thread's current culture is re-applied and the result is false. An unknown
        /// order value also falls through to that default.
        /// </summary>
        public bool ApplyCulture(string productCode, string cultureName, LocalizationOrder order)
        {
            string regCulture = string.Empty;
            RegistryKey regKey = null;
            // Open registry key and retrieve the registry setting
            try
            {
                // The native key is read first and the WOW6432Node key second, so the value is
                // found whether the product wrote it as a 32-bit or a 64-bit process.
                regKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\LANDETRO\{0}\Config", productCode));                
                if (regKey == null)
                    regKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\Wow6432Node\LANDETRO\{0}\Config", productCode));
                if (regKey != null)
                {
                    // The cast throws if "Language" is not a string. The catch below then leaves
                    // regCulture empty, and the registry step is skipped.
                    regCulture = (string)regKey.GetValue("Language");
                }
            }
            catch
            {
                //Ignore any exceptions related with registry manipulation
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }
            // Each try applies the culture immediately and returns. An invalid name makes the
            // CultureInfo constructor throw, which the catch turns into a trace line before the
            // next source is tried.
            switch (order)
            {
                case LocalizationOrder.RegistryThenCultureName:
                    try
                    {
                        // Load the registry settings in case it exists
                        if (regCulture != null && regCulture.CompareTo(string.Empty) != 0)
                        {
                            Trace.WriteLine("Loading culture as specified in registry settings", CATEGORY);
                            ApplyCulture(regCulture);
                            return true;
                        }
                    }
                    catch
                    {
                        Trace.WriteLine("Failed to load culture from registry settings", CATEGORY);
                    }
                    // Load the culture from its name only in case the culture name has been set
                    if (cultureName != null && cultureName.CompareTo(string.Empty) != 0)
                    {
                        // In case that we have issue with registry settings, try to load culture from the culture name
                        try
                        {
                            Trace.WriteLine("Loading culture as specified in culture name", CATEGORY);
                            ApplyCulture(cultureName);
                            return true;
                        }
                        catch
                        {
                            Trace.WriteLine("Failed to load culture from culture name", CATEGORY);
                        }
                    }
                    else
                        Trace.WriteLine("Skipping try by culture name as it is not specified.", CATEGORY);

                    break;
                case LocalizationOrder.CultureNameThenRegistry:
                    // Load the culture from its name first
                    if (cultureName == null || cultureName.CompareTo(string.Empty) == 0)                    
                        Trace.WriteLine("Skipping try by culture name as it is not specified.", CATEGORY);
                    else
                    {
                        try
                        {
                            Trace.WriteLine("Loading culture as specified in culture name", CATEGORY);
                            ApplyCulture(cultureName);
                            return true;
                        }
                        catch
                        {
                            Trace.WriteLine("Failed to load culture from culture name", CATEGORY);
                        }
                    }
                    // In this case try from registry key
                    try
                    {
                        // Load the registry settings in case it exists
                        if (regCulture != null && regCulture.CompareTo(string.Empty) != 0)
                        {
                            Trace.WriteLine("Loading culture as specified in registry settings", CATEGORY);
                            ApplyCulture(regCulture);
                            return true;
                        }
                    }
                    catch
                    {
                        Trace.WriteLine("Failed to load culture from registry settings", CATEGORY);         
                    }
                    break;
                case LocalizationOrder.SkipCultureName:
                    Trace.WriteLine("Skipping load by culture name.", CATEGORY);                    
                    // Load the registry settings in case it exists
                    try
                    {
                        if (regCulture != null && regCulture.CompareTo(string.Empty) != 0)
                        {
                            Trace.WriteLine("Loading culture as specified in registry settings", CATEGORY);
                            ApplyCulture(regCulture);
                            return true;
                        }
                    }
                    catch
                    {
                        Trace.WriteLine("Failed to load culture from registry settings", CATEGORY);                    
                    }
                    break;
            }

            // None culture setting worked, just use the application culture
            Trace.WriteLine("Loading default culture", CATEGORY);
            ApplyCulture();
            return false;            
        }


        /// <summary>
        /// Scan the resource directory to search for available resource. It's assumed
        /// that the resource is stored in a set of directories in which the name represents
        /// the localeID, example "en-US", "de-DE", others. Then, the actual resource binary
        /// dlls will be stored in each sub directory in which the same name of the dll is preserved
        /// along for each localeID directory
        /// </summary>
        /// <param name="path">The root path in which the resource files are located</param>
        /// <returns>List with all the CultureInfo objects identifying the different cultures supported
        /// by the product</returns>
        public static List<CultureInfo> GetAvailableResource(string path)
        {
            List<CultureInfo> installedCultures = new List<CultureInfo>();
            if (string.IsNullOrEmpty(path))
            {
                path = ".";
            }

            if (Directory.Exists(path))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                foreach (DirectoryInfo di in directoryInfo.GetDirectories())
                {
                    try
                    {
                        installedCultures.Add(CultureInfo.GetCultureInfo(di.Name));
                    }
                    catch (Exception ex)
                    {
                        // Just ignore if one of the directories is not a valid culture name.
                        Trace.WriteLine("error: " + ex.Message, CATEGORY);
                    }
                }
            }
            return installedCultures;
        }

        /// <summary>
        /// Returns null instead of throwing when the name can't be turned into a culture. Other
        /// exception types are not caught. A null name throws from the conversion.
        /// </summary>
        public static CultureInfo IsValidCultureName(string cultureName)
        {
            try
            {
                // Enhance the localeID to be consistent with the cultureLocale including the US
                CultureInfo newCultureInfo = new CultureInfo(ConvertToLocaleCode(cultureName));

                return newCultureInfo;

            }
            catch (ArgumentException aex)
            {
                Trace.WriteLine("error: IsValidCulture: " + aex.Message, CATEGORY);
                return null;
            }
        }

        /// <summary>
        /// Returns null when the culture has no matching folder. The name is first mapped the same
        /// way as in ApplyCulture, so "german" matches a "de-DE" folder. The comparison ignores
        /// case.
        /// </summary>
        public static CultureInfo IsSupportedCultureName(string cultureName, string path)
        {
            List<CultureInfo> cultureList = GetAvailableResource(path);
            string localeId = ConvertToLocaleCode(cultureName);
            foreach (CultureInfo ci in cultureList)
            {
                if (string.Compare(ci.Name, localeId, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return ci;
            }

            return null;
        }

        /// <summary>
        /// Helper method to retrieve from the current registry settings about localization
        /// the URL language directory for the template update
        /// </summary>
        /// <param name="productCode">The string code associated to the product</param>
        /// <returns>The URL language path for the template update</returns>
        public static string GetLocalizedTemplateName(string productCode)
        {
            string regCulture = string.Empty;
            RegistryKey regKey = null;
            try
            {
                // Open registry key and retrieve the registry setting
                regKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\LANDETRO\{0}\Config", productCode));
                if (regKey == null)
                    regKey = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\Wow6432Node\LANDETRO\{0}\Config", productCode));
                if (regKey != null)
                {
                    regCulture = (string)regKey.GetValue("Language");
                }
            }
            catch
            {
                //Ignore any exceptions related with registry manipulation
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }
            string localeId = string.Empty;
            if (!string.IsNullOrEmpty(regCulture))
            {
                localeId = ConvertToLocaleCode(regCulture);
            }
            string productSubPath = string.Empty;
            // Product codes that match neither prefix leave the product segment empty.
            if (productCode.ToLower().StartsWith("mar"))
                productSubPath = "mailarchiver";
            else if (productCode.ToLower().StartsWith("msec"))
                productSubPath = "contentsecurity";
            string urlTemplate;
            if (string.IsNullOrEmpty(localeId) || localeId.ToLower().StartsWith("en"))
                urlTemplate = string.Format(@"http://templates.product.example/{0}", productSubPath);
            else                               
                urlTemplate = string.Format(@"http://templates.product.example/{0}/{1}", productSubPath, localeId);

            return urlTemplate;
        }

        #endregion

        #region private methods

        /// <summary>
        /// These defaults must match the DefaultValue attributes on the properties, or the designer
        /// will write or omit the wrong values.
        /// </summary>
        private void InitLocalMembers()
        {
            forms = new List<Form>(1);
            applyText = true;
            applySize = false;
            applyLocation = false;
            applyRightToLeft = false;
            applyRightToLeftLayout = false;
            applyToolTip = false;
            applyHelp = false;
            preserveFormSize = true;
            preserveFormLocation = true;
        }

        /// <summary>
        /// A closed form unregisters itself through the same path as an explicit removal.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = sender as Form;
            if (form != null)
            {
                RemoveForm(form);
            }
        }

        /// <summary>
        /// Convert from a language name into a locale ID to be
        /// used when changing the culture for localization support
        /// By using the System.Globalization.Culture does not support
        /// the simple language name, only the
        /// language name region/locale like German (Germany, Standard)
        /// (CultureInfo.CreateSpecificCulture)
        /// so the method will store separately the language name to Locale ID
        /// conversion
        /// </summary>
        private static string ConvertToLocaleCode(string languageCode)
        {
            switch (languageCode.ToLower())
            {                        
                case "en":
                case "english":
                    return "en-US";
                case "de":
                case "german":
                    return "de-DE";
                case "fr":
                case "french":
                    return "fr-FR";
                case "it":
                case "italian":
                    return "it-IT";
                case "es":
                case "spanish":
                    return "es-ES";
                case "ru":
                case "russian":
                    return "ru-RU";
                case "cs":
                    return "cs-CZ";
                case "nl":
                    return "nl-NL";
                case "ja":
                    return "ja-JP";
                case "ko":
                    return "ko-KR";
                case "he":
                    return "he-IL";
                case "ar":
                    return "ar-SA";
                case "zh-cht":
                case "zh-hant":
                    return "zh-hk";                    
                case "zh-chs":
                case "zh-hans":
                    return "zh-cn";
                case "pl":
                case "polish":
                    return "pl-PL";
                default:
                    // CreateSpecificCulture turns a neutral name into a region-specific one. For
                    // example, "pt" becomes a name of the form "pt-XX", so the result can differ
                    // from what was passed in.
                    try
                    {
                        return CultureInfo.CreateSpecificCulture(languageCode).Name;
                    }
                    catch
                    {
                        // Skip this exception as maybe it's received a locale code already
                    }
                break;
            }
            // the same code has been passed, let's then use this as Locale ID directly
            return languageCode;
        }

        /// <summary>
        /// Sets the designers Initialize Component in its own method.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Apply the culture specified to a form in case it has been localized
        /// </summary>
        /// <param name="form">The form that return the list of resources</param>
        private void ApplyCultureToForm(Form form)
        {
            // Get all the resources for the form
            // Set any embedded references for this form              
            ComponentResourceManager resources = new ComponentResourceManager(form.GetType());

            // Add all (instance) members of the type to a ChangeInfo array.
            // Include private members since they may be encapsulated in parent GroupBoxes
            // or Panels without their own visibility. Do not include inherited members.
            FieldInfo[] fieldInfos = form.GetType().GetFields(
                BindingFlags.NonPublic |
                BindingFlags.Instance |
                BindingFlags.DeclaredOnly);

            // The capacity is one more than the field count to make room for the form's "$this"
            // entry.
            List<ChangeInfo> changeInfos = new List<ChangeInfo>(fieldInfos.Length + 1);

            // Add the current form (should come first)
            changeInfos.Add(new ChangeInfo("$this",
                form,
                form.GetType()));
            // Add other fields next; a field that holds no object yet has nothing to localize
            for (int i = 0; i < fieldInfos.Length; i++)
            {
                if (fieldInfos[i].GetValue(form) == null)
                    continue;
                changeInfos.Add(
                    new ChangeInfo(
                        fieldInfos[i].Name,
                        fieldInfos[i].GetValue(form),
                        fieldInfos[i].FieldType));
            }           

            // Trim the collection to conserve memory.
            changeInfos.TrimExcess();

            // Suspend layout of all child controls.
            for (int i = 0; i < changeInfos.Count; ++i)
            {
                // Only controls can do layout.
                if (changeInfos[i].Type.IsSubclassOf(typeof(Control)))
                {
                    changeInfos[i].Type.InvokeMember(
                    "SuspendLayout",
                    BindingFlags.InvokeMethod,
                    null,
                    changeInfos[i].Value,
                    null);
                }
            }

            // Instantiate members through reflection.            
            string resourceString;
            object resourceObject;
            Control ctl = null;
            HelpProvider helpProvider = null;
            ToolTip toolTip = null;
            for (int i = 0; i < changeInfos.Count; ++i)
            {
                // Do Text first since other things may be dependent on it.
                if (applyText && 
                    changeInfos[i].Type.GetProperty("Text", typeof(string)) != null 
                    && changeInfos[i].Type.GetProperty("Text", typeof(string)).CanWrite)
                {
                    resourceString = resources.GetString(changeInfos[i].Name + ".Text");

                    // If this resource string exists.
                    if (resourceString != null && resourceString != string.Empty)
                    {
                        changeInfos[i].Type.InvokeMember
                        (
                        "Text",
                        BindingFlags.SetProperty,
                        null,
                        changeInfos[i].Value,
                        new object[1] { resourceString }
                        );
                    }
                }

                // Apply localization information about the size 
                // whether it's a form, control or any other type of control

                if (applySize)
                { 
                    // Check in case this is the application main form
                    // in that case, check whether the setting for its size should
                    // be just preserved
                    if ((!preserveFormSize || i != 0))
                    {
                        // Set the size in case the object contained has type size                        
                        if (changeInfos[i].Type.GetProperty("Size", typeof(Size)) != null
                            && changeInfos[i].Type.GetProperty("Size", typeof(Size)).CanWrite)
                        {
                            resourceObject = resources.GetObject(changeInfos[i].Name + ".Size");

                            // The exact-type check skips resources that hold anything other than a
                            // Size, so a bad entry can't cause a cast failure.
                            if ((resourceObject != null) && (resourceObject.GetType() == typeof(Size)))
                            {
                                // Attempt to apply resource by checking whether the control
                                // can be anchored 

                                if (changeInfos[i].Type.IsSubclassOf(typeof(Control)))
                                {
                                    ctl = ((Control)changeInfos[i].Value);
                                    // A control anchored both left and right is stretched by its
                                    // parent. Its current width is kept, and only the localized
                                    // height is used, so the designer's width doesn't undo the
                                    // stretch. For example, a control 300 wide with a resource of
                                    // 200x25 becomes 300x25.
                                    if ((ctl.Anchor & (AnchorStyles.Left | AnchorStyles.Right)) == (AnchorStyles.Left | AnchorStyles.Right))
                                    { 
                                        // Control is anchored in X-axis, so set only height value
                                        resourceObject = new Size(ctl.Width, ((Size)resourceObject).Height);
                                    }
                                    
                                    // Both vertical anchors mean the parent governs the height.
                                    // The current height is kept, and only the localized width is
                                    // taken.
                                    if ((ctl.Anchor & (AnchorStyles.Top | AnchorStyles.Bottom)) == (AnchorStyles.Top | AnchorStyles.Bottom))
                                    {
                                        // Control is anchored in Y-axis, so set only width value
                                        resourceObject = new Size(((Size)resourceObject).Width, ctl.Height);
                                    }
                                    
                                    ctl.Size = (Size)resourceObject;
                                }
                                else
                                { // other elements                            
                                    changeInfos[i].Type.InvokeMember
                                    (
                                    "Size",
                                    BindingFlags.SetProperty,
                                    null,
                                    changeInfos[i].Value,
                                    new object[1] { resourceObject }
                                    );
                                }
                            }
                        }

                        // Set the Client Size in case the object contained has type size                                                
                        if (changeInfos[i].Type.GetProperty("ClientSize", typeof(Size)) != null
                            && changeInfos[i].Type.GetProperty("ClientSize", typeof(Size)).CanWrite)
                        {
                            resourceObject = resources.GetObject(changeInfos[i].Name + ".ClientSize");

                            if ((resourceObject != null) && (resourceObject.GetType() == typeof(Size)))
                            {
                                // Attempt to apply resource by checking whether the control
                                // can be anchored 

                                if (changeInfos[i].Type.IsSubclassOf(typeof(Control)))
                                {
                                    ctl = ((Control)changeInfos[i].Value);
                                    if ((ctl.Anchor & (AnchorStyles.Left | AnchorStyles.Right)) == (AnchorStyles.Left | AnchorStyles.Right))
                                    { 
                                        // Control is anchored in X-axis, so set only height value
                                        resourceObject = new Size(ctl.ClientSize.Width, ((Size)resourceObject).Height);
                                    }
                                    
                                    if ((ctl.Anchor & (AnchorStyles.Top | AnchorStyles.Bottom)) == (AnchorStyles.Top | AnchorStyles.Bottom))
                                    {
                                        // Control is anchored in Y-axis, so set only width value
                                        resourceObject = new Size(((Size)resourceObject).Width, ctl.ClientSize.Height);
                                    }
                                    
                                    ctl.ClientSize = (Size)resourceObject;
                                }
                                else
                                { // other elements                            
                                    changeInfos[i].Type.InvokeMember
                                    (
                                    "ClientSize",
                                    BindingFlags.SetProperty,
                                    null,
                                    changeInfos[i].Value,
                                    new object[1] { resourceObject }
                                    );
                                }
                            }
                        }
                    }
                }

                // Index 0 is the form, as in the size step. With PreserveFormLocation set, the
                // form keeps where the user placed it while its children still take localized
                // positions.
                if (applyLocation && (!preserveFormLocation || i != 0))
                {
                    // Apply localization information about the position
                    // Set the object location in case the object contained has type location
                    if (changeInfos[i].Type.GetProperty("Location", typeof(Point)) != null
                        && changeInfos[i].Type.GetProperty("Location", typeof(Point)).CanWrite)
                    {
                        resourceObject = resources.GetObject(changeInfos[i].Name + ".Location");

                        if ((resourceObject != null) && (resourceObject.GetType() == typeof(Point)))
                        {
                            // Attempt to apply resource by checking whether the control
                            // can be anchored

                            if (changeInfos[i].Type.IsSubclassOf(typeof(Control)))
                            {
                                ctl = ((Control)changeInfos[i].Value);
                                // Only a right-only anchor counts here, since a left-and-right
                                // anchor is a stretch, not a move. A control tied to the right
                                // edge keeps its current X, so the resource doesn't push it away
                                // from that edge.
                                if ((ctl.Anchor & (AnchorStyles.Left | AnchorStyles.Right)) == AnchorStyles.Right)
                                { 
                                    // Control is anchored to the right only, so set only the Y value
                                    resourceObject = new Point(ctl.Left, ((Point)resourceObject).Y);

                                }
                                // A control anchored to the bottom only keeps its current Y. A
                                // top-and-bottom anchor doesn't match this test.
                                if ((ctl.Anchor & (AnchorStyles.Top | AnchorStyles.Bottom)) == AnchorStyles.Bottom)
                                {
                                    // Control is anchored to the bottom only, so set only the X value
                                    resourceObject = new Point(((Point)resourceObject).X, ctl.Top);
                                }

                                ctl.Location = (Point)resourceObject;
                            }
                            else
                            { // other elements                            
                                changeInfos[i].Type.InvokeMember
                                (
                                "Location",
                                BindingFlags.SetProperty,
                                null,
                                changeInfos[i].Value,
                                new object[1] { resourceObject }
                                );
                            }
                        }
                    }
                }
                // Apply resource to the object contained if it supports RightToLeft
                if (applyRightToLeft && changeInfos[i].Type.GetProperty("RightToLeft", typeof(RightToLeft)) != null
                    && changeInfos[i].Type.GetProperty("RightToLeft", typeof(RightToLeft)).CanWrite)
                {
                    resourceObject = resources.GetObject(changeInfos[i].Name + ".RightToLeft");

                    // If this resource object exists and is a probably valid RightToLeft enumeration.
                    if (resourceObject != null && resourceObject.GetType() == typeof(RightToLeft))
                    {
                        changeInfos[i].Type.InvokeMember
                        (
                        "RightToLeft",
                        BindingFlags.SetProperty,
                        null,
                        changeInfos[i].Value,
                        new object[1] { resourceObject }
                        );
                    }
                }
                // Apply resource to the object contained if it supports RightToLeftLayout
                if (applyRightToLeftLayout && changeInfos[i].Type.GetProperty("RightToLeftLayout", typeof(bool)) != null
                    && changeInfos[i].Type.GetProperty("RightToLeftLayout", typeof(bool)).CanWrite)
                {
                    resourceObject = resources.GetObject(changeInfos[i].Name + ".RightToLeftLayout");

                    // If this resource object exists and is a valid boolean value.
                    if (resourceObject != null && resourceObject.GetType() == typeof(bool))
                    {
                        changeInfos[i].Type.InvokeMember
                        (
                        "RightToLeftLayout",
                        BindingFlags.SetProperty,
                        null,
                        changeInfos[i].Value,
                        new object[1] { resourceObject }
                        );
                    }
                }

                // Apply tooltip
                if (applyToolTip)
                {
                    // Restore the ToolTip control.
                    if (changeInfos[i].Type == typeof(ToolTip))
                    {
                        // The tooltip is kept in a local so that controls met later in the loop
                        // get their ".ToolTip" strings. Controls met before the ToolTip field get
                        // none, so their order in the field list matters.
                        toolTip = (ToolTip)changeInfos[i].Value;
                        resources.ApplyResources(toolTip, changeInfos[i].Name);
                        // We can remove this item so that we don't apply a
                        // non-default ToolTip to other controls further below.
                        changeInfos.Remove(changeInfos[i]);
                        // Stepping the index back after the removal makes the next pass look at
                        // the item that moved into this slot. Without it, the field right after
                        // the ToolTip would be skipped.
                        i--;
                        continue;
                    }

                    // Apply ToolTip Text.
                    if (changeInfos[i].Type.GetProperty("ToolTipText", typeof(string)) != null
                        && changeInfos[i].Type.GetProperty("ToolTipText", typeof(string)).CanWrite)
                    {
                        resourceString = resources.GetString(changeInfos[i].Name + ".ToolTipText");

                        // If this resource string exists.
                        if (resourceString != null)
                        {
                            changeInfos[i].Type.InvokeMember
                            (
                            "ToolTipText",
                            BindingFlags.SetProperty,
                            null,
                            changeInfos[i].Value,
                            new object[1] { resourceString }
                            );
                        }
                    }

                    // Set the ToolTip for the controls.
                    if (toolTip != null &&
                        changeInfos[i].Type.IsSubclassOf(typeof(Control)))
                    {
                        resourceString = resources.GetString(changeInfos[i].Name + ".ToolTip");

                        if (resourceString != null)
                            toolTip.SetToolTip(
                                (Control)changeInfos[i].Value,
                                resourceString);
                    }
                }

                // Apply HelpProvider
                if (applyHelp)
                {
                    // Restore the HelpProvider control.
                    if (changeInfos[i].Type == typeof(HelpProvider))
                    {
                        // Like the tooltip, the help provider only reaches controls that come
                        // after it in the field list. Controls met earlier keep their old help
                        // keyword, navigator, string and ShowHelp.
                        helpProvider = (HelpProvider)changeInfos[i].Value;
                        resources.ApplyResources(helpProvider, changeInfos[i].Name);
                        // We can remove this item so that we don't apply a
                        // non-default HelpProvider to other controls further below.
                        changeInfos.Remove(changeInfos[i]);
                        // Same index step-back as for the ToolTip. Without it, the entry that
                        // follows the HelpProvider would miss every localization step.
                        i--;
                        continue;
                    }

                    if (helpProvider != null && changeInfos[i].Type.IsSubclassOf(typeof(Control)))
                    {
                        resourceString = resources.GetString(changeInfos[i].Name + ".HelpKeyword");

                        // Set the HelpKeyword for the controls
                        if (resourceString != null)
                            helpProvider.SetHelpKeyword(
                                (Control)changeInfos[i].Value,
                                resourceString);

                        resourceObject = resources.GetObject(changeInfos[i].Name + ".HelpNavigator");

                        // Set the HelpNavigator for the controls
                        if (resourceObject != null && resourceObject.GetType() == typeof(HelpNavigator))
                            helpProvider.SetHelpNavigator(
                                (Control)changeInfos[i].Value,
                                (HelpNavigator)resourceObject);

                        resourceString = resources.GetString(changeInfos[i].Name + ".HelpString");

                        // Set the HelpString for the controls
                        if (resourceString != null)
                            helpProvider.SetHelpString(
                                (Control)changeInfos[i].Value,
                                resourceString);

                        resourceObject = resources.GetObject(changeInfos[i].Name + ".ShowHelp");

                        // Set the ShowHelp for the controls
                        if (resourceObject != null && resourceObject.GetType() == typeof(bool))
                            helpProvider.SetShowHelp(
                                (Control)changeInfos[i].Value,
                                (bool)resourceObject);

                    }

                }

            }

            // Resume layout in reverse order in which the controls were suspended.
            for (int i = changeInfos.Count - 1; i >= 0; --i)
            {
                // Only controls can do layout.
                if (changeInfos[i].Type.IsSubclassOf(typeof(Control)))
                {
                    changeInfos[i].Type.InvokeMember("ResumeLayout",
                        BindingFlags.InvokeMethod,
                        null,
                        changeInfos[i].Value,
                        new object[1] { true });
                }
            }                        
        }

        /// <summary>
        /// The UI culture is set first. ComponentResourceManager looks up resources by the current
        /// UI culture, so it must already be in place before the forms are visited.
        /// </summary>
        private void ApplyCultureFromCultureInfo(CultureInfo cultureInfo)
        {         
            // Associate the actual thread with the culture info object
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            // Set the current culture for datatype values to have the same ones as the UICulture.
            try
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }
            catch (NotSupportedException)
            {
                // ignore CurrentCulture if it isn't supported
            }
            // Now apply the culture to all the registered forms for this product
            for (int i = 0; i < forms.Count; i++)
            {
                try
                {
                    // Apply culture to this form
                    ApplyCultureToForm(forms[i]);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("error: Failed to apply culture to form [{0}] - {1}", forms[i].Name, e.Message),  CATEGORY);
                }
            }      
            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The loop runs backwards because RemoveForm shrinks the list. It also detaches
                // the close handlers, so no event from a registered form still reaches this
                // disposed component.
                for (int i = forms.Count - 1; i >= 0; i--)
                {
                    RemoveForm(forms[i]);
                }
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// The numeric values are explicit, so stored or serialized settings keep their meaning if the
    /// members are reordered.
    /// </summary>
    public enum LocalizationOrder : int
    {
		/// <summary>
		/// The system will use the CultureName first and default to the registry in case the CultureName option fails
		/// NOTE: the expected CultureName is a valid locale Id
		/// </summary>
		CultureNameThenRegistry = 0,
		/// <summary>
		/// The system will look default first into the registry and just in case no location is found will try
		/// to use the CultureName.
		/// NOTE: the expected CultureName is a valid locale Id
		/// </summary>
		RegistryThenCultureName = 1,		
		/// <summary>
		/// The resource localizer will not try to load any defined value for CultureName, and it will
		/// only use the data inside the configuration registry for the product (if found)
		/// </summary>
		SkipCultureName = 2
	}

}
