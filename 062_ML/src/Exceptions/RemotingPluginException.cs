/*
 * Raises remoting plugin errors. The message is the error name, the localized ID is
 * "ERROR.Remoting." plus that name, and the event ID is the error's numeric code. Every
 * constructor except the serialization one fills the inherited fields strLocalizedID and iEventID,
 * from either a RemotingError or a free string.
 */
using System.Runtime.Serialization;
using LANDETRO.Common;

namespace ML.Exceptions
{
    [System.Serializable]
    public class RemotingPluginException : LANDETRO.Common.LocalizedException
    {
        protected string LocalizedPrefix => "ERROR.Remoting";

        public RemotingPluginException()
            : base(RemotingError.Unknown.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + RemotingError.Unknown.ToString();
            iEventID = (int)RemotingError.Unknown;
        }
        /// <summary>
        /// For example, PublishFailed gives localized ID "ERROR.Remoting.PublishFailed" and event
        /// ID 6108.
        /// </summary>
        public RemotingPluginException(RemotingError error)
            : base(error.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }
        /// <summary>
        /// The string is appended to the prefix unchanged. It maps to no code, so the event ID
        /// falls back to Unknown, 6101.
        /// </summary>
        public RemotingPluginException(string error)
            : base(error.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = (int)RemotingError.Unknown;
        }
        public RemotingPluginException(string error, System.Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = (int)RemotingError.Unknown;
        }
        public RemotingPluginException(RemotingError error, System.Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }
        /// <summary>
        /// Restores state only through the base serialization constructor; the two fields are not
        /// assigned here.
        /// </summary>
        public RemotingPluginException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

    }

    public enum RemotingError
    {
        Empty = 0,
        Unknown = 6101,
        InitRetriesFailed = 6102,
        SettingsLoadFailed = 6103,
        AssemblyNotFound = 6104,
        TypeNotFound = 6105,
        TypeNotSupported = 6106,
        InitFailed = 6107,
        PublishFailed = 6108,
    }
}
