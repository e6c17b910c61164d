// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>Client-side settings of a RadGrid.</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GridClientSettings
	{
		private readonly GridClientEvents clientEvents = new GridClientEvents();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridClientEvents ClientEvents
		{
			get { return clientEvents; }
		}
	}

	/// <summary>
	/// Names of client functions. The plain grid posts back instead of calling back, so OnRequestStart
	/// runs before a grid postback and OnRequestEnd is kept for the page; OnRowClick is called
	/// with the row's item index.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GridClientEvents
	{
		public string OnRequestStart { get; set; }
		public string OnRequestEnd { get; set; }
		public string OnRowClick { get; set; }
	}

	/// <summary>Tooltips of the expand/collapse buttons of a hierarchical grid.</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GridHierarchySettings
	{
		public string ExpandTooltip { get; set; } = "Expand";
		public string CollapseTooltip { get; set; } = "Collapse";
	}

	/// <summary>
	/// Pager look. PagerTextFormat placeholders: {0} page, {1} page count, {2} first item, {3} last
	/// item, {4} the page buttons, {5} item count.
	/// </summary>
	public class GridPagerStyle : TableItemStyle
	{
		public string PagerTextFormat { get; set; } = "Change page: {4} &nbsp;Page {0} of {1}, items {2} to {3} of {5}.";
	}
}
