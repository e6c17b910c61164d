/*
 * Exception for logging failures that holds a localization key and a numeric event ID. The key is
 * the prefix "ERROR.Logging", a dot and the error text. Constructors that take a LogError use its
 * numeric value as the ID, while constructors that take a string use the Unknown code, 6301.
 */
using LANDETRO.Common;
using System;
using System.Runtime.Serialization;

namespace BradaTro.Exceptions
{
    [Serializable]
    public class LoggingException : LocalizedException
    {
        protected string LocalizedPrefix { get { return "ERROR.Logging"; } }

        public LoggingException()
            : base(LogError.Unknown.ToString())
        {
            // With no arguments, the key becomes "ERROR.Logging.Unknown" and the event ID becomes
            // 6301.
            strLocalizedID = string.Concat(LocalizedPrefix, '.', LogError.Unknown.ToString());
            iEventID = (int)LogError.Unknown;
        }

        public LoggingException(LogError error)
            : base(error.ToString())
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error.ToString());
            iEventID = (int)error;
        }

        public LoggingException(LogError error, Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error.ToString());
            iEventID = (int)error;
        }

        public LoggingException(string error)
            : base(error.ToString())
        {
            // The text is used both as the base message and as the key suffix, so "X" gives the
            // key "ERROR.Logging.X".
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error.ToString());
            iEventID = (int)LogError.Unknown;
        }

        public LoggingException(string error, Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error.ToString());
            iEventID = (int)LogError.Unknown;
        }

        /// <summary>
        /// Serialization constructor: only the base constructor runs, and neither field is set
        /// here.
        /// </summary>
        protected LoggingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
