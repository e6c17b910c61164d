using System;
using System.IO;
using System.Diagnostics;
using BradaTro.Exceptions;
using Store.Dal;

namespace Store.Management
{
    /// <summary>
    /// File-system store test: the binaries folder of the configuration must exist; the archiving
    /// user must be able to write and delete a file there, the browsing user to list it.
    /// </summary>
    public class FSSchemaTest : ISchemaTest
    {
        private const string CATEGORY = "ManagementProviders";
        private const string PROBE = "bradatro.probe";
        private string configuration;
        private FSSchemaBuilder fsBuilder;

        public FSSchemaTest(string configuration)
        {
            this.fsBuilder = new FSSchemaBuilder();
            this.configuration = configuration;
        }

        public void Test()
        {
            Trace.WriteLine("(FS) Test binary path", CATEGORY);
            Run(delegate(string path) { });
        }

        public void TestArchiving()
        {
            Trace.WriteLine("(FS) Test archiving user", CATEGORY);
            Run(delegate(string path)
            {
                string probe = Path.Combine(path, PROBE);
                File.WriteAllText(probe, DateTime.UtcNow.ToString("o"));
                File.Delete(probe);
            });
        }

        public void TestBrowsing()
        {
            Trace.WriteLine("(FS) Test browsing user", CATEGORY);
            Run(delegate(string path) { Directory.GetFileSystemEntries(path); });
        }

        private void Run(Action<string> check)
        {
            try
            {
                FSConfiguration config = this.fsBuilder.CreateConnection(configuration);
                if (string.IsNullOrEmpty(config.BinaryPath) || !Directory.Exists(config.BinaryPath))
                {
                    throw new ManagementException(ManagementError.PathNotFound,
                        new DirectoryNotFoundException(string.Format("Binary path [{0}] was not found.", config.BinaryPath)));
                }
                check(config.BinaryPath);
            }
            catch (ManagementException)
            {
                throw;
            }
            catch (UnauthorizedAccessException uae)
            {
                Trace.WriteLine("(FS) Test failed: " + uae.Message, CATEGORY);
                throw new ManagementException(ManagementError.AccessDenied, uae);
            }
            catch (Exception e)
            {
                Trace.WriteLine("(FS) Test failed: " + e.Message, CATEGORY);
                throw new ManagementException(ManagementError.PathNotFound, e);
            }
            finally
            {
                this.fsBuilder.DisposeContext();
            }
        }
    }
}
