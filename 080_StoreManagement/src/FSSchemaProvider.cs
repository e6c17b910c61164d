using System;
using System.Collections.Generic;
using System.Text;
using Store.Dal.Elements;
using System.IO;
using Store.Dal;
using System.Diagnostics;
using BradaTro.Ada.Elements;
using BradaTro.Utilities;
using BradaTro.Exceptions;
using System.Transactions;

namespace Store.Management
{
    /// <summary>
    /// The class for managing FS schema operations
    /// </summary>
    public class FSSchemaProvider : ISchemaProvider
    {
        #region Members

        private const string CATEGORY = "ManagementProviders";
        private const string APPID = "LANDETRO.MAR";
        private const string DBGUID = "dbGuid.txt";
        private const string BINDIR = "Binary";

        private ManagementFactory mngFactory = null;
        private FSSchemaBuilder fsBuilder = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FSSchemaProvider"/> class.
        /// </summary>
        /// <param name="configDir"></param>
        public FSSchemaProvider( string configDir)
        {
            // The factory is keyed by the config directory and this provider's application id;
            // every delegated call below resolves its database provider through it.
            this.mngFactory = new ManagementFactory(configDir, APPID);
            this.fsBuilder = new FSSchemaBuilder();
        }
        #endregion

        #region ISchemaProvider Members

        /// <summary>
        /// Checks the connection. 
        /// This method will test the database connection string. If connection fails an exception will be thrown.
        /// </summary>
        /// <param name="connectionString">The connection string of the database to be checked.</param>
        /// <param name="schemaDetails"></param>
        public void CheckConnection(string connectionString, SchemaDetails schemaDetails)
        {
            // The delegated check receives null schema details, so only the connection string
            // matters to the metadata database provider.
            Trace.WriteLine(String.Format("(FS) Testing Database [{0}] Connection >> ", schemaDetails.MetaEngine), CATEGORY);

            //Load proper schema
            schemaDetails.DbType = schemaDetails.MetaEngine;
            ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
            model.CheckConnection(connectionString, null);
    
            Trace.WriteLine(String.Format("(FS) Database [{0}] Connection Tested [OK]>> ", schemaDetails.MetaEngine), CATEGORY);
        }

        /// <summary>
        /// Gets details about the schema the classification server is using.
        /// Initializes and provides the schema details for the classification server database the server is configured to use.
        /// </summary>
        /// <param name="connectionString">The connection string of the database.</param>
        /// <param name="schemaSettings">Settings criteria for the schema.</param>
        /// <param name="schemaDetails">[out] Schema details.</param>
        public void GetSchemaDetails(string connectionString, SchemaData[] schemaSettings, ref SchemaDetails schemaDetails)
        {
            Trace.WriteLine("(FS) Getting Schema details >>", CATEGORY);

            //Load proper schema
            DatabaseType tmpDbType = schemaDetails.DbType;
            // The factory picks the provider from DbType, so it is switched to MetaEngine just
            // long enough to load the metadata database provider and then put back, leaving the
            // caller's DbType unchanged.
            schemaDetails.DbType = schemaDetails.MetaEngine;
            ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
            schemaDetails.DbType = tmpDbType;

            // The delegated provider fills schemaDetails, including SchemaType, which the
            // file-store checks in other methods rely on.
            model.GetSchemaDetails(connectionString, schemaSettings, ref schemaDetails);

            Trace.WriteLine("(FS) Getting Schema Details >> Successful", CATEGORY);
        }

