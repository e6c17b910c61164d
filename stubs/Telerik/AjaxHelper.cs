// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;

namespace Telerik.WebControls
{
	/// <summary>What RadAjaxPanel and RadAjaxManager share: the client object, the postback and the response scripts.</summary>
	internal static class AjaxHelper
	{
		private const string ReturnFlag = "__RADAJAXRETURN";

		/// <summary>
		/// Defines window[clientId].AjaxRequest(arg) (a postback to the control) and emits the
		/// response scripts and OnResponseEnd/OnRequestEnd when the page comes back from one.
		/// </summary>
		internal static void Register(Control control, AjaxClientEvents events, StringCollection responseScripts, string ajaxUrl, bool isReturn)
		{
			Page page = control.Page;
			if (page == null)
				return;
			string postBack = page.ClientScript.GetPostBackEventReference(control, "__ARG__", false).Replace("'__ARG__'", "arg");
			string start = string.IsNullOrEmpty(events.OnRequestStart) ? "" :
				"if(typeof(" + events.OnRequestStart + ")=='function'){try{" + events.OnRequestStart + "(window['" + control.ClientID + "'],{EventTarget:'" + control.UniqueID + "',EventArgument:arg});}catch(e){}}";
			string script = "window['" + control.ClientID + "']={AjaxRequest:function(arg){" + start +
				"var f=document.forms[0];if(f){var h=document.createElement('input');h.type='hidden';h.name='" + ReturnFlag + "';h.value='1';f.appendChild(h);}" +
				postBack + ";},AjaxRequestWithTarget:function(t,arg){__doPostBack(t,arg);}};";
			page.ClientScript.RegisterStartupScript(typeof(AjaxHelper), control.ClientID + "_object", script, true);
			page.ClientScript.RegisterHiddenField(ReturnFlag, "");
			if (!string.IsNullOrEmpty(ajaxUrl) && page.Form != null)
				page.Form.Action = ajaxUrl;

			if (isReturn || page.IsPostBack)
			{
				foreach (string response in responseScripts)
					page.ClientScript.RegisterStartupScript(typeof(AjaxHelper), control.ClientID + "_response" + response.GetHashCode(), response, true);
				foreach (string end in new[] { events.OnResponseEnd, events.OnRequestEnd })
					if (!string.IsNullOrEmpty(end))
						page.ClientScript.RegisterStartupScript(typeof(AjaxHelper), control.ClientID + "_" + end,
							"if(typeof(" + end + ")=='function'){try{" + end + "(window['" + control.ClientID + "'],{});}catch(e){}}", true);
			}
		}

		internal static bool IsReturn(HttpContext context)
		{
			return context != null && context.Request.Form[ReturnFlag] == "1";
		}
	}
}
