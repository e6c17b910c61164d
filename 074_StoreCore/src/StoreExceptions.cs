using System;

using LANDETRO.Common;

namespace Store.Core
{
    # region DataStoreCoreException

    [Serializable]
    public class DataStoreCoreException : LocalizedException
    {
        /// <summary>
        /// Event id for errors not tied to a CoreError value.
        /// </summary>
        private const int UnknownEventId = 7301;

        /// <summary>
        /// Localization key is "ERROR.DATASTORECORE." plus the error name, e.g.
        /// ".ShutdownInProgress".
        /// </summary>
        protected string LocalizedPrefix
        {
            get
            {
                return "ERROR.DATASTORECORE";
            }
        }

        public DataStoreCoreException()
            : base(CoreError.Unknown.ToString())
        {
            this.strLocalizedID = this.LocalizedPrefix + '.' + CoreError.Unknown.ToString();

            this.iEventID = UnknownEventId;
        }

        public DataStoreCoreException(CoreError error)
            : base(error.ToString())
        {
            this.strLocalizedID = this.LocalizedPrefix + '.' + error.ToString();

            // Event id is the numeric CoreError value, e.g. ShutdownInProgress gives 3112.
            this.iEventID = (int)error;
        }

        public DataStoreCoreException(string error)
            : base(error.ToString())
        {
            // With a free-text message the key ends in that message, so it matches a resource only
            // for known keys.
            this.strLocalizedID = this.LocalizedPrefix + '.' + error;

            this.iEventID = UnknownEventId;
        }

        public DataStoreCoreException(CoreError error, Exception inner)
            : base(error.ToString(), inner)
        {
            this.strLocalizedID = this.LocalizedPrefix + '.' + error.ToString();

            this.iEventID = (int)error;
        }

        /// <summary>
        /// Needed so the exception can cross the remoting boundary.
        /// </summary>
        protected DataStoreCoreException(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public DataStoreCoreException(string error, Exception inner)
            : base(error.ToString(), inner)
        {
            this.strLocalizedID = this.LocalizedPrefix + '.' + error;

            this.iEventID = UnknownEventId;
        }
    }

    /// <summary>
    /// Values are event ids; keep them stable because they are logged and mapped to localized keys
    /// by name.
    /// </summary>
    public enum CoreError
    {
        // base error
        Empty = 0,

        // unknown error
        Unknown = 3100,

        // factory could not create objects
        FactoryFailed = 3101,

        // conveniance exception thrown if the specified account does not permissions to perform action
        PermissionDenied = 3102,

        // conveniance exception thrown if the flag SafeMode_Status is set
        SafeMode = 3103,

        // conveniance exception thrown if the email upload fails
        UploadError = 3104,

        // conveniance exception thrown if the version of DB, DLL or Backend doesnt match
        InvalidBackEndVersion = 3105,

        // conveniance exception thrown if the destination could not be found
        UnkownDestination = 3106,

        // conveniance exception thrown if error uploading and retrying fails
        UploadDeadLockError = 3107,

        // conveniance exception thrown if error is lockings error
        LockError = 3108,

        // conveniance exception thrown if error is auditing err
        AuditFailure = 3109,

        // conveniance exception thrown if error is read-only error
        StoreIsReadOnly = 3110,

        // VSS writer could not initialise
        VSSFailure = 3111,

        // conveniance exception thrown if the store shutdown is in progress
        ShutdownInProgress = 3112,

        // conveniance exception thrown when the archive source media could not be accessed successfully
        SourceRetrievalError = 3113,

        // exception is thrown if the source provider of a retrieval doesnt provide required sections (Header or Body)
        NotSupportedException = 3114,
    }
    # endregion
}
