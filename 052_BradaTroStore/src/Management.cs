/*
 * Exposes store administration to remote callers as one long-lived remoting object. Schema, user
 * and database operations are passed straight to a ManagementHelper, while file system tasks on
 * the server are handled here. Init must run first with the configuration directory, because it
 * builds the helper that every schema and database method uses; UnInit only writes a trace. Every
 * public operation first checks the caller's role. File system failures are traced under the
 * Management category and rethrown as ManagementException, and the binary-path check can run under
 * impersonated credentials so the directory is created as that user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.Remoting;

using BradaTro.Ada.Security;
using BradaTro.Exceptions;

using Store.Management;
using ML.Remoting;

namespace BradaTro.Store
{
    /// <summary>
    /// Derives from MarshalByRefObject, so remote clients call it through a proxy and all work runs
    /// in the server process, including file system access and impersonation.
    /// </summary>
    public class Management : MarshalByRefObject, IRemotingComponent
    {
        /// <summary>
        /// Subfolder name that Verify appends to a binary path unless the path already ends with
        /// it, compared without regard to case.
        /// </summary>
        const string BINDIR = "Binary";
        const string DBGUID = "dbGuid.txt";
        const string CATEGORY = "Management";
        /// <summary>
        /// Application id given to ManagementHelper together with the configuration directory when
        /// Init builds it.
        /// </summary>
        const string APPID = "LANDETRO.MAR";

        /// <summary>
        /// Holds the first Management ever constructed in this app domain, which CreateInstance
        /// hands out from then on.
        /// </summary>
        static Management INSTANCE = null;

        /// <summary>
        /// Stays null until Init runs, and every delegating method dereferences it, so calling any
        /// of them before Init throws a NullReferenceException.
        /// </summary>
        ManagementHelper managementHelper = null;
        string configDir = null;

        /// <summary>
        /// Returning null gives the remoting object an infinite lease, so the server does not drop
        /// it after the default lease time while clients still hold proxies; the LinkDemand limits
        /// overriding callers to infrastructure code.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Replaces any earlier helper on each call, so calling Init again re-reads a different
        /// configuration directory; it always reports true, and any failure inside the helper
        /// constructor surfaces as an exception instead.
        /// </summary>
        public bool Init(string ConfigDir)
        {
            Trace.WriteLine("Initializing from " + ConfigDir, CATEGORY);
            this.managementHelper = new ManagementHelper(ConfigDir, APPID);
            this.configDir = ConfigDir;
            return true;
        }


        /// <summary>
        /// Only traces; the helper and configuration directory are left as they are.
        /// </summary>
        public void UnInit()
        {
            Trace.WriteLine("UnInit", CATEGORY);
        }
        
        /// <summary>
        /// Every call still creates a new object, but only the first one is recorded in INSTANCE,
        /// so later instances made with new are separate from the one CreateInstance returns.
        /// </summary>
        public Management()
        {
            if(INSTANCE == null)
            {
                INSTANCE = this;
            }
        }
        
        /// <summary>
        /// Returns the recorded first instance if one exists, and otherwise constructs one, which
        /// becomes the recorded instance through the constructor.
        /// </summary>
        public static Management CreateInstance()
        {
            return INSTANCE != null ? INSTANCE : new Management();
        }

        /// <summary>
        /// The two PrincipalPermission demands of the same action are combined as a union: the
        /// current thread principal must be in the System role or the Administrator role, or a
        /// SecurityException is thrown before the body runs. The same pair guards most methods
        /// below.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool CheckConnection(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.CheckConnection(connectionString, schemaDetails);
        }

        /// <summary>
        /// Reads the schema details of the store (which configured schema it holds, its version)
        /// and then classifies them (current, read-only, upgradable, new, ...).
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool GetSchemaType(string connectionString, ref SchemaDetails schemaDetails)
        {
            // Must come before the classification step, because it fills schemaDetails with the
            // stored schema and version that GetSchemaType then reads through the same ref.
            managementHelper.GetSchemaDetails(connectionString, ref schemaDetails);
            return managementHelper.GetSchemaType(connectionString, ref schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool CheckVersion(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.CheckVersion(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool CreateSchema(string connectionString, ref SchemaDetails schemaDetails)
        {
            return managementHelper.CreateSchema(connectionString, ref schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool VerifySchema(string connectionString, ref SchemaDetails schemaDetails, bool checkFS)
        {
            return managementHelper.VerifySchema(connectionString, ref schemaDetails, checkFS);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool UpdateSchema(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.UpdateSchema(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool UpgradeSchema(string connectionString, SchemaDetails schemaDetails)
        {
            bool res = true;
            res = managementHelper.UpgradeSchema(connectionString, schemaDetails);
            return res;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool DeleteSchema(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.DeleteSchema(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool UpdateTokens(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.UpdateTokens(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool UpdateFolders(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.UpdateFolders(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool CreateArchivingUser(string connectionString, SchemaDetails schemaDetails,
            string login, string password)
        {
            return managementHelper.CreateArchivingUser(connectionString, schemaDetails, login, password);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool CreateBrowsingUser(string connectionString, SchemaDetails schemaDetails,
            string login, string password)
        {
            return managementHelper.CreateBrowsingUser(connectionString, schemaDetails, login, password);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool TestArchivingUser(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.TestArchivingUser(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool TestBrowsingUser(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.TestBrowsingUser(connectionString, schemaDetails);
        }


        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public DatabaseDetails[] GetDatabases(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.GetDatabases(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public Statistics GetDbStats(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.GetDbStats(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public string[] GetServers(SchemaDetails schemaDetails)
        {
           return managementHelper.GetServers(schemaDetails);
        }

        /// <summary>
        /// This group accepts the User role instead of System, so ordinary users can check roles,
        /// create databases and read the server name.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "User")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool CheckServerRoleMemeber(string connectionString, string login, SchemaDetails schemaDetails, bool sysadmin)
        {
            // The helper takes sysadmin before schemaDetails, which is the reverse of this
            // method's parameter order.
            return managementHelper.CheckServerRoleMember(connectionString, login, sysadmin, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "User")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool CreateDatabase(string connectionString, string databaseName, SchemaDetails schemaDetails)
        {
            return managementHelper.CreateDatabase(connectionString, databaseName, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "User")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public string GetServerName(string connectionString, SchemaDetails schemaDetails)
        {
            return managementHelper.GetServerName(connectionString, schemaDetails);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public string[] GetDrives()
        {
            // Collects root names as the platform reports them, for example "C:\" on Windows,
            // including drives that are not ready.
            List<string> drives = new List<string>();
            try
            {
                Trace.WriteLine("Getting list of drives >> ", CATEGORY);
                DriveInfo[] diArray = DriveInfo.GetDrives();
                foreach (DriveInfo driveInfo in diArray)
                {
                    drives.Add(driveInfo.Name);
                }
                Trace.WriteLine("Getting list of drives >> Successful ", CATEGORY);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Getting list of drives: {0}", ex.Message), CATEGORY);
                // Any failure, whatever its type, is reported to the client as
                // ManagementError.Unknown, with the original exception kept as the inner
                // exception.
                throw new ManagementException(ManagementError.Unknown, ex);
            }
            return drives.ToArray();
        }
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public Dictionary<string, string[]> GetFolders(string path, bool getFiles)
        {
            // Lists only the immediate children of path, without recursion, and returns bare names
            // rather than full paths.
            List<string> folders = new List<string>();
            List<string> files = new List<string>();
            Dictionary<string, string[]> foldersAndfiles = new Dictionary<string, string[]>();
            try
            {
                Trace.WriteLine("Getting list of Folders >> ", CATEGORY);
                DirectoryInfo di = new DirectoryInfo(path);
                DirectoryInfo[] diArray = di.GetDirectories("*");
                foreach (DirectoryInfo driveInfo in diArray)
                {
                    folders.Add(driveInfo.Name);
                }
                // The "Folders" key is always present on success. For a path holding folders a and
                // b and the file x.txt, with getFiles false, the result is {"Folders": ["a",
                // "b"]}; with getFiles true it also holds "Files": ["x.txt"].
                foldersAndfiles.Add("Folders", folders.ToArray());
                if (getFiles)
                {
                    FileInfo[] fiArray = di.GetFiles("*");
                    foreach (FileInfo fi in fiArray)
                    {
                        files.Add(fi.Name);
                    }
                    foldersAndfiles.Add("Files", files.ToArray());
                }
                Trace.WriteLine("Getting list of Folders >> Successful ", CATEGORY);
            }
            catch (Exception ex)
            {
                // A missing or unreadable path lands here and is reported as
                // ManagementError.Unknown, so callers cannot tell it apart from other failures by
                // the error code alone.
                Trace.WriteLine(string.Format("Error: Getting list of Folders: {0}", ex.Message), CATEGORY);
                throw new ManagementException(ManagementError.Unknown, ex);
            }
            return foldersAndfiles;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public string GetAbsolutePath(string path)
        {
            // Relative paths resolve against the server process's current directory, not the
            // client's; the directory does not have to exist.
            DirectoryInfo di = new DirectoryInfo(path);
            return di.FullName;
        }
        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public string GetRootFolder()
        {
            // Reads the ProductPath application setting from the server's configuration and
            // expands it to a full path; if the setting is absent, Path.GetFullPath receives null
            // and throws.
            return Path.GetFullPath(ConfigurationManager.AppSettings["ProductPath"]);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool VerifyBinPath(string path, string login, string password, bool verifyCredentials, string dbGuid)
        {
            // The result is true or an exception is thrown, because Verify itself either returns
            // true or throws.
            bool valid = false;
            WindowsImpersonationContext wiCtx = null;
            try
            {
                Trace.WriteLine(string.Format("Verifing Path [{0}] >> ", path), CATEGORY);
                if (verifyCredentials)
                {
                    // Creates an identity from the given login and password and impersonates it,
                    // so the existence check and any directory creation in Verify run with that
                    // user's rights.
                    try
                    {
                        AdaFormsIdentity adaIdent = new AdaFormsIdentity(login, password);
                        wiCtx = adaIdent.ImpersonateUser();
                        valid = Verify(path, dbGuid);
                    }
                    finally
                    {
                        // Reverting in finally ensures the thread returns to the service identity
                        // even when Verify throws, and before the outer handlers below run.
                        if (wiCtx != null)
                        {
                            //Stop impersonation
                            wiCtx.Undo();                           
                            wiCtx.Dispose();
                        }
                    }
                }
                else
                {
                    valid = Verify(path, dbGuid);
                }
            }
            catch(ManagementException mex)
            {
                // Verify turns every failure into a ManagementException, so errors from the path
                // check arrive here and are rewrapped with the same message.
                throw new ManagementException(mex.Message, mex);

            }
            catch (UnauthorizedAccessException uaex)
            {
                Trace.WriteLine(string.Format("Error: Verify path: {0}", uaex.Message), CATEGORY);
                throw new ManagementException(ManagementError.AccessDenied, uaex);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Verify path: {0}", ex.Message), CATEGORY);
                throw new ManagementException(ManagementError.AccessDenied, ex);
            }
            return valid;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "System")]
        [PrincipalPermission(SecurityAction.Demand, Role = "Administrator")]
        public bool VerifyMetaPath(string path)
        {
            bool valid = false;
            try
            {
                // Treats path as a file path and only ensures its parent directory exists; for
                // example "D:\Store\meta\data.xml" makes sure "D:\Store\meta" is there, creating
                // missing parents too.
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Trace.WriteLine(string.Format("Path {0} was not found. Creating Directory >> ",
                        Path.GetDirectoryName(path)), CATEGORY);
                    DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(path));
                    di.Create();
                    Trace.WriteLine(string.Format("Directory {0} Created Successfully",
                         Path.GetDirectoryName(path)), CATEGORY);
                }
                // Reached whether the directory existed already or was just created, so the method
                // never returns false and reports problems only by throwing InvalidPathSpecified.
                valid = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Verify Meta path: {0}", ex.Message), CATEGORY);
                throw new ManagementException(ManagementError.InvalidPathSpecified, ex);
            }
            return valid;
        }

        /// <summary>
        /// Ensures the Binary directory under path exists, creating it if needed, and returns true
        /// or throws a ManagementException; the dbGuid argument is not read here.
        /// </summary>
        private bool Verify(string path, string dbGuid)
        {
            bool valid = false;
            try
            {
                // Trailing separators are trimmed before the suffix check. "D:\Store\" becomes
                // "D:\Store", which does not end in Binary, so the path becomes "D:\Store\Binary";
                // "D:\Store\binary\" is kept as given. Any name ending in those letters, such as
                // "D:\MyBinary", also counts as already ending in Binary.
                if (!path.TrimEnd(Path.DirectorySeparatorChar).EndsWith(BINDIR, StringComparison.InvariantCultureIgnoreCase))
                {
                    path = Path.Combine(path, BINDIR);
                }
                // Creating the directory also creates any missing parent directories, so a
                // nonexistent base path is built in full rather than rejected.
                if (false == Directory.Exists(path))
                {
                    Trace.WriteLine(string.Format("Binary path {0} Not found. Creating binary directory >>", path), CATEGORY);
                    DirectoryInfo di = new DirectoryInfo(path);
                    di.Create();
                    Trace.WriteLine(string.Format("Creating Binary Directory {0} >> Successful", path), CATEGORY);
                }
                valid = true;
            }
            catch (ManagementException mex)
            {
                throw mex;
            }
            catch (UnauthorizedAccessException uaex)
            {
                Trace.WriteLine(string.Format("Error: Verify path: {0}", uaex.Message), CATEGORY);
                throw new ManagementException(ManagementError.AccessDenied, uaex);
            }
            catch (Exception ex)
            {
                // Every other failure, such as an invalid path format, a null path or an I/O
                // error, is reported as InvalidPathSpecified.
                Trace.WriteLine(string.Format("Error: Verify path: {0}", ex.Message), CATEGORY);
                throw new ManagementException(ManagementError.InvalidPathSpecified, ex);
            }
            return valid;
        }
    }
}
