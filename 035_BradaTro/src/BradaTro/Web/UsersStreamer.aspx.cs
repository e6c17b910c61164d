/*
 * Answers the load-on-demand item requests of the page's RadComboBoxes with directory users and
 * groups, and for some boxes also accounts still in the message database but gone from the
 * directory. Each handler runs InitialComboBoxChecks, builds a Person array with a Populate or
 * Load method, and passes it to WriteItemsToComboBox, which writes up to 50 items per request and
 * sets the status message. isADRetrievalInFull switches between two modes. In one, every entry is
 * fetched and filtered by prefix here. In the other, the typed text goes to the directory and
 * empty or prompt text is refused. Errors are caught per request and shown as the combo's message
 * text.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.Configuration;
using System.Threading;

using BradaTro.Ada.Elements;
using BradaTro.Ada.Services;

using Telerik.WebControls;
using LANDETRO.Common.Web.Localization;

using BradaTro.Ada.DE;
using BradaTro.Ada.Security;

namespace BradaTro.Web
{
    /// <summary>
    ///		Summary description for UsersStreamer.
    /// </summary>
    public class UsersStreamer : System.Web.UI.Page
    {
        /// <summary>
        /// Trace category used by every message this page writes.
        /// </summary>
        private const string _cat = "userstreamer";
        /// <summary>
        /// True means every account or group is fetched and filtered by prefix in
        /// WriteItemsToComboBox; false means the typed text is sent to the directory and must be a
        /// real search. It keeps true if reading the setting fails.
        /// </summary>
        private bool isADRetrievalInFull = true; //if its true fullretrival mode else  filter by search

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected RadComboBox cboAccounts;
        protected RadComboBox comboManager;
        protected RadComboBox OwnerBox;
        protected RadComboBox AccountBox;
        protected RadComboBox comboGroup;
        protected RadComboBox comboFaGroup;
        protected RadComboBox comboRecipients;
        protected RadComboBox comboSenders;
        protected RadComboBox comboUsers;
        protected RadComboBox comboUsersNoAlls;
        protected RadComboBox ddlSharedMailboxGroup;
        protected RadComboBox ddlSharedMailboxAccount;
        protected StringsProvider StringsProvider3;

#region Web Form Designer generated code


        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).EndInit();
            

            base.OnInit(e);
        }
        #endregion


        /// <summary>
        /// Reads the retrieval mode for this request; on failure the error is traced and the
        /// default full mode stays.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                isADRetrievalInFull = AdaHelper.IsADRetrievalInFull;
            }
            catch (Exception ADerr)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ADerr.Message, _cat);
            }
        }

        /// <summary>
        /// Returns directory users plus database users taken as deleted. A database user counts as
        /// deleted when its display name contains a backslash and its UserUniqueId matches no
        /// directory ID. Such entries get the bracketed display name, the localized "Deleted" text
        /// as user name, and an empty mail.
        /// </summary>
        private Person[] PopulateOriginalUsers(string strUserSearch, bool sortList)
        {
            System.Diagnostics.Trace.WriteLine("AD Users - Retrieving New and Deleted Users from DB", _cat);
            //get existing users from aD and remaining entries in db considered as deleted users

            Person[] existingUsers = this.PopulateNewUsers(strUserSearch,false);


            System.Diagnostics.Trace.WriteLine("AD Users - Retrieving Deleted Users from DB", _cat);
            List<Person> lstDeletedUsers = new List<Person>();

            using (AdaCallContext.Enter(false))
            {
                global::Store.Core.EmailMessageRetrieval emr = global::Store.Core.EmailMessageRetrieval.CreateInstance();
                Guid? dbId = null;
                // The optional "db" query-string value selects the database; when absent or empty,
                // null is passed. A value that is not a Guid throws, which the calling handler
                // catches.
                if (!string.IsNullOrEmpty(Request.QueryString["db"])) dbId = new Guid(Request.QueryString["db"]);
  
                using (AuditWrapper aw = new AuditWrapper(Context, ViewState, false))
                {
                    foreach (global::Store.Dal.Elements.User s in emr.GetAllUsers(dbId))
                    {
                        if (s.DisplayName.IndexOf("\\") > -1 &&
                            UserExistInAD(existingUsers, s.UserUniqueId) == false)
                        {
                            string userName = "[" + s.DisplayName + "]";

                            //Get Deleted users according to search criteria
                            if (isADRetrievalInFull)
                            {
                                lstDeletedUsers.Add(ADAPerson.GetPerson(StringsProvider3.GetString("/Common..Deleted"),
                                    userName, s.UserUniqueId, ""));
                            }
                            else
                            {
                                // In search mode a deleted entry is kept only when its bracketed,
                                // lowercased name starts with the search text.
                                if (!isADRetrievalInFull && userName.ToLower().IndexOf(strUserSearch) == 0)
                                {
                                 lstDeletedUsers.Add(ADAPerson.GetPerson(StringsProvider3.GetString("/Common..Deleted"),
                                    userName, s.UserUniqueId, ""));   
                                }
                            }
                        }
                    }

                }
            }
            System.Diagnostics.Trace.WriteLine(string.Format("AD Users - Retrieved {0} Deleted Users", lstDeletedUsers.Count), _cat);

            //make one list
            System.Diagnostics.Trace.WriteLine("AD Users - Add Deleted users with AD Users to form one list", _cat);
            int availableLength = existingUsers.Length;
            // Grows the array and appends the deleted entries after the directory ones. With 3
            // directory users and 2 deleted, the length becomes 5 and the deleted entries go to
            // indexes 3 and 4.
            Array.Resize<Person>(ref existingUsers, availableLength + lstDeletedUsers.Count);

            foreach (Person user in lstDeletedUsers)
            {
                existingUsers.SetValue(user, availableLength++);
            }
            //sort 
            if (sortList)
            {
                Array.Sort(existingUsers, new PersonComparer());
            }
            System.Diagnostics.Trace.WriteLine("AD Users - Successfully retrieving New and Deleted Users from DB", _cat);
            return existingUsers;
        }
        /// <summary>
        /// Maps directory accounts to Person entries. Full mode fetches every account; search mode
        /// asks the directory for matches of strUserSearch. Sorting is optional because
        /// PopulateOriginalUsers adds more entries before sorting.
        /// </summary>
        private Person[] PopulateNewUsers(string strUserSearch,bool sortList)
        {
            System.Diagnostics.Trace.WriteLine("AD Users - Retrieving", _cat);
            AdaInformation db = new AdaInformation();
            AdaIdentity[] users;

            if (isADRetrievalInFull)
                users = db.GetAccounts(); //get all users initally in fullscale mode,  next get from cache
            else
                users = db.GetAccounts(strUserSearch); //get users that match the criteria for first search mode , next search will work on cache

            Person[] persons = new Person[users.Length];
            for (int i = 0; i < users.Length; i++)
            {
                persons[i].DisplayName = users[i].DisplayName;
                persons[i].ID = users[i].Guid;
                persons[i].Mail = users[i].PrimaryEmail;
                persons[i].UserName = users[i].Name;
            }
            //sort 
            if (sortList)
            {
                Array.Sort(persons, new PersonComparer());
            }
            System.Diagnostics.Trace.WriteLine(string.Format("AD Users - Successfully Retrieved {0} users", persons.Length), _cat);
            return persons;
        }

        /// <summary>
        /// Linear scan comparing IDs without regard to case, so PopulateOriginalUsers does one pass
        /// over the directory list per database user.
        /// </summary>
        private bool UserExistInAD(Person[] userList, string sGUID)
        {
            bool found = false;
            for (int i = 0; i < userList.Length; i++)
            {
                if (userList[i].ID.Equals(sGUID, StringComparison.InvariantCultureIgnoreCase))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }
        /// <summary>
        /// Same mapping as PopulateNewUsers but for groups, with no mail set, and always sorted.
        /// </summary>
        private Person[] PopulateGroups(string strUserSearch)
        {
            System.Diagnostics.Trace.WriteLine("AD Group - Retrieving", _cat);
            AdaInformation db = new AdaInformation();
            AdaGroup[] groups;
            if (isADRetrievalInFull)
                groups = db.GetGroups();
            else
                groups = db.GetGroups(strUserSearch);
            
            Person[] persons = new Person[groups.Length];
            for (int i = 0; i < groups.Length; i++)
            {
                persons[i].DisplayName = groups[i].DisplayName;
                persons[i].ID = groups[i].Guid;
                persons[i].UserName = groups[i].Name;
            }

            Array.Sort(persons, new PersonComparer());
            System.Diagnostics.Trace.WriteLine(string.Format("AD Group - Successfully Retrieved {0} groups", persons.Length), _cat);
            return persons;
        }

        /// <summary>
        /// Several combos share one account list; this and the following small handlers only
        /// forward to cboAccounts_ItemsRequested or comboGroup_ItemsRequested.
        /// </summary>
        protected void comboSenders_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            //Email Monitoring Column 'filter by'
            cboAccounts_ItemsRequested(o, e);
        }

        protected void comboRecipients_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            //Email Monitoring Column 'filter by'
            cboAccounts_ItemsRequested(o, e);
        }

        protected void comboManager_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            //Home -> Roles; Add Manager to manager list
            cboAccounts_ItemsRequested(o, e);
        }

        protected void OwnerBox_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            //Edit Mail Container dialog -> Owner
            cboAccounts_ItemsRequested(o, e);
        }

        protected void ddlSharedMailboxGroup_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            //Shared mailbox -> Browse Group for delegates
            comboGroup_ItemsRequested(o, e);
        }

        protected void ddlSharedMailboxAccount_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            //Shared mailbox -> Browse Account for delegates
            cboAccounts_ItemsRequested(o, e);
        }

        /// <summary>
        /// For GUI element, 'filter by'
        /// </summary>
        protected void cboAccounts_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // False for a null sender or, in search mode, for text that is not a real search;
                // in that case the prompt message has already been written.
                bool IsValidCombobox = InitialComboBoxChecks(o, e);

                if (IsValidCombobox)
                {
                    Person[] persons;
                    using (AdaCallContext.Enter(true))
                    {
                        // Lists directory accounts only, sorted. The text is trimmed and
                        // lowercased to match the lowercased prefix comparisons.
                        persons = PopulateNewUsers(e.Text.Trim().ToLower(), true);
                        WriteItemsToComboBox(persons, o as RadComboBox, e);
                    }                   
                }
            }
            catch (Exception se)
            {
                
                // The exception message is put into the localized error format and shown in the
                // combo instead of failing the request.
                e.Message = string.Format(StringsProvider3.GetString(comboUsers, "FROMATERRMSG"), se.Message);
                System.Diagnostics.Trace.WriteLine("Error: " + se, _cat);
            }
        }


        /// <summary>
        /// Account Box Update
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        protected void AccountBox_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {

            try
            {
                Person[] persons;
                using (AdaCallContext.Enter(true))
                {
                    if (InitialComboBoxChecks(o, e))
                    {
                        // Unlike cboAccounts_ItemsRequested, this list also holds accounts that
                        // remain in the database but are gone from the directory.
                        persons = PopulateOriginalUsers(e.Text.Trim().ToLower(), true);
                        WriteItemsToComboBox(persons, o as RadComboBox, e);
                    }
                }
               
            }
            catch (Exception se)
            {
                e.Message = String.Format(StringsProvider3.GetString( comboUsers,"FROMATERRMSG"), se.Message);
                System.Diagnostics.Trace.WriteLine("Error: " + se, _cat);
            }

        }

        /// <summary>
        /// Shared Mailbox -> Groups Dropdown List Box
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        protected void comboFaGroup_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            comboGroup_ItemsRequested(o, e);
        }

        protected void comboGroup_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {                     
            // Groups use the same input checks and paging as accounts.
            if (!InitialComboBoxChecks(o, e))
                return;

            try
            {
                Person[] persons;
                using (AdaCallContext.Enter(false))
                {
                    persons = PopulateGroups(e.Text.Trim().ToLower());
                    WriteItemsToComboBox(persons, o as RadComboBox, e);
                }

            }
            catch (Exception se)
            {
                e.Message = String.Format(StringsProvider3.GetString(comboUsers, "FROMATERRMSG"), se.Message);
                System.Diagnostics.Trace.WriteLine("Error: " + se, _cat);
            }
        }

     

        /// <summary>
        /// Builds the user list for the users combos. With full access, it lists all users
        /// including deleted ones. Otherwise it lists the caller's subordinates plus the caller,
        /// optionally with one "All" entry. On error it returns what it has so far.
        /// </summary>
        private Person[] LoadUsers(string strUserSearch,bool showAllUsersSubordinates)
        {           
            System.Diagnostics.Trace.WriteLine("AD Users - Loading users. Insert (All Users/Subordinates)", _cat);
            Person[] persons = new Person[0];
            strUserSearch = strUserSearch.Trim().ToLower();
            try
            {
                string AllUsers = StringsProvider3.GetString(comboUsers, "AllUsers");
                string AllSubordinates = StringsProvider3.GetString(comboUsers, "AllSubordinates");
                
                if (AdaHelper.IsFullAccess)
                {
                    // Unsorted here because an "All Users" entry may still be appended; the single
                    // sort is at the end.
                    persons = this.PopulateOriginalUsers(strUserSearch, false);
                    if (showAllUsersSubordinates)
                    {
                        Array.Resize<Person>(ref persons, persons.Length + 1);
                        // "All Users" gets "*" as its ID and is sorted in with the rest.
                        persons[persons.Length - 1] = ADAPerson.GetPerson(AllUsers, "", "*", "");
                    }
                }
                else
                {
                    AdaIdentity[] users = (Thread.CurrentPrincipal as AdaPrincipal).GetSubordinates();

                    if (users == null || users.Length == 0)
                    {
                        // With no subordinates, only the caller is listed: no filtering and no
                        // "All" entry.
                        persons = new Person[1] { ADAPerson.GetCurrentPerson() };
                    }
                    else
                    {

                        List<Person> lstPersons = new List<Person>();
                        // Empty text, or text equal to either localized "All" label, is not taken
                        // as a search, so every subordinate is kept rather than filtered by that
                        // text.
                        bool isValidSearch = strUserSearch.Length > 0 &&  strUserSearch.Equals(AllUsers, StringComparison.InvariantCultureIgnoreCase) == false
                                             && strUserSearch.Equals(AllSubordinates, StringComparison.InvariantCultureIgnoreCase) == false;

                        foreach (AdaIdentity s in users)
                        {
                            // Full mode keeps every subordinate, since WriteItemsToComboBox
                            // filters later; search mode keeps only display names starting with
                            // the text.
                            if (isADRetrievalInFull || 
                                isValidSearch == false || s.DisplayName.ToLower().IndexOf(strUserSearch) == 0)
                            {
                                lstPersons.Add(ADAPerson.GetPerson(s.Name, s.DisplayName, s.Guid, s.PrimaryEmail));
                            }
                        }

                        // In full mode the caller is always added. In search mode the caller is
                        // added only when a real search matches the start of their display name.
                        if (!isADRetrievalInFull)
                        {
                            Person currentUser = ADAPerson.GetCurrentPerson();
                            if (isValidSearch && currentUser.DisplayName.ToLower().IndexOf(strUserSearch) == 0)//when defining search criteria, filter Current user
                            {
                                lstPersons.Add(ADAPerson.GetCurrentPerson());
                            }

                        }
                        else
                        {
                            lstPersons.Add(ADAPerson.GetCurrentPerson());

                        }

                        if (showAllUsersSubordinates)
                        {
                          // "All Subordinates" gets "%" as its ID.
                          lstPersons.Add(ADAPerson.GetPerson(AllSubordinates, "", "%", ""));
                        }
                        persons = lstPersons.ToArray();
                    }
                }

                Array.Sort(persons, new PersonComparer());
                System.Diagnostics.Trace.WriteLine("AD Users - Successfully Loaded. Total: " + persons.Length, _cat);

            }
            catch (Exception se)
            {
                // Errors are only traced. The result is persons as last assigned: an empty array
                // if the failure came before any assignment, so the combo shows the no-match
                // message.
                System.Diagnostics.Trace.WriteLine("Error: LoadUsers " + se, _cat);
            }
            return persons;
        }



        /// <summary>
        /// Shared by comboUsers, which gets the "All" entries, and comboUsersNoAlls, which does
        /// not. The raw e.Text is passed on because LoadUsers trims and lowercases it itself.
        /// </summary>
        private void UsersListBind(bool showAllUsersSubordinates, RadComboBox combo, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                bool IsValidCombobox = InitialComboBoxChecks(combo, e);

                if (!IsValidCombobox)
                    return;

                Person[] persons;
                using (AdaCallContext.Enter(false))
                {
                    persons = LoadUsers(e.Text, showAllUsersSubordinates);
                    WriteItemsToComboBox(persons, combo, e);
                }
            }
            catch (Exception se)
            {
                e.Message = string.Format(StringsProvider3.GetString(comboUsers, "FROMATERRMSG"), se.Message);
                System.Diagnostics.Trace.WriteLine("Error: " + se, _cat);
            }
        }

        protected void comboUsers_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            UsersListBind(true, comboUsers, e);
        }

        protected void comboUsersNoAlls_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            UsersListBind(false, comboUsersNoAlls, e);
        }


        /// <summary>
        /// In full mode only a null sender fails. In search mode it also refuses empty text, text
        /// containing "(", and the prompt text itself. In those cases it shows the prompt instead
        /// of searching.
        /// </summary>
        protected bool InitialComboBoxChecks(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            bool IsValidCombobox = true;

            if (o == null)
            {
                IsValidCombobox = false;
            }
            else if (!isADRetrievalInFull)
            {
                RadComboBox combo = o as RadComboBox;

                System.Diagnostics.Trace.WriteLine("Show Type to search in combox");
                string strText = e.Text.Trim().ToLower();
                string strTypeToSearch = StringsProvider3.GetString(comboUsers, "TypeToSearch");
                // Text containing "(" has the "Display (user)" form that WriteItemsToComboBox
                // gives its items, so it is not sent as a search.
                if (strText.Length == 0 || strText.IndexOf("(") > -1 || strText.Equals(strTypeToSearch, StringComparison.InvariantCultureIgnoreCase))
                {
                    e.Message = strTypeToSearch;
                    // The prompt item is added only on the first page, NumberOfItems 0, so later
                    // requests do not repeat it. It is disabled so it cannot be chosen.
                    if (e.NumberOfItems == 0)
                    {
                        RadComboBoxItem item = new RadComboBoxItem();
                        item.Text = e.Message;
                        item.BackColor = Color.AliceBlue;
                        item.ForeColor = Color.DimGray;
                        item.Font.Italic = true;
                        item.Enabled = false;
                        combo.Items.Add(item);
                    }

                    IsValidCombobox = false;
                }
            }            

            return IsValidCombobox;
        }

        /// <summary>
        /// Clears the combo and writes the next page of up to 50 entries, starting at the count the
        /// client already holds, then sets the "more" or no-match message.
        /// </summary>
        protected void WriteItemsToComboBox(Person[] allPersons, RadComboBox combo, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                combo.Items.Clear();

                Person[] matchedPersons = null; 
                
                System.Diagnostics.Trace.WriteLine("Write list of users/groups in dropdown list.",_cat);
                if (isADRetrievalInFull)
                {
                    string filterValue = e.Text.Trim().ToLower();
                    // The same "(" rule applies in full mode. Filtering matches the start of the
                    // lowercased display name: "jo" matches "John Smith" but not "Mary Jones".
                    if (filterValue.Length > 0 && filterValue.IndexOf("(") < 0)
                    {

                        List<Person> lstpersons = new List<Person>();
                        foreach (Person person in allPersons)
                        {
                            if (person.DisplayName.ToLower().IndexOf(filterValue) == 0)
                            {
                                lstpersons.Add(person);
                            }
                        }

                        matchedPersons = lstpersons.ToArray();
                    }
                    else
                    {
                        matchedPersons = allPersons;
                    }
                }
                else
                {
                    matchedPersons = allPersons;
                }

                int numOfItemToDisplay = 50;
                int numOfItems = e.NumberOfItems;
                // With 50 items already shown and 120 matches, items 50 to 99 are written and
                // endValue is 100. The next request, starting at 100, is capped at 120 and writes
                // items 100 to 119.
                int endValue = numOfItems + numOfItemToDisplay; //end of list to be displayed 

                if (endValue > matchedPersons.Length)
                    endValue = matchedPersons.Length;

                //Load values
                for (int i = numOfItems; i < endValue; i++)
                {
                    {
                        Telerik.WebControls.RadComboBoxItem item = new RadComboBoxItem();
                        string snStr = string.Format("{0} ({1})", matchedPersons[i].DisplayName,
                                        matchedPersons[i].UserName);
                        // Line breaks become spaces in the visible text. The "ft" attribute
                        // doubles backslashes and replaces apostrophes, so DOM\o'x is stored as
                        // DOM\\o&rsquo;x.
                        item.Text = snStr.Replace('\r', ' ').Replace('\n', ' ');
                        item.Value = matchedPersons[i].ID;
                        item.Attributes["ft"] = snStr.Replace("\\", "\\\\").Replace("'", "&rsquo;");
                        combo.Items.Add(item);
                    }
                }

                //Display more count
                if (matchedPersons.Length > 0)
                {
                    string strLongMatchContent = StringsProvider3.GetString(comboUsers, "FORMATMore");
                    // FORMATMore receives the number shown so far and the total, e.g. 100 and 120.
                    e.Message = String.Format(strLongMatchContent, endValue, matchedPersons.Length);   
                }
                else
                {
                    //Nothing matches
                    e.Message = StringsProvider3.GetString(comboUsers, "NOMATCH");
                }

            }
            catch (Exception se)
            {
                // Any failure while writing items becomes the combo's message, using the localized
                // error format.
                e.Message = String.Format(StringsProvider3.GetString(comboUsers, "FROMATERRMSG"), se.Message);
                System.Diagnostics.Trace.WriteLine("Error: " + se, _cat);
            }
        }

        /// <summary>
        /// Builds Person values from separate fields, or from the identity of the current request.
        /// </summary>
        public static class ADAPerson
        {
            public static Person GetPerson(string userName, string displayName, string id, string mail)
            {
                Person p = new Person();
                p.ID = id;
                p.DisplayName = displayName;
                p.UserName = userName;
                p.Mail = mail;
                return p;
            }
            public static Person GetCurrentPerson()
            {
                // Reads the request's user identity as an AdaIdentity and copies its name, display
                // name, Guid and primary address.
                AdaIdentity cui = HttpContext.Current.User.Identity as AdaIdentity;
                return GetPerson(cui.Name, cui.DisplayName, cui.Guid, cui.PrimaryEmail);
            }
        }
    }
}
