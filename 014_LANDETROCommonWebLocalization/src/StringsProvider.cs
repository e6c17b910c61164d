/*
 * Localizes ASP.NET page controls from embedded .NET resources. At design time the provider adds
 * IsLocalized and CustomStringID properties to other controls and records each choice as a
 * StringsProviderSetting in Settings, which persists as inner markup and round-trips through view
 * state. At run time OnPreRender hooks the page's PreRenderComplete event. The handler finds each
 * recorded control and builds a resource key from GetBaseFile plus the stored ID, or takes the
 * custom key. It reads the string through a ResourceManager created on first use and writes it
 * into the first of Text, Title, Value, Alt or ToolTip that the control has. The GetString
 * overloads use the same ResourceManager for lookups from code, and BeginInit must run before any
 * lookup because every path that creates the ResourceManager reads m_assembly.
 */
namespace LANDETRO.Common.Web.Localization
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Resources;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.Design;
    using System.Windows.Forms;
    using System.Text;

    /// <summary>
    /// The two ProvideProperty attributes pair with the Get/Set method pairs below, which the
    /// designer shows on every control that CanExtend accepts.
    /// </summary>
    [ProvideProperty("IsLocalized", typeof(System.Web.UI.Control))]
    [ProvideProperty("CustomStringID", typeof(System.Web.UI.Control))]
    [DefaultProperty("Settings")]
    [PersistChildren(false)]
    [ParseChildren(true, "Settings")]
    [Designer(typeof(StringsProviderDesigner))]
    public class StringsProvider : System.Web.UI.Control, IExtenderProvider, ISupportInitialize
    {
        #region Properties / Members
        /// <summary>
        /// Placeholder prefix of the default Source; while Source still equals this prefix plus
        /// ResourceFileName, the first lookup swaps it for the resource assembly's file name plus
        /// ResourceFileName.
        /// </summary>
        private const string strDefSource = "[APPNAME].";
        /// <summary>
        /// Last segment of the resource base name; with an assembly file named Shop.Web.dll and
        /// this default, the derived Source becomes Shop.Web.strings.
        /// </summary>
        private string strResourceFile = "strings";
        /// <summary>
        /// Trace category for every message this class writes.
        /// </summary>
        private const string strCat = "Web Localization";
        private StringsProviderSettingCollection settings = null;

        /// <summary>
        /// Created on the first lookup and then reused, so later changes to Source or
        /// ResourceFileName no longer affect lookups; IgnoreCase is turned on so keys built from
        /// paths and control IDs match regardless of case.
        /// </summary>
        protected ResourceManager LocRM;

        /// <summary>
        /// Null means Source reports the placeholder default.
        /// </summary>
        private string m_source = null;
        /// <summary>
        /// Assembly whose embedded resources are read; assigned only in BeginInit.
        /// </summary>
        private Assembly m_assembly;


        #endregion

        #region Constructors
        public StringsProvider() : base()
        {
        }
        #endregion

        #region IExtenderProvider interface
        /// <summary>
        /// Refuses pages, form elements and other StringsProvider instances, so the localization
        /// properties appear only on ordinary controls; targets that are not controls fall through
        /// to false.
        /// </summary>
        public bool CanExtend(object target)
        {
            if (target is Page)
                return false;
            if (target is System.Web.UI.HtmlControls.HtmlForm)
                return false;
            if ((target is System.Web.UI.Control) && !(target is StringsProvider))
                return true;
            return false;
        }
        #endregion

        #region Extender controls
        [Category("Localization")]
        [DefaultValue(false)]
        public bool GetIsLocalized(System.Web.UI.Control control)
        {
            foreach (StringsProviderSetting setting in this.Settings)
            {
                if (control.UniqueID == setting.ControlID)
                    return true;
            }
            foreach (StringsProviderSetting setting in this.Settings)
            {
                string ncString = this.BuildNCString(control);
                if (ncString == setting.ControlID2)
                    return true;
            }
            return false;
        }

        [Category("Localization")]
        public void SetIsLocalized(System.Web.UI.Control control, bool setLocalized)
        {
            StringsProviderSetting setting = null;
            foreach (StringsProviderSetting set in this.Settings)
            {
                if (set.ControlID == control.UniqueID)
                {
                    setting = set;
                    break;
                }
            }

            if (setting == null)
            {
                foreach (StringsProviderSetting set in this.Settings)
                {
                    if (set.ControlID2 == control.ClientID)
                    {
                        setting = set;
                        break;
                    }
                }
            }

            if (setting == null)
            {
                if (!setLocalized)
                {
                    return;
                }
                setting = new StringsProviderSetting();
                setting.ControlID = control.UniqueID;
                setting.ControlID2 = this.BuildNCString(control);
                this.Settings.Add(setting);
            }
            else
            {
                if (!setLocalized)
                {
                    this.Settings.Remove(setting);
                }
            }
            this.notifyDesignerOfChange();
        }

        /// <summary>
        /// Builds a colon-separated path from the control's ID up through its naming containers,
        /// stopping below the Page. A container whose type name contains Microsoft.VisualStudio
        /// adds the segment *, which Page_PreRenderComplete reads as "start at this provider's
        /// naming container". Other containers with an ID add their ToString() value, and
        /// containers without an ID add nothing. Example: lblTitle inside such a container yields
        /// *:lblTitle.
        /// </summary>
        private string BuildNCString(System.Web.UI.Control control)
        {
            StringBuilder ncString = new StringBuilder();
            ncString.Insert(0, control.ID);
            while (control.NamingContainer != null && !(control.NamingContainer is Page))
            {
                control = control.NamingContainer;
                if (control.GetType().ToString().Contains("Microsoft.VisualStudio"))
                {
                    ncString.Insert(0, "*:");
                }
                else if (!string.IsNullOrEmpty(control.ID))
                {
                    // For a control type that does not override ToString, this is its full type
                    // name, not its ID.
                    ncString.Insert(0, control.ToString() + ":");
                }
            }
            return ncString.ToString();
        }

        [Category("Localization"), DefaultValue("")]
        public string GetCustomStringID(System.Web.UI.Control control)
        {
            foreach (StringsProviderSetting setting in this.Settings)
            {
                if (control.UniqueID == setting.ControlID)
                    return setting.CustomStringID;
            }
            return string.Empty;
        }

        [Category("Localization")]
        public void SetCustomStringID(System.Web.UI.Control control, string newValue)
        {
            StringsProviderSetting setting = null;
            foreach (StringsProviderSetting set in this.Settings)
            {
                if (set.ControlID == control.UniqueID)
                {
                    setting = set;
                    break;
                }
            }

            if (setting == null)
            {
                setting = new StringsProviderSetting();
                setting.ControlID = control.UniqueID;
                setting.CustomStringID = newValue;
                this.Settings.Add(setting);
            }
            else
            {
                setting.CustomStringID = newValue;
            }
            this.notifyDesignerOfChange();
        }
        #endregion

        #region Properties
        [Description("Localization strings base"), DefaultValue(strDefSource)]
        public string Source
        {
            get
            {
                if (this.m_source == null)
                    return (strDefSource + strResourceFile);
                else
                    return this.m_source;
            }
            set
            {
                if (value == string.Empty)
                {
                    this.m_source = strDefSource + strResourceFile;
                }
                else
                {
                    this.m_source = value;
                }
            }
        }

        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public StringsProviderSettingCollection Settings
        {
            get
            {
                if (this.settings == null)
                {
                    this.settings = new StringsProviderSettingCollection();
                    if (base.IsTrackingViewState)
                    {
                        ((IStateManager)this.settings).TrackViewState();
                    }
                }
                return this.settings;
            }
        }

        [Browsable(false)]
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }

        [NotifyParentProperty(true)]
        public string ResourceFileName
        {
            get
            {
                return strResourceFile;
            }
            set
            {
               strResourceFile = value;
            }
        }

        #endregion

        #region Events
       
        #endregion

        /// <summary>
        /// Defers the work to PreRenderComplete, which the page raises after every control's
        /// PreRender, so controls that set their children or text during their own PreRender are
        /// finished before strings are applied.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.PreRenderComplete += new EventHandler(this.Page_PreRenderComplete);
        }

        /// <summary>
        /// Settings whose controls cannot be found are traced and skipped; strings that are missing
        /// are traced and applied as empty text.
        /// </summary>
        private void Page_PreRenderComplete(object sender, EventArgs e)
        {
            if (this.settings == null || this.settings.Count == 0)
                return;

            string[] item;
            System.Web.UI.Control chosenKid, chosenControl;
            string baseFile, stringID, localizedString, stringID2;
            System.Collections.ArrayList controls;
            System.Reflection.PropertyInfo textField, titleField, valueField, altField, tooltipField;

            foreach (StringsProviderSetting set in this.Settings)
            {

                controls = new System.Collections.ArrayList();
                // For a multi-part ID, the first part is looked up from this provider's naming
                // container and the last part is searched recursively beneath it; if nothing turns
                // up, the search repeats from the naming container itself. Middle parts are not
                // used.
                item = set.ControlID.Split(':');

                if (item.Length > 1)
                {
                    chosenKid = this.NamingContainer.FindControl(item[0]);
                    this.FindChildControl(chosenKid, item[item.Length - 1], ref controls);

                    if (controls.Count == 0)
                    {
                        chosenKid = this.NamingContainer;
                        this.FindChildControl(chosenKid, item[item.Length - 1], ref controls);
                    }
                }
                else 
                {
                    // A single-part ID goes through FindControl in this provider's naming
                    // container, which does not descend into nested naming containers.
                    chosenControl = this.NamingContainer.FindControl(set.ControlID);
                    if (chosenControl != null)
                        controls.Add(chosenControl);
                }
                
                if (controls.Count == 0)
                {
                    // Falls back to the BuildNCString path, where a leading * starts at the naming
                    // container; Split always returns at least one element, so this branch runs
                    // whenever the first search failed.
                    item = set.ControlID2.Split(':');
                    if (item.Length >= 1)
                    {
                        if (item[0] != "*")
                            chosenKid = this.NamingContainer.FindControl(item[0]);
                        else
                            chosenKid = this.NamingContainer;
                        
                        this.FindChildControl(chosenKid, item[item.Length - 1], ref controls);

                        if (controls.Count == 0)
                        {
                            chosenKid = this.NamingContainer;
                            this.FindChildControl(chosenKid, item[item.Length - 1], ref controls);
                        }
                    }
                }

                if (controls.Count > 0)
                {
                    baseFile = this.GetBaseFile();

                    // With base /admin/orders_aspx and ControlID btnSave, the key is
                    // /admin/orders_aspx.btnSave.
                    stringID = baseFile + "." + set.ControlID;

                    // Reads m_assembly, so BeginInit must already have run.
                    if (this.Source == strDefSource + strResourceFile)
                    {
                        this.Source = Path.GetFileNameWithoutExtension(m_assembly.Location) + "." + strResourceFile;
                    }
                        
                    // A non-empty custom key replaces the whole computed key, base file included.
                    if (set.CustomStringID != string.Empty)
                    {
                        stringID = set.CustomStringID;  
                    }

                    if (this.LocRM == null)
                    {
                        this.LocRM = new ResourceManager(this.Source, this.m_assembly);
                        this.LocRM.IgnoreCase = true;
                    }
                    // Uses the current UI culture; when this key is missing, the base file plus
                    // ControlID2 is tried before giving up.
                    localizedString = this.LocRM.GetString(stringID);
                    if (localizedString == null)
                    {
                        stringID2 = baseFile + "." + set.ControlID2;
                        localizedString = this.LocRM.GetString(stringID2);

                        if (localizedString == null)
                        {
                            Trace.WriteLine("Error: String not found for control: " + stringID + ", Source=" + this.Source, StringsProvider.strCat);
                            // The empty string is still assigned below, so the control's markup
                            // text is cleared rather than kept.
                            localizedString = "";
                        }
                    }

                    // Only the first of Text, Title, Value, Alt and ToolTip that the type exposes
                    // is set, so a control with both Text and ToolTip gets only Text.
                    foreach (System.Web.UI.Control thisControl in controls)
                    {
                        textField = thisControl.GetType().GetProperty("Text");
                        titleField = thisControl.GetType().GetProperty("Title");
                        valueField =  thisControl.GetType().GetProperty("Value");
                        altField =  thisControl.GetType().GetProperty("Alt");
                        tooltipField =  thisControl.GetType().GetProperty("ToolTip");
                        if (textField != null)
                        {
                            textField.SetValue(thisControl, localizedString, null);
                        }
                        else if (titleField != null)
                        {
                            titleField.SetValue(thisControl, localizedString, null);
                        }
                        else if (valueField != null)
                        {
                            valueField.SetValue(thisControl, localizedString, null);
                        }
                        else if (altField != null)
                        {
                            altField.SetValue(thisControl, localizedString, null);
                        }
                        else if (tooltipField != null)
                        {                         
                            tooltipField.SetValue(thisControl, localizedString, null);
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("Info: Control not found or parent control not yet rendered. ControlID:" + set.ControlID, StringsProvider.strCat);
                }
            }
        }

        /// <summary>
        /// Builds the page part of every key from the page's folder below the application root and
        /// the container's class name after its first dot. With app path /shop,
        /// TemplateSourceDirectory /shop/admin and a page whose ToString() is
        /// ASP.admin_orders_aspx, the first block gives /admin and the append gives
        /// /admin/admin_orders_aspx. On runtime 2 or later the trim then yields /admin/orders_aspx.
        /// </summary>
        string GetBaseFile()
        {
            string baseFile = "";

            // When the UrlLessResources setting is exactly the lowercase text true, the folder is
            // left out of the key.
            string strUrlLessResources = System.Configuration.ConfigurationSettings.AppSettings["UrlLessResources"];
            if (strUrlLessResources != "true")
            {
                string appPath = HttpContext.Current.Request.ApplicationPath.ToLower();
                string page = this.TemplateSourceDirectory.ToLower();
                // Both paths are lowercased, so case is ignored; a template folder outside the
                // application path adds nothing.
                if (page.IndexOf(appPath) == 0)
                {
                    baseFile += (page.Substring(appPath.Length));
                }
            }
            // Starts from the naming container and climbs out of ContentPlaceHolders through
            // BindingContainer, so a content page is named after the page or user control rather
            // than the placeholder.
            System.Web.UI.Control c = this.NamingContainer;

            // Added for Master Page Support and VS 2005 compatibility
            while (c is System.Web.UI.WebControls.ContentPlaceHolder)
                c = c.BindingContainer;

            // If the name has no dot, IndexOf returns -1 and nothing is removed.
            baseFile += '/' + c.ToString().Remove(0, (c.ToString().IndexOf('.') + 1));

            if (System.Environment.Version.Major >= 2)
            {
                // Removes as many characters as the slash's index, starting just after it;
                // /admin/admin_orders_aspx has its last slash at 6, so admin_ is dropped.
                int filePosition = baseFile.LastIndexOf('/');
                if (filePosition > 0)
                    baseFile = baseFile.Remove(filePosition + 1, filePosition);
                
                if (strUrlLessResources == "true")
                {
                    // Without the folder the key is /admin_orders_aspx; removing the folder's
                    // length, 6 for /admin, after the leading slash leaves /orders_aspx.
                    string appPath = HttpContext.Current.Request.ApplicationPath.ToLower();
                    string page = this.TemplateSourceDirectory.ToLower();
                    if (page.IndexOf(appPath) == 0)
                    {
                        baseFile = baseFile.Remove(1, (page.Substring(appPath.Length).Length));
                    }
                }
            }
            return baseFile;
        }

        /// <summary>
        /// Expects the two-slot array written by SaveViewState, with slot 0 for the base control
        /// and slot 1 for Settings; any other length throws, and a null slot 1 leaves Settings
        /// untouched.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            object baseState = null;
            object[] myState = null;

            if (savedState != null)
            {
                myState = (object[])savedState;
                if (myState.Length != 2)
                {
                    throw new ArgumentException("Invalid view state");
                }
                baseState = myState[0];
            }
            base.LoadViewState(baseState);

            if ((myState != null) && (myState[1] != null))
            {
                ((IStateManager)this.Settings).LoadViewState(myState[1]);
            }
        }

        /// <summary>
        /// Returns null when neither the base control nor a non-empty Settings has anything to
        /// save.
        /// </summary>
        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            object transState = null;
            if ((this.settings != null) && (this.settings.Count > 0))
            {
                transState = ((IStateManager)this.settings).SaveViewState();
            }
            if ((baseState != null) || (transState != null))
            {
                object[] myState = new object[2];
                myState[0] = baseState;
                myState[1] = transState;
                return myState;
            }
            return null;
        }

        /// <summary>
        /// Propagates tracking to an existing collection; one created later starts tracking in the
        /// Settings getter.
        /// </summary>
        protected override void TrackViewState()
        {
            base.TrackViewState();
            if (this.settings != null)
            {
                ((IStateManager)this.settings).TrackViewState();
            }
        }

        #region Public methods
        /// <summary>
        /// Looks up strStringID as given, with no base-file prefix. returnedEnglish is true when
        /// the current UI culture's value equals the en-GB value, including when both are null.
        /// </summary>
        public string GetString(string strStringID, out bool returnedEnglish)
        {
            if (this.LocRM == null)
            {
                if(this.Source == strDefSource + strResourceFile)
                {
                    this.Source = Path.GetFileNameWithoutExtension(m_assembly.Location) + "." + strResourceFile;
                }
                this.LocRM = new ResourceManager(this.Source, this.m_assembly);
                this.LocRM.IgnoreCase = true;
            }
            try
            {
                string strLocalized;
                string strEn;
                strLocalized = this.LocRM.GetString(strStringID);
                strEn = this.LocRM.GetString(strStringID, new System.Globalization.CultureInfo("en-GB"));
                returnedEnglish = strLocalized == strEn;
                if (strLocalized == null)
                {
                    Trace.WriteLine("Warning: String not found: " + strStringID + ", Source=" + this.Source, StringsProvider.strCat);
                }
                return strLocalized;
            }
            catch (Exception ex)
            {
                // Any lookup failure yields an empty string and reports English.
                Trace.WriteLine("Error: Failed to load resource manager: "+ex.Message, StringsProvider.strCat);
                returnedEnglish = true;
                return "";
            }
        }

        /// <summary>
        /// Same lookup without the English check: a missing key returns null after a trace, while
        /// an exception returns an empty string.
        /// </summary>
        public string GetString(string strStringID)
        {
            if (this.LocRM == null)
            {
                if (this.Source == strDefSource + strResourceFile)
                {
                    this.Source = Path.GetFileNameWithoutExtension(m_assembly.Location) + "." + strResourceFile;
                }
                this.LocRM = new ResourceManager(this.Source, this.m_assembly);
                this.LocRM.IgnoreCase = true;
            }
            try
            {
                string strLocalized;
                strLocalized = this.LocRM.GetString(strStringID);
                if (strLocalized == null)
                {
                    Trace.WriteLine("Warning: String not found: " + strStringID + ", Source=" + this.Source, StringsProvider.strCat);
                }
                return strLocalized;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: Failed to load resource manager: " + ex.Message, StringsProvider.strCat);
                return "";
            }
        }

        /// <summary>
        /// With base /admin/orders_aspx, control btnSave and ID Caption, the key is
        /// /admin/orders_aspx.btnSave.Caption. A Page adds only a dot, giving
        /// /admin/orders_aspx..Caption, and a null control gives /admin/orders_aspx.Caption. An
        /// empty ID uses the control's own ID as the last segment, and exceptions here are not
        /// caught.
        /// </summary>
        public string GetString(System.Web.UI.Control control, string strStringID)
        {
            if (this.LocRM == null)
            {
                if (this.Source == strDefSource + strResourceFile)
                {
                    this.Source = Path.GetFileNameWithoutExtension(m_assembly.Location) + "." + strResourceFile;
                }
                this.LocRM = new ResourceManager(this.Source, this.m_assembly);
                this.LocRM.IgnoreCase = true;
            }
            string res = this.GetBaseFile();
            string cont = "";
            
            if (control != null)
            {
                if (control is Page)
                {
                    cont = ".";
                }
                else
                {
                    cont = "." + control.ID;
                }
            }
            if (strStringID != "")
            {
                strStringID = res + cont + "." + strStringID;
            }
            else
            {
                strStringID = res + "." + control.ID; 
            }
            
            string strLocalized = this.LocRM.GetString(strStringID);
            if (strLocalized == null)
            {
                Trace.WriteLine("Error: String not found for control: " + strStringID + ", Source=" + this.Source, StringsProvider.strCat);
            }
            return strLocalized;
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Runs only at design time: it raises ComponentChanged through the designer host so the
        /// edited Settings are written back, and it shows failures in a message box instead of
        /// throwing them.
        /// </summary>
        private void notifyDesignerOfChange()
        {
            if ((this.Site != null) && this.Site.DesignMode)
            {
                // Notify the designer that something has changed
                try
                {
                    IDesignerHost host = (IDesignerHost)this.Site.GetService(typeof(IDesignerHost));
                    if (host != null)
                    {
                        IComponentChangeService changeService = (IComponentChangeService)host.GetService(typeof(IComponentChangeService));
                        if (changeService != null)
                        {
                            changeService.OnComponentChanged(this, null, null, null);
                        }
                    }
                }
                catch (Exception x)
                {
                    MessageBox.Show("Problem notifying designer of change to DefaultButtons." +
                        Environment.NewLine + x.Message);
                }
            }
        }

        /// <summary>
        /// Tries FindControl in the parent's scope first and recurses into every child only when
        /// that fails. A match stops descent on that branch but not on sibling branches, so same-ID
        /// controls in several naming containers can all be collected. A null parent adds nothing.
        /// </summary>
        private void FindChildControl ( System.Web.UI.Control ctrlParent, string strChildID, ref System.Collections.ArrayList controls )
        {
            if (ctrlParent == null)
                return;

            System.Web.UI.Control ctrlChild = ctrlParent.FindControl(strChildID);

            if ( ctrlChild == null )
            {    
                foreach ( System.Web.UI.Control ctrl in ctrlParent.Controls)
                {
                    this.FindChildControl(ctrl, strChildID, ref controls);
                } 
            }
            else
            {
                controls.Add(ctrlChild);
            }
        }

        #endregion

        #region ISupportInitialize interface
        /// <summary>
        /// The DefaultResource app setting names the resource assembly by partial name; if the
        /// setting is empty or the load fails or finds nothing, the assembly of the code calling
        /// BeginInit is used.
        /// </summary>
        public void BeginInit() 
        {
            string defAssembly = System.Configuration.ConfigurationSettings.AppSettings["DefaultResource"];
            if ((defAssembly != null) && (defAssembly != ""))
            {
                try
                {
                    m_assembly = System.Reflection.Assembly.LoadWithPartialName(defAssembly);
                    if (m_assembly == null)
                        m_assembly = System.Reflection.Assembly.GetCallingAssembly();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Warning: Failed to load resource assembly: " + ex.Message, StringsProvider.strCat);
                    m_assembly = System.Reflection.Assembly.GetCallingAssembly();
                }
            }
            else
            {
                m_assembly = System.Reflection.Assembly.GetCallingAssembly();
            }
        }

        /// <summary>
        /// Nothing to finish; all setup happens in BeginInit.
        /// </summary>
        public void EndInit() 
        {
        }

        #endregion
    }

    /// <summary>
    /// Renders the provider as a placeholder box on the design surface.
    /// </summary>
    public class StringsProviderDesigner : ControlDesigner
    {
        public StringsProviderDesigner()
        {
        }

        public override string GetDesignTimeHtml()
        {
            return CreatePlaceHolderDesignTimeHtml();
        }
    }
}
