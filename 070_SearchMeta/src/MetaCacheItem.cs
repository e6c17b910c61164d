using System;
using System.Diagnostics;

namespace Search.Meta
{
	/// <summary>
	/// This class is the significant hack of this application.  The purpose of this class
	/// is to facilitate the delay of search index loading until needed by the searching
	/// process, but release of the index when the data is obsolete.
	/// </summary>
	internal sealed class MetaCacheItem : IDisposable
	{
		private object holder;
		private bool valid = false;
		private SearchFilterInfo searchFilter;
		private bool disposed = false;

		/// <summary>
		/// Assigning a new filter does not release the old one; only the filter held at disposal is
		/// released.
		/// </summary>
		public SearchFilterInfo Filter
		{
			get{ return this.searchFilter; }
			set{ this.searchFilter = value; }
		}
		
		internal object Holder
		{
			get { return this.holder; }
			set { this.holder = value; }
		}
		internal bool Valid
		{
			get { return this.valid; }
			set { this.valid = value; }
		}

		/// <summary>
		/// Holder stays null and Valid starts false until a caller sets them.
		/// </summary>
		public MetaCacheItem (SearchFilterInfo searchFilter)
		{
			this.searchFilter = searchFilter;
		}
		public MetaCacheItem (SearchFilterInfo searchFilter, object holder)
		{
			this.searchFilter = searchFilter;
			this.holder = holder;
		}

		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method
		// does not get called.
		~MetaCacheItem()      
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		// Releases the search filter held by this item
		private void Dispose(bool disposing)
		{
			// Nulling the field after release makes any later call, from Dispose or the finalizer,
			// skip this block, so the filter is released at most once.
			if (this.searchFilter != null)
			{
				Trace.WriteLine ("Disposing mci ", "MetaCacheItem");
				this.searchFilter.Dispose();
				this.searchFilter = null;
			}
		}

		public void Dispose()
		{
			if (!this.disposed)
			{
				// Call our helper method.
				// Specifying "true" signifies that
				// the object user triggered the cleanup.
				Dispose(true);

				// Now suppress finalization.
				GC.SuppressFinalize(this);
				
			}
		}
	}
}