        /// <summary>
        /// Gets the schematype. 
        /// Attempts to identify the type of schema make by determining if the data source thinks its a valid schema.
        /// </summary>
        /// <param name="connectionString">The connection string of the database that should be interigated.</param>
        /// <param name="schemaConfiguration">The schema configuration.</param>
        /// <param name="schemaDetails">[out] Schema details.</param>
        /// <returns>The validity of the schema.</returns>
        public bool GetSchemaType(string connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails)
        {
            Trace.WriteLine("(FS) Getting Schema Type >>", CATEGORY);

            FSConfiguration fsDataConn = null;
            bool bRet = false;

            //Load proper schema
            DatabaseType tmpDbType = schemaDetails.DbType;
            schemaDetails.DbType = schemaDetails.MetaEngine;
            ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
            schemaDetails.DbType = tmpDbType;
            
            bRet = model.GetSchemaType(connectionString, schemaConfiguration, ref schemaDetails);

            // When the database already reports a valid schema the file store is not probed and
            // the database's result is returned as is.
            if ((SchemaTypes)schemaDetails.SchemaType != SchemaTypes.Current)
            {
                try
                {
                    //Check for database and its existance
                    fsDataConn = this.fsBuilder.CreateConnection(connectionString);

                    string filePath = Path.Combine(fsDataConn.BinaryPath, String.Format("{0}.txt", Guid.NewGuid()));
                    // FileShare.Delete lets the probe file be removed even if another handle on it
                    // is still open.
                    FileStream dumpFile = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Delete);
                    dumpFile.Close();

                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }

                    // The shared builder's context is released only on success; on an exception it
                    // is left as is.
                    this.fsBuilder.DisposeContext();
                    bRet = true;

                }
                catch (UnauthorizedAccessException)
                {
                    schemaDetails.ReadOnly = true;
                    schemaDetails.SchemaType = SchemaTypes.Current;
                    bRet = true;
                }
                catch (Exception x)
                {
                    Trace.WriteLine("Error: (FS) Get Schema Type. " + x.Message, CATEGORY);
                    // Any other failure, such as a missing directory, is wrapped as a query
                    // failure.
                    throw new ManagementException(ManagementError.QueryFailed, x);
                }

            }

