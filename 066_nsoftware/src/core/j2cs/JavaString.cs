/*
 * Wraps a .NET string behind Java-style method names such as length, charAt and substring. The
 * byte constructors and getBytes use Encoding.Default, the platform's default code page, so a
 * round trip holds only for characters that encoding can represent. toJava and fromJava convert
 * between the wrapper and plain strings and pass null through unchanged.
 */
using System;
using System.Text;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Java-style string wrapper.
	/// </summary>
	internal class JavaString : IComparable
	{
   		/// <summary>
		/// String that stores the actual string data.
		/// </summary>
		private String m_str;

		internal JavaString(String str)
		{
			m_str = str;
		}
		
		internal JavaString(byte[] bytes)
		{
			m_str = Encoding.Default.GetString(bytes, 0, bytes.Length);
		}

		internal JavaString(byte[] bytes, int offset, int byteCount)
		{
			m_str = Encoding.Default.GetString(bytes, offset, byteCount);
		}

		public static String toJava(JavaString value)
		{
			return (value != null ? value.m_str : null);
		}

		public static JavaString fromJava(String value)
		{
			return (value != null ? new JavaString(value) : null);
		}

		public static JavaString concat(JavaString value, JavaString value2)
		{
			// A null operand becomes the text "null", as in Java concatenation. For example,
			// concat(null, "x") gives "nullx".
			return new JavaString((value==null ? "null" : value.m_str) + (value2==null ? "null" : value2.m_str));
		}

		#region java.lang.String methods
		internal int length()
		{
			return m_str.Length;
		}
		
		internal char charAt(int i)
		{
			return m_str[i];
		}
			
		internal String substring(int begin)
		{
			return m_str.Substring(begin);
		}
			
		internal String substring(int begin, int end)
		{
			// Java takes an end index but .NET takes a length, so end - begin is passed. For
			// example, substring(2, 5) on "abcdefg" gives "cde".
			return m_str.Substring(begin, end - begin);
		}

		internal String toUpperCase()
		{
			return m_str.ToUpper();
		}

		internal String toLowerCase()
		{
			return m_str.ToLower();
		}				

		internal JavaString trim()
		{
			return JavaString.fromJava(m_str.Trim());
		}
			
		internal int indexOf(String str)
		{
			return m_str.IndexOf(str);
		}

		internal int indexOf(String str, int i)
		{
			return m_str.IndexOf(str, i);
		}

		internal int indexOf(Char ch)
		{
			return m_str.IndexOf(ch);
		}

		internal int lastIndexOf(Char ch)
		{
			return m_str.LastIndexOf(ch);
		}
			
		internal int lastIndexOf(String str)
		{
			return m_str.LastIndexOf(str);
		}
			
		internal int lastIndexOf(String str, int i)
		{
			return m_str.LastIndexOf(str, i);
		}

		internal bool startsWith(String prefix)
		{
			return m_str.StartsWith(prefix);
		}
		
		internal bool endsWith(String suffix)
		{
			return m_str.EndsWith(suffix);
		}

		public override bool Equals(object value)
		{
			if (value is JavaString)
			{
				// Unwraps a JavaString argument so that two wrappers compare by content. A plain
				// string with the same text also compares equal to the wrapper, though
				// string.Equals returns false in the reverse direction.
				value = ((JavaString)value).m_str;
			}
			
			return m_str.Equals(value);
		}

		/// <summary>
		/// Hashes the wrapped text so that equal wrappers land in the same hash bucket, consistent
		/// with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return m_str.GetHashCode();
		}

		internal bool equals(String str)
		{
			return m_str.Equals(str);
		}

		internal bool equalsIgnoreCase(String str)
		{
			// Passing true to string.Compare ignores case and uses the current culture's rules.
			return (string.Compare(m_str, str, true) == 0);
		}

		public int CompareTo(object value)
		{
			if (value is JavaString)
			{
				// Unwraps a JavaString so ordering follows the text. Any other non-string argument
				// makes String.CompareTo throw ArgumentException.
				value = ((JavaString)value).m_str;
			}
			
			return m_str.CompareTo(value);
		}

		internal byte[] getBytes()
		{
			return Encoding.Default.GetBytes(m_str);
		}

		#endregion

		public override String ToString()
		{
			return m_str;
		}		
	}
}
