namespace BradaTro.Mar6Admin.ManagementUI.Controls
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
        
	/// <summary>
	///		Summary description for dbselect.
	/// </summary>
	public class Pages_db_dbselect : System.Web.UI.UserControl, IDatabaseWizardPage
	{
		protected System.Web.UI.WebControls.Label lblNote;
		protected System.Web.UI.WebControls.Label lblDatabase;
		protected System.Web.UI.WebControls.RadioButtonList dbList;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		private IDatabaseHostPage hostPage;

		#region IDatabaseWizardPage interface implementation

		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
			base.OnInit(e);
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Changing the selected database discards the host page's stored schema details.
		/// </summary>
		protected void dbList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			hostPage.SchemaDetails = null;
		}


		/// <summary>
		/// Called after the wizard has successfully created an instance of the page
		/// to allow the wizard to store a reference to a base host class
		/// </summary>
		/// <param name="host"></param>
		public void InitPage(IDatabaseHostPage host)
		{
			hostPage = host;
		}

		/// <summary>
		/// Called when the wizard needs to display the page.  This method
		/// allows a page to perform any initial display steps, such as
		/// retrieving data, setting data bindings, etc.
		/// </summary>
		public void DisplayPage()
		{
            // if it is for BradaTro 3.x then display message
            if (Request.QueryString["dbtype"].Equals("bradatro3", StringComparison.InvariantCultureIgnoreCase))
            {
                // For the "bradatro3" database type, a note is shown on the page.
                lblNote.Text = StringsProvider1.GetString("/db_dbselect_ascx..NoteSelectBradaTro3DB");
            }

			// get the database names                        
			if (Session["DatabaseDetails"] != null)
			{
				global::Store.Management.DatabaseDetails[] dbDetails = (global::Store.Management.DatabaseDetails[])Session["DatabaseDetails"];

				string[] dbLists = new string[dbDetails.Length];
				for (int count = 0; count < dbDetails.Length; count++)
				{
					// Each item is shown as "name (size)", with the name HTML-encoded. PersistData
					// later strips the size back off this text.
					dbLists[count] = HttpUtility.HtmlEncode(dbDetails[count].DbName) + " (" + dbDetails[count].Size + ")";
				}

				dbList.DataSource = dbLists;
				dbList.DataBind();

				// update our custom css settings for the dynamic list items
				foreach (ListItem item in dbList.Items)
				{
					// Items are bound dynamically, so the highlight script and style are attached
					// after every bind.
					item.Attributes.Add("onmouseover", "this.className='radio_button radio_button_highlight'");
					item.Attributes.Add("onmouseout", "if (ElementInFocus != this) {this.className='radio_button';}");					
					item.Attributes.Add("style","font-weight:normal;");
				}

				// check if database is set
				if (System.Convert.ToInt32(Request.QueryString["dblocid"]) == -1 && string.IsNullOrEmpty(hostPage.SqlConfigDbo.SqlConfiguration.Database))
				{
					// force them to select something
					if (dbList.Items.Count > 0)
						dbList.SelectedIndex = 0;
				}
				else
				{
					// select the corresponding entry
					if (dbList.Items.Count > 0)
					{
						try
						{
							foreach  (ListItem itm in dbList.Items)
							{
								// Matching is by the item text without the size, and the first item
								// whose name equals the configured name is selected.
								if (itm.Text.Substring(0, itm.Text.LastIndexOf("(") - 1) == hostPage.SqlConfigDbo.SqlConfiguration.Database.Trim())
								{
									itm.Selected = true;
                                    break;
								}
							}
						}
						catch (Exception)
						{
							// If the lookup fails, or nothing matches (see below), the first item
							// is selected, so a non-empty list always has a selection.
							dbList.SelectedIndex = 0;
						}
						if (dbList.SelectedIndex == -1)
							dbList.SelectedIndex = 0;
					}
				}
			}
		}

		/// <summary>
		/// Called when the wizard needs to determine if the page is complete and
		/// that the user may advance.  To disallow advancement, return false.
		/// When returning false, it is the page's responsibility to display
		/// an error message describing why the user cannot advance.
		/// </summary>
		/// <returns>True if the wizard can advance, otherwise, False</returns>
		public bool ValidatePage()
		{
			try
			{

				// make sure something is selected
				if (dbList.SelectedIndex < 0)
				{
                    hostPage.ShowErrorMessage(StringsProvider1.GetString("/db_dbselect_ascx..ErrorNoDBSelected"));
					return false;
				}
			}
			catch (Exception)
			{
                hostPage.ShowErrorMessage(StringsProvider1.GetString("/db_dbselect_ascx..ErrorNoDBSelected"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Called after DestroyPage, this method is intended for saving page data before
		/// being destroyed.
		/// </summary>
		public void PersistData()
		{
			// The server name is looked up with the configured credentials inside an
			// AdaCallContext scope. This happens before the selected database name is written.
			Config sqlData = hostPage.SqlConfigDbo;

			using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
			{
				// Get Server name for the selected database
				sqlData.SqlConfiguration.ServerName = hostPage.StoreManagement.GetServerName(hostPage.GetConnectionString(hostPage.SqlConfigDbo.SqlConfiguration.AuthenticationType, hostPage.SqlConfigDbo.SqlConfiguration.Login, hostPage.SqlConfigDbo.SqlConfiguration.Password, true), hostPage.SchemaDetails);
			}

			// get the database selected
			if (dbList.SelectedIndex >= 0)
			{
				// extract the db name without the size
				sqlData.SqlConfiguration.Database = dbList.SelectedValue.Substring(0, dbList.SelectedValue.LastIndexOf("(") - 1);
			}
			hostPage.SqlConfigDbo = sqlData;
		}
		#endregion
	}
}
