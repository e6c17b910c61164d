using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using LANDETRO.Common.Web.Localization;
using BradaTro.Ada.Security;
using Search.Query;
using BradaTro.Web.UserControls;
using Telerik.WebControls;

namespace BradaTro.Web
{
    /// <summary>
    /// The page managing search functions
    /// </summary>
    public class Search : Page
    {
        /// <summary>
        /// This is the trace category used for every diagnostic line on this page.
        /// </summary>
        private const string _cat = "search";

        protected System.Web.UI.WebControls.Image imgTop;
        protected Label txtTitle;
        protected StringsProvider StringsProvider1;
        protected Label txtDescription;
        protected StringsProvider StringsProvider2;
        protected Label txtHelpText;
        protected Label txtHelpTitle;
        protected Label txtFolderConditionError;
        protected Label txtSearchLabel1;
        protected Label txtSearchLabelShow;
        protected Label txtSearchLabel2;
        protected Label txtSearchLabelHide;
        protected SimpleSearch SimpleOptions;
        protected AdvancedSearch AdvancedOptions;
        protected PlaceHolder plhResults;
        protected Label txtResultsLabel;
        protected SearchResults ResultsList;
        protected RadWindowManager WindowManager_Independent;
        protected RadWindow mailview_Independent;
        protected RadWindow help_Independent;
        protected RadWindow mailboxtree_Independent;
        protected StringsProvider StringsProvider3;

        private bool delayedLoad;

        /// <summary>
        /// Utility function to display exception
        /// </summary>
        /// <param name="se">SystemException object containing the exception</param>
        protected void DisplayException(Exception se)
        {
            // Delegate to the view master
            ViewMaster vm = Master as ViewMaster;
            // Without a ViewMaster master page the exception is dropped silently.
            if (vm != null)
                vm.DisplayException(se);
        }

        protected override void OnInit(EventArgs e)
		{
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider2).EndInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider3).EndInit();
            // The handlers are hooked only after base.OnInit, so the child controls exist first.
            // They are added again on every request because event subscriptions don't survive a
            // postback.
            base.OnInit(e);
            ResultsList.Exception += SearchResults_Exception;
            SimpleOptions.Exception += SimpleOptions_Exception;
            AdvancedOptions.Exception += AdvancedOptions_Exception;
            SimpleOptions.ExecuteSearch += SimpleOptions_ExecuteSearch;
            AdvancedOptions.ExecuteSearch += AdvancedOptions_ExecuteSearch;
            SimpleOptions.SwitchOptionsMode += SwitchToAdvanced;
            AdvancedOptions.SwitchOptionsMode += SwitchToSimple;
            SimpleOptions.PublishStartupScript += SimpleOptions_PublishStartupScript;
            SimpleOptions.Message += SimpleOptions_Message;
            SimpleOptions.Warning += SimpleOptions_Warning;
            SimpleOptions.NeedSortParams += SimpleOptions_NeedSortParams;
            AdvancedOptions.PublishStartupScript += AdvancedOptions_PublishStartupScript;
            AdvancedOptions.Message += AdvancedOptions_Message;
            AdvancedOptions.Warning += AdvancedOptions_Warning;

            // Register Action
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                // While delayedLoad is set, Page_Load returns at once and the initial UI is built
                // only when the master raises its Load action.
                delayedLoad = true;
                vm.Action += vm_Action;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Register internal AJAX controls
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                // These controls are registered on every request because the AJAX registrations
                // are rebuilt each time. They are registered here, late, so controls created
                // during event handling are included.
                foreach (Control c in SimpleOptions.GetPostbackControls())
                    vm.AddAjaxControl(c);

                foreach (Control c in AdvancedOptions.GetPostbackControls())
                    vm.AddAjaxControl(c);

                // The advanced panel reuses the master's request start and end scripts for its own
                // client calls.
                AdvancedOptions.RequestStartFunction = vm.GetRequestStartScript();
                AdvancedOptions.RequestEndFunction = vm.GetRequestEndScript();

