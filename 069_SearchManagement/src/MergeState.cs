using System;
using Search.Common;

namespace Search.Management
{
	/// <summary>
	/// Summary description for MergeState.
	/// </summary>
	[Serializable]
	public enum MergeState{
		/// <summary>
		/// None is the zero value, the default for a new IndexData; any other value puts an index
		/// in the high-priority band.
		/// </summary>
		None ,
		MergeIndex,
		MergeMeta,
		MergeDelSubIndexes,
	};

}
