using System;
using LANDETRO.Common;

namespace BradaTro.Exceptions 
{
	/// <summary>
	/// SMTP exception
	/// </summary>
	[Serializable()]
	public class SMTPException : 
		LocalizedException
	{
		/// <summary>
		/// Localized exception prefix.
		/// May be overriden per exception class.
		/// </summary>
		protected string LocalizedPrefix
		{
			get
			{
				// All ids of this class start with this prefix, followed by a dot and the error
				// name.
				return ("ERROR.SMTP");
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public SMTPException() :
			base(SMTPError.Unknown.ToString())
		{
			// Gives the id "ERROR.SMTP.Unknown" and event id 6701.
			strLocalizedID = LocalizedPrefix + '.' + SMTPError.Unknown.ToString();
			iEventID = (int) SMTPError.Unknown;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error"></param>
		public SMTPException(SMTPError error) :
			base(error.ToString())
		{
			// For example ConnectFailed gives the id "ERROR.SMTP.ConnectFailed" and event id 6702.
			strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID = (int) error;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error"></param>
		/// <param name="inner"></param>
		public SMTPException(SMTPError error, Exception inner) :
			base(error.ToString(), inner)
		{
			strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID = (int) error;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error"></param>
		public SMTPException(string error) :
			base(error.ToString())
		{
			// The id is built from the given text, while the event id is always the one for
			// Unknown.
			strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID = (int) SMTPError.Unknown;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error"></param>
		/// <param name="inner"></param>
		public SMTPException(string error, Exception inner) :
			base(error.ToString(), inner)
		{
			strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID = (int) SMTPError.Unknown;
		}

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected SMTPException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) :
			base(info, context)
		{
		}
	}

	/// <summary>
	/// SMTP exception error list
	/// </summary>
	public enum SMTPError
	{
		/// <summary>
		/// Blank, do not use
		/// </summary>
		Empty = 0,

		/// <summary>
		/// Unknown error
		/// </summary>
		Unknown = 6701,
		/// <summary>
		/// Failed to connect
		/// </summary>
		ConnectFailed = 6702,
	}
}
