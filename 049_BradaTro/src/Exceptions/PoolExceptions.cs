using System;
using System.Runtime.Serialization;

namespace BradaTro.Exceptions
{
    ///<summary>
    /// Exception
    ///</summary>
	[Serializable]
	public class PoolExceptions : LANDETRO.Common.LocalizedException
	{
		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public PoolExceptions() : base(PoolError.Unknown.ToString())
		{
			// The localized ID is the "ERROR.Pool" prefix plus the error name, for example
			// "ERROR.Pool.PoolFailed", and the event ID is the numeric enum value.
			strLocalizedID = PoolLocalizedPrefix + '.' + PoolError.Unknown.ToString();
			iEventID = (int)PoolError.Unknown;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">error string</param>
		public PoolExceptions(PoolError error) : base(error.ToString())
		{
			strLocalizedID = PoolLocalizedPrefix + '.' + error.ToString();
			iEventID = (int)error;
		}

		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">error string</param>
		/// <param name="inner">Exception object</param>
		public PoolExceptions(PoolError error, Exception inner) : base(error.ToString(), inner)
		{
			strLocalizedID = PoolLocalizedPrefix + '.' + error.ToString();
			iEventID = (int)error;
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">error string</param>
		public PoolExceptions(string error) : base(error.ToString())
		{
			// The string is used as given in the ID, while the event ID stays Unknown.
			strLocalizedID = PoolLocalizedPrefix + '.' + (string)error;
			iEventID = (int)PoolError.Unknown;
		}

		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">error string</param>
		/// <param name="inner">Exception object</param>
		public PoolExceptions(string error, Exception inner) : base(error.ToString(), inner)
		{
			strLocalizedID = PoolLocalizedPrefix + '.' + (string)error;
			iEventID = (int)PoolError.Unknown;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="info">Serialization info object</param>
		/// <param name="context">streaming context</param>
        protected PoolExceptions(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Properties
		/// <summary>
		/// Localized prefix
		/// </summary>
		protected string PoolLocalizedPrefix
		{
			// Shared prefix for every pool error's localized resource ID.
			get
			{
				return "ERROR.Pool";
			}
		}
		#endregion

	}
}
