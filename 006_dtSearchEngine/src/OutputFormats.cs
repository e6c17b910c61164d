namespace dtSearch.Engine
{
	/// <summary>
	/// The form of FileConverter's output; the value is the type id of that format.
	/// </summary>
	public enum OutputFormats : int
	{
		itUTF8 = 238,
	}
}
