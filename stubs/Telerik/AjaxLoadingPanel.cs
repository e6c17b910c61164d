// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// "Loading" panel shown while an Ajax request runs. Requests are full postbacks here, so it is
	/// rendered hidden and shown by the Ajax controls' OnRequestStart if the page wants it.
	/// </summary>
	public class AjaxLoadingPanel : Panel
	{
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			Style[HtmlTextWriterStyle.Display] = "none";
			base.AddAttributesToRender(writer);
		}
	}
}
