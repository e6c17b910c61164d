using System;
using System.IO;
using System.Diagnostics;

namespace MapiTools
{
	/// <summary>
	/// The conversion half of the MAPI converter. MAPI and Redemption are Windows-only and cannot be
	/// had here, so the logon and session steps have nothing to open and the EML to MSG conversion
	/// is done by MsgKit, a managed writer of Outlook .msg files.
	/// </summary>
	public partial class MailConverter
	{
		private const int S_OK = 0;
		private const int E_FAIL = unchecked((int)0x80004005);

		/// <summary>
		/// No MAPI subsystem to log on to: MsgKit writes .msg files without a profile.
		/// </summary>
		int MapiLogon()
		{
			return S_OK;
		}

		/// <summary>
		/// Checks that the converter library can be loaded; E_FAIL when it is missing.
		/// </summary>
		int LoadRedemption()
		{
			try
			{
				Type converter = typeof(MsgKit.Converter);
				Trace.WriteLine("Using " + converter.Assembly.GetName().Name + " for EML to MSG conversion", _cat);
				return S_OK;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: cannot load MsgKit: " + e.Message, _cat);
				return E_FAIL;
			}
		}

		/// <summary>
		/// Nothing was opened by MapiLogon.
		/// </summary>
		void MapiLogoff()
		{
			unsafe
			{
				session = null;
			}
		}

		/// <summary>
		/// Converts an RFC 822 file into an Outlook .msg file. The .msg file is replaced when it
		/// exists.
		/// </summary>
		/// <param name="emlFile">the RFC 822 source</param>
		/// <param name="msgFile">the .msg file to write</param>
		public void ConvertEmlToMsg(string emlFile, string msgFile)
		{
			if (!File.Exists(emlFile))
				throw new FileNotFoundException("EML file not found", emlFile);

			Trace.WriteLine("Converting [" + emlFile + "] to [" + msgFile + "]", _cat);
			if (File.Exists(msgFile))
				File.Delete(msgFile);
			MsgKit.Converter.ConvertEmlToMsg(emlFile, msgFile);
		}
	}
}
