using System;
using System.Runtime.Serialization;

using LANDETRO.Common;

namespace BradaTro.Exceptions
{
    /// <summary>
    /// Error of the store management layer: the localized id is "ERROR.MANAGEMENT.&lt;error&gt;"
    /// and the event id the ManagementError code (3500 block).
    /// </summary>
    [Serializable()]
    public class ManagementException : LocalizedException
    {
        protected string LocalizedPrefix { get { return "ERROR.MANAGEMENT"; } }

        public ManagementException() : base(ManagementError.Unknown.ToString())
        {
            this.strLocalizedID = LocalizedPrefix + '.' + ManagementError.Unknown.ToString();
            this.iEventID = (int)ManagementError.Unknown;
        }

        public ManagementException(ManagementError error) : base(error.ToString())
        {
            this.strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            this.iEventID = (int)error;
        }

        public ManagementException(ManagementError error, Exception inner) : base(error.ToString(), inner)
        {
            this.strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            this.iEventID = (int)error;
        }

        /// <summary>
        /// A free-text error keeps its text as the message; its event id is Unknown (3500).
        /// </summary>
        public ManagementException(string error, Exception inner) : base(error, inner)
        {
            this.strLocalizedID = LocalizedPrefix + '.' + error;
            this.iEventID = (int)ManagementError.Unknown;
        }

        protected ManagementException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
