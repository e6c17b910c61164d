using System;
using System.IO;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// File.
	/// This abstract pathname
	/// may be either absolute or relative to the current working directory.
	/// </summary>
	internal class JavaFile
	{
		/// <summary>
		/// If defined, this is the underlying file.
		/// </summary>
		private System.IO.FileInfo m_file;
		/// <summary>
		/// Path bring represented by this object.
		/// </summary>
		private string m_path;
		/// <summary>
		/// Represents a FileNotFoundException object.
		/// </summary>
		private System.IO.FileNotFoundException m_exception = null;


		/// <param name="path"></param>	
		internal JavaFile(string path)
		{
			m_path = path;

			// An empty path leaves m_file null, so exists and isDirectory return false and getName
			// throws.
			if (path.Equals(""))
			{
				m_file = null;
			} 
			else
			{
				try
				{
					
					// FileInfo rejects malformed paths; any such failure is swallowed and treated
					// like a missing file.
					m_file = new System.IO.FileInfo(path);
				}
				catch (Exception)   //catches any exceptions typically due to user inputting a bad filename
				{
					m_file = null;
				}
			}

			// Create a FileNotFoundException object, in case a later call finds no file.
			m_exception = new FileNotFoundException("File " + path + " not found.");
		}




		/// <summary>
		/// Tests whether the file this object represents exists on the .NET file system.
		/// </summary>
		/// <returns>True if this file exists, false if it doesn't.</returns>
		internal bool exists()
		{
			// FileInfo.Exists is false for directories, so a directory is checked separately.
			if (m_file == null) return false;
			else
				return (m_file.Exists == true || isDirectory());
		}


		/// <summary>
		/// Deletes the file or directory this object represents.
		/// </summary>
		/// <returns>True if the operation succeeded, false if it did not.</returns>
		internal bool delete()
		{
			// A null m_file also lands in the catch, so delete returns false instead of throwing.
			try
			{
				if (isDirectory())
				{
					// Directory.Delete without the recursive flag fails on a non-empty directory,
					// which returns false.
					Directory.Delete(m_file.FullName);
				}
				else
				{
					m_file.Delete();
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
        }



		/// <summary>
		/// Returns the full name of this file.
		/// </summary>
		/// <returns>A JavaString "name" object.</returns>
		internal JavaString getName()
		{
			if (m_file == null)
				throw m_exception;
			
			return JavaString.fromJava( m_file.FullName );
		}


        /// <summary>
        /// Returns a Path string of  this File.
        /// </summary>
        internal string getPath()
        {
            // Throws NullReferenceException when the path was empty or invalid, unlike getName.
            return m_file.FullName;
        }


		/// <summary>
		/// Tests whether the path name this object represents is a directory.
		/// </summary>
		/// <returns>True if it is, false if it isn't.</returns>
		internal bool isDirectory()
		{
			if (m_file == null) return false;
			return Directory.Exists(m_file.FullName);
		}


		/// <summary>
		/// Return all the entries within a given directory.
		/// </summary>
		/// <returns>Directory entries of the File object's pathname filtered by a certain file type (filename filter in Java)</returns>
		/// <param name="filter">File type to filter by. (Reference ips62c23r for more info)</param>
		internal JavaString[] listFiles(ips62c23r filter)
		{
			try
			{
				//get all entries in the directory
				String[] entries = Directory.GetFileSystemEntries(m_file.FullName);
  
				//filter, if we need to
				System.Collections.ArrayList accepted = new System.Collections.ArrayList();

				for (int i=0; i<entries.Length; i++)
				{
					JavaString entryJavaStyle = new JavaString(entries[i]);
					
					//Take part of the string
					//Ex. c:\\folder\\folder2 is the string.
					//Get the last \\ then substring to folder2
					int lastSlash = entryJavaStyle.lastIndexOf('/');
					entryJavaStyle = JavaString.fromJava( entryJavaStyle.substring(lastSlash+1) );
					int lastBackSlash = entryJavaStyle.lastIndexOf('\\');
					entryJavaStyle = JavaString.fromJava( entryJavaStyle.substring(lastBackSlash+1) );

					if (filter.ar(this, entryJavaStyle))
					{
						accepted.Add(entryJavaStyle);
					}
				}

				//convert the accepted ArrayList into an array
				JavaString[] acceptedPaths = new JavaString[accepted.Count];
				
				for (int i=0; i<acceptedPaths.Length; i++)
				{
					acceptedPaths[i] = (JavaString)accepted[i];
				}

				return acceptedPaths;
			}
			catch (Exception)
			{
				// Any failure, including a null filter or a missing directory, yields null rather
				// than an empty array.
				return null;
			}
		}




		/// <summary>
		/// Renames the file this object represents.
		/// </summary>
		/// <param name="dest">The file object representing the new path.</param>
		/// <returns>True if the operation succeeded, false if it did not.</returns>
		internal bool renameTo(JavaFile dest)
		{
			try
			{
				//not sure of compatibility with java since .Net cannot rename to an existing file.
				m_file.MoveTo( JavaString.toJava(dest.getName()) );
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Creates an empty temporary file.
		/// </summary>
		/// <param name="dirPath">Path of the directory to store the temp file.</param>
		/// <returns>A temporary file.</returns>
		internal static JavaFile createTempFile(String dirPath)
		{
			if (dirPath != null && dirPath.Length > 0)
			{
				//.net doesn't support specification of a temp dir, so create a .net temp file first
				string tempPath = System.IO.Path.GetTempFileName();

				//append the directory to the temp path				
				if (!dirPath.EndsWith(@"/"))
					dirPath += @"/";

				// E.g. "C:\work" plus temp name "tmp1A2.tmp" gives "C:\work/tmp1A2.tmp".
				dirPath = dirPath + new System.IO.FileInfo(tempPath).Name;

				//move the .net temp file to the user specified location
				System.IO.File.Move(tempPath, dirPath);
			}
			else
				dirPath = System.IO.Path.GetTempFileName();

			return new JavaFile(dirPath);
		}

        /// <summary>
        /// Returns the file Directory Separator char for the current platform as a string.
        /// </summary>
        /// <returns>The file Directory Separator char.</returns>
        public static String getSeparator()
            {
            return System.String.Concat("", System.IO.Path.DirectorySeparatorChar);
            }


    }
}
