/*
 * Wraps an ArrayList behind Java Vector method names. Indices are zero-based, and an out-of-range
 * index makes ArrayList throw ArgumentOutOfRangeException.
 */
using System;
using System.Collections;
using System.Text;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Vector
	/// </summary>
	internal class JavaVector
	{
		/// <summary>
		/// Internal data structure that contains all elements.
		/// </summary>
		private System.Collections.ArrayList m_elements = new System.Collections.ArrayList();

		
		internal JavaVector()
		{
		}
		

		internal int size()
		{
			return m_elements.Count; 
		}


		internal void addElement(object o)
		{
			m_elements.Add(o);
		}

		
		internal bool contains(object o)
		{
			// ArrayList.Contains compares with Equals, so JavaString items match by text rather
			// than by reference.
			return m_elements.Contains(o);
		}


		internal object elementAt(int index)
		{
			return m_elements[index];
		}


		internal void removeElementAt(int index)
		{
			m_elements.RemoveAt(index);
		}

		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('[');
			
			// Produces the form "[a, b, c]", and an empty vector prints "[]". ToString is called
			// on each element, so every element must be non-null.
			for (int i=0; i<m_elements.Count; i++)
			{
				if (i > 0) sb.Append(", ");
				sb.Append(m_elements[i].ToString());
			}

			sb.Append(']');

			return sb.ToString();
		}
	}
}