            Trace.WriteLine(String.Format("(FS) Schema Type >> [{0}]", schemaDetails.SchemaType), CATEGORY);
            return bRet;
        }

        /// <summary>
        /// Creates the schema.
        /// </summary>
        /// <param name="connectionString">The connection string of the database the schema is to be made from.</param>
        /// <param name="schemaConfiguration">The schema configuration (from schema.xml).</param>
        /// <param name="schemaDetails">[out] Schema details.</param>
        /// <returns>The boolean result of the operation.</returns>
        public bool CreateSchema(string connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails)
        {
            bool bRet = false;

            try
            {
                FileStream strm = null;
                string filePath = string.Empty;

                // A local builder is used here, so the shared field's context is not touched by
                // this method.
                FSSchemaBuilder fsBuilder = new FSSchemaBuilder();
                FSConfiguration fsDataConn = fsBuilder.CreateConnection(connectionString);

                // The marker file always lives in a directory named "Binary": if the configured
                // path already ends with it, for example "D:\Arc\Binary\", the file is
                // "D:\Arc\Binary\dbGuid.txt"; otherwise, for "D:\Arc", it is
                // "D:\Arc\Binary\dbGuid.txt". The match ignores case and one or more trailing
                // separators.
                if(fsDataConn.BinaryPath.TrimEnd(Path.DirectorySeparatorChar).EndsWith(BINDIR, StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath  = Path.Combine(fsDataConn.BinaryPath, DBGUID);
                }
                else
                {
                    filePath  = Path.Combine ( Path.Combine(fsDataConn.BinaryPath, BINDIR), DBGUID);
                }

                

                // An existing marker means the file store is already bound to a database, so
                // creation is refused rather than overwriting it.
                if (!File.Exists(filePath))
                {
                    Trace.WriteLine("(FS) Creating Schema >>", CATEGORY);

                    //Load proper schema
                    DatabaseType tmpDbType = schemaDetails.DbType;
                    schemaDetails.DbType = schemaDetails.MetaEngine;
                    ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                    schemaDetails.DbType = tmpDbType;

                    // The database schema is created first so that its DbGuid is known before the
                    // marker is written; if the database step throws, no marker is written.
                    bRet = model.CreateSchema(connectionString, schemaConfiguration, ref schemaDetails);
  
                    // FileMode.Create overwrites any marker that appeared after the existence
                    // check; FileShare.None keeps others from opening it while it is written.
                    strm = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);

                    TextWriter wr = new StreamWriter(strm, Encoding.UTF8);

                    // The marker holds the database identifier on its first line, which
                    // VerifySchema later reads with ReadLine.
                    wr.WriteLine(schemaDetails.DbGuid);
                    wr.Close();
                    strm.Close();
                }
                else
                {
                    // The error for an existing marker reuses the guid-mismatch code and message
                    // even though the guids are not compared here.
                    bRet = false;
                    Trace.WriteLine(String.Format("Error: (FS) Binary and metadata db guids do not match "), CATEGORY);
                    throw new ManagementException(ManagementError.IncorrectBinaryGuid);

                }

                fsBuilder.DisposeContext();

                Trace.WriteLine(String.Format("(FS) Creating Schema >> [{0}]", bRet ? "Successful" : "Failed"), CATEGORY);
            }
            catch(ManagementException e)
            {
                // Rethrowing with "throw e" resets the stack trace; it keeps management errors
                // from being wrapped a second time by the catch below.
                throw e;
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Creating Schema: {0}", x.Message), CATEGORY);
                // Every other failure, from file or database, is reported as a connection failure.
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }
            return bRet;
        }

        /// <summary>
        /// Deletes the schema. 
        /// This method attempts to perform a destructive deletion of the data conatined within the schema the connection string points to.
        /// </summary>
        /// <param name="connectionString">The connection string of the database in which the schema will be deleted / dropped.</param>
        /// <param name="schemaConfiguration">The schema configuration (from schema.xml).</param>
        /// <param name="schemaDetails">The schema details containing the database type you are attempting to drop.</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        /// </returns>
        public bool DeleteSchema(string connectionString, Schema schemaConfiguration, SchemaDetails schemaDetails)
        {
            bool bRet = false;
            FSConfiguration fsDataConn = null;

            string filePath = string.Empty;

            try
            {
                Trace.WriteLine("(FS) Deleting FS Schema >> ", CATEGORY);

                fsDataConn = this.fsBuilder.CreateConnection(connectionString);

                #region Find and Remove Subdirectories

                // Only the top level of the binary path is scanned; each subdirectory whose name
                // parses as an Int32 is deleted recursively with its contents.
                using (FileEnumerator fileEnumerator = new FileEnumerator(fsDataConn.BinaryPath, "*"))
                {                    
                    int dirIndex = 0;                    
                    
                    while(true)
                    {
                        // The enumerator signals the end by returning an entry with an empty name.
                        FileEnumerator.WIN32_FIND_DATA entry = fileEnumerator.GetSystemEntry();                        

                        if (String.IsNullOrEmpty(entry.cFileName))
                            break;

                        if ((entry.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            // Folders with non-numeric names, and all files, are kept; dirIndex is
                            // used only for the parse test.
                            if (Int32.TryParse(entry.cFileName, out dirIndex))
                            {                                
                                Directory.Delete(Path.Combine(fsDataConn.BinaryPath, entry.cFileName), true);
                            }
                            
                        }
                        fileEnumerator.MoveNext();
                    }

                }
                #endregion

                // The marker is found under the same "Binary" rule as in CreateSchema and removed
                // after the numbered folders, so that storage is no longer bound to a database.
                if (fsDataConn.BinaryPath.TrimEnd(Path.DirectorySeparatorChar).EndsWith(BINDIR, StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = Path.Combine(fsDataConn.BinaryPath, DBGUID);
                }
                else
                {
                    filePath = Path.Combine(Path.Combine(fsDataConn.BinaryPath, BINDIR), DBGUID);
                }

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                Trace.WriteLine("(FS) Deleting FS Schema >> Successful ", CATEGORY);
                // The database schema is deleted only after the file store has been cleared; a
                // file failure throws before the database is touched.
                Trace.WriteLine(String.Format("(FS) Deleting Database [{0}] Schema >> ", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                bRet = model.DeleteSchema(connectionString, schemaConfiguration, schemaDetails);
                this.fsBuilder.DisposeContext();

                Trace.WriteLine(String.Format("(FS) Deleting Database [{0}] Schema >> [{1}] ", schemaDetails.MetaEngine, ( bRet? "Successful" : "Failed" )), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Delete Schema: {0}", x.Message), CATEGORY);
                // All failures, whether from files or the database, are wrapped as query failures.
                throw new ManagementException(ManagementError.QueryFailed, x);
            }
            return bRet;
        }

        /// <summary>
        /// Verifies the schema. This method attempts to determine how far along in its lifecycle a schema is and if its readt to be used by the classification server.
        /// </summary>
        /// <param name="connectionString">The connection string of the database to be verified.</param>
        /// <param name="schemaConfiguration">The schema configuration (from schema.xml).</param>
        /// <param name="schemaDetails">[out] Schema details.</param>
        /// <param name="checkFS">[out] true for the verification to also verify the HDD for corresponding messages</param>
        /// <returns>A boolean representing the the result of determining if a schema is suitible by the classification server.</returns>
        public bool VerifySchema(string connectionString, Schema schemaConfiguration, ref SchemaDetails schemaDetails, bool checkFS)
        {
            bool bRet = false;
            // The provider is built from the metadata engine name and the connection string so
            // that it can check the folder structure on disk.
            FSEmailProvider provider = new FSEmailProvider(schemaDetails.MetaEngine.ToString(), connectionString);
            string filePath = string.Empty;
            bool folderCheck = true;

            try
            {
                Trace.WriteLine("(FS) Verifying FS Schema >> ", CATEGORY);

                // The disk check always runs for non-FS engines; for the FS engine it runs only
                // when checkFS is true. Otherwise folderCheck stays true.
                if (schemaDetails.MetaEngine != DatabaseType.FS || (checkFS && schemaDetails.MetaEngine == DatabaseType.FS))
                {
                    folderCheck = provider.VerifyFS();
                }

                // A failed disk check is reported with the binary-guid error code, the same one
                // used for a marker mismatch.
                if (folderCheck)
                {

                    Trace.WriteLine("(FS) Verifing FS Schema >> Successful ", CATEGORY);
                    Trace.WriteLine(String.Format("(FS) Verifying Database [{0}] Schema >> ", schemaDetails.MetaEngine), CATEGORY);

                    //Load proper schema
                    DatabaseType tmpDbType = schemaDetails.DbType;
                    schemaDetails.DbType = schemaDetails.MetaEngine;
                    ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                    schemaDetails.DbType = tmpDbType;

                    // The database is verified first, since it supplies DbGuid and FirstMsgID for
                    // the marker checks below.
                    bRet = model.VerifySchema(connectionString, schemaConfiguration, ref schemaDetails, checkFS);
                    if (bRet)
                    {

                        FileStream strm = null;
                        FSSchemaBuilder fsBuilder = new FSSchemaBuilder();
                        FSConfiguration fsDataConn = fsBuilder.CreateConnection(connectionString);

                        if (fsDataConn.BinaryPath.TrimEnd(Path.DirectorySeparatorChar).EndsWith(BINDIR, StringComparison.InvariantCultureIgnoreCase))
                        {
                            filePath = Path.Combine(fsDataConn.BinaryPath, DBGUID);
                        }
                        else
                        {
                            filePath = Path.Combine(Path.Combine(fsDataConn.BinaryPath, BINDIR), DBGUID);
                        }

                        // A missing marker is accepted only when the database holds no messages
                        // (FirstMsgID is null); the marker is then created to bind this store to
                        // the database.
                        if (!File.Exists(filePath))
                        {
                            if (!schemaDetails.FirstMsgID.HasValue)
                            {
                                Trace.WriteLine("(FS) Database is empty. Creating Guid file >>", CATEGORY);

                                strm = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);

                                TextWriter wr = new StreamWriter(strm, Encoding.UTF8);

                                wr.WriteLine(schemaDetails.DbGuid);
                                wr.Close();
                                strm.Close();
                                Trace.WriteLine("(FS) Guid file created successfully", CATEGORY);
                            }
                            else
                            {
                                // A database that has messages but no marker fails verification,
                                // since its messages could belong to other storage.
                                bRet = false;
                                Trace.WriteLine(String.Format("Error: (FS) Binary Guid File not found "), CATEGORY);
                                throw new ManagementException(ManagementError.IncorrectBinaryGuid);
                            }
                        }
                        else
                        {
                            strm =  File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                            TextReader r = new StreamReader(strm, Encoding.UTF8);

                            // Only the first line is read; an empty marker file makes ReadLine
                            // return null, and the Equals call below then throws and is wrapped as
                            // a query failure.
                            String guid = r.ReadLine();
                            r.Close();
                            strm.Close();

                            // The identifier comparison ignores case, so a marker written in upper
                            // or lower case still matches.
                            if (!guid.Equals(schemaDetails.DbGuid, StringComparison.InvariantCultureIgnoreCase))
                            {
                                bRet = false;
                                Trace.WriteLine(String.Format("Error: (FS) Binary and metadata db guids do not match "), CATEGORY);
                                throw new ManagementException(ManagementError.IncorrectBinaryGuid);
                            }

                        }
                        // The builder's context is released only when the checks pass; a mismatch
                        // throws before this line.
                        fsBuilder.DisposeContext();
                    }

                    Trace.WriteLine(String.Format("(FS) Verifing Database [{0}] Schema >> [{1}] ", schemaDetails.MetaEngine, (bRet ? "Successful" : "Failed") ), CATEGORY);
                }
                else
                {
                    Trace.WriteLine("(FS) Verifing FS Schema >> [Failed] ", CATEGORY);
                    throw new ManagementException(ManagementError.IncorrectBinaryGuid);
                }
            }
            catch (ManagementException me)
            {
                // Rethrowing keeps management errors unwrapped, while the catch below wraps all
                // other exceptions as query failures.
                throw me;
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Verify Schema: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.QueryFailed, x);
            }

            return bRet;
        }

        /// <summary>
        /// Attempts to upgrade an old schema to a newer on.
        /// </summary>
        /// <param name="connectionString">The connection string of the database to be upgraded.</param>
        /// <param name="schemaConfiguration">The schema configuration (from schema.xml).</param>
        /// <param name="schemaDetails">The schema details containing information about the type of schema select and its version.</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        /// </returns>
        public bool UpgradeSchema(string connectionString, Schema schemaConfiguration, SchemaDetails schemaDetails)
        {
            bool bRet = false;

            //Load proper schema
            DatabaseType tmpDbType = schemaDetails.DbType;
            schemaDetails.DbType = schemaDetails.MetaEngine;
            ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
            schemaDetails.DbType = tmpDbType;

            bRet = model.UpgradeSchema(connectionString, schemaConfiguration, schemaDetails);

            return bRet;
        }

        /// <summary>
        /// Tests the permissions for the Archiving user.
        /// </summary>
        /// <param name="connectionString">The connection string of the database the user wants to test.</param>
        /// <param name="schemaDetails">[out] Schema details.</param>
        /// <exception cref="Store.Dal.DalException">Thrown when Database Abstraction Layer encounters an error. Usually occurs when the database is incorrectly configured.</exception>
        public void TestArchivingUser(string connectionString, SchemaDetails schemaDetails)
        {
            try
            {
                Trace.WriteLine("(FS) Testing FS Archiving User >> ", CATEGORY);
               

                // The file store is tested first, and a failure there stops the database user test
                // from running.
                FSSchemaTest fsTest = new FSSchemaTest(connectionString);
                fsTest.TestArchiving();

                Trace.WriteLine("(FS) Testing FS Archiving User >> Successful ", CATEGORY);
                Trace.WriteLine(String.Format("(FS) Testing Database [{0}] Archiving User >>", schemaDetails.MetaEngine), CATEGORY);


                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                model.TestArchivingUser(connectionString, schemaDetails);

                Trace.WriteLine(String.Format("(FS) Testing Database [{0}] Archiving User >> Successful ", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("(FS) Test failed: {0}", x.Message), CATEGORY);
                // Failures from either the file or the database test are reported as connection
                // failures.
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }
        }

        /// <summary>
        /// Tests the permissions for the Browsing user.
        /// </summary>
        /// <param name="connectionString">The connection string of the database the user wants to test.</param>
        /// <param name="schemaDetails">[out] Schema details.</param>
        /// <exception cref="Store.Dal.DalException">Thrown when Database Abstraction Layer encounters an error. Usually occurs when the database is incorrectly configured.</exception>
        public void TestBrowsingUser(string connectionString, SchemaDetails schemaDetails)
        {
            try
            {
                Trace.WriteLine("(FS) Testing FS Browsing User >> ", CATEGORY);

                // As with the archiving user, the file test runs before the database test and
                // stops it on failure.
                FSSchemaTest fsTest = new FSSchemaTest(connectionString);
                fsTest.TestBrowsing();

                Trace.WriteLine("(FS) Testing FS Browsing User >> Successful ", CATEGORY);           
                Trace.WriteLine(String.Format("(FS) Testing Database [{0}] Browsing User >>", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                model.TestBrowsingUser(connectionString, schemaDetails);

                Trace.WriteLine(String.Format("(FS) Testing Database [{0}] Browsing User >> Successful ", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("(FS) Test failed: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }
        }

        /// <summary>
        /// Creates the archiving user.
        /// </summary>
        /// <param name="connectionString">The connection string of the database on which the user is to be created.</param>
        /// <param name="login">The user login that will be assigned to the user.</param>
        /// <param name="password">The password that will be applied to the user account.</param>
        /// <param name="schemaDetails">Details about the schema.</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        /// </returns>
        public bool CreateArchivingUser(string connectionString, string login, string password, SchemaDetails schemaDetails)
        {
            bool bRet = false;
            try
            {
                Trace.WriteLine(String.Format("(FS) Creating Database [{0}] Archiving User >> ", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                // Users exist only in the metadata database, so creation is handed off to it
                // entirely.
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                bRet = model.CreateArchivingUser(connectionString, login, password, schemaDetails);

                Trace.WriteLine(String.Format("(FS) Creating Database [{0}] Archiving User >> Successful", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Creating Archivng User: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }
            return bRet;
        }

        /// <summary>
        /// Creates the browsing user.
        /// </summary>
        /// <param name="connectionString">The connection string of the database on which the user is to be created.</param>
        /// <param name="login">The user login that will be assigned to the user.</param>
        /// <param name="password">The password that will be applied to the user account.</param>
        /// <param name="schemaDetails">Details about the schema.</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        ///</returns>
        public bool CreateBrowsingUser(string connectionString, string login, string password, SchemaDetails schemaDetails)
        {
            bool bRet = false;
            try
            {
                Trace.WriteLine(String.Format("(FS) Creating Database [{0}] Browsing User >> ", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                bRet = model.CreateBrowsingUser(connectionString, login, password, schemaDetails);

                Trace.WriteLine(String.Format("(FS) Creating Database [{0}] Browsing User >> ", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Creating Browsing User: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }
            return bRet;
        }

        /// <summary>
        /// Gets the servers of the selected type, in which a Capture schema can be created.
        /// </summary>
        /// <param name="schemaDetails">The schema details.</param>
        /// <returns>A collection of server names which are used to create databases.</returns>
        public string[] GetServers(SchemaDetails schemaDetails)
        {
            string[] serverList = null;
            try
            {
                Trace.WriteLine(String.Format("(FS) Getting List of [{0}] Servers >> ", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                serverList = model.GetServers(schemaDetails);

                Trace.WriteLine(String.Format("(FS) Getting List of [{0}] Servers >> Successful", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Getting Servers: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }

            return serverList;
        }

        /// <summary>
        /// Gets the databases available on the selected server.
        /// </summary>
        /// <param name="connectionString">The connection string to be used to connect to the server.</param>
        /// <param name="schemaDetails">Details about the schema.</param>
        /// <returns>A collection of database names found on the selected server.</returns>
        public Store.Management.DatabaseDetails[] GetDatabases(string connectionString, SchemaDetails schemaDetails)
        {
            DatabaseDetails[] databaseList = null;
            try
            {
                Trace.WriteLine(String.Format("(FS) Getting List of [{0}] Databases >> ", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                databaseList = model.GetDatabases(connectionString, schemaDetails);

                Trace.WriteLine(String.Format("(FS) Getting List of [{0}] Databases >> Successful ", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Creating Database List: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }

            return databaseList;
        }

        /// <summary>
        /// Updates the tokens in the indexing database.
        /// </summary>
        /// <param name="connectionString">The connection string of the database the tokens need to be updated at.</param>
        /// <param name="schemaDetails">The schema details.</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        /// </returns>
        public bool UpdateTokens(string connectionString, SchemaDetails schemaDetails)
        {
            bool bRet = false;

            try
            {
                Trace.WriteLine(String.Format("(FS) Update Tokens for [{0}] Database >> ", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                bRet = model.UpdateTokens(connectionString, schemaDetails);

                Trace.WriteLine(String.Format("(FS) Update Tokens for [{0}] Database >> Successful", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Updating Tokens: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }

            return bRet;
        }

        /// <summary>
        /// Updates the folders in the indexing database.
        /// </summary>
        /// <param name="connectionString">The connection string of the database the folders need to be updated at.</param>
        /// <param name="schemaDetails">The schema details.</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        /// </returns>
        public bool UpdateFolders(string connectionString, SchemaDetails schemaDetails)
        {
            bool bRet = false;

            try
            {
                Trace.WriteLine(String.Format("(FS) Update Folders for [{0}] Database >> ", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                bRet = model.UpdateFolders(connectionString, schemaDetails);

                Trace.WriteLine(String.Format("(FS) Update Folders for [{0}] Database >> Successful", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Updating Folders: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }

            return bRet;
        }

        /// <summary>
        /// Checks the server role member.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="login">The login.</param>
        /// <param name="sysadmin">if set to <c>true</c> [sysadmin].</param>
        /// <param name="schemaDetails">The schema details.</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        /// </returns>
        public bool CheckServerRoleMember(string connectionString, string login, bool sysadmin, SchemaDetails schemaDetails)
        {
            bool bRet = false;
            
            try
            {
                // The trace text says "Update Tokens" although this method checks role membership.
                Trace.WriteLine(String.Format("(FS) Update Tokens for [{0}] Database >> ", schemaDetails.MetaEngine), CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                bRet = model.CheckServerRoleMember(connectionString, login, sysadmin, schemaDetails);

                Trace.WriteLine(String.Format("(FS) Update Tokens for [{0}] Database >> Successful", schemaDetails.MetaEngine), CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Updating Tokens: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }

            return bRet;
        }
      

        /// <summary>
        /// Gets the database statistics.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="schemaDetails">The schema details.</param>
        /// <returns>Database statistics</returns>
        public Statistics GetDbStats(string connectionString, SchemaDetails schemaDetails)
        {
            System.Xml.Serialization.XmlSerializer serializer = null;
            StringReader reader = null;

            Store.Management.Statistics stat = null;
            try
            {
                // The connection string is an XML document of Store.Dal.Config, so it is
                // deserialized here; the resulting object is not used afterwards, and the step
                // only makes malformed settings fail early.
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(Store.Dal.Config));
                reader = new StringReader(connectionString);
                
                Store.Dal.Config dalConfig = (Store.Dal.Config)serializer.Deserialize(reader);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                Trace.WriteLine("(FS) Getting Database Statistics >> ", CATEGORY);

                stat = model.GetDbStats(connectionString, schemaDetails);

                Trace.WriteLine("(FS) Getting Database Statistics >> Successful ", CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine("Error: (FS) Get Database Statistics", CATEGORY);
                // Any failure, including malformed connection XML, is reported as a settings load
                // failure.
                throw new ManagementException(ManagementError.SettingsLoadFailed, x);
            }
            finally
            {
                // The reader is closed in finally so it is released whether or not deserialization
                // succeeded.
                if(reader != null)
                    reader.Close();
            }

            return stat;
        }

        /// <summary>
        /// Gets the name of the server.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="schemaDetails">The schema details.</param>
        /// <returns>Server Name</returns>
        public string GetServerName(string connectionString, SchemaDetails schemaDetails)
        {
            string serverName = null;
            try
            {
                Trace.WriteLine("(FS) Get Server Name >> ", CATEGORY);

                //Load proper schema
                DatabaseType tmpDbType = schemaDetails.DbType;
                schemaDetails.DbType = schemaDetails.MetaEngine;
                ISchemaProvider model = this.mngFactory.LoadSchemaProvider(schemaDetails);
                schemaDetails.DbType = tmpDbType;

                serverName = model.GetServerName(connectionString, schemaDetails);

                Trace.WriteLine("(FS) Get Server Name >> Successful", CATEGORY);
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Error: (FS) Get Server Name: {0}", x.Message), CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, x);
            }
            return serverName;

        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the schema.
        /// </summary>
        /// <param name="connectionString">The connection string of the database the schema is to be made from.</param>
        /// <param name="schemaConfiguration">The schema configuration (from schema.xml).</param>
        /// <param name="schemaGuid">A guid read from the Binary Data Directory</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        /// </returns>
        public bool UpdateSchema(string connectionString, Schema schemaConfiguration, string schemaGuid)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Creates the database.
        /// </summary>
        /// <param name="connectionString">The connection string of the server on which the databse is to be created.</param>
        /// <param name="databaseName">Name of the database to be created.</param>
        /// <returns>
        /// <value>true</value>
        /// If the execution was successful; otherwise
        /// <value>false</value>
        /// </returns>
        public bool CreateDatabase(string connectionString, string databaseName)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Sums the sizes of ".bin" files below path, recursing into every subfolder whose name
        /// does not start with ".", which also skips the "." and ".." entries.
        /// </summary>
        private long GetSize(string path)
        {
            long totalSize = 0;

            
            FileEnumerator.WIN32_FIND_DATA entry;
            using (FileEnumerator fileEnumerator = new FileEnumerator(path, "*.*"))
            {
                while (true)
                {
                    entry = fileEnumerator.GetSystemEntry();
                      if (string.IsNullOrEmpty(entry.cFileName))
                        break;
                    if ((entry.dwFileAttributes & FileAttributes.Directory) == 0)
                    {
                        //Is a file
                        if( string.Compare(Path.GetExtension(entry.cFileName), ".bin") == 0)
                        {
                            // The 64-bit size is rebuilt from two 32-bit halves: high 1 and low 5
                            // give 4294967296 + 5 = 4294967301 bytes.
                            totalSize += entry.nFileSizeHigh * 4294967296 + entry.nFileSizeLow;
                        }
                    }
                    else
                    {
                        if (!entry.cFileName.StartsWith("."))
                        { 
                            //Is a folder
                            totalSize += GetSize( Path.Combine( path, entry.cFileName));
                        }
                    }

                    fileEnumerator.MoveNext();
                }
            }
            return totalSize;
        }
        #endregion
    }
}
