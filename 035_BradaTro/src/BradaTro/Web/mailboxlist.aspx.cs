/*
 * Edits a per-user list of mailboxes kept in an XML file, whose path comes from the XMLPath app
 * setting, together with the MailboxUserNameStyle profile setting. On first load, Refresh reads
 * the file into both the grid and ViewState. AddButton_Click and lstAccessGroups_DeleteCommand
 * then change only the ViewState copy and set the ChangedMailbox flag. Nothing reaches the file
 * until the configuration master raises SavePressed. SaveData then compares the ViewState list
 * with the file by GUID, adds and removes entries, saves the style and, when something changed,
 * registers a tree refresh. Page_Load compares the checkbox with the style baseline in ViewState
 * to keep the unsaved-changes warning showing.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using BradaTro.Ada.Security;
using BradaTro.Ada.Elements;
using BradaTro.Web.Code;
using Telerik.WebControls;

namespace BradaTro.Web
{
public class mailboxlist : System.Web.UI.Page
{
    #region Variables
    private const string _cat = "mailboxlist";
    #endregion

    protected System.Web.UI.WebControls.Image imgTop;
    protected System.Web.UI.WebControls.Label txtTitle;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
    protected System.Web.UI.WebControls.Label txtDescription;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
    protected System.Web.UI.WebControls.Label txtMailboxViewLabel;
    protected System.Web.UI.WebControls.CheckBox chkMailboxUserNameStyle;
    protected System.Web.UI.WebControls.Label txtMailboxesList;
    protected System.Web.UI.WebControls.Label txtMailboxDesc;
    protected System.Web.UI.WebControls.Label txtUserAcctsLabel;
    protected Telerik.WebControls.RadComboBox comboUsersNoAlls;
    protected System.Web.UI.WebControls.Button AddButton;
    protected Telerik.WebControls.RadGrid lstAccessGroups;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

    /// <summary>
    /// Set in OnInit from the master page; the other handlers use it directly, so the page expects
    /// to run under a ConfigurationViewMaster.
    /// </summary>
    private ConfigurationViewMaster vm;

    protected override void OnInit(EventArgs e)
    {
        try
        {
            //Initialize StringProvider
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();

            StringsProvider2.BeginInit();
            StringsProvider2.EndInit();

            StringsProvider3.BeginInit();
            StringsProvider3.EndInit();
            
            
            base.OnInit(e);

            vm = this.Master as ConfigurationViewMaster;
            // Without that master the save handler is never wired, so SaveData cannot run.
            if (vm == null)
            {
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
                return;
            }
            // SaveData is the only route by which edits reach the XML file and the profile; it
            // runs when the master raises this event.
            vm.SavePressed += new SaveButtonPressedEventHandler(SaveData);
        }
        catch (Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + se.Message, _cat);
            vm.DisplayException(new Exception(StringsProvider1.GetString(this, "DataConfigurationLoadFailure")));
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Placeholder value; it is overwritten just below from the checkbox, 'full' when checked
        // and 'partial' otherwise.
        string strMailboxViewLabel = "full";

        try
        {
            // The loading text is set only on the initial request, not on postbacks.
            if (!this.Page.IsPostBack)
            {
                comboUsersNoAlls.LoadingMessage = StringsProvider1.GetString(this, "LoadingUsers");
            }
            
            
            imgTop.ImageUrl = "img/mailbox_folder32.gif";

            if (chkMailboxUserNameStyle.Checked)
            {
                strMailboxViewLabel = "full";
            }
            else
            {
                strMailboxViewLabel = "partial";
            }

            // Clicking the checkbox runs the master's unsaved-items script on the client, before
            // any postback.
            this.chkMailboxUserNameStyle.Attributes.Add("onclick", vm.GetDisplayUnsavedItemsScript());

            //reset the whole list.
            if (!this.Page.IsPostBack && !this.Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase) /*rcbID=RCB237252*/)
            {
                // Runs only on a first request whose query string does not start with rcbID;
                // Refresh reloads the list and sets the checkbox from the profile, so the label is
                // recomputed afterwards.
                Refresh();
                strMailboxViewLabel = chkMailboxUserNameStyle.Checked ? "full" : "partial";
                AdaIdentity userInfo = (AdaIdentity)AdaHelper.CurrentUser.Identity;
                // Stores the style as loaded; this is the baseline that later postbacks compare
                // against and that SaveData updates after saving.
                if (this.ViewState["MailboxUserNameStyle"] == null) 
                {
                    this.ViewState["MailboxUserNameStyle"] = strMailboxViewLabel;
                }
            }

            //
            // If the things we just loaded are not the same have we have now in view state then we have changed something
            // we made it this far which means we didn't cancel, so we need to inform the user 
            if (!strMailboxViewLabel.Equals(this.ViewState["MailboxUserNameStyle"].ToString().Trim().ToLower()))
            {
                // Reached when the checkbox no longer matches the baseline, e.g. a baseline of
                // 'full' with the box cleared gives 'partial'.
                ClientScript.RegisterStartupScript(typeof(string), "GetDisplayUnsavedItemsScript", "<script>" + vm.GetDisplayUnsavedItemsScript() + "</script>");
            }
            else if (this.ViewState["ChangedMailbox"] != null && (bool)this.ViewState["ChangedMailbox"])
            {
                // Otherwise a pending add or delete, flagged by ChangedMailbox, keeps the warning
                // showing across postbacks until SaveData clears the flag.
                ClientScript.RegisterStartupScript(typeof(string), "GetDisplayUnsavedItemsScript", "<script>" + vm.GetDisplayUnsavedItemsScript() + "</script>");
            }
        }
        catch (Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Error: on Page Load, Details: " + se.Message, _cat);
            vm.DisplayException(new Exception(StringsProvider1.GetString(this, "DataConfigurationLoadFailure")));
        }
    }


    /// <summary>
    /// Adds the combo's selected user to the ViewState copy of the list, skipping a GUID already
    /// present. It then re-sorts by user name and rebinds; the file is untouched until SaveData.
    /// </summary>
    protected void AddButton_Click(object sender, System.EventArgs e) 
    {

        List<MailboxUser> listMailboxAccounts=null;
        MailHelper mailhelper;
        string strFilePath = "";

        try 
        {
            ///check whether the selected user is All_Users. 
            if(comboUsersNoAlls.Value.Trim()=="*")
            {
                // Both '*' and '%' are rejected with the same localized error, and the handler
                // returns before touching the list.
                vm.DisplayException(new Exception(StringsProvider1.GetString(this, "ErrorAllUsersNotAllowed")));
                return;
            }

            ///check whether the selected user is All_Users. 
            if (comboUsersNoAlls.Value.Trim() == "%")
            {
                vm.DisplayException(new Exception(StringsProvider1.GetString(this, "ErrorAllUsersNotAllowed")));
                return;
            }

            // Falls back to the file when ViewState holds no list.
            if(this.ViewState["mailboxAccounts"]==null)
            {

                strFilePath = Request.MapPath(System.Configuration.ConfigurationManager.AppSettings["XMLPath"]);
                mailhelper = new MailHelper(this.Context);
                listMailboxAccounts = mailhelper.LoadListOfUsers(strFilePath);
                mailhelper=null;

            }
            else
            {
                listMailboxAccounts = (List<MailboxUser>)this.ViewState["mailboxAccounts"];
            }
            

            // An empty value adds nothing, but the list is still sorted, stored and rebound below.
            if (comboUsersNoAlls.Value != "")
            {
                // Duplicates are matched by GUID ignoring case, not by name, so two users with the
                // same display name can both appear.
                if (!listMailboxAccounts.Exists( mailbox => mailbox.strGUID.Equals(comboUsersNoAlls.Value, StringComparison.InvariantCultureIgnoreCase)))
                {
                    listMailboxAccounts.Add(new MailboxUser(comboUsersNoAlls.Text, comboUsersNoAlls.Value));

                    // This flag is what makes SaveData write the file; without it an added row
                    // would never be saved.
                    this.ViewState["ChangedMailbox"] = true;
                    // Every registration in this class uses the same type and key, so at most one
                    // copy of the warning script is emitted per response.
                    ClientScript.RegisterStartupScript(typeof(string), "GetDisplayUnsavedItemsScript", "<script>" + vm.GetDisplayUnsavedItemsScript() + "</script>");
                }
            }
        
            // Sorts by user name with string.CompareTo, which compares using the current culture.
            listMailboxAccounts.Sort(delegate(MailboxUser mailbox1, MailboxUser mailbox2) 
                { return mailbox1.strUserName.CompareTo(mailbox2.strUserName);}
                );

            // The list is kept in ViewState between postbacks, so MailboxUser has to be
            // serializable for the page to render.
            this.ViewState["mailboxAccounts"] = listMailboxAccounts;
            lstAccessGroups.DataSource = listMailboxAccounts;
            lstAccessGroups.DataBind();

            ///clear all controls after insert user successfully
            comboUsersNoAlls.Value = "";
            // Clearing the combo means a repeated click without a new choice takes the empty-value
            // path above.
            comboUsersNoAlls.Text = "";
        }
        catch (Exception se) 
        {
            System.Diagnostics.Trace.WriteLine("Error: while adding mailbox to list, Details: " + se.Message, _cat);
            vm.DisplayException(new Exception(StringsProvider1.GetString(this, "DataConfigurationLoadFailure")));
        }
    }


    /// <summary>
    /// This method loads data required for the page to function.
    /// </summary>
    protected void Refresh()
    {
        try
        {
            // Refresh is called only from Page_Load's first-load branch; its generic rethrow
            // surfaces there as the load-failure message.
            using (AdaCallContext.Enter(false))
            {
                FillWithListOfMailboxes();
                System.Diagnostics.Trace.WriteLine("Refresh page", _cat);
                
                ///Set MailboxUserNameStyle
                if (this.Context.Profile.GetPropertyValue("MailboxUserNameStyle") != null) 
                {
                    // A stored style other than 'full' clears the box; with no stored value the
                    // checkbox keeps its default state.
                    chkMailboxUserNameStyle.Checked = this.Context.Profile.GetPropertyValue("MailboxUserNameStyle").ToString() == "full";
                }
                

            }
        }
        catch (Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Error: While refreshing, Details: " + se.Message, _cat);
            throw new Exception("An error occurred while refreshing contents");
        }
    }


    private void FillWithListOfMailboxes() 
    {

        string strFilePath = "";
        MailHelper mailHelper = null;
        List<MailboxUser> listMailboxAccounts = null;

        try 
        {
            // Treats the XMLPath setting as a virtual path and maps it to a physical file path on
            // the server.
            strFilePath = Request.MapPath(System.Configuration.ConfigurationManager.AppSettings["XMLPath"]);
            mailHelper = new MailHelper(this.Context);
            listMailboxAccounts = mailHelper.LoadListOfUsers(strFilePath);
            mailHelper = null;

            lstAccessGroups.DataSource = listMailboxAccounts;
            lstAccessGroups.DataBind();

            // Seeds the ViewState copy that the add, delete and save handlers all work from.
            this.ViewState["mailboxAccounts"] = listMailboxAccounts;

        }
        catch (Exception se)
        {

            System.Diagnostics.Trace.WriteLine("Error: while FillWithListOfMailboxes(), Details: " + se.Message, _cat);
            throw new Exception("Error occurred while filling the list with mailboxes in profile");
        }
    }

    /// <summary>
    /// Runs from the master's SavePressed event. It writes the style to the profile first, then
    /// reconciles the file with the ViewState list only if ChangedMailbox is set. Finally it clears
    /// the flag and reports success; a failure skips those last steps and shows the load-failure
    /// message.
    /// </summary>
    public void SaveData(object sender, EventArgs e)
    {
        List<MailboxUser> listMailboxAccounts = null;
        MailHelper mailHelper = null;
        List<MailboxUser> listMailboxAccountsFromFile=null;

        string strFilePath = "";
        CacheHelper ch = null;
        bool blnResetBrowser = false;
        string strMailboxViewLabel;

        using (AdaCallContext.Enter(false)) 
        {
            try 
            {
                //
                // Determine if we are going to trigger a refresh of the browsing data  because we changed the mailbox name style
                if (chkMailboxUserNameStyle.Checked) 
                {
                    strMailboxViewLabel = "full";
                }
                else 
                {
                    strMailboxViewLabel = "partial";
                }
                // A style change resets the browsing caches only when a previous value was stored;
                // a first save with no stored value resets nothing.
                if (this.Context.Profile.GetPropertyValue("MailboxUserNameStyle") != null && this.Context.Profile.GetPropertyValue("MailboxUserNameStyle").ToString() != strMailboxViewLabel) 
                {
                    System.Diagnostics.Trace.WriteLine("MailboxUserNameStyle changed. Reset browsing caches", _cat);
                    ch = new CacheHelper(this.Context, "");
                    ch.DatabaseReset();
                    blnResetBrowser = true;
                }

                //
                // Now save the property in the user profile
                
                this.Context.Profile.SetPropertyValue("MailboxUserNameStyle", strMailboxViewLabel);
                System.Diagnostics.Trace.WriteLine("Saved", _cat);
                // Updating the baseline here stops Page_Load from showing the unsaved warning for
                // the style after a save.
                this.ViewState["MailboxUserNameStyle"] = strMailboxViewLabel;

                //
                // Now save the list of mailboxes if something changed
                try 
                {
                    if (this.ViewState["ChangedMailbox"] != null && (bool)this.ViewState["ChangedMailbox"])
                    {
                        //
                        // We get a list of mailboxes from the file, so that we can determine whether we need to remove them later
                        strFilePath = Request.MapPath(System.Configuration.ConfigurationManager.AppSettings["XMLPath"]);
                        mailHelper = new MailHelper(this.Context);
                        // The file is reread at save time, so the comparison uses its current
                        // contents, not what the page loaded earlier.
                        listMailboxAccountsFromFile = mailHelper.LoadListOfUsers(strFilePath);

                        //
                        // Now we add any new ones, and any that may have been removed, we remove
                        if (this.ViewState["mailboxAccounts"] != null)
                        {
                            listMailboxAccounts = (List<MailboxUser>)this.ViewState["mailboxAccounts"];
                            // Entries in ViewState but not in the file are added; e.g. a page list
                            // {A,B} and a file {A,C} add B here, and the next loop removes C, all
                            // matched by GUID ignoring case.
                            foreach (MailboxUser mailboxUser in listMailboxAccounts)
                            {
                                if (!listMailboxAccountsFromFile.Exists(mailbox => mailbox.strGUID.Equals(mailboxUser.strGUID, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    mailHelper.AddUserMailBox(mailboxUser.strUserName, mailboxUser.strGUID, strFilePath);
                                    blnResetBrowser = true;
                                }
                            }

                            foreach (MailboxUser mailboxUser in listMailboxAccountsFromFile)
                            {
                                if (!listMailboxAccounts.Exists(mailbox => mailbox.strGUID.Equals(mailboxUser.strGUID, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    mailHelper.RemoveUserMailBox(mailboxUser.strUserName, mailboxUser.strGUID, strFilePath);
                                    blnResetBrowser = true;
                                }
                            }
                        }
                        mailHelper = null;
                    }
                }
                catch (Exception se) 
                {
                    System.Diagnostics.Trace.WriteLine("Error: While updating mailbox, Details: " + se.Message, _cat);
                    // Rethrown to the outer catch, which skips the tree refresh, the flag reset
                    // and the success message; file changes made before the failure remain.
                    throw new Exception("Error while updating mailbox");
                }

                if (blnResetBrowser)
                {
                    // Emits a call to the client function UpdateTree only when the style or the
                    // mailbox file changed.
                    this.ClientScript.RegisterStartupScript(typeof(string), "populateFields", "<script>UpdateTree();</script>");
                }
                
                // Clearing the flag ends the unsaved warning in Page_Load and makes the next save
                // skip the file unless another add or delete happens.
                this.ViewState["ChangedMailbox"] = false;
                System.Diagnostics.Trace.WriteLine("Saved Mailbox", _cat);
                vm.DisplaySaveSuccess();
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: Saving page, Details: " + se.Message, _cat);
                vm.DisplayException(new Exception(StringsProvider1.GetString(this, "DataConfigurationLoadFailure")));
            }
        }
    }


    /// <summary>
    /// This method will be used to be delete the item in data grid
    /// After marking the item for deletion.
    /// Data grid will be created again with remaining items..
    /// </summary>
    /// <param name="source"></param>
    /// <param name="e"></param>
    public void lstAccessGroups_DeleteCommand(object source, GridCommandEventArgs e)
    {
        int index = -1;
        string strFilePath = "";
        List<MailboxUser> listMailboxAccounts = null;
        MailHelper mailHelper = null;

        try 
        {
            // ItemIndex is the row position in the grid and indexes the ViewState list directly;
            // each bind uses the same list object that is stored, which keeps the positions
            // aligned.
            index = e.Item.ItemIndex;

            if (this.ViewState["mailboxAccounts"] == null)
            {
                strFilePath = Request.MapPath(System.Configuration.ConfigurationManager.AppSettings["XMLPath"]);
                mailHelper = new MailHelper(this.Context);
                listMailboxAccounts = mailHelper.LoadListOfUsers(strFilePath);
                mailHelper = null;
            }
            else
            {
                listMailboxAccounts = (List<MailboxUser>)this.ViewState["mailboxAccounts"];
            }


            // Removes by position; an index past the end throws ArgumentOutOfRangeException, which
            // the catch below handles.
            listMailboxAccounts.Remove(listMailboxAccounts[index]);
            this.ViewState["ChangedMailbox"] = true;
            ClientScript.RegisterStartupScript(typeof(string), "GetDisplayUnsavedItemsScript", "<script>" + vm.GetDisplayUnsavedItemsScript() + "</script>");

            listMailboxAccounts.Sort(delegate(MailboxUser mailbox1, MailboxUser mailbox2) { return mailbox1.strUserName.CompareTo(mailbox2.strUserName); });
            this.ViewState["mailboxAccounts"] = listMailboxAccounts;

            lstAccessGroups.DataSource = listMailboxAccounts;
            lstAccessGroups.DataBind();
        }
        catch (Exception se) 
        {
            System.Diagnostics.Trace.WriteLine("Error: while adding mailbox to list, Details: " + se.Message, _cat);
            vm.DisplayException(new Exception(StringsProvider1.GetString(this, "DataConfigurationLoadFailure")));
        }
    }


    /// <summary>
    /// This will be the called from aspx page to
    /// Evaluate MailboxUser instance to string
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    protected string EvaluateMailboxUser(object item)
    {
        try
        {
            if (item is MailboxUser)
            {
                // Returns the user name for a MailboxUser and an empty string for anything else,
                // including null, since the is test fails on null.
                return ((MailboxUser)item).strUserName;
            }
            else
                return "";

        }
        catch (Exception se)
        {
            System.Diagnostics.Trace.WriteLine("Error: while evaluating mailbox username, Details: " + se.Message, _cat);
            return "";
        }
    }


    protected string GetButDeleteToolTip()
    {
        // Tooltip text for the delete button, looked up under this page's key.
        return StringsProvider1.GetString(this, "butDeleteToolTip");
    }
}
}
