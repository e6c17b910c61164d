namespace BradaTro.Exceptions
{
	///<summary>
	/// The different types of TicketErrors
	///</summary>
	public enum TicketError: int
	{		
		/// <summary>
		/// Zero is outside the 7401..7499 range reserved for this service.
		/// </summary>
		Empty						= 0,

		Unknown						= 7401,
		LoadFailed					= 7402,
		SaveFailed					= 7403,
		CreateFailed				= 7404,
		GetFailed					= 7405,
	}
}
