using System;
using System.IO;

namespace Search.Tests
{
	internal sealed class TempDir : IDisposable
	{
		internal readonly string Path;

		internal TempDir()
		{
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "searchtests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path);
		}

		public void Dispose()
		{
			try
			{
				Directory.Delete(Path, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
