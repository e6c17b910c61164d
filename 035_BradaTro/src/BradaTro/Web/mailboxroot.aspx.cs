/*
 * Shows the folder tree of one mailbox, picked by a GUID in the request URL, after checking that
 * the current user may see it. A URL containing "guid" gives a compact popup with 16-pixel icons
 * and node values that are backslash-separated folder paths. Any other URL gives the full page,
 * with 32-pixel icons, titles and node values that are mailbox.aspx links. Page_Load resolves the
 * owner into strUserGuid and strUserFullName and picks the header icon. The tree is built only
 * when the ViewMaster master raises Load or Refresh, through InitialisePage, LoadTree and the
 * recursive manageChildNodes, which ask GetFolderName, GetFolderIcon and GetFolderCode for each
 * node's label, icon and path segment.
 */
using System;
using System.Xml;
using Telerik.WebControls;

namespace BradaTro.Web
{
	public class mailboxroot : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Image imgTop;
		protected System.Web.UI.WebControls.Label txtTitle;
		protected System.Web.UI.WebControls.Label txtDescription;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;
		protected System.Web.UI.WebControls.PlaceHolder plhMailboxFolders;
		protected Telerik.WebControls.RadTreeView RadTreeView1;
		protected System.Web.UI.WebControls.Label lblNoFolders;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		/// <summary>
		/// Trace category, also compared with a parent element's name: only folders directly under
		/// an element named mailbox, in any case, get the special inbox, sent and deleted handling.
		/// </summary>
		private const string _cat = "mailbox";

		/// <summary>
		/// Created at the start of Page_Load and InitialisePage and set back to null in their
		/// finally blocks, so LoadTree and manageChildNodes depend on running from InitialisePage
		/// while it is set.
		/// </summary>
		private BradaTro.Web.Code.MailHelper objMailHelper = null;
		/// <summary>
		/// True in popup mode. It selects 16-pixel icons, backslash path node values and the
		/// RemoveTopMenu script.
		/// </summary>
		private bool blnPopup = false;

		#region ViewMaster

		protected string GetHideWarningScript()
		{
			ViewMaster master = this.Master as ViewMaster;
			if(master != null)
			{
				return master.GetHideWarningScript();
			}
			return "";
		}

		protected string GetRequestStartScript()
		{
			ViewMaster master = this.Master as ViewMaster;
			if(master != null)
			{
				return master.GetRequestStartScript();
			}
			return "";
		}

		protected string GetRequestEndScript()
		{
			ViewMaster master = this.Master as ViewMaster;
			if(master != null)
			{
				return master.GetRequestEndScript();
			}
			return "";
		}

		/// <summary>
		/// Gives the popup the script that removes the top menu; the full page gets an empty
		/// string.
		/// </summary>
		protected string GetDisableMenuScript()
		{
			if(blnPopup)
			{
				return "RemoveTopMenu();";
			}
			return "";
		}

		#endregion

		#region page control - form events

