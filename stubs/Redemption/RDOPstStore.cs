// Stand-in for Redemption's RDOPstStore (see MailStore.cs): a PST file is a zip archive of the
// store's folder tree, opened into a work folder and written back at logoff.
using System;
using System.IO;
using System.IO.Compression;

namespace Redemption
{
	public class RDOPstStore : RDOStore
	{
		private readonly string pstPath;

		internal RDOPstStore(string pstPath, string displayName)
			: base(Path.Combine(Path.GetTempPath(), "pst_" + Guid.NewGuid().ToString("N")),
				string.IsNullOrEmpty(displayName) ? Path.GetFileNameWithoutExtension(pstPath) : displayName, true, null)
		{
			this.pstPath = Path.GetFullPath(pstPath);
			Directory.CreateDirectory(Root);
			if (File.Exists(this.pstPath) && new FileInfo(this.pstPath).Length > 0)
			{
				try
				{
					ZipFile.ExtractToDirectory(this.pstPath, Root);
				}
				catch (InvalidDataException e)
				{
					Directory.Delete(Root, true);
					throw new System.Runtime.InteropServices.COMException("MAPI_E_CORRUPT_DATA: " + pstPath + " is not a personal folders file: " + e.Message,
						unchecked((int)0x8004011B));
				}
			}
			Directory.CreateDirectory(Path.Combine(Root, "Inbox"));
			Directory.CreateDirectory(Path.Combine(Root, "Sent Items"));
			Write();
		}

		internal override string RootName
		{
			get { return "Top of Personal Folders"; }
		}

		public string PstPath
		{
			get { return pstPath; }
		}

		private void Write()
		{
			string temp = pstPath + ".writing";
			if (File.Exists(temp))
				File.Delete(temp);
			ZipFile.CreateFromDirectory(Root, temp);
			if (File.Exists(pstPath))
				File.Delete(pstPath);
			File.Move(temp, pstPath);
		}

		internal override void Close()
		{
			string work = Root;
			try
			{
				if (Directory.Exists(Path.GetDirectoryName(pstPath)))
					Write();
			}
			finally
			{
				Directory.Delete(work, true);
				base.Close();
			}
		}
	}
}
