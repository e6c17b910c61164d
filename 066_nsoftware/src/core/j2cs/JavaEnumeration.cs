/*
 * A forward-only cursor over an ArrayList, driven by a moving index. nextElement throws
 * NoSuchElementException when the list is null or exhausted, and hasMoreElements tests the same
 * condition without advancing.
 */
using System;
using nsoftware.core.j2cs;

namespace nsoftware.core.j2cs
{
  	/// <summary>
  	/// Enumeration.
  	/// </summary>
  	internal class JavaEnumeration
    {
			private int index;
      private System.Collections.ArrayList enumerator;


      internal JavaEnumeration()
  		{
  			index = 0;
  			enumerator = null;
  		}

      public virtual object nextElement()
  		{
  			if (enumerator == null || index >= enumerator.Count)
  			{
  				throw new NoSuchElementException();
  			}

  			// The post-increment returns the current item first and then advances the index.
  			return enumerator[index++];
  		}


  		public virtual bool hasMoreElements()
  		{
  			return (enumerator != null && index < enumerator.Count);
  		}
    }
}
