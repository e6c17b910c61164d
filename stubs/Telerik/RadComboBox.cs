// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// Drop-down list rendered as a &lt;select&gt; (plus a text box when AllowCustomText or
	/// EnableLoadOnDemand is on). Items, the selection, Text and Value survive postbacks in view
	/// state; the client posts the chosen index, text and value back in three fields.
	/// Load on demand: typing in the text box requests "page?rcbID=ID&amp;text=..." (the page itself
	/// or ExternalCallBackPage); the combo with that ID raises ItemsRequested and answers with its
	/// items as JSON instead of the page.
	/// </summary>
	[ParseChildren(true, "Items")]
	[PersistChildren(false)]
	public class RadComboBox : WebControl, IPostBackDataHandler, INamingContainer
	{
		private static readonly object EventSelectedIndexChanged = new object();
		private static readonly object EventItemsRequested = new object();

		private readonly RadComboBoxItemCollection items;
		private object dataSource;
		private bool selectionChanged;
		private string oldText, oldValue;

		public RadComboBox() : base(HtmlTextWriterTag.Span)
		{
			items = new RadComboBoxItemCollection(this);
		}

		[PersistenceMode(PersistenceMode.InnerDefaultProperty)]
		public RadComboBoxItemCollection Items
		{
			get { return items; }
		}

		public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged
		{
			add { Events.AddHandler(EventSelectedIndexChanged, value); }
			remove { Events.RemoveHandler(EventSelectedIndexChanged, value); }
		}

		public event RadComboBoxItemsRequestedEventHandler ItemsRequested
		{
			add { Events.AddHandler(EventItemsRequested, value); }
			remove { Events.RemoveHandler(EventItemsRequested, value); }
		}

		public bool AutoPostBack
		{
			get { return (bool)(ViewState["AutoPostBack"] ?? false); }
			set { ViewState["AutoPostBack"] = value; }
		}

		public bool AllowCustomText
		{
			get { return (bool)(ViewState["AllowCustomText"] ?? false); }
			set { ViewState["AllowCustomText"] = value; }
		}

		public bool EnableLoadOnDemand
		{
			get { return (bool)(ViewState["EnableLoadOnDemand"] ?? false); }
			set { ViewState["EnableLoadOnDemand"] = value; }
		}

		/// <summary>Text shown in the list while a load-on-demand request runs.</summary>
		public string LoadingMessage
		{
			get { return (string)ViewState["LoadingMessage"] ?? "Loading..."; }
			set { ViewState["LoadingMessage"] = value; }
		}

		/// <summary>
		/// Page that answers the load-on-demand requests instead of this page; it must hold a combo
		/// with the same ID. May carry its own query string.
		/// </summary>
		public string ExternalCallBackPage
		{
			get { return (string)ViewState["ExternalCallBackPage"] ?? ""; }
			set { ViewState["ExternalCallBackPage"] = value; }
		}

		/// <summary>Horizontal offset of the drop-down; kept for the page, the plain list ignores it.</summary>
		public int OffsetX
		{
			get { return (int)(ViewState["OffsetX"] ?? 0); }
			set { ViewState["OffsetX"] = value; }
		}

		/// <summary>Vertical offset of the drop-down; kept for the page, the plain list ignores it.</summary>
		public int OffsetY
		{
			get { return (int)(ViewState["OffsetY"] ?? 0); }
			set { ViewState["OffsetY"] = value; }
		}

		/// <summary>Order applied to the items when they are data bound or rendered.</summary>
		public RadComboBoxSort Sort
		{
			get { return (RadComboBoxSort)(ViewState["Sort"] ?? RadComboBoxSort.None); }
			set { ViewState["Sort"] = value; }
		}

		public object DataSource
		{
			get { return dataSource; }
			set { dataSource = value; }
		}

		public string DataTextField
		{
			get { return (string)ViewState["DataTextField"] ?? ""; }
			set { ViewState["DataTextField"] = value; }
		}

		public string DataValueField
		{
			get { return (string)ViewState["DataValueField"] ?? ""; }
			set { ViewState["DataValueField"] = value; }
		}

		private bool FreeText
		{
			get { return AllowCustomText || EnableLoadOnDemand; }
		}

		/// <summary>
		/// Index of the selected item, -1 for none. A list without free text behaves like a
		/// DropDownList: with items and nothing chosen, the first item counts as selected.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				for (int i = 0; i < items.Count; i++)
					if (items[i].Selected)
						return i;
				if (!FreeText && items.Count > 0)
				{
					items[0].Selected = true;
					return 0;
				}
				return -1;
			}
			set
			{
				for (int i = 0; i < items.Count; i++)
					items[i].Selected = (i == value);
				if (value >= 0 && value < items.Count)
				{
					ViewState["Text"] = items[value].Text;
					ViewState["Value"] = items[value].Value;
				}
				else
				{
					ViewState.Remove("Text");
					ViewState.Remove("Value");
				}
			}
		}

		public RadComboBoxItem SelectedItem
		{
			get
			{
				int i = SelectedIndex;
				return i >= 0 ? items[i] : null;
			}
		}

		/// <summary>The selected item's value ("" for none); setting it selects the item with that value.</summary>
		public string SelectedValue
		{
			get
			{
				RadComboBoxItem item = SelectedItem;
				return item != null ? item.Value : "";
			}
			set
			{
				SelectedIndex = items.FindItemIndexByValue(value);
			}
		}

		/// <summary>
		/// The value the combo stands for: the last value set or posted, else the selected item's
		/// value. Setting it selects the item with that value when there is one.
		/// </summary>
		public string Value
		{
			get
			{
				string v = (string)ViewState["Value"];
				if (v != null)
					return v;
				RadComboBoxItem item = SelectedItem;
				return item != null ? item.Value : "";
			}
			set
			{
				int index = items.FindItemIndexByValue(value);
				for (int i = 0; i < items.Count; i++)
					items[i].Selected = (i == index);
				ViewState["Value"] = value ?? "";
			}
		}

		/// <summary>The text in the box: the last text set or posted, else the selected item's text.</summary>
		public string Text
		{
			get
			{
				string t = (string)ViewState["Text"];
				if (t != null)
					return t;
				RadComboBoxItem item = SelectedItem;
				return item != null ? item.Text : "";
			}
			set { ViewState["Text"] = value ?? ""; }
		}

		public void SortItems()
		{
			SortItems(Sort == RadComboBoxSort.None ? RadComboBoxSort.Ascending : Sort);
		}

		public void SortItems(RadComboBoxSort order)
		{
			if (order == RadComboBoxSort.None)
				return;
			int sign = order == RadComboBoxSort.Descending ? -1 : 1;
			items.Sort(Comparer<RadComboBoxItem>.Create((a, b) => sign * string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase)));
		}

		/// <summary>
		/// Replaces the items with one per data source entry (DataTextField/DataValueField, or the
		/// entry itself as text and value), then applies Sort.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding(e);
			IEnumerable data = ResolveDataSource(dataSource);
			if (data == null)
				return;
			items.Clear();
			ViewState.Remove("Text");
			ViewState.Remove("Value");
			foreach (object row in data)
			{
				string text = !string.IsNullOrEmpty(DataTextField) ? Convert.ToString(DataBinder.GetPropertyValue(row, DataTextField), CultureInfo.CurrentCulture) : Convert.ToString(row, CultureInfo.CurrentCulture);
				string value = !string.IsNullOrEmpty(DataValueField) ? Convert.ToString(DataBinder.GetPropertyValue(row, DataValueField), CultureInfo.CurrentCulture) : text;
				items.Add(new RadComboBoxItem(text, value));
			}
			if (Sort != RadComboBoxSort.None)
				SortItems(Sort);
		}

		internal static IEnumerable ResolveDataSource(object source)
		{
			if (source == null)
				return null;
			IListSource listSource = source as IListSource;
			if (listSource != null)
				return listSource.GetList();
			return source as IEnumerable;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			HttpRequest request = Page != null && Context != null ? Context.Request : null;
			if (request != null && !string.IsNullOrEmpty(request.QueryString["rcbID"]) && request.QueryString["rcbID"] == ID)
				AnswerItemsRequest(request);
		}

		/// <summary>Raises ItemsRequested and ends the response with the items as JSON.</summary>
		private void AnswerItemsRequest(HttpRequest request)
		{
			int count;
			int.TryParse(request.QueryString["itemCount"], out count);
			RadComboBoxItemsRequestedEventArgs args = new RadComboBoxItemsRequestedEventArgs(request.QueryString["text"], count);
			OnItemsRequested(args);

			List<object> list = new List<object>();
			foreach (RadComboBoxItem item in items)
				list.Add(new Dictionary<string, object> { { "text", item.Text }, { "value", item.Value }, { "enabled", item.Enabled } });
			string json = new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "items", list }, { "message", args.Message ?? "" } });

			HttpResponse response = Context.Response;
			response.Clear();
			response.ContentType = "application/json";
			response.Write(json);
			response.End();
		}

		protected virtual void OnItemsRequested(RadComboBoxItemsRequestedEventArgs e)
		{
			RadComboBoxItemsRequestedEventHandler handler = (RadComboBoxItemsRequestedEventHandler)Events[EventItemsRequested];
			if (handler != null)
				handler(this, e);
		}

		protected virtual void OnSelectedIndexChanged(RadComboBoxSelectedIndexChangedEventArgs e)
		{
			RadComboBoxSelectedIndexChangedEventHandler handler = (RadComboBoxSelectedIndexChangedEventHandler)Events[EventSelectedIndexChanged];
			if (handler != null)
				handler(this, e);
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string indexField = postCollection[UniqueID + "$index"];
			if (indexField == null)
				return false;
			oldText = Text;
			oldValue = Value;
			int oldIndex = -1;
			for (int i = 0; i < items.Count; i++)
				if (items[i].Selected)
					oldIndex = i;

			int index;
			if (!int.TryParse(indexField, out index) || index >= items.Count)
				index = -1;
			for (int i = 0; i < items.Count; i++)
				items[i].Selected = (i == index);

			string text = postCollection[UniqueID + "$text"];
			string value = postCollection[UniqueID + "$value"];
			if (index >= 0)
			{
				ViewState["Text"] = text ?? items[index].Text;
				ViewState["Value"] = !string.IsNullOrEmpty(value) ? value : items[index].Value;
			}
			else
			{
				ViewState["Text"] = text ?? "";
				ViewState["Value"] = value ?? "";
			}
			selectionChanged = index != oldIndex || Value != oldValue;
			return selectionChanged;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
			if (selectionChanged)
				OnSelectedIndexChanged(new RadComboBoxSelectedIndexChangedEventArgs(Text, oldText, Value, oldValue));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
			{
				Page.RegisterRequiresPostBack(this);
				if (AutoPostBack)
					Page.ClientScript.GetPostBackEventReference(this, "");
				Page.ClientScript.RegisterClientScriptBlock(typeof(RadComboBox), "RadComboBox", ClientScript, true);
			}
		}

		protected override object SaveViewState()
		{
			object[] list = new object[items.Count];
			for (int i = 0; i < items.Count; i++)
			{
				RadComboBoxItem item = items[i];
				list[i] = new object[] { item.Text, item.Value, item.Selected, item.Enabled };
			}
			return new Pair(base.SaveViewState(), list);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair pair = savedState as Pair;
			if (pair == null)
			{
				base.LoadViewState(savedState);
				return;
			}
			base.LoadViewState(pair.First);
			object[] list = pair.Second as object[];
			if (list == null)
				return;
			items.Clear();
			foreach (object[] entry in list)
			{
				RadComboBoxItem item = new RadComboBoxItem((string)entry[0], (string)entry[1]);
				item.Selected = (bool)entry[2];
				item.Enabled = (bool)entry[3];
				items.Add(item);
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, string.IsNullOrEmpty(CssClass) ? "RadComboBox" : "RadComboBox " + CssClass);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			int selected = SelectedIndex;
			string callbackUrl = "";
			if (EnableLoadOnDemand)
				callbackUrl = string.IsNullOrEmpty(ExternalCallBackPage) ? Context.Request.RawUrl : ResolveUrl(ExternalCallBackPage);

			if (FreeText)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
				writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$text");
				writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_Input");
				writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
				writer.AddAttribute("autocomplete", "off");
				if (!Enabled)
					writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
				if (EnableLoadOnDemand)
					writer.AddAttribute("oninput", "RadComboBoxRequest('" + ClientID + "')");
				writer.RenderBeginTag(HtmlTextWriterTag.Input);
				writer.RenderEndTag();
			}
			else
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
				writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$text");
				writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_Input");
				writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
				writer.RenderBeginTag(HtmlTextWriterTag.Input);
				writer.RenderEndTag();
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$value");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_value");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Value);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$index");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_index");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, selected.ToString(CultureInfo.InvariantCulture));
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_DropDown");
			if (!Enabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			if (!Width.IsEmpty)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString(CultureInfo.InvariantCulture));
			string change = "RadComboBoxChanged('" + ClientID + "')";
			if (AutoPostBack)
				change += ";" + Page.ClientScript.GetPostBackEventReference(this, "");
			writer.AddAttribute("onchange", change);
			writer.AddAttribute("data-callback", callbackUrl);
			writer.AddAttribute("data-id", ID ?? "");
			writer.AddAttribute("data-loading", LoadingMessage);
			writer.RenderBeginTag(HtmlTextWriterTag.Select);
			if (FreeText && selected < 0)
			{
				// An empty first choice keeps "nothing selected" expressible in the list.
				writer.AddAttribute(HtmlTextWriterAttribute.Value, "");
				writer.AddAttribute("data-index", "-1");
				writer.RenderBeginTag(HtmlTextWriterTag.Option);
				writer.RenderEndTag();
			}
			foreach (RadComboBoxItem item in items)
				item.Render(writer);
			writer.RenderEndTag();
		}

		/// <summary>Client part: keeps the posted fields in step and runs load-on-demand requests.</summary>
		private const string ClientScript = @"
