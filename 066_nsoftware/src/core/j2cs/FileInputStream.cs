/*
 * Opens an existing file read-only and stores it as the jv stream of ips62c23k. An access-denied
 * error is rethrown as IOException, keeping only its message.
 */
using System;
using System.IO;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// FileInputStream
	/// </summary>
	internal class FileInputStream : ips62c23k
	{
    /// <param name="path"></param>
    internal FileInputStream(String path)
    {
      try
      {
        jv = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
      }
      catch (System.UnauthorizedAccessException e)
      {
        throw new System.IO.IOException(e.Message);
      }
    }
	}
}
