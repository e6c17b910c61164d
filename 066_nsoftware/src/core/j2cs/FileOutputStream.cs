/*
 * Creates a file for writing, or truncates an existing one through FileMode.Create, and stores it
 * as the jv stream. An access-denied error is rethrown as IOException with the same message.
 */
using System;
using System.IO;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// FileOutputStream
	/// </summary>
	internal class FileOutputStream : ips62c23k
	{
    /// <param name="path"></param>
    internal FileOutputStream(String path)
    {
      try
      {
        jv = new System.IO.FileStream(path, System.IO.FileMode.Create);
      }
      catch (System.UnauthorizedAccessException e)
      {
        throw new System.IO.IOException(e.Message);
      }
    }
	}
}
