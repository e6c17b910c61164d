namespace ArchiveStoresUpgrader.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ArchiveStoresUpgrader.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Archive store.
        /// </summary>
        internal static string ColumnName {
            get {
                return ResourceManager.GetString("ColumnName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        internal static string ColumnType {
            get {
                return ResourceManager.GetString("ColumnType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        internal static string ColumnStatus {
            get {
                return ResourceManager.GetString("ColumnStatus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Microsoft Access.
        /// </summary>
        internal static string DBTypeAccess {
            get {
                return ResourceManager.GetString("DBTypeAccess", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BradaTro 3 (legacy).
        /// </summary>
        internal static string DBTypeBradaTro3 {
            get {
                return ResourceManager.GetString("DBTypeBradaTro3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File system + Firebird.
        /// </summary>
        internal static string DBTypeFSFireBird {
            get {
                return ResourceManager.GetString("DBTypeFSFireBird", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File system + SQL Server.
        /// </summary>
        internal static string DBTypeFSMsSql {
            get {
                return ResourceManager.GetString("DBTypeFSMsSql", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Firebird.
        /// </summary>
        internal static string DBTypeFireBird {
            get {
                return ResourceManager.GetString("DBTypeFireBird", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SQL Server.
        /// </summary>
        internal static string DBTypeMsSql {
            get {
                return ResourceManager.GetString("DBTypeMsSql", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to MySQL.
        /// </summary>
        internal static string DBTypeMySql {
            get {
                return ResourceManager.GetString("DBTypeMySql", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string DBTypeNone {
            get {
                return ResourceManager.GetString("DBTypeNone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The archive stores below were found in the MailArchiver configuration. Check the stores to bring up to the latest schema and press Upgrade..
        /// </summary>
        internal static string MainDescription {
            get {
                return ResourceManager.GetString("MainDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The archive stores below were found in the MailArchiver configuration. The upgrade of every store starts automatically..
        /// </summary>
        internal static string MainDescriptionAutoStart {
            get {
                return ResourceManager.GetString("MainDescriptionAutoStart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not connect to the MailArchiver Core service. Make sure it is running and try again..
        /// </summary>
        internal static string MessageErrorConnectingToCore {
            get {
                return ResourceManager.GetString("MessageErrorConnectingToCore", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The user name or password is incorrect..
        /// </summary>
        internal static string MessageErrorIncorrectCredentials {
            get {
                return ResourceManager.GetString("MessageErrorIncorrectCredentials", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No valid credentials were given for the database, so it cannot be upgraded..
        /// </summary>
        internal static string MessageErrorNoCredentials {
            get {
                return ResourceManager.GetString("MessageErrorNoCredentials", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while listing the archive stores..
        /// </summary>
        internal static string MessageErrorPopulatingList {
            get {
                return ResourceManager.GetString("MessageErrorPopulatingList", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while listing the data sources..
        /// </summary>
        internal static string MessageErrorPopulatingServerList {
            get {
                return ResourceManager.GetString("MessageErrorPopulatingServerList", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while retrieving the archive stores from the MailArchiver configuration..
        /// </summary>
        internal static string MessageErrorRetrievingDBs {
            get {
                return ResourceManager.GetString("MessageErrorRetrievingDBs", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while saving the data source configuration..
        /// </summary>
        internal static string MessageErrorSavingConfiguration {
            get {
                return ResourceManager.GetString("MessageErrorSavingConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while starting the upgrade..
        /// </summary>
        internal static string MessageErrorStartingUpgrade {
            get {
                return ResourceManager.GetString("MessageErrorStartingUpgrade", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter a user name..
        /// </summary>
        internal static string MessageErrorUserEmpty {
            get {
                return ResourceManager.GetString("MessageErrorUserEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checking version....
        /// </summary>
        internal static string StatusCheckingVersion {
            get {
                return ResourceManager.GetString("StatusCheckingVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database not supported.
        /// </summary>
        internal static string StatusDBNotSupported {
            get {
                return ResourceManager.GetString("StatusDBNotSupported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed.
        /// </summary>
        internal static string StatusFailed {
            get {
                return ResourceManager.GetString("StatusFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Latest schema.
        /// </summary>
        internal static string StatusLatestSchema {
            get {
                return ResourceManager.GetString("StatusLatestSchema", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Waiting....
        /// </summary>
        internal static string StatusLoading {
            get {
                return ResourceManager.GetString("StatusLoading", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Schema corrupt.
        /// </summary>
        internal static string StatusSchemaCorrupt {
            get {
                return ResourceManager.GetString("StatusSchemaCorrupt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Update failed.
        /// </summary>
        internal static string StatusUpdateFailed {
            get {
                return ResourceManager.GetString("StatusUpdateFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Update successful.
        /// </summary>
        internal static string StatusUpdateSuccessful {
            get {
                return ResourceManager.GetString("StatusUpdateSuccessful", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Updating tokens failed.
        /// </summary>
        internal static string StatusUpdateTokensFailed {
            get {
                return ResourceManager.GetString("StatusUpdateTokensFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Updating schema....
        /// </summary>
        internal static string StatusUpdatingSchema {
            get {
                return ResourceManager.GetString("StatusUpdatingSchema", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Updating tokens....
        /// </summary>
        internal static string StatusUpdatingTokens {
            get {
                return ResourceManager.GetString("StatusUpdatingTokens", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upgrade failed.
        /// </summary>
        internal static string StatusUpgradeFailed {
            get {
                return ResourceManager.GetString("StatusUpgradeFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upgrade successful.
        /// </summary>
        internal static string StatusUpgradeSuccessful {
            get {
                return ResourceManager.GetString("StatusUpgradeSuccessful", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upgrading database....
        /// </summary>
        internal static string StatusUpgradingDB {
            get {
                return ResourceManager.GetString("StatusUpgradingDB", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Verification failed.
        /// </summary>
        internal static string StatusVerificationFailed {
            get {
                return ResourceManager.GetString("StatusVerificationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Verifying schema....
        /// </summary>
        internal static string StatusVerifyingSchema {
            get {
                return ResourceManager.GetString("StatusVerifyingSchema", resourceCulture);
            }
        }
    }
}
