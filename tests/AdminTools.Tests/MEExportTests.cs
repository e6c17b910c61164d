using System;
using System.IO;
using MEExport.Classes;
using Xunit;

namespace AdminTools.Tests
{
	/// <summary>
	/// MEExport.exe: the pause through the archiver's stop.lck (the export itself reads MS SQL
	/// Server, which cannot run here).
	/// </summary>
	public class MEExportTests
	{
		[Fact]
		public void ReadStopLck_GivesTheReasonLineOfTheLockFile()
		{
			string dir = Path.Combine(Path.GetTempPath(), "meexport_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string lck = Path.Combine(dir, "stop.lck");
				Assert.Equal("", CGlobals.ReadStopLck(lck));
				File.WriteAllText(lck, "20240101\r\nStore is being backed up\r\n");
				Assert.Equal("Store is being backed up", CGlobals.ReadStopLck(lck));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
