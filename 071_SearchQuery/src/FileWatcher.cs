/*
 * Closes cached search indexes whenever a .tmp file appears anywhere under a store directory, so
 * the cache lets go of index files while they are being rebuilt. The constructor only configures
 * the watcher. Nothing is reported until StartWatching attaches the Created handler and turns on
 * event raising. On each event, the handler asks the shared index cache to close the store's index
 * folder and ten numbered sibling folders.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Search.Query
{
    /// <summary>
    /// Implements a file watcher that watches the store directory or subdirectories
    /// If it detects a *.TMP file is being created, it closes the index cache.
    /// This will prevent the index cache from holding onto an index while it is 
    /// actually bieng indexed or re-indexed.
    /// </summary>
    
    public class FileWatcher
    {
        private const string CATEGORY = "FileWatcher";
        private const string INDEXPATH = "index";

        private FileSystemWatcher fileWatcher;

        /// <summary>
        /// Store path
        /// </summary>

        private string path;
        private dtSearch.Engine.IndexCache cache;

        /// <summary>
        /// Constructor for the file watcher class
        /// </summary>
        /// <param name="path">Path to the store</param>
        /// <param name="indexCache">Pointer to index cache object so that the watcher class can close out the 
        /// cache when a directory change is detected.</param>
        public FileWatcher(string path, dtSearch.Engine.IndexCache indexCache)
        {
            this.path = path;
            // FileSystemWatcher rejects a path that is empty or does not exist, so a bad store
            // path fails at construction.
            fileWatcher = new FileSystemWatcher(this.path);
            fileWatcher.Filter = "*.tmp";
            fileWatcher.IncludeSubdirectories = true;
            cache = indexCache;

        }
        /// <summary>
        /// Gets called whenever the FileWatcher detects the creation of a file matching the file filter.
        /// </summary>
        void fileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            Trace.WriteLine(string.Format("Detected {0} Created", e.FullPath), CATEGORY);

            string indexPath = Path.Combine(path, INDEXPATH);

            // A trace line is written only when CloseIndex returns true; other return values pass
            // silently.
            if (cache.CloseIndex(indexPath))
                Trace.WriteLine(string.Format("Removed {0} from index cache", indexPath), CATEGORY);
            string indexPathChild = "";
            // With path C:\store, the loop closes C:\store\index0 through C:\store\index9. A
            // folder numbered 10 or above is never closed.
            for (int i = 0; i < 10; i++)
            {
                // Combining with an empty string leaves the path unchanged, so the child path is
                // the base index path followed by the digit.
                indexPathChild = Path.Combine(String.Format("{0}{1}", indexPath, i.ToString()), String.Empty);
                if (cache.CloseIndex(indexPathChild))
                    Trace.WriteLine(string.Format("Removed {0} from index cache", indexPathChild), CATEGORY);
            }
        }
        /// <summary>
        /// Turns on directory watching, setups up event handlers
        /// </summary>

        public void StartWatching()
        {
            // The handler is attached before raising is enabled so the first created file is not
            // missed. Events then arrive on thread-pool threads, so the cache is called from those
            // threads.
            fileWatcher.Created += new FileSystemEventHandler(fileWatcher_Created);
            fileWatcher.EnableRaisingEvents = true;
            Trace.WriteLine(string.Format("Started watching {0}", path),CATEGORY);
        }
    }
}
