/*
 * Builds the list of VSS backup components for archive store files, using store configuration read
 * through a lazily created CS cache. GetComponents reads the store databases and falls back to a
 * safe-mode read when a ConfigurationException is raised. It then adds a "Stores" root, a group
 * per storage kind, and one component for each database that ends up with files. The root and each
 * group are added at most once per call, and the root always comes before the first group.
 * GetExcludeFiles contributes no exclusions.
 */
using System;
using System.Collections.Generic;
using LANDETRO.VSS.Configuration;
using BradaTro.CS;
using System.Diagnostics;
using BradaTro.Exceptions;
using Store.Dal;
using System.IO;
using System.Text.RegularExpressions;

namespace BradaTro.Store.VSS
{
    public class VssWriterSettings : IVssWriterSettings
    {
        #region Properties

        /// <summary>
        /// Static, so it is shared by every instance; the CS property creates it on first access
        /// and reuses it afterwards.
        /// </summary>
        private static BradaTro.CS.CSLocalCache csLocalCache = null;
        private BradaTro.CS.CSLocalCache CS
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

        #region Methods

        private static string CATEGORY = "StoreVssWriterSettings";

        public List<LANDETRO.VSS.Configuration.Component> GetComponents(string section)
        {
            ComponentCollection components = new ComponentCollection();
            // A null or empty section, or this name compared case-insensitively, yields
            // components; any other section returns an empty list.
            if (string.IsNullOrEmpty(section) ||
                string.Compare(section, "LANDETRO MailArchiver Store", StringComparison.InvariantCultureIgnoreCase) == 0)
            {

                Database[] dbs = null;
                // These three are always built but only added once a matching database is found;
                // the two groups sit under the Stores root path.
                Component compStores = new Component(VSS_COMPONENT_TYPE.VSS_CT_FILEGROUP, "Stores", "LANDETRO MailArchiver Archive Stores", true, true);
                Component compFirebird = new Component(VSS_COMPONENT_TYPE.VSS_CT_FILEGROUP, "Firebird", "Firebird", Component.RootPath("Stores"), true, true);
                Component compMssqlntfs = new Component(VSS_COMPONENT_TYPE.VSS_CT_FILEGROUP, "MSSQL_NTFS", "MSSQL + NTFS", Component.RootPath("Stores"), true, true);
                
                try
                {
                    dbs = CS.Store.Databases;
                }
                catch (ConfigurationException)
                {
                    Trace.WriteLine("Cannot get store configuration from CS", CATEGORY);
                    // If the safe-mode read also throws, the exception leaves GetComponents.
                    dbs = CS.GetSafeStore().Databases;
                    Trace.WriteLine("Store configuration is read in safe mode", CATEGORY);
                }
                if (dbs != null && dbs.Length > 0)
                {
                    // rootAdded is shared by both branches so Stores is added once. Example:
                    // [FS/MsSql store A, FireBird store B] gives Stores, MSSQL_NTFS, A, Firebird,
                    // B, assuming both stores end up with files.
                    bool firebirdRoot = false;
                    bool mssqlntfsRoot = false;
                    bool rootAdded = false;
                    foreach (Database db in dbs)
                    {
                        Component compStore = new Component(VSS_COMPONENT_TYPE.VSS_CT_FILEGROUP, db.DatabaseName, db.Description, Component.RootPath("Stores"), true, true);
                        #region Firebird
                        // A database matches on either its type or its meta engine, so an FS
                        // database with a FireBird meta engine also runs the FS block below,
                        // keeping the Firebird path.
                        if (db.DatabaseType == DatabaseType.FireBird
                            || db.MetaEngine == MetaDbEngine.FireBird)
                        {
                            SqlConfiguration config;
                            ConfigParser.ParseFBConfiguration(db.ConfigArchive.OuterXml, out config);
                            // The configured database file is split into its directory and file
                            // name.
                            compStore.AddFile(Path.GetDirectoryName(config.File), Path.GetFileName(config.File), false);
                            if (!firebirdRoot)
                            {
                                if (!rootAdded)
                                {
                                    components.Add(compStores);
                                    rootAdded = true;
                                }
                                components.Add(compFirebird);
                                firebirdRoot = true;
                            }
                            // Moves the store component under the Firebird group instead of
                            // directly under Stores.
                            compStore.Path = Component.PathCombine("Stores", "Firebird");
                        }
                        #endregion
                        #region MS SQL + NTFS
                        if (db.DatabaseType == DatabaseType.FS)
                        {
                            if (db.MetaEngine == MetaDbEngine.MsSql)
                            {
                                if (!mssqlntfsRoot)
                                {
                                    if (!rootAdded)
                                    {
                                        components.Add(compStores);
                                        rootAdded = true;
                                    }
                                    components.Add(compMssqlntfs);
                                    mssqlntfsRoot = true;
                                }
                                compStore.Path = Component.PathCombine("Stores", "MSSQL_NTFS");
                            }
                            /*
                             * Add the binary path when it is on a local drive.
                             */
                            FSConfiguration fsConfig = ConfigParser.ParseFSConfiguration(db.ConfigArchive.OuterXml);

                            // Only fully resolved paths that start with a drive letter qualify;
                            // UNC paths such as \\server\share are skipped.
                            if (Regex.Match(Path.GetFullPath(fsConfig.BinaryPath), "^[a-zA-Z]:").Success)
                            {
                                try
                                {
                                    // The first character is the drive letter, e.g.
                                    // "D:\Archive\Bin" gives "D".
                                    DriveInfo driveInfo = new DriveInfo((Path.GetFullPath(fsConfig.BinaryPath)).Substring(0,1));

                                    if (driveInfo.DriveType == DriveType.Fixed)
                                    {
                                        compStore.AddFile(Path.GetFullPath(fsConfig.BinaryPath), "*", true);
                                    }
                                    /*
                                     * No need to back up CD,DVD,Floppy,network drives or USB sticks
                                     */
                                }
                                catch (Exception e)
                                {
                                    // The failure is only logged, and processing of this store
                                    // continues.
                                    Trace.WriteLine(string.Format("warning: Couldn't add binary path for store: {0} - {1}", db.DatabaseName, e.Message), CATEGORY);
                                }
                            }
                        }
                        #endregion
                        // Stores with no files are left out, even though their group may already
                        // have been added, e.g. an MsSql FS store whose binaries sit on a
                        // removable drive.
                        if (compStore.Files.Count > 0)
                        {
                            components.Add(compStore);
                        }
                    }
                }
            }
            
            // Empty when the section does not match or no databases are configured.
            return components.Components;
        }

        public List<ExcludeFile> GetExcludeFiles(string section)
        {
            // The section is ignored and no files are ever excluded.
            return new List<ExcludeFile>(0);
        }

        #endregion
    }
}
