/*
 * Wraps ticket service failures in a localized exception. Each constructor sets a localized
 * message key, built from the ERROR.TS prefix and the error name, and an event ID taken from the
 * TicketError value, or the Unknown code 7401 for free-text errors.
 */
using System;
using System.Runtime.Serialization;
using LANDETRO.Common;

namespace BradaTro.Exceptions
{
	///<summary>
	/// This exception is raised for Ticket Service.
	///</summary>
	[Serializable]
	public class TicketException: LocalizedException 
	{
		#region Constructors
		// 7401..7499 reserved for ticket service

		protected string LocalizedPrefix { get {return "ERROR.TS";}}

		public TicketException(): base(TicketError.Unknown.ToString())
		{
			this.strLocalizedID = LocalizedPrefix + '.' + TicketError.Unknown.ToString();
			this.iEventID       = (int)7401;
		}

		/// <summary>
		/// For example, TicketError.SaveFailed gives the key ERROR.TS.SaveFailed and event ID 7403.
		/// </summary>
		public TicketException(TicketError error): base(error.ToString())
		{
			this.strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			this.iEventID       = (int)error;
		}

		public TicketException(TicketError error, Exception inner): base(error.ToString(), inner)
		{
			this.strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			this.iEventID       = (int)error;
		}

		/// <summary>
		/// The free text goes into the key as given and always reports event 7401.
		/// </summary>
		public TicketException(string error): base(error.ToString())
		{
			this.strLocalizedID = LocalizedPrefix + '.' + error;
			this.iEventID       = 7401;
		}

		public TicketException(string error, Exception inner): base(error.ToString(), inner)
		{
			this.strLocalizedID = LocalizedPrefix + '.' + error;
			this.iEventID       = 7401;
		}

		protected TicketException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
	}
}
