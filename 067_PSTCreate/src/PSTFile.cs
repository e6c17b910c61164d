using System;
using Redemption;
using System.IO;
using System.Runtime.InteropServices;

namespace PSTCreate
{
    /// <summary>
    /// Encapsulates the concept of a PST File in an easy to use format
    /// </summary>
    public class PSTFile : IDisposable
    {
        /// <summary>
        /// Shared session used only by the static conversion methods; it is separate from the
        /// per-instance session and must be set by Init before either conversion runs.
        /// </summary>
        private static RDOSession _session;
        /// <summary>
        /// Dispose deletes the file at PstPath unless this is true, so a caller that never calls
        /// Close loses the whole file.
        /// </summary>
        private bool savedPst = false; //is PST already saved to disk?
        private string PstPath;  //path of PST

        protected RDOSession session;
        public bool ShouldSeekAddStreams { get; set; } = true;

        ///<summary>
        /// Open or create a PST file of a given name at the given path
        ///</summary>
        ///<param name="name">Name of PST file</param>
        ///<param name="filename">Full Path of PST file</param>
        public PSTFile(string name, string filename)
            : this(name, filename, false, null, false)
        {
        }

        ///<summary>
        /// Open or create a PST file of a given name at the given path
        ///</summary>
        ///<param name="name">Name of PST file</param>
        ///<param name="filename">Full Path of PST file</param>
        ///<param name="newPST">Replace existing PST file? Warning Will Delete any existing pst at the location</param>
        public PSTFile(string name, string filename, bool newPST)
            : this(name, filename, newPST, null, false)
        {
        }

        ///<summary>
        /// Open or create a PST file of a given name at the given path
        ///</summary>
        ///<param name="name">Name of PST file</param>
        ///<param name="filename">Full Path of PST file</param>
        ///<param name="newPST">Replace existing PST file? Warning Will Delete any existing pst at the location</param>
        ///<param name="password">Password for the pst file</param>
        ///<param name="encrypt">Should the PST file be encrypted - initial setting of encrypt</param>
        public PSTFile(string name, string filename, bool newPST, string password,bool encrypt)
        {
            // Prevent Execution of code from changing current directory
            string oldCurrent = Environment.CurrentDirectory;
            try
            {
                // Stored before logon so Dispose knows which file to delete even if logon fails
                // part way.
                PstPath = filename;
                // Left null when encryption is off, so LogonPstStore receives no encryption value
                // at all rather than a zero.
                object enc = null;
                if (encrypt)
                {
                    enc = 1;
                }

                // Deleting first makes LogonPstStore create a fresh file; without newPST an
                // existing file at the path is opened instead.
                if (newPST && File.Exists(filename))
                    File.Delete(filename);

                bool existed = File.Exists(filename);
                //create session
                session = new RDOSession();
                try
                {
                    // The 2 is passed through unchanged as the store format argument.
                    session.LogonPstStore(filename, 2, name, password, enc);
                }
                catch
                {
                    // A file that was already there is kept when logon fails.
                    savedPst = existed;
                    throw;
                }
            }
            finally
            {
                // Restored in finally so the caller's working directory survives even when logon
                // throws.
                Environment.CurrentDirectory = oldCurrent;
            }
        }


        /// <summary>
        /// Add an Email
        /// </summary>
        /// <param name="filename">Path of File (*.eml)</param>
        /// <param name="destinationPstPath">Path of PST Folder</param>
        /// <param name="ft">Create a subfolder if needed (Inbox and SentItems Root Folder of PST)</param>
        public void AddEmail(string filename, string destinationPstPath,FolderType ft)
        {
            // Defaults to an unread message with no flag.
            AddEmail(filename, destinationPstPath, ft, false, FlagIcon.None);
        }



        /// <summary>
        /// Add an Email
        /// </summary>
        /// <param name="emlStream">A stream containing the EML data we need to import.  This stream can be read after calling this method</param>
        /// <param name="destinationPstPath">Path of PST Folder</param>
        /// <param name="ft">Create a subfolder if needed (Inbox and SentItems Root Folder of PST)</param>
        public void AddEmail(Stream emlStream, string destinationPstPath, FolderType ft)
        {
            AddEmail(emlStream, destinationPstPath, ft, false, FlagIcon.None);
        }


        /// <summary>
        /// Add an Email
        /// </summary>
        /// <param name="filename">Path of File (*.eml)</param>
        /// <param name="destinationPstPath">Path of PST Folder</param>
        /// <param name="ft">Create a subfolder if needed (Inbox and SentItems Root Folder of PST)</param>
        /// <param name="Read">Mail Is Read (True) or Unread (False)</param>
        /// <param name="flagicn">Flag Icon for email</param>

