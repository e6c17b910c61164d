/*
 * Reads an XML configuration string into a file-system configuration and, when that configuration
 * asks for Windows credentials, impersonates the given user. CreateConnection parses first, then
 * acts on the authentication type, keeping any impersonation context in a field. DisposeContext
 * must be called later to revert and release that impersonation.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Resources;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Store.Dal;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;

namespace Store.Management
{
	public class FSSchemaBuilder
	{
        private const string CATEGORY = "ManagementProviders";
        /// <summary>
        /// Set only on the WindowsCredentials path; stays null otherwise, so DisposeContext then
        /// does nothing.
        /// </summary>
        private WindowsImpersonationContext context;
        public FSSchemaBuilder()
        {
            Trace.WriteLine("(FS) Initializing", CATEGORY);
        }

        public FSConfiguration CreateConnection(string configuration)
        {
            FSConfiguration config = null;
            try
            {
                config = this.ParseFSConfiguration(configuration);
                Trace.WriteLine(string.Format("(FS) Authentication Type >> [{0}]", config.AuthenticationType), CATEGORY);
                switch (config.AuthenticationType)
                {
                    case FSAuthentication.WindowsCredentials:
                        AdaFormsIdentity ai = new AdaFormsIdentity(config.Login, config.Password);
                        context = ai.ImpersonateUser();
                        break;
                    // Runs under the current process identity with no impersonation; any other
                    // authentication value likewise takes no action.
                    case FSAuthentication.WindowsProcess:
                        break;
                }
            }
            catch (Exception err)
            {
                Trace.WriteLine(string.Format("Error: (FS) Creating MsSql Connection: {0}", err.Message), CATEGORY);
                // Every failure is rewrapped as ConnectionFailed, including the SettingsLoadFailed
                // exceptions thrown by ParseFSConfiguration.
                throw new ManagementException(ManagementError.ConnectionFailed, err);
            }
            return config;
        }

        public void DisposeContext()
        {
            if (context != null)
            {
                // Undo restores the thread's previous identity before the context is released.
                context.Undo();
                context.Dispose();
            }
        }

        internal FSConfiguration ParseFSConfiguration(string configuration)
        {
            FSConfiguration fs = null;
            StringReader stream = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                stream = new StringReader(configuration);
                XmlReaderSettings settings = new XmlReaderSettings();
                // Prohibiting DTDs and clearing the resolver stops the input from pulling in
                // external entities or resources.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                // Only the FileSystem child of the root Config is kept; if it is absent, null is
                // returned.
                fs = ((Config)serializer.Deserialize(XmlReader.Create(stream, settings))).FileSystem;
               
            } 
            catch (System.Xml.XmlException err)
            {
                Trace.WriteLine("Error: (FS) Cannot parse config string", CATEGORY);
                throw new ManagementException(ManagementError.SettingsLoadFailed, err);
            }
            catch (System.InvalidOperationException err)
            {
                Trace.WriteLine("Error: (FS) Cannot parse config string", CATEGORY);
                throw new ManagementException(ManagementError.SettingsLoadFailed, err);
            }
            finally 
            {
                // The stream is null when the failure happens before it is created.
                if (stream != null)
                    stream.Close();
            }
            return fs;
        }
	}
}
