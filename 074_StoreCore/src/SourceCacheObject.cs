/*
 * Holds one cached message. Its source is either copied into a temporary file or, for a plain
 * FileStream, taken over as is. Body and attachment streams are cut from that source with
 * MailSplitter only on first request, each into its own temporary file that is deleted when
 * closed. The source, the body and the attachments each have their own ReaderWriterLock. The body
 * and attachment getters take a reader lock and upgrade to a writer lock only when their part is
 * missing. Every access stamps the last-use time that EmailSourceCache housekeeping compares with
 * the configured lifetime, and Dispose closes every stream.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Principal;


using Store.Dal.Elements.Email;
using BradaTro.Utilities;
using BradaTro.Utilities.MailSplit;

namespace Store.Core
{
    /// <summary>
    /// Contains things related to a message that has been in cache and should be faster to 
    /// deliver than constructing a new object from the database.
    /// 
    /// It links an amount of open files, input and output streams (when needed) and has a 
    /// "keep alive" timestamp for its house keeping. 
    /// </summary>
    class SourceCacheObject : IDisposable
    {
        const string CATEGORY = "EmailSourceCache";
        /// <summary>
        /// Last-use timestamp. AddSource, Read and every getter set it to DateTime.Now;
        /// housekeeping disposes the object once this falls before now minus the lifetime in
        /// minutes.
        /// </summary>
        private DateTime age;
        /// <summary>
        /// Either the temporary copy made in AddSource or the caller's own FileStream; body,
        /// attachments and headers are all split from it.
        /// </summary>
        private FileStream sourceStream;
        private FileStream bodyStream;
        private Dictionary<int, FileStream> attachmentStreams;
        /// <summary>
        /// Names are kept apart from the streams because AddAttachmentNames can fill them before
        /// any attachment is extracted; GetAttachment returns a stream only for an id that has a
        /// name here.
        /// </summary>
        private Dictionary<int, String> attachmentNames;
        private Source source;

        /// <summary>
        /// With separate locks, extracting the body holds only rwlBody, so attachment and source
        /// readers are not blocked by it.
        /// </summary>
        private ReaderWriterLock rwlBody;
        private ReaderWriterLock rwlAttachment;
        private ReaderWriterLock rwlSource;

        private TimeSpan rwlTimeout;

        /// <summary>
        /// Stays null until GetInternetHeader first parses the headers; after that the cached
        /// string is returned.
        /// </summary>
        private String header = null;

        /// <summary>
        /// Read from the TempPath app setting; temporary files are named key plus ".source",
        /// ".body" or ".att" and the attachment id.
        /// </summary>
        private String tempPath;
        private String key;

        /// <summary>
        /// Returns the time of the last usage of the cache object.
        /// </summary>
        public DateTime Age
        {
            get { return age; }
        }

        public int AttachmentCount
        {
            // Counts known names, not extracted streams, so it is zero until names are added by
            // AddAttachmentNames, PrePopulateAttachments or a named AddAttachment.
            get { return attachmentNames.Count; }
        }

        private void AddBody()
        {
            // FileMode.Create overwrites any leftover file of the same name, and DeleteOnClose
            // means the file exists only while this stream is open.
            bodyStream = new FileStream(
                Path.Combine(tempPath, key + ".body"),
                FileMode.Create,
                System.Security.AccessControl.FileSystemRights.FullControl,
                FileShare.None,
                8,
                FileOptions.DeleteOnClose
                );
            // The shared source stream may have been left at any position by an earlier read or
            // extraction, so it is rewound before the splitter is given it.
            sourceStream.Position = 0;
            MailSplitter ms = new MailSplitter(sourceStream);
            ms.GetBody(bodyStream);
            ms.Close();
        }

        private void AddAttachment(int attachId, String filename)
        {
            // Repeats the callers' check so an id is never extracted twice; a second stream for
            // the same id would make Add throw.
            if (!attachmentStreams.ContainsKey(attachId))
            {
                FileStream stream = new FileStream(
                    Path.Combine(tempPath, key + ".att" + attachId),
                    FileMode.Create,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    FileShare.None,
                    8,
                    FileOptions.DeleteOnClose
                    );
                sourceStream.Position = 0;
                MailSplitter ms = new MailSplitter(sourceStream);
                ms.GetAttachment(attachId, stream);
                attachmentStreams.Add(attachId, stream);
                // GetAttachment passes null here, so a name is recorded only when one is supplied
                // and the id has none yet.
                if(filename != null && !attachmentNames.ContainsKey(attachId))
                    attachmentNames.Add(attachId, filename);
                ms.Close();
            }
        }

        private void AddSource(String key, Stream stream, Source source)
        {
            try
            {
                rwlSource.AcquireWriterLock(rwlTimeout);
                try
                {
                    age = DateTime.Now;

                    // The key is kept for naming the body and attachment temporary files created
                    // later.
                    this.key = key;
                    this.source = source;
                    sourceStream = new FileStream(
                        Path.Combine(tempPath, key + ".source"),
                        FileMode.Create,
                        System.Security.AccessControl.FileSystemRights.FullControl,
                        FileShare.None,
                        8,
                        FileOptions.DeleteOnClose
                        );

                    // Write the stream directly to a datafile
                    if (stream.GetType() == typeof(DataReaderStream) ||
                        stream.GetType() == typeof(ENStream))
                    {

                        byte[] buffer = new byte[81920];
                        int offset;
                        int sz;

                        stream.Position = 0;
                        offset = 0;
                        do
                        {
                            // The offset stays zero, so each pass fills the buffer from its start;
                            // for a 200000-byte stream the reads return 81920, 81920, 36160 and
                            // then 0, which ends the loop.
                            sz = stream.Read(buffer, offset, buffer.Length);
                            sourceStream.Write(buffer, 0, sz);
                        }
                        while (sz > 0);

                        // The caller's stream is closed and disposed here, so it must not be used
                        // after this object is built; from now on only the temporary copy is read.
                        stream.Close(); // As the DataReaderStream doesn't really like Dispose...
                        stream.Dispose();
                    }
                    else
                    {
                        // The temporary file opened above is not used then; closing it deletes it.
                        sourceStream.Close();
                        // Any other stream type must be a FileStream or this cast throws
                        // InvalidCastException; the caller's file then becomes the source and is
                        // closed by Dispose.
                        sourceStream = (FileStream)stream;
                    }
                }
                finally
                {
                    rwlSource.ReleaseWriterLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("error: CSO::AddSource() - " + appException.Message, CATEGORY);
                // ReaderWriterLock signals a timeout with ApplicationException; it is rethrown as
                // a lock error, so construction fails rather than leaving a source-less object.
                throw new DataStoreCoreException(CoreError.LockError,
                    appException);
            }
        }

        /// <summary>
        /// Updates the "last access" timestamp that is used by the house keeper to 
        /// determine when to throw object out
        /// </summary>
        public void Read()
        {
            // Takes no lock of its own; EmailSourceCache.Contains calls it while holding its
            // writer lock.
            age = DateTime.Now;
        }

        public void AddAttachmentNames(Attachment[] attachments)
        {
            // Only names are stored, no stream is extracted; an id that already has a name keeps
            // its first one.
            foreach (Attachment att in attachments)
            {
                if (!attachmentNames.ContainsKey(att.AttachmentId))
                {
                    attachmentNames.Add(att.AttachmentId, att.FileName);
                }
            }
        }

        public Stream GetSource(out Source source)
        {
            try
            {
                rwlSource.AcquireReaderLock(rwlTimeout);
                try
                {
                    age = DateTime.Now;
                    source = this.source;
                    // Returns the shared stream itself, so the caller sets its position before
                    // reading, as the offset readers in EmailSourceCache do.
                    return sourceStream;
                }
                finally
                {
                    rwlSource.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("error: SCO::GetSource() - " + appException.Message, CATEGORY);
                throw new DataStoreCoreException(CoreError.LockError,
                    appException);
            }
        }

        public Stream GetSource()
        {
            try
            {
                rwlSource.AcquireReaderLock(rwlTimeout);
                try
                {
                    age = DateTime.Now;
                    return sourceStream;
                }
                finally
                {
                    rwlSource.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("error: SCO::GetSource() - " + appException.Message, CATEGORY);
                throw new DataStoreCoreException(CoreError.LockError,
                    appException);
            }
        }

        public Stream GetBody()
        {
            try
            {
                rwlBody.AcquireReaderLock(rwlTimeout);
                try
                {
                    age = DateTime.Now;
                    // CanRead is false once the stream is closed, so a closed body stream is
                    // rebuilt as well as a missing one.
                    if (bodyStream == null || !bodyStream.CanRead)
                    {
                        try
                        {
                            // While upgrading, another thread may take the writer lock first and
                            // build the body, so the condition is checked again before AddBody.
                            LockCookie lock_cookie = rwlBody.UpgradeToWriterLock(rwlTimeout);
                            try
                            {
                                if (bodyStream == null || !bodyStream.CanRead)
                                {
                                    Trace.WriteLine("Getting body from source",CATEGORY);
                                    AddBody();
                                }
                            }
                            finally
                            {
                                // Downgrading restores the reader lock, so the ReleaseReaderLock
                                // in the outer finally still matches.
                                rwlBody.DowngradeFromWriterLock(ref lock_cookie);
                            }
                        }
                        catch (ApplicationException appException)
                        {
                            Trace.WriteLine("error: SCO::GetBody() upgrade of reader lock failed - " + appException.Message, CATEGORY);
                            throw new DataStoreCoreException(CoreError.LockError,
                                appException);
                        }
                    }

                    return bodyStream;
                }
                finally
                {
                    rwlBody.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("error: SCO::GetBody() - " + appException.Message, CATEGORY);
                throw new DataStoreCoreException(CoreError.LockError,
                    appException);
            }
        }

        /// <summary>
        /// This takes no lock; the shared source stream is rewound first, as for the body and the
        /// attachments. The result is cached after the first call.
        /// </summary>
        public String GetInternetHeader()
        {
            age = DateTime.Now;
            if (header == null)
            {
                // Parsing happens once; an empty header string is still cached, since only null
                // triggers parsing.
                sourceStream.Position = 0;
                MailSplitter ms = new MailSplitter(sourceStream);
                header = ms.Headers;
                ms.Close();
            }
            return header;
        }

        public void PrePopulateAttachments(Attachment[] attachments)
        {
            try
            {
                rwlAttachment.AcquireWriterLock(rwlTimeout);
                try
                {
                    for (int i = 0; i < attachments.Length; i++)
                    {
                        // The timestamp is refreshed per attachment, so after a long
                        // pre-population it reflects when the last one was handled.
                        age = DateTime.Now;
                        if (!attachmentStreams.ContainsKey(attachments[i].AttachmentId) &&
                                !attachmentStreams.ContainsKey(attachments[i].AttachmentId))
                        {
                            AddAttachment(attachments[i].AttachmentId, attachments[i].FileName);
                        }
                    }
                }
                finally
                {
                    rwlAttachment.ReleaseWriterLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("error: SCO::PrePopulateAttachments() - " + appException.Message, CATEGORY);
                throw new DataStoreCoreException(CoreError.LockError,
                    appException);
            }

        }

        public Stream GetAttachment(int attachmentId, out String filename)
        {
            try
            {
                rwlAttachment.AcquireReaderLock(rwlTimeout);
                try
                {
                    age = DateTime.Now;
                    // Attachments not pre-populated are extracted on first request, with no name
                    // supplied.
                    if (!attachmentStreams.ContainsKey(attachmentId))
                    {
                        try
                        {
                            LockCookie lock_cookie = rwlAttachment.UpgradeToWriterLock(rwlTimeout);
                            try
                            {
                                if (!attachmentStreams.ContainsKey(attachmentId))
                                {
                                    AddAttachment(attachmentId, null);
                                }
                            }
                            finally
                            {
                                rwlAttachment.DowngradeFromWriterLock(ref lock_cookie);
                            }
                        }
                        catch (ApplicationException appException)
                        {
                            Trace.WriteLine("error: SCO::GetAttachment() upgrade of reader lock failed - " + appException.Message, CATEGORY);
                            throw new DataStoreCoreException(CoreError.LockError,
                                appException);
                        }
                    }
                    
                    // An attachment extracted without a recorded name yields null for both stream
                    // and filename, which EmailSourceCache.GetAttachment reports as not present.
                    if (attachmentNames.ContainsKey(attachmentId))
                    {
                        filename = attachmentNames[attachmentId];
                        return attachmentStreams[attachmentId];
                    }
                    else
                    {
                        filename = null;
                        return null;
                    }

                }
                finally
                {
                    rwlAttachment.ReleaseReaderLock();
                }
            }
            catch (ApplicationException appException)
            {
                Trace.WriteLine("error: SCO::GetAttachment() - " + appException.Message, CATEGORY);
                throw new DataStoreCoreException(CoreError.LockError,
                    appException);
            }
        }

        /// <summary>
        /// Sets up the dictionaries, temp path and locks only; key, source and sourceStream stay
        /// null.
        /// </summary>
        public SourceCacheObject()
        {
            attachmentStreams = new Dictionary<int, FileStream>(0);
            attachmentNames = new Dictionary<int, string>(0);
            tempPath = ConfigurationManager.AppSettings["TempPath"];
            rwlAttachment = new ReaderWriterLock();
            rwlBody = new ReaderWriterLock();
            rwlSource = new ReaderWriterLock();
            rwlTimeout = TimeSpan.FromMinutes(1.0);
        }

        public SourceCacheObject(String key, Stream stream, Source source)
        {
            attachmentStreams = new Dictionary<int, FileStream>(0);
            attachmentNames = new Dictionary<int, string>(0);
            tempPath = ConfigurationManager.AppSettings["TempPath"];

            rwlAttachment = new ReaderWriterLock();
            rwlBody = new ReaderWriterLock();
            rwlSource = new ReaderWriterLock();
            rwlTimeout = TimeSpan.FromMinutes(1.0);
            // The locks and tempPath must exist before this call, because AddSource takes
            // rwlSource and builds its file path from tempPath.
            AddSource(key, stream, source);
        }

        #region IDisposable Members

        /// <summary>
        /// Due to spotty usage of IDisposable clients, this dispose may never be called. 
        /// And so this ensure that we delete all open file streams, rather than leaving them
        /// to the GC.
        /// </summary>
        public void Dispose()
        {
            // Closing each temporary FileStream deletes its file through DeleteOnClose;
            // housekeeping calls this under the cache's writer lock just before removing the
            // entry.
            if (bodyStream != null)
            {
                bodyStream.Close();
                bodyStream.Dispose();
            }

            if (attachmentStreams != null)
                foreach (KeyValuePair<int, FileStream> pair in attachmentStreams)
                {
                    pair.Value.Close();
                    pair.Value.Dispose();
                }

            if (sourceStream != null)
            {
                sourceStream.Close();
                sourceStream.Dispose();
            }
        }

        #endregion
    }
}
