using System;
using LANDETRO.Common;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Store.Exceptions
{
    public enum UpdatesNotificationError
    {
        Empty = 0,
        /// <summary>
        /// These numeric values double as event ids through iEventID. Renumbering them changes
        /// logged event ids.
        /// </summary>
        Unknown = 3101,
        InitFailed = 3102,
        SettingsLoadFailed = 3103,
        FactoryFailed = 3104,
        LogNotFound = 3105,
        RetentionFailed = 3106,
        ShutdownInProgress = 3107,
        DataRetrievalFailed = 3108,
        DataUpdateFailed = 3109,
    }

    /// <summary>
    /// Maps UpdatesNotification errors to a formatted LocalizedException
    /// </summary>
    [Serializable]
    public class UpdatesNotificationException : LocalizedException
    {
        /// <summary>
        /// Gets internal localized prefix
        /// </summary>
        protected string LocalizedPrefix
        {
            get
            {
                // The localized id takes the form prefix.errorName. Example:
                // ERROR.SUN.DataRetrievalFailed.
                return "ERROR.SUN"; //"Store.UpdatesNotification"
            }
        }

        /// <summary>
		/// Default Ctor
		/// </summary>
        public UpdatesNotificationException()
            : base(UpdatesNotificationError.Unknown.ToString())
        {
            this.strLocalizedID = string.Format( "{0}.{1}", LocalizedPrefix , UpdatesNotificationError.Unknown.ToString());
            this.iEventID = (int)UpdatesNotificationError.Unknown;
        }

		/// <summary>
		/// Overloaded Ctor
		/// </summary>
        /// <param name="error">error ID</param>
        public UpdatesNotificationException(UpdatesNotificationError error)
            : base(error.ToString())
        {
            this.strLocalizedID = string.Format( "{0}.{1}", LocalizedPrefix , error.ToString());
            this.iEventID = (int)error;
        }

        /// <summary>
        /// Overloaded Ctor
        /// </summary>
        /// <param name="error">error ID</param>
        public UpdatesNotificationException(string error)
            : base(error.ToString())
        {
            // The string is used as the localized key suffix, and the event id is always Unknown
            // (3101).
            this.strLocalizedID = string.Format( "{0}.{1}", LocalizedPrefix , error);
            this.iEventID = (int)UpdatesNotificationError.Unknown;
        }

		/// <summary>
		/// Overloaded Ctor
		/// </summary>
        /// <param name="error">error ID</param>
		/// <param name="inner">Inner exception to mask</param>
        public UpdatesNotificationException(UpdatesNotificationError error, Exception inner)
            : base(error.ToString(), inner)
        {
            this.strLocalizedID = string.Format( "{0}.{1}", LocalizedPrefix , error.ToString());
            this.iEventID = (int)error;
        }

		/// <summary>
        /// Overloaded Ctor
        /// </summary>
        /// <param name="error">error ID</param>
		/// <param name="inner">Inner exception to mask</param>
        public UpdatesNotificationException(string error, Exception inner)
            : base(error.ToString(), inner)
        {
            this.strLocalizedID = string.Format( "{0}.{1}", LocalizedPrefix, error);
            // The same as the string constructor, but it also keeps the inner exception.
            this.iEventID = (int)UpdatesNotificationError.Unknown;
        }


        /// <summary>
        /// Protected ctor required by Exception
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        protected UpdatesNotificationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
