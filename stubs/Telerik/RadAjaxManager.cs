// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;

namespace Telerik.WebControls
{
	/// <summary>
	/// Page-wide Ajax manager; here it answers window['ClientID'].AjaxRequest(arg) with a postback
	/// raising AjaxRequest and runs ResponseScripts on the returned page. AjaxSettings are recorded
	/// (a full postback refreshes every control anyway).
	/// </summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadAjaxManager : Control, IPostBackEventHandler
	{
		private static readonly object EventAjaxRequest = new object();
		private readonly AjaxClientEvents clientEvents = new AjaxClientEvents();
		private readonly StringCollection responseScripts = new StringCollection();
		private readonly AjaxSettingsCollection ajaxSettings = new AjaxSettingsCollection();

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

		public AjaxSettingsCollection AjaxSettings
		{
			get { return ajaxSettings; }
		}

		public string AjaxUrl
		{
			get { return (string)ViewState["AjaxUrl"] ?? ""; }
			set { ViewState["AjaxUrl"] = value; }
		}

		/// <summary>Gives the control the focus when the page comes back.</summary>
		public void FocusControl(Control control)
		{
			if (Page != null && control != null)
				Page.SetFocus(control);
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

	/// <summary>Which control updates which: recorded only.</summary>
	public class AjaxSettingsCollection
	{
		private readonly List<KeyValuePair<Control, Control>> settings = new List<KeyValuePair<Control, Control>>();

		public int Count
		{
			get { return settings.Count; }
		}

		public void AddAjaxSetting(Control ajaxifiedControl, Control updatedControl)
		{
			settings.Add(new KeyValuePair<Control, Control>(ajaxifiedControl, updatedControl));
		}
	}
}
