using System;
using System.IO;
using System.IO.Compression;
using System.Configuration;
using System.Diagnostics;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using BradaTro.Utilities;
using BradaTro.Ada.Security;
using Store.Dal.Elements.Email;
using Store.Exceptions;

namespace Store.Dal.Gateway.FS
{
	/// <summary>
	/// Class that acts as a GATTEWAY for Source
	/// </summary>
	public class EmailSource
	{
		/// <summary>
		/// Thread timeout
		/// </summary>
		private int commandTimeout;

		/// <summary>
		/// Root path of the binary store
		/// </summary>
		private string binaryPath;

		/// <summary>
		/// Transacted file copier
		/// </summary>
		private TransactedFileCopy tfc;

		/// <summary>
		/// Transacted file deleter
		/// </summary>
		private TransactedFileDelete tfd;

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailSource"/>
		/// class with a binary store path
		/// </summary>
		/// <param name="binPath">Root path of the binary store</param>
		/// <remarks>
		/// The command trhead timeout is validate from the configuration file
		/// and if it is invalid fixed to 2 minutes
		/// </remarks>
		public EmailSource(string binPath)
		{
			// TryParse leaves this at 0 when the setting is missing or invalid. The check below
			// then applies 120 seconds.
			int commandTimeout =  0;

			Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], 
				out commandTimeout);
			
			if (commandTimeout <= 0) commandTimeout = 120;

			Init(binPath, commandTimeout);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailSource"/>
		/// class with a binary store path and a thread timeout
		/// </summary>
		/// <param name="binPath">Root path of the binary store</param>
		/// <param name="timeout">Thread timeout</param>
		public EmailSource(string binPath, int timeout)
		{
			Init(binPath, timeout);
		}

		/// <summary>
		/// Variable initializer
		/// </summary>
		/// <param name="binPath">Root path of the binary store</param>
		private void Init(string binPath, int commandTimeout)
		{            
			this.commandTimeout = commandTimeout;
			binaryPath = binPath;
			tfc = new TransactedFileCopy();
			tfd = new TransactedFileDelete();
		}
#region AddSource Functions

		/// <summary>
		/// Adds a file
		/// </summary>
		/// <param name="messageId">Message's id</param>
		/// <param name="stream">Stream to add</param>
		/// <param name="login">User's login</param>
		/// <param name="password">User's password</param>
		/// <returns>True if source was added</returns>
		public bool AddSource(int messageId, 
			Stream stream, 
			String login, 
			String password)
		{
			bool res =  false;

			// Impersonation happens only when a login is given. Otherwise the file work runs as
			// the process identity.
			WindowsImpersonationContext wic = null;
			try
			{                
				AdaFormsIdentity currentAuth;
				
				if (login != null)
				{
					currentAuth = 
						new AdaFormsIdentity(
						login, password);                    
					wic = currentAuth.ImpersonateUser();
				}

				FSDirStructure fs = new FSDirStructure(binaryPath, messageId);
				string fileName;
				// CreatePath returns the directory and base file name for this message id. New
				// sources are always stored with the .bin extension.
				string path = fs.CreatePath(out fileName);
				string fileTempName = Path.Combine(path, fileName + ".bin");
			
				this.tfc.Copy(stream, fileTempName);

				// Only reached when the copy did not throw, so this method returns true or throws,
				// never false.
				res = true;

			}
			finally
			{
				// Reverts the identity even when the copy throws.
				if (wic != null) 
				{
					wic.Undo();
					wic.Dispose();
				}
			}
			return res;
		}

		/// <summary>
		/// Adds a file
		/// </summary>
		/// <param name="messageId">Message's id</param>
		/// <param name="fileName">File to add</param>
		/// <param name="login">User's login</param>
		/// <param name="password">User's password</param>
		/// <returns>True if source was added</returns>
		public bool AddSource(int messageId, 
			string fileName,
			String login, 
			String password)
		{
			bool res =  false;

			WindowsImpersonationContext wic = null;
			try
			{                
				AdaFormsIdentity currentAuth;
				
				if (login != null)
				{
					currentAuth = 
						new AdaFormsIdentity(
						login, password);                    
					wic = currentAuth.ImpersonateUser();
				}

				FSDirStructure fs = new FSDirStructure(binaryPath, messageId);
				string fileNameDef;
				string path = fs.CreatePath(out fileNameDef);
				string fileTempName = Path.Combine(path, fileNameDef + ".bin");
			
				// Copies the named file through the same transacted copier as the stream overload.
				this.tfc.Copy(fileName, fileTempName);

				res = true;

			}
			finally
			{
				if (wic != null) 
				{
					wic.Undo();
					wic.Dispose();
				}
			}
			return res;
		}
#endregion //AddSource Functions

#region DeleteSource

