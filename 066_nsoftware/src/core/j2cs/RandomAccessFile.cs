/*
 * Opens a file stream in one of three Java-style modes and offers Java-style reads. read returns
 * -1 at end of file instead of 0, and readLine collects bytes up to a line terminator. Any mode
 * other than "r", "w" or "rw", or an access-denied error, surfaces as IOException.
 */
using System;
using System.IO;
using nsoftware.core.j2cs;

namespace nsoftware.core.j2cs
{
  	/// <summary>
  	/// RandomAccessFile
  	/// </summary>
  	internal class RandomAccessFile
  	{
			private System.IO.FileStream input;
			
	
			private void init(JavaString name, JavaString mode)
			{
				try
				{
					// "r" opens an existing file read-only. "w" uses File.OpenWrite, which opens
					// or creates the file without truncating it. "rw" opens or creates the file
					// for both reading and writing.
					if (mode.equals("r"))
					{
            input = System.IO.File.OpenRead(JavaString.toJava(name));
					}
					else if (mode.equals("w"))
					{
						input = System.IO.File.OpenWrite(JavaString.toJava(name));
					}
					else if (mode.equals("rw"))
					{
						input = System.IO.File.Open(JavaString.toJava(name), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
					} 
					else 
					{
						throw new System.IO.IOException("Invalid argument to RandomAccessFile constructor.");
					}
				}
				catch (System.UnauthorizedAccessException e)
				{
					throw new System.IO.IOException(e.Message);
				}	
			}

      internal RandomAccessFile(JavaString name, JavaString mode)
			{
				init(name, mode);
			}
	
	
			/// <summary>
			/// Close
			/// </summary>
			public void close()
			{
        input.Close();
			}

			/// <param name="buf"></param>
			/// <returns></returns>
			public int read(byte[] buf)
			{
				return read(buf, 0, buf.Length);
			}
	

		

			/// <param name="buf"></param>
			/// <param name="offset"></param>
			/// <param name="length"></param>
			/// <returns></returns>
			public virtual int read(byte[] buf, int offset, int length)
			{
          // A zero-length request returns 0 before the stream is touched. Because Stream.Read
          // returns 0 only at end of file, and that 0 is mapped to -1, a return of 0 never means
          // end of file.
          if (length == 0)
          {
            return 0;
          }

          int bytesRead = input.Read(buf, offset, length);
          return ( bytesRead == 0) ? -1 : bytesRead;
      }


			/// <returns></returns>
			public virtual String readLine()
			{
        ips62c23bt temp = new ips62c23bt();
        int aChar = -1;
        // Reads one byte at a time until end of file, CR or LF. The terminator itself is not
        // stored.
        while ((aChar = input.ReadByte()) != -1 && aChar != '\r' && aChar != '\n')
        {
          temp.a((byte)aChar);
        }
        
        // After a CR, one more byte is read. An LF is consumed as part of CRLF; any other byte is
        // pushed back by moving Position back one. For example, "a\rb" yields "a" and then "b". At
        // end of file the position is left alone.
        if (aChar == '\r')
        {
        	  int loc_tmp;
          if( (loc_tmp = input.ReadByte()) != '\n' && loc_tmp != -1)
          {
            input.Position = input.Position - 1;
          }
        }

        return JavaString.toJava(ips62c23a0.b(temp.d()));
			}

	  }
}
