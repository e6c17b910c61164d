/*
 * Lets an administrator choose which mail directions are archived and edit a list of email or user
 * entries that restricts archiving. The page keeps an edited copy of the archiving settings
 * between postbacks. Archiving loads that copy lazily, first from ViewState and otherwise from the
 * master page's settings. SaveViewState writes it back on every round trip, together with a cache
 * of resolved user names. Page_Load fills the controls from the copy only on a first, plain
 * request; after that, the add, delete and checkbox handlers change only the copy. Nothing reaches
 * the stored settings until the master raises its save event, which SaveData handles by copying
 * the controls into the object, replacing the settings and auditing the difference.
 */
using System;
using System.Collections;

using System.Web.UI;
using BradaTro.Ada.Services;

namespace BradaTro.Web
{
	/// <summary>
	/// Exlcude/include Archive Rules
	/// </summary>
	public class ExcludeArchive : Page, IComparer
	{
		protected System.Web.UI.WebControls.Image imgTop;
		protected System.Web.UI.WebControls.Label txtTitle;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtDescription;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
		protected System.Web.UI.WebControls.Label lblArchivingOptions;
		protected System.Web.UI.WebControls.Label lblArchivingOptionsDesc;
		protected System.Web.UI.WebControls.CheckBox inboundBox;
		protected System.Web.UI.WebControls.CheckBox outboundBox;
		protected System.Web.UI.WebControls.CheckBox internalBox;
		protected System.Web.UI.WebControls.Label lblUserExcludeOptions;
		protected System.Web.UI.WebControls.Label lblUserExcludeDescription;
		protected System.Web.UI.WebControls.CheckBox chkEnableArchivingRestriction;
		protected System.Web.UI.HtmlControls.HtmlGenericControl fldRestrictionSettings;
		protected System.Web.UI.WebControls.Label lblArchivingRestrictionSettings;
		protected System.Web.UI.WebControls.Label lblUsingExclusionList;
		protected System.Web.UI.WebControls.RadioButton optExcludeFromList;
		protected System.Web.UI.WebControls.RadioButton optExcludeFromListLoose;
		protected System.Web.UI.WebControls.Label lblExcludeFromListLooseNote;
		protected System.Web.UI.WebControls.Label lblUsingInclusionList;
		protected System.Web.UI.WebControls.RadioButton optArchiveFromList;
		protected System.Web.UI.WebControls.RadioButton optArchiveFromListStrict;
		protected System.Web.UI.WebControls.Label lblUserList;
		protected Telerik.WebControls.RadComboBox cboExcludeOption;
		protected System.Web.UI.WebControls.TextBox txtUser;
		protected Telerik.WebControls.RadComboBox cboAccounts;
		protected System.Web.UI.WebControls.Button butAdd;
		protected Telerik.WebControls.RadGrid lstExceptions;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

		/// <summary>
		/// Edited copy of the archiving settings, filled on first use by the Archiving getter. Code
		/// that reads this field directly relies on Archiving having been read earlier in the same
		/// request.
		/// </summary>
		private BradaTro.CS.CSArchiving csa;
		private AdaInformation ada;
		/// <summary>
		/// Master page, set in OnInit. It supplies the stored settings, email validation, the
		/// message display and the save event.
		/// </summary>
		private ConfigurationViewMaster vm;

		/// <summary>
		/// Trace category used for every trace line this page writes.
		/// </summary>
		string _cat = "exclude";

		/// <summary>
		/// Maps a user entry's Data to its "DisplayName (Name)" text so that display and sorting
		/// don't call GetUserByID again for the same ID. SaveViewState stores it, and Page_Load
		/// restores it on postbacks.
		/// </summary>
		private Hashtable resolvedEntries = new Hashtable();

