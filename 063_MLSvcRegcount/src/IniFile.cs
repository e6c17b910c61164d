//---------------------------------------------------------
//
// A wrapper for Win32 INI functions
//
//---------------------------------------------------------

using System.Resources;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace ML.Svc.Regcount
{
	internal class IniFile
	{
		/// <summary>
		/// These imports use the default ANSI marshalling, so section, key and file names are
		/// passed as ANSI strings.
		/// </summary>
		[DllImport ("Kernel32.dll")] 
		private static extern bool  WritePrivateProfileString (string section, string key, string val, string filename);

		[DllImport ("Kernel32.dll")]
		private static extern int   GetPrivateProfileInt (string section, string key, int dflt, string filename);

		[DllImport ("Kernel32.dll")]
		private static extern int   GetPrivateProfileString (string section, string key, string dflt, StringBuilder buf, int nBufLen, string filename);

		private Hashtable settings = new Hashtable ();
		private string iniFileName;
		/// <summary>
		/// Used until Section is set; every read and write applies to the current section only.
		/// </summary>
		private string currentSection = "Settings";

		public IniFile ( string fn)
		{
			iniFileName = fn;
		}

		public string Section 
		{
			set { currentSection = value; }
			get { return  currentSection; }
		}

		public int GetIntVal (string key, int dflt)
		{
			// Returns the default when the key is missing or does not start with a number.
			return GetPrivateProfileInt (currentSection, key, dflt, iniFileName);
		}

		public string GetStrVal (string key, string dflt)
		{	StringBuilder sb = new StringBuilder (256);
			// A relative file name is looked up in the Windows directory, not the current
			// directory.
			GetPrivateProfileString (currentSection, key, dflt, sb, sb.Capacity, iniFileName);

			return  sb.ToString ();
		}

		public void SetVal (string key, string val)
		{
			WritePrivateProfileString (currentSection, key, val, iniFileName);
		}

		public void SetVal (string key, int val)
		{
			WritePrivateProfileString (currentSection, key, val.ToString (), iniFileName);
		}
	}
}
