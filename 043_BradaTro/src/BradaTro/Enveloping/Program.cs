/*
 * Declares a record pairing a filename with an imported flag, and an entry point that immediately
 * returns exit code zero.
 */
using System.Net.Mail;
using System.CodeDom.Compiler;
using System.Web.Hosting;

namespace BradaTro.Enveloping
{
	public struct FileInformation
	{
		public string sFilename;
		public bool bImported;
	}

	public class MainClass
	{
		public static int Main(string[] args)
		{
			return 0;
		}
	}
}
