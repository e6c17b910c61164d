namespace BradaTro.Exceptions
{
	/// <summary>
	/// Pool Id's to be used for logging pool plug-in exceptions.
	/// </summary>
	public enum PoolError
	{
		Empty = 0,
		/// <summary>
		/// The numeric values are used as event IDs in the exception constructors, so changing them
		/// changes the logged IDs.
		/// </summary>
		Unknown = 6600,
		SettingsLoadFailed = 6601,
		InitFailed = 6602,
		PoolFailed = 6603
	}
}
