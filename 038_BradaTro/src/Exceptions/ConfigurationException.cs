/*
 * Configuration exception that builds a localization ID as "ERROR.CS." plus an error name, and
 * sets an event ID. The constructors that take a ConfigurationError use the enum's name and its
 * numeric value. The string and parameterless constructors use event ID 7201.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization;

using LANDETRO.Common;

namespace BradaTro.Exceptions
{
	[Serializable]
    public class ConfigurationException : LocalizedException
	{
		protected string LocalizedPrefix { get { return "ERROR.CS"; } }

		/// <summary>
		/// For example, this constructor gives the base message "Unknown", the ID
		/// "ERROR.CS.Unknown" and event ID 7201.
		/// </summary>
		public ConfigurationException() : base(ConfigurationError.Unknown.ToString())
		{
			strLocalizedID = LocalizedPrefix + "." + ConfigurationError.Unknown.ToString();
			iEventID = 7201;
		}

        public ConfigurationException(ConfigurationError error) : base(error.ToString())
		{
			strLocalizedID = LocalizedPrefix + "." + error.ToString();
			iEventID = (int)error;
		}

        public ConfigurationException(ConfigurationError error, Exception inner) : base(error.ToString(), inner)
		{
			strLocalizedID = LocalizedPrefix + "." + error.ToString();
			iEventID = (int)error;
		}

		/// <summary>
		/// The free-text error is appended to the prefix unchanged and also becomes the base
		/// message.
		/// </summary>
		public ConfigurationException(string error) : base(error.ToString())
		{
			strLocalizedID = LocalizedPrefix + "." + error;
			iEventID = 7201;
		}

		public ConfigurationException(string error, Exception inner) : base(error.ToString(), inner)
		{
			strLocalizedID = LocalizedPrefix + "." + error;
			iEventID = 7201;
		}

		protected ConfigurationException(SerializationInfo info, StreamingContext context)
			: base(info, context) 
		{
		}
	}
}
