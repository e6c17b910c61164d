// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// Panel whose content would be refreshed by Ajax; here a plain panel (div) that answers
	/// window['ClientID'].AjaxRequest(arg) with a postback raising AjaxRequest, after which
	/// ResponseScripts run on the returned page.
	/// </summary>
	public class RadAjaxPanel : Panel, IPostBackEventHandler
	{
		private static readonly object EventAjaxRequest = new object();
		private readonly AjaxClientEvents clientEvents = new AjaxClientEvents();
		private readonly StringCollection responseScripts = new StringCollection();

		public event AjaxRequestEventHandler AjaxRequest
		{
			add { Events.AddHandler(EventAjaxRequest, value); }
			remove { Events.RemoveHandler(EventAjaxRequest, value); }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public AjaxClientEvents ClientEvents
		{
			get { return clientEvents; }
		}

		public StringCollection ResponseScripts
		{
			get { return responseScripts; }
		}

		/// <summary>Address the requests post to (for pages reached under a rewritten URL).</summary>
		public string AjaxUrl
		{
			get { return (string)ViewState["AjaxUrl"] ?? ""; }
			set { ViewState["AjaxUrl"] = value; }
		}

		/// <summary>ID of the AjaxLoadingPanel shown while a request runs.</summary>
		public string LoadingPanelID
		{
			get { return (string)ViewState["LoadingPanelID"] ?? ""; }
			set { ViewState["LoadingPanelID"] = value; }
		}

		public bool EnableAJAX
		{
			get { return (bool)(ViewState["EnableAJAX"] ?? true); }
			set { ViewState["EnableAJAX"] = value; }
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			AjaxRequestEventHandler handler = (AjaxRequestEventHandler)Events[EventAjaxRequest];
			if (handler != null)
				handler(this, new AjaxRequestEventArgs(eventArgument));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			AjaxHelper.Register(this, clientEvents, responseScripts, AjaxUrl, AjaxHelper.IsReturn(Context));
		}
	}
}