		/// <summary>
		/// Delete a file
		/// </summary>
		/// <param name="messageid">Message's id</param>
		/// <param name="login">User's login</param>
		/// <param name="password">User's password</param>
		/// <returns>True if source was deleted</returns>
		public bool DeleteSource(int messageid,                         
			String login, 
			String password)
		{
			bool res = false;
			WindowsImpersonationContext wic = null;
			try
			{                
				AdaFormsIdentity currentAuth;

				if (login != null)
				{
					currentAuth = 
						new AdaFormsIdentity(
						login, password);                    
					wic = currentAuth.ImpersonateUser();
				}

				FSDirStructure fs = new FSDirStructure(binaryPath, messageid);
				string filePath = Path.Combine(fs.AbsolutePath, 
					fs.FileName + ".bix");

				// A .bix file takes precedence. The .bin path is deleted whenever no .bix exists.
				if (!File.Exists(filePath))
				{
					filePath = Path.Combine(fs.AbsolutePath, 
						fs.FileName + ".bin");
				}

				this.tfd.Delete(filePath);

				// Only reached when the delete did not throw.
				res = true;
			}
			finally
			{
				if (wic != null) 
				{
					wic.Undo();
					wic.Dispose();
				}
			}
			return res;
		}

#endregion //DeleteSource

#region GetSourceStream Functions

		/// <summary>
		/// Get a section of binary source with a size different than zero.
		/// </summary>
		/// <param name="id">Source identifier</param>
		/// <param name="offset">Start of section to request</param>
		/// <param name="size">Length of section to request</param>
		/// <param name="login">User's login</param>
		/// <param name="password">User's password</param>
		/// <returns>Binary section with length indicated or full length
		/// but never greather than size indicated</returns>
		/// <remarks>
		/// If the size of the file is less than the requested size 
		/// (or offset) this method will return the lower section not null.
		/// </remarks>
		public byte[] GetSourceStream(
			int id,             
			int offset,
			ref int size,
			bool compressed,
			String login, 
			String password)
		{
			Trace.WriteLine(
				"(FS) GetSourceStream id: " + id,
				"EmailMessageGateway");

			int totalLength = 0;

			// Reads the stored form as it is, without decompressing.
			Stream stream = GetSourceStream(id, false, false, login, password);

			try
			{   
				if (stream != null)
				{
					totalLength = (int)stream.Length;

					Trace.WriteLine(
						"(FS) GetSourceStream. Source located: compressed=" +
						compressed + ", length=" + totalLength,
						"EmailMessageGateway");

					// Size 0 is a length probe whatever the offset. It returns an empty array, and
					// size receives the total length.
					if (size == 0)
					{
						size = totalLength;
						Trace.WriteLine(
							"(FS) GetSourceStream. Total stream length: " + 
							size, 
							"EmailMessageGateway");
                    
						return new byte[0];
					}
					else
					{
						byte[] retVal = new byte[size];
						int readSize = 0;

						// An offset past the end makes Read return 0, which gives an empty array.
						stream.Position = offset;
						readSize = stream.Read(retVal, 0, size);
						// For example, a 1000-byte file with offset 900 and size 200 returns 100
						// bytes and sets size to 1000.
						if (readSize != size)
						{
							byte[] retValTemp = new byte[readSize];
							Array.Copy(retVal, retValTemp, readSize);
							size = totalLength;
							return retValTemp;
						}
						else
						{
							size = totalLength;
							return retVal;
						}
					}
				}
				else
				{
					Trace.WriteLine(
						"(FS) GetSourceStream. Source not found. [" + id + "]",
						"EmailMessageGateway");
				}
			}
			finally
			{
				// The stream opened above is always released here, whether the call returns data,
				// a probe result or nothing.
				if (stream != null)
				{
					stream.Close();
					stream.Dispose();
				}
			}
            
			// Not found: size keeps the caller's value.
			return null;
		}


