//---------------------------------------------------------
//
// Utilities for registry use
//
//---------------------------------------------------------

namespace ML.Svc.Regcount
{
	using Microsoft.Win32;

	internal class LANDETRORegistry	
	{
		/// <summary>
		/// Base key under HKEY_LOCAL_MACHINE, opened read-only; null when the named key is absent.
		/// </summary>
		private RegistryKey regKey = null;

		public LANDETRORegistry(string  reginifile)
		{
			IniFile ini = new IniFile( reginifile);
			ini.Section = "registrykey";
			// The key path is the usekey entry of the ini file's registrykey section.
			regKey = Registry.LocalMachine.OpenSubKey( ini.GetStrVal("usekey", ""));
		}

		public int GetIntVal(string relPath, string key)
		{
			RegistryKey theKey = null;

			// An empty relPath reads straight from the base key.
			if ( relPath != "")
				theKey = regKey.OpenSubKey(relPath);
			else
				theKey = regKey;

			// Needs a DWORD value; a missing value unboxes null and throws.
			return (int) theKey.GetValue( key);
		}

		public string GetStringVal(string relPath, string key)
		{
			RegistryKey theKey = null;

			if ( relPath != "")
				theKey = regKey.OpenSubKey(relPath);
			else
				theKey = regKey;

			return theKey.GetValue( key).ToString();
		}
	}
}
