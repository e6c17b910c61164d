// Stand-in for the COM class CHTMLScrubberClass of the LANDETRO HTML scrubber (a native COM component that is
// not available). Config records the settings files; ScrubSpec reads HTML from one IStream, removes scripts and
// other unsafe constructs with the HtmlSanitizer package and writes the result to the other IStream.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace LANDETRO.Utils
{
	/// <summary>
	/// HTML scrubber (stand-in for the COM component).
	/// </summary>
	public class CHTMLScrubberClass
	{
		private string _configFile;
		private string _iniFile;

		/// <summary>
		/// Configures the scrubber from the XML settings file and the ini file.
		/// </summary>
		public void Config(string xml, string ini)
		{
			if (string.IsNullOrEmpty(xml) || !File.Exists(xml))
				throw new COMException("Scrubber configuration file not found: " + xml);
			_configFile = xml;
			_iniFile = ini;
		}

		/// <summary>
		/// Scrubs the HTML in <paramref name="input"/> into <paramref name="output"/>. Returns nonzero on success.
		/// </summary>
		public int ScrubSpec(IStream input, IStream output, string spec)
		{
			if (input == null || output == null) return 0;
			string html = Encoding.UTF8.GetString(ReadAll(input));
			var sanitizer = new Ganss.Xss.HtmlSanitizer();
			if (_configFile != null && Path.GetFileNameWithoutExtension(_configFile).EndsWith("noimages", StringComparison.OrdinalIgnoreCase))
				sanitizer.AllowedTags.Remove("img");
			string clean = sanitizer.Sanitize(html);
			byte[] bytes = Encoding.UTF8.GetBytes(clean);
			output.Write(bytes, bytes.Length, IntPtr.Zero);
			return 1;
		}

		private static byte[] ReadAll(IStream stream)
		{
			var ms = new MemoryStream();
			byte[] buffer = new byte[8192];
			IntPtr pRead = Marshal.AllocHGlobal(sizeof(int));
			try
			{
				while (true)
				{
					stream.Read(buffer, buffer.Length, pRead);
					int read = Marshal.ReadInt32(pRead);
					if (read <= 0) break;
					ms.Write(buffer, 0, read);
				}
			}
			finally
			{
				Marshal.FreeHGlobal(pRead);
			}
			return ms.ToArray();
		}
	}
}