		/// <summary>
		/// Local cache of the Archiving object with CheckBoxes set to true
		/// </summary>
		public BradaTro.CS.CSArchiving Archiving
		{
			// ViewState, filled by SaveViewState on the previous round trip, is tried before the
			// master's settings. A postback therefore keeps the user's unsaved edits instead of
			// reloading the stored values over them.
			get
			{

				if (this.csa == null)
				{

					// hopefully this is a postback
					this.csa = this.ViewState["Archiving"] as BradaTro.CS.CSArchiving;

					// sigh, no postback: load server
					if (this.csa == null)
					{
					    
						using(BradaTro.Ada.Security.AdaCallContext.Enter(false))
						{
								System.Diagnostics.Trace.WriteLine("Load Archiving from CS", _cat);

								this.csa = this.vm.settings.Archiving;
                                // The safe-mode warning appears only when the settings come from
                                // the master, not when a ViewState copy was found.
                                if (this.vm.settings.IsSafeMode == true)
                                {
								    System.Diagnostics.Trace.WriteLine("Warning: safe mode", _cat);

                                    this.vm.DisplayWarningMessage(this.StringsProvider1.GetString(this, "SafeModeWarning"));
                                }
						}
					} 
					else
					{
						System.Diagnostics.Trace.WriteLine("Loaded Archiving from ViewState", _cat);
					}
				}
				return this.csa;
			}
			set
			{
				this.csa = value;
			}
		}

		/// <summary>
		/// Details from CheckBoxes into ViewState 
		/// </summary>
		private void SaveCheckboxes()
		{

			if (inboundBox.Checked)
			{
				this.Archiving.ArchiveIncoming = true;
			} 
			else
			{
				this.Archiving.ArchiveIncoming = false;
			}
			
			if (internalBox.Checked)
			{
				this.Archiving.ArchiveInternal = true;
			} 
			else
			{
				this.Archiving.ArchiveInternal = false;
			}

			if (outboundBox.Checked) 
			{
				this.Archiving.ArchiveOutgoing = true;
			} 
			else
			{
				this.Archiving.ArchiveOutgoing = false;
			}

			// When the restriction box is unchecked, the mode is None whatever radio is selected.
			// When it is checked, the first checked radio in this order sets the mode. If the box
			// is checked but no radio is, the mode keeps its previous value.
			if (!this.chkEnableArchivingRestriction.Checked)
			{
				this.Archiving.Exclude.Mode = BradaTro.CS.ExcludeMode.None;
			}
			else if (this.optExcludeFromList.Checked)
			{
				this.Archiving.Exclude.Mode = BradaTro.CS.ExcludeMode.ExcludeIfFromTheList;
			}
			else if (this.optExcludeFromListLoose.Checked)
			{
				this.Archiving.Exclude.Mode = BradaTro.CS.ExcludeMode.LooseExclude;
			}
			else if(this.optArchiveFromList.Checked)
			{
				this.Archiving.Exclude.Mode = BradaTro.CS.ExcludeMode.ExcludeIfNotFromTheList;
			} 
			else if(this.optArchiveFromListStrict.Checked)
			{
				this.Archiving.Exclude.Mode = BradaTro.CS.ExcludeMode.StrictInclude;
			}

		}

		/// <summary>
		/// save the view state
		/// </summary>
		/// <returns></returns>
		protected override object SaveViewState()
		{
			// The controls are copied into the object first so the stored copy matches what the
			// user sees. Both ViewState entries must be set before base.SaveViewState runs,
			// because that call serializes the ViewState bag.
			this.SaveCheckboxes();
			
			this.ViewState["Archiving"] = this.Archiving;
			this.ViewState["ResolvedEntries"] = this.resolvedEntries;

			return base.SaveViewState();
		}

