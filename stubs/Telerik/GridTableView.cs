// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// One table of a RadGrid (the MasterTableView, or a detail table under an expanded row),
	/// rendered as an HTML table: header row, data rows, pager row. After data binding the row
	/// count, data keys, paging and expanded/selected rows are kept in view state, and on postback
	/// the rows are made again without data (ItemCreated runs again), so buttons in rows and in the
	/// pager raise their commands.
	/// Controls[0] is the table; its Controls are the GridItems.
	/// </summary>
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class GridTableView : DataBoundControl, INamingContainer
	{
		private readonly GridColumnCollection columns = new GridColumnCollection();
		private readonly GridTableViewCollection detailTables = new GridTableViewCollection();
		private GridPagerStyle pagerStyle = new GridPagerStyle();
		private readonly GridDataItemCollection items = new GridDataItemCollection();
		private RadGrid ownerGrid;
		private GridTableView template;

		public GridTableView() { }

		public GridTableView(RadGrid ownerGrid)
		{
			this.ownerGrid = ownerGrid;
		}

		public RadGrid OwnerGrid
		{
			get { return ownerGrid; }
			internal set { ownerGrid = value; }
		}

		/// <summary>The row this detail table belongs to; null for the master table.</summary>
		public GridDataItem ParentItem { get; internal set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridColumnCollection Columns
		{
			get { return columns; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridTableViewCollection DetailTables
		{
			get { return detailTables; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridPagerStyle PagerStyle
		{
			get { return pagerStyle; }
		}

		public bool HasDetailTables
		{
			get { return detailTables.Count > 0; }
		}

		public string Name
		{
			get { return (string)ViewState["Name"] ?? ""; }
			set { ViewState["Name"] = value; }
		}

		/// <summary>The text of the one row shown when the table has no rows (none when empty).</summary>
		public string NoMasterRecordsText
		{
			get { return (string)ViewState["NoMasterRecordsText"] ?? ""; }
			set { ViewState["NoMasterRecordsText"] = value; }
		}

		public string[] DataKeyNames
		{
			get { return (string[])ViewState["DataKeyNames"] ?? new string[0]; }
			set { ViewState["DataKeyNames"] = value ?? new string[0]; }
		}

		public bool AutoGenerateColumns
		{
			get { return (bool)(ViewState["AutoGenerateColumns"] ?? true); }
			set { ViewState["AutoGenerateColumns"] = value; }
		}

		public bool ShowHeader
		{
			get { return (bool)(ViewState["ShowHeader"] ?? true); }
			set { ViewState["ShowHeader"] = value; }
		}

		public bool ShowFooter
		{
			get { return (bool)(ViewState["ShowFooter"] ?? false); }
			set { ViewState["ShowFooter"] = value; }
		}

		public bool AllowPaging
		{
			get { return (bool)(ViewState["AllowPaging"] ?? false); }
			set { ViewState["AllowPaging"] = value; }
		}

		/// <summary>The data source holds one page only; VirtualItemCount gives the total.</summary>
		public bool AllowCustomPaging
		{
			get { return (bool)(ViewState["AllowCustomPaging"] ?? false); }
			set { ViewState["AllowCustomPaging"] = value; }
		}

		public int PageSize
		{
			get { return (int)(ViewState["PageSize"] ?? 10); }
			set { ViewState["PageSize"] = value; }
		}

		public int CurrentPageIndex
		{
			get { return (int)(ViewState["CurrentPageIndex"] ?? 0); }
			set { ViewState["CurrentPageIndex"] = value; }
		}

		public int VirtualItemCount
		{
			get { return (int)(ViewState["VirtualItemCount"] ?? 0); }
			set { ViewState["VirtualItemCount"] = value; }
		}

		/// <summary>All rows of the source: VirtualItemCount with custom paging, else the rows last bound.</summary>
		public int ItemCount
		{
			get { return AllowCustomPaging ? VirtualItemCount : (int)(ViewState["_total"] ?? 0); }
		}

		public int PageCount
		{
			get
			{
				if (!AllowPaging || PageSize <= 0)
					return 1;
				return Math.Max(1, (ItemCount + PageSize - 1) / PageSize);
			}
		}

		public GridDataItemCollection Items
		{
			get
			{
				EnsureChildControls();
				return items;
			}
		}

		/// <summary>The rows are made on first use, so Controls[0].Controls lists them after a postback too.</summary>
		public override ControlCollection Controls
		{
			get
			{
				EnsureChildControls();
				return base.Controls;
			}
		}

		public GridDataKeyArray DataKeyValues
		{
			get { return new GridDataKeyArray((ArrayList)ViewState["_keys"]); }
		}

		internal bool IsExpanded(int itemIndex)
		{
			ArrayList expanded = (ArrayList)ViewState["_expanded"];
			return expanded != null && expanded.Contains(itemIndex);
		}

		internal bool IsSelected(int itemIndex)
		{
			ArrayList selected = (ArrayList)ViewState["_selected"];
			return selected != null && selected.Contains(itemIndex);
		}

		internal void SetSelected(int itemIndex, bool value)
		{
			ArrayList selected = (ArrayList)ViewState["_selected"] ?? new ArrayList();
			selected.Remove(itemIndex);
			if (value && itemIndex >= 0)
			{
				if (OwnerGrid != null)
					selected.Clear();
				selected.Add(itemIndex);
			}
			ViewState["_selected"] = selected;
		}

		internal void ClearSelection()
		{
			ViewState.Remove("_selected");
		}

		/// <summary>
		/// Shows or hides the detail table of a row. Showing it makes the detail view and, when bind
		/// is set, raises DetailTableDataBind and binds it.
		/// </summary>
		internal void SetExpanded(GridDataItem item, bool value, bool bind)
		{
			ArrayList expanded = (ArrayList)ViewState["_expanded"] ?? new ArrayList();
			expanded.Remove(item.ItemIndex);
			if (value && HasDetailTables)
			{
				expanded.Add(item.ItemIndex);
				ViewState["_expanded"] = expanded;
				bool isNew = item.ChildTableView == null;
				GridTableView view = item.CreateNestedView();
				if (view != null && (bind || isNew))
					view.BindDetail();
			}
			else
			{
				ViewState["_expanded"] = expanded;
				item.RemoveNestedView();
			}
			UpdateExpandButton(item);
		}

		internal void CollapseAll()
		{
			foreach (GridDataItem item in items)
				item.RemoveNestedView();
			ViewState.Remove("_expanded");
		}

		/// <summary>A new detail table view under the row, set up like DetailTables[0].</summary>
		internal GridTableView CreateDetailView(GridDataItem parent)
		{
			if (!HasDetailTables)
				return null;
			GridTableView def = detailTables[0];
			GridTableView view = new GridTableView(OwnerGrid);
			view.template = def;
			view.ParentItem = parent;
			view.ID = "Detail";
			foreach (GridColumn column in def.Columns)
				view.columns.Add(column);
			foreach (GridTableView nested in def.DetailTables)
				view.detailTables.Add(nested);
			view.pagerStyle = def.PagerStyle;
			view.DataKeyNames = def.DataKeyNames;
			view.AllowPaging = def.AllowPaging;
			view.AllowCustomPaging = def.AllowCustomPaging;
			view.PageSize = def.PageSize;
			view.ShowHeader = def.ShowHeader;
			view.AutoGenerateColumns = def.AutoGenerateColumns;
			view.CssClass = def.CssClass;
			view.Width = def.Width;
			view.Name = def.Name;
			return view;
		}

		/// <summary>
		/// Binds this detail table: DetailTableDataBind first; a data source the handler put on the
		/// DetailTables definition instead of the view is taken over.
		/// </summary>
		internal void BindDetail()
		{
			if (OwnerGrid != null)
				OwnerGrid.RaiseDetailTableDataBind(new GridDetailTableDataBindEventArgs(this));
			if (DataSource == null && template != null && template.DataSource != null)
				DataSource = template.DataSource;
			DataBind();
		}

		/// <summary>Binds again: the master through its grid, a detail table through DetailTableDataBind.</summary>
		public void Rebind()
		{
			if (ParentItem == null)
			{
				if (OwnerGrid != null)
					OwnerGrid.Rebind();
				else
					DataBind();
			}
			else
			{
				BindDetail();
			}
		}

		protected override void PerformDataBinding(IEnumerable data)
		{
			base.PerformDataBinding(data);
			ClearChildViewState();
			CreateItems(data, true);
			ChildControlsCreated = true;
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			if (ViewState["_count"] != null)
				CreateItems(null, false);
		}

		private List<GridColumn> EffectiveColumns(IList<object> rows)
		{
			List<GridColumn> result = new List<GridColumn>();
			foreach (GridColumn column in columns)
				result.Add(column);
			if (result.Count > 0 || !AutoGenerateColumns)
				return result;
			string[] fields = (string[])ViewState["_autoColumns"];
			if (rows != null)
			{
				List<string> names = new List<string>();
				if (rows.Count > 0 && !(rows[0] is string) && !rows[0].GetType().IsPrimitive)
				{
					foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(rows[0]))
						if (!pd.PropertyType.IsClass || pd.PropertyType == typeof(string))
							names.Add(pd.Name);
				}
				fields = names.ToArray();
				ViewState["_autoColumns"] = fields;
			}
			if (fields != null)
				foreach (string field in fields)
					result.Add(new GridBoundColumn { DataField = field, HeaderText = field });
			return result;
		}

		/// <summary>Makes the rows: from data when useData, else from the counts in view state.</summary>
		private void CreateItems(IEnumerable data, bool useData)
		{
			// Marked first: lookups inside the rows being made must not start another round.
			ChildControlsCreated = true;
			Controls.Clear();
			items.Clear();
			Table table = new Table();
			table.CellSpacing = 0;
			table.CssClass = string.IsNullOrEmpty(CssClass) ? "MasterTable" : CssClass;
			if (!Width.IsEmpty)
				table.Width = Width;
			Controls.Add(table);

			List<object> rows = null;
			int count;
			if (useData)
			{
				rows = new List<object>();
				if (data != null)
					foreach (object row in data)
						rows.Add(row);
				if (AllowPaging && !AllowCustomPaging)
				{
					ViewState["_total"] = rows.Count;
					int pageCount = PageCount;
					if (CurrentPageIndex >= pageCount)
						CurrentPageIndex = pageCount - 1;
					if (CurrentPageIndex < 0)
						CurrentPageIndex = 0;
					int start = CurrentPageIndex * PageSize;
					rows = rows.GetRange(Math.Min(start, rows.Count), Math.Max(0, Math.Min(PageSize, rows.Count - start)));
				}
				else if (!AllowCustomPaging)
				{
					ViewState["_total"] = rows.Count;
				}
				count = rows.Count;
				ViewState["_count"] = count;
				ViewState.Remove("_expanded");
				ViewState.Remove("_selected");
			}
			else
			{
				count = (int)ViewState["_count"];
			}

			List<GridColumn> cols = EffectiveColumns(rows);
			int span = cols.Count + (HasDetailTables ? 1 : 0);

			if (ShowHeader)
			{
				GridHeaderItem header = new GridHeaderItem(this);
				header.CssClass = "GridHeader";
				if (HasDetailTables)
					header.Cells.Add(new TableHeaderCell());
				foreach (GridColumn column in cols)
				{
					TableHeaderCell cell = new TableHeaderCell();
					cell.ApplyStyle(column.HeaderStyle);
					cell.Visible = column.Visible;
					header.Cells.Add(cell);
					column.InitializeHeaderCell(cell);
				}
				table.Rows.Add(header);
				RaiseItemCreated(header);
			}

			ArrayList keys = new ArrayList();
			string[] keyNames = DataKeyNames;
			for (int i = 0; i < count; i++)
			{
				GridDataItem item = new GridDataItem(this, i, i % 2 == 0 ? GridItemType.Item : GridItemType.AlternatingItem);
				item.CssClass = i % 2 == 0 ? "GridRow" : "GridAltRow";
				if (HasDetailTables)
				{
					GridTableCell expandCell = new GridTableCell();
					GridImageButton expand = new GridImageButton();
					expand.ID = "ExpandButton";
					expand.CommandName = RadGrid.ExpandCollapseCommandName;
					expand.CausesValidation = false;
					expandCell.Controls.Add(expand);
					item.Cells.Add(expandCell);
				}
				foreach (GridColumn column in cols)
				{
					GridTableCell cell = new GridTableCell();
					cell.Column = column;
					cell.ApplyStyle(column.ItemStyle);
					cell.Visible = column.Visible;
					item.Cells.Add(cell);
					column.InitializeCell(cell, item);
				}
				table.Rows.Add(item);
				items.Add(item);
				RaiseItemCreated(item);

				if (useData)
				{
					object row = rows[i];
					item.DataItem = row;
					foreach (TableCell cell in item.Cells)
					{
						GridTableCell gridCell = cell as GridTableCell;
						if (gridCell != null && gridCell.Column != null)
							gridCell.Column.DataBindCell(gridCell, item);
					}
					item.DataBind();
					Hashtable rowKeys = new Hashtable();
					foreach (string keyName in keyNames)
						rowKeys[keyName] = DataBinder.GetPropertyValue(row, keyName);
					keys.Add(rowKeys);
					RaiseItemDataBound(item);
				}
				else if (IsExpanded(i))
				{
					item.CreateNestedView();
				}
				UpdateExpandButton(item);
			}
			if (useData)
				ViewState["_keys"] = keys;

			if (count == 0 && NoMasterRecordsText.Length > 0)
			{
				TableRow empty = new TableRow();
				empty.CssClass = "GridNoRecords";
				TableCell cell = new TableCell();
				cell.ColumnSpan = Math.Max(1, span);
				cell.Text = NoMasterRecordsText;
				empty.Cells.Add(cell);
				table.Rows.Add(empty);
			}

			if (AllowPaging)
			{
				GridPagerItem pager = new GridPagerItem(this);
				pager.CssClass = "GridPager";
				pager.PagerContentCell.ColumnSpan = Math.Max(1, span);
				pager.PagerContentCell.ApplyStyle(pagerStyle);
				table.Rows.Add(pager);
				BuildPager(pager);
				RaiseItemCreated(pager);
			}
		}

		private void UpdateExpandButton(GridDataItem item)
		{
			if (!HasDetailTables || item.Cells.Count == 0 || item.Cells[0].Controls.Count == 0)
				return;
			GridImageButton button = item.Cells[0].Controls[0] as GridImageButton;
			if (button == null)
				return;
			bool expanded = IsExpanded(item.ItemIndex);
			GridHierarchySettings settings = OwnerGrid != null ? OwnerGrid.HierarchySettings : new GridHierarchySettings();
			button.AlternateText = expanded ? "-" : "+";
			button.ToolTip = expanded ? settings.CollapseTooltip : settings.ExpandTooltip;
		}

		/// <summary>
		/// Default pager: first/previous, page numbers, next/last buttons (LinkButtons with the "Page"
		/// command) laid into PagerStyle.PagerTextFormat.
		/// </summary>
		private void BuildPager(GridPagerItem pager)
		{
			int pageCount = PageCount;
			int page = Math.Min(CurrentPageIndex, pageCount - 1);
			int total = ItemCount;
			int first = total == 0 ? 0 : page * PageSize + 1;
			int last = Math.Min(total, (page + 1) * PageSize);

			string format = pagerStyle.PagerTextFormat ?? "{4}";
			int marker = format.IndexOf("{4}", StringComparison.Ordinal);
			string before = marker >= 0 ? format.Substring(0, marker) : format;
			string after = marker >= 0 ? format.Substring(marker + 3) : "";
			object[] values = { page + 1, pageCount, first, last, "", total };
			TableCell cell = pager.PagerContentCell;
			cell.Controls.Add(new LiteralControl(SafeFormat(before, values)));
			if (marker >= 0)
			{
				AddPagerButton(cell, "&lt;&lt;", "First", page > 0);
				AddPagerButton(cell, "&lt;", "Prev", page > 0);
				int from = Math.Max(0, page - 4), to = Math.Min(pageCount - 1, from + 9);
				for (int p = from; p <= to; p++)
					AddPagerButton(cell, (p + 1).ToString(CultureInfo.InvariantCulture), (p + 1).ToString(CultureInfo.InvariantCulture), p != page);
				AddPagerButton(cell, "&gt;", "Next", page < pageCount - 1);
				AddPagerButton(cell, "&gt;&gt;", "Last", page < pageCount - 1);
			}
			cell.Controls.Add(new LiteralControl(SafeFormat(after, values)));
		}

		private static string SafeFormat(string format, object[] values)
		{
			try
			{
				return string.Format(CultureInfo.CurrentCulture, format, values);
			}
			catch (FormatException)
			{
				return format;
			}
		}

		private static void AddPagerButton(TableCell cell, string text, string argument, bool enabled)
		{
			LinkButton button = new LinkButton();
			button.Text = text;
			button.CommandName = RadGrid.PageCommandName;
			button.CommandArgument = argument;
			button.CausesValidation = false;
			button.Enabled = enabled;
			button.CssClass = "GridPagerButton";
			cell.Controls.Add(button);
			cell.Controls.Add(new LiteralControl(" "));
		}

		private void RaiseItemCreated(GridItem item)
		{
			if (OwnerGrid != null)
				OwnerGrid.RaiseItemCreated(new GridItemEventArgs(item));
		}

		private void RaiseItemDataBound(GridItem item)
		{
			if (OwnerGrid != null)
				OwnerGrid.RaiseItemDataBound(new GridItemEventArgs(item));
		}

		/// <summary>
		/// Only the table is rendered; this control adds no element of its own. A radio button in a row's template
		/// is alone in its group (the row is its naming container), and Mono's RadioButton validates what its group
		/// posts even when that is nothing (a row not picked): beside the value each radio registers for event
		/// validation as it renders, its group is registered without a value.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			EnsureChildControls();
			if (Controls.Count > 0)
			{
				Table table = (Table)Controls[0];
				table.ID = null;
				writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
				RenderChildren(writer);
				if (Page != null)
					foreach (GridDataItem item in items)
						RegisterRadioGroups(item);
			}
		}

		/// <summary>Registers the group (the name it posts under) of each radio button in the row's cells.</summary>
		private void RegisterRadioGroups(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				if (control is GridTableView)
					continue;
				RadioButton radio = control as RadioButton;
				if (radio != null && radio.Visible)
				{
					string name = radio.UniqueID;
					if (radio.GroupName.Length > 0)
						name = name.Substring(0, name.LastIndexOf('$') + 1) + radio.GroupName;
					Page.ClientScript.RegisterForEventValidation(name);
				}
				RegisterRadioGroups(control);
			}
		}
	}
}
