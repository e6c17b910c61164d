// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// Date entry rendered as an HTML date input (yyyy-MM-dd). SelectedDate keeps its time of day
	/// when only the date is changed; it survives postbacks.
	/// </summary>
	public class RadDatePicker : WebControl, IPostBackDataHandler
	{
		private readonly RadCalendar calendar = new RadCalendar();

		public RadDatePicker() : base(HtmlTextWriterTag.Input) { }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public RadCalendar Calendar
		{
			get { return calendar; }
		}

		public DateTime SelectedDate
		{
			get { return (DateTime)(ViewState["SelectedDate"] ?? DateTime.Today); }
			set { ViewState["SelectedDate"] = value; }
		}

		public DateTime MinDate
		{
			get { return (DateTime)(ViewState["MinDate"] ?? new DateTime(1980, 1, 1)); }
			set { ViewState["MinDate"] = value; }
		}

		public DateTime MaxDate
		{
			get { return (DateTime)(ViewState["MaxDate"] ?? new DateTime(2099, 12, 31)); }
			set { ViewState["MaxDate"] = value; }
		}

		public bool AutoPostBack
		{
			get { return (bool)(ViewState["AutoPostBack"] ?? false); }
			set { ViewState["AutoPostBack"] = value; }
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			DateTime date;
			if (!DateTime.TryParseExact(postCollection[postDataKey], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return false;
			DateTime old = SelectedDate;
			if (date == old.Date)
				return false;
			SelectedDate = date.Add(old.TimeOfDay);
			return true;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null && AutoPostBack)
				Page.ClientScript.GetPostBackEventReference(this, "");
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			writer.AddAttribute("min", MinDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			writer.AddAttribute("max", MaxDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			if (!Enabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			if (AutoPostBack && Page != null)
				writer.AddAttribute("onchange", Page.ClientScript.GetPostBackEventReference(this, ""));
		}
	}
}
