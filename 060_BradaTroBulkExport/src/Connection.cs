using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using BradaTroBulkExport.BradatroSearchSvc;
using BradaTroBulkExport.BradaTroStoreSvc;

namespace BradaTroBulkExport
{
    /// <summary>
    /// The tool's connection to one MailArchiver web application: the search service (search.asmx)
    /// and the store service (Store.asmx) at the application's URL, called with one cookie container
    /// (the forms sign-in and the session), which the downloads of source.aspx share.
    /// Holds the results of the last search: SearchResults, Total and the grid table Messages.
    /// </summary>
    public class Connection
    {
        private const string CATEGORY = "BradaTroBulkExport";

        private Search search;
        private Store store;
        private BradatroSendSvc.Send send;
        private CookieContainer cookie = new CookieContainer();
        private SearchEmailResults searchResults;
        private DataTable messages;
        private ConnectionName[] connections;
        private int total;
        private string version;
        private string url;
        private string userName;
        private string password;

        /// <summary>
        /// url is the web application's address (for example http://127.0.0.1:8080/MailArchiver);
        /// userName may be DOMAIN\user. With currentUser the logged-on user's credentials are sent,
        /// else the user signs in with the site's forms sign-in (Version).
        /// </summary>
        public Connection(string url, string userName, string password, bool currentUser)
        {
            this.url = url.TrimEnd('/');
            this.userName = userName;
            this.password = password;
            ICredentials credentials = currentUser ? CredentialCache.DefaultCredentials : null;

            search = new Search();
            search.Url = this.url + "/search.asmx";
            search.Credentials = credentials;
            search.CookieContainer = cookie;

            store = new Store();
            store.Url = this.url + "/Store.asmx";
            store.Credentials = credentials;
            store.CookieContainer = cookie;

            send = new BradatroSendSvc.Send();
            send.Url = this.url + "/Send.asmx";
            send.Credentials = credentials;
            send.CookieContainer = cookie;

            CreateMsgTable();
        }

        /// <summary>
        /// The send service (restore to a mailbox), in the same session.
        /// </summary>
        public BradatroSendSvc.Send SendService
        {
            get { return send; }
        }

        /// <summary>
        /// Signs in (unless the logged-on user's credentials are sent) and connects to the search
        /// service; its answer is the service's version.
        /// </summary>
        public string Version
        {
            get
            {
                if (version == null)
                {
                    if (search.Credentials == null)
                    {
                        SignIn();
                    }
                    version = search.Connect();
                }
                return version;
            }
        }

        /// <summary>
        /// The site's forms sign-in: username and password posted to securitytest.ashx, whose forms
        /// cookie the services and the downloads send with each call. A refused sign-in throws.
        /// </summary>
        private void SignIn()
        {
            byte[] form = Encoding.UTF8.GetBytes("username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password ?? ""));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "/securitytest.ashx");
            request.CookieContainer = cookie;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = form.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(form, 0, form.Length);
            }
            using (request.GetResponse())
            {
            }
            Trace.WriteLine("Signed in as " + userName, CATEGORY);
        }

        /// <summary>
        /// The session cookies of the services, shared with the downloads.
        /// </summary>
        public CookieContainer Cookie
        {
            get { return cookie; }
        }

        public SearchEmailResults SearchResults
        {
            get { return searchResults; }
        }

        /// <summary>
        /// The number of hits of the last search (all pages).
        /// </summary>
        public int Total
        {
            get { return total; }
        }

        /// <summary>
        /// The hits of the last search as grid rows: MessageID, DatabaseID, then the columns named
        /// by the resources Subject, Sender, Recipients, DateTime and size (the order of EmailFrm's
        /// sort fields).
        /// </summary>
        public DataTable Messages
        {
            get { return messages; }
        }

        public ConnectionName[] Connections
        {
            get { return connections; }
        }

        /// <summary>
        /// The mailboxes the user may search.
        /// </summary>
        public User[] GetUsers()
        {
            return search.GetAllowedMailBoxes();
        }

        /// <summary>
        /// Searches the mailboxes the user may search.
        /// </summary>
        public void GetMessages(SearchOptions options, out Guid seqGuid, bool eid)
        {
            Trace.WriteLine(string.Format("Searching (eid search: {0})", eid), CATEGORY);
            SetResults(search.PerformQuery(options, out seqGuid));
        }

        /// <summary>
        /// Searches one user's mailbox.
        /// </summary>
        public void GetMessages(SearchOptions options, out Guid seqGuid, string userId, bool eid)
        {
            Trace.WriteLine(string.Format("Searching the mailbox of {0} (eid search: {1})", userId, eid), CATEGORY);
            SetResults(search.PerformQueryForSpecificUsers(options, new string[] { userId }, out seqGuid));
        }

        private void SetResults(SearchEmailResults results)
        {
            if (results.Hits == null)
            {
                results.Hits = new SimpleMessage[0];
            }
            searchResults = results;
            total = (int)results.Hitcount;

            CreateMsgTable();
            foreach (SimpleMessage hit in results.Hits)
            {
                messages.Rows.Add(hit.BradatroId, hit.DatabaseId, hit.Subject, hit.Sender, hit.Recipients, hit.SentDate, hit.Size);
            }
        }

        /// <summary>
        /// Replaces Messages with an empty table.
        /// </summary>
        public void CreateMsgTable()
        {
            DataTable table = new DataTable("Messages");
            table.Columns.Add("MessageID", typeof(int));
            table.Columns.Add("DatabaseID", typeof(string));
            table.Columns.Add(Properties.Resources.Subject, typeof(string));
            table.Columns.Add(Properties.Resources.Sender, typeof(string));
            table.Columns.Add(Properties.Resources.Recipients, typeof(string));
            table.Columns.Add(Properties.Resources.DateTime, typeof(DateTime));
            table.Columns.Add(Properties.Resources.size, typeof(int));
            messages = table;
        }

        /// <summary>
        /// Reads the archive stores of the web application into Connections.
        /// </summary>
        public void GetConnections()
        {
            connections = store.GetConnectionsList();
        }

        /// <summary>
        /// The ids of the folders a folder clause names.
        /// </summary>
        public string[] GetFolderIds(FolderOpt[] folderOptions)
        {
            return search.GetFolderIds(folderOptions);
        }

        /// <summary>
        /// The user's labels and the retention tags.
        /// </summary>
        public BradaTroStoreSvc.Tag[] GetTags()
        {
            return store.GetTagsList();
        }
    }
}
