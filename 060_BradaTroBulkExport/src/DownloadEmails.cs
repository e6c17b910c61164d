/*
 * Exports the messages returned by a search service to disk in batches, with several worker
 * threads downloading at once. PopulateQueue runs the search, creates a numbered export directory
 * holding a copy of the stylesheets, then calls Start. Start runs one loop pass per batch: it
 * fills a synchronized queue with up to `files` hits, creates a Folder_N subdirectory and starts
 * `threads` ProcessQueue workers that fetch each message over HTTP. After the workers join, it
 * writes that folder's XML index and rewrites a shared footer XML, each tagged with a stylesheet
 * instruction. A ManualResetEvent marks a drained queue or a Stop request, and results reach the
 * owning form through BeginInvoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Configuration;
using System.Text;

namespace BradaTroBulkExport
{
    /// <summary>
    /// Holds the whole state of one export run, so each run needs a new instance; PopulateQueue is
    /// the entry point and Stop may be called while it runs.
    /// </summary>
    public class DownloadEmails
    {
        /// <summary>
        /// Footer.xml sits in the export root and lists one page per batch folder; the three
        /// stylesheets are the copies placed in its Styles subdirectory.
        /// </summary>
        private const string FOOTERXML = @"Footer.xml";
        private const string STYLESFILE = @"EmailDownload.xsl";
        private const string STYLESFOOTER = @"Footer.xsl";
        private const string STYLESMAIN = @"Main.xsl";
        private const string CATEGORY = "BradaTroBulkExport";

        /// <summary>
        /// Workers dequeue from this queue and Start refills it for each batch, both under
        /// SyncRoot; it is set to null once all batches are done.
        /// </summary>
        private Queue syncEmailQueue;
        /// <summary>
        /// Set by a worker that finds the queue empty, or by Stop; while set, the batch fill loop
        /// stops adding and every worker loop exits.
        /// </summary>
        private ManualResetEvent manualEvent;
        private Thread[] queueWritingThreadPool;
        /// <summary>
        /// Running total of messages taken from the queue, successful or not, across all batches;
        /// it is both the offset of the next batch in msg and the end test of the batch loop.
        /// </summary>
        private int counter;

        private BradatroSearchSvc.SimpleMessage[] msg;
        private BradatroSearchSvc.SearchOptions searchOption;
        private Connection conn;
        private string url;
        private string userName;
        private string password;
        private string domain;
        private bool currentUser;
        private Control parent;
        private bool stop;
        private string subDirName;
        private string downloadPath;

        private string stylesPath = "";

        private EmailDownload emlDownload;

        /// <summary>
        /// Failures in the current batch only; Start resets it to zero after writing each batch
        /// summary.
        /// </summary>
        private int failedCounter;
        private string parentPath;
        private string folderName;
        private Footer footer;
        private delegate void downEmailBtnDelegate();

        private delegate void stopBtnDelegate(ErrorFrm errorFrm);
        private ErrorFrm errorFrm;

        private Guid seqGuid;

        /// <summary>
        /// Messages per batch folder, from the FilesPerFolder app setting; a missing or zero
        /// setting gives 5000, since Convert.ToInt32 of a null string returns 0, while a
        /// non-numeric value throws during construction.
        /// </summary>
        public int files = Convert.ToInt32(ConfigurationManager.AppSettings["FilesPerFolder"]) == 0 ? 5000 : Convert.ToInt32(ConfigurationManager.AppSettings["FilesPerFolder"]);

        private delegate void updateProgressBarDelegate(int i);
        /// <summary>
        /// Worker count per batch from NumDownloadThreads, defaulting to 3 in the same way as
        /// files.
        /// </summary>
        public int threads = Convert.ToInt32(ConfigurationManager.AppSettings["NumDownloadThreads"]) == 0 ? 3 : Convert.ToInt32(ConfigurationManager.AppSettings["NumDownloadThreads"]);

        private string xmlPath = "";

        private bool eidSearch;

        private string cultureName;

        private string UserId;

        /// <summary>
        /// Counts failures whose message contains "(500)"; once it passes 20, the worker that sees
        /// it reports an error to the form and leaves its loop.
        /// </summary>
        private int failedConnect = 0;

        private bool restrictSearchResults = true;

        /// <summary>
        /// Stylesheets are read from a StyleSheets folder beside the running assembly; Parent must
        /// be an EmailFrm, because it is cast to one here and in every worker.
        /// </summary>
        public DownloadEmails(Control Parent, string UserName, string Password, bool CurrentUser,
            BradatroSearchSvc.SearchOptions searchOption, string Url, Connection serviceConnection,
            bool eidSearch, string UserId, bool restrict)
        {
            string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            xmlPath = Path.Combine(path, "Data");
            stylesPath = Path.Combine(path, "StyleSheets");

            // The wrapper makes single calls thread-safe, but a check-then-dequeue needs the
            // SyncRoot lock that Start and ProcessQueue take.
            syncEmailQueue = Queue.Synchronized(new Queue());

            manualEvent = new ManualResetEvent(false);

            counter = 0;

            failedCounter = 0;

            this.searchOption = searchOption;

            queueWritingThreadPool = new Thread[threads];

            // Empty slots let Stop's join loop skip threads that Start has not yet created.
            for (int i = 0; i < threads; i++)
            {
                queueWritingThreadPool[i] = null;
            }

            conn = serviceConnection;
            url = Url;
            parent = Parent;

            try
            {
                int bound = UserName.IndexOf(@"\");
                domain = UserName.Substring(0, bound);
                userName = UserName.Substring(bound + 1);
            }
            catch
            {
                userName = UserName;
            }

            password = Password;
            currentUser = CurrentUser;

            this.eidSearch = eidSearch;
            this.UserId = UserId;

            // The form's culture is reapplied on the thread that runs PopulateQueue, so resource
            // strings for error forms come out in that language.
            cultureName = ((EmailFrm)parent).cultureName;

            restrictSearchResults = restrict;
        }

        /// <summary>
        /// Valid only after PopulateQueue has set downloadPath; once batches run, it names the
        /// latest Folder_N rather than the export root.
        /// </summary>
        public string DownloadPath
        {
            get
            {
                return Path.GetFullPath(downloadPath);
            }
        }

        /// <summary>
        /// Runs the search and the whole export on the calling thread; Start does not return until
        /// every batch is done or a stop is requested. Query failures and folder-setup failures are
        /// each shown to the user through the form's stopBtn_clickEnd.
        /// </summary>
        public void PopulateQueue()
        {
            if (!string.IsNullOrEmpty(cultureName))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
            }

            int maxIterator = 0;
            int curIterator = 0;
            string paths;
            DirectoryInfo _parentDI;
            string folderNames;
            DirectoryInfo _parentDI2;
            

            try
            {
                searchOption.RestrictSearch = restrictSearchResults;

                // The literal "All Users" picks the GetMessages overload without a user filter;
                // any other value is passed on as the user id.
                if (UserId.CompareTo("All Users") == 0)
                {
                    conn.GetMessages(searchOption, out seqGuid, eidSearch);
                }
                else
                {
                    conn.GetMessages(searchOption, out seqGuid, UserId, eidSearch);
                }

                try
                {
                    // The hits are read from the connection after the search; the seqGuid it
                    // returned is sent with each download request.
                    msg = conn.SearchResults.Hits;

                    // A zero timeout only polls the event, so a Stop that came during the search
                    // skips creating any folders.
                    if (!manualEvent.WaitOne(0, false))
                    {
                        downloadPath = ((EmailFrm)parent).DownloadPath;

                        _parentDI = new DirectoryInfo(downloadPath);
                        try
                        {
                            if (!_parentDI.Exists)
                            {
                                _parentDI.Create();
                            }

                            // Finds the highest run number among directories stamped with the
                            // current minute. The name splits on underscores into five parts, the
                            // fifth being the run number: if runs 1 and 2 exist, maxIterator
                            // becomes 2 and the new directory ends in 3. A non-numeric suffix
                            // leaves curIterator unchanged, so it never raises the maximum.
                            foreach (DirectoryInfo dr in _parentDI.GetDirectories())
                            {
                                paths = dr.Name;

                                if (paths.StartsWith("GFIMArc_Export_" + DateTime.Now.ToString("yyyyMMdd_HHmm")))
                                {
                                    folderNames = paths.Split('_')[4];
                                    try
                                    {
                                        curIterator = Convert.ToInt32(folderNames);
                                    }
                                    catch { }

                                    if (curIterator > maxIterator)
                                    {
                                        maxIterator = curIterator;
                                    }
                                }
                            }

                            subDirName = string.Format("GFIMArc_Export_{0}_{1}", DateTime.Now.ToString("yyyyMMdd_HHmm"),
                                (maxIterator + 1));

                            _parentDI.CreateSubdirectory(subDirName);

                            downloadPath = Path.Combine(downloadPath, subDirName);

                            Trace.WriteLine("Download path is " + downloadPath);
                            
                            // parentPath keeps the export root, because Start repoints
                            // downloadPath at each batch folder.
                            parentPath = downloadPath;
                            _parentDI2 = new DirectoryInfo(parentPath);
                            _parentDI2.CreateSubdirectory(@"Styles");

                            DirectoryInfo stylesDI = new DirectoryInfo(stylesPath);

                            // Each XML file refers to its stylesheet by a relative path, so the
                            // sheets must be present under the export root.
                            foreach (FileInfo stylesFile in stylesDI.GetFiles())
                            {
                                stylesFile.CopyTo(Path.Combine(Path.Combine(parentPath, "Styles"), stylesFile.Name));
                            }

                            // Collects the successful and failed entries of the current batch;
                            // Start replaces it after each batch summary.
                            emlDownload = new EmailDownload();

                            //start threads
                            Start();
                        }
                        catch (Exception eAux)
                        {
                            // The error form's text comes from resources, looked up under this
                            // culture.
                            if (!string.IsNullOrEmpty(cultureName))
                            {
                                Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
                            }

                            errorFrm = new ErrorFrm(Properties.Resources.Error);
                            errorFrm.Description = Properties.Resources.ErrorDownloading;
                            errorFrm.Details = eAux.Message;

                            stopBtnDelegate stopBtnDelegateRef = 
                                new stopBtnDelegate(((EmailFrm)parent).stopBtn_clickEnd);

                            // BeginInvoke posts the call to the form's UI thread without waiting;
                            // stopBtn_clickEnd receives the prepared error form.
                            parent.BeginInvoke(stopBtnDelegateRef, new object[] { errorFrm });
                        }
                    }
                }
                catch (Exception digestEx)
                {
                    // A failure while reading hits or preparing the batches is only traced; the
                    // form is not told.
                    Trace.WriteLine(string.Format("Error: Queing emails to download failed. {0}",
                       digestEx.Message), CATEGORY);
                }
            }
            catch (Exception requestEx)
            {
                // Failure of the search request itself, reported as QueryFailed.
                if (!string.IsNullOrEmpty(cultureName))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
                }

                errorFrm = new ErrorFrm(Properties.Resources.Error);
                errorFrm.Description = Properties.Resources.QueryFailed;
                errorFrm.Details = requestEx.Message;

                stopBtnDelegate stopBtnDelegateRef =
                    new stopBtnDelegate(((EmailFrm)parent).stopBtn_clickEnd);

                parent.BeginInvoke(stopBtnDelegateRef, new object[] { errorFrm });
            }
        }

        /// <summary>
        /// Runs batches until every hit has been taken or Stop sets stop, then calls Finish only on
        /// normal completion. Needs msg, parentPath, subDirName and emlDownload, which
        /// PopulateQueue sets first.
        /// </summary>
        public void Start()
        {
            string paths;
            int maxIterator = 0;
            int curIterator = 0;
            int i;
            DirectoryInfo _parentDI;
            int iterator = 0;
            int min = 0;
            int max = 0;

            // footer gathers one page per batch across the whole run, while f only carries the
            // InitUrl written to the root index file.
            footer = new Footer();

            Footer f = new Footer();

            do
            {
                // Clears the previous batch's signal; otherwise new workers would exit at once.
                manualEvent.Reset();

                int j;

                lock (syncEmailQueue.SyncRoot)
                {
                    syncEmailQueue.Clear();

                    // Stops at files items, the end of msg, or a stop signal. With 12000 hits and
                    // files 5000, batches take indexes 0–4999, 5000–9999 and 10000–11999; counter
                    // is then 5000, 10000 and 12000, and the loop ends.
                    for (j = 0; j < files && j + this.counter < msg.Length && !manualEvent.WaitOne(0, false); j++)
                    {
                        syncEmailQueue.Enqueue(msg[j + this.counter]);
                    }
                }

                _parentDI = new DirectoryInfo(parentPath);

                // Picks the next Folder_N number the same way as the export directory: the root
                // starts empty, so the first batch gets Folder_1, and Styles is skipped because it
                // lacks the prefix.
                foreach (DirectoryInfo dr in _parentDI.GetDirectories())
                {
                    paths = dr.Name;

                    if (paths.StartsWith("Folder"))
                    {
                        string p = paths.Split('_')[1];
                        try
                        {
                            curIterator = Convert.ToInt32(p);
                        }
                        catch { }

                        if (curIterator > maxIterator)
                        {
                            maxIterator = curIterator;
                        }
                    }
                }

                folderName = string.Format("Folder_{0}", (maxIterator + 1));

                _parentDI.CreateSubdirectory(folderName);

                downloadPath = Path.Combine(parentPath, folderName);

                // First batch only: writes the root index file, named after the export directory,
                // whose InitUrl points at Folder_1/Folder_1.xml, then tags it with Main.xsl.
                if (iterator == 0)
                {
                    f.InitUrl = Path.Combine(folderName, folderName + ".xml");
                    TextWriter tw = null;
                    try
                    {
                        XmlSerializer s1 = new XmlSerializer(typeof(Footer));
                        tw = new StreamWriter(Path.Combine(parentPath, subDirName + ".xml"));
                        s1.Serialize(tw, f);
                        tw.Close();
                    }
                    catch (Exception err)
                    {
                        Trace.WriteLine(string.Format("Error: Failed to write to {0}.xml file. {1} ",
                            subDirName, err.Message), CATEGORY);
                    }
                    finally
                    {
                        // Closing again after a normal close is harmless; this covers the path
                        // where Serialize threw.
                        if (tw != null) { tw.Close(); }
                    }
                    AddStyleXml(Path.GetFullPath(parentPath), @"Styles", subDirName + ".xml", STYLESMAIN);
                }

                //create the threads
                for (i = 0; i < threads; i++)
                {
                    // A finished Thread cannot be restarted, so each batch starts fresh workers
                    // that share the refilled queue.
                    queueWritingThreadPool[i] = new Thread(new ThreadStart(ProcessQueue));
                    queueWritingThreadPool[i].Start();
                }

                //wait for threads to finish         
                for (i = 0; i < threads; i++)
                {
                    // Joining every worker makes counter, failedCounter and emlDownload final
                    // before the batch summary reads them.
                    if (queueWritingThreadPool[i] != null)
                    {
                        queueWritingThreadPool[i].Join();
                    }
                }

                emlDownload.Page = iterator + 1;

                // Numbers the successes of this batch. With files 5000, iterator 1, counter 10000
                // and failedCounter 3, successes are 5001–9997 and failures 9998–10000; if every
                // message of the first batch failed, max falls below min and both ranges become
                // zero.
                min = iterator * files + 1;
                max = counter - failedCounter;

                if (max >= min)
                {
                    emlDownload.DownloadCountFrom = min;
                    emlDownload.DownloadCountTo = max;
                }
                else
                {
                    emlDownload.DownloadCountFrom = 0;
                    emlDownload.DownloadCountTo = 0;
                }

                // The failed range follows right after the successful one, so the two together end
                // at counter.
                min = max + 1;
                max = max + failedCounter;

                if (max >= min)
                {
                    emlDownload.FailedCountFrom = min;
                    emlDownload.FailedCountTo = max;
                }
                else
                {
                    emlDownload.FailedCountFrom = 0;
                    emlDownload.FailedCountTo = 0;
                }

                // Page paths are relative to the export root, where the footer is written.
                footer.AddPage(new Page(Path.Combine(folderName, folderName + ".xml"), iterator + 1));

                // The footer is rewritten after every batch, so it lists all folders finished so
                // far even if a later batch is stopped.
                CreateHtmlFile();

                emlDownload = new EmailDownload();

                failedCounter = 0;

                Interlocked.Increment(ref iterator);
            }
            while (counter < msg.Length && !stop);

            syncEmailQueue = null;

            // On a stop the form is notified by Stop itself, so Finish runs only after a normal
            // finish.
            if (!stop)
            {
                Finish();
            }
        }

        /// <summary>
        /// Worker loop: takes messages one at a time and writes each to a file in the current batch
        /// folder. Every message taken, whether saved or not, adds one to counter and posts
        /// progress to the form. It exits once the event is set, by itself on an empty queue or by
        /// Stop.
        /// </summary>
        private void ProcessQueue()
        {
            BradatroSearchSvc.SimpleMessage digest;
            HttpWebRequest request;
            HttpWebResponse response = null;
            BinaryWriter binWriter = null;
            Stream resStream = null;
            string fileName;
            CookieCollection myCookieCollection = null;

            UserDetails senderDetails = null;
            UserDetails recipientsDetails = null;

            updateProgressBarDelegate updateProgressBarDelegateRef = 
                new updateProgressBarDelegate(((EmailFrm)parent).UpdateProgressBar);

            do
            {
                fileName = null;
                digest = null;

                // The count check and Dequeue must happen under one lock, or two workers could
                // race for the last item; an empty queue sets the event, which ends this worker
                // and all others after their current message.
                lock (syncEmailQueue.SyncRoot)
                {
                    if (syncEmailQueue.Count > 0)
                    {
                        digest = (BradatroSearchSvc.SimpleMessage)syncEmailQueue.Dequeue();
                    }
                    else
                    {
                        manualEvent.Set();
                    }
                }

                if (digest != null)
                {
                    // Display names are resolved before the try block, so failed entries can also
                    // show sender and recipients.
                    senderDetails = ((EmailFrm)parent).GetDisplayName(digest.Sender);
                    recipientsDetails = ((EmailFrm)parent).GetDisplayName(digest.Recipients);

                    try
                    {
                        // The form's DownloadMsg choice selects a .msg file and type=msg request,
                        // otherwise a .eml file; names come from the two ids, e.g. id 42 in
                        // database 3 gives mailarchiver_42_3.eml.
                        if (((EmailFrm)parent).DownloadMsg)
                        {
                            fileName = String.Format("mailarchiver_{0}_{1}.msg", digest.BradatroId, digest.DatabaseId);
                            request = (HttpWebRequest)WebRequest.Create(String.Format("{0}/source.aspx?id={1}&connectionId={2}&seqGuid={3}&type=msg", url, digest.BradatroId, digest.DatabaseId, seqGuid));
                            // The file is created before the request, so a failed download leaves
                            // a file that the catch block deletes.
                            binWriter = new BinaryWriter(File.Open(Path.Combine(downloadPath, fileName), FileMode.Create));
                        }
                        else
                        {
                            fileName = String.Format("mailarchiver_{0}_{1}.eml", digest.BradatroId, digest.DatabaseId);
                            request = (HttpWebRequest)WebRequest.Create(String.Format("{0}/source.aspx?id={1}&connectionId={2}&seqGuid={3}", url, digest.BradatroId, digest.DatabaseId, seqGuid));
                            binWriter = new BinaryWriter(File.Open(Path.Combine(downloadPath, fileName), FileMode.Create));
                        }
                       
                        // Uses either the Windows identity of the process or the name, password
                        // and domain parsed in the constructor.
                        if (currentUser)
                        {
                            request.Credentials = CredentialCache.DefaultCredentials;
                        }
                        else
                        {
                            NetworkCredential networkCredential = new NetworkCredential(userName, password, domain);
                            request.Credentials = networkCredential;
                        }

                        // Shares the connection's cookie container with the search, and re-adds
                        // cookies captured after this worker's last successful download.
                        request.CookieContainer = conn.Cookie;

                        if (myCookieCollection != null)
                        {
                            request.CookieContainer.Add(request.RequestUri, myCookieCollection);
                        }

                        // An empty POST; PreAuthenticate sends credentials on later requests to
                        // the same URI, and the BulkExport header is sent with every download.
                        request.Method = "POST";
                        request.ContentLength = 0;
                        request.PreAuthenticate = true;
                        request.Headers.Add("BulkExport", "NoRedirect");
                        // GetResponse throws a WebException on an error status, so a server error
                        // lands in the catch with "(500)" in its message.
                        response = (HttpWebResponse)request.GetResponse();

                        resStream = response.GetResponseStream();
                        BinaryReader reader = new BinaryReader(resStream);

                        byte[] byteBuffer;

                        // Copies 64 KB chunks until ReadBytes returns an empty array at the end of
                        // the stream; writing that last empty array changes nothing.
                        do
                        {
                            byteBuffer = reader.ReadBytes(65536);
                            binWriter.Write(byteBuffer);
                        } while (byteBuffer.Length > 0);

                        // The sent date is formatted with the current culture's short-date and
                        // long-time patterns, parsed back and converted to UTC; the size is
                        // rounded up to whole kilobytes, so 1500 bytes shows as 2 KB.
                        emlDownload.AddEmail(new Email(digest.Subject,
                            senderDetails.DisplayName,
                            recipientsDetails.DisplayName,
                            (Convert.ToDateTime(digest.SentDate.ToString(string.Format("{0} {1}",
                                    CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                                    CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern))).ToUniversalTime()),
                                    Convert.ToString(Math.Ceiling((Double)digest.Size / 1024)) + " KB",
                                    fileName));
                                        
                        myCookieCollection = request.CookieContainer.GetCookies(request.RequestUri);
                    }
                    catch (Exception err)
                    {
                        // Several workers can fail at once, so the shared count is incremented
                        // atomically; Start reads it after the join.
                        Interlocked.Increment(ref failedCounter);

                        // Failed entries keep the raw sent date, without the reformatting and UTC
                        // conversion used for successes.
                        emlDownload.AddFailedEmail(new Email(digest.Subject,
                           senderDetails.DisplayName,
                           recipientsDetails.DisplayName,
                           digest.SentDate,
                           Convert.ToString(Math.Ceiling((Double)digest.Size / 1024)) + " KB",
                           fileName));

                        Trace.WriteLine(string.Format("Error: Email {0} failed to download: {1}. {2} ",
                                fileName, err.Message, err.StackTrace), CATEGORY);

                        // Removes the partial or empty file; a failure to close or delete it is
                        // only traced.
                        try
                        {
                            binWriter.Close();
                            File.Delete(Path.Combine(downloadPath, fileName));
                        }
                        catch
                        {
                            Trace.WriteLine("Failed to Delete " + fileName, CATEGORY);
                        }

                        // break leaves this worker's loop, but the finally block still runs, so
                        // counter and progress stay in step with the message taken.
                        if (err.Message.Contains("(500)"))
                        {
                            failedConnect++;
                            if (failedConnect > 20)
                            {
                                errorFrm = new ErrorFrm(parent.Text);
                                errorFrm.Description = err.Message;
                                errorFrm.Details = err.Message;
                                stopBtnDelegate stopBtnDelegateRef = new stopBtnDelegate(((EmailFrm)parent).stopBtn_clickEnd);
                                parent.BeginInvoke(stopBtnDelegateRef, new object[] { errorFrm });
                                break;
                            }
                        }

                    }
                    finally
                    {
                        // Runs on success, failure and break alike; counter rises once per
                        // dequeued message, which Start relies on for batch offsets and its end
                        // test.
                        if (binWriter != null)
                            binWriter.Close();

                        if (resStream != null)
                            resStream.Close();

                        if (response != null)
                            response.Close();
                        
                        Interlocked.Increment(ref counter);   
                        
                        // Posts the running total to the form's progress bar without waiting for
                        // the UI thread.
                        parent.BeginInvoke(updateProgressBarDelegateRef, new object[] { counter });
                    }
                }
            }
            while (!manualEvent.WaitOne(0, false));
        }

        /// <summary>
        /// Tells the form that a run finished normally; the call is posted and does not wait.
        /// </summary>
        private void Finish()
        {
            downEmailBtnDelegate downEmailBtnDelegateRef = 
                new downEmailBtnDelegate(((EmailFrm)parent).DownEmailBtn_EndClick);
            
            parent.BeginInvoke(downEmailBtnDelegateRef);            
        }

        /// <summary>
        /// Setting the event makes each worker exit after its current message and stops the fill
        /// loop; stop ends Start's batch loop. The join blocks the caller until downloads in
        /// progress finish, and errorFrm stays null unless an error form was built earlier.
        /// </summary>
        public void Stop()
        {
            try
            {
                manualEvent.Set();

                stop = true;

                for (int i = 0; i < threads; i++)
                {
                    if (queueWritingThreadPool[i] != null)
                    {
                        queueWritingThreadPool[i].Join();
                    }
                }

                stopBtnDelegate stopBtnDelegateRef = new stopBtnDelegate(((EmailFrm)parent).stopBtn_clickEnd);

                parent.BeginInvoke(stopBtnDelegateRef, new object[] { errorFrm });
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Info: Downloading Emails has been stopped: {0} ", e),
                       CATEGORY);
            }
        }

        /// <summary>
        /// Writes the summary XML of the batch that has just finished into its folder, rewrites the
        /// root footer, and then tags both files with their stylesheets.
        /// </summary>
        private void CreateHtmlFile()
        {
            XmlSerializer s;
            TextWriter w = null;

            // The download date uses the same culture-based date and time patterns as each entry's
            // sent date.
            emlDownload.DownloadDate = DateTime.Now.ToString(string.Format("{0} {1}",
                                    CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                                    CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern));
            emlDownload.Folder = folderName;
            emlDownload.TotalEmails = msg.Length;

            // Turns the search sort field into a column label for the stylesheet; any other field
            // gives "Url".
            switch (searchOption.SortField)
            {
                case "xmlto":
                    emlDownload.Sort = "Recipients";
                    break;
                case "xmlsender":
                    emlDownload.Sort = "Sender";
                    break;
                case "subject":
                    emlDownload.Sort = "Subject";
                    break;
                case "sentdate":
                    emlDownload.Sort = "Date";
                    break;
                case "msgsize":
                    emlDownload.Sort = "Size";
                    break;
                default:
                    emlDownload.Sort = "Url";
                    break;
            }

            emlDownload.Order = (searchOption.Ascending) ? "ascending" : "descending";
            
            // Gives the summary file an .xml extension; Start sets folderName again for each
            // batch, so the suffix never piles up.
            if (!folderName.EndsWith(".xml"))
            {
                folderName = folderName + ".xml";
            }

            try
            {
                s = new XmlSerializer(typeof(EmailDownload));
                // The summary goes into the batch folder, while the footer goes to the export root
                // and holds every page added so far.
                w = new StreamWriter(Path.Combine(downloadPath, folderName));
                s.Serialize(w, emlDownload);
                w.Close();

                try
                {
                    s = new XmlSerializer(typeof(Footer));
                    w = new StreamWriter(Path.Combine(parentPath, FOOTERXML));
                    s.Serialize(w, footer);
                    w.Close();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Error: Failed to write to {0} file. {1} ",
                        FOOTERXML, e.Message), CATEGORY);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Failed to write to {0} file. {1} ",
                    folderName, e.Message), CATEGORY);
            }
            finally
            {
                if (w != null) { w.Close(); }
            }

            // Batch files are one level below the root, so their stylesheet path climbs up with
            // "..", while the footer refers to Styles directly.
            AddStyleXml(Path.GetFullPath(downloadPath), "../Styles", folderName, STYLESFILE);
            AddStyleXml(Path.GetFullPath(parentPath), @"Styles", FOOTERXML, STYLESFOOTER);
        }

        /// <summary>
        /// Rewrites an existing XML file in place, adding an xml-stylesheet instruction that points
        /// to sPath joined with styles. External references are not resolved during loading, and
        /// any error is traced and leaves the file unchanged.
        /// </summary>
        private void AddStyleXml(string path, string sPath, string xml, string styles)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlTextWriter xtw = null;

            try
            {
                XmlTextReader read = new XmlTextReader(Path.Combine(path, xml));
                read.XmlResolver = null;
                xmlDoc.Load(read);
                read.Close();
                            
                string processingInstruction = string.Format("type='text/xsl' href='{0}'",
                    Path.Combine(sPath, styles));

                XmlProcessingInstruction newPI = xmlDoc.CreateProcessingInstruction("xml-stylesheet",
                    processingInstruction);

                // XmlSerializer output starts with an XML declaration, so the instruction lands
                // just after it and before the root element, where a stylesheet instruction must
                // appear.
                XmlNode root = xmlDoc.FirstChild;

                xmlDoc.InsertAfter(newPI, root);

                // Saves over the file just read as indented UTF-8.
                xtw = new XmlTextWriter(Path.Combine(path, xml), Encoding.UTF8);

                xtw.Formatting = Formatting.Indented;

                xmlDoc.Save(xtw);

                xtw.Close();
            }
            catch (Exception refErr)
            {
                Trace.WriteLine(string.Format("Error: Failed to add styles to {0} Xml file. {1} ",
                   xml, refErr.Message), CATEGORY);
            }
            finally
            {
                if (xtw != null) { xtw.Close(); }
            }
        }
    }
}
