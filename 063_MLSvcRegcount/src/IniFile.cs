//---------------------------------------------------------
//
// A wrapper for Win32 INI functions
//
//---------------------------------------------------------

using System;
using System.Collections.Generic;
using System.IO;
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
		/// Managed readers and writer of the INI file in place of kernel32's GetPrivateProfileInt,
		/// GetPrivateProfileString and WritePrivateProfileString, which Mono does not have. Same
		/// arguments and results: sections and keys match ignoring case, values are trimmed and lose
		/// enclosing quotes, a missing file, section or key gives the default.
		/// </summary>
		private static bool  WritePrivateProfileString (string section, string key, string val, string filename)
		{
			string path = FindFile (filename);
			List<string> lines = File.Exists (path) ? new List<string> (File.ReadAllLines (path)) : new List<string> ();
			int sectionLine = -1;
			int insertAt = lines.Count;
			for (int i = 0; i < lines.Count; i++)
			{
				string name = SectionName (lines[i]);
				if (name != null)
				{
					if (sectionLine >= 0)
						break;
					if (string.Equals (name, section, StringComparison.OrdinalIgnoreCase))
						sectionLine = insertAt = i + 1;
					continue;
				}
				if (sectionLine < 0)
					continue;
				if (lines[i].Trim ().Length > 0)
					insertAt = i + 1;
				if (string.Equals (KeyName (lines[i]), key, StringComparison.OrdinalIgnoreCase))
				{
					lines[i] = key + "=" + val;
					File.WriteAllLines (path, lines.ToArray ());
					return true;
				}
			}
			if (sectionLine < 0)
			{
				lines.Add ("[" + section + "]");
				insertAt = lines.Count;
			}
			lines.Insert (insertAt, key + "=" + val);
			File.WriteAllLines (path, lines.ToArray ());
			return true;
		}

		private static int   GetPrivateProfileInt (string section, string key, int dflt, string filename)
		{
			string val = ReadValue (section, key, filename);
			if (val == null)
				return dflt;
			int digits = 0;
			while (digits < val.Length && char.IsDigit (val[digits]))
				digits++;
			int result;
			if (digits == 0 || !int.TryParse (val.Substring (0, digits), out result))
				return dflt;
			return result;
		}

		private static int   GetPrivateProfileString (string section, string key, string dflt, StringBuilder buf, int nBufLen, string filename)
		{
			string val = ReadValue (section, key, filename) ?? dflt ?? "";
			// Like the Windows call, the value is cut to fit the buffer with its terminating zero.
			if (val.Length > nBufLen - 1)
				val = val.Substring (0, Math.Max (0, nBufLen - 1));
			buf.Length = 0;
			buf.Append (val);
			return val.Length;
		}

		/// <summary>
		/// The value of key in section, or null when the file, the section or the key is missing.
		/// </summary>
		private static string ReadValue (string section, string key, string filename)
		{
			string path = FindFile (filename);
			if (!File.Exists (path))
				return null;
			bool inSection = false;
			foreach (string line in File.ReadAllLines (path))
			{
				string name = SectionName (line);
				if (name != null)
				{
					inSection = string.Equals (name, section, StringComparison.OrdinalIgnoreCase);
					continue;
				}
				if (!inSection || !string.Equals (KeyName (line), key, StringComparison.OrdinalIgnoreCase))
					continue;
				string val = line.Substring (line.IndexOf ('=') + 1).Trim ();
				if (val.Length >= 2 && (val[0] == '"' || val[0] == '\'') && val[val.Length - 1] == val[0])
					val = val.Substring (1, val.Length - 2);
				return val;
			}
			return null;
		}

		/// <summary>
		/// The name of the section a "[name]" line opens, otherwise null.
		/// </summary>
		private static string SectionName (string line)
		{
			string l = line.Trim ();
			int end = l.IndexOf (']');
			if (!l.StartsWith ("[") || end < 0)
				return null;
			return l.Substring (1, end - 1).Trim ();
		}

		/// <summary>
		/// The key of a "key=value" line, otherwise null (comments starting with ';' included).
		/// </summary>
		private static string KeyName (string line)
		{
			string l = line.Trim ();
			int eq = l.IndexOf ('=');
			if (eq <= 0 || l.StartsWith (";"))
				return null;
			return l.Substring (0, eq).Trim ();
		}

		/// <summary>
		/// The callers build Windows paths ("dir\\registrykey.ini"); where '\\' is not the separator
		/// and the file is not there under that name, it is the same path with the separator.
		/// </summary>
		private static string FindFile (string filename)
		{
			if (Path.DirectorySeparatorChar != '\\' && !File.Exists (filename))
				return filename.Replace ('\\', Path.DirectorySeparatorChar);
			return filename;
		}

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