        public void AddEmail(string filename, string destinationPstPath, FolderType ft, bool Read, FlagIcon flagicn)
        {
            // May create missing folders along the path as a side effect, even if the import below
            // then fails.
            RDOFolder folder = GetFolder(destinationPstPath, ft);

            RDOItems items = folder.Items;
            // The item is created in the folder first and only filled from the file, so a failed
            // Import can leave an empty message behind.
            RDOMail eml = (RDOMail)items.Add("IPM.Note");
            eml.Import(filename, rdoSaveAsType.olRFC822);
            // The API stores unread state, so the Read argument is inverted.
            eml.UnRead = !Read;
            eml.FlagIcon = (int)flagicn;
            eml.Save();

            try
            {
                // Releases are wrapped so a COM release failure never hides a message that was
                // already saved.
                Marshal.FinalReleaseComObject(eml);
                eml = null;
                Marshal.FinalReleaseComObject(items);
                items = null;
                Marshal.FinalReleaseComObject(folder);
                folder = null;
            }
            catch { }
        }



        /// <summary>
        /// Add an Email
        /// </summary>
        /// <param name="emlStream">A stream containing the EML data we need to import.  This stream can be read after calling this method</param>
        /// <param name="destinationPstPath">Path of PST Folder</param>
        /// <param name="ft">Create a subfolder if needed (Inbox and SentItems Root Folder of PST)</param>
        /// <param name="Read">Mail Is Read (True) or Unread (False)</param>
        /// <param name="flagicn">Flag Icon for email</param>
        public void AddEmail(Stream emlStream, string destinationPstPath, FolderType ft, bool Read, FlagIcon flagicn)
        {
            // Redemption imports from a path, so the stream is copied to a temp file first.
            string tempFile = saveStreamToTempFile(emlStream);
            try
            {
                AddEmail(tempFile, destinationPstPath, ft, Read, flagicn);
            }
            finally
            {
                // Temp file removal is best effort; a failed delete never masks the import result
                // or exception.
                try { File.Delete(tempFile); } catch { }
            }
        }



        /// <summary>
        /// Add an Email
        /// </summary>
        /// <param name="filename">Path of File (*.eml)</param>
        /// <param name="PstFolder">Folder</param>

        public void AddEmail(string filename, PSTFolder PstFolder)
        {
            AddEmail(filename, PstFolder, false, FlagIcon.None);
        }


        /// <summary>
        /// Add an Email
        /// </summary>
        /// <param name="emlStream">A stream containing the EML data we need to import.  This stream can be read after calling this method</param>
        /// <param name="PstFolder">Folder</param>

        public void AddEmail(Stream emlStream, PSTFolder PstFolder)
        {
            AddEmail(emlStream, PstFolder, false, FlagIcon.None);
        }



        /// <summary>
        /// Add an Email
        /// </summary>
        /// <param name="filename">Path of File (*.eml)</param>
        /// <param name="PstFolder">Folder</param>
        /// <param name="Read">Mail Is Read (True) or Unread (False)</param>
        /// <param name="flagicn">Flag Icon for email</param>

        public void AddEmail(string filename, PSTFolder PstFolder, bool Read, FlagIcon flagicn)
        {
            // The folder stays owned by the PSTFolder, so unlike the path overload it is not
            // released here.
            RDOFolder folder = PstFolder.folder;

            RDOItems items = folder.Items;
            RDOMail eml = (RDOMail)items.Add("IPM.Note");
            eml.Import(filename, rdoSaveAsType.olRFC822);
            eml.UnRead = !Read;
            eml.FlagIcon = (int)flagicn;
            eml.Save();

            try
            {
                Marshal.FinalReleaseComObject(eml);
                eml = null;
                Marshal.FinalReleaseComObject(items);
                items = null;
            }
            catch { }

        }



        /// <summary>
        /// Add an Email
        /// </summary>
        /// <param name="emlStream">A stream containing the EML data we need to import.  This stream can be read after calling this method</param>
        /// <param name="PstFolder">Folder</param>
        /// <param name="Read">Mail Is Read (True) or Unread (False)</param>
        /// <param name="flagicn">Flag Icon for email</param>
        public void AddEmail(Stream emlStream, PSTFolder PstFolder, bool Read, FlagIcon flagicn)
        {
            string tempFile = saveStreamToTempFile(emlStream);
            try
            {
                AddEmail(tempFile, PstFolder, Read, flagicn);
            }
            finally
            {
                try { File.Delete(tempFile); } catch { }
            }
        }



