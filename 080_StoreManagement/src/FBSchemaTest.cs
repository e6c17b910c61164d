/*
 * Checks that a Firebird configuration string gives a usable connection. If no file exists at the
 * path the connection names, it creates the database first. FBSchemaBuilder is made once in the
 * constructor and turns the stored configuration into an FbConnection on each Test call. Every
 * failure is traced and rethrown as a ManagementException whose code tells the caller which stage
 * failed.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using FirebirdSql.Data.FirebirdClient;

namespace Store.Management
{
    public class FBSchemaTest : ISchemaTest
	{
        #region Private Members
        private const string CATEGORY = "ManagementProviders";
        private string configuration;
        private FBSchemaBuilder fbBuilder;
        #endregion

        #region Constructor
        public FBSchemaTest(string configuration) 
		{
            this.fbBuilder = new FBSchemaBuilder();
            this.configuration = configuration;
		}
        #endregion

        #region ISchemaTest
        public void Test()
        {
            FbConnection conn = null;
            // Exceptions are matched in order below. FbException keeps only a text message.
            // DataException becomes ConnectionFailed. Any other exception, such as a failure
            // inside the builder or the file check, becomes PathNotFound.
            try
            {
                Trace.WriteLine("(FB) Test connection", CATEGORY);
                using (conn = this.fbBuilder.CreateConnection(configuration))
                {
                    // conn.Database is checked as a local file path. CreateDatabase reuses the
                    // same connection string, so the Open below then finds the new file.
                    if (File.Exists(conn.Database) == false)
                    {
                        Trace.WriteLine(string.Format("(FB) Database {0} was not found. Creating Database >> ", conn.Database), CATEGORY);
                        FbConnection.CreateDatabase(conn.ConnectionString);
                        Trace.WriteLine(string.Format("(FB) Database {0} Created Successfully", conn.Database), CATEGORY);
                    }
                    // The using block disposes the connection right after Open succeeds, so a
                    // passing test leaves no connection open.
                    conn.Open();
                }
                Trace.WriteLine("(FB) Connection opened ok", CATEGORY);
            }
            catch (FbException fbe)
            {
                Trace.WriteLine("(FB) Test failed: " + fbe.Message, CATEGORY);
                throw new BradaTro.Exceptions.ManagementException("Test failed. Error: Data Access Layer: Connection Failed", fbe);
            }

            catch(DataException de)
            {
                Trace.WriteLine("(FB) Test failed: " + de.Message, CATEGORY);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.ConnectionFailed, de);
            }

            catch (Exception e)
            {
                Trace.WriteLine("(FB) Test failed: " + e.Message, CATEGORY);
                throw new BradaTro.Exceptions.ManagementException(BradaTro.Exceptions.ManagementError.PathNotFound, e);
            }
        }

        public void TestArchiving()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void TestBrowsing()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

    }
}
