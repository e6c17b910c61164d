/*
 * Shows one mailbox or one of its folders. On the first request it takes the mailbox GUID and
 * folder codes from the raw URL through MailHelper, checks that the current user may open that
 * mailbox, then finds the folder's display name and icon in the mailbox XML. The results list is
 * bound only later, when the master page raises its Action event: Load and Refresh both call
 * Refresh, which runs the access check again before binding. Failures are traced under one
 * category and shown through the ViewMaster. The script getters hand back the master page's
 * scripts, or an empty string when the master is not a ViewMaster.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BradaTro.Ada.Security;
using BradaTro.Web.Code;


namespace BradaTro.Web
{
	/// <summary>
	/// Used to display email messages within a mailbox
	/// </summary>
	public class Mailbox : System.Web.UI.Page
	{
		/// <summary>
		/// Trace category used by every message this page writes.
		/// </summary>
		private const string _cat = "mailbox";

		protected System.Web.UI.WebControls.Image imgTop;
		protected System.Web.UI.WebControls.Label txtTitle;
		protected System.Web.UI.WebControls.Label txtMailbox;
		protected System.Web.UI.WebControls.Button ClearCache;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtDescription;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
		protected System.Web.UI.WebControls.PlaceHolder plhResults;
		protected UserControls.mailbox_folder_results ResultsList;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

		/// <summary>
		/// Icon file under img/, applied to imgTop at the end of Page_Load. On postbacks the
		/// special-folder choice is not recomputed, so this default subfolder icon is what shows.
		/// </summary>
		private string _FolderIconImg = "mailbox_sub_folder32.gif";

		#region Scripts
		/// <summary>
		/// This function attempts to find a ViewMaster and calls its GetHideWarningScript() method
		/// </summary>
		/// <returns>The script returned by the master page</returns>
		protected string GetHideWarningScript()
		{
			// An empty string lets the markup emit no script when the page runs without a
			// ViewMaster.
			ViewMaster vm = this.Master as ViewMaster;
			if (vm != null) { return vm.GetHideWarningScript(); }
			return "";
		}

		/// <summary>
		/// This function attempts to find a ViewMaster and calls its GetRequestStartScript() method
		/// </summary>
		/// <returns>The script returned by the master page</returns>
		protected string GetRequestStartScript()
		{
			ViewMaster vm = this.Master as ViewMaster;
			if (vm != null) { return vm.GetRequestStartScript(); }
			return "";
		}

		/// <summary>
		/// This function attempts to find a ViewMaster and calls its GetRequestEndScript() method
		/// </summary>
		/// <returns>The script returned by the master page</returns>
		protected string GetRequestEndScript()
		{
			ViewMaster vm = this.Master as ViewMaster;
			if (vm != null) { return vm.GetRequestEndScript(); }
			return "";
		}
		#endregion


		#region Events
		/// <summary>
		/// This function does the required initialisation
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// Any failure in initialisation is traced and shown as the localized
			// DataPreparationFailure message instead of propagating.
			try
			{
				((ISupportInitialize)this.StringsProvider1).BeginInit();
				((ISupportInitialize)this.StringsProvider1).EndInit();
				((ISupportInitialize)this.StringsProvider2).BeginInit();
				((ISupportInitialize)this.StringsProvider2).EndInit();
				((ISupportInitialize)this.StringsProvider3).BeginInit();
				((ISupportInitialize)this.StringsProvider3).EndInit();
				//	
				// Set the ExceptionHandler delegate of the ResultsList
				//
				base.OnInit(e);
				// Exceptions raised by the results control go to SearchResults_Exception, which
				// turns them into client script rather than failing the request.
				this.ResultsList.Exception += new UserControls.mailbox_folder_results.ExceptionHandler(SearchResults_Exception);
				//
				// Hook events
				//
				ViewMaster vm = Master as ViewMaster;
				if (vm != null)
				{
					// The master page's actions drive data loading; see vm_Action for which
					// actions rebind the grid.
					vm.Action += new ViewMaster.ActionHandler(vm_Action);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
				DisplayException(new Exception(StringsProvider1.GetString(this, "DataPreparationFailure")));
			}
		}

		public void UpdateTree()
		{
			string script = @"parent.window.AjaxAction('Refresh');";
			// RegisterStartupScript ignores a second registration with the same type and key, so
			// calling this twice in one request emits the script once.
			this.ClientScript.RegisterStartupScript(typeof(String), "populateFields",script, true);
		}

		/// <summary>
		/// This event fires when Page is loaded. Is used to load mailbox friendly name
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
			string strRawURL = "";				// Store raw URL which contains the mailbox GUID
			string[] foldersList = null;		// To store the hierachy of the folder
			ViewMaster vm = null;				// To store the viewmaster object
			System.Xml.XmlDocument xmlMailDoc = null;	// XML File loaded into this object

			// The URL parsing, access check and folder lookup run only on the first request;
			// postbacks go straight to the icon assignment.
			if(!Page.IsPostBack)
			{
				
				MailHelper mhelp = null;    // Mail helper
				try
				{
					try
					{
						mhelp = new MailHelper(this.Context);                  // Instantiate the mail helper
						// Returns the mailbox GUID and fills foldersList with the folder codes
						// from the URL, outermost first, as the XPath built below expects.
						strRawURL = mhelp.GetMailboxGUIDFromURL(Request.RawUrl, out foldersList);       // Get the mailbox GUID from URL
						xmlMailDoc = mhelp.getMailboxXMLValue(strRawURL);      // Read the XML data structure for the particular mailbox
					}
					catch(Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Error: While GetMailboxGUIDFromURL() getting folder structure Refresh(). Details: " + ex.Message, _cat);
						// The detail is replaced by a generic message; the outer catch then shows
						// the localized failure to the user.
						throw new Exception("Exception while getting folder structure");
					}
				
					
					// Check if user is allowed to access the mailbox
					if(!userAllowedToAccessMailbox(strRawURL))
					{
						vm = this.Master as ViewMaster;
						if (vm != null)
						{
							vm.DisplayMessage(StringsProvider1.GetString(this,"UserNotAllowedWarning"));
						}
						ResultsList.Visible = false;
						txtTitle.Visible = false;
						return;
					}

					ResultsList.Visible = true;
					txtTitle.Visible = false;

					//
					// If request is for mailbox only
					//
					if(foldersList.Length <= 0)
					{
						try
						{
							System.Diagnostics.Trace.WriteLine("Info: Mailbox for user \"" + txtMailbox.Text + "\" being read in Refresh().", _cat);
						}
						catch(Exception ex)
						{
							System.Diagnostics.Trace.WriteLine("Error: While reading user mailbox name Refresh(). Details: " + ex.Message, _cat);
							throw new Exception("Exception While reading user mailbox name");
						}
					}
					else
					{
						//
						// If requeest for subfolder message
						//
						string strXPATH = "Mailbox";
						// Each code adds one nested Folder step, e.g. codes A and B give
						// Mailbox/Folder[@Code="A"]/Folder[@Code="B"].
						foreach(string folder in foldersList)
						{
							strXPATH += "/Folder[@Code=\"" + folder.Trim() + "\"]";
						}

						System.Diagnostics.Trace.WriteLine("INFO: XPATH query called to find mailbox folder " + strXPATH + ".", _cat);
						System.Xml.XmlNodeList xmlList = xmlMailDoc.SelectNodes(strXPATH);
						if(xmlList != null)
						{
							// No matching node means the folder is gone from the XML; the parent
							// frame is told to select the parent mailbox node and loading stops.
							if(xmlList[0] != null)
							{
								// The name is HTML-encoded and its spaces turned into non-breaking
								// ones, so "Old Mail" is shown as "Old&nbsp;Mail" on one line.
								txtMailbox.Text = HttpUtility.HtmlEncode(xmlList[0].Attributes["Name"].Value.Trim()).Replace(" ", "&nbsp;");
							}
							else
							{
								System.Diagnostics.Trace.WriteLine("Warning: Folder could not be found in XML file probably deleted.", _cat);
								this.ClientScript.RegisterStartupScript(typeof(String), "UpdateTree", "parent.window.SelectParentMailboxNode();", true);
								return;
							}
						}
						else
						{
							System.Diagnostics.Trace.WriteLine("Warning: Folder could not be found in XML file (NULL returned) probably deleted.", _cat);
							this.ClientScript.RegisterStartupScript(typeof(String), "UpdateTree", "parent.window.SelectParentMailboxNode();", true);
							return;
						}

						//
						// If folder is related to special mailboxes, we treat them as special mailboxes without
						// changing them
						//
						if(foldersList.Length == 1)
						{
							if(xmlList[0].Attributes["FolderType"].Value == "inbox")
							{
								_FolderIconImg = "mailbox_inbox_folder32.gif";
								txtMailbox.Text = mhelp.getLocalizedTreeValueDynamically("MailboxesInbox").Trim();
							}
							else if(xmlList[0].Attributes["FolderType"].Value == "sent")
							{
								_FolderIconImg = "mailbox_sent_folder32.gif";
								txtMailbox.Text = mhelp.getLocalizedTreeValueDynamically("MailbooxesSentItems").Trim();
							}
							else if(xmlList[0].Attributes["FolderType"].Value == "deleted")
							{
								_FolderIconImg = "mailbox_del_folder32.gif";
								txtMailbox.Text = mhelp.getLocalizedTreeValueDynamically("MailbooxesDeletedItems").Trim();
							}
							else
							{
								_FolderIconImg = "mailbox_sub_folder32.gif";
							}
						}
					}
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: During PageLoad(). Details: " + ex.Message, _cat);
					DisplayException(new Exception(StringsProvider1.GetString(this, "DataPreparationFailure")));
				}
				finally
				{
					// Drops the helper reference whether loading succeeded, failed or returned
					// early.
					mhelp = null;
				}
			}

			imgTop.ImageUrl = "img/" + _FolderIconImg;
		}

		protected override void OnPreRender(EventArgs e)
		{
			ViewMaster vm = Master as ViewMaster;

			try
			{
				//
				// Tell the viewmaster which controls will cause a postback and which should be done via ajax.
				//
				if (vm != null) 
				{
					// Every control the results list reports as causing a postback is registered
					// with the master page as an ajax control, before the base PreRender runs.
					foreach(Control c in ResultsList.GetPostbackControls()) 
					{
						vm.AddAjaxControl(c); 
					}
				}

				//
				// Dont forget to call Base classes prerender
				//
				base.OnPreRender (e);
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While pre-rendering page while adding ajax controls, Details: " + ex.Message, _cat);
				DisplayException(new Exception(StringsProvider1.GetString(this, "DataPreparationFailure")));
			}
		}

		/// <summary>
		/// Traces the error from the results list and attaches the master page's display-exception
		/// script to that list, so the message appears in the browser. Without a ViewMaster it is
		/// only traced.
		/// </summary>
		private void SearchResults_Exception(object sender, Exception se)
		{
			ViewMaster vm = Master as ViewMaster;

			try
			{
				System.Diagnostics.Trace.WriteLine("Warning: exception from search results: " + se.Message, _cat);
				//
				// Get the Client-Side script required to handle the exception from the ViewMaster
				//
				if (vm != null)
				{
					string script = vm.GetDisplayExceptionScript(se);
					ResultsList.AttachClientScript(script);
				}

			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While attaching exception script to grid, Details: " + ex.Message, _cat);
				DisplayException(new Exception(StringsProvider1.GetString(this, "DataPreparationFailure")));

			}
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// This function attempts to find a VM and displays the exception message
		/// </summary>
		/// <param name="se"></param>
		protected void DisplayException(Exception se)
		{
			// Does nothing when the master page is not a ViewMaster.
			ViewMaster vm = Master as ViewMaster;
			if (vm != null) { vm.DisplayException(se); }
		}

		/// <summary>
		/// This function checks if user has rights to access mailbox
		/// </summary>
		/// <param name="strUserMailboxGUID"></param>
		/// <returns>bool</returns>
		private bool userAllowedToAccessMailbox(string strUserMailboxGUID)
		{
			AdaIdentity adaCurrentUser = null;					// The current adaidentity
			AdaIdentity[] adaSubordinates=null;					// Subordinates returned by AD

			try
			{
				adaCurrentUser = (AdaIdentity) global::AdaHelper.CurrentUser.Identity;

				//
				// User opening his own mailbox
				//
				if(adaCurrentUser.Guid.Equals(strUserMailboxGUID.Trim(),StringComparison.InvariantCultureIgnoreCase))
				{
					System.Diagnostics.Trace.WriteLine("User trying to access his own mailbox", _cat);
					return(true);
				}

				//
				// Switch the call context
				//
				using (AdaCallContext callContext = AdaCallContext.Enter(false))
				{
					//
					// Full Acess, do not incur an AD call to get subordinates
					//
					if(global::AdaHelper.IsFullAccess)
					{
						System.Diagnostics.Trace.WriteLine("Full access user opens mailbox", _cat);
						return(true);
					}

					//
					// Other peoples mailboxes
					//
					AdaPrincipal adaPrincipal=System.Threading.Thread.CurrentPrincipal as AdaPrincipal;
					adaSubordinates = adaPrincipal.GetSubordinates();

				if(adaSubordinates != null)
				{
					//
					// If subordinates exist
					//
					if(adaSubordinates.Length > 0)
					{
						foreach(AdaIdentity adaID in adaSubordinates)
						{
							// Access to another mailbox is granted only when its GUID matches one
							// of the subordinates, compared without regard to case.
							if(adaID.Guid.Equals(strUserMailboxGUID,StringComparison.InvariantCultureIgnoreCase))
							{
								System.Diagnostics.Trace.WriteLine("User with access to mailbox opens it", _cat);
								return(true);
							}
						}
					}
					//
					// Subordinates do not exist but user is not the highest authority
					//
					else
					{
						System.Diagnostics.Trace.WriteLine("User with no access to subordinates tried accessing mailbox", _cat);
						return(false);
					}
				}
				//
				// Subordinates do not exist but user is not the highest authority
				//
				else
				{
					System.Diagnostics.Trace.WriteLine("User with no access to subordinates tried accessing mailbox", _cat);
					return(false);
				}
				}// end using

				
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While checking if user has access to mailbox, Details: " + ex.Message, _cat);
				throw new Exception("An error occurred while checking if user has access to mailbox");
			}
			System.Diagnostics.Trace.WriteLine("User does not have access to specific subordinate mailbox", _cat);
			return(false);

		}

		/// <summary>
		/// This function creates the given folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void AddButton_Click(object sender, EventArgs e)
		{
			MailHelper mhelp=new MailHelper(this.Context);                  // Mailhelper object
			string strRawURL = mhelp.GetMailboxGUIDFromURL(Request.RawUrl); // Get the mailbox GUID from URL
			mhelp.setMailboxXMLValue(strRawURL,null);				// Null value given so as to force a fresh read
			mhelp=null;
		}

		/// <summary>
		/// Called on every Load or Refresh action, including postbacks, so the access check is
		/// repeated here before binding. Errors are rethrown as generic exceptions for vm_Action to
		/// report.
		/// </summary>
		protected void Refresh()
		{
			try
			{
				//
				// Only show the messages of a mailbox the user may access
				//
				MailHelper mhelp = new MailHelper(this.Context);
				string strMailboxGUID = mhelp.GetMailboxGUIDFromURL(Request.RawUrl);
				if (!userAllowedToAccessMailbox(strMailboxGUID))
				{
					ResultsList.Visible = false;
					return;
				}

				//
				// Update the grid
				//
				ResultsList.DataBind();
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: During Refresh(). Details: " + ex.Message, _cat);
				throw new Exception("An error occurred while refreshid datagrid");
			}
		}
		#endregion

		#region ViewEvents
		/// <summary>
		/// Refresh clears the cached mailbox XML and then rebinds. Load rebinds using whatever is
		/// cached. DefaultButton is only traced, and any other action is ignored.
		/// </summary>
		private void vm_Action(object sender, ViewMaster.PageAction action)
		{
			MailHelper mhelp=null;
      try
			{
        switch (action)
				{
          case (ViewMaster.PageAction.Refresh):
						System.Diagnostics.Trace.WriteLine("Full refresh", _cat);
						mhelp=new MailHelper(this.Context);                                   // Instantiate MailHelper
						mhelp.setMailboxXMLValue(mhelp.GetMailboxGUIDFromURL(Request.RawUrl), null); // Get mailbox GUID from URL and clear cached XML
						mhelp=null;                                                     // Destroy mailhelper
						System.Diagnostics.Trace.WriteLine("Info: XML file in cache is cleared ", _cat);
						Refresh();
						break;
					case (ViewMaster.PageAction.Load):
						System.Diagnostics.Trace.WriteLine("Delayed loading search page", _cat);
            Refresh();
						break;
          case (ViewMaster.PageAction.DefaultButton):
						System.Diagnostics.Trace.WriteLine("Default button", _cat);
            break;
				}
			} 
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While handling view master action, Details: " + ex.Message, _cat);
				DisplayException(new Exception(StringsProvider1.GetString(this, "DataPreparationFailure")));
			}
		}
		#endregion

	}

}
