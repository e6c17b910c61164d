using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using BradaTro.Exceptions;

namespace Store.Management
{
    /// <summary>
    /// MS SQL connection test: opens the configured connection and, for the archiving and browsing
    /// users, checks that the login holds the database permission that user needs.
    /// </summary>
    public class MsSqlSchemaTest : ISchemaTest
    {
        private const string CATEGORY = "ManagementProviders";
        private string configuration;
        private MsSqlSchemaBuilder sqlBuilder;

        public MsSqlSchemaTest(string configuration)
        {
            this.sqlBuilder = new MsSqlSchemaBuilder();
            this.configuration = configuration;
        }

        public void Test()
        {
            Trace.WriteLine("(MSSql) Test connection", CATEGORY);
            CheckPermission(null);
            Trace.WriteLine("(MSSql) Connection opened ok", CATEGORY);
        }

        /// <summary>
        /// The archiving user runs the archive procedures, so it needs EXECUTE on the database.
        /// </summary>
        public void TestArchiving()
        {
            Trace.WriteLine("(MSSql) Test archiving user", CATEGORY);
            CheckPermission("EXECUTE");
        }

        /// <summary>
        /// The browsing user reads the archive, so it needs SELECT on the database.
        /// </summary>
        public void TestBrowsing()
        {
            Trace.WriteLine("(MSSql) Test browsing user", CATEGORY);
            CheckPermission("SELECT");
        }

        private void CheckPermission(string permission)
        {
            try
            {
                using (SqlConnection conn = this.sqlBuilder.CreateConnection(configuration, true))
                {
                    conn.Open();
                    if (permission != null)
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = "SELECT HAS_PERMS_BY_NAME(NULL, 'DATABASE', @PERMISSION)";
                            cmd.Parameters.AddWithValue("@PERMISSION", permission);
                            if (Convert.ToInt32(cmd.ExecuteScalar()) != 1)
                            {
                                throw new ManagementException(ManagementError.AccessDenied,
                                    new UnauthorizedAccessException(string.Format("The login lacks {0} permission on the database.", permission)));
                            }
                        }
                    }
                }
            }
            catch (ManagementException)
            {
                throw;
            }
            catch (Exception e)
            {
                Trace.WriteLine("(MSSql) Test failed: " + e.Message, CATEGORY);
                throw new ManagementException(ManagementError.ConnectionFailed, e);
            }
            finally
            {
                this.sqlBuilder.DisposeContext();
            }
        }
    }
}
