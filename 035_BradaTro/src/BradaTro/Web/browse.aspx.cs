/*
 * Lets the signed-in user pick a stored database connection and a user, then shows the
 * Conversations list bound to that pair. When the master page is a ViewMaster, loading waits for
 * the master's Load action, and its Refresh and DefaultButton actions are routed here. Otherwise
 * Page_Load fills the page on the first request. Refresh fills both combos inside an
 * AdaCallContext and then calls ReloadGrid, which binds the list only when both a user and a
 * database are selected. Changing either combo, or posting back the "RefreshCurrentPage" argument,
 * rebinds the list without refilling the combos.
 */
using System;
using System.Data;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANDETRO.Common.Web.Localization;
using BradaTro;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Telerik.WebControls;
using BradaTro.Web.UserControls;

namespace BradaTro.Web
{
    public class Browse : System.Web.UI.Page
    {
        /// <summary>
        /// Trace category used by every Trace.WriteLine on this page.
        /// </summary>
        const string _cat = "browse";

        protected Image imgTop;
        protected Label txtTitle;
        protected StringsProvider StringsProvider1;
        protected Label txtDescription;
        protected StringsProvider StringsProvider2;
        protected PlaceHolder plhLists;
        protected Label txtDBList;
        protected Label txtUserList;
        protected HtmlGenericControl divDb;
        protected RadComboBox comboDB;
        protected HtmlGenericControl divUsers;
        protected RadComboBox comboUsers;
        protected Conversations ConversationsList;
        protected PlaceHolder plhComboFix;
        protected StringsProvider StringsProvider3;

        /// <summary>
        /// Set in OnInit when the master is a ViewMaster, so that Page_Load skips its own Refresh
        /// and leaves it to the master's Load action.
        /// </summary>
        bool delayedLoad = false;
        /// <summary>
        /// Built in OnInit from the request context, so StoreSettings and LoadDatabases work only
        /// after OnInit has run.
        /// </summary>
        CSHelper _settings;
        CSDatabases StoreSettings { get { return _settings.Store; } }

        /// <summary>
        /// Sends the exception to the master page for display; if the master is not a ViewMaster,
        /// nothing is shown.
        /// </summary>
        protected void DisplayException(Exception se)
        {
            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                vm.DisplayException(se);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).EndInit();

            base.OnInit(e);
            _settings = new CSHelper(this.Context);

            // Exceptions raised inside the Conversations list are turned into client script
            // instead of failing the page.
            ConversationsList.Exception += new Conversations.ExceptionHandler(ConversationsList_Exception);

            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                // Loading is deferred: the master's Load action later calls Refresh(true) and
                // FixComboBug(true).
                delayedLoad = true;
                vm.Action += new ViewMaster.ActionHandler(vm_Action);
                // Registering both combos with the master lets their callbacks run through its
                // AJAX handling.
                vm.AddAjaxControl(comboDB);
                vm.AddAjaxControl(comboUsers);
            }

            string loadingText = StringsProvider3.GetString(comboUsers, "Loading");
            this.comboUsers.LoadingMessage = loadingText;

