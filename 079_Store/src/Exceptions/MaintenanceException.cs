/*
 * Exception for maintenance failures. Each constructor passes the error name or string as the base
 * message. It builds a localization ID of the form ERROR.Maintenance.<name> and sets the event ID
 * to the enum value. Constructors that take a plain string fall back to Unknown, 3300, for the
 * event ID.
 */
using System;
using System.Runtime.Serialization;
using System.Resources;

using LANDETRO.Common;

namespace Store.Exceptions
{
    [Serializable]
    public class MaintenanceException : LocalizedException
    {
        protected string LocalizedPrefix
        {
            get { return "ERROR.Maintenance"; }
        }

        public MaintenanceException()
            :base(MaintenanceError.Unknown.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + MaintenanceError.Unknown.ToString();
            iEventID = (int)MaintenanceError.Unknown;
        }

        public MaintenanceException(MaintenanceError error)
            : base(error.ToString())
        {
            // For SettingsLoadFailed this gives ERROR.Maintenance.SettingsLoadFailed and event ID
            // 3303.
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }

        public MaintenanceException(string error)
            : base(error.ToString())
        {
            // The string becomes part of the ID as given, while the event ID is 3300 whatever the
            // text.
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = (int)MaintenanceError.Unknown;
        }

        public MaintenanceException(MaintenanceError error, System.Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }

        /// <summary>
        /// Deserialization constructor; it sets neither field here, leaving both to the base
        /// constructor.
        /// </summary>
        protected MaintenanceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        public MaintenanceException(string error, System.Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = (int)MaintenanceError.Unknown;
        }
    }
}