        /// <summary>
        /// Add An new PSTFolder to PST
        /// </summary>
        /// <param name="PstFolderPath">The Absolute path of the PSTFolder</param>
        /// <param name="ft">If folder needs to be created</param>
        public PSTFolder AddFolder(string PstFolderPath, FolderType ft)
        {
            RDOFolder folder = GetFolder(PstFolderPath, ft);
            // The returned wrapper owns the folder and releases it on Dispose.
            return new PSTFolder(folder, ft);
        }
        /// <summary>
        /// Mark the PST file as saved so it is kept when disposed
        /// </summary>
        public void Close()
        {
            // Only sets the flag; the session stays logged on until Dispose.
            savedPst = true;
        }

        /// <summary>
        /// Will save the stream to a temporary file to based for Redemption processing
        /// </summary>
        /// <remarks>you are responsible for deleting the temp file!</remarks>
        private string saveStreamToTempFile(Stream stream)
        {
            // Rewinds so a stream already read by the caller is imported from its start; with
            // seeking off, non seekable streams work but only the remaining bytes are copied.
            if (ShouldSeekAddStreams)
                stream.Seek(0, SeekOrigin.Begin);

            // GetTempFileName already creates an empty file, so OpenOrCreate opens it instead of
            // failing.
            string filename = Path.GetTempFileName();
            using (var fileStream = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Inheritable, 5120, FileOptions.None))
            {
                Int32 bytes = 1;
                var buffer = new byte[5120];

                // Copies until Read returns 0, so an empty stream yields an empty temp file.
                while (bytes > 0)
                {
                    bytes = stream.Read(buffer, 0, buffer.Length);
                    if (bytes > 0)
                        fileStream.Write(buffer, 0, bytes);
                }
                fileStream.Close();
            }
            return filename;
        }

        /// <summary>
        /// Get the Folder as PSTFolder 
        /// </summary>
        /// <param name="PstFolderPath">Path of PST Folder</param>
        /// <param name="ft">FolderType</param>
        public PSTFolder GetPSTFolder(string PstFolderPath, FolderType ft)
        {
            RDOFolder folder = GetFolder(PstFolderPath, ft);
            return new PSTFolder(folder, ft);
        }

        /// <summary>
        /// Walks the folder path from the chosen base folder and creates each level that does not
        /// exist yet.
        /// </summary>
        private RDOFolder GetFolder(string PstFolderPath, FolderType ft)
        {
            RDOFolder baseFolder = null;
            switch (ft)
            {
                case FolderType.Inbox:
                    baseFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
                    break;
                case FolderType.SentItems:
                    baseFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail);
                    break;
                // Custom starts from the parent of the Inbox, the store's top folder.
                default:
                    baseFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
                    baseFolder = baseFolder.Parent;
                    break;
            }

            // A null or empty path returns the base folder itself.
            if (string.IsNullOrEmpty(PstFolderPath))
                return baseFolder;

            string[] paths = SplitPath(PstFolderPath);

            if (paths.Length >= 1)
            {
                // For Inbox and SentItems the first path element is skipped, on the assumption
                // that it names the base folder itself; for example "Inbox|Work" under Inbox gives
                // Inbox\Work.
                int start = 1;
                if (ft == FolderType.Custom)
                    start = 0;
                for (int i = start; i < paths.Length; i++)
                {
                    string folderName = paths[i];
                    bool found = true;
                    RDOFolders folders = baseFolder.Folders;

                    // Redemption folder collections are 1 based, so j runs from 1 to Count
                    // inclusive.
                    for (int j = 1, ithcount = folders.Count; j <= ithcount; j++)
                    {
                        RDOFolder f = folders[j];

                        // Names are compared without regard to case, so "work" matches an existing
                        // "Work" rather than creating a duplicate.
                        if (string.Equals(f.Name, folderName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            baseFolder = f;
                            // The flag means "still missing": clearing it stops a new folder being
                            // added.
                            found = false;
                            break;
                        }

                        // Every folder that does not match is released at once, so the loop does
                        // not hold COM references for all siblings.
                        try { Marshal.FinalReleaseComObject(f); f = null; }
                        catch { }
                    }
                    if (found)
                        baseFolder = folders.Add(folderName, null);

                    try
                    {
                        Marshal.FinalReleaseComObject(folders);
                    }
                    catch { }
                    folders = null;
                }
                return baseFolder;
            }
            return baseFolder;
        }

