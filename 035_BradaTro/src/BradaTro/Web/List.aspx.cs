/*
 * Shows an accounts grid for one database connection, chosen in a combo box built from the store's
 * list of databases. OnInit builds the settings helper from the request context and wires up the
 * events. If the master page is a ViewMaster, loading waits for its Load and Refresh actions;
 * otherwise Page_Load refreshes on the first request. Refresh rebuilds the combo when asked and
 * then always rebinds the grid from the combo's current selection. FixComboBug swaps the combo's
 * container for a placeholder, and errors from the grid or from loading databases go to the master
 * page for display.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.WebControls;
using LANDETRO.Common.Web.Localization;

using BradaTro.CS;
using BradaTro.Web.UserControls;


namespace BradaTro.Web
{
	public class AccountList : System.Web.UI.Page
	{
		/// <summary>
		/// Category passed to every Trace.WriteLine call in this page.
		/// </summary>
		const string _cat = "accounts";

		/// <summary>
		/// Set in OnInit when a ViewMaster hosts the page; Page_Load then returns early, and
		/// vm_Action does the loading instead.
		/// </summary>
		private bool delayedLoad = false;

		/// <summary>
		/// Created in OnInit, and StoreSettings reads through it, so it must exist before any
		/// Refresh call.
		/// </summary>
		private global::CSHelper _settings;

		protected System.Web.UI.WebControls.Image imgTop;
		protected Label txtTitle;
		protected StringsProvider StringsProvider1;
		protected Label txtDescription;
		protected StringsProvider StringsProvider2;
		protected PlaceHolder plhLists;
		protected Label txtDBList;
		protected HtmlGenericControl divDb;
		protected RadComboBox comboDB;
		protected Accounts AccountsGrid;
		protected PlaceHolder plhComboFix;
		protected StringsProvider StringsProvider3;

		private CSDatabases StoreSettings { get { return _settings.Store; } }


		///<summary>
		/// For errors to be displayed at the bottom of the frame
		///</summary>
		protected void DisplayException(Exception se)
		{
			// Without a ViewMaster master page the exception is not shown to the user.
			ViewMaster vm = (this.Master as ViewMaster);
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

			base.OnInit(e);

            // Built here so it is ready before Refresh runs, whether Refresh is reached from
            // Page_Load or from vm_Action.
            _settings = new CSHelper(Context);

			ViewMaster vm = (this.Master as ViewMaster);
			if (vm != null)
			{
				// The master page drives loading through Action events, and the combo is
				// registered with its AJAX handling.
				delayedLoad = true;
				vm.Action += new ViewMaster.ActionHandler(vm_Action);
				vm.AddAjaxControl(comboDB);
			}

			// Grid errors are traced under this page's category and then passed to the master page
			// for display.
			AccountsGrid.Exception += new Accounts.ExceptionHandler(AccountsGrid_Exception);

			//we need to 'fix' some of the offset, otherwise the combo returns 'page doesn't exist'
			//there are placeholders inbetween to keep the page loaded properly.
			comboDB.OffsetX = 2;
			comboDB.OffsetY = 2;
		}

		void AccountsGrid_Exception(object sender, Exception se)
		{
			System.Diagnostics.Trace.WriteLine("Warning: exception from acclist: " + se.Message, _cat);
			DisplayException(se);
		}


		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}

		/// <summary>
		/// Refresh keeps the current combo items and selection and only rebinds the grid. Load also
		/// rebuilds the combo and then applies the combo fix. Other actions are ignored.
		/// </summary>
		void vm_Action(object sender, ViewMaster.PageAction action)
		{
			switch (action)
			{
				case ViewMaster.PageAction.Refresh:
                    //Just refresh the grid
					System.Diagnostics.Trace.WriteLine("Full refresh", _cat);
					Refresh(false);
					break;

				case ViewMaster.PageAction.Load:
					System.Diagnostics.Trace.WriteLine("Delayed loading search page", _cat);
					Refresh(true);
					FixComboBug(true);
					break;
			}
		}


		protected void Page_Load(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Loading accounts page", _cat);

            // Puts the combo container back to its shown state on every load; only the delayed
            // Load action applies the fix again.
            FixComboBug(false);

            if (delayedLoad)
                return;

              // Loads only on a first, non-postback request whose query string does not start with
              // "rcbID" (case-insensitive); in every other case this method leaves the page
              // unbound.
              if (!Page.IsPostBack && !Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
                Refresh(true);

        }

		protected void Refresh(bool resetCombos)
		{
			// The whole refresh runs inside an AdaCallContext entered with false, which is
			// disposed when the using block ends.
			using (BradaTro.Ada.Security.AdaCallContext ac = BradaTro.Ada.Security.AdaCallContext.Enter(false))
			{
                System.Diagnostics.Trace.WriteLine("Refresh", _cat);
                int count = 0;
                if (resetCombos)
                {
                    count = ConnectionsListBind();
                    // The combo area is shown only when there are two or more visible databases;
                    // with one, it is hidden and the grid still binds to that single item.
                    plhLists.Visible = ( count > 1);
                }
                // Runs whether or not the combo was rebuilt, and uses whatever the combo currently
                // has selected.
                ReloadGrid();
            }
        }

        /// <summary>
        /// With true, the combo container is hidden and the placeholder shown, but only when the
        /// list area is visible; with false, both go back to their default state.
        /// </summary>
        protected void FixComboBug(bool applyFix)
        {
            if (applyFix)
            {
                if ( plhLists.Visible )
                {
                    divDb.Attributes["style"] = "display:none";
                    plhComboFix.Visible = true;
                }            
            }
            else
            {
                divDb.Attributes["style"] = "";
                plhComboFix.Visible = false;
            }
        }

        #region lists

		/// <summary>
		/// Load databases from the store settings
		/// </summary>
		/// <param name="mt">Message type: internal/external</param>
		BradaTro.CS.Database[] LoadDatabases(BradaTro.CS.MessageType mt, out BradaTro.CS.Database activeDatabase)
		{
			// If reading the store throws, the error is shown and the array read so far is
			// returned: an empty array if Databases failed, or the full array with a null active
			// database if the lookup failed.
			System.Diagnostics.Trace.WriteLine("Load databases", _cat);
			
			activeDatabase = null;
			Database[] databases = new Database[0];
			try
			{
				databases = StoreSettings.Databases;

				string aDatabaseId = StoreSettings.GetActiveDatabase(mt);

				System.Diagnostics.Trace.WriteLine("Load databases, active: " + aDatabaseId, _cat);

				
				for (int i = 0; i < databases.Length; i++)
				{
					// The GUID match ignores case, and the first matching database wins.
					if (aDatabaseId.Equals(databases[i].Guid, StringComparison.InvariantCultureIgnoreCase))
					{
						activeDatabase = databases[i];
						break;
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: LoadDatabases " + ex, _cat);
				DisplayException(ex);
			}

            System.Diagnostics.Trace.WriteLine("Load DB total:" + databases.Length, _cat);

			return databases;
		}
		/// <summary>
		/// Load combo with connections
		/// </summary>
		int ConnectionsListBind()
		{
			Database activeDB;

            //force 'internal' - we do not allow 'external' connections in the new UI, users have to do *something* :)
			MessageType mt = MessageType.Eml;
			// Always asks for the active database of the Eml message type.
			Database[] dbs = LoadDatabases(
				mt,
				out activeDB);

            // When there is no active database, no item gets preselected below and the combo falls
            // back to its first item.
            string guid = "";
			if (activeDB != null)
			    guid = activeDB.Guid;

			System.Diagnostics.Trace.WriteLine("ActiveDB " + guid, _cat);

			// Hidden databases are neither counted nor added to the combo, so this count equals
			// the number of combo items.
			int visibleCount = 0; //display list only if the number is two or more
			foreach (Database dbx in dbs)
			{
				if (dbx.Visible)
					visibleCount++;
			}

			Telerik.WebControls.RadComboBoxItem item;
			int selectedIdx = -1;

			comboDB.Items.Clear();
			// Counts only the items actually added, so selectedIdx is a combo index, not an index
			// into dbs. For example, with dbs = [A hidden, B, C active], C gets index 1, not 2.
			int itemIdx = 0;
			for (int i = 0; i < dbs.Length; i++)
			{
			    if (dbs[i].Visible)
			    {
			        item = new Telerik.WebControls.RadComboBoxItem {
			            Text = dbs[i].DatabaseName,
			            Value = dbs[i].Guid
			        };
			        if (dbs[i].Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
			            selectedIdx = itemIdx;
			        comboDB.Items.Add(item);
			        itemIdx++;
			    }
			}

            //select DB
            if (selectedIdx != -1 && selectedIdx < comboDB.Items.Count)
                comboDB.SelectedIndex = selectedIdx;
            else if (comboDB.Items.Count > 0)
                comboDB.SelectedIndex = 0;

		    return visibleCount;
		}

		#endregion lists

		#region grid control
		/// <summary>
		/// When a user changes the connection in the combo
		/// </summary>
		protected void comboDB_SelectedIndexChanged(object o, Telerik.WebControls.RadComboBoxSelectedIndexChangedEventArgs e)
		{
            // A change of selection only rebinds the grid; the combo itself is left as it is.
            ReloadGrid();
        }

		/// <summary>
		/// Rebind the grid using the selected connection info
		/// </summary>
        protected void ReloadGrid()
        {
            //just redraw the grid
            System.Diagnostics.Trace.WriteLine("Reload grid, dn: " + comboDB.SelectedValue, _cat);
            // The selected value is the database GUID set in ConnectionsListBind. The name is sent
            // as an empty string when nothing is selected.
            AccountsGrid.ConnectionId = comboDB.SelectedValue;
            //copy the grid name too in case the user only lists the accounts
            AccountsGrid.ConnectionName = comboDB.SelectedItem != null ? comboDB.SelectedItem.Text : ""; //connection name
            AccountsGrid.DataBind();
        }
		#endregion grid control
	}
}
