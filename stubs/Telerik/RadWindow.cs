// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// A dialog window showing NavigateUrl in an iframe over the page. Opened on the client with
	/// radopen(url, name) (see RadWindowManager) or at load with VisibleOnPageLoad. The page inside
	/// finds its window as window.frameElement.radWindow (the usual GetRadWindow()), with Argument,
	/// Close(returnValue), SetSize(w, h), SetTitle(t), Center() and BrowserWindow; Close calls the
	/// function named by ClientCallBackFunction (or OnClientClose) as f(radWindow, returnValue), from the
	/// opener's own task once the window is gone (the page inside may call Close).
	/// </summary>
	public class RadWindow : WebControl
	{
		public RadWindow() : base(HtmlTextWriterTag.Span) { }

		public string NavigateUrl
		{
			get { return (string)ViewState["NavigateUrl"] ?? ""; }
			set { ViewState["NavigateUrl"] = value; }
		}

		public string Title
		{
			get { return (string)ViewState["Title"] ?? ""; }
			set { ViewState["Title"] = value; }
		}

		public bool Modal
		{
			get { return (bool)(ViewState["Modal"] ?? false); }
			set { ViewState["Modal"] = value; }
		}

		public bool VisibleOnPageLoad
		{
			get { return (bool)(ViewState["VisibleOnPageLoad"] ?? false); }
			set { ViewState["VisibleOnPageLoad"] = value; }
		}

		public string ClientCallBackFunction
		{
			get { return (string)ViewState["ClientCallBackFunction"] ?? ""; }
			set { ViewState["ClientCallBackFunction"] = value; }
		}

		public string OnClientClose
		{
			get { return (string)ViewState["OnClientClose"] ?? ""; }
			set { ViewState["OnClientClose"] = value; }
		}

		/// <summary>The name radopen uses; the control's ID.</summary>
		internal string WindowName
		{
			get { return ID ?? ClientID; }
		}

		internal string ClientDefinition
		{
			get
			{
				return "{name:'" + Js(WindowName) + "',url:'" + Js(string.IsNullOrEmpty(NavigateUrl) ? "" : ResolveClientUrl(NavigateUrl)) +
					"',title:'" + Js(Title) + "',modal:" + (Modal ? "true" : "false") +
					",width:'" + Js(Width.IsEmpty ? "600px" : Width.ToString()) + "',height:'" + Js(Height.IsEmpty ? "400px" : Height.ToString()) +
					"',callback:'" + Js(!string.IsNullOrEmpty(ClientCallBackFunction) ? ClientCallBackFunction : OnClientClose) + "'}";
			}
		}

		private static string Js(string s)
		{
			return System.Web.HttpUtility.JavaScriptStringEncode(s ?? "");
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page == null)
				return;
			RadWindowManager.RegisterScript(Page);
			if (VisibleOnPageLoad)
				Page.ClientScript.RegisterStartupScript(typeof(RadWindow), ClientID, "radopen(null,'" + Js(WindowName) + "');", true);
		}

		/// <summary>
		/// The window is defined where it renders, so that startup scripts (registered by the page
		/// before this control's PreRender, such as a popup opened by a click) find it.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<script type=\"text/javascript\">RadWindowDefine(" + ClientDefinition + ");</script>");
		}
	}
}