        private string[] SplitPath(string PstFolderPath)
        {
            // Path elements are split on '|'; the sequence "\|" stands for a literal '|' inside a
            // folder name. A placeholder protects it during the split, then is turned back into
            // '|'.
            if (PstFolderPath.Contains("\\|"))
            {
                PstFolderPath = PstFolderPath.Replace("\\|", "M%%5MM");
                // In this branch empty entries are kept, so "a||b" yields an empty folder name,
                // unlike the plain split below.
                string[] array = PstFolderPath.Split('|');
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].Contains("M%%5MM"))
                    {
                        array[i] = array[i].Replace("M%%5MM", "|");
                    }
                }
                return array;
            }
            // Empty elements are dropped, so leading, trailing or doubled separators are ignored.
            return PstFolderPath.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        #region Static Methods
        public static void ConvertEmlToMsg(string Source, string Destination)
        {
            if (_session == null)
                throw new ApplicationException("Session Not Initialised");

            // The true argument creates the .msg file at Destination; that message is then filled
            // from the .eml Source.
            RDOMail eml = _session.GetMessageFromMsgFile(Destination, true);
            eml.Import(Source, rdoSaveAsType.olRFC822);
            eml.Save();
            try
            {
                Marshal.FinalReleaseComObject(eml);
            }
            catch { }
        }

        public static void ConvertMsgToEml(string Source, string Destination)
        {
            if (_session == null)
                throw new ApplicationException("Session Not Initialised");

            // The false argument opens the existing .msg file instead of creating one.
            RDOMail eml = _session.GetMessageFromMsgFile(Source, false);
            eml.SaveAs(Destination, rdoSaveAsType.olRFC822);
            try
            {
                Marshal.FinalReleaseComObject(eml);
            }
            catch { }
        }

        /// <summary>
        /// Must be called before ConvertEmlToMsg or ConvertMsgToEml, which otherwise throw.
        /// </summary>
        public static void Init()
        {
            // Prevent Execution of Redemption.dll from changing current directory
            string oldCurrent = Environment.CurrentDirectory;
            try
            {
                _session = new RDOSession();
            }
            finally
            {
                Environment.CurrentDirectory = oldCurrent;
            }
        }

        public static void UnInit()
        {
            if (_session != null && Marshal.IsComObject(_session))
                Marshal.FinalReleaseComObject(_session);
            _session = null;
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>Destructor</summary>
        ~PSTFile()
        {
            // The finalizer only acts when Dispose was not called; it also deletes an unsaved
            // file.
            if (session != null)
                Dispose();
        }

        /// <summary>
        /// Implementation of IDisposable
        /// </summary>
        public void Dispose()
        {
            if (session == null)
                return;

            try
            {
                // Logoff failures are ignored so the COM release and file cleanup below still run.
                session.Logoff();                
            }
            catch (System.Exception) {}

            try
            {
                Marshal.FinalReleaseComObject(session);                
            }
            catch { }
            // Cleared so a second Dispose or the finalizer returns early.
            session = null;

            if (!savedPst)
            {
                // The file can stay locked briefly after logoff, so deletion is retried; up to
                // four attempts, and only IOException triggers a retry.
                int triedtimes = 0;
                do
                {
                    try
                    {
                        triedtimes++;
                        File.Delete(PstPath);
                        break;
                    }
                    catch (IOException)
                    {
                        // Give the store time to let go of the file before the next attempt.
                        System.Threading.Thread.Sleep(250);
                        continue;
                    }
                } while (triedtimes <= 3);
            }

            // Cleanup is done, so the finalizer must not run it again.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IsOutlookInstalled

        public static bool IsOutlookInstalled()
        {
            try
            {
                // Only checks that the Outlook registry key exists; any access error counts as not
                // installed.
                var outlookRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook");
                if (outlookRegKey == null)
                    return false;

                outlookRegKey.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Folder Types (Inbox Or SentItems are root folders in PST)
    /// </summary>
    public enum FolderType
    {
        /// <summary>
        /// Custom is 0, so a default FolderType value means Custom.
        /// </summary>
        Inbox = 1,
        SentItems = 2,
        Custom = 0
    }


    /// <summary>
    /// Mail Flag Icon
    /// </summary>
    public enum FlagIcon
    {
        None = 0,
        Purple = 1,
        Orange = 2,
        Green = 3,
        Yellow = 4,
        Blue = 5,
        Red = 6
    }

}
