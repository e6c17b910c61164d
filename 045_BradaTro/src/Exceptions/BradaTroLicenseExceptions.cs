/*
 * Wraps license-notification failures as localized exceptions. Each constructor turns a
 * LicNotifyError value, or a raw string, into a localized ID under the "ERROR.LicNotify" prefix
 * and a numeric event ID, both kept in fields of the LocalizedException base.
 */
using System;
using System.Runtime.Serialization;

using LANDETRO.Common;

namespace BradaTro.Exceptions
{
    [Serializable()]
    public class LicNotifyException : LocalizedException
    {
        protected string LocalizedPrefix
        {
            get { return "ERROR.LicNotify"; }
        }
        public LicNotifyException()
            : base(LicNotifyError.Unknown.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + LicNotifyError.Unknown.ToString();
            iEventID = (int)LicNotifyError.Unknown;
        }
        /// <summary>
        /// The enum name supplies both the message and the ID suffix, and its value the event ID;
        /// LicensingFailed gives "ERROR.LicNotify.LicensingFailed" and event 6804.
        /// </summary>
        public LicNotifyException(LicNotifyError error)
            : base(error.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }
        public LicNotifyException(LicNotifyError error, System.Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }


        /// <summary>
        /// A free-form string becomes the ID suffix as given, while the event ID falls back to
        /// Unknown (6801).
        /// </summary>
        public LicNotifyException(string error)
            : base(error.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = (int)LicNotifyError.Unknown;
        }
        public LicNotifyException(string error, System.Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = (int)LicNotifyError.Unknown;
        }


        /// <summary>
        /// Only the base constructor runs here; this class sets no ID fields itself.
        /// </summary>
        protected LicNotifyException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
    /// <summary>
    /// The constructors here use Unknown as the default, never Empty.
    /// </summary>
    public enum LicNotifyError
    {
        Empty = 0,
        Unknown = 6801,
        SettingsLoadFailed = 6802,
        InitFailed = 6803,
        LicensingFailed = 6804,
        NotificationFailed = 6805,
    }
}
