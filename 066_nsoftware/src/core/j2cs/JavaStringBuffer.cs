/*
 * Accumulates text in a StringBuilder behind Java-style append calls. Each append returns the same
 * buffer, so calls can be chained. toString hands back the collected text as a JavaString.
 */
using System;
using System.Text;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Java-style string buffer.
	/// </summary>	
	internal class JavaStringBuffer
	{
		private System.Text.StringBuilder buffer;

		
		/// <param name="str"></param>
		internal JavaStringBuffer(String str) : this()
		{
			append(str);
		}


		/// <summary>
		/// Starts with a capacity of 2048 characters. The StringBuilder grows past that as needed,
		/// so the value is only an initial size.
		/// </summary>
		internal JavaStringBuffer() : this(2048)
		{
		}
		
		
		/// <param name="length"></param>
		internal JavaStringBuffer(int length)
		{
			buffer = new StringBuilder(length);
		}
		
		
		/// <param name="str"></param>
		/// <returns></returns>
		public virtual JavaStringBuffer append(String str)
		{
			buffer.Append(str);
			return this;
		}


		/// <param name="ch"></param>
		/// <returns></returns>
		public virtual JavaStringBuffer append(char ch)
		{
			buffer.Append(ch);
			return this;
		}



		/// <returns></returns>
		public JavaString toString()
		{
			return JavaString.fromJava(buffer.ToString());
		}
	}
}