		/// <summary>
		/// Get source in a Stream object
		/// </summary>
		/// <param name="id">Source identifier</param>
		/// <param name="login">User's login</param>
		/// <param name="password">User's password</param>
		/// <returns>File flow stored in a file that was located by the source</returns>
		public Stream GetSourceStream(int id,             
			bool compressed,
			bool decompress,
			String login, 
			String password)
		{
			Trace.WriteLine(
				"(FS) GetSourceStream:Stream id: " + id,
				"EmailMessageGateway");
			string fileName = null;

			WindowsImpersonationContext wic = null;
			FileStream fsRes = null;
			bool isRetVal = false;
			string directory = (string)ConfigurationManager.
						AppSettings["TempPath"];
            
			try
			{            
				string path = Path.Combine(
					directory, 
					Guid.NewGuid().ToString() + ".bin");

				// The temp file is created before the source is looked up. The finally block
				// closes it, and so deletes it, unless it is the stream returned.
				fsRes = new FileStream(path, FileMode.Create,
					FileAccess.ReadWrite, FileShare.None, 
					8, //Little file -> small buffer
					FileOptions.DeleteOnClose);        

				Trace.WriteLine(
					"(FS) GetSourceStream:Stream. Creating temp file " +
					path, 
					"EmailMessageGateway");

				AdaFormsIdentity currentAuth;
				
				if (login != null)
				{
					currentAuth = 
						new AdaFormsIdentity(
						login, password);                    
					wic = currentAuth.ImpersonateUser();
				}

				FSDirStructure fs = new FSDirStructure(binaryPath, id);
				// A .bix file is opened with isBinary true. The .bin fallback is opened with
				// false, and both go through ENStream.
				fileName = Path.Combine(fs.AbsolutePath, fs.FileName + ".bix");
			
				bool isBinary = true;
				if (!File.Exists(fileName))
				{
					fileName = Path.ChangeExtension(fileName, "bin");
					isBinary = false;
				}

				if (File.Exists(fileName))
				{
					Trace.WriteLine(
						"(FS) GetSourceStream:Stream. Source located=" + 
						fileName +
						", compressed=" + compressed + ".", 
						"EmailMessageGateway");

					Stream fileStream = 
						new FileStream(fileName, FileMode.Open,
						FileAccess.Read, FileShare.Read);

					ENStream fileStreamEncrypt = 
						new ENStream(fileStream, isBinary);

					// Decompression happens only when both flags are set. Otherwise the ENStream
					// is returned, and the temp file is discarded.
					if (decompress)
					{
						if (compressed)
						{
							GZipStream zip = new GZipStream(fileStreamEncrypt,
													CompressionMode.Decompress);

							// Decompresses in 80 KB chunks until Read returns 0.
							byte[] decomDataA = new byte[81920];
							int counter = 0;
							do
							{
								counter = zip.Read(decomDataA, 0, 
									decomDataA.Length);
								fsRes.Write(decomDataA, 0, counter);
							} 
							while (counter > 0);
							
							zip.Close();
							fileStreamEncrypt.Close();
							fileStream.Close();

							// Keeps the finally block from closing the temp stream that is being
							// returned.
							isRetVal = true;
							// Returned positioned at the end of the written data, so readers must
							// seek to 0 first.
							return fsRes;
						}
					}
                
					return fileStreamEncrypt;
				}
				else
				{
					Trace.WriteLine(
						"(FS) GetSourceStream:Stream. Source not found. [" + 
						id + "]",
						"EmailMessageGateway");
					
					return null;
				}
			} 
			finally
			{
				// Reverts the identity before any return value reaches the caller.
				if (wic != null) 
				{
					wic.Undo();
					wic.Dispose();
				}

				if (!isRetVal && (fsRes != null))
				{
					Trace.WriteLine(
						"(FS) GetSourceStream:Stream. Temp file deleted", 
						"EmailMessageGateway");
					fsRes.Close();                    
				}
			}            
		}
#endregion //GetSourceStream
	}
}
