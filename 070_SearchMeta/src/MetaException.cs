/*
 * Defines the numbered meta-search error codes and an exception that carries one. The exception
 * builds its localization id by putting the ERROR.META prefix before the code's name. Constructors
 * that take an enum also set the event id to the code's number and record it in ErrorNumber.
 * Constructors that take a string use the text as the id suffix and leave the event id at 0 and
 * ErrorNumber at Unknown.
 */
namespace Search.Meta
{
    using System;
    using LANDETRO.Common;
    using System.Runtime.Serialization;

    /// <summary>
    /// Codes sit in the 3600 range; Unknown is 0, and ErrorNumber also reads it when no enum was
    /// passed in.
    /// </summary>
    public enum Error : int
    {
        Unknown = 0,
        DbInitFailed = 3600,
        DbNotInitialised = 3601,
        DbResetFailed = 3602,
        SearchFailed = 3603,
        UploadFailed = 3604,
        CacheFailure = 3605,
        UnkownMetaEngine = 3606,
        ConfigurationError = 3607,
        ConfigurationNotSupported = 3608,
        AuthenticationNotSupported = 3609,
        InvalidMeta = 3610,
        MergeFailed = 3611,
        DataInsertionFailed = 3612,
    }

    [Serializable]
    public class MetaException : LocalizedException
    {
        private Error error;
        public Error ErrorNumber
        {
            get
            {
                return error;
            }
        }
       
        protected string LocalizedPrefix { get { return "ERROR.META"; } }

        public MetaException()
            : base(Error.Unknown.ToString())
        {
            this.strLocalizedID = LocalizedPrefix + "." + Error.Unknown.ToString();
            this.iEventID = 0;
        }

        /// <summary>
        /// Example: Error.SearchFailed gives the message SearchFailed, the localized id
        /// ERROR.META.SearchFailed and event id 3603.
        /// </summary>
        public MetaException(Error error)
            : base(error.ToString())
        {
            this.strLocalizedID = LocalizedPrefix + "." + error.ToString();
            this.iEventID = (int)error;
            this.error = error;
        }

        /// <summary>
        /// The text is both the message and the id suffix; a null argument throws on ToString
        /// before the base constructor runs.
        /// </summary>
        public MetaException(String error)
            : base(error.ToString())
        {
            this.strLocalizedID = LocalizedPrefix + "." + error;
            this.iEventID = 0;
        }

        public MetaException(Error error, Exception inner)
            : base(error.ToString(), inner)
        {
            this.strLocalizedID = LocalizedPrefix + "." + error.ToString();
            this.iEventID = (int)error;
            this.error = error;
        }

        protected MetaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public MetaException(String error, Exception inner)
            : base(error.ToString(), inner)
        {
            this.strLocalizedID = LocalizedPrefix + "." + error;
            this.iEventID = 0;
        }
    }
}
