// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// The calendar of a RadDatePicker. The plain date picker uses the browser's date input, so the
	/// calendar only carries the captions of its quick navigation.
	/// </summary>
	public class RadCalendar : WebControl
	{
		private readonly FastNavigationSettings fastNavigationSettings = new FastNavigationSettings();

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public FastNavigationSettings FastNavigationSettings
		{
			get { return fastNavigationSettings; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
		}
	}

	/// <summary>Captions of the calendar's month/year navigation.</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class FastNavigationSettings
	{
		public string TodayButtonCaption { get; set; } = "Today";
		public string OkButtonCaption { get; set; } = "OK";
		public string CancelButtonCaption { get; set; } = "Cancel";
	}
}
