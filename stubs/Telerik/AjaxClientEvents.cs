// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.ComponentModel;

namespace Telerik.WebControls
{
	/// <summary>
	/// Client functions of an Ajax control. Requests are ordinary postbacks here: OnRequestStart runs
	/// just before the postback; OnResponseEnd and OnRequestEnd run when the page comes back from it.
	/// Each is called with (sender, eventArgs) like the original.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class AjaxClientEvents
	{
		public string OnRequestStart { get; set; }
		public string OnRequestEnd { get; set; }
		public string OnResponseEnd { get; set; }
	}
}
