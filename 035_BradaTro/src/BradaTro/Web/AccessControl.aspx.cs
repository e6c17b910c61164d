/*
 * Lets a user edit the access-control part of the stored security settings: the full-access group,
 * the group-manager pairs, the account-to-owner mappings and the shared-mailbox-to-group mappings.
 * The lazy properties `Security`, `Mapper` and `SharedMailboxMapper` load their data either from
 * ViewState or from the master page's settings. `SaveViewState` writes all three back on every
 * request, so edits survive postbacks until saved. The add and delete handlers change these
 * in-memory lists, re-sort them and rebind the matching grid. `SaveData`, raised by the master's
 * save button, turns the flat lists back into the settings arrays, stores and audits them, and
 * resets the security cache. The two `Compare` methods sort rows by resolved display names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;

using BradaTro.CS;
using BradaTro.Ada.Security;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Services;

using Telerik.WebControls;
using LANDETRO.Common.Web.Localization;

namespace BradaTro.Web {
	/// <summary>
	/// Access control configuration page
	/// </summary>
	public class AccessControl : System.Web.UI.Page, System.Collections.IComparer, System.Collections.Generic.IComparer<UserInterfaceUsersMap> {
		#region global

		/// <summary>
		/// Category string passed to every Trace.WriteLine call in this page, so its messages can
		/// be filtered together.
		/// </summary>
		private const string _cat = "accesscontrol";
		/// <summary>
		/// Created anew in Page_Load on each request; ResolveUserEntry and ResolveNewUser (and so
		/// both Compare methods) use it, so they depend on Page_Load having run first.
		/// </summary>
		private AdaInformation ada;

		/// <summary>
		/// Per-request cache behind the Security property; null until the first read in a request.
		/// </summary>
		private CSSecurity css;
		private ConfigurationViewMaster vm;

		/// <summary>
		/// Contains a list of mappings while the site is open (i.e. not saved before)
		/// </summary>
		private List<UserInterfaceUsersMap> mapper;
		/// <summary>
		/// Rows for the shared-mailbox grid: originalUser is the mailbox account id, newUser holds
		/// the group id and originalName the mailbox user name.
		/// </summary>
		private List<UserInterfaceUsersMap> sharedMailboxMapper;

		#endregion

		#region controls

		protected System.Web.UI.WebControls.Image imgTop;
		protected Label txtTitle;
		protected StringsProvider StringsProvider1;
		protected Label txtDescription;
		protected StringsProvider StringsProvider2;
		protected Label txtFullAccessGroupLabel;
		protected Label txtFullAccessGroupDescription;
		protected Label txtFaLabel;
		protected RadComboBox comboFaGroup;
		protected Label txtGroupManagersLabel;
		protected Label txtGroupManagersDescription;
		protected Label txtNewManagerLabel;
		protected RadComboBox comboManager;
		protected Label txtNewGroupLabel;
		protected RadComboBox comboGroup;
		protected Button AddButton;
		protected RadGrid lstAccessGroups;
		protected Label txtUserAccessControlLabel;
		protected Label txtUserAccessControlDescription;
		protected Label txtLabelNewOwner;
		protected RadComboBox OwnerBox;
		protected Label txtLabelNewAccount;
		protected RadComboBox AccountBox;
		protected Button AddOwnerButton;
		protected RadGrid lstOwnerRelations;
		protected Label lblSharedMailbox;
		protected Label lblSharedMailboxDescription;
		protected Label lblSharedMailboxGroup;
		protected RadComboBox ddlSharedMailboxGroup;
		protected Label lblSharedMailboxAccount;
		protected RadComboBox ddlSharedMailboxAccount;
		protected Button btnAddGroup;
		protected RadGrid lstSharedMailbox;
		protected StringsProvider StringsProvider3;

		#endregion

		#region Events 

		/// <summary>
		/// Wires the master's save and cancel events and the manager/group add button, then sets
		/// combo box offsets after base initialization. Any exception is only traced, so the page
		/// still continues to load.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			try {
				((ISupportInitialize)this.StringsProvider1).BeginInit();
				((ISupportInitialize)this.StringsProvider1).EndInit();

				((ISupportInitialize)this.StringsProvider2).BeginInit();
				((ISupportInitialize)this.StringsProvider2).EndInit();

				((ISupportInitialize)this.StringsProvider3).BeginInit();
				((ISupportInitialize)this.StringsProvider3).EndInit();

				// The master page supplies the settings, the message display helpers and the
				// save/cancel buttons this page depends on.
				vm = this.Master as ConfigurationViewMaster;
				if (vm == null) System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);

				// Subscribing here means the save button on the master page runs SaveData on this
				// page's in-memory state.
				vm.SavePressed += new SaveButtonPressedEventHandler(this.SaveData);
				vm.CancelPressed += new CancelButtonPressedEventHandler(this.CancelConfig);
				this.AddButton.Click += new EventHandler(this.AddButton_Click);

				base.OnInit(e);

				//To have the comboboxes appearing at the right places
				comboFaGroup.OffsetX = 2;
				comboFaGroup.OffsetY = 2;

				comboGroup.OffsetX = 2;
				comboGroup.OffsetY = 2;

				comboManager.OffsetX = 2;
				comboManager.OffsetY = 2;

				OwnerBox.OffsetX = 2;
				OwnerBox.OffsetY = 2;

				AccountBox.OffsetX = 2;
				AccountBox.OffsetY = 2;

			} catch (Exception ex) {
				System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
			}
		}

		#region strings

		protected String GetNowLoading() {
			return this.StringsProvider1.GetString("/navigation_aspx..Loading");
		}

		protected String GetDeleteBtnTooltip() {
			return this.StringsProvider1.GetString(this, "DeleteBtnTT");
		}

		protected String GetNoEntriesCreated() {
			return this.StringsProvider1.GetString(this, "NoEntriesCreated");
		}

		#endregion

		#region obsolete session replacing functions?

		/// <summary>
		/// Lookup order is the field, then ViewState, then the master's settings. The safe-mode
		/// warning is shown only on a request that falls through to the settings, normally the
		/// first view. The setter replaces only the field; SaveViewState persists it.
		/// </summary>
		public CSSecurity Security {
			get {
				if (this.css == null) {
					this.css = this.ViewState["Security"] as CSSecurity;

					if (this.css == null) {
						using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
							System.Diagnostics.Trace.WriteLine("Load Security from CS", _cat);

							this.css = this.vm.settings.Security;

							// Warn if in safe mode
							if (this.vm.settings.IsSafeMode) {
								System.Diagnostics.Trace.WriteLine("Warning: safe mode", _cat);
								this.vm.DisplayWarningMessage(this.StringsProvider1.GetString(this, "SafeModeWarning"));
							}
						}
					} else {
						System.Diagnostics.Trace.WriteLine("Loaded Security from ViewState", _cat);

					}
				}
				return this.css;
			}
			set {
				this.css = value;
			}
		}

		public List<UserInterfaceUsersMap> Mapper {
			get {
				// Flattens the stored mappings into one row per target account. For example, a
				// UserMapper whose NewUsers is [x, z] becomes two rows that share the same
				// original id and name.
				if (this.mapper == null) {
					this.mapper = this.ViewState["Mapper"] as List<UserInterfaceUsersMap>;
					if (this.mapper == null) {
						using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
							System.Diagnostics.Trace.WriteLine("Load Mapper from CS", _cat);
							this.mapper = new List<UserInterfaceUsersMap>();
							// With no stored mappings the list stays empty, never null.
							if (this.Security.UsersMap != null) {
								foreach (UserMapper m in this.Security.UsersMap) {
									foreach (string n in m.NewUsers) {
										this.mapper.Add(new UserInterfaceUsersMap(m.OriginalUser.UserGuid, n, m.OriginalUser.UserName));
									}
								}
							}
						}
					} else {
						System.Diagnostics.Trace.WriteLine("Loaded Mapper from ViewState", _cat);
					}
				}
				return this.mapper;
			}
			set {
				this.mapper = value;
			}

		}

		/// <summary>
		/// Builds one row per stored SharedMailbox. The group goes into newUser, so the grid
		/// resolvers and the Compare methods can treat both lists the same way.
		/// </summary>
		public List<UserInterfaceUsersMap> SharedMailboxMapper {
			get {
				if (this.sharedMailboxMapper == null) {
					this.sharedMailboxMapper = this.ViewState["SharedMailboxMapper"] as List<UserInterfaceUsersMap>;

					if (this.sharedMailboxMapper == null) {
						using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
							System.Diagnostics.Trace.WriteLine("Load Shared Mailbox Mapper from CS", _cat);
							this.sharedMailboxMapper = new List<UserInterfaceUsersMap>();
							if (this.Security.SharedMailboxes != null) {
								foreach (SharedMailbox m in this.Security.SharedMailboxes) {
									this.sharedMailboxMapper.Add(new UserInterfaceUsersMap(m.Mailbox.UserGuid,
										m.Group, m.Mailbox.UserName));
								}
							}
						}
					} else {
						System.Diagnostics.Trace.WriteLine("Loaded Shared Mailbox Mapper from ViewState", _cat);
					}
				}
				return this.sharedMailboxMapper;
			}
			set {
				this.sharedMailboxMapper = value;
			}

		}

		/// <summary>
		/// saves values in viewstate
		/// </summary>
		protected override object SaveViewState() {
			// Reading the properties forces them to load, so ViewState holds all three values
			// before the base class serializes it. The values then survive postbacks until
			// SaveData stores them.
			ViewState["Security"] = this.Security;
			ViewState["Mapper"] = this.Mapper;
			ViewState["SharedMailboxMapper"] = this.SharedMailboxMapper;

			return base.SaveViewState();
		}

		#endregion

		protected void Page_Load(Object sender, EventArgs e) {
			// The loading text for the combo boxes is set only on the first request and is kept by
			// control state afterwards.
			if (!Page.IsPostBack) {
				String lm = GetNowLoading();
				this.comboFaGroup.LoadingMessage = lm;
				this.comboGroup.LoadingMessage = lm;
				this.comboManager.LoadingMessage = lm;
				this.AccountBox.LoadingMessage = lm;
				this.OwnerBox.LoadingMessage = lm;
				this.ddlSharedMailboxAccount.LoadingMessage = lm;
				this.ddlSharedMailboxGroup.LoadingMessage = lm;
			}

			ada = new AdaInformation();

			try {
				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					// access control list
					if (!(IsPostBack || Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))) {
						// Sorting the array itself, by manager display name, keeps the grid row
						// index equal to the array index, which lstAccessGroups_DeleteCommand
						// relies on.
						Array.Sort(this.Security.AccessGroups, this);
						this.lstAccessGroups.DataSource = this.Security.AccessGroups;
						this.lstAccessGroups.DataBind();

						// Uses the generic Compare, so rows are ordered by the resolved display
						// name of newUser.
						this.Mapper.Sort(this);
						this.lstOwnerRelations.DataSource = this.Mapper;
						this.lstOwnerRelations.DataBind();

						this.SharedMailboxMapper.Sort(this);
						this.lstSharedMailbox.DataSource = this.SharedMailboxMapper;
						this.lstSharedMailbox.DataBind();

						if (this.vm .settings  != null) {
							//full access
							if (this.Security.FullAccessGroup != null && !string.IsNullOrEmpty(this.Security.FullAccessGroup)) {
								try {
									AdaGroup fullAccessGroup = AdaHelper.GetGroupByID(this.Security.FullAccessGroup);
									this.comboFaGroup.Value = fullAccessGroup.Guid;
									this.comboFaGroup.Text = fullAccessGroup.DisplayName + " (" + fullAccessGroup.Name + ")";
								} catch (Exception) {
									this.comboFaGroup.Value = "";
									this.comboFaGroup.Text = "";
								}
							} else {
								this.comboFaGroup.Value = "";
								this.comboFaGroup.Text = "";
							}
						}
					}
				}
			} catch (System.Exception ex) {
				vm.DisplayException(ex);
			}
		}

		/// <summary>
		/// saves the data when the save button was clicked
		/// </summary>
		public void SaveData(object sender, EventArgs e) {
			// Rebuilds the security object from the in-memory lists, stores it through the
			// master's settings, audits the change and reloads the parent view. Any exception is
			// shown through the master page instead of being thrown.
			using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
				try {
					//get full access group
					this.Security.FullAccessGroup = this.comboFaGroup.Value;

					// Groups rows by original user. For example, rows (A,x), (B,y), (A,z) give two
					// UserMappers: A with [x, z] and B with [y], in first-seen order.
					List<UserMapper> tmpUserMap = new List<UserMapper>();

					//rework the bottom grid to a UserMapper
					foreach (UserInterfaceUsersMap map in this.Mapper) {
						bool found = false;

						//search for an existing entry in the object
						for (int i = 0; i < tmpUserMap.Count; i++) {
							//a match was found in the new object: add a new target account
							if (tmpUserMap[i].OriginalUser.UserGuid.Equals(map.originalUser, StringComparison.InvariantCultureIgnoreCase)) {
								List<string> temp = new List<string>(tmpUserMap[i].NewUsers);
								temp.Add(map.newUser);
								tmpUserMap[i].NewUsers = temp.ToArray();
								found = true;
								break;
							}
						}

						//create a new entry in the new object
						if (!found) {
							UserMapper tempMapper = new UserMapper();
							tempMapper.OriginalUser = new SimpleUser(map.originalUser, map.originalName);
							tempMapper.NewUsers = new string[] { map.newUser };
							tmpUserMap.Add(tempMapper);
						}
					}

					//save the object to viewstate
					this.Security.UsersMap = tmpUserMap.ToArray();


					//shared mailbox mapping
					List<SharedMailbox> tmpSharedMailboxMap = new List<SharedMailbox>();

					// Each shared-mailbox row maps one-to-one to a SharedMailbox, with no
					// grouping.
					foreach (UserInterfaceUsersMap map in this.SharedMailboxMapper) {
						SharedMailbox smailbox = new SharedMailbox();
						smailbox.Mailbox = new SimpleUser(map.originalUser, map.originalName);
						smailbox.Group = map.newUser;
						tmpSharedMailboxMap.Add(smailbox);
					}

					//save the object to viewstate
					this.Security.SharedMailboxes = tmpSharedMailboxMap.ToArray();

					AuditWrapper audit = new AuditWrapper(this.Context, this.ViewState);

					using (audit) {
						// The old settings are captured before the assignment below, so the audit
						// can record the old and new values side by side.
						CSSecurity oldSecurity= this.vm.settings.Security;

						//store settings in CS component (store in DB)
						this.vm.settings.Security = this.Security;

						audit.LogConfigurationAction(this.Security, oldSecurity, CSType.Security);
					}


					//refresh grid
					string refreshScript = "parent.window.AjaxAction('Refresh');";
					// The script runs on the client after this response and calls
					// AjaxAction('Refresh') on the parent window.
					this.Page.ClientScript.RegisterStartupScript(typeof(string), "refresh", refreshScript, true);

					// The success message and the security cache reset run only if storing and
					// auditing did not throw; otherwise control jumps to the catch block.
					vm.DisplaySaveSuccess();

                    //reset security cache
                    SecurityTest.ResetSecurity(Cache);
				} catch (System.Exception ex) {
					vm.DisplayException(ex);
				}
			}
		}

		/// <summary>
		/// cancels the config
		/// </summary>
		public void CancelConfig(object sender, EventArgs e) {
			//nothing to cancel, if pressed while being in Access Control
		}

		/// <summary>
		/// Resolves the group information in the grid
		/// </summary>
		protected string ResolveGroupEntry(Object o) {
			// For a ManagedGroup this resolves its Group; for a UserInterfaceUsersMap it resolves
			// newUser as a group id (the shared-mailbox grid). A failed lookup or any other type
			// yields an empty string.
			string retVal;

			try {
				if (o is ManagedGroup) {
					ManagedGroup item = (ManagedGroup)o;

					try {
						retVal = AdaHelper.GetGroupByID(item.Group).DisplayName;
					} catch (Exception) {
						retVal = "";
					}

				} else if (o is UserInterfaceUsersMap) {
					UserInterfaceUsersMap item = (UserInterfaceUsersMap)o;

					try {
						retVal = AdaHelper.GetGroupByID(item.newUser).DisplayName;
					} catch (Exception) {
						retVal = "";
					}

				} else {
					retVal = "";
				}
			} catch (System.Exception ex) {
				vm.DisplayException(ex);
				retVal = "";
			}

			return retVal;
		}

		/// <summary>
		/// resolved a user entry in the grid (name + surname)
		/// </summary>
		protected string ResolveUserEntry(Object o) {
			// Only a ManagedGroup has a user to resolve, namely its Manager. This is also the sort
			// key used by Compare(Object, Object).
			string retVal;

			try {
				if (o is ManagedGroup) {
					ManagedGroup item = (ManagedGroup)o;

					try {
						retVal = this.ada.GetUserByID(item.Manager).DisplayName;
					} catch (Exception) {
						retVal = "";
					}

				} else {
					retVal = "";
				}
			} catch (System.Exception ex) {
				vm.DisplayException(ex);
				retVal = "";
			}

			return retVal;
		}

		/// <summary>
		/// resolves the original user in the grid
		/// </summary>
		protected string ResolveOriginalUser(Object o) {
			// Returns the stored originalName without any lookup, so the grid shows the bracketed
			// text captured when the row was added.
			string retVal;

			try {
				if (o is UserInterfaceUsersMap) {
					UserInterfaceUsersMap item = (UserInterfaceUsersMap)o;

					retVal = item.originalName;

				} else {
					retVal = "";
				}
			} catch (System.Exception ex) {
				vm.DisplayException(ex);
				retVal = "";
			}

			return retVal;
		}

		/// <summary>
		/// resolves a new user entry in the grid
		/// </summary>
		protected string ResolveNewUser(Object o) {
			// Resolves newUser as a user id and returns an empty string when the lookup fails.
			// This is the sort key used by the generic Compare.
			string retVal;

			try {
				if (o is UserInterfaceUsersMap) {
					UserInterfaceUsersMap item = (UserInterfaceUsersMap)o;

					try {
						retVal = this.ada.GetUserByID(item.newUser).DisplayName;
					} catch (Exception) {
						retVal = "";
					}

				} else {
					retVal = "";
				}
			} catch (System.Exception ex) {
				vm.DisplayException(ex);
				retVal = "";
			}

			return retVal;
		}


		#region Comboboxes
		/// <summary>
		/// full access group selected
		/// </summary>
		public void comboFaGroup_SelectedIndexChanged(Object o, RadComboBoxSelectedIndexChangedEventArgs e) {
			// Selecting a group only flags unsaved changes; the value is read from the combo when
			// SaveData runs.
			vm.DisplayUnsavedItems();
		}

		/// <summary>
		/// An empty selection or a duplicate returns early and skips the combo reset at the end.
		/// Success or an exception both reach the reset.
		/// </summary>
		private void AddButton_Click(object sender, EventArgs e) {
			try {
				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					//dont accept empty values
					if (string.IsNullOrEmpty(this.comboManager.Value) ||
						string.IsNullOrEmpty(this.comboGroup.Value)) {
						return;
					}

					ManagedGroup mg = new ManagedGroup();
					mg.Group = this.comboGroup.Value;
					mg.Manager = this.comboManager.Value;

					foreach (ManagedGroup group in this.Security.AccessGroups) {
						// A pair counts as a duplicate when both group and manager match, ignoring
						// case.
						if (group.Group.Equals(mg.Group, StringComparison.InvariantCultureIgnoreCase) &&
							group.Manager.Equals(mg.Manager, StringComparison.InvariantCultureIgnoreCase)
							) {
							this.vm.DisplayWarningMessage(this.StringsProvider1.GetString(this, "EntryExistsWarning"));
							return;
						}
					}

					// The array is copied into a list to append, then replaced, because arrays
					// have a fixed size.
					List<ManagedGroup> tmp = new List<ManagedGroup>(this.Security.AccessGroups);
					tmp.Add(mg);
					this.Security.AccessGroups = tmp.ToArray();

					// Re-sorting after each add keeps the grid index aligned with the array index
					// for the delete handler.
					Array.Sort(this.Security.AccessGroups, this);

					vm.DisplayUnsavedItems();

					this.lstAccessGroups.DataSource = Security.AccessGroups;
					this.lstAccessGroups.DataBind();
				}
			} catch (Exception ex) {
				vm.DisplayException(ex);
			}

			this.comboManager.Value = "";
			this.comboGroup.Value = "";
			this.comboManager.Text = "";
			this.comboGroup.Text = "";
		}

		/// <summary>
		/// deletes a group from our security object
		/// </summary>
		public void lstAccessGroups_DeleteCommand(object source, GridCommandEventArgs e) {
			// ItemIndex is treated as an index into AccessGroups, which holds only while the grid
			// is bound to the array in the same sorted order. An index beyond the end is ignored.
			int itemIndex = e.Item.ItemIndex;
			List<ManagedGroup> tmp = new List<ManagedGroup>(this.Security.AccessGroups);

			if (itemIndex < tmp.Count) {
				tmp.RemoveAt(itemIndex);

				this.Security.AccessGroups = tmp.ToArray();

				vm.DisplayUnsavedItems();

				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					try {
						this.lstAccessGroups.DataSource = Security.AccessGroups;
						this.lstAccessGroups.DataBind();
					} catch (Exception ex) {
						vm.DisplayException(ex);
					}
				}

			}
		}
		#endregion

		#region User Mapping

		/// <summary>
		/// AccountBox supplies the original account and OwnerBox the owner stored as newUser. An
		/// empty choice or a duplicate returns early, leaving the combos filled.
		/// </summary>
		public void AddUserMapButton_Click(Object sender, EventArgs e) {
			try {
				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					//dont accept empty values
					if (string.IsNullOrEmpty(this.AccountBox.Value) ||
						string.IsNullOrEmpty(this.OwnerBox.Value)) {
						return;
					}

					UserInterfaceUsersMap mg = new UserInterfaceUsersMap();
					mg.originalUser = this.AccountBox.Value;
					mg.newUser = this.OwnerBox.Value;

					//the username of the original account is the text of the combobox
					//starting from the first "[" and ending at the very last "]"
					int openSquareBracket = this.AccountBox.Text.IndexOf('[');
					int closeSquareBracket = this.AccountBox.Text.LastIndexOf(']');

					if (openSquareBracket >= 0 && closeSquareBracket > openSquareBracket) {
						mg.originalName = AccountBox.Text.Substring(openSquareBracket, closeSquareBracket - openSquareBracket + 1);
					} else {
						mg.originalName = AccountBox.Text;
					}

					// A duplicate is the same account and owner pair, ignoring case.
					foreach (UserInterfaceUsersMap map in this.Mapper) {
						if (map.originalUser.Equals(mg.originalUser, StringComparison.InvariantCultureIgnoreCase) &&
							map.newUser.Equals(mg.newUser, StringComparison.InvariantCultureIgnoreCase)
							) {
							this.vm.DisplayWarningMessage(this.StringsProvider1.GetString(this, "EntryExistsWarning"));
							return;
						}
					}


					this.Mapper.Add(mg);

					vm.DisplayUnsavedItems();
					// Sorting after the add keeps the row order the same as the grid order, which
					// lstOwnerRelations_DeleteCommand relies on.
					this.Mapper.Sort(this);

					this.lstOwnerRelations.DataSource = this.Mapper;
					this.lstOwnerRelations.DataBind();
				}
			} catch (Exception ex) {
				vm.DisplayException(ex);
			}

			this.AccountBox.Value = "";
			this.AccountBox.Text = "";
			this.OwnerBox.Text = "";
			this.OwnerBox.Value = "";
		}


		/// <summary>
		/// Works like AddUserMapButton_Click, but for the shared-mailbox list: the mailbox account
		/// becomes originalUser and the chosen group becomes newUser.
		/// </summary>
		public void btnAddGroup_Click(object sender, EventArgs e) {
			try {
				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					//dont accept empty values
					if (string.IsNullOrEmpty(this.ddlSharedMailboxGroup.Value) ||
						string.IsNullOrEmpty(this.ddlSharedMailboxAccount.Value)) {
						return;
					}

					UserInterfaceUsersMap mg = new UserInterfaceUsersMap();
					mg.originalUser = this.ddlSharedMailboxAccount.Value;
					mg.newUser = this.ddlSharedMailboxGroup.Value;

					//the username of the original account is the text of the combobox
					//starting from the first "[" and ending at the very last "]"
					int openSquareBracket = this.ddlSharedMailboxAccount.Text.IndexOf('[');
					int closeSquareBracket = this.ddlSharedMailboxAccount.Text.LastIndexOf(']');

					if (openSquareBracket >= 0 && closeSquareBracket > openSquareBracket) {
						mg.originalName = ddlSharedMailboxAccount.Text.Substring(openSquareBracket, closeSquareBracket - openSquareBracket + 1);
					} else {
						mg.originalName = ddlSharedMailboxAccount.Text;
					}

					foreach (UserInterfaceUsersMap map in this.SharedMailboxMapper) {
						if (map.originalUser.Equals(mg.originalUser, StringComparison.InvariantCultureIgnoreCase) &&
							map.newUser.Equals(mg.newUser, StringComparison.InvariantCultureIgnoreCase)
							) {
							this.vm.DisplayWarningMessage(this.StringsProvider1.GetString(this, "EntryExistsWarning"));
							return;
						}
					}


					this.SharedMailboxMapper.Add(mg);

					vm.DisplayUnsavedItems();
					// Keeps the list order the same as the grid order for
					// lstSharedMailbox_DeleteCommand.
					this.SharedMailboxMapper.Sort(this);

					this.lstSharedMailbox.DataSource = this.SharedMailboxMapper;
					this.lstSharedMailbox.DataBind();
				}
			} catch (Exception ex) {
				vm.DisplayException(ex);
			}

			this.ddlSharedMailboxGroup.Value = "";
			this.ddlSharedMailboxGroup.Text = "";
			this.ddlSharedMailboxAccount.Text = "";
			this.ddlSharedMailboxAccount.Value = "";
		}

		public void lstOwnerRelations_DeleteCommand(object source, GridCommandEventArgs e) {
			// Removes by grid row index from the in-memory list. The change is stored only when
			// SaveData runs.
			int itemIndex = e.Item.ItemIndex;

			if (itemIndex < this.Mapper.Count) {
				this.Mapper.RemoveAt(itemIndex);

				vm.DisplayUnsavedItems();

				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					try {
						this.lstOwnerRelations.DataSource = this.Mapper;
						this.lstOwnerRelations.DataBind();
					} catch (Exception ex) {
						vm.DisplayException(ex);
					}
				}
			}
		}

		public void lstSharedMailbox_DeleteCommand(object source, GridCommandEventArgs e) {
			// Removes by grid row index; an index past the end leaves the list unchanged.
			int itemIndex = e.Item.ItemIndex;

			if (itemIndex < this.SharedMailboxMapper.Count) {
				this.SharedMailboxMapper.RemoveAt(itemIndex);

				vm.DisplayUnsavedItems();

				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					try {
						this.lstSharedMailbox.DataSource = this.SharedMailboxMapper;
						this.lstSharedMailbox.DataBind();
					} catch (Exception ex) {
						vm.DisplayException(ex);
					}
				}
			}
		}


		#endregion

		#endregion

		#region Sorting Functions

		//for sorting
		public int Compare(Object objX, Object objY) {
			// Anything other than two ManagedGroups compares as equal, so such items keep no
			// defined order.
			ManagedGroup a = objX as ManagedGroup;
			ManagedGroup b = objY as ManagedGroup;

			if (a == null || b == null) {
				return 0;
			}

			// A culture-sensitive comparison of the managers' display names; an unresolved manager
			// sorts as an empty string, ahead of named ones. Each comparison performs two lookups.
			return String.Compare(ResolveUserEntry(a), ResolveUserEntry(b));
		}

		//for sorting
		public int Compare(UserInterfaceUsersMap x, UserInterfaceUsersMap y) {
			// A null on either side compares as equal.
			if (x == null || y == null) {
				return 0;
			}

			return String.Compare(ResolveNewUser(x), ResolveNewUser(y));
		}

		#endregion
	}


	///<summary>
	/// Mapping and helper Class
	///</summary>
	[Serializable]
	public class UserInterfaceUsersMap {
		//the guid of the original account
		public String originalUser;
		//the guid of the new account
		public String newUser;

		//the name of the original account (stored for sorting only)
		public String originalName;

		/// <summary>
		/// Used by the add handlers, which set the fields afterwards. The class is marked
		/// Serializable so its lists can be stored in ViewState.
		/// </summary>
		public UserInterfaceUsersMap() { }

		public UserInterfaceUsersMap(String originalUser, String newUser, string originalName) {
			// The constructor arguments are stored without validation; nulls are kept as given.
			this.originalUser = originalUser;
			this.newUser = newUser;
			this.originalName = originalName;
		}
	}
}