            comboDB.OffsetX = 2;
            comboDB.OffsetY = 2;
            comboUsers.OffsetX = 2;
            comboUsers.OffsetY = 2;
        }

        /// <summary>
        /// Refresh clears the browsing cache for the selected database and user, then calls
        /// Refresh(false) to rebind the grid while keeping the combos. Load does the first full
        /// fill and hides the real combo containers.
        /// </summary>
        private void vm_Action(object sender, ViewMaster.PageAction action)
        {
            switch (action)
            {
                case ViewMaster.PageAction.Refresh:
                    System.Diagnostics.Trace.WriteLine("Full refresh", _cat);
                    // The cache is keyed by the selected database value, and only the selected
                    // user's browsing data is reset.
                    CacheHelper ch = new CacheHelper(this.Context, comboDB.SelectedValue);
                    ch.ResetBrowsing(comboUsers.Value);

                    //Refresh
                    Refresh(false);
                    break;

                case ViewMaster.PageAction.Load:
                    System.Diagnostics.Trace.WriteLine("Delayed loading store page", _cat);
                    Refresh(true);
                    FixComboBug(true);
                    break;

                case ViewMaster.PageAction.DefaultButton:
                    System.Diagnostics.Trace.WriteLine("Default button", _cat);
                    ConversationsList.InvokeDefaultButton();
                    break;
            }
        }

        /// <summary>
        /// Traces the error. When a ViewMaster is present, it builds the master's display script
        /// and attaches it to the list so the browser shows the warning; with any other master the
        /// error is only traced.
        /// </summary>
        private void ConversationsList_Exception(object sender, Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Warning: exception from Conversations list: " + se.Message, _cat);
            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                string script = vm.GetDisplayExceptionScript(se);
                ConversationsList.AttachClientScript(script);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no ViewMaster, so markup that embeds these scripts
        /// gets no script. The two methods below work the same way.
        /// </summary>
        protected string GetHideWarningScript()
        {
            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                return vm.GetHideWarningScript();
            }
            return "";
        }

        protected string GetRequestStartScript()
        {
            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                return vm.GetRequestStartScript();
            }
            return "";
        }

        protected string GetRequestEndScript()
        {
            ViewMaster vm = this.Master as ViewMaster;
            if (vm != null)
            {
                return vm.GetRequestEndScript();
            }
            return "";
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Loading store page", _cat);
            // Resets the combo workaround on every load; the master's Load action turns it back on
            // after a delayed refresh.
            FixComboBug(false);
            
            if (delayedLoad)
            {
                return;
            }
            
            // Fills the page only on the first request, and skips requests whose query string
            // starts with "rcbID", case-insensitively.
            if (!this.Page.IsPostBack && !this.Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
            {
                Refresh(true);                
            }
        }

        /// <summary>
        /// When true, hides the database and user containers with inline styles and shows
        /// plhComboFix; when false, clears the styles and hides the placeholder.
        /// </summary>
        protected void FixComboBug(bool applyFix)
        {
            if (applyFix)
            {
                divDb.Attributes["style"] = "display:none";
                divUsers.Attributes["style"] = "display:none";
                plhComboFix.Visible = true;
            }
            else
            {
                divDb.Attributes["style"] = "";
                divUsers.Attributes["style"] = "";
                plhComboFix.Visible = false;
            }
        }

        /// <summary>
        /// With resetCombos true, refills both combos and decides which lists are shown. In every
        /// case it points the users callback at the selected database and rebinds the grid.
        /// </summary>
        protected void Refresh(bool resetCombos)
        {
            // The call context is disposed in finally, so it is released even if binding a combo
            // throws.
            AdaCallContext context = AdaCallContext.Enter(false);

            try
            {
                System.Diagnostics.Trace.WriteLine("Refresh", _cat);

                if (resetCombos)
                {
                    // Connections combo
                    int totalConnections = ConnectionsListBind();

                    // Users combo
                    UsersListBind();

                    bool accessWarning = false;

                    // The user list is shown only to full-access users or to users with at least
                    // one subordinate.
                    if (AdaHelper.IsFullAccess || AdaHelper.CurrentUser.GetSubordinates().Length > 0)
                    {
                        accessWarning = true;
                    }
                    divUsers.Visible = txtUserList.Visible = accessWarning;
                    // Example: one visible connection and no subordinates hides both lists and
                    // plhLists; three visible connections show the database list even when the
                    // user list stays hidden.
                    divDb.Visible = txtDBList.Visible = (totalConnections > 1 ? true : accessWarning);
                    plhLists.Visible = divDb.Visible || divUsers.Visible;
                }
            }
            finally
            {
                if (context != null)
                    context.Dispose();
            }

            if (!string.IsNullOrEmpty(comboDB.SelectedValue))
            {
                // The users combo loads its items from UsersStreamer.aspx, filtered by the
                // selected database value.
                comboUsers.ExternalCallBackPage = "UsersStreamer.aspx?db=" + comboDB.SelectedValue;
            }

            ReloadGrid();
        }

        protected void ReloadGrid()
        {
            // Binding needs both a user value and a database selection; if either is empty, the
            // list keeps its previous data.
            if (!string.IsNullOrEmpty(comboUsers.Value) &&
                !string.IsNullOrEmpty(comboDB.SelectedValue))
            {
                ConversationsList.User = comboUsers.Value;
                ConversationsList.ConnectionId = comboDB.SelectedValue;
                ConversationsList.ConnectionName = comboDB.SelectedItem.Text;
                ConversationsList.DataBind();
            }
        }

        /// <summary>
        /// Puts the current identity into the users combo as "DisplayName (Name)", with its Guid as
        /// the value. This expects Thread.CurrentPrincipal.Identity to be an AdaIdentity; any other
        /// type makes the cast throw.
        /// </summary>
        private void UsersListBind()
        {
            string txt = string.Format("{0} ({1})",
                ((AdaIdentity)(Thread.CurrentPrincipal.Identity)).DisplayName,
                ((AdaIdentity)(Thread.CurrentPrincipal.Identity)).Name);

            comboUsers.Text = txt;
            comboUsers.Value = ((AdaIdentity)(Thread.CurrentPrincipal.Identity)).Guid;
        }

        protected void comboUsers_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            ReloadGrid();
        }

        /// <summary>
        /// Returns every configured database and sets activeDatabase to the one whose Guid matches
        /// the stored active Guid for the message type, ignoring case. On an exception it reports
        /// the error and returns whatever was loaded, the empty array if Databases itself failed,
        /// with activeDatabase left null.
        /// </summary>
        private Database[] LoadDatabases(MessageType mt, out Database activeDatabase)
        {
            System.Diagnostics.Trace.WriteLine("Load databases", _cat);

            activeDatabase = null;
            Database[] dbs = new Database[0];

            try
            {
                dbs = StoreSettings.Databases;

                // load the current connection
                string activeDbGuid = StoreSettings.GetActiveDatabase(mt);

                // find the config for the current connection
                for (int i=0; i<dbs.Length; i++)
                {
                    if (activeDbGuid.Equals(dbs[i].Guid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        activeDatabase = dbs[i];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error: LoadDatabases " + e.ToString(), _cat);
                DisplayException(e);
            }

            System.Diagnostics.Trace.WriteLine("Load DB total:" + dbs.Length, _cat);
            return dbs;
        }

        /// <summary>
        /// Fills the database combo with the visible databases only and returns how many there are.
        /// index counts only added items, so activeIndex is a combo position. Example: A hidden, B
        /// visible, C visible and active gives items B(0) and C(1), with activeIndex 1.
        /// </summary>
        private int ConnectionsListBind()
        {
            Database activeDB = null;
            MessageType mt = MessageType.Eml;
            Database[] dbsConfig = LoadDatabases(mt, out activeDB);

            string activeDBGuid = "";
            if (activeDB != null)
            {
                activeDBGuid = activeDB.Guid;
            }

            System.Diagnostics.Trace.WriteLine("ActiveDB " + activeDBGuid, _cat);

            int totalConnections = 0;
            foreach (Database db in dbsConfig)
            {
                if (db.Visible)
                {
                    totalConnections++;
                }
            }

            // Fill combo with databases
            comboDB.Items.Clear();
            int activeIndex = -1;
            int index = 0;
            foreach( Database db in dbsConfig )
            {
                if ( db.Visible )
                {
                    // Add database to combo
                    RadComboBoxItem item = new RadComboBoxItem();
                    item.Text = db.DatabaseName;
                    item.Value = db.Guid;
                    if ( db.Guid.Equals( activeDBGuid, StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        activeIndex = index;
                    }
                    comboDB.Items.Add( item );
                    index++;
                }
            }

            // Select the combo element corresponding to the last known active connection
            if ( activeIndex != -1 && activeIndex < comboDB.Items.Count )
            {
                comboDB.SelectedIndex = activeIndex;
            }
            else
            {
                // Falls back to the first item when the active database is hidden or was not
                // found.
                comboDB.SelectedIndex = 0;
            }
            
            return totalConnections;
        }

        protected void comboDB_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // The grid is rebound with the new database first; the users callback page is updated
            // afterwards.
            ReloadGrid();
            if (!string.IsNullOrEmpty(comboDB.SelectedValue))
            {
                comboUsers.ExternalCallBackPage = "UsersStreamer.aspx?db=" + comboDB.SelectedValue;
            }
        }

        protected override void RaisePostBackEvent(IPostBackEventHandler source, string eventArgument)
        {
            // The base handler runs first, so control events fire before the custom argument is
            // handled.
            base.RaisePostBackEvent(source, eventArgument);

            switch (eventArgument)
            {
                case "RefreshCurrentPage":
                    System.Diagnostics.Trace.WriteLine("RefreshCurrentPage requested", _cat);
                    CacheHelper ch = new CacheHelper(this.Context, comboDB.SelectedValue);
                    ch.ResetBrowsing(comboUsers.Value);
                    // Only the current page of the list is rebound, after the cached browsing data
                    // for the selected database and user is cleared.
                    this.ConversationsList.DataBindCurrentPage();
                    break;
            }
        }
    }
}