		/// <summary>
		/// Page Init
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			try
			{
				// Each strings provider is initialized before the GetString calls further down.
				this.StringsProvider1.BeginInit();
				this.StringsProvider1.EndInit();

				this.StringsProvider2.BeginInit();
				this.StringsProvider2.EndInit();

				this.StringsProvider3.BeginInit();
				this.StringsProvider3.EndInit();

				// saving/loading entries is handled by the view master
				this.vm = this.Master as ConfigurationViewMaster;
				if (this.vm == null)
				{
					System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
				}

				// Subscribed on every request, because event handlers attached in code do not
				// survive a postback.
				this.vm.SavePressed += new SaveButtonPressedEventHandler(this.SaveData);
				
				base.OnInit(e);

				if (!this.Page.IsPostBack) 
				{
					// The two choices are added only on the first request. Email is preselected,
					// which matches Page_Load showing the text box and hiding the account combo.
					this.cboExcludeOption.Items.Add(new Telerik.WebControls.RadComboBoxItem(this.StringsProvider1.GetString(this.cboExcludeOption, "EMAIL"), "email"));
					this.cboExcludeOption.Items.Add(new Telerik.WebControls.RadComboBoxItem(this.StringsProvider1.GetString(this.cboExcludeOption, "USER"), "user"));			
					this.cboExcludeOption.Items[0].Selected = true;

					this.cboAccounts.LoadingMessage = this.StringsProvider1.GetString(this, "LoadingUsers");
				}
				this.cboExcludeOption.OffsetX = 2;
				this.cboExcludeOption.OffsetY = 2;
				this.cboAccounts.OffsetX = 2;
				this.cboAccounts.OffsetY = 2;
			 
			}
			catch (Exception ex)
			{
				// Any failure during initialization is only traced, and the page goes on loading.
				System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
			}
		}

		/// <summary>
		/// Fetch by array index
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		protected string ResolveExcludeEntry(int id)
		{
			// we want an exception, not just an error0

            if (this.csa.Exclude.Entries.Count <= id)
            {
                // An index at or past Count throws instead of returning text.
                throw new ArgumentOutOfRangeException();
            }

			// Reads csa directly, so Archiving must already have been read in this request.
			return this.ResolveExcludeEntry(this.csa.Exclude.Entries[id]);
		}

		/// <summary>
		/// Receive the actual user name if possible
		/// </summary>
		/// <param name="entry"></param>
		/// <returns></returns>
		protected string ResolveExcludeEntry(BradaTro.CS.ExcludeEntry entry)
		{
			AdaInformation ai = new BradaTro.Ada.Services.AdaInformation();

			// Email entries are shown as the stored address with no lookup. Any other type is
			// treated as a user ID: the cache is checked first, then GetUserByID is called. A
			// successful lookup is cached as "DisplayName (Name)". A failure is traced and the raw
			// ID is returned without caching, so the lookup is tried again next time.
			if (entry.Type == BradaTro.CS.ExcludeEntryType.Email)
			{
				return entry.Data;
			}

			// lookup DB here
			if (this.resolvedEntries.Contains(entry.Data))
			{
				return this.resolvedEntries[entry.Data].ToString();
			}

			try
			{
				BradaTro.Ada.Security.AdaIdentity user = ai.GetUserByID(entry.Data);

				string resolved = string.Format("{0} ({1})", user.DisplayName, user.Name);

				this.resolvedEntries[entry.Data] = resolved;

				return resolved;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Warning: Archiving ResolveEntry: " + ex.Message, _cat);

				return entry.Data;
			}
		}

		/// <summary>
		/// Choose the correct image
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		protected string ResolveImage(object o)
		{

			// Returns an icon path for email and user entries, and an empty string for anything
			// else, including null or non-entry objects.
			BradaTro.CS.ExcludeEntry ee = o as BradaTro.CS.ExcludeEntry;
			if (ee != null)
			{
				switch (ee.Type)
				{
					case BradaTro.CS.ExcludeEntryType.Email:
						return "Img/emailaddress.gif";

					case BradaTro.CS.ExcludeEntryType.User:
						return "Img/aduser.gif";
				}
			}

			return "";
		}

