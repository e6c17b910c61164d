using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Reads and writes the product's registry values. The product's key under HKEY_LOCAL_MACHINE
    /// is named by an ini file ("[registrykey]" section, "usekey" value), so several installs
    /// can live side by side; relPath names a subkey below it ("" for the key itself). The
    /// machine is the local one unless another machine name is given.
    /// </summary>
    public class LANDETRORegistry : IDisposable
    {
        private const string _cat = "LANDETRORegistry";

        private RegistryKey baseKey;
        private readonly string keyPath;
        private readonly bool remote;

        public LANDETRORegistry(string reginifile)
            : this(reginifile, null)
        {
        }

        public LANDETRORegistry(string reginifile, string machineName)
        {
            keyPath = ReadIniValue(reginifile, "registrykey", "usekey", String.Empty);
            if (String.IsNullOrEmpty(keyPath))
                throw new InvalidOperationException("No registry key given in " + reginifile);

            if (String.IsNullOrEmpty(machineName) || machineName == "." ||
                String.Compare(machineName, "localhost", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                baseKey = Registry.LocalMachine;
            }
            else
            {
                baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, machineName);
                remote = true;
            }
            Trace.WriteLine("Using key " + keyPath + (remote ? " on " + machineName : ""), _cat);
        }

        public int GetIntVal(string relPath, string key)
        {
            return Convert.ToInt32(GetValue(relPath, key));
        }

        public string GetStringVal(string relPath, string key)
        {
            return GetValue(relPath, key).ToString();
        }

        public byte[] GetBinaryVal(string relPath, string key)
        {
            object value = GetValue(relPath, key);
            byte[] bytes = value as byte[];
            if (bytes == null)
                throw new InvalidCastException("Registry value " + key + " is not binary");
            return bytes;
        }

        public void SetIntVal(string relPath, string key, int value)
        {
            SetValue(relPath, key, value, RegistryValueKind.DWord);
        }

        public void SetStringVal(string relPath, string key, string value)
        {
            SetValue(relPath, key, value ?? String.Empty, RegistryValueKind.String);
        }

        public void SetBinaryVal(string relPath, string key, byte[] value)
        {
            SetValue(relPath, key, value, RegistryValueKind.Binary);
        }

        public void Dispose()
        {
            if (remote && baseKey != null)
                baseKey.Close();
            baseKey = null;
        }

        private string FullPath(string relPath)
        {
            if (String.IsNullOrEmpty(relPath))
                return keyPath;
            return keyPath.TrimEnd('\\') + "\\" + relPath.TrimStart('\\');
        }

        private object GetValue(string relPath, string key)
        {
            if (baseKey == null)
                throw new ObjectDisposedException(_cat);
            string path = FullPath(relPath);
            using (RegistryKey regKey = baseKey.OpenSubKey(path))
            {
                if (regKey == null)
                    throw new ArgumentException("Registry key not found: " + path, "relPath");
                object value = regKey.GetValue(key);
                if (value == null)
                    throw new ArgumentException("Registry value not found: " + path + "\\" + key, "key");
                return value;
            }
        }

        private void SetValue(string relPath, string key, object value, RegistryValueKind kind)
        {
            if (baseKey == null)
                throw new ObjectDisposedException(_cat);
            string path = FullPath(relPath);
            using (RegistryKey regKey = baseKey.CreateSubKey(path))
            {
                regKey.SetValue(key, value, kind);
            }
        }

        /// <summary>
        /// Reads one value of an ini file the way GetPrivateProfileString does: section and key
        /// names ignore case, the value is trimmed and loses surrounding quotes, and a missing
        /// file, section or key gives the default.
        /// </summary>
        private static string ReadIniValue(string file, string section, string key, string dflt)
        {
            if (!File.Exists(file) && Path.DirectorySeparatorChar != '\\' && file.IndexOf('\\') >= 0)
                file = file.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(file))
            {
                Trace.WriteLine("Warning: ini file not found: " + file, _cat);
                return dflt;
            }
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';')
                    continue;
                if (line[0] == '[')
                {
                    int end = line.IndexOf(']');
                    string name = end > 0 ? line.Substring(1, end - 1).Trim() : line.Substring(1).Trim();
                    inSection = String.Compare(name, section, StringComparison.OrdinalIgnoreCase) == 0;
                    continue;
                }
                if (!inSection)
                    continue;
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;
                if (String.Compare(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                string value = line.Substring(eq + 1).Trim();
                if (value.Length >= 2 && ((value[0] == '"' && value[value.Length - 1] == '"') ||
                    (value[0] == '\'' && value[value.Length - 1] == '\'')))
                {
                    value = value.Substring(1, value.Length - 2);
                }
                return value;
            }
            return dflt;
        }
    }
}
