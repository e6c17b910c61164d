using System;
using System.Runtime.Serialization;
using LANDETRO.Common;

namespace BradaTro.Exceptions
{
    [Serializable()]
    public class LicException : LocalizedException
    {
        /// <summary>
        /// Prefix of the localized ID of licensing error messages. The localized ID is this prefix
        /// followed by the error name.
        /// </summary>
        protected string LocalizedPrefix
        {
            // The localized ID is built by joining this prefix, a dot and the error name, so
            // renaming an enum member changes the message key it looks up.
            get { return "ERROR.Licensing"; }
        }

        /// <summary>
        /// Default constructor that raises the default exception
        /// </summary>
        public LicException() : base(LicError.Unknown.ToString())
        {
            // Event ID is the numeric enum value, so Unknown always reports 9001.
            strLocalizedID = LocalizedPrefix + "." + LicError.Unknown.ToString();
            iEventID = (int)LicError.Unknown;
        }

        /// <summary>
        /// This overloaded constructor receives the <see cref="LicError"/> enumeration
        /// </summary>
        public LicException(LicError error)
            : base(error.ToString())
        {
            // Key and base message both use the enum member name; a value with no named member
            // yields its digits in both.
            strLocalizedID = LocalizedPrefix + "." + error.ToString();
            iEventID = (int)error;
        }

        /// <summary>
        /// This overloaded constructor receives the <see cref="LicError"/> enumeration
        /// as well as the inner exception details that triggered this exception to be raised
        /// </summary>
        public LicException(LicError error, Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + "." + error.ToString();
            iEventID = (int)error;
        }

        /// <summary>
        /// This overloaded constructor receives a custom error string that is used as the message
        /// and as the last part of the localized ID. The event ID is set to <see cref="LicError.Unknown"/>
        /// </summary>
        public LicException(string error)
            : base(error.ToString())
        {
            // The custom string is appended unchanged, so a null string leaves the key ending in a
            // dot.
            strLocalizedID = LocalizedPrefix + "." + error;
            iEventID = (int)LicError.Unknown;
        }

        /// <summary>
        /// This overloaded constructor receives a custom error string that is used as the message
        /// and as the last part of the localized ID, as well as the inner exception that triggered this exception.
        /// The event ID is set to <see cref="LicError.Unknown"/>
        /// </summary>
        public LicException(string error, Exception inner)
            : base(error.ToString(), inner)
        {
            // Only a known LicError carries its own event number; every custom string maps to
            // Unknown.
            strLocalizedID = LocalizedPrefix + "." + error;
            iEventID = (int)LicError.Unknown;
        }
        /// <summary>
        /// serialization ctor
        /// </summary>
        protected LicException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }

    #region LicError Enum
    /// <summary>
    /// Known licensing errors. Unspecified errors are always <see cref="LicError.Unknown"/>
    /// </summary>
    public enum LicError : int
    {
        /// <summary>
        /// Zero is the default of an unassigned LicError, so it gets a name of its own rather than
        /// falling into Unknown.
        /// </summary>
        Empty = 0,

        /// <summary>
        /// Unknown license error
        /// </summary>
        Unknown = 9001
    }

    #endregion
}
