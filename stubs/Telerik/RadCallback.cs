// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace Telerik.WebControls
{
	/// <summary>
	/// Server round trip without a page reload. window['ClientID'].MakeCallback(event, argument)
	/// (or MakeCallback(clientId, event, argument)) posts the page's form in the background with
	/// "ctrlid" = this control's ClientID. The page runs as a postback, this control raises Callback
	/// on Load, and once the page's state is final the response is the new HTML of the
	/// ControlsToUpdate (comma-separated IDs) plus ResponseScript, which the client puts in place and
	/// runs, and the page's new view state, which the client puts in the form, so that what the
	/// callback changed in the page's state reaches the next postback.
	/// </summary>
	public class RadCallback : Control
	{
		private static readonly object EventCallback = new object();

		public event CallbackEventHandler Callback
		{
			add { Events.AddHandler(EventCallback, value); }
			remove { Events.RemoveHandler(EventCallback, value); }
		}

		/// <summary>Script the client runs after the response (set by the Callback handler).</summary>
		public string ResponseScript { get; set; }

		/// <summary>IDs (comma-separated) of the controls whose HTML the response carries.</summary>
		public string ControlsToUpdate
		{
			get { return (string)ViewState["ControlsToUpdate"] ?? ""; }
			set { ViewState["ControlsToUpdate"] = value; }
		}

		/// <summary>True while this control answers a callback request.</summary>
		public bool IsCallback
		{
			get
			{
				HttpContext context = Context;
				if (context == null || context.Request.HttpMethod != "POST")
					return false;
				string id = context.Request.Form["ctrlid"];
				return id != null && (id == ClientID || id == UniqueID);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (!IsCallback)
				return;
			Page.SaveStateComplete += Page_SaveStateComplete;
			CallbackEventHandler handler = (CallbackEventHandler)Events[EventCallback];
			if (handler != null)
				handler(this, new CallbackEventArgs(Context.Request.Form["ctrlevent"], Context.Request.Form["ctrlarg"]));
		}

		private void Page_SaveStateComplete(object sender, EventArgs e)
		{
			Dictionary<string, string> updates = new Dictionary<string, string>();
			foreach (string id in ControlsToUpdate.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Control control = NamingContainer.FindControl(id) ?? Page.FindControl(id);
				if (control == null)
					continue;
				try
				{
					StringWriter sw = new StringWriter();
					control.RenderControl(new HtmlTextWriter(sw));
					updates[control.ClientID] = sw.ToString();
				}
				catch (HttpException)
				{
					// Controls that may only render inside the form are left as they are.
				}
			}
			string json = new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "updates", updates }, { "script", ResponseScript ?? "" }, { "viewstate", SavedViewState() } });
			HttpResponse response = Context.Response;
			response.Clear();
			response.ContentType = "application/json";
			response.Write(json);
			response.End();
		}

		/// <summary>The __VIEWSTATE value the page saved (Mono: GetSavedViewState; .NET: ClientState).</summary>
		private string SavedViewState()
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			MethodInfo saved = typeof(Page).GetMethod("GetSavedViewState", flags, null, Type.EmptyTypes, null);
			if (saved != null)
				return saved.Invoke(Page, null) as string;
			PropertyInfo clientState = typeof(Page).GetProperty("ClientState", flags);
			return clientState != null ? clientState.GetValue(Page, null) as string : null;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page == null)
				return;
			Page.ClientScript.RegisterClientScriptBlock(typeof(RadCallback), "RadCallback", ClientScript, true);
		}

		/// <summary>
		/// The client object is made where the control renders, so that startup scripts (registered
		/// by the page before this control's PreRender) can already call MakeCallback.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.RenderEndTag();
			writer.Write("<script type=\"text/javascript\">window['" + ClientID + "']=new RadCallbackObject('" + ClientID + "');</script>");
		}

		private const string ClientScript = @"
function RadCallbackObject(id){ this.ID=id; }
RadCallbackObject.prototype.MakeCallback=function(ev,arg){
 var f=document.forms[0]; var d=new FormData(f);
 if(!d.has('__EVENTTARGET')) d.append('__EVENTTARGET',''); else d.set('__EVENTTARGET','');
 d.set('ctrlid',this.ID); d.set('ctrlevent',ev||''); d.set('ctrlarg',arg||'');
 var x=new XMLHttpRequest(); x.open('POST',f.action||location.href,true);
 x.onreadystatechange=function(){ if(x.readyState!=4) return; var r;
  try{ r=JSON.parse(x.responseText);}catch(e){ return; }
  for(var k in r.updates){ var el=document.getElementById(k); if(el) el.outerHTML=r.updates[k]; }
  if(r.viewstate && f.elements['__VIEWSTATE']) f.elements['__VIEWSTATE'].value=r.viewstate;
  if(r.script) eval(r.script);
 };
 x.send(d);
};
if(typeof(MakeCallback)=='undefined'){ window.MakeCallback=function(id,ev,arg){ window[id].MakeCallback(ev,arg); }; }";
	}
}
