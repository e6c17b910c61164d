using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using BradaTroBulkExport.BradatroSearchSvc;
using PSTCreate;

namespace BradaTroBulkExport
{
    /// <summary>
    /// Exports the messages of a search into a PST file: each message's source (source.aspx) is
    /// added to the PST, into one folder per mailbox searched when the folder structure is kept,
    /// else into one export folder; an index (&lt;pst&gt;.xml) lists what was exported and what
    /// failed. Runs on its own thread (PopulateQueue); Stop ends it.
    /// </summary>
    public class ExportToPST
    {
        private const string CATEGORY = "BradaTroBulkExport";
        private const string EXPORTFOLDER = "MailArchiver Export";

        private delegate void endDelegate();
        private delegate void stopDelegate(ErrorFrm errorFrm);
        private delegate void progressDelegate(int i);

        private EmailFrm parent;
        private SearchOptions searchOption;
        private string directory;
        private Connection conn;
        private string url;
        private string userName;
        private string password;
        private string domain;
        private bool currentUser;
        private string pstName;
        private bool retainFolders;
        private string userId;
        private bool eidSearch;
        private bool restrict;
        private string cultureName;
        private volatile bool stop;

        public ExportToPST(EmailFrm parent, SearchOptions searchOption, string directory, Connection serviceConnection,
            string url, string userName, string password, bool currentUser, string pstName, bool retainFolders,
            string userId, bool eidSearch, bool restrict)
        {
            this.parent = parent;
            this.searchOption = searchOption;
            this.directory = directory;
            this.conn = serviceConnection;
            this.url = url;
            int bound = userName == null ? -1 : userName.IndexOf('\\');
            this.domain = bound < 0 ? null : userName.Substring(0, bound);
            this.userName = bound < 0 ? userName : userName.Substring(bound + 1);
            this.password = password;
            this.currentUser = currentUser;
            this.pstName = pstName;
            this.retainFolders = retainFolders;
            this.userId = userId;
            this.eidSearch = eidSearch;
            this.restrict = restrict;
            this.cultureName = parent.cultureName;
        }

        public void PopulateQueue()
        {
            if (!string.IsNullOrEmpty(cultureName))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
            }
            Guid seqGuid;
            try
            {
                searchOption.RestrictSearch = restrict;
                bool allUsers = userId.CompareTo("All Users") == 0;
                if (allUsers)
                    conn.GetMessages(searchOption, out seqGuid, eidSearch);
                else
                    conn.GetMessages(searchOption, out seqGuid, userId, eidSearch);

                SimpleMessage[] hits = conn.SearchResults.Hits;
                string folder = retainFolders && !allUsers ? userId : EXPORTFOLDER;
                ExportEmailToPST index = new ExportEmailToPST(pstName,
                    DateTime.Now.ToString(CultureInfo.CurrentCulture), 0, 0, 0, 0, hits.Length, 1,
                    searchOption.SortField, searchOption.Ascending ? "ascending" : "descending");
                int exported = 0;
                int failed = 0;

                Directory.CreateDirectory(directory);
                using (PSTFile pst = new PSTFile(Path.GetFileNameWithoutExtension(pstName), Path.Combine(directory, pstName), true))
                {
                    for (int i = 0; i < hits.Length && !stop; i++)
                    {
                        SimpleMessage digest = hits[i];
                        Email entry = new Email(digest.Subject, digest.Sender, digest.Recipients, digest.SentDate,
                            Convert.ToString(Math.Ceiling((double)digest.Size / 1024)) + " KB");
                        try
                        {
                            using (MemoryStream source = Download(digest, seqGuid))
                            {
                                pst.AddEmail(source, folder, FolderType.Custom);
                            }
                            index.AddEmail(entry);
                            exported++;
                        }
                        catch (Exception ex)
                        {
                            index.AddFailedEmail(entry);
                            failed++;
                            Trace.WriteLine(string.Format("Error: message {0} of {1} was not exported: {2}", digest.BradatroId, digest.DatabaseId, ex.Message), CATEGORY);
                        }
                        parent.BeginInvoke(new progressDelegate(parent.UpdateProgressBar), new object[] { i + 1 });
                    }
                    // Dispose deletes a PST that was not closed: a stopped run leaves none
                    if (!stop)
                        pst.Close();
                }

                index.DownloadCountFrom = exported > 0 ? 1 : 0;
                index.DownloadCountTo = exported;
                index.FailedCountFrom = failed > 0 ? exported + 1 : 0;
                index.FailedCountTo = failed > 0 ? exported + failed : 0;
                using (StreamWriter writer = new StreamWriter(Path.Combine(directory, Path.GetFileNameWithoutExtension(pstName) + ".xml")))
                {
                    new XmlSerializer(typeof(ExportEmailToPST)).Serialize(writer, index);
                }

                if (!stop)
                    parent.BeginInvoke(new endDelegate(parent.DownEmailBtn_EndClick));
            }
            catch (Exception ex)
            {
                ErrorFrm errorFrm = new ErrorFrm(Properties.Resources.Error);
                errorFrm.Description = Properties.Resources.ErrorDownloading;
                errorFrm.Details = ex.Message;
                parent.BeginInvoke(new stopDelegate(parent.stopBtn_clickEnd), new object[] { errorFrm });
            }
        }

        /// <summary>
        /// The message source, as DownloadEmails fetches it.
        /// </summary>
        private MemoryStream Download(SimpleMessage digest, Guid seqGuid)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/source.aspx?id={1}&connectionId={2}&seqGuid={3}",
                url, digest.BradatroId, digest.DatabaseId, seqGuid));
            request.Credentials = currentUser ? CredentialCache.DefaultCredentials : new NetworkCredential(userName, password, domain);
            request.CookieContainer = conn.Cookie;
            request.Method = "POST";
            request.ContentLength = 0;
            request.PreAuthenticate = true;
            request.Headers.Add("BulkExport", "NoRedirect");
            MemoryStream source = new MemoryStream();
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                stream.CopyTo(source);
            }
            source.Position = 0;
            return source;
        }

        public void Stop()
        {
            stop = true;
            parent.BeginInvoke(new stopDelegate(parent.stopBtn_clickEnd), new object[] { null });
        }
    }
}