		protected void Page_Load(object sender, System.EventArgs e)
		{
			string strTitle = "";

			try
			{
				objMailHelper = new BradaTro.Web.Code.MailHelper(this.Context);

				// IndexOf > 0 requires "guid" somewhere after the first character of the raw URL.
				// The helper then receives the URL with ?guid renamed to ?path, the form used on a
				// normal request.
				if(Request.RawUrl.IndexOf("guid") > 0)
				{
					ViewMaster master = this.Master as ViewMaster;
					txtTitle.Visible = false;
					txtDescription.Visible = false;
					imgTop.Visible = false;
					lblNoFolders.Visible = false;
					blnPopup = true;
					RadTreeView1.ShowLineImages = true;
					strUserGuid = objMailHelper.GetMailboxGUIDFromURL(this.Request.RawUrl.Replace("?guid", "?path"), out strUserFullName);
				}
				else
				{
					txtTitle.Visible = true;
					strUserGuid = objMailHelper.GetMailboxGUIDFromURL(this.Request.RawUrl, out strUserFullName);
				}
				// The localized FORMAT string receives the owner's full name as {0}. A failure
				// here or in the access check is reported only as the generic FoldersLoadFailure
				// text.
				strTitle = StringsProvider1.GetString(txtTitle,"FORMAT");
				txtTitle.Text = string.Format(strTitle, strUserFullName);
				
				// Only the header icon depends on the access result here; hiding the tree and
				// showing the warning happen later in InitialisePage.
				if(!userAllowedToAccessMailbox(strUserGuid))
				{
					if(blnPopup)
					{
						this.imgTop.ImageUrl = "img/mailbox_folder_invalid16.gif";
					}
					else
					{
						this.imgTop.ImageUrl = "img/mailbox_folder_invalid32.gif";
					}
				}
				else
				{
					if(blnPopup)
					{
						this.imgTop.ImageUrl = "img/mailbox_folder16.gif";
					}
					else
					{
						this.imgTop.ImageUrl = "img/mailbox_folder32.gif";
					}		
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While getting user full name and GUID in Page_Load(). Details: " + ex.Message, _cat);
				ViewMaster master = this.Master as ViewMaster;
				if(master != null)
				{
					master.DisplayException(new Exception(StringsProvider1.GetString(this,"FoldersLoadFailure")));
				}
			}
			finally
			{
				objMailHelper = null;
			}
		}
		/// <summary>
		/// The inner catch turns a failure to attach vm_Action into a plain exception, which the
		/// outer catch reports; base.OnInit is then not reached.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			ViewMaster master = null;
			try
			{
				this.StringsProvider1.BeginInit();
				this.StringsProvider1.EndInit();
				this.StringsProvider3.BeginInit();
				this.StringsProvider3.EndInit();

				try
				{
					master = this.Master as ViewMaster;
					if(master != null)
					{
						master.Action += new ViewMaster.ActionHandler(this.vm_Action);
					}
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: an error occurred while associating action handler: " + ex.Message, _cat);
					throw new System.Exception("Error occurred while associating action handler");
				}

				base.OnInit(e);
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: on page initialisation. Details: " + ex.Message, _cat);
				master = this.Master as ViewMaster;
				if(master != null)
				{
					master.DisplayException(new Exception(StringsProvider1.GetString(this,"FoldersLoadFailure")));
				}
			}
		}

