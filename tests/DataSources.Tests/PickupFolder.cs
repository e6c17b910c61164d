using System;
using System.Collections.Generic;
using System.IO;
using BradaTro.DS;

namespace DataSources.Tests
{
	/// <summary>
	/// A stream provider over a folder, the way the scheduler's pickup folder works: a message is
	/// written to a .tmp file, committed by renaming it to .raw, or rolled back by deleting it.
	/// </summary>
	internal class PickupFolder : IStreamProvider
	{
		public readonly string Folder;

		public PickupFolder()
		{
			Folder = Path.Combine(Path.GetTempPath(), "pickup-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
		}

		public Stream GetNewStream()
		{
			return new FileStream(Path.Combine(Folder, Guid.NewGuid().ToString() + ".tmp"), FileMode.CreateNew, FileAccess.Write);
		}

		public Stream GetNewStream(int size)
		{
			return GetNewStream();
		}

		public void CommitStream(Stream stream)
		{
			string name = ((FileStream)stream).Name;
			stream.Close();
			File.Move(name, Path.ChangeExtension(name, ".raw"));
		}

		public void RollbackStream(Stream stream)
		{
			string name = ((FileStream)stream).Name;
			stream.Close();
			File.Delete(name);
		}

		/// <summary>The committed messages.</summary>
		public List<byte[]> Messages()
		{
			List<byte[]> messages = new List<byte[]>();
			foreach (string file in Directory.GetFiles(Folder, "*.raw"))
				messages.Add(File.ReadAllBytes(file));
			return messages;
		}

		public int Leftovers()
		{
			return Directory.GetFiles(Folder, "*.tmp").Length;
		}
	}
}