		/// <summary>
		/// flip the account/email combo boxes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void comboExcludeOption_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Email shows the free-text box; any other value, here only user, shows the account
			// combo instead.
			if (this.cboExcludeOption.SelectedValue.Equals("email"))
			{
				this.txtUser.Visible = true;
				this.cboAccounts.Visible = false;
			}
			else
			{
				this.txtUser.Visible = false;
				this.cboAccounts.Visible = true;
			}
		}

		/// <summary>
		/// Add a new entry to exclude from archive
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void addNewExcludeItem(object sender, EventArgs e)
		{
			try
			{
				using(BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					BradaTro.CS.ExcludeEntry newEE = new BradaTro.CS.ExcludeEntry();

					string excludeType = this.cboExcludeOption.SelectedValue;

					if (excludeType.Equals("email"))
					{
						if (this.txtUser.Text.Trim().Length == 0)
						{
							return;
						}

						if (!this.vm.validateEmailAddress(this.txtUser.Text.Trim()))
						{
							this.vm.DisplayWarningMessage(this.StringsProvider1.GetString(this, "AddEmailFailure"));
							return;
						}

						newEE.Type = BradaTro.CS.ExcludeEntryType.Email;

						// XMPI has no toLower() what-so-ever!!!
						newEE.Data = this.txtUser.Text.ToLower().Trim();
					} 
					else
					{
						if (string.IsNullOrEmpty(this.cboAccounts.Value))
						{
							return;
						}

						newEE.Type = BradaTro.CS.ExcludeEntryType.User;
						newEE.Data = this.cboAccounts.Value;
					}

					// check duplications 
					foreach ( BradaTro.CS.ExcludeEntry ee in this.Archiving.Exclude.Entries )
					{
						// A new entry is a duplicate only if it has the same type and its data is
						// equal ignoring case. In that case a warning is shown and nothing is
						// added.
						if ((newEE.Type == ee.Type) &&
							newEE.Data.Equals(ee.Data, StringComparison.InvariantCultureIgnoreCase))
						{
							this.vm.DisplayWarningMessage(this.StringsProvider1.GetString(this, "EntryExistsWarning"));
							return;
						}
					}

					// The list is re-sorted by display text after each add, so grid row indexes
					// keep matching list indexes, which lstExceptions_DeleteCommand relies on.
					this.Archiving.Exclude.Entries.Add(newEE);
					this.Archiving.Exclude.Entries.Sort(this);

					// Only the page's copy has changed, so the master is told there are unsaved
					// items until SaveData runs.
					this.vm.DisplayUnsavedItems();

					// reset text boxes
					this.txtUser.Text = "";
					this.cboAccounts.Value = "";

					this.lstExceptions.DataSource = this.Archiving.Exclude.Entries;
					this.lstExceptions.DataBind();

				}
			}
			catch (Exception ex)
			{
				this.vm.DisplayException(ex);
			}

		}

		/// <summary>
		/// Save the page
		/// </summary>
		/// <param name="e"></param>
		public void SaveData(Object sender, EventArgs e)
		{
			try
			{
				using(BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{	
					// This postback's checkbox and radio changes exist only in the controls so
					// far, so they are copied into the object before it replaces the stored
					// settings.
					this.SaveCheckboxes();
				
					global::AuditWrapper auditWrapper = new global::AuditWrapper(this.Context, this.ViewState);
					BradaTro.CS.CSArchiving oldArchiving;
					using(auditWrapper)
					{
                        // retrieve old CS item to check for differences and audit them
                        oldArchiving = this.vm.settings.Archiving;

					    // Update the static Configuration Settings
					    this.vm.settings.Archiving = this.Archiving;

					    // The old settings were read before the assignment so the audit call can
					    // compare old against new. The log is written inside the wrapper's using
					    // block, and success is reported only after it closes.
					    auditWrapper.LogConfigurationAction(Archiving, oldArchiving, BradaTro.CS.CSType.Archiving);
					} 

					// Display that saving was successful
					this.vm.DisplaySaveSuccess();
				}
			}
			catch (Exception ex)
			{
				this.vm.DisplayException(ex);
			} 
		}

		/// <summary>
		/// cancel.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void CancelConfig(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// event for when page loads
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs ea)
		{
			this.ada = new AdaInformation();

			// persist the resolved names on the server as well
			if (this.ViewState["ResolvedEntries"] != null)
			{
				// Restores the name cache saved by SaveViewState, so postbacks reuse names that
				// were resolved earlier.
				this.resolvedEntries = (Hashtable) this.ViewState["ResolvedEntries"];
			}

			// tell the master when OnClick events happen
			this.inboundBox.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();
			this.outboundBox.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();
			this.internalBox.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();

			this.optExcludeFromList.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();
			this.optExcludeFromListLoose.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();
			this.optArchiveFromList.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();
			this.optArchiveFromListStrict.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();

			this.chkEnableArchivingRestriction.Attributes["onclick"] = this.vm.GetDisplayUnsavedItemsScript();

			try
			{
	
				using(BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
		

					// The controls are filled from the settings only on a first request whose
					// query string doesn't begin with rcbID. On postbacks the controls keep the
					// user's edits.
					if (!this.Page.IsPostBack  &&  !this.Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
					{
						// Counting stops at the 50th user entry. With 49 user entries nothing is
						// preloaded, and names are looked up one by one during sorting. With 50 or
						// more, every user entry is resolved up front into a new cache, and a user
						// that can't be found is traced and left out of it.
						int treshold = 50;
						int COUNT = 0;

						bool preloadAccounts = false;

						foreach(BradaTro.CS.ExcludeEntry ee in this.Archiving.Exclude.Entries)
						{
							if (ee.Type == BradaTro.CS.ExcludeEntryType.User)
							{
								if (++COUNT >= treshold)
								{
									System.Diagnostics.Trace.WriteLine("Account treshold reached. Get full list", this._cat);
									preloadAccounts = true;
									break;
								}
							}
						}

						if (preloadAccounts)
						{
							this.resolvedEntries = new Hashtable(treshold);

							foreach(BradaTro.CS.ExcludeEntry ee in this.Archiving.Exclude.Entries)
							{
								if (ee.Type == BradaTro.CS.ExcludeEntryType.User)
								{
									try
									{
										BradaTro.Ada.Security.AdaIdentity user = this.ada.GetUserByID(ee.Data);
										this.resolvedEntries[ee.Data] = string.Format("{0} ({1})", user.DisplayName, user.Name);
									}
									catch (Exception ex)
									{
										System.Diagnostics.Trace.WriteLine("Warning: cannot find user in AD: "  + ex.Message, _cat);
									}
								}
							}
						}
						
						
						if (this.Archiving.ArchiveIncoming)
						{
							this.inboundBox.Checked = true;
						}
						else
						{
							this.inboundBox.Checked = false;
						}


						if (this.Archiving.ArchiveInternal)
						{
							this.internalBox.Checked = true;
						}
						else 
						{
							this.internalBox.Checked = false;
						}

						if (csa.ArchiveOutgoing)
						{
							this.outboundBox.Checked = true;
						}
						else
						{
							this.outboundBox.Checked = false;
						}

						// Every mode other than None checks the restriction box and its matching
						// radio. None only unchecks the box and leaves the radios to
						// ArchivingRestrictionChanged.
						switch (this.Archiving.Exclude.Mode)
						{
							case BradaTro.CS.ExcludeMode.None:
								this.chkEnableArchivingRestriction.Checked = false;
								break;

							case BradaTro.CS.ExcludeMode.ExcludeIfFromTheList:
								this.optExcludeFromList.Checked = true;
								this.chkEnableArchivingRestriction.Checked = true;
								break;

							case BradaTro.CS.ExcludeMode.ExcludeIfNotFromTheList:
								this.optArchiveFromList.Checked = true;
								this.chkEnableArchivingRestriction.Checked = true;
								break;

							case BradaTro.CS.ExcludeMode.LooseExclude:
								this.optExcludeFromListLoose.Checked = true;
								this.chkEnableArchivingRestriction.Checked = true;
								break;

							case BradaTro.CS.ExcludeMode.StrictInclude:
								this.optArchiveFromListStrict.Checked = true;
								this.chkEnableArchivingRestriction.Checked = true;
								break;
						}

						// Passing true means that when restriction is off, exclude-from-list is
						// preselected for when the user turns restriction on.
						ArchivingRestrictionChanged(true);

						this.txtUser.Visible = true;
						this.cboAccounts.Visible = false;

						// Sorting before binding fixes the order that grid row indexes refer to.
						this.Archiving.Exclude.Entries.Sort(this);

						this.lstExceptions.DataSource = this.Archiving.Exclude.Entries;
						this.lstExceptions.DataBind();
					}
				}
			}
			catch (Exception ex)
			{
				this.vm.DisplayException(ex);
			}
		}

		/// <summary>
		/// Remove from the grid
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		protected void lstExceptions_DeleteCommand(object source, Telerik.WebControls.GridCommandEventArgs e)
		{
			try
			{
				// The grid item index is used directly as the list index, which holds while the
				// grid is bound to this list in this order. An index at or past Count is ignored.
				int id = e.Item.ItemIndex;

				if (id < this.Archiving.Exclude.Entries.Count)
				{
					this.Archiving.Exclude.Entries.RemoveAt(id);
					this.vm.DisplayUnsavedItems();

					using(BradaTro.Ada.Security.AdaCallContext.Enter(false))
					{
						this.lstExceptions.DataSource = this.Archiving.Exclude.Entries;
						this.lstExceptions.DataBind();
					}
				}
			}
			catch(Exception ex)
			{
				this.vm.DisplayException(ex);
			}
		}

		#region event handlers
        /// <summary>
        /// Sorting function
        /// </summary>
        /// <param name="objX"></param>
        /// <param name="objY"></param>
        /// <returns></returns>
        public int Compare(object objX, object objY)
        {
            // Entries are ordered by the text ResolveExcludeEntry returns: emails by address, and
            // users by "DisplayName (Name)" or by their raw ID when unresolved. If either object
            // isn't an ExcludeEntry, the two count as equal. Any comparison may trigger a user
            // lookup, and the cache limits repeats.
            BradaTro.CS.ExcludeEntry _x = objX as BradaTro.CS.ExcludeEntry;
            if (_x == null) return 0;

            BradaTro.CS.ExcludeEntry _y = objY as BradaTro.CS.ExcludeEntry;
            if (_y == null) return 0;

            return string.Compare(this.ResolveExcludeEntry(_x), this.ResolveExcludeEntry(_y));
        }

		/// <summary>
		/// Tooltip of the delete button
		/// </summary>
		/// <returns></returns>
		protected string GetButDeleteTooltip()
		{
			return this.StringsProvider1.GetString(this.lstExceptions, "butDeleteTT");
		}

		protected void ArchivingRestrictionChanged(bool setDefaultRestrictionSetting)
		{
			// Enables or disables every restriction control together and switches each CSS class
			// to or from its disabled variant.
			bool enabled = this.chkEnableArchivingRestriction.Checked;

			this.optExcludeFromList.Enabled = enabled;
			this.optExcludeFromListLoose.Enabled = enabled;
			this.optArchiveFromList.Enabled = enabled;
			this.optArchiveFromListStrict.Enabled = enabled;

			this.lstExceptions.Enabled = enabled;
			this.cboAccounts.Enabled = enabled;
			this.cboExcludeOption.Enabled = enabled;
			this.txtUser.Enabled = enabled;
			this.butAdd.Enabled = enabled;

			this.lblArchivingRestrictionSettings.CssClass = enabled ? "label" : "label_disabled";
			this.lblUsingExclusionList.CssClass = enabled ? "label" : "label_disabled";
			this.lblUsingInclusionList.CssClass = enabled ? "label" : "label_disabled";
			this.lblUserList.CssClass = enabled ? "label" : "label_disabled";

			this.optExcludeFromList.CssClass = enabled ? "radio_button" : "radio_button_disabled";
			this.optExcludeFromListLoose.CssClass = enabled ? "radio_button" : "radio_button_disabled";
			this.lblExcludeFromListLooseNote.CssClass = enabled ? "normal_text" : "normal_text_disabled";
			this.optArchiveFromList.CssClass = enabled ? "radio_button" : "radio_button_disabled";
			this.optArchiveFromListStrict.CssClass = enabled ? "radio_button" : "radio_button_disabled";

			this.txtUser.CssClass = enabled ? "editbox" : "editbox_disabled";
			this.butAdd.CssClass = enabled ? "button" : "button_disabled";

			// With setDefaultRestrictionSetting true and restriction off, exclude-from-list
			// becomes the selected radio.
			if (setDefaultRestrictionSetting && !enabled)
			{
				this.optExcludeFromList.Checked = true;
				this.optExcludeFromListLoose.Checked = false;
				this.optArchiveFromList.Checked = false;
			}
		}

		protected void chkEnableArchivingRestriction_CheckedChanged(object sender, EventArgs e)
		{
			// Passes false so the user's current radio choice is kept when the box is toggled.
			this.ArchivingRestrictionChanged(false);
			vm.DisplayUnsavedItems();
		}

		#endregion
	}
}
