/*
 * Exception for this data-source layer whose localization key is "ERROR.DS." plus an error name
 * and whose event ID comes from DSError. For example, DSError.BuilderNotFound gives the key
 * "ERROR.DS.BuilderNotFound" and the enum's integer as the event ID. String constructors take any
 * name, but their event ID is always DSError.Unknown.
 */
using System;
using LANDETRO.Common;
using System.Runtime.Serialization;

namespace BradaTro.Exceptions
{
	[Serializable]
	public class DSException : LocalizedException
	{
		protected string LocalizedPrefix
		{
			get { return "ERROR.DS"; }
		}

		public DSException() : base(DSError.Unknown.ToString())
		{
			this.strLocalizedID = this.LocalizedPrefix + '.' + DSError.Unknown.ToString();
			this.iEventID = (int)BradaTro.Exceptions.DSError.Unknown;
		}

		public DSException(DSError error) : base(error.ToString())
		{
			this.strLocalizedID = this.LocalizedPrefix + '.' + error.ToString();
			this.iEventID = (int)error; 
		}

		public DSException(DSError error, Exception inner) : base(error.ToString(), inner)
		{
			this.strLocalizedID = this.LocalizedPrefix + '.' + error.ToString();
			this.iEventID = (int)error;
		}

		/// <summary>
		/// The free-form string goes into the key as given, so "Foo" yields "ERROR.DS.Foo" with no
		/// check against DSError.
		/// </summary>
		public DSException(string error) : base(error.ToString())
		{
			this.strLocalizedID = this.LocalizedPrefix + '.' + error;
			this.iEventID = (int)BradaTro.Exceptions.DSError.Unknown; 
		}

		public DSException(string error, Exception inner) : base(error.ToString(), inner)
		{
			this.strLocalizedID = this.LocalizedPrefix + '.' + error;
			this.iEventID = (int)BradaTro.Exceptions.DSError.Unknown; 
		}

		/// <summary>
		/// Deserialization constructor; all state is restored by the base class.
		/// </summary>
		protected DSException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}
	}
}
