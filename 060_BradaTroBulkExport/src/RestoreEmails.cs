using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using BradaTroBulkExport.BradatroSearchSvc;

namespace BradaTroBulkExport
{
    /// <summary>
    /// Restores the messages of a search to a mailbox: the web application's send service mails
    /// each one to the address, as the original message or, when EmailFrm.SendMsgAs is set, as an
    /// attachment of an envelope. Runs on its own thread (PopulateQueue); Stop ends it.
    /// </summary>
    public class RestoreEmails
    {
        private const string CATEGORY = "BradaTroBulkExport";

        private delegate void endDelegate();
        private delegate void stopDelegate(ErrorFrm errorFrm);
        private delegate void progressDelegate(int i);

        private EmailFrm parent;
        private SearchOptions searchOption;
        private string email;
        private Connection conn;
        private bool eidSearch;
        private string userId;
        private bool restrict;
        private string cultureName;
        private volatile bool stop;
        private int counter;
        private int failed;

        public RestoreEmails(EmailFrm parent, SearchOptions searchOption, string email, Connection serviceConnection,
            bool eidSearch, string userId, bool restrict)
        {
            this.parent = parent;
            this.searchOption = searchOption;
            this.email = email;
            this.conn = serviceConnection;
            this.eidSearch = eidSearch;
            this.userId = userId;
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
                if (userId.CompareTo("All Users") == 0)
                    conn.GetMessages(searchOption, out seqGuid, eidSearch);
                else
                    conn.GetMessages(searchOption, out seqGuid, userId, eidSearch);

                bool enveloped = parent.SendMsgAs;
                string key = conn.SendService.GetSendToken().ToString();
                foreach (SimpleMessage digest in conn.SearchResults.Hits)
                {
                    if (stop)
                        return;
                    try
                    {
                        if (enveloped)
                            conn.SendService.SendEnveloped(digest.DatabaseId, digest.BradatroId, email, key, seqGuid);
                        else
                            conn.SendService.SendOriginal(digest.DatabaseId, digest.BradatroId, email, key, seqGuid);
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        Trace.WriteLine(string.Format("Error: message {0} of {1} was not restored: {2}", digest.BradatroId, digest.DatabaseId, ex.Message), CATEGORY);
                    }
                    counter++;
                    parent.BeginInvoke(new progressDelegate(parent.UpdateProgressBar), new object[] { counter });
                }
                if (!stop)
                    parent.BeginInvoke(new endDelegate(parent.DownEmailBtn_EndClick));
            }
            catch (Exception ex)
            {
                ErrorFrm errorFrm = new ErrorFrm(Properties.Resources.Error);
                errorFrm.Description = Properties.Resources.QueryFailed;
                errorFrm.Details = ex.Message;
                parent.BeginInvoke(new stopDelegate(parent.stopBtn_clickEnd), new object[] { errorFrm });
            }
        }

        public void Stop()
        {
            stop = true;
            parent.BeginInvoke(new stopDelegate(parent.stopBtn_clickEnd), new object[] { null });
        }
    }
}
