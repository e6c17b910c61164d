/*
 * ASP.NET page that shows the results of a stored search folder named by the folderId query-string
 * parameter. Refresh asks the host for the folder's XML parameters, deserializes them into an
 * SFHolder, and passes the query, search options, owners, sort settings and an empty-result flag
 * to the SearchResults control before binding it. When the master page is a ViewMaster, loading is
 * deferred: OnInit subscribes to the master's Action event and Page_Load returns early, so Refresh
 * runs on the master's Refresh or Load action instead. Without a ViewMaster, Refresh runs on a
 * first non-postback request. Errors are logged and handed to the master for display, and
 * OnPreRender registers the result list's postback controls with the master on every request.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Telerik.WebControls;

using BradaTro.Ada.Security;
using BradaTro.Web;
using BradaTro.Web.UserControls;

using LANDETRO.Common.Web.Localization;

using global::Search.Query;

namespace BradaTro.Web
{
	public class SearchFolder : System.Web.UI.Page
	{
        /// <summary>
        /// Trace category passed with every Trace.WriteLine call on this page, so its messages can
        /// be filtered together.
        /// </summary>
        const string _cat = "searchfolder";
        
        /// <summary>
        /// True only when OnInit found a ViewMaster and subscribed to its Action event; Page_Load
        /// then skips its own Refresh so the page is not loaded twice.
        /// </summary>
        bool delayedLoad = false;
        /// <summary>
        /// Read from the query string in Page_Load, after the check for a missing value.
        /// </summary>
        string folderId;
		protected System.Web.UI.WebControls.Image imgTop;
		protected System.Web.UI.WebControls.Label txtTitle;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
    	protected System.Web.UI.WebControls.PlaceHolder plhResults;
		protected System.Web.UI.WebControls.Label txtResultsLabel;
		/// <summary>
		/// Result list that receives the deserialized query and options and does the actual
		/// binding; its Exception event is routed to SearchResults_Exception.
		/// </summary>
		protected BradaTro.Web.UserControls.SearchResults ResultsList;
        protected Telerik.WebControls.RadWindowManager WindowManager_Independent;
        protected Telerik.WebControls.RadWindow mailview_Independent;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

        /// <summary>
        /// Forwards to the master page; without a ViewMaster the exception is not shown.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                vm.DisplayException(se);
            }
        }

        /// <summary>
        /// The three string providers finish BeginInit/EndInit before base.OnInit runs, so they are
        /// initialized before the page's Init handlers and any later GetString calls.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            ((ISupportInitialize)this.StringsProvider1).BeginInit();
            ((ISupportInitialize)this.StringsProvider1).EndInit();
            ((ISupportInitialize)this.StringsProvider2).BeginInit();
            ((ISupportInitialize)this.StringsProvider2).EndInit();
            ((ISupportInitialize)this.StringsProvider3).BeginInit();
            ((ISupportInitialize)this.StringsProvider3).EndInit();
            base.OnInit(e);

            // Subscribed during Init so that errors raised while the list binds later in the cycle
            // reach this page.
            ResultsList.Exception += new SearchResults.ExceptionHandler(SearchResults_Exception);

            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                // The flag and the Action subscription are set together, so deferred loading
                // happens only when the master will actually raise Load or Refresh.
                delayedLoad = true;
                vm.Action += new ViewMaster.ActionHandler(vm_Action);
            }
        }

        /// <summary>
        /// Runs on every request, postbacks included, so the master knows which controls in the
        /// result list raise AJAX postbacks; registration happens before base.OnPreRender.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                foreach (Control ajaxControl in ResultsList.GetPostbackControls())
                {
                    vm.AddAjaxControl(ajaxControl);
                }
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// The error becomes client script attached to the result list rather than a direct
        /// DisplayException call, so it reaches the browser with the list's own output; without a
        /// ViewMaster only the trace line remains.
        /// </summary>
        void SearchResults_Exception(object sender, Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Warning: exception from search results: " + se.Message, _cat);
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                string script = vm.GetDisplayExceptionScript(se);
                ResultsList.AttachClientScript(script);
            }
        }
        /// <summary>
        /// Refresh and Load both run the same full Refresh; any other master action is ignored by
        /// this page.
        /// </summary>
        void vm_Action(object sender, ViewMaster.PageAction action)
        {
            switch(action)
            {
                case ViewMaster.PageAction.Refresh:
                    System.Diagnostics.Trace.WriteLine("Full refresh", _cat);
                    Refresh();
                    break;
                case ViewMaster.PageAction.Load:
                    System.Diagnostics.Trace.WriteLine("Delayed loading page", _cat);
                    Refresh();
                    break;
            }
        }

        /// <summary>
        /// Retrieves a java script to hide the warning message.
        /// </summary>
        protected string GetHideWarningScript()
        {
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                return vm.GetHideWarningScript();
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string without a ViewMaster, so markup can embed the result without
        /// checking the master type.
        /// </summary>
        protected string GetRequestStartScript()
        {
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                return vm.GetRequestStartScript();
            }
            return "";
        }

        /// <summary>
        /// Same fallback as GetRequestStartScript: the master's script, or an empty string.
        /// </summary>
        protected string GetRequestEndScript()
        {
            ViewMaster vm = Master as ViewMaster;
            if (vm != null)
            {
                return vm.GetRequestEndScript();
            }
            return "";
        }

		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Validate the mandatory parameter
            if (string.IsNullOrEmpty(Request.QueryString["folderId"]))
            {
                // Only with a ViewMaster does a missing ID show a warning and stop; without one,
                // execution continues with an empty or null folderId.
                System.Diagnostics.Trace.WriteLine("Warning: ID is missing", _cat);
                ViewMaster vm = Master as ViewMaster;
                if (vm != null)
                {
                    string msg = StringsProvider3.GetString(this, "SearchFolderMissing");
                    vm.DisplayWarningMessage(msg);
                    return;
                }
            }
            folderId = Request.QueryString["folderId"];
            System.Diagnostics.Trace.WriteLine("Loading search folder page, id: " + folderId, _cat);


            // If it is a full page load, no need to process individual responses.
            if (delayedLoad)
            {
            	// In deferred mode the master's Load or Refresh action triggers Refresh, so
            	// nothing more is done here.
            	return;
            }
            
            // The prefix test ignores case, so a query string beginning with "RCBID" is skipped as
            // well.
            if (!Page.IsPostBack && !Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))	// RadComboBox's postbacks end up being treated as full page load ones.
            {
				Refresh();
            }
        }
        
        /// <summary>
        /// Rebuilds the whole result view from the folder's stored parameters; everything,
        /// including the catch, runs inside the AdaCallContext scope.
        /// </summary>
        protected void Refresh()
        {
            using (AdaCallContext.Enter(false))
            {
                System.Diagnostics.Trace.WriteLine("Refresh", _cat);
                // Hidden first and shown only after the parameters are applied, so a failure
                // before that point leaves the results hidden.
                this.plhResults.Visible = false;
                
                // Get parameters
                try
                {
                    System.Diagnostics.Trace.WriteLine("Getting parameters", _cat);
                    GeneralHelper gh = new GeneralHelper(Context);
                    // The folder's search parameters come from the host as an XML node whose inner
                    // XML is an SFHolder document.
                    XmlNode node = gh.Host.GetParams();

                    // Deserialize search params
                    XmlSerializer ser = new XmlSerializer(typeof(SFHolder));
                    StringReader strReader = new StringReader(node.InnerXml);
                    System.Diagnostics.Trace.WriteLine("Deserializing", _cat);
                    // Malformed XML makes Deserialize throw into the catch below; a null holder is
                    // handled next.
                    SFHolder holder = ser.Deserialize(strReader) as SFHolder;
                    strReader.Dispose();

                    ViewMaster vm = Master as ViewMaster;

                    // Without a ViewMaster there is no early return, and the first use of holder
                    // below throws into the catch.
                    if (holder == null)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: deserializing failed", _cat);
                        if (vm != null)
                        {
                            string msg = StringsProvider3.GetString(this, "FolderParamsFailure");
                            vm.DisplayWarningMessage(msg);
                            return;
                        }
                    }

                    // Set page title
                    string titleTemplate = "SetTitle('{0} - {1}')";
                    if (vm != null)
                    {
                        string script = string.Format(titleTemplate, HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString(this.txtTitle, "")),
                        	HttpUtility.JavaScriptStringEncode(GetFolderDisplayName(holder.FolderName)));
                        vm.AddAjaxScript(script);
                   	}
                 	
                   	// Date handling
                 	if ((!String.IsNullOrEmpty(holder.FlexiDate)) && (holder.FlexiDate != "any"))
                 	{
                 		DateTime toDate, fromDate;
                 		toDate = DateTime.Now;
                 		System.Diagnostics.Trace.WriteLine("Flexi date: " + holder.FlexiDate, _cat);
                 		switch(holder.FlexiDate)
                 		{
                 			case "day":
                 				fromDate = toDate.AddDays(-1);
                 				break;
                 				
                 			case "week":
                 				fromDate = toDate.AddDays(-7);
                 				break;
                 				
                 			case "month":
                 				fromDate = toDate.AddMonths(-1);
                 				break;
                 				
               				case "3months":
                 				fromDate = toDate.AddMonths(-3);
                 				break;
                 				
                			case "6months":
                 				fromDate = toDate.AddMonths(-6);
                 				break;
                 				
                			case "year":
                 				fromDate = toDate.AddYears(-1);
                 				break;
                 				
                 			default:
                 				// Any other value is read as a number of days with the current
                 				// culture: "10" gives a window starting ten days before now, and a
                 				// non-numeric value throws FormatException into the catch.
                 				fromDate = toDate.AddDays(double.Parse(holder.FlexiDate) * (-1));
                 				break;
                 		}
                 		
   						// Both bounds are DateTime ticks, and the range is ANDed with the rest of
   						// the query on the sentdate field.
   						holder.Query.RangeFields.Add(new RangeFieldOpt("sentdate", fromDate.Ticks, toDate.Ticks, booleanflag_t.AND));
                 	}
                 	
                 	
                  	// Setup the query
                    if (holder.Query != null)
                    {
                        System.Diagnostics.Trace.WriteLine("Params retreived, fields: " + holder.Query.Fields.Count + ", ranged fields: " + holder.Query.RangeFields.Count, _cat);
                        System.Diagnostics.Trace.WriteLine("Execute SF search", _cat);

                        // Raw query requests
                        if ((holder.Query.Fields.Count > 0) && (holder.Query.Fields[0].fieldname == "body")
                            && holder.Query.Fields[0].query.StartsWith("raw:"))
                        {
                            // Strips the prefix: "raw:subject:x" becomes "subject:x", which is
                            // passed through unchanged and without a result limit.
                            string rawQuery = holder.Query.Fields[0].query.Remove(0, "raw:".Length);
                            System.Diagnostics.Trace.WriteLine("Raw query request: " + rawQuery, _cat);

                            global::Search.Query.SearchOptions_ex searchOptions = new SearchOptions_ex();
                            searchOptions.UsePassThrough = true;
                            searchOptions.UseLimit = false;
                            searchOptions.RawQuery = rawQuery;

                            // A unique-message value, when present, is carried into the raw-query
                            // options as well.
                            if (holder.UniqueMsg != null)
                            {
                                searchOptions.UniqueMessage = holder.UniqueMsg;
                            }

                            ResultsList.SearchExOptions = searchOptions;

                        }
                        // comparing on uniquemessageid is how we want to search stuff for now. (see Elements.DefaultSearchDataSourceFolder.PerformSearchSp)
                        else if (holder.UniqueMsg != null)
                        {
                            SearchOptions_ex searchOptions = new SearchOptions_ex();
                            searchOptions.UniqueMessage = holder.UniqueMsg;
                            ResultsList.SearchExOptions = searchOptions;
                        }
                        else
                        {
                            // Clears options left from an earlier Refresh, so the list runs with
                            // SearchParams alone.
                            ResultsList.SearchExOptions = null;
                        }

                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Params retreived are null.", _cat);
                        // comparing on uniquemessageid is how we want to search stuff for now. (see Elements.DefaultSearchDataSourceFolder.PerformSearchSp)
                        if (holder.UniqueMsg != null)
                        {
                            // Same unique-message handling as when a query is present; here it is
                            // the only search criterion.
                            SearchOptions_ex searchOptions = new SearchOptions_ex();
                            searchOptions.UniqueMessage = holder.UniqueMsg;
                            ResultsList.SearchExOptions = searchOptions;
                        }
                        else
                        {
                            ResultsList.SearchExOptions = null;
                        }
                    }

                    // This is to support single folder results.
                    ResultsList.SearchParams = holder.Query;
                    ResultsList.Owners = holder.Owners;
                    this.plhResults.Visible = true;
                    // The raw parameter XML is handed to the list unchanged for its auditing.
                    ResultsList.AuditingInfo = node.InnerXml;
                    // A stored folder with no query has no sort settings.
                    if (holder.Query != null && holder.Query.Sort)
                    {
                        ResultsList.Sort = true;
                        ResultsList.SortField = holder.Query.SortField;
                        ResultsList.SortAscending = holder.Query.Ascending;
                    }

                    // With no query or no SearchQuery, the list is marked empty only when
                    // holder.Folders is non-null and has at least one entry.
                    if (holder.Query == null || holder.Query.SearchQuery == null)
                    {
                        System.Diagnostics.Trace.WriteLine("holder_Query_SearchQuery is null", _cat);
                        if (holder.Folders == null)
                        {
                            System.Diagnostics.Trace.WriteLine("holder_Folders is null", _cat);
                            ResultsList.SetResultEmpty = false;

                            System.Diagnostics.Trace.WriteLine("Do Not set the reults to empty", _cat);
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("holder_Folders_Count is " + holder.Folders.Count, _cat);
                            if (holder.Folders.Count > 0)
                            {
                                System.Diagnostics.Trace.WriteLine("Set the reults to empty", _cat);
                                ResultsList.SetResultEmpty = true;
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("Do Not set the reults to empty", _cat);
                                ResultsList.SetResultEmpty = false;
                            }
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("holder_Query_SearchQuery is NOT null", _cat);

                        // SearchQuery without a folder array follows the same rule: empty only
                        // when holder.Folders has entries.
                        if (holder.Query.SearchQuery.Folders == null)
                        {
                            System.Diagnostics.Trace.WriteLine("holder_Query_SearchQuery_Folders is null", _cat);

                            if (holder.Folders == null)
                            {
                                System.Diagnostics.Trace.WriteLine("holder_Folders is null", _cat);
                                System.Diagnostics.Trace.WriteLine("Do Not set the reults to empty", _cat);
                                ResultsList.SetResultEmpty = false;
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("holder_Folders is NOT null", _cat);
                                System.Diagnostics.Trace.WriteLine("holder_Folders_Count is " + holder.Folders.Count, _cat);

                                if (holder.Folders.Count > 0)
                                {
                                    System.Diagnostics.Trace.WriteLine("Set the reults to empty", _cat);
                                    ResultsList.SetResultEmpty = true;
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("Do Not set the reults to empty", _cat);
                                    ResultsList.SetResultEmpty = false;
                                }
                            }
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("holder_Query_SearchQuery_Folders is NOT null", _cat);

                            // With only the query's folder array present, a non-empty array marks
                            // the list empty.
                            if (holder.Folders == null)
                            {
                                System.Diagnostics.Trace.WriteLine("holder_Folders is null", _cat);
                                System.Diagnostics.Trace.WriteLine("Do Not set the reults to empty", _cat);

                                if (holder.Query.SearchQuery.Folders.Length > 0)
                                {
                                    System.Diagnostics.Trace.WriteLine("Set the reults to empty", _cat);
                                    ResultsList.SetResultEmpty = true;
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("Do Not set the reults to empty", _cat);
                                    ResultsList.SetResultEmpty = false;
                                }
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("holder_Folders is NOT null", _cat);
                                System.Diagnostics.Trace.WriteLine("holder_Folders_Count is " + holder.Folders.Count, _cat);
                                System.Diagnostics.Trace.WriteLine("holder_Query_SearchQuery_Folders_Length is " + holder.Query.SearchQuery.Folders.Length, _cat);

                                // With both present, the list is left non-empty only when each has
                                // at least one folder; for example two query folders and zero
                                // holder folders set it to empty.
                                if ((holder.Query.SearchQuery.Folders.Length > 0) && (holder.Folders.Count > 0))
                                {
                                    System.Diagnostics.Trace.WriteLine("Do Not set the reults to empty", _cat);
                                    ResultsList.SetResultEmpty = false;
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("Set the reults to empty", _cat);
                                    ResultsList.SetResultEmpty = true;
                                }
                            }
                        }
                    }

                    // The sort flag uses the same condition that copied the sort settings above,
                    // so the list sorts only when they were set.
                    ResultsList.DataBind2(holder.Query != null && holder.Query.Sort);
                    System.Diagnostics.Trace.WriteLine("Done", _cat);
                }
                catch (Exception se)
                {
                    // Any failure here, from the host call, deserialization, date parsing or
                    // binding, is traced and shown through the master when there is one.
                    System.Diagnostics.Trace.WriteLine("Error: " + se.Message, _cat);
                    ViewMaster vm = Master as ViewMaster;
                    if (vm != null)
                    {
                        vm.DisplayException(se);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the folder name as a resource key and falls back to the raw name; a folder
        /// "Archive" with no localized entry is shown as "Archive".
        /// </summary>
        private string GetFolderDisplayName(string folder)
        {
            string val = StringsProvider3.GetString(this, folder);
            if (!string.IsNullOrEmpty(val))
            {
                return val;
            }
            return folder;
        }

        /// <summary>
        /// The base handler runs first; the argument "RefreshCurrentPage" then rebinds only the
        /// current page of results instead of running a full Refresh, and any other argument gets
        /// only the base handling.
        /// </summary>
        protected override void RaisePostBackEvent(IPostBackEventHandler source, string eventArgument)
        {
            base.RaisePostBackEvent(source, eventArgument);
            switch (eventArgument)
            {
                case "RefreshCurrentPage":
                    System.Diagnostics.Trace.WriteLine("RefreshCurrentPage requested", _cat);
                    ResultsList.DataBindCurrent();
                	break;
            }
        }

        /// <summary>
        /// Retrieves a human-friendly description of Loading for the progress 
        /// window.
        /// </summary>
        protected string GetLoadingText()
        {
            // Looks the text up by its full resource key, not relative to a control as the other
            // GetString calls are.
            return StringsProvider3.GetString("/navigation_aspx..Loading");
        }
    }
}
