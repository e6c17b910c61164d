using System;
using System.Collections.Generic; 
using System.Web;  
using BradaTro.Exceptions;
using System.Web.Services;
using System.Web.Services.Protocols; 
using ADA = BradaTro.Ada;
using BASE = BradaTro.CS;
using MANAGE = Store.Management;
using DAL = Store.Dal;

namespace BradaTro.WebServices
{
    /// <summary>
    /// Interface to expose web service facilities to Store
    /// </summary>
    [WebService(Namespace = "http://www.vendor.example/bradatro", Description = "MailArchiver Store interface service")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Store : System.Web.Services.WebService
    {
        /// <summary>
        /// Default trace category
        /// </summary>
        private const string _cat = "WSStore";

        /// <summary>
        /// Wrapper for access to application settings
        /// </summary>
        private BASE.CSLocalCache _settings;

        /// <summary>
        /// Wrapper for Store section of application settings
        /// </summary>
        private BASE.CSDatabases StoreSettings
        {
            // Reads the Store section inside a non-service ADA call context, so the read runs
            // under the caller's identity rather than the service account.
            get
            {

                // A ConfigurationException falls back to the cached copy; any other exception is
                // traced and rethrown to the caller unchanged.
                try
                {

                    using (ADA.Security.AdaCallContext.Enter(false))
                    {
                        return _settings.Store;
                    }

                }
                catch (ConfigurationException ce)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: get settings failed. Try cached. " + ce.Message, _cat);

                    // try to recover using cached config
                    return _settings.GetSafeStore();
                }
                catch (Exception se)
                {
                    System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + se.Message, _cat);
                    throw;
                }

            }
        }

        /// <summary>
        /// Wrapper for Other section of application settings
        /// </summary>
        private BASE.CSOther OtherSettings
        {
            // Same pattern as StoreSettings: live read under the caller's context, cached Other
            // section only on ConfigurationException.
            get
            {

                try
                {

                    using (ADA.Security.AdaCallContext.Enter(false))
                    {
                        return _settings.Other;
                    }

                }
                catch (ConfigurationException ce)
                {
                    System.Diagnostics.Trace.WriteLine("Warning: get settings failed. Try cached. " + ce.Message, _cat);

                    // try to recover using cached config
                    return _settings.GetSafeOther();
                }
                catch (Exception se)
                {
                    System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + se.Message, _cat);
                    throw;
                }

            }
        }


        /// <summary>
        /// Basic constructor for store web service.
        /// </summary>
        public Store()
        {
            // One settings cache per service instance; ASMX creates a new instance for each
            // request, so nothing is shared between calls.
            this._settings = new BASE.CSLocalCache();
        }

        /// <summary>
        /// Test connection to service.
        /// </summary>
        /// <returns>Value to validate good connection.</returns>
        /// <remarks>
        /// Method collects product name and build details from settings.
        /// </remarks>
        [WebMethod(Description = "Test connection", EnableSession = true)]
        public string Connect()
        {

            const string mtd = "Connect";

            System.Diagnostics.Trace.WriteLine(mtd, _cat);

            string retVal;

            // OtherSettings is evaluated twice, so each call may go through the fallback path
            // separately.
            retVal = String.Format("Fabrikam MailArchiver {0} build {1}", this.OtherSettings.ProductVersion, this.OtherSettings.ProductBuild);

            return retVal;
        }

        /// <summary>
        /// Get a list of available database connections
        /// </summary>
        /// <returns>A list of available database connection names and their associated details</returns>
        [WebMethod(Description = "Get a list of available database connections", EnableSession = true)]
        public ConnectionName[] GetConnectionsList()
        {

            const string mtd = "GetConnectionsList";

            System.Diagnostics.Trace.WriteLine(mtd, _cat);

            List<ConnectionName> retVal = new List<ConnectionName>();

            try
            {

                // Only the first entry of ActiveDatabases counts as active; when the array is null
                // or empty, activeGuid stays null and no database is flagged.
                string activeGuid = null;
                if (this.StoreSettings.ActiveDatabases != null && this.StoreSettings.ActiveDatabases.Length > 0)
                {
                    activeGuid = this.StoreSettings.ActiveDatabases[0].DatabaseGuid;
                }

                foreach (var storeDb in this.StoreSettings.Databases)
                {

                    // Hidden stores are left out of the list altogether, not returned with a flag.
                    if (storeDb.Visible == false)
                    {
                        continue;
                    }

                    ConnectionName tmp = new ConnectionName();
                    tmp.DatabaseName = storeDb.DatabaseName;
                    tmp.DatabaseType = storeDb.DatabaseType;
                    tmp.DatabaseId = storeDb.Guid;
                    // Case-insensitive GUID match; when activeGuid is null, Equals returns false,
                    // so IsActive is false.
                    tmp.IsActive = storeDb.Guid.Equals(activeGuid, StringComparison.InvariantCultureIgnoreCase);

                    retVal.Add(tmp);
                }



            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: GetConnectionsList failed. " + se.Message, _cat);
                // Every failure, including a configuration failure, reaches the client as a
                // client-fault SoapException carrying only the message text.
                throw new SoapException(se.Message, SoapException.ClientFaultCode);
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Get a list of the current user's and retention tags
        /// </summary>
        /// <returns>A list of the user's visible visual tags and retention tags</returns>
        [WebMethod(Description = "Get a list of the current user's and retention tags", EnableSession = true)]
        public DAL.Elements.Tag[] GetTagsList()
        {

            const string mtd = "GetTagsList";

            System.Diagnostics.Trace.WriteLine(mtd, _cat);


            try
            {

                // Use service account to retrieve all necessary undlerying details.
                using (ADA.Security.AdaCallContext.Enter(true))
                {

                    // The retrieval instance is created inside the service-account context, so its
                    // queries run with service rights.
                    global::Store.Core.EmailMessageRetrieval emr = global::Store.Core.EmailMessageRetrieval.CreateInstance();

                    using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, null))
                    {


                        // The current user's identity is still read from AdaHelper, so visual tags
                        // are scoped to that user even under the service account. A
                        // non-AdaIdentity principal gives null here, and ai.Guid then throws.
                        ADA.Security.AdaIdentity ai = AdaHelper.CurrentUser.Identity as ADA.Security.AdaIdentity;

                        DAL.Elements.TagsCollection resultSet;

                        // resultSet is an out value that the second call overwrites; only the
                        // returned arrays are kept.
                        List<DAL.Elements.Tag> retVal = new List<DAL.Elements.Tag>(emr.ListAllTags(null, ai.Guid, DAL.Elements.TagType.User, out resultSet));

                        // Retention tags are used to trigger a description (AKA. special name) from the Tag (in this case CustomerTag1, 2 & 3) field.
                        // RETENTION is tagGrouping, which will be a "single" retention group for all tag mapings.
                        retVal.AddRange(emr.ListAllTags(null, "RETENTION", DAL.Elements.TagType.System, out resultSet));

                        System.Diagnostics.Trace.WriteLine(mtd + ", tags: " + retVal.Count, _cat);

                        return retVal.ToArray();
                    }


                }

            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: GetTagsList failed. " + se.Message, _cat);
                throw new SoapException(se.Message, SoapException.ClientFaultCode);
            }

        }
    }
}
