using System;
using SecurityException = System.Security.SecurityException;

namespace BradaTro.Exceptions
{
    #region ConfigurationError enumeration
    public enum ConfigurationError
    {
        /// <summary>
        /// Zero marks the absence of an error. Real codes begin at 7201.
        /// </summary>
        Empty = 0,

        /// <summary>
        /// Description: Unknown Exception.<br/>
        /// Resolution: Refer to logs.
        /// </summary>
        Unknown = 7201,

        /// <summary>
        /// Description: Could not load configuration.<br/>
        /// Resolution: Make sure that proper configuration exists in the service's App.config.
        /// </summary>
        LoadFailed,

        /// <summary>
        /// Description: Could not save configuration.<br/>
        /// Resolution: Make sure client has proper permissions to modify Archivist Configuration.
        /// </summary>
        SaveFailed,

        /// <summary>
        /// Description: Could not connect to the configuration service.<br/>
        /// Resolution: Provide a valid configuration service URI.
        /// </summary>
        ConnectionFailed
    }
    #endregion
}
