using System;
using System.Runtime.InteropServices;
using Redemption;

namespace PSTCreate
{
    /// <summary>
    /// PST Folder wrapper
    /// </summary>
    public class PSTFolder : IDisposable
    {
        /// <summary>
        /// Internal so PSTFile can add messages into this folder directly.
        /// </summary>
        internal RDOFolder folder;
        private FolderType folderTyp = FolderType.Custom;

        internal PSTFolder(RDOFolder pstFolder, FolderType ft)
        {
            folder = pstFolder;
            folderTyp = ft;
        }

        /// <summary>
        /// IDisposable Implementation
        /// </summary>
        public void Dispose()
        {
            // After Dispose, folder is null and Name throws; the owning PSTFile keeps working.
            // Only a COM folder is released (the Redemption stand-in hands out managed objects), and
            // only once.
            if (folder != null && Marshal.IsComObject(folder))
                Marshal.FinalReleaseComObject(folder);
            folder = null;
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Get the Folder Name
        /// </summary>
        public string Name
        {
            get
            {
                var name = folder.Name;
                return name;
            }
        }


        /// <summary>
        /// Get the type of folder: SentItems and InBox are special types equavalent to root folders in PST
        /// </summary>
        public FolderType FolderTyp
        {
            get { return folderTyp; }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PSTFolder()
        {
            // The finalizer releases the COM folder only when Dispose was not called.
            if (folder != null)
                Dispose();
        }
    }
}
