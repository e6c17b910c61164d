/*
 * Defines the DAL error codes and an exception that turns a code into a localized message ID and a
 * numeric event ID. Every constructor except the serialization one sets the inherited
 * strLocalizedID and iEventID from the code or string it is given.
 */
using System;
using System.Runtime.Serialization;

using LANDETRO.Common;

namespace Store.Exceptions
{
	public enum DalError
	{
		Empty = 0,
		/// <summary>
		/// Members after Unknown count up from 3151 and become event IDs, so FactoryFailed is 3156;
		/// inserting a member here shifts every later number.
		/// </summary>
		Unknown = 3151,
		AccessDenied,
		BuilderFailed,
		BuilderNotFound,
		ConnectionFailed,
		FactoryFailed,
		UploadFailed,
		QueryFailed,
		Timeout,
		AuthenticationNotSupported,
		SourceFileNotFound,
		UnkownMetaEngine,
		DeleteFailed,
		TaggingFailed,
		UploadFailedLocked,
		MaintenanceFailed,
		UploadMessageDetailsFailed,
		UploadMessageBodyFailed,
		UploadMessageAttachmentsFailed,
		UploadMessageAddressesFailed,
		UploadMessageOwnersFailed,
		UploadMessagePolicyFailed,
		UploadMessageTagFailed,
		UploadMessageSourceFailed,
		UploadMessageHashFailed,
		OldArchiveStoreSchema,
		BadParam,
		DatabaseDeadlock,
		ConfigurationParse
	}


	[Serializable()]
		public class DalException : LocalizedException
		{
			/// <summary>
			/// Declared with new, so it hides the base member rather than overriding it; the
			/// constructors below get "ERROR.DAL" from here.
			/// </summary>
			protected new string LocalizedPrefix { get { return "ERROR.DAL"; } }

			public DalException() : base(DalError.Unknown.ToString())
			{
				this.strLocalizedID = LocalizedPrefix + '.' + DalError.Unknown.ToString();
				this.iEventID = (int)DalError.Unknown;
			}

			public DalException(DalError error) : base(error.ToString())
			{
				this.strLocalizedID = LocalizedPrefix + '.' + error.ToString();
				this.iEventID = (int)error;
			}

			/// <summary>
			/// A free-form string becomes the ID suffix, so "X" gives "ERROR.DAL.X", and the event
			/// ID falls back to Unknown, 3151.
			/// </summary>
			public DalException(string error) : base(error.ToString())
			{
				this.strLocalizedID = LocalizedPrefix + '.' + error;
				this.iEventID = (int)DalError.Unknown;
			}

			public DalException(DalError error, Exception inner) : base(error.ToString(), inner)
			{
				this.strLocalizedID = LocalizedPrefix + '.' + error.ToString();
				this.iEventID = (int)error;
			}

			/// <summary>
			/// Sets no IDs of its own and leaves the restored state to the base class.
			/// </summary>
			protected DalException(SerializationInfo info, StreamingContext context) : base(info, context) {}

			public DalException(string error, Exception inner) : base(error.ToString(), inner) 
			{
				this.strLocalizedID = LocalizedPrefix + '.' + error;
				this.iEventID = (int)DalError.Unknown;
			}
		}
}
