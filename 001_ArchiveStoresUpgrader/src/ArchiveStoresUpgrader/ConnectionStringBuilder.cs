/*
 * Turns a database's stored configuration and a login into an XML connection configuration, and
 * finds a login that actually connects. GetConnectionString is the entry point. It first tries
 * logins cached from earlier calls, then asks the user through the main form up to three times; a
 * database that needs no login gets a fixed built-in login instead. Each attempt goes through
 * Connect, which optionally impersonates a domain account, builds the XML with
 * CreateConnectionString, checks it with the store management object and reads the schema type
 * back into the database details. The cache of working logins is shared by all calls on one
 * instance and guarded by a lock.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security;
using System.Security.Principal;
using Store.Dal;
using Store.Management;
using BradaTro.CS;
using BradaTro.Ada.Security;

namespace ArchiveStoresUpgrader
{
    /// <summary>
    /// Builds a connection string for a database.
    /// </summary>
    internal class ConnectionStringBuilder
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ConnectionStringBuilder(MainForm form)
        {
            // Kept so prompts and messages can be marshalled onto the form's thread with Invoke.
            mainForm = form;
            // Starts empty; GetConnectionString appends every prompted login that connected.
            credentialsList = new List<Credentials>();
            // The single management object that every Connect call uses to check connections and
            // read schema types.
            storeManagement = BradaTro.Store.Management.CreateInstance();
        }

        /// <summary>
        /// Attempt a connection to the SQL Server with the specified credentials.
        /// </summary>
        private bool Connect(DBDetails databaseDetails, Credentials databaseCredentials,
            out string connectionString, Credentials domainCredentials)
        {
            // Connect returns true only when CheckConnection accepted the built string, and only
            // then is that string handed out through the out parameter; otherwise the out value
            // stays empty.
            WindowsImpersonationContext impersonationCtx = null;
            bool connected = false;
            connectionString = string.Empty;
            try
            {
                // When domain credentials are given, the build, the check and the schema read all
                // run while impersonating that Windows account.
                if (domainCredentials != null)
                {
                    AdaFormsIdentity identity = new AdaFormsIdentity(domainCredentials.User, domainCredentials.Password);
                    impersonationCtx = identity.ImpersonateUser();
                }

                // 1. Build temporary configuration for this connection
                string connString = CreateConnectionString(ref databaseDetails, databaseCredentials);

                // 2. Try connection
                connected = storeManagement.CheckConnection(connString, databaseDetails.DatabaseSchemaDetails);
                if (connected)
                {
                    connectionString = connString;
                }

                // 3. Retrieve schema information
                SchemaDetails schemaDetails = databaseDetails.DatabaseSchemaDetails;
                // Runs whether or not the check succeeded; the schema details are copied to a
                // local and written back because GetSchemaType takes them by ref.
                storeManagement.GetSchemaType(connString, ref schemaDetails);
                databaseDetails.DatabaseSchemaDetails = schemaDetails;
            }
            catch (Exception exception)
            {
                // Exceptions are only traced and connected keeps the value it had, so an exception
                // in the schema read after a successful check still returns true with the string
                // set.
                Trace.WriteLine(string.Format("Error - Connect: {0}", exception.Message), "Example MailArchiver Bulk Schema Upgrader");
            }
            finally
            {
                // Undone in finally so the thread returns to its own identity even when building
                // or checking throws.
                if (impersonationCtx != null)
                {
                    impersonationCtx.Undo();
                    impersonationCtx.Dispose();
                    impersonationCtx = null;
                }
            }
            return connected;
        }

        /// <summary>
        /// Create a connection string from given information.
        /// </summary>
        private string CreateConnectionString(ref DBDetails databaseDetails, Credentials databaseCredentials)
        {
            // Stays empty for every unsupported database type, metadata engine or file-system
            // authentication, and also when parsing throws; each of those cases is only traced.
            string connectionString = string.Empty;
            try
            {
                switch (databaseDetails.DatabaseType)
                {
                    case BradaTro.CS.DatabaseType.MsSql:
                        SqlConfiguration sqlConfig;
                        ConfigParser.ParseMsSqlConfiguration(databaseDetails.ConfigurationNode, out sqlConfig);
                        // SecurityElement.Escape keeps configuration values and credentials from
                        // breaking the XML; a password such as a<b is written as a&lt;b.
                        connectionString = string.Format("<Config xmlns=\"http://www.landetro.com/bradatro\">" +
                            "<SqlDatabase >" +
                            "<Server>{0}</Server>" +
                            "<DB>{1}</DB>" +
                            "<Login>{2}</Login>" +
                            "<Password>{3}</Password>" +
                            "<AuthenticationType>SqlServer</AuthenticationType>" +
                            "</SqlDatabase>" +
                            "</Config>", SecurityElement.Escape(sqlConfig.Server), SecurityElement.Escape(sqlConfig.Database), SecurityElement.Escape(databaseCredentials.User), SecurityElement.Escape(databaseCredentials.Password));
                        break;
                    // Access, FireBird, MySql and None each leave the result empty after a
                    // warning.
                    case BradaTro.CS.DatabaseType.Access:
                        // Operation not supported.
                        Trace.WriteLine("Warning - CreateConnectionString: DatabaseType Access not supported!", "Example MailArchiver Bulk Schema Upgrader");
                        break;
                    case BradaTro.CS.DatabaseType.FireBird:
                        // Operation not supported.
                        Trace.WriteLine("Warning - CreateConnectionString: DatabaseType FireBird not supported!", "Example MailArchiver Bulk Schema Upgrader");
                        break;
                    case BradaTro.CS.DatabaseType.MySql:
                        // Operation not supported.
                        Trace.WriteLine("Warning - CreateConnectionString: DatabaseType MySql not supported!", "Example MailArchiver Bulk Schema Upgrader");
                        break;
                    case BradaTro.CS.DatabaseType.None:
                        // Operation not supported.
                        Trace.WriteLine("Warning - CreateConnectionString: DatabaseType None not supported!", "Example MailArchiver Bulk Schema Upgrader");
                        break;
                    // File-system stores have two parts, both parsed from the same configuration
                    // node: a FileSystem element with the binary path and an SqlDatabase element
                    // for the metadata database.
                    case BradaTro.CS.DatabaseType.FS:
                        FSConfiguration fsConfig = ConfigParser.ParseFSConfiguration(databaseDetails.ConfigurationNode);
                        // The metadata engine decides what the SqlDatabase part addresses: a
                        // server and database for MsSql, a file for FireBird.
                        switch (databaseDetails.MetaDBEngine)
                        {
                            case MetaDbEngine.MsSql:
                                ConfigParser.ParseMsSqlConfiguration(databaseDetails.ConfigurationNode, out sqlConfig);
                                // The file-system authentication changes only the FileSystem part;
                                // the SqlDatabase part is identical in both cases and uses the
                                // given database credentials with SqlServer authentication.
                                switch(fsConfig.AuthenticationType)
                                {
                                    case FSAuthentication.WindowsProcess:
                                        // WindowsProcess writes no file-system login or password.
                                        connectionString = string.Format("<Config xmlns=\"http://www.landetro.com/bradatro\">"+
                                            "<FileSystem>"+
                                            "<BinPath>{0}</BinPath>" +
                                            "<Authentication>WindowsProcess</Authentication>", SecurityElement.Escape(fsConfig.BinaryPath));
                                        // The XML is assembled in three appends; this second piece
                                        // starts by closing the FileSystem element.
                                        connectionString += string.Format("</FileSystem>" +
                                            "<SqlDatabase xmlns=\"http://www.landetro.com/bradatro\">" +
                                            "<Server>{0}</Server>" +
                                            "<DB>{1}</DB>" +
                                            "<Login>{2}</Login>" +
                                            "<Password>{3}</Password>" +
                                            "<AuthenticationType>SqlServer</AuthenticationType>", SecurityElement.Escape(sqlConfig.Server), SecurityElement.Escape(sqlConfig.Database), SecurityElement.Escape(databaseCredentials.User), SecurityElement.Escape(databaseCredentials.Password));
                                        connectionString += "</SqlDatabase>" +
                                            "</Config>";
                                        break;
                                    case FSAuthentication.WindowsCredentials:
                                        // WindowsCredentials adds a file-system login and password
                                        // taken from the stored configuration, not from the
                                        // credentials passed in.
                                        connectionString = string.Format("<Config xmlns=\"http://www.landetro.com/bradatro\">" +
                                            "<FileSystem>" +
                                            "<BinPath>{0}</BinPath>" +
                                            "<Authentication>WindowsCredentials</Authentication>" +
                                            "<Login>{1}</Login>" +
                                            "<Password>{2}</Password>", SecurityElement.Escape(fsConfig.BinaryPath),SecurityElement.Escape(fsConfig.Login),SecurityElement.Escape(fsConfig.Password));
                                        connectionString += string.Format("</FileSystem>" +
                                            "<SqlDatabase xmlns=\"http://www.landetro.com/bradatro\">" +
                                            "<Server>{0}</Server>" +
                                            "<DB>{1}</DB>" +
                                            "<Login>{2}</Login>" +
                                            "<Password>{3}</Password>" +
                                            "<AuthenticationType>SqlServer</AuthenticationType>", SecurityElement.Escape(sqlConfig.Server), SecurityElement.Escape(sqlConfig.Database), SecurityElement.Escape(databaseCredentials.User), SecurityElement.Escape(databaseCredentials.Password));
                                        connectionString += "</SqlDatabase>" +
                                            "</Config>";
                                        break;
                                    default:
                                        Trace.WriteLine("Warning - CreateConnectionString: AuthenticationType not supported!", "Example MailArchiver Bulk Schema Upgrader");
                                        break;
                                }
                                break;
                            case MetaDbEngine.FireBird:
                                SqlConfiguration fbConfig;
                                ConfigParser.ParseFBConfiguration(databaseDetails.ConfigurationNode, out fbConfig);
                                // Firebird metadata is addressed by file; the embedded engine
                                // still takes a login, the fixed one GetConnectionString gives.
                                connectionString = string.Format("<Config xmlns=\"http://www.landetro.com/bradatro\">" +
                                    "<FileSystem>" +
                                    "<BinPath>{0}</BinPath>" +
                                    "<Authentication>WindowsProcess</Authentication>", SecurityElement.Escape(fsConfig.BinaryPath));
                                connectionString += string.Format("</FileSystem>" +
                                    "<SqlDatabase xmlns=\"http://www.landetro.com/bradatro\">" +
                                    "<File>{0}</File>"+
                                    "<Login>{1}</Login>" +
                                    "<Password>{2}</Password>" +
                                    "</SqlDatabase>" +
                                    "</Config>", SecurityElement.Escape(fbConfig.File), SecurityElement.Escape(databaseCredentials.User), SecurityElement.Escape(databaseCredentials.Password));
                                break;
                            default:
                                Trace.WriteLine("Warning - CreateConnectionString: MetaDBEngine not supported!", "Example MailArchiver Bulk Schema Upgrader");
                                break;
                        }
                        
                        break;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(string.Format("Error - CreateConnectionString: {0}", exception.Message), "Example MailArchiver Bulk Schema Upgrader");
            }
            return connectionString;
        }

        /// <summary>
        /// Get a connection string.
        /// </summary>
        public string GetConnectionString(DBDetails dbDetails, Credentials domainCredentials)
        {
            // The result is empty when no login connects, when the user cancels, or after three
            // failed prompts; otherwise it is the string built by the successful Connect.
            string connectionString = string.Empty;
            Credentials userCredentials = null;
            Credentials credentials;
            // First try previously used credentials.
            if (dbDetails.DBCredentialsRequired())
            {
                // The lock makes concurrent callers take turns for the whole lookup and prompt
                // loop, so only one prompt is shown at a time and the shared login list is never
                // read and appended at once.
                lock (objectLock)
                {
                    // Cached logins are tried in the order they were added, and the first that
                    // connects wins, so a login that fits several databases is asked for only
                    // once.
                    for (int i = 0; i < credentialsList.Count; i++)
                    {
                        credentials = credentialsList[i];
                        if (Connect(dbDetails, credentials, out connectionString, domainCredentials))
                        {
                            userCredentials = credentials;
                            break;
                        }
                    }
                    // If they didn't work prompt for new ones.
                    if (userCredentials == null)
                    {
                        // At most three prompts, and a null result from the dialog still uses one
                        // of them. Example: wrong, wrong, right connects on the third prompt;
                        // three wrong answers end with an empty result.
                        for (int promptCount = 0; promptCount < 3; promptCount++)
                        {
                            // The dialog, the cancel check and the error message all go through
                            // Control.Invoke, so they execute on the thread that owns the main
                            // form whichever thread calls this method.
                            CredentialsShowerDelegate credentialsShower = delegate
                            {
                                return mainForm.AskForCredentials(dbDetails.DatabaseName);
                            };
                            userCredentials = (Credentials)mainForm.Invoke(credentialsShower);
                            DialogCancelledDelegate cancelChecker = delegate
                            {
                                return mainForm.WasDialogCancelled();
                            };
                            // Cancel is checked separately after the dialog returns; a cancel ends
                            // prompting at once and yields an empty result.
                            bool dialogCancelled = (bool)mainForm.Invoke(cancelChecker);
                            if (dialogCancelled)
                            {
                                userCredentials = null;
                                break;
                            }
                            if (userCredentials != null)
                            {
                                if (Connect(dbDetails, userCredentials, out connectionString, domainCredentials))
                                {
                                    // Only logins that connected are cached, so later databases
                                    // try them first.
                                    credentialsList.Add(userCredentials);
                                    break;
                                }
                                else
                                {
                                    // After a failed login the user is told, and the loop prompts
                                    // again while tries remain.
                                    MessageShowerDelegate messageShower = delegate
                                    {
                                        mainForm.DisplayIncorrectCredentialsMessage();
                                        return;
                                    };
                                    mainForm.Invoke(messageShower);
                                    userCredentials = null;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Databases that need no login get one attempt with a fixed built-in login and no
                // prompt.
                userCredentials = new Credentials("SYSDBA", "masterkey");
                if (!Connect(dbDetails, userCredentials, out connectionString, domainCredentials))
                {
                    userCredentials = null;
                }
            }
            if (userCredentials == null)
            {
                return string.Empty;
            }
            return connectionString;
        }

        /// <summary>
        /// Control.Invoke takes a Delegate and returns object, so each anonymous method needs a
        /// named delegate type and its result is cast back.
        /// </summary>
        private delegate Credentials CredentialsShowerDelegate();

        private delegate bool DialogCancelledDelegate();

        private delegate void MessageShowerDelegate();

        /// <summary>
        /// Working logins shared by all GetConnectionString calls on this instance; read and
        /// appended only under objectLock.
        /// </summary>
        private List<Credentials> credentialsList;
        private BradaTro.Store.Management storeManagement;
        private MainForm mainForm;
        /// <summary>
        /// Guards credentialsList and makes concurrent callers wait for each other's prompts.
        /// </summary>
        private object objectLock = new object();
    }
}
