/*
 * Builds the list of VSS backup components for the search indexes, reading index and store
 * configuration through a lazily created, shared configuration cache. GetComponents adds a parent
 * "Indexes" file group, then one child file group per index whose root path resolves to a fixed
 * drive letter, labelled with the store name that GetStoreNames finds for it. Both configuration
 * reads fall back to a safe-mode read when the normal read throws a ConfigurationException. No
 * files are ever excluded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using LANDETRO.VSS.Configuration;
using BradaTro.CS;
using BradaTro.Exceptions;

namespace BradaTro.Search.VSS
{
    /// <summary>
    /// Used by LANDETRO VSS (Volume Shadow Copy Service) Writer to register components
    /// and files to backup.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Registered Components will be backup up by Microsoft VSS.
    /// </para>
    /// </remarks>
    public class VssWriterSettings : IVssWriterSettings
    {
        #region Properties
        private static string CATEGORY = "BradaTro.Search.VssWriterSettings";
        /// <summary>
        /// Static, so it is shared by every instance of this class and created once, on first
        /// access through the CS property.
        /// </summary>
        private static CSLocalCache csLocalCache = null;
        private CSLocalCache CS
        {
            get
            {
                if (csLocalCache == null)
                {
                    csLocalCache = new CSLocalCache();
                }
                return csLocalCache;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Maps each store database GUID to its display name. A duplicate GUID would make
        /// Dictionary.Add throw an ArgumentException.
        /// </summary>
        private Dictionary<string, string> GetStoreNames()
        {
            var results = new Dictionary<string, string>();

            Database[] databases = null;
            try
            {
                databases = CS.Store.Databases;
            }
            catch (ConfigurationException)
            {
                Trace.WriteLine("Cannot get store configuration from CS", CATEGORY);
                // An exception from the safe-mode read is not caught here and leaves the method.
                databases = CS.GetSafeStore().Databases;
                Trace.WriteLine("Store configuration is read in safe mode", CATEGORY);
            }
            // A null or empty database list gives an empty map, so every index then falls back to
            // its raw DatabaseId as its label.
            if (databases != null && databases.Length > 0)
            {
                foreach (Database database in databases)
                {
                    results.Add(database.Guid, database.DatabaseName);
                }
            }

            return results;
        }
        #endregion

        #region IVssWriterSettings Members

        /// <summary>
        /// Get the Components to be backed up by LANDETRO VSS
        /// </summary>
        /// <param name="section">The Section from the registry for this product.</param>
        /// <see cref="LANDETRO.VSS.Configuration.Component"/>
        /// <returns>List of Component objects</returns>
        public List<Component> GetComponents(string section)
        {
            var components = new ComponentCollection();

            // handle the LANDETRO search component
            if (string.IsNullOrEmpty(section) || string.Compare(section, "LANDETRO MailArchiver Search", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                List<IndexData> dbDatas = null;

                // This parent group is added only when the section is null, empty, or matches the
                // product name ignoring case. Any other section returns an empty list.
                components.Add(new Component(VSS_COMPONENT_TYPE.VSS_CT_FILEGROUP, "Indexes", "LANDETRO MailArchiver Search Indexes", true, true));

                try
                {
                    dbDatas = CS.Search.DBData;
                }
                catch (ConfigurationException)
                {
                    Trace.WriteLine("Cannot get index configuration from CS", CATEGORY);
                    dbDatas = CS.GetSafeSearch().DBData;
                    Trace.WriteLine("Index configuration is read in safe mode", CATEGORY);
                }
                if (dbDatas != null && dbDatas.Count > 0)
                {
                    Dictionary<string, string> storeNames = GetStoreNames();

                    string databaseName;
                    foreach (IndexData data in dbDatas)
                    {
                        // Only rooted drive-letter paths pass, so a UNC path such as
                        // \\server\share is skipped without a log entry. An exception from
                        // GetFullPath at this check is not caught here.
                        if (Regex.Match(Path.GetFullPath(data.RootPath), @"^[a-zA-Z]:").Success)
                        {
                            try
                            {
                                // For "D:\Idx" the substring is "D". Network, removable and other
                                // non-fixed drives are skipped.
                                var drive = new DriveInfo(Path.GetFullPath(data.RootPath).Substring(0, 1));
                                if (drive.DriveType == DriveType.Fixed)
                                {
                                    // When the store map has no entry for this id, the id itself
                                    // becomes the label.
                                    if (!storeNames.TryGetValue(data.DatabaseId, out databaseName))
                                    {
                                        databaseName = data.DatabaseId;
                                    }
                                    // For DatabaseId "abc" in store "Store1" this gives the
                                    // logical name IDX:'abc' and the caption Index for Archive
                                    // Store 'Store1', nested under the Indexes root.
                                    var c = new Component(VSS_COMPONENT_TYPE.VSS_CT_FILEGROUP, "IDX:'" + data.DatabaseId + "'", "Index for Archive Store '" + databaseName + "'", Component.RootPath("Indexes"), true, true);
                                    // Registers the configured RootPath as written, not the
                                    // resolved full path, with the "*" file pattern.
                                    c.AddFile(data.RootPath, "*", true);
                                    components.Add(c);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one index is only logged, and the loop moves on to
                                // the next index.
                                Trace.WriteLine(string.Format("warning: Couldn't add root path for index: {0} - {1}", data.DatabaseId, ex.Message), CATEGORY);
                            }
                        }  
                    }
                }
            }

            return components.Components;
        }

        /// <summary>
        /// Get the files we need to exclude from the LANDETRO VSS backup process.
        /// </summary>
        /// <param name="section">The Section from the registry for this product.</param>
        /// <see cref="LANDETRO.VSS.Configuration.ExcludeFile"/>
        /// <returns>List of ExcludeFile objects</returns>
        public List<ExcludeFile> GetExcludeFiles(string section)
        {
            // Returns an empty list with capacity zero for every section.
            return new List<ExcludeFile>(0);
        }

        #endregion
    }
}