                foreach (Control c in ResultsList.GetPostbackControls())
                    vm.AddAjaxControl(c);
            }

            // Call the base
            base.OnPreRender(e);
        }

        /// <summary>
        /// Control for exceptions thrown from the simple options
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="se">The SystemException object containing the exception</param>
        private void SimpleOptions_Exception(object sender, Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Warning: exception from simple options: " + se.Message, _cat);

            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                string script = vm.GetDisplayExceptionScript(se);
                // The script is attached to the results list so the error shows up in the partial
                // update that refreshes the results panel.
                ResultsList.AttachClientScript(script);
                
                // Display exception widget
                vm.DisplayException(se);
            }
        }

        /// <summary>
        /// Control for exceptions thrown from the search results
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="se">The SystemException object containing the exception</param>
        private void SearchResults_Exception(object sender, Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Warning: exception from search results: " + se.Message, _cat);

            ViewMaster vm = Master as ViewMaster;
            // Unlike the option handlers, errors from the results only attach the script and do
            // not also call the master's DisplayException.
            if (vm != null)
            {
                string script = vm.GetDisplayExceptionScript(se);
                ResultsList.AttachClientScript(script);
            }
        }

        /// <summary>
        /// Control for exceptions thrown from the advanced options
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="se">The SystemException object containing the exception</param>
        private void AdvancedOptions_Exception(object sender, Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Warning: exception from advanced options: " + se.Message, _cat);

            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                string script = vm.GetDisplayExceptionScript(se);
                ResultsList.AttachClientScript(script);

                // Display exception widget
                vm.DisplayException(se);
            }
        }

        /// <summary>
        /// View master action handler
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="action">Requested action</param>
        private void vm_Action(object sender, ViewMaster.PageAction action)
        {
            switch (action)
            {
                default:
                    break;

                case ViewMaster.PageAction.Refresh:
                    // Full page refresh
                    System.Diagnostics.Trace.WriteLine("Full refresh", _cat);
                    Refresh();
                    break;

                case ViewMaster.PageAction.Load:
                    // Delayed page load
                    System.Diagnostics.Trace.WriteLine("Delayed loading search page", _cat);
                    Refresh();
                    break;

                case ViewMaster.PageAction.DefaultButton:
                    // Delegate default button request
                    System.Diagnostics.Trace.WriteLine("Default button", _cat);
                    // The default button goes to whichever options panel is visible now.
                    if (SimpleOptions.Visible)
                        SimpleOptions.InvokeDefaultButton();
                    else
                        AdvancedOptions.InvokeDefaultButton();
                    break;
            }
        }

        /// <summary>
        /// Returns a string that indicates the value to return in the event a client function to hide the warning box
        /// </summary>
        /// <returns>Client script to hide warning</returns>
        protected string GetHideWarningScript()
        {
            // Get the parent page
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                return vm.GetHideWarningScript();

            // Return empty string
            return "";
        }

        /// <summary>
        /// Returns a string that indicates the value to return in the event a client function to test request start is configured
        /// </summary>
        /// <returns>Client Callback request start script</returns>
        protected string GetRequestStartScript()
        {
            // Get the parent page
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                return vm.GetRequestStartScript();

            // Return empty string
            return "";
        }

        /// <summary>
        /// Returns a string that indicates the value to return in the event a client function to test request end is configured
        /// </summary>
        /// <returns>Client Callback request end script</returns>
        protected string GetRequestEndScript()
        {
            // Get the parent page
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                return vm.GetRequestEndScript();

            // Return empty string
            return "";
        }

        /// <summary>
        /// Event handler for the initial loading of the page
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">Event parameter</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Loading search page", _cat);

            if (delayedLoad)
                return;

            // Both paths run Refresh only once per request: a delayed load leaves it to the
            // master's Load action, and a postback keeps the state from view state. A first GET
            // whose query string starts with "rcbID" also skips it, whatever the casing.
            if (!Page.IsPostBack && !Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
                Refresh();
        }

        /// <summary>
        /// Refreshes the UI elements
        /// </summary>
        protected void Refresh()
        {
            // The call context covers the entire refresh, including LoadModification, which enters
            // its own context as well.
            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                System.Diagnostics.Trace.WriteLine("Refresh", _cat);

                ViewMaster vm = Master as ViewMaster;

                string folderId = Request.QueryString["fid"];

                // It is hidden first so that both the folder branch and the normal branch start
                // with no visible results.
                plhResults.Visible = false;

                // First check if this is a search
                if (!string.IsNullOrEmpty(folderId)) // Load modification
                {
                    System.Diagnostics.Trace.WriteLine("Loading search folder modification, id: " + folderId, _cat);
                    LoadModification(folderId);
                }
                else
                {
                    // Check if it's time for advanced
                    if (SimpleOptions.Visible)
                    {
                        // The current visibility of SimpleOptions decides the mode, so the default
                        // on first load comes from the markup and later refreshes keep the mode
                        // the user was in.
                        SwitchToSimple(null, null);
                        Control c = SimpleOptions.GetDefaultFocusControl();
                        if (c != null && vm != null)
                            vm.FocusControl(c);
                    }
                    else
                        SwitchToAdvanced(null, null);

                    // The results area stays hidden until a search runs. Refresh never shows stale
                    // results.
                    plhResults.Visible = false;
                }
            }
        }

        /// <summary>
        /// This function gets called when the search needs running
        /// </summary>
        /// <param name="searchParams">The search criteria</param>
        /// <param name="flexiDate">The range criteria</param>
        /// <param name="owners">The owners passed on to the results</param>
        /// <param name="uniqueMsg">UniqueMessage</param>
        private void SimpleOptions_ExecuteSearch(SearchOptions searchParams, string flexiDate, List<string> owners, UniqueMessage uniqueMsg)
        {
            System.Diagnostics.Trace.WriteLine("Execute simple search", _cat);

            // Check raw query request
            if (searchParams.Fields.Count > 0 && searchParams.Fields[0].fieldname == "body" && searchParams.Fields[0].query.StartsWith("raw:"))
            {
                // Only the raw text is kept here. The other fields in searchParams are still
                // passed to ResultsList below.
                string rawQuery = searchParams.Fields[0].query.Remove(0, "raw:".Length);
                System.Diagnostics.Trace.WriteLine("Raw query request: " + rawQuery, _cat);
                SearchOptions_ex searchEx = new SearchOptions_ex();
                searchEx.UsePassThrough = true;
                searchEx.UseLimit = false;
                searchEx.RawQuery = rawQuery;

                if (uniqueMsg != null)
                    searchEx.UniqueMessage = uniqueMsg;

                ResultsList.SearchExOptions = searchEx;
            }
            else
            {
                // Honor unique message
                if (uniqueMsg != null)
                {
                    SearchOptions_ex opt = new SearchOptions_ex();
                    opt.UniqueMessage = uniqueMsg;
                    ResultsList.SearchExOptions = opt;
                }
                else
                    ResultsList.SearchExOptions = null;

                // If there's a flexi date and flexi date is not "any" construct field option
                if (!string.IsNullOrEmpty(flexiDate) && flexiDate != "any")
                {
                    // A single local "now" gives both range ends, so the window length is exact.
                    // For example, "week" covers now minus 7 days to now, in ticks.
                    DateTime now = DateTime.Now;
                    System.Diagnostics.Trace.WriteLine("Flexi date: " + flexiDate, _cat);

                    // Translate flexi date to datetime value
                    DateTime pastDateTime;
                    switch (flexiDate)
                    {
                        case "day":
                            pastDateTime = now.AddDays(-1);
                            break;
                        case "week":
                            pastDateTime = now.AddDays(-7);
                            break;
                        case "month":
                            // Months and years use fixed day counts (30, 90, 180 and 365) rather
                            // than calendar arithmetic.
                            pastDateTime = now.AddDays(-30);
                            break;
                        case "3months":
                            pastDateTime = now.AddDays(-90);
                            break;
                        case "6months":
                            pastDateTime = now.AddDays(-180);
                            break;
                        case "year":
                            pastDateTime = now.AddDays(-365);
                            break;
                        default:
                            // Any other value is read as a number of days in the current culture.
                            // For example, "14" means the last 14 days, and "1.5" means 36 hours
                            // where "." is the decimal separator. Text that isn't a number throws
                            // FormatException.
                            pastDateTime = now.AddDays(double.Parse(flexiDate) * -1);
                            break;
                    }

                    // This adds to the caller's RangeFields list, so the search options object
                    // passed in is changed in place.
                    searchParams.RangeFields.Add(new RangeFieldOpt("sentdate", pastDateTime.Ticks, now.Ticks, booleanflag_t.AND));

                }
            }

            ResultsList.SearchParams = searchParams;
            ResultsList.Owners = owners;

            // Pre-prepare results for the auditing 
            SFHolder obj = new SFHolder("", "", searchParams, flexiDate, owners);

            // Serialize
            XmlSerializer xsFolder = new XmlSerializer(typeof(SFHolder));
            StringWriter writerFolder = new StringWriter();
            xsFolder.Serialize(writerFolder, obj);

            // Store serialized string
            ResultsList.AuditingInfo = writerFolder.ToString();
            // The writer is disposed only when Serialize succeeds. An exception here leaves it
            // undisposed.
            writerFolder.Dispose();

            // Execute search
            plhResults.Visible = true;
            // The placeholder must be visible before DataBind so the results are rendered in this
            // response.
            ResultsList.DataBind();

            System.Diagnostics.Trace.WriteLine("Done", _cat);
        }

        /// <summary>
        /// This function gets called when the search needs running
        /// </summary>
        /// <param name="searchParams">The search criteria</param>
        /// <param name="owners">The owners passed on to the results</param>
        /// <param name="setResultEmpty">If the results are to be set empty</param>
        /// <param name="uniqueMsg">UniqueMessage</param>
        private void AdvancedOptions_ExecuteSearch(SearchOptions searchParams, List<string> owners, bool setResultEmpty, UniqueMessage uniqueMsg)
        {
            System.Diagnostics.Trace.WriteLine("Execute advanced search", _cat);
            // A null searchParams can still reach ResultsList, and the audit record is serialized
            // with a null query.
            if (searchParams != null)
            {
                // Check raw query request
                if (searchParams.Fields.Count > 0 && searchParams.Fields[0].fieldname == "body" && searchParams.Fields[0].query.StartsWith("raw:"))
                {
                    string rawQuery = searchParams.Fields[0].query.Remove(0, "raw:".Length);
                    System.Diagnostics.Trace.WriteLine("Raw query request: " + rawQuery, _cat);
                    SearchOptions_ex searchEx = new SearchOptions_ex();
                    searchEx.UsePassThrough = true;
                    searchEx.UseLimit = false;
                    searchEx.RawQuery = rawQuery;

                    if (uniqueMsg != null)
                        searchEx.UniqueMessage = uniqueMsg;

                    ResultsList.SearchExOptions = searchEx;
                }
                    // Honor unique message
                else if (uniqueMsg != null)
                {
                    SearchOptions_ex opt = new SearchOptions_ex();
                    opt.UniqueMessage = uniqueMsg;
                    ResultsList.SearchExOptions = opt;
                }
                else
                    ResultsList.SearchExOptions = null;
            }
            else
            {
                if (uniqueMsg != null)
                {
                    SearchOptions_ex opt = new SearchOptions_ex();
                    opt.UniqueMessage = uniqueMsg;
                    ResultsList.SearchExOptions = opt;
                }
                else
                    ResultsList.SearchExOptions = null;
            }

            ResultsList.SearchParams = searchParams;
            ResultsList.Owners = owners;

            // Pre-prepare results for the auditing 
            SFHolder obj = new SFHolder("", "", searchParams, null, owners);

            // Serialize
            XmlSerializer xsFolder = new XmlSerializer(typeof(SFHolder));
            StringWriter writerFolder = new StringWriter();
            xsFolder.Serialize(writerFolder, obj);

            // Store serialized string
            ResultsList.AuditingInfo = writerFolder.ToString();
            writerFolder.Dispose();

            // Execute search
            plhResults.Visible = true;
            // This is set before DataBind so the results control can show an empty list without
            // running the query.
            ResultsList.SetResultEmpty = setResultEmpty;
            ResultsList.DataBind();

            System.Diagnostics.Trace.WriteLine("Done", _cat);
        }

        /// <summary>
        /// Handle the advanced options "publish script" event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="script">String building the script to publish</param>
        private void AdvancedOptions_PublishStartupScript(object sender, string script)
        {
            // Register AJAX script
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                vm.AddAjaxScript(script);
        }

        /// <summary>
        /// Handle the advanced options "message" event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="text">Message text</param>
        private void AdvancedOptions_Message(object sender, string text)
        {
            // Register AJAX message
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                vm.DisplayMessage(text);
        }

        /// <summary>
        /// Handle the advanced options "warning" event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="text">Warning text</param>
        private void AdvancedOptions_Warning(object sender, string text)
        {
            // Register AJAX message
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                vm.DisplayWarningMessage(text);
        }

        /// <summary>
        /// Handle the simple options "publish script" event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="script">String building the script to publish</param>
        private void SimpleOptions_PublishStartupScript(object sender, string script)
        {
            // Register AJAX script
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                vm.AddAjaxScript(script);
        }

        /// <summary>
        /// Handle the simple options "message" event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="text">Message text</param>
        private void SimpleOptions_Message(object sender, string text)
        {
            // Register AJAX message
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                vm.DisplayMessage(text);
        }

        /// <summary>
        /// Handle the simple options "warning" event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="text">Warning text</param>
        private void SimpleOptions_Warning(object sender, string text)
        {
            // Register AJAX message
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
                vm.DisplayWarningMessage(text);
        }

        /// <summary>
        /// Switch to advanced search
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void SwitchToAdvanced(object sender, EventArgs e)
        {
            txtSearchLabel1.Text = StringsProvider3.GetString(txtSearchLabel1, "Advanced");
            txtSearchLabel2.Text = StringsProvider3.GetString(txtSearchLabel2, "Advanced");
            SimpleOptions.Visible = false;
            AdvancedOptions.Visible = true;
            AdvancedOptions.DataBind();
        }

        /// <summary>
        /// Switch to simple search
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void SwitchToSimple(object sender, EventArgs e)
        {
            txtSearchLabel1.Text = StringsProvider3.GetString(txtSearchLabel1, "Simple");
            txtSearchLabel2.Text = StringsProvider3.GetString(txtSearchLabel2, "Simple");
            SimpleOptions.Visible = true;
            AdvancedOptions.Visible = false;
            SimpleOptions.DataBind();
        }

        /// <summary>
        /// This method retrieves a search folder
        /// </summary>
        /// <param name="folderId">The id of the new folder</param>
        private void LoadModification(string folderId)
        {
            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                System.Diagnostics.Trace.WriteLine("LoadModification page", _cat);
                // Any failure while loading the folder is caught and shown through the master
                // page, so the page still renders.
                try
                {
                    ViewMaster vm = Master as ViewMaster;

                    // Get parameters
                    System.Diagnostics.Trace.WriteLine("Getting parameters", _cat);
                    GeneralHelper helper = new GeneralHelper(Context);

                    // Create document from tree definition
                    string strXpath = "//Node[@Page='searchfolder.aspx?folderid={0}']/Params";
                    XmlDocument navDocument = new XmlDocument();
                    // Setting XmlResolver to null stops external entities and DTDs in the profile
                    // XML from being resolved.
                    navDocument.XmlResolver = null;
                    // The navigation tree is read from the user's profile property "xmlString". A
                    // null or malformed value throws, and the catch below reports it.
                    string strTree = (string)Context.Profile.GetPropertyValue("xmlString");
                    navDocument.LoadXml(strTree);

                    // The id is lowercased before it goes into the XPath, so a tree node only
                    // matches if its Page attribute holds the id in lower case. The id comes
                    // straight from the query string into the expression.
                    XmlNode folderNode = navDocument.SelectSingleNode(string.Format(strXpath, folderId.ToLower()));
                    // If no master page is present, a missing node does not return here and the
                    // code reaches folderNode.InnerXml below, where the outer catch handles the
                    // failure.
                    if (folderNode == null)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: cannot locate search folder", _cat);

                        if (vm != null)
                        {
                            // Get localized message
                            string exMessage = StringsProvider3.GetString(this, "SearchFolderMissing");
                            vm.DisplayWarningMessage(exMessage);
                            return;
                        }
                    }

                    XmlSerializer xsFolder = new XmlSerializer(typeof(SFHolder));

                    // The Params element's inner XML must be a serialized SFHolder. Anything else
                    // throws InvalidOperationException inside the try.
                    StringReader readerNode = new StringReader(folderNode.InnerXml);

                    System.Diagnostics.Trace.WriteLine("Deserializing", _cat);
                    SFHolder obj = xsFolder.Deserialize(readerNode) as SFHolder;

                    // The same rule applies here: without a master page, a null result goes on
                    // until obj.FolderName is used and the catch reports the error.
                    if (obj == null)
                    {
                        // Report the error
                        System.Diagnostics.Trace.WriteLine("Error: deserializing failed", _cat);

                        if (vm != null)
                        {
                            // Get localized message
                            string exMessage = StringsProvider3.GetString(this, "FolderParamsFailure");
                            vm.DisplayWarningMessage(exMessage);
                            return;
                        }
                    }

                    // Update the UI
                    const string script = @"SetTitle('{0} - {1}')";
                    if (vm != null)
                    {
                        string editSearch = StringsProvider3.GetString(this, "EditSearch");
                        // Both values are escaped because they are placed inside a single-quoted
                        // JavaScript literal within the SetTitle call.
                        string finalScript = string.Format(script, EncodeJsString(editSearch), EncodeJsString(obj.FolderName));
                        vm.AddAjaxScript(finalScript);
                    }

                    // A saved folder that carries a flexi date reopens in simple mode and every
                    // other folder reopens in advanced mode. An empty string counts the same as a
                    // missing value.
                    bool isFlexiDate = false;
                    if (!string.IsNullOrEmpty(obj.FlexiDate))
                    {
                        System.Diagnostics.Trace.WriteLine("Flexi date: " + obj.FlexiDate, _cat);
                        isFlexiDate = true;
                    }

                    System.Diagnostics.Trace.WriteLine("Params retreived, fields: " + obj.Query.Fields.Count + ", ranged fields: " + obj.Query.RangeFields.Count, _cat);

                    if (isFlexiDate)
                    {
                        // Simple search
                        txtSearchLabel1.Text = StringsProvider3.GetString(txtSearchLabel1, "Simple");
                        txtSearchLabel2.Text = StringsProvider3.GetString(txtSearchLabel2, "Simple");
                        SimpleOptions.Visible = true;
                        AdvancedOptions.Visible = false;

                        // Populate details
                        SimpleOptions.DataBind(obj);
                    }
                    else
                    {
                        // Advanced search
                        txtSearchLabel1.Text = StringsProvider3.GetString(txtSearchLabel1, "Conditions");
                        txtSearchLabel2.Text = StringsProvider3.GetString(txtSearchLabel2, "Conditions");
                        SimpleOptions.Visible = false;
                        AdvancedOptions.Visible = true;

                        // Populate details
                        AdvancedOptions.DataBind(obj);
                    }
                    System.Diagnostics.Trace.WriteLine("Done", _cat);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: " + ex.Message, _cat);

                    ViewMaster vm = Master as ViewMaster;
                    if (vm != null)
                        vm.DisplayException(ex);
                }
            }
        }

        /// <summary>
        /// Encodes a value for use inside a JavaScript string literal
        /// </summary>
        /// <param name="value">The text to encode</param>
        /// <returns>The encoded text</returns>
        private static string EncodeJsString(string value)
        {
            // A null or empty value is returned unchanged, so a null folder name is formatted into
            // the title as an empty string.
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Handler for "needs sort params"
        /// </summary>
        /// <param name="sort">If the results are sorted</param>
        /// <param name="sortField">Name of the sort field</param>
        /// <param name="sortAscending">If the sort is ascending</param>
        private void SimpleOptions_NeedSortParams(out bool sort, out string sortField, out bool sortAscending)
        {
            // The sort state comes from the results list, so a new simple search keeps the sort
            // order the user already chose.
            sort = ResultsList.Sort;
            sortField = ResultsList.SortField;
            sortAscending = ResultsList.SortAscending;
        }

        /// <summary>
        /// This function raises events regarding postbacks
        /// </summary>
        /// <param name="source">The postback control</param>
        /// <param name="eventArgument">The name of the action to execute</param>
        protected override void RaisePostBackEvent(IPostBackEventHandler source, string eventArgument)
        {
            // The base call runs first so the control's own postback handling is done before the
            // page-level refresh.
            base.RaisePostBackEvent(source, eventArgument);

            switch (eventArgument)
            {
                // "RefreshCurrentPage" rebinds the current results page only. Any other argument
                // is ignored here.
                case "RefreshCurrentPage":
                    // Perform refresh
                    System.Diagnostics.Trace.WriteLine("RefreshCurrentPage requested", _cat);
                    ResultsList.DataBindCurrent();
                    break;
            }
        }

        /// <summary>
        /// Returns a localized string for "Loading..."
        /// </summary>
        /// <returns>Localized loading message needed by ajax load.js
        /// file</returns>
        protected string GetLoadingText()
        {
            return StringsProvider3.GetString("/navigation_aspx..Loading");
        }
    }
}
