/*
 * Drives an advanced search panel. It lists the visible store databases, offers an owner picker,
 * an optional label filter and a grid of search conditions, and turns them into a SearchOptions
 * object. It then either raises ExecuteSearch or saves the query as a named search folder in the
 * user's navigation tree. The Fields list is the shared state: it is read from the grid's
 * SearchCondition controls, edited by the add and remove handlers, rebound through
 * RefreshConditions and consumed by GetSearchOptions. DataBind() prepares a fresh search for the
 * current user, while DataBind(SFHolder) reloads a saved folder and switches the panel to
 * save-only mode. Errors, warnings and client scripts leave only through events, so the hosting
 * page does all display.
 */
namespace BradaTro.Web.UserControls
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Threading;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Telerik.WebControls;
	using System.Collections;
	using Ada.Security;
	using System.Collections.Generic;
	using BradaTro.Web.Code;
	using System.IO;
	using System.Xml.Serialization;
	using System.Xml;
	using System.Text.RegularExpressions;
	using ML.NS;
    using BradaTro.CS;
    using BradaTro.Ada.Security;
    using Ada.Services;
    using BradaTro.Ada.Services;
    using global::Store.Core;
    using global::Store.Management;
    using global::Store.Dal;
    using global::Store.Dal.Elements;

	using global::Search.Meta;
	using global::Search.Query;
	using BradaTro.CS;
	using BradaTro.Web;
	using global::Store.Dal.Elements;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using SearchQuery = global::Search.Meta.SearchQuery;

	public class AdvancedSearch : System.Web.UI.UserControl
	{
        /// <summary>
        /// Trace category passed with every trace line this class writes.
        /// </summary>
        private const String _cat = "advancedsearch";

        /// <summary>
        /// Client-side function names for the grid's request start and end events; OnPreRender
        /// applies each one only when it has been set.
        /// </summary>
        private String requestStartFunction;
        private String requestEndFunction;

		protected System.Web.UI.WebControls.Label txtDBList;
		protected System.Web.UI.HtmlControls.HtmlSelect lbDB;
		protected System.Web.UI.WebControls.PlaceHolder plhUsers;
		protected System.Web.UI.WebControls.Label txtUserList;
		protected Telerik.WebControls.RadComboBox comboUsers;
		protected System.Web.UI.WebControls.CheckBox chkLabels;
		protected System.Web.UI.WebControls.Label txtLabelsLabel;
		protected Telerik.WebControls.RadComboBox comboLabels;
		protected System.Web.UI.WebControls.CheckBox chkConditions;
		protected System.Web.UI.WebControls.Label txtConditionsLable;
		protected Telerik.WebControls.RadGrid radFields;
		protected System.Web.UI.WebControls.Button butAddCondition;
		protected System.Web.UI.WebControls.Button butRemoveAll;
		protected System.Web.UI.WebControls.Button butSearch;
		protected System.Web.UI.WebControls.Button butSaveOnly;
		protected System.Web.UI.HtmlControls.HtmlInputButton butShowSaveSearch;
		protected System.Web.UI.WebControls.LinkButton lnkSwitchMode;
		protected System.Web.UI.WebControls.Label txtSearchNameLabel;
		protected System.Web.UI.HtmlControls.HtmlInputText txtSearchName;
		protected System.Web.UI.WebControls.Button butSaveSearch;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		public delegate void ExceptionHandler(object sender, System.Exception se);
		public event ExceptionHandler Exception;
        /// <summary>
        /// Forwards an error to the host page. With no subscriber the exception is silently
        /// dropped, so callers that catch and call this simply carry on.
        /// </summary>
        protected void DisplayException(Exception se)
		{
			if (Exception != null)
				Exception(this, se);
		}

		/// <summary>
		/// Carries the built options, the owner filter from GetOwners, a flag asking the host to
		/// show an empty result, and the message id parsed from a body query (null when none was
		/// found).
		/// </summary>
		public delegate void ExecuteSearchHandler(SearchOptions searchParams, List<string> owners, bool setResultEmpty, UniqueMessage uniqueMsg);
		public event ExecuteSearchHandler ExecuteSearch;

		public delegate void PublishScriptHandler(object sender, string script);
		public event PublishScriptHandler PublishStartupScript;


        /// <summary>
        /// The strings provider is initialised before base.OnInit so the combo's loading message
        /// can be localised here. _settings is created here because StoreSettings, and so all
        /// database loading, reads it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            base.OnInit(e);
			_settings = new CSHelper(Context);

			comboUsers.LoadingMessage = StringsProvider1.GetString(comboUsers, "Loading");
			// The user picker is shown only to full-access users or to users who have
			// subordinates; everyone else searches their own mailbox.
			if (AdaHelper.IsFullAccess || AdaHelper.CurrentUser.GetSubordinates().Length > 0)
				plhUsers.Visible = true;

			comboLabels.OffsetX = 2;
			comboLabels.OffsetY = 2;
			comboUsers.OffsetX = 2;
			comboUsers.OffsetY = 2;

			// When the request stored an original URL in Context.Items, the grid's AjaxUrl is
			// pointed at it.
			if (Context.Items["original_url"] != null)
			{
				radFields.AjaxUrl = Context.Items["original_url"].ToString();
			}
        }
        #region RequestStartFunction and RequestEndFunction declaration
        public string RequestStartFunction
        {
            get
            {
                return requestStartFunction;
            }
            set
            {
            	requestStartFunction = value;
            }
        }
        public string RequestEndFunction
        {
            get
            {
                return requestEndFunction;
            }
            set
            {
            	requestEndFunction = value;
            }
        }
        #endregion

        /// <summary>
        /// Created in OnInit; StoreSettings reads it, so database loading depends on OnInit having
        /// run.
        /// </summary>
        CSHelper _settings;
		private CS.CSDatabases StoreSettings
		{
			get
			{
				return _settings.Store;
			}
		}
		/// <summary>
		/// Returns the controls of this panel that post back, for the host page to register.
		/// </summary>
		public Control[] GetPostbackControls()
		{
			return new List<Control>(new Control[]{chkLabels, lnkSwitchMode, butAddCondition, butRemoveAll, butSearch, butSaveSearch, butSaveOnly}).ToArray();
		}
		/// <summary>
		/// Returns a one-item owner list only when a specific user is chosen. An empty value, "%"
		/// (all subordinates) or "*" (all users) yields an empty list, meaning no owner filter.
		/// </summary>
		public List<string> GetOwners()
		{
			if(!string.IsNullOrEmpty(comboUsers.Value) && !comboUsers.Value.Equals("%") && !comboUsers.Value.Equals("*"))
                return new List<string>(new string[]{comboUsers.Value});

            return new List<string>();
		}

		/// <summary>
		/// Retreives the default Ok button control, if any
		/// </summary>
		public Control GetDefaultFocusControl()
		{
			return null;
		}
		/// <summary>
		/// Runs the search as if the button were clicked; butSearch_Click never reads its null
		/// sender or arguments.
		/// </summary>
		public void InvokeDefaultButton()
		{
			butSearch_Click(null, null);
		}
		public void UpdateScripts()
		{
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
        /// <summary>
        /// Client event hooks are copied onto the grid before base.OnPreRender so they are part of
        /// what gets rendered.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (requestStartFunction != null)
            {
                this.radFields.ClientSettings.ClientEvents.OnRequestStart = requestStartFunction;
            }
            if (requestEndFunction != null)
            {
                this.radFields.ClientSettings.ClientEvents.OnRequestEnd = requestEndFunction;
            }

            base.OnPreRender(e);

            this.UpdateScripts();
        }

		/// <summary>
		/// Folder meta paths such as "FOLDER:Inbox" or "SUBFOLDER:Inbox", rebuilt by each
		/// GetSearchOptions call and stored with a saved folder by SaveFolder.
		/// </summary>
		List<string> folders = new List<string>();
		private ArrayList fields;
		/// <summary>
		/// Built lazily on first read from the SearchCondition control in each grid row. A row can
		/// contribute a plain field, a range and a folder option, in that order. Later reads on the
		/// same request return the same list, so changes made through it are what RefreshConditions
		/// binds.
		/// </summary>
		public ArrayList Fields
		{
			get
			{
				if (fields == null)
				{
					fields = new ArrayList();

					for (int i = 0; i < radFields.Items.Count; i++)
					{
						SearchCondition condition = radFields.Items[i].FindControl("Condition") as SearchCondition;
						if (condition != null)
						{
							if (condition.FieldOption != null)
								fields.Add(condition.FieldOption);
							if (condition.RangeOption != null)
								fields.Add(condition.RangeOption);
							if (condition.FolderPath != null)
								fields.Add(condition.FolderPath);
						}
					}

					// An empty grid still yields one blank subject condition, so there is always a
					// row to edit.
					if (fields.Count == 0)
					{
						FieldOpt op = new FieldOpt("subject", "");
						fields.Add(op);
					}
				}
				return fields;
			}
		}



		/// <summary>
		/// Matches a 36-character hyphenated hex GUID, optionally wrapped in braces.
		/// </summary>
		private static Regex isGuid = new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled);

		/// <summary>
		/// Sets up a new search. It fills the database list, reloads labels only if the label box
		/// is already ticked, preselects the signed-in user as owner and binds the condition grid.
		/// </summary>
		public override void DataBind()
		{
			ConnectionsListBind();
			if (chkLabels.Checked)
				PopulateLabels();

			AdaIdentity identity = (AdaIdentity)Thread.CurrentPrincipal.Identity;
			comboUsers.Text = string.Format("{0} ({1})", identity.DisplayName, identity.Name);
			comboUsers.Value = identity.Guid;
			RefreshConditions();
        }

        /// <summary>
        /// Returns the chosen owner value, falling back to the signed-in user's guid when the combo
        /// value is null, empty or whitespace.
        /// </summary>
        public string getDefaultGUID()
        {
            if (comboUsers.Value != null)
            {
                if (comboUsers.Value.Trim() != "")
                {
                    return comboUsers.Value;
                }
                else
                {
                    return ((AdaIdentity)Thread.CurrentPrincipal.Identity).Guid;
                }
            }
            else
            {
                return ((AdaIdentity)Thread.CurrentPrincipal.Identity).Guid;
            }
        }

		/// <summary>
		/// Restores a saved search folder into the panel. This covers databases, the first label,
		/// folder conditions, owner and field conditions. The folder id and name are kept for
		/// butSaveOnly_Click.
		/// </summary>
		public void DataBind(SFHolder holder)
		{
			List<FolderOpt> ff = new List<FolderOpt>();

			System.Diagnostics.Trace.WriteLine("Modification mode", _cat);
			ConnectionsListBind();

			bool re_selectAllDB = false;
			// A saved list holding only "*" selects every database. Otherwise each item is
			// selected only when its id appears in DBIds.
			if (holder.Query.DBIds != null && holder.Query.DBIds.Count == 1 && holder.Query.DBIds[0] == "*")
				re_selectAllDB = true;

			foreach (ListItem item in lbDB.Items)
			{
				if (re_selectAllDB)
					item.Selected = true;
				else
					if (holder.Query.DBIds.Contains(item.Value))
						item.Selected = true;
					else
						item.Selected = false;
			}


			// Only the first saved tag is restored. If assigning it throws, for example because
			// the label no longer exists, the failure is only traced and the label filter stays
			// off.
			if (holder.Query.SearchQuery != null && holder.Query.SearchQuery.Tags != null && holder.Query.SearchQuery.Tags.Length > 0)
			{
				PopulateLabels();
				try
				{
					System.Diagnostics.Trace.WriteLine("Label found: " + holder.Query.SearchQuery.Tags[0].Value, _cat);

					comboLabels.SelectedValue = holder.Query.SearchQuery.Tags[0].Value;
					chkLabels.Checked = true;
					comboLabels.Enabled = true;
				}
				catch
				{
					System.Diagnostics.Trace.WriteLine("Warning: Label is not available any more", _cat);
				}
			}

			// Rebuilds folder conditions from saved meta paths. For example, "FOLDER:Inbox"
			// becomes FolderOpt("Inbox", false) and "SUBFOLDER:Inbox" becomes FolderOpt("Inbox",
			// true). Entries of 7 characters or fewer, or with any other prefix, are skipped.
			if (holder.Folders != null && holder.Folders.Count > 0)
			{
				foreach (string item in holder.Folders)
				{
					if (item.Length > 7)
					{
						if (item.Substring(0, 7).ToUpper().Equals("FOLDER:", StringComparison.InvariantCultureIgnoreCase))
						{
							ff.Add(new FolderOpt(item.Substring(7), false));
						}
						else if (item.Length > 10 && item.Substring(0, 10).ToUpper().Equals("SUBFOLDER:", StringComparison.InvariantCultureIgnoreCase))
						{
							ff.Add(new FolderOpt(item.Substring(10), true));
						}
					}
				}
			}

            string guid;

            // With no saved owner, the widest scope the user may see is used: "*" for full access,
            // "%" for users with subordinates, or else their own guid.
            if (holder.Owners == null || holder.Owners.Count == 0)
            {
                if (AdaHelper.IsFullAccess)
                    guid = "*";
                else if (AdaHelper.CurrentUser.GetSubordinates().Length > 0)
                    guid = "%";
                else
                    guid = ((AdaIdentity)Thread.CurrentPrincipal.Identity).Guid;
            }
            else
            {
                guid = holder.Owners[0];
            }
                        
            // The two markers show localised captions; any other value is treated as a user guid
            // and shown as "DisplayName (Name)".
            switch (guid)
            {
                case "*": comboUsers.Text = StringsProvider1.GetString(comboUsers, "AllUsers"); break;
                case "%": comboUsers.Text = StringsProvider1.GetString(comboUsers, "AllSubordinates"); break;
                default:
                    AdaIdentity user = ResolveUser(guid);
                    comboUsers.Text = string.Format("{0} ({1})", user.DisplayName, user.Name);
                    break;
            }//endswitch

            comboUsers.Value = guid;
            // Fields is cleared and refilled instead of replaced, so the saved plain, range and
            // folder conditions become grid rows in that order on RefreshConditions.
            Fields.Clear();
            Fields.AddRange(holder.Query.Fields);
            Fields.AddRange(holder.Query.RangeFields);
            Fields.AddRange(ff);
            System.Diagnostics.Trace.WriteLine("Load databases", _cat);

            RefreshConditions();
			// Kept in ViewState because the save-only postback needs the folder's existing id and
			// name.
			ViewState["folderId"] = holder.FolderId;
			ViewState["folderName"] = holder.FolderName;

			// Editing a saved folder shows the save-only button and hides the mode switch link.
			butSaveOnly.Visible = true;
			lnkSwitchMode.Visible = false;
        }

		/// <summary>
		/// Looks up a user by guid through the information service. If the lookup throws, the error
		/// is traced and the signed-in identity is returned instead.
		/// </summary>
		private AdaIdentity ResolveUser(string guid)
		{
			AdaIdentity user = (AdaIdentity)Thread.CurrentPrincipal.Identity;
			try
			{
				using (AdaCallContext ctx = AdaCallContext.Enter(false))
				{
					BradaTro.Ada.Services.AdaInformation s = new BradaTro.Ada.Services.AdaInformation();
					user = s.GetUserByID(guid);
				}
			}
			catch (Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error: ResolveUser " + exc, _cat);
			}
			return user;
		}

		/// <summary>
		/// Rebinds the grid to Fields. This is needed after any change to Fields, because the grid
		/// shows only what it was last bound to.
		/// </summary>
		public void RefreshConditions()
		{
			radFields.DataSource = Fields;
			radFields.DataBind();
		}
		/// <summary>
		/// Returns all configured databases and, through the out parameter, the one whose guid
		/// matches the active database for the given message type. On any failure it reports the
		/// error and returns an empty array with a null active database.
		/// </summary>
		CS.Database[] LoadDatabases(CS.MessageType mt, out CS.Database activeDatabase)
		{
			System.Diagnostics.Trace.WriteLine("Load databases", _cat);
			activeDatabase = null;

			CS.Database[] arrDB = new CS.Database[0];

			try
			{
				arrDB = StoreSettings.Databases;

				string activeDB = StoreSettings.GetActiveDatabase(mt);

				for (int i = 0; i < arrDB.Length; i++)
				{
					if (activeDB.Equals(arrDB[i].Guid, StringComparison.InvariantCultureIgnoreCase))
					{
						activeDatabase = arrDB[i];
						break;
					}
				}
			}
			catch (Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error: LoadDatabases " + exc, _cat);
				DisplayException(exc);
			}

			System.Diagnostics.Trace.WriteLine("Load DB total:" + arrDB.Length, _cat);
			return arrDB;
		}


		/// <summary>
		/// Refills the database list with visible databases only and selects the active one.
		/// default(CS.MessageType) is the enum's zero value.
		/// </summary>
		int ConnectionsListBind()
		{
			CS.Database activeDB = null;
			CS.MessageType mt = default(CS.MessageType);

			CS.Database[] arrDB = LoadDatabases(mt, out activeDB);

			string thisId = "";
			if (activeDB != null)
				thisId = activeDB.Guid;

			int numDB = 0;
			foreach (CS.Database item in arrDB)
			{
				if (item.Visible)
				{
                    numDB++;
                }
			}

			this.lbDB.Items.Clear();

			// The index counts only visible databases, matching list positions. It starts at 0, so
			// the first visible database is selected when none matches the active one.
			int matchedIndex = 0;
			int i = 0;
			foreach (CS.Database db in arrDB)
			{
				if (db.Visible)
				{
					ListItem newitem = new ListItem();

					newitem.Text = db.DatabaseName;
					newitem.Value = db.Guid;

					if (db.Guid.Equals(thisId, StringComparison.InvariantCultureIgnoreCase))
						matchedIndex = i;
					this.lbDB.Items.Add(newitem);
					i++;
				}
			}
			if (matchedIndex >= 0 && matchedIndex < lbDB.Items.Count)
			{
				lbDB.SelectedIndex = matchedIndex;
			}
			// Returns the number of visible databases, which equals the number of list items just
			// added.
			return numDB;
		}
		/// <summary>
		/// Lets the host switch between search modes; the event is raised with null arguments.
		/// </summary>
		protected void lnkSwitchMode_Click(object sender, System.EventArgs e)
		{
			if (SwitchOptionsMode != null)
				SwitchOptionsMode(this, null);
		}
		/// <summary>
		/// Ticking the box enables the label combo and reloads its items, so the list is fetched
		/// only when needed.
		/// </summary>
		protected void chkLabels_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkLabels.Checked)
			{
				comboLabels.Enabled = true;
				PopulateLabels();
			}
			else
			{
				comboLabels.Enabled = false;
			}

		}
		/// <summary>
		/// Fills the label combo with the user's own tags and the system retention tags. Each
		/// item's LabelType attribute is what GetSearchOptions later reads to rebuild the tag type
		/// and name. Display text is HTML-encoded while the value keeps the raw tag text.
		/// </summary>
		protected void PopulateLabels()
		{
			RadComboBox manageLabels = comboLabels;
			using (AdaCallContext ctx = AdaCallContext.Enter(false))
			{
				manageLabels.Items.Clear();
				System.Diagnostics.Trace.WriteLine("Retreiving labels", _cat);
				try
				{
					using (AuditWrapper aw = new AuditWrapper(Context, ViewState, false))
					{
						EmailMessageRetrieval emailHelper = new EmailMessageRetrieval();
						AdaIdentity user = AdaHelper.CurrentUser.Identity as AdaIdentity;
						TagsCollection coll;

						System.Diagnostics.Trace.WriteLine("User labels", _cat);
						Tag[] userTags = emailHelper.ListAllTags(null, user.Guid, TagType.User, out coll);
						System.Diagnostics.Trace.WriteLine("Total: " + userTags.Length, _cat);

						System.Diagnostics.Trace.WriteLine("Retention labels", _cat);
						Tag[] retentionTags = emailHelper.ListAllTags(null, "RETENTION", TagType.System, out coll);
						System.Diagnostics.Trace.WriteLine("Total: " + retentionTags.Length, _cat);

						foreach (Tag tag in userTags)
						{
							Telerik.WebControls.RadComboBoxItem item = new Telerik.WebControls.RadComboBoxItem(HttpUtility.HtmlEncode(tag.Value), tag.Value);

							// Global user labels are marked red_label, which GetSearchOptions maps
							// back to the LABEL_GLOBAL name.
							if (tag.Type == TagType.User && tag.Name == "LABEL_GLOBAL")
							{
								item.Attributes["Color"] = "red";
								item.Attributes["LabelType"] = "red_label";
							}
							else
							{
								item.Attributes["Color"] = "black";
								item.Attributes["LabelType"] = "black_label";
							}
							item.Attributes["ft"] = tag.Value;
							manageLabels.Items.Add(item);
						}

						// Retention tags are listed as "retention" items, except the one named
						// SPAM (compared case-insensitively).
						foreach (Tag tag in retentionTags)
						{
							Telerik.WebControls.RadComboBoxItem item;
							if (!tag.Name.Equals("SPAM", StringComparison.InvariantCultureIgnoreCase))
							{
								item = new Telerik.WebControls.RadComboBoxItem(HttpUtility.HtmlEncode(tag.Value), tag.Value);
								item.Attributes["Color"] = "green";
								item.Attributes["LabelType"] = "retention";
								item.Attributes["ft"] = tag.Value;

								manageLabels.Items.Add(item);
							}
						}
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: retreiving labels " + ex.Message, _cat);
					DisplayException(ex);
				}
			}
		}
		/// <summary>
		/// Resolves a folder condition to the folder ids in the given user's mailbox, including
		/// subfolders when the condition asks for them.
		/// </summary>
		private String[] getFolderIds(FolderOpt fldrCondition, string strMailboxUserGUID)
		{
			System.Diagnostics.Trace.WriteLine("folder cond: " + fldrCondition.strFolderPath, _cat);
			MailHelper helper = new MailHelper(Context);
			return helper.getMailboxFolderIds(strMailboxUserGUID, fldrCondition.strFolderPath, fldrCondition.boolSearchSubFolders);
		}
		/// <summary>
		/// True only for a non-null string that matches the GUID pattern.
		/// </summary>
		bool IsGuid(string candidate)
		{
			bool isValid = false;
			if (candidate != null)
			{
				// Validating the format of the Unique ID as: {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx} regular expression.
				if (isGuid.IsMatch(candidate))
				{
					isValid = true;
				}
			}
			return isValid;
		}
		/// <summary>
		/// Builds the search from the panel. It returns null when no database is selected, and
		/// after raising a warning and setting setResultEmpty for an invalid condition. uniqueMsg
		/// is set only when a body query parses as "&lt;type&gt;:&lt;guid&gt;&lt;integer&gt;".
		/// </summary>
		protected SearchOptions GetSearchOptions(out bool setResultEmpty, out UniqueMessage uniqueMsg)
		{
			System.Diagnostics.Trace.WriteLine("Build searchoptions", _cat);

			SearchOptions opt = new SearchOptions();

			string resultFolderIDs = "";
			string[] arrFolder = null;
			String folderMetaPath = "";
			setResultEmpty = false;
			uniqueMsg = null;

			foreach (ListItem item in lbDB.Items)
			{
				if (item.Selected)
					opt.DBIds.Add(item.Value);
			}

			// Returning null here raises no warning and leaves setResultEmpty false; SaveFolder
			// then shows its own warning, while a search simply does nothing.
			if (opt.DBIds.Count == 0)
				return null;

			// Grid conditions count only while the conditions box is ticked; otherwise only the
			// label filter can make the search valid.
			if (chkConditions.Checked)
			{
				folders.Clear();
				foreach (object item in Fields)
				{
					FieldOpt fldOpt = item as FieldOpt;
					RangeFieldOpt rangeOpt = item as RangeFieldOpt;
					FolderOpt fldrOpt = item as FolderOpt;

					if (fldOpt != null && fldOpt.query.Trim().Length > 0)
					{
						#region SimpleSearchEmcrypt
						if (String.Equals(fldOpt.fieldname, "body", StringComparison.InvariantCultureIgnoreCase))
						{
							try
							{
								// A body query may name one message directly. The prefix is a
								// message type name with underscores turned into spaces, plus a
								// colon, followed by a 36-character database GUID and the integer
								// id. For example, with a 5-letter type name, characters 0 to 5
								// are the prefix, 6 to 41 are the GUID and 42 onward are the id. A
								// failed match or parse only traces, and the text is still
								// searched normally.
								if (fldOpt.query.Length > 38)
								{
									String strDBId = "";
									String strMsgType = "";
									String strMsgIdInString = "";
									int    intMsgId;
									bool   blnTemp = false;

									foreach (int iCounter in Enum.GetValues(typeof(global::Search.Query.MessageType)))
									{
										strMsgType = ((global::Search.Query.MessageType)iCounter).ToString().Replace("_", " ");

										if (String.Equals(strMsgType + ":", fldOpt.query.Substring(0, strMsgType.Length + 1), StringComparison.InvariantCultureIgnoreCase))
										{
											if (fldOpt.query.Length > (36 + strMsgType.Length + 1))
											{
												//Retreive the database ID from the Unique Id
												strDBId = fldOpt.query.Substring(strMsgType.Length + 1, 36);
												// Check for validity of the retreived GUID
												if (IsGuid(strDBId))
												{
													// Retrieve the integer portion of the Unique ID
													strMsgIdInString = fldOpt.query.Substring((36 + strMsgType.Length + 1), (fldOpt.query.Length - (36 + strMsgType.Length) - 1));
													// This is the MessageId integer
													blnTemp = Int32.TryParse(strMsgIdInString, out intMsgId);
													if (blnTemp)
													{
														global::Search.Query.MessageType mt;
														mt = (global::Search.Query.MessageType)Enum.GetValues(typeof(global::Search.Query.MessageType)).GetValue(iCounter);
														uniqueMsg = new UniqueMessage();
														uniqueMsg.MessageType = mt;
														uniqueMsg.MessageId = intMsgId;
														uniqueMsg.DBid = strDBId;
													}
													else
													{
														System.Diagnostics.Trace.WriteLine("INFO: While parsing Unique ID in simple search msgID (" + strMsgIdInString + ") not found to be a valid integer", _cat);
													}
												}
											}
											// The loop stops at the first type whose prefix
											// matches, even if the rest does not parse.
											break;
										}
									}
								}
							}
							catch (Exception ForUniqueID)
							{
								System.Diagnostics.Trace.WriteLine("ERROR: An exception occured while trying to read the Unique ID in Search. Assumming invalid Unique ID and normal search performed. Search: " + fldOpt.query + "Details: " + ForUniqueID.Message, _cat);
							}
						}
						#endregion
						// Every plain condition is combined with AND, and a body query is still
						// added as a normal field even when a message id was parsed.
						fldOpt.boolop = booleanflag_t.AND;
						opt.Fields.Add(fldOpt);
					}
					else if (fldOpt != null && fldOpt.query.Trim().Length == 0)
					{
						String message = "";
						message = StringsProvider1.GetString(this, "InvalidSearchConditions");
						Warning(this, message);
						PublishStartupScript(this, "HideMessage();");
						setResultEmpty = true;
						return null;
					}

					// Range conditions are also ANDed; duplicates by field name are merged later
					// in butSearch_Click.
					if (rangeOpt != null)
					{
						rangeOpt.boolop = booleanflag_t.AND;
						opt.RangeFields.Add(rangeOpt);
					}

					// Each folder condition is recorded as a meta path for saving and resolved to
					// folder ids for searching.
					if (fldrOpt != null && fldrOpt.strFolderPath.Trim().Length > 0)
					{
						System.Diagnostics.Trace.WriteLine("Folder condition found", _cat);
						if (fldrOpt.boolSearchSubFolders)
						{
							folderMetaPath = "SUBFOLDER:" + fldrOpt.strFolderPath;
						}
						else
						{
							folderMetaPath = "FOLDER:" + fldrOpt.strFolderPath;
						}
						System.Diagnostics.Trace.WriteLine("Meta folder added: " + folderMetaPath, _cat);
						System.Diagnostics.Trace.WriteLine("Meta folder2 added: " + fldrOpt.strFolderPath, _cat);
						folders.Add(folderMetaPath);
                        //Initial check for All users, All subordinates - a folder condition needs a single user
						if (comboUsers.Value.Trim().Equals("*", StringComparison.InvariantCultureIgnoreCase) || comboUsers.Value.Trim().Equals("%", StringComparison.InvariantCultureIgnoreCase))
						{
							System.Diagnostics.Trace.WriteLine("User chosen is either All Users or All Subordinates: \"" + comboUsers.Value + "\". Calling error and stopping", _cat);
							String message = "";
							message = StringsProvider1.GetString(this, "CannotSearchFolderForAllusers");
							Warning(this, message);
                            PublishStartupScript(this, "HideMessage();");
							setResultEmpty = true;
							return null;
                        }

                        System.Diagnostics.Trace.WriteLine("Looking folders for path specified", _cat);
                        // find all the folder ids that match the folder in the given db
                        arrFolder = getFolderIds(fldrOpt, comboUsers.Value);
                        if (arrFolder != null)
                        {
                            System.Diagnostics.Trace.WriteLine("FolderIDs returned not null", _cat);
                            // comma concatenate
                            if (resultFolderIDs.Trim() == "")
                            {
                                System.Diagnostics.Trace.WriteLine("FolderIDs returned = empty string", _cat);
                                resultFolderIDs = String.Join(",", arrFolder);
                            }
                            else
                            {
                                resultFolderIDs = resultFolderIDs + "," + String.Join(",", arrFolder);
                            }
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("FolderIDs returned is null (No FolderID specified for folder or Folder not found). Creating empty folder array.", _cat);
                            arrFolder = new string[0];
                        }
					}
					else if (fldrOpt != null && fldrOpt.strFolderPath.Trim().Length == 0)
					{
						String message = "";
						message = StringsProvider1.GetString(this, "InvalidSearchConditions");
						Warning(this, message);
						PublishStartupScript(this, "HideMessage();");
						setResultEmpty = true;
						return null;
					}
				}

				// At most one folder condition is allowed. If the folder resolved to no ids,
				// setResultEmpty is set so the host shows an empty result, while the options are
				// still returned.
				if (folders.Count <= 1)
				{
                    if (resultFolderIDs.Trim() != "")
                    {
                        arrFolder = resultFolderIDs.Split(',');
                        if (opt.SearchQuery == null)
                        {
                            opt.SearchQuery = new SearchQuery();
                        }

                        opt.SearchQuery.Folders = arrFolder;
                    }
                    else if (folders.Count > 0)
                    {
                        setResultEmpty = true;
                    }
				}
				else
				{
					String message = "";
					message = StringsProvider1.GetString(this, "MoreThanOneSearchFldrCond");
					Warning(this, message);
					PublishStartupScript(this, "HideMessage();");
					setResultEmpty = true;
					return null;
				}
			}


			// The selected label becomes one tag. Retention items become the system RETENTION tag,
			// red items LABEL_GLOBAL and the rest LABEL.
			if (chkLabels.Checked && comboLabels.SelectedItem != null)
			{

				Tag tag = new Tag();

				if (comboLabels.SelectedItem.Attributes["LabelType"] == "retention")
				{
					tag.Type = TagType.System;
					tag.Value = comboLabels.SelectedItem.Value;
					tag.Name = "RETENTION";
					System.Diagnostics.Trace.WriteLine("Retention tag appended", _cat);
				}
				else
				{
					tag.Type = TagType.User;
					tag.Value = comboLabels.SelectedItem.Value;
					if (comboLabels.SelectedItem.Attributes["LabelType"] == "red_label")
					{
						tag.Name = "LABEL_GLOBAL";
						System.Diagnostics.Trace.WriteLine("User LABEL_GLOBAL tag appended", _cat);
					}
					else
					{
						tag.Name = "LABEL";
						System.Diagnostics.Trace.WriteLine("User LABEL tag appended", _cat);
					}
				}
				// When a folder filter already created the query, the tag is added to it and the
				// query's Or flag is set.
				if (opt.SearchQuery == null)
					opt.SearchQuery = new SearchQuery(true, new Tag[] { tag });
				else
				{
					opt.SearchQuery.Or = true;
					opt.SearchQuery.Tags = new Tag[] { tag };
				}
			}

			// A search with no field, range, tag, folder id or folder condition is refused with a
			// warning.
			if (opt.Fields.Count == 0 && opt.RangeFields.Count == 0 && opt.SearchQuery == null && folders.Count == 0)
			{
				//Resolve failure
				String message = "";
				message = StringsProvider1.GetString(this, "InvalidSearchConditions");
				Warning(this, message);
				PublishStartupScript(this, "HideMessage();");
				setResultEmpty = true;
				return null;
			}
			System.Diagnostics.Trace.WriteLine("Number of fields: " + opt.Fields.Count + ", ranged fields: " + opt.RangeFields.Count, _cat);

			return opt;
		}



		/// <summary>
		/// Builds the options, merges duplicate range conditions and hands everything to the host
		/// through ExecuteSearch.
		/// </summary>
		protected void butSearch_Click(object sender, System.EventArgs e)
		{


			// execute search with the params

			System.Diagnostics.Trace.WriteLine("Execute advanced search", _cat);

			// begin search
			bool b_setResultEmpty;
			UniqueMessage uniqueMsg;
			SearchOptions opt = GetSearchOptions(out b_setResultEmpty, out uniqueMsg);
			if (opt == null)
				return;

            // Ranges on the same field are intersected into the first one. For example, 10..50 and
            // 20..80 on one field become 20..50.
            if (opt.RangeFields != null)
            {
                Dictionary<string, RangeFieldOpt> temp = new Dictionary<string, RangeFieldOpt>();

                foreach (RangeFieldOpt field in opt.RangeFields)
                {
                    if (temp.ContainsKey(field.fieldname))
                    {
                        RangeFieldOpt old = temp[field.fieldname];
                        old.start = Math.Max(old.start, field.start);
                        old.end = Math.Min(old.end, field.end);
                    }
                    else
                        temp.Add(field.fieldname, field);
                }

                opt.RangeFields.Clear();
                opt.RangeFields.AddRange(temp.Values);
            }

			if (ExecuteSearch != null)
                ExecuteSearch(opt, GetOwners(), b_setResultEmpty, uniqueMsg);

			System.Diagnostics.Trace.WriteLine("Execute advanced done", _cat);
		}

		protected FieldOpt GetFieldOption(object obj)
		{
			return obj as FieldOpt;
		}

		protected RangeFieldOpt GetRangeOption(object obj)
		{
			return obj as RangeFieldOpt;
		}
		protected FolderOpt GetFolderOption(object obj)
		{
			return obj as FolderOpt;
		}

        /// <summary>
        /// Flags the first grid row's condition control, so it can render differently from the rows
        /// after it.
        /// </summary>
        protected void radFields_ItemDataBound(object sender, GridItemEventArgs e)
        {
            SearchCondition c = e.Item.FindControl("Condition") as SearchCondition;
            if (c == null)
                return;
            if(e.Item.ItemIndex==0)
                c.IsFirstItem=true;
        }

        /// <summary>
        /// Removing a row drops the matching Fields entry by the row's index. Removing the last one
        /// adds a blank subject condition, so the grid is never left empty.
        /// </summary>
        protected void radFields_ItemCommand(object source, GridCommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "Remove":
					if (e.Item.ItemIndex < Fields.Count)
					{
						Fields.RemoveAt(e.Item.ItemIndex);
						if (Fields.Count > 0)
						{
							RefreshConditions();
						}
						else
							butAddCondition_Click(null, null);
					}
					break;
			}

		}


		/// <summary>
		/// Appends a blank subject condition and rebinds so the new row appears.
		/// </summary>
		protected void butAddCondition_Click(object sender, System.EventArgs e)
		{


			FieldOpt field = new FieldOpt("subject", "");
			Fields.Add(field);

			RefreshConditions();
		}
		/// <summary>
		/// Clears every condition and leaves one blank subject condition.
		/// </summary>
		protected void butRemoveAll_Click(object sender, System.EventArgs e)
		{

			Fields.Clear();
			butAddCondition_Click(null, null);



		}

		/// <summary>
		/// Saves the current search as a folder node in the user's navigation tree. existing is
		/// false for a new folder, which must have a unique name, and true when overwriting a saved
		/// one.
		/// </summary>
		protected void SaveFolder(string folderId, string folderName, bool existing)
		{

			System.Diagnostics.Trace.WriteLine("Add search folder: " + folderName, _cat);

			try
			{
				bool setResultEmpty;
				UniqueMessage uniqueMsg;
				SearchOptions search = GetSearchOptions(out setResultEmpty, out uniqueMsg);

				// GetSearchOptions has already warned whenever it set setResultEmpty, so a warning
				// is raised here only for the silent case, such as no database selected.
				if (search == null)
				{

					string message = "";
					if (!setResultEmpty)
					{
						message = StringsProvider1.GetString(this, "InvalidSearchConditions");
						Warning(this, message);
						PublishStartupScript(this, "HideMessage();");
					}
					return;
				}

				// The folder meta paths gathered during GetSearchOptions are stored with the
				// holder so DataBind(SFHolder) can rebuild the folder conditions.
				SFHolder holder = new SFHolder(folderId, folderName, search, null, GetOwners(), uniqueMsg);
				holder.Folders = folders;

				// The holder is serialised to XML and parsed again so its root element's markup
				// can be stored on the tree node.
				StringWriter writ = new StringWriter();

				XmlSerializer serializer = new XmlSerializer(typeof(SFHolder));
				serializer.Serialize(writ, holder);

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(writ.ToString());
				writ.Flush();

				GeneralHelper helper = new GeneralHelper(Context);
				XmlDocument xdoc = new XmlDocument();
				xdoc.XmlResolver = null;
				String s = (String)Context.Profile.GetPropertyValue("xmlString");

				// A user with no tree saved in the profile yet has no folders: the tree the loader read stands in.
				if (String.IsNullOrEmpty(s))
					xdoc = helper.Host.GetTree();
				else
					xdoc.LoadXml(s);
				XmlNodeList list = xdoc.DocumentElement.SelectNodes("//SFHolder");

				// A new folder is refused when any saved search folder already has the same name;
				// the comparison is exact and case-sensitive.
				foreach (XmlNode node in list)
				{
					if (!existing && node.Attributes["FolderName"] != null && !String.IsNullOrEmpty(node.Attributes["FolderName"].Value) && node.Attributes["FolderName"].Value.Equals(folderName))
					{
						System.Diagnostics.Trace.WriteLine("Warning: folder already exists", _cat);
						if (Warning != null)
						{
							string message = StringsProvider1.GetString(this, "FolderExists");
							Warning(this, message);
							PublishStartupScript(this, "HideMessage();");
						}
						return;
					}
				}
				// The old node with this id is removed before adding, so saving an existing folder
				// replaces it rather than duplicating it.
				helper.Host.RemoveUserNode("searchfolder.aspx?folderid=" + folderId.ToLower(), "folders.aspx");
				helper.Host.AddUserNode("folders.aspx", true, "search_folder32.gif", "Saved search folder", "search_folder16.gif", "searchfolder.aspx?folderid=" + folderId.ToLower(), folderName, "", doc.DocumentElement.OuterXml, "");
				helper.Host.SaveConfigFile();


				if (Message != null)
				{
					string message = StringsProvider1.GetString(this, "FolderCreated");
					Message(this, message);
				}

				// Asks the parent window to refresh its tree and open the new folder's page.
				string script = @"window.parent.RefreshAndOpenDirect('{0}')";
				if (PublishStartupScript != null)
					PublishStartupScript(this, string.Format(script, "searchfolder.aspx?folderid=" + folderId.ToLower()));

			}
			catch (Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error: Failed to create search folder: " + exc.Message, _cat);
				if (Exception != null)
					Exception(this, exc);
			}

		}
		/// <summary>
		/// A new folder always gets a fresh guid. The name is HTML-encoded before saving, so the
		/// duplicate check compares encoded names.
		/// </summary>
		protected void butSaveSearch_Click(object sender, System.EventArgs e)
		{

			String folderId = Guid.NewGuid().ToString();
			String folderName = txtSearchName.Value.Trim();


			if (folderName.Length == 0)
			{
				String message = StringsProvider1.GetString(this, "InvalidSearchConditions");
				Warning(this, message);
				PublishStartupScript(this, "HideMessage();");
				return;
			}

			folderName = HttpUtility.HtmlEncode(folderName);

			SaveFolder(folderId, folderName, false);
		}
		/// <summary>
		/// Overwrites the folder that DataBind(SFHolder) loaded, using the id and name it kept in
		/// ViewState; without them the save is refused with a warning.
		/// </summary>
		protected void butSaveOnly_Click(object sender, System.EventArgs e)
		{
			string folderId = (string)ViewState["folderId"];
			string folderName = (string)ViewState["folderName"];

			if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(folderId))
			{
				String message = StringsProvider1.GetString(this, "InvalidSearchConditions");
				Warning(this, message);
				PublishStartupScript(this, "HideMessage();");
				return;
			}

			SaveFolder(folderId, folderName, true);
		}

		/// <summary>
		/// Message reports success, such as a created folder, and Warning reports invalid input;
		/// both carry localised text for the host to show.
		/// </summary>
		public event MessageHandler Message;
		public event MessageHandler Warning;
		public delegate void MessageHandler(object sender, string text);

		public event EventHandler SwitchOptionsMode;
	}


}