		/// <summary>
		/// Load and Refresh both rebuild the page through InitialisePage. Nothing happens without a
		/// ViewMaster master, and any failure shows FoldersLoadFailure instead of propagating.
		/// </summary>
		private void vm_Action(object sender, ViewMaster.PageAction action)
		{
			ViewMaster master = null;
			try
			{
				master = this.Master as ViewMaster;
				if (master != null)
				{
					switch (action)
					{
						case ViewMaster.PageAction.Load:
							InitialisePage();

							System.Diagnostics.Trace.WriteLine("Page Load: Data successfully retrieved from ASPX and bound to datagrid", _cat);
							break;
						case ViewMaster.PageAction.Refresh:
							InitialisePage();
							System.Diagnostics.Trace.WriteLine("Page Refresh: Data successfully retrieved from ASPX and bound to datagrid", _cat);
							break;
					}
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: while managing page action. Details: " + ex.Message, _cat);
				master = this.Master as ViewMaster;
				if(master != null)
				{
					master.DisplayException(new Exception(StringsProvider1.GetString(this,"FoldersLoadFailure")));
				}
			}
		}

		/// <summary>
		/// Repeats the mode detection of Page_Load and, in popup mode, adds the ProcessClientClick2
		/// client handler. It then either shows the tree or, for a mailbox the user may not open,
		/// shows a MailboxNotAllowed warning and hides the tree.
		/// </summary>
		private void InitialisePage()
		{
			ViewMaster master = null;
			int intCount = -1;
			string strTitle = "";
			string strURLPath = "";
			try
			{
				objMailHelper = new BradaTro.Web.Code.MailHelper(this.Context);

				if(Request.RawUrl.IndexOf("guid") > 0)
				{
					master = this.Master as ViewMaster;
					txtTitle.Visible = false;
					txtDescription.Visible = false;
					imgTop.Visible = false;
					lblNoFolders.Visible = false;
					blnPopup = true;
					RadTreeView1.ShowLineImages = true;
					strURLPath = Request.RawUrl.Replace("?guid", "?path");
					RadTreeView1.BeforeClientClick = "ProcessClientClick2";
				}
				else
				{
					strURLPath = Request.RawUrl;
				}
				// The GUID is looked up again only when none is stored yet, so the title is set
				// here only in that case.
				if(strUserGuid == "")
				{
					try
					{
						strUserGuid = objMailHelper.GetMailboxGUIDFromURL(strURLPath, out strUserFullName);

						if(!blnPopup)
						{
							txtTitle.Visible = true;
							strTitle = StringsProvider1.GetString(txtTitle,"FORMAT");
							txtTitle.Text = string.Format(strTitle, strUserFullName);
						}
					}
					catch(Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Error: While GetMailboxGUIDFromURL() getting folder structure Refresh(). Details: " + ex.Message, _cat);
						throw new System.Exception("Exception while getting folder structure");
					}
				}
				if(!userAllowedToAccessMailbox(strUserGuid))
				{
					master = this.Master as ViewMaster;
					if(master != null)
					{
						string strMessage = StringsProvider1.GetString(this,"MailboxNotAllowed");
						master.DisplayWarningMessage(strMessage);
						if(blnPopup)
						{
							this.imgTop.ImageUrl = "Img/mailbox_folder_invalid16.gif";
						}
						else
						{
							this.imgTop.ImageUrl = "Img/mailbox_folder_invalid32.gif";
						}
						plhMailboxFolders.Visible = false;
						lblNoFolders.Visible = false;
					}
				}
				else
				{
					this.plhMailboxFolders.Visible = true;
					// LoadTree returns the number of folders at all depths, not counting the
					// owner's root node; the full page shows that number through lblNoFolders'
					// FORMAT string.
					intCount = LoadTree(strUserFullName, strUserGuid);
					if(!blnPopup)
					{
						strTitle = StringsProvider1.GetString(lblNoFolders,"FORMAT");
						lblNoFolders.Text = string.Format(strTitle, intCount);
						lblNoFolders.Visible = true;
					}

				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: on InitialisePage(). Details: " + ex.Message, _cat);
				throw new System.Exception("An error occurred while initialising page");
			}
			finally
			{
				objMailHelper = null;
			}
		}
		#endregion end page control - form events

		#region public methods
		/// <summary>
		/// GUID of the mailbox owner; an empty string means it has not been resolved yet.
		/// </summary>
		public string strUserGuid = "";
		
		/// <summary>
		/// Returns the trimmed Code attribute URL-encoded for use as a path segment, so "Sub
		/// Folder" becomes Sub+Folder. A null node, a missing attribute or an argument that is not
		/// an XmlNode gives an empty string.
		/// </summary>
		public string GetFolderCode(System.Object s)
		{
			System.Xml.XmlNode xmlNode = null;
			try
			{
				xmlNode = (System.Xml.XmlNode)s;
				if (xmlNode == null)
				{
					return "";
				}
				return System.Web.HttpUtility.UrlEncode(xmlNode.Attributes["Code"].Value.Trim());
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: while getting FolderNameEncoded. Details: " + ex.Message, _cat);
				return "";
			}
		}

		/// <summary>
		/// Owner's display name, set together with strUserGuid and used as the root node's text and
		/// in the title.
		/// </summary>
		private string strUserFullName = "";
		/// <summary>
		/// Inbox, sent and deleted folders directly under the mailbox element get localized names.
		/// Every other folder uses its trimmed Name attribute with spaces turned into &amp;nbsp;.
		/// With addFrontSpace the result is prefixed by one &amp;nbsp;, so "My Mail" gives
		/// &amp;nbsp;My&amp;nbsp;Mail. Any error, such as a missing FolderType attribute, yields an
		/// empty string.
		/// </summary>
		public string GetFolderName(System.Object s, bool addFrontSpace)
		{
			System.Xml.XmlNode xmlNode = null;
			BradaTro.Web.Code.MailHelper objMailHelper = null;
			string strReturn = "&nbsp;";
			try
			{
				xmlNode = (System.Xml.XmlNode)s;
				if (xmlNode == null)
				{
					return "";
				}
				if(!addFrontSpace)
				{
					strReturn = "";
				}
				if(xmlNode.ParentNode.Name.ToLower().Trim() == _cat)
				{
					objMailHelper = new BradaTro.Web.Code.MailHelper(this.Context);
					if(xmlNode.Attributes["FolderType"].Value == "inbox")
					{
						return strReturn + objMailHelper.getLocalizedTreeValueDynamically("MailboxesInbox").Trim();
					}
					else if(xmlNode.Attributes["FolderType"].Value == "sent")
					{
						return strReturn + objMailHelper.getLocalizedTreeValueDynamically("MailbooxesSentItems").Trim();
					}
					else if(xmlNode.Attributes["FolderType"].Value == "deleted")
					{
						return strReturn + objMailHelper.getLocalizedTreeValueDynamically("MailbooxesDeletedItems").Trim();
					}
					else
					{
						return strReturn + xmlNode.Attributes["Name"].Value.Trim().Replace(" ","&nbsp;");
					}
				}
				else
				{
					return strReturn + xmlNode.Attributes["Name"].Value.Trim().Replace(" ","&nbsp;");
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: while getting GetFolderName not encoded. Details: " + ex.Message, _cat);
				return "";
			}
		}

		/// <summary>
		/// Picks the icon by the same rules as GetFolderName. The three special folder types under
		/// the mailbox element get their own icons; every other folder, and any error, gets the
		/// sub-folder icon, 16 or 32 pixels by mode.
		/// </summary>
		public string GetFolderIcon(System.Object s)
		{			
			System.Xml.XmlNode xmlNode = null;
			try
			{
				xmlNode = (System.Xml.XmlNode)s;
				if (xmlNode == null)
				{
					return "";
				}
				objMailHelper = new BradaTro.Web.Code.MailHelper(this.Context);
				if (xmlNode.ParentNode.Name.ToLower().Trim() == _cat)
				{
					if(xmlNode.Attributes["FolderType"].Value == "inbox")
					{
						if(blnPopup)
						{
							return "mailbox_inbox_folder16.gif";
						}
						return "mailbox_inbox_folder32.gif";
					}
					else if(xmlNode.Attributes["FolderType"].Value == "sent")
					{
						if(blnPopup)
						{
							return "mailbox_sent_folder16.gif";
						}
						return "mailbox_sent_folder32.gif";
					}
					else if(xmlNode.Attributes["FolderType"].Value == "deleted")
					{
						if(blnPopup)
						{
							return "mailbox_del_folder16.gif";
						}
						return "mailbox_del_folder32.gif";
					}
					else
					{
						if(blnPopup)
						{
							return "mailbox_sub_folder16.gif";
						}
						return "mailbox_sub_folder32.gif";
					}
				}
				else
				{
					if(blnPopup)
					{
						return "mailbox_sub_folder16.gif";
					}
					return "mailbox_sub_folder32.gif";
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: while getting GetFolderName not encoded. Details: " + ex.Message, _cat);
				if(blnPopup)
				{
					return "mailbox_sub_folder16.gif";
				}
				return "mailbox_sub_folder32.gif";
			}
		}

		protected string GetLoadingText()
		{
			return StringsProvider1.GetString("/navigation_aspx..Loading");
		}
		#endregion

		#region private methods
		/// <summary>
		/// Builds a fresh tree: a root node for the owner, then every top-level Folder element of
		/// the mailbox XML with its descendants. The root's children are sorted here, and deeper
		/// levels are sorted inside manageChildNodes. Existing nodes are cleared first, so repeated
		/// Refresh actions do not stack roots, and only the full page expands all nodes.
		/// </summary>
		private int LoadTree(string strUserFullName, string strUserGuid)
		{
			Telerik.WebControls.RadTreeNode rootNode = null;
			System.Xml.XmlDocument xmlCurrentFolder;
			System.Xml.XmlNodeList childNodes;
			int intCount = -1;
			try
			{
				if(blnPopup)
				{
					rootNode = new Telerik.WebControls.RadTreeNode(strUserFullName, "","javascript:void(0);");				
				}
				else
				{
					rootNode = new Telerik.WebControls.RadTreeNode(strUserFullName, string.Format("mailboxroot.aspx?path={0}",strUserGuid), "javascript:void(0);");
				}
				
				if(blnPopup)
				{
					rootNode.ImageUrl = "mailbox_folder16.gif";
				}
				else
				{
					rootNode.ImageUrl = "mailbox_folder32.gif";
				}	
			
				xmlCurrentFolder = objMailHelper.getMailboxXMLValue(strUserGuid);
				childNodes = xmlCurrentFolder.SelectNodes("/Mailbox/Folder");
				intCount = manageChildNodes(childNodes, ref rootNode, "", false);
				objMailHelper.SortCollection(rootNode.Nodes);
				this.RadTreeView1.Nodes.Clear();
				this.RadTreeView1.Nodes.Add(rootNode);
				if(!blnPopup)
				{
					this.RadTreeView1.ExpandAllNodes();
				}
				return intCount;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: while loading tree. Details: " + ex.Message, _cat);
				throw new System.Exception("An error occurred while loading tree");
			}
		}
		/// <summary>
		/// Adds a node for each child element named folder, in any case, and skips other child
		/// nodes. It returns the folders added at all depths: two folders, one holding a single
		/// subfolder, give (1 + 1) + (1 + 0) = 3. parentStructure accumulates the encoded codes, so
		/// on the full page a second-level value reads mailbox.aspx?path=G|c1|c2, where G is the
		/// GUID.
		/// </summary>
		private int manageChildNodes(System.Xml.XmlNodeList childNodes, ref Telerik.WebControls.RadTreeNode parentNode, string parentStructure, bool sort)
		{
			string strUniqueStructure = "";
			int intCount = 0;
			Telerik.WebControls.RadTreeNode newNode = null;
			try
			{
				foreach (System.Xml.XmlNode childNode in childNodes)
				{
					strUniqueStructure = "";
					if (childNode.Name.ToLower().Trim() == "folder")
					{
						newNode = new Telerik.WebControls.RadTreeNode(GetFolderName(childNode, true));
						newNode.ImageUrl = GetFolderIcon(childNode);
						if(blnPopup)
						{
							// Only the popup root carries this icon, so its children take their
							// decoded name alone as value. Deeper folders append a backslash and
							// their name to the parent's value, giving for example Inbox\Work. The
							// &nbsp; padding is first turned back into spaces and the text
							// HTML-decoded.
							if(parentNode.ImageUrl == "mailbox_folder16.gif")
							{
								newNode.Value = System.Web.HttpUtility.HtmlDecode(GetFolderName(childNode, false).Replace("&nbsp;"," "));
								newNode.Value = addQuotesForSearch(newNode.Value);
							}
							else
							{
								newNode.Value = parentNode.Value + "\\" + addQuotesForSearch(System.Web.HttpUtility.HtmlDecode(GetFolderName(childNode, false).Replace("&nbsp;"," ")));
							}
						}
						else
						{
							newNode.Value = string.Format("mailbox.aspx?path={0}{1}",this.strUserGuid, parentStructure + "|" + GetFolderCode(childNode));
						}
						newNode.NavigateUrl = "javascript:void(0);";

						if (parentStructure == "")
						{
							strUniqueStructure = "|" + GetFolderCode(childNode);
						}
						else
						{
							strUniqueStructure = parentStructure + "|" + GetFolderCode(childNode);
						}
						// Children are counted and attached to newNode before newNode joins its
						// parent, and each recursive call sorts its own level before returning.
						intCount = intCount + 1 + manageChildNodes(childNode.ChildNodes, ref newNode, strUniqueStructure, true);
						parentNode.Nodes.Add(newNode);
					}
				}
				if(sort)
				{
					objMailHelper.SortCollection(parentNode.Nodes);
				}
				return intCount;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: in manageChildNodes. Details: " + ex.Message, _cat);
				throw new System.Exception("An error occurred while loading tree child nodes");
			}	
		}
		/// <summary>
		/// Wraps a name in double quotes only when it contains a backslash, so a\b becomes "a\b";
		/// other names come back unchanged.
		/// </summary>
		private string addQuotesForSearch(string strFolderName)
		{
			if(strFolderName.Contains("\\"))
			{
				System.Diagnostics.Trace.WriteLine("INFO: Folder name has backslash \\. double quotes added to: " + strFolderName, _cat);
				return "\"" + strFolderName + "\"";
			}
			return strFolderName;
		}
		/// <summary>
		/// Grants access in three cases: the GUID is the user's own (trimmed, case ignored),
		/// AdaHelper reports full access, or the GUID matches one of the current principal's
		/// subordinates. A null or empty subordinate list denies access. Any exception, including
		/// one from a principal that is not an AdaPrincipal, is rethrown as a generic exception.
		/// </summary>
		private bool userAllowedToAccessMailbox(string strUserMailboxGUID)
		{
			BradaTro.Ada.Security.AdaIdentity currentUserIdentity = null;
			
				try
				{
					currentUserIdentity = (BradaTro.Ada.Security.AdaIdentity) AdaHelper.CurrentUser.Identity;
					if(currentUserIdentity.Guid.Equals(strUserMailboxGUID.Trim(),  StringComparison.InvariantCultureIgnoreCase))
					{
						return true;
					}
				
					// Full access and subordinates are read inside an AdaCallContext entered with
					// false, which is disposed when the block ends.
					using(BradaTro.Ada.Security.AdaCallContext Context = BradaTro.Ada.Security.AdaCallContext.Enter(false))
					{
						if(AdaHelper.IsFullAccess)
						{
							System.Diagnostics.Trace.WriteLine("INFO: Full access user thus can see everything", _cat);
							return true;
						}
						else
						{
							var subOrdinates = (System.Threading.Thread.CurrentPrincipal as BradaTro.Ada.Security.AdaPrincipal).GetSubordinates();
							if(subOrdinates == null)
							{
								System.Diagnostics.Trace.WriteLine("INFO: No Sub ordinates cannot see anything", _cat);
								return false;
							}
							else if(subOrdinates.Length == 0)
							{
								System.Diagnostics.Trace.WriteLine("INFO: No Sub ordinates cannot see anything", _cat);
								return false;
							}
							else
							{
								foreach(BradaTro.Ada.Security.AdaIdentity user in subOrdinates)
								{
									if(user.Guid.Equals(strUserMailboxGUID,StringComparison.InvariantCultureIgnoreCase))
									{
										return true;
									}
								}	
							}
						}
					}
					System.Diagnostics.Trace.WriteLine("INFO: The GUID is not that of one of the subordinates of the user so no access", _cat);
					return false;
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: in userAllowedToAccessMailbox. Details: " + ex.Message, _cat);
					throw new System.Exception("An Error occurred while checking if user has access to mailbox");
				}
		}		
		#endregion

		#region RadTreeView Methods
		protected void NodeServerEvent(object sender, RadTreeNodeEventArgs NodeEventArgs) 
		{
			Telerik.WebControls.RadTreeNode temp;
			try
			{
				temp = NodeEventArgs.NodeClicked;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: in NodeServerEvent. Details: " + ex.Message, _cat);
			}
		}
		#endregion
	}
}
