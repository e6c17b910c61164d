namespace WELBETRA.Base
{
    using System;
    using System.Runtime.Serialization;
    using LANDETRO.Common;

    /// <summary>
    /// This object will allow the WELBETRA system to define all documented exceptions.
    /// </summary>
    [Serializable()]
    public class WELBETRAException : LocalizedException
    {
        /// <summary>
        /// The prefix is joined to the error name with a dot, so WELBETRAError.ConfigurationFailed
        /// gives the key "ERROR.WELBETRA.ConfigurationFailed".
        /// </summary>
        protected string LocalizedPrefix
        {
            get
            {
                return "ERROR.WELBETRA";
            }
        }

        /// <summary>
        /// The base WELBETRA exception object...
        /// </summary>
        public WELBETRAException()
            : base(WELBETRAError.Unknown.ToString())
        {
            this.strLocalizedID = this.LocalizedPrefix + '.' + WELBETRAError.Unknown.ToString();
            this.iEventID = (int)WELBETRAError.Unknown;
        }

        public WELBETRAException(WELBETRAError error) :
            base(error.ToString())
        {
            this.strLocalizedID = this.LocalizedPrefix + '.' + error.ToString();
            this.iEventID = (int)error;
        }

        public WELBETRAException(string error) :
            base(error.ToString())
        {
            // The text is used as given for both the message and the key, while the event code
            // stays at Unknown because no enum value is known.
            this.strLocalizedID = this.LocalizedPrefix + '.' + error;
            this.iEventID = (int)WELBETRAError.Unknown;
        }

        public WELBETRAException(WELBETRAError error, Exception inner) :
            base(error.ToString(), inner)
        {
            this.strLocalizedID = this.LocalizedPrefix + '.' + error.ToString();
            this.iEventID = (int)error;
        }

        /// <summary>
        /// This constructor restores the exception from serialized data and leaves the key and code
        /// to the base class.
        /// </summary>
        protected WELBETRAException(SerializationInfo info,
            StreamingContext context) :
            base(info, context) { }

        public WELBETRAException(string error, Exception inner) :
            base(error.ToString(), inner)
        {
            this.strLocalizedID = this.LocalizedPrefix + '.' + error;
            this.iEventID = (int)WELBETRAError.Unknown;
        }
    }
}
