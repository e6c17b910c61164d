// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// Data grid: a MasterTableView (with optional detail tables under expandable rows), paging,
	/// row commands and row selection, all by ordinary postbacks. Commands of buttons inside rows
	/// arrive as ItemCommand, then as PageIndexChanged ("Page"), EditCommand ("Edit"),
	/// DeleteCommand ("Delete"), or expand/collapse ("ExpandCollapse") of the row's detail table.
	/// </summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class RadGrid : WebControl, INamingContainer, IPostBackDataHandler
	{
		public const string PageCommandName = "Page";
		public const string EditCommandName = "Edit";
		public const string DeleteCommandName = "Delete";
		public const string SelectCommandName = "Select";
		public const string ExpandCollapseCommandName = "ExpandCollapse";

		private static readonly object EventItemCommand = new object();
		private static readonly object EventItemCreated = new object();
		private static readonly object EventItemDataBound = new object();
		private static readonly object EventPageIndexChanged = new object();
		private static readonly object EventDetailTableDataBind = new object();
		private static readonly object EventEditCommand = new object();
		private static readonly object EventDeleteCommand = new object();

		private readonly GridTableView masterTableView;
		private readonly GridClientSettings clientSettings = new GridClientSettings();
		private readonly GridHierarchySettings hierarchySettings = new GridHierarchySettings();

		public RadGrid() : base(HtmlTextWriterTag.Div)
		{
			masterTableView = new GridTableView(this);
			masterTableView.ID = "MasterTable";
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridTableView MasterTableView
		{
			get { return masterTableView; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridClientSettings ClientSettings
		{
			get { return clientSettings; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridHierarchySettings HierarchySettings
		{
			get { return hierarchySettings; }
		}

		public event GridCommandEventHandler ItemCommand
		{
			add { Events.AddHandler(EventItemCommand, value); }
			remove { Events.RemoveHandler(EventItemCommand, value); }
		}

		public event GridItemEventHandler ItemCreated
		{
			add { Events.AddHandler(EventItemCreated, value); }
			remove { Events.RemoveHandler(EventItemCreated, value); }
		}

		public event GridItemEventHandler ItemDataBound
		{
			add { Events.AddHandler(EventItemDataBound, value); }
			remove { Events.RemoveHandler(EventItemDataBound, value); }
		}

		public event GridPageChangedEventHandler PageIndexChanged
		{
			add { Events.AddHandler(EventPageIndexChanged, value); }
			remove { Events.RemoveHandler(EventPageIndexChanged, value); }
		}

		public event GridDetailTableDataBindEventHandler DetailTableDataBind
		{
			add { Events.AddHandler(EventDetailTableDataBind, value); }
			remove { Events.RemoveHandler(EventDetailTableDataBind, value); }
		}

		public event GridCommandEventHandler EditCommand
		{
			add { Events.AddHandler(EventEditCommand, value); }
			remove { Events.RemoveHandler(EventEditCommand, value); }
		}

		public event GridCommandEventHandler DeleteCommand
		{
			add { Events.AddHandler(EventDeleteCommand, value); }
			remove { Events.RemoveHandler(EventDeleteCommand, value); }
		}

		public object DataSource
		{
			get { return masterTableView.DataSource; }
			set { masterTableView.DataSource = value; }
		}

		public string DataSourceID
		{
			get { return masterTableView.DataSourceID; }
			set { masterTableView.DataSourceID = value; }
		}

		public bool AllowPaging
		{
			get { return masterTableView.AllowPaging; }
			set { masterTableView.AllowPaging = value; }
		}

		public bool AllowCustomPaging
		{
			get { return masterTableView.AllowCustomPaging; }
			set { masterTableView.AllowCustomPaging = value; }
		}

		public int PageSize
		{
			get { return masterTableView.PageSize; }
			set { masterTableView.PageSize = value; }
		}

		public int CurrentPageIndex
		{
			get { return masterTableView.CurrentPageIndex; }
			set { masterTableView.CurrentPageIndex = value; }
		}

		public int VirtualItemCount
		{
			get { return masterTableView.VirtualItemCount; }
			set { masterTableView.VirtualItemCount = value; }
		}

		public bool ShowHeader
		{
			get { return masterTableView.ShowHeader; }
			set { masterTableView.ShowHeader = value; }
		}

		public bool ShowFooter
		{
			get { return masterTableView.ShowFooter; }
			set { masterTableView.ShowFooter = value; }
		}

		public bool AutoGenerateColumns
		{
			get { return masterTableView.AutoGenerateColumns; }
			set { masterTableView.AutoGenerateColumns = value; }
		}

		/// <summary>Kept for the page; the plain grid always works by full postbacks.</summary>
		public bool EnableAJAX
		{
			get { return (bool)(ViewState["EnableAJAX"] ?? false); }
			set { ViewState["EnableAJAX"] = value; }
		}

		/// <summary>Address the grid posts to: set for pages reached under a rewritten URL.</summary>
		public string AjaxUrl
		{
			get { return (string)ViewState["AjaxUrl"] ?? ""; }
			set { ViewState["AjaxUrl"] = value; }
		}

		/// <summary>The data rows of the master table.</summary>
		public GridDataItemCollection Items
		{
			get { return masterTableView.Items; }
		}

		/// <summary>The selected rows of the master table.</summary>
		public GridItemCollection SelectedItems
		{
			get
			{
				GridItemCollection selected = new GridItemCollection();
				foreach (GridDataItem item in masterTableView.Items)
					if (item.Selected)
						selected.Add(item);
				return selected;
			}
		}

		/// <summary>Item indexes of the selected master rows.</summary>
		public GridIndexCollection SelectedIndexes
		{
			get
			{
				GridIndexCollection indexes = new GridIndexCollection(masterTableView);
				foreach (GridItem item in SelectedItems)
					((ArrayList)indexes).Add(item.ItemIndex);
				return indexes;
			}
		}

		public override void DataBind()
		{
			EnsureChildControls();
			OnDataBinding(EventArgs.Empty);
			masterTableView.DataBind();
		}

		/// <summary>Binds the master table again.</summary>
		public void Rebind()
		{
			EnsureChildControls();
			masterTableView.DataBind();
		}

		protected override void CreateChildControls()
		{
			if (!Controls.Contains(masterTableView))
				Controls.Add(masterTableView);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			EnsureChildControls();
		}

		internal void RaiseItemCreated(GridItemEventArgs e)
		{
			GridItemEventHandler handler = (GridItemEventHandler)Events[EventItemCreated];
			if (handler != null)
				handler(this, e);
		}

		internal void RaiseItemDataBound(GridItemEventArgs e)
		{
			GridItemEventHandler handler = (GridItemEventHandler)Events[EventItemDataBound];
			if (handler != null)
				handler(this, e);
		}

		internal void RaiseDetailTableDataBind(GridDetailTableDataBindEventArgs e)
		{
			GridDetailTableDataBindEventHandler handler = (GridDetailTableDataBindEventHandler)Events[EventDetailTableDataBind];
			if (handler != null)
				handler(this, e);
		}

		private void RaiseCommand(object key, GridCommandEventArgs e)
		{
			GridCommandEventHandler handler = (GridCommandEventHandler)Events[key];
			if (handler != null)
				handler(this, e);
		}

		/// <summary>Commands bubbled up from the rows: ItemCommand, then the grid's own handling.</summary>
		protected override bool OnBubbleEvent(object source, EventArgs args)
		{
			GridCommandEventArgs e = args as GridCommandEventArgs;
			if (e == null)
				return false;
			RaiseCommand(EventItemCommand, e);
			if (e.Canceled)
				return true;
			GridTableView table = e.Item.OwnerTableView;
			switch (e.CommandName)
			{
				case PageCommandName:
					ChangePage(table, e);
					break;
				case EditCommandName:
					RaiseCommand(EventEditCommand, e);
					break;
				case DeleteCommandName:
					RaiseCommand(EventDeleteCommand, e);
					break;
				case SelectCommandName:
					e.Item.Selected = true;
					break;
				case ExpandCollapseCommandName:
					GridDataItem item = e.Item as GridDataItem;
					if (item != null)
						table.SetExpanded(item, !item.Expanded, true);
					break;
			}
			return true;
		}

		private void ChangePage(GridTableView table, GridCommandEventArgs e)
		{
			int page = table.CurrentPageIndex;
			string argument = Convert.ToString(e.CommandArgument, CultureInfo.InvariantCulture);
			switch (argument)
			{
				case "First": page = 0; break;
				case "Prev": page--; break;
				case "Next": page++; break;
				case "Last": page = table.PageCount - 1; break;
				default:
					int number;
					if (int.TryParse(argument, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
						page = number - 1;
					break;
			}
			page = Math.Max(0, Math.Min(page, table.PageCount - 1));
			table.CurrentPageIndex = page;
			table.CollapseAll();
			table.ClearSelection();
			GridPageChangedEventHandler handler = (GridPageChangedEventHandler)Events[EventPageIndexChanged];
			if (handler != null)
				handler(this, new GridPageChangedEventArgs(e.Item, e.CommandSource, e, page));
			// A detail table gets its page from DetailTableDataBind; the master table from the
			// PageIndexChanged handler.
			if (table.ParentItem != null)
				table.Rebind();
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string selected = postCollection[UniqueID + "$selected"];
			if (selected == null)
				return false;
			masterTableView.ClearSelection();
			foreach (string part in selected.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index;
				if (int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
					masterTableView.SetSelected(index, true);
			}
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page == null)
				return;
			Page.RegisterRequiresPostBack(this);
			string onRowClick = clientSettings.ClientEvents.OnRowClick;
			foreach (GridDataItem item in masterTableView.Items)
			{
				if (item.Selected)
					item.CssClass += " SelectedRow";
				string click = "";
				if (!string.IsNullOrEmpty(onRowClick))
					click += onRowClick + "(" + item.ItemIndex + ");";
				if (click.Length > 0)
					item.Attributes["onclick"] = click + item.Attributes["onclick"];
			}
			if (!string.IsNullOrEmpty(clientSettings.ClientEvents.OnRequestStart))
				Page.ClientScript.RegisterOnSubmitStatement(typeof(RadGrid), ClientID + "_requestStart",
					"if(typeof(" + clientSettings.ClientEvents.OnRequestStart + ")=='function'){try{" + clientSettings.ClientEvents.OnRequestStart + "(null,{});}catch(e){}}");
			if (!string.IsNullOrEmpty(AjaxUrl) && Page.Form != null)
				Page.Form.Action = AjaxUrl;
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, string.IsNullOrEmpty(CssClass) ? "RadGrid" : "RadGrid " + CssClass);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			StringBuilder selected = new StringBuilder();
			foreach (GridDataItem item in masterTableView.Items)
				if (item.Selected)
					selected.Append(selected.Length > 0 ? "," : "").Append(item.ItemIndex.ToString(CultureInfo.InvariantCulture));
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$selected");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_selected");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, selected.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			base.RenderContents(writer);
		}
	}
}
