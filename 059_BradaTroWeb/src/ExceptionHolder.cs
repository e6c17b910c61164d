namespace BradaTro.Web
{
	/// <summary>
	/// Holds details for an exception
	/// </summary>
	/// <remarks>
	/// Since exceptions can't be serialized it will be converted to this class
	/// Details will contain localized error-message
	/// ErrorCode will contain BradaTro event-log error-code, or HttpStatusCode
	/// </remarks>
	public class ExceptionHolder
	{
		private string details=null;
		/// <summary>
		/// Zero means no code was set; the parameterless constructor leaves it and Details null.
		/// </summary>
		private int errorCode = 0;

		#region Properties

		public string Details
		{
			get
			{
				return this.details;
			}
			set
			{
				this.details = value;
			}
		}

		public int ErrorCode
		{
			get
			{
				return this.errorCode;
			}
			set
			{
				this.errorCode = value;
			}
		}
		#endregion


		/// <summary>
		/// Default constructor needed for serialization purposes
		/// </summary>
		public ExceptionHolder()
		{
		}

		/// <summary>
		/// Similar to sending an Verbosed exception
		/// </summary>
		public ExceptionHolder(int errorCode, string details)
		{
			this.errorCode = errorCode;
			this.details = details;
		}
	}
}
