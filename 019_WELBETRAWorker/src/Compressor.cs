/*
 * Gzip-compresses a single file into a sibling file with the .emc extension, which the worker does
 * to an envelope's source before sorting it. The data is streamed through a fixed buffer, and an
 * existing .emc file is never overwritten.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;

namespace WELBETRA.Worker {
	class Compressor	{

		#region Public Interface
		/// <summary>
		/// Returns true only after the whole file has been copied, and false when the name is
		/// empty, the source is missing or the target already exists. Exceptions from opening or
		/// copying are not caught here, so they reach the caller after the streams are closed.
		/// </summary>
		public static bool Compress(string filename) {
			Trace.WriteLine("Compressing file " + filename, Globals.CATEGORY);

			bool returnValue = false;

			// For a source queue\a.eml the target is queue\a.emc.
			string destinationFion = Path.ChangeExtension(filename, "emc");
			if (filename != null && filename.CompareTo(string.Empty) != 0 && File.Exists(filename) && File.Exists(destinationFion) == false) {
				FileStream sourceFile = null;
				FileStream destinationFile = null;
				GZipStream compStream = null;
				
				try {

					sourceFile = new FileStream(filename, FileMode.Open);
					destinationFile = new FileStream(destinationFion, FileMode.Create);
					compStream = new GZipStream(destinationFile, CompressionMode.Compress);

					byte[] buffer = new byte[81920];  // read/write 80K blocks at a time
					int count = 0;  // bytes read or written per cycle

					// do the copy: read, compress and write cycles
					do {

						count = sourceFile.Read(buffer, 0, buffer.Length);
						compStream.Write(buffer, 0, count);

					} while (count > 0);

					Trace.WriteLine("Compression complete.", Globals.CATEGORY);
					returnValue = true;

				}
				finally {
					//close the open objects...
					if(sourceFile != null) {
						sourceFile.Close();
						sourceFile.Dispose();
					}
					if(compStream != null) {
						compStream.Close();
						compStream.Dispose();
						if(destinationFile != null) {
							destinationFile.Dispose();
						}
					}
				}
			}
			else if (filename != null) {
				if(File.Exists(filename) == false) {
					Trace.WriteLine("warning: " + filename + " does not exists.", Globals.CATEGORY);
				}
				else if(File.Exists(destinationFion) == true) {
					Trace.WriteLine("warning: " + destinationFion + " already exists.", Globals.CATEGORY);
				}
			}

			return returnValue;
		}

		#endregion

	}
}