function RadComboBoxChanged(id){
 var s=document.getElementById(id+'_DropDown'); var o=s.options[s.selectedIndex];
 var free=s.options.length>0 && s.options[0].getAttribute('data-index')=='-1';
 var idx=o? (o.getAttribute('data-index')=='-1'||s.getAttribute('data-loaded')?-1:(free? s.selectedIndex-1 : s.selectedIndex)) : -1;
 document.getElementById(id+'_index').value=idx;
 document.getElementById(id+'_value').value=o?o.value:'';
 var t=document.getElementById(id+'_Input'); if(t) t.value=(o&&idx>=0)?o.text:'';
}
var RadComboBoxTimers={};
function RadComboBoxRequest(id){
 if(RadComboBoxTimers[id]) clearTimeout(RadComboBoxTimers[id]);
 RadComboBoxTimers[id]=setTimeout(function(){
  var s=document.getElementById(id+'_DropDown'); var t=document.getElementById(id+'_Input');
  var url=s.getAttribute('data-callback'); if(!url) return;
  url+=(url.indexOf('?')<0?'?':'&')+'rcbID='+encodeURIComponent(s.getAttribute('data-id'))+'&text='+encodeURIComponent(t.value)+'&itemCount=0';
  s.innerHTML=''; var w=document.createElement('option'); w.text=s.getAttribute('data-loading'); w.disabled=true; s.appendChild(w);
  var x=new XMLHttpRequest(); x.open('GET',url,true);
  x.onreadystatechange=function(){ if(x.readyState!=4) return; s.innerHTML=''; s.setAttribute('data-loaded','1');
   var e=document.createElement('option'); e.value=''; e.setAttribute('data-index','-1'); s.appendChild(e);
   var r={items:[],message:''}; try{ r=JSON.parse(x.responseText);}catch(ex){}
   for(var i=0;i<r.items.length;i++){ var o=document.createElement('option'); o.value=r.items[i].value; o.text=r.items[i].text; o.disabled=!r.items[i].enabled; s.appendChild(o); }
   if(r.message){ var m=document.createElement('option'); m.text=r.message; m.disabled=true; s.appendChild(m); }
   document.getElementById(id+'_index').value=-1; document.getElementById(id+'_value').value='';
  };
  x.send(null);
 },300);
}";
	}
}
