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
	/// <summary>A column of a GridTableView: makes the header cell and each row's cell.</summary>
	public abstract class GridColumn
	{
		private readonly TableItemStyle headerStyle = new TableItemStyle();
		private readonly TableItemStyle itemStyle = new TableItemStyle();
		private string uniqueName;

		public string HeaderText { get; set; } = "";

		public bool Visible { get; set; } = true;

		/// <summary>Name used by GridDataItem's indexer; defaults to DataField, then HeaderText.</summary>
		public string UniqueName
		{
			get { return !string.IsNullOrEmpty(uniqueName) ? uniqueName : DefaultUniqueName; }
			set { uniqueName = value; }
		}

		protected virtual string DefaultUniqueName
		{
			get { return HeaderText; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public TableItemStyle HeaderStyle
		{
			get { return headerStyle; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public TableItemStyle ItemStyle
		{
			get { return itemStyle; }
		}

		/// <summary>Fills the header cell.</summary>
		public virtual void InitializeHeaderCell(TableCell cell)
		{
			cell.Text = HttpUtility.HtmlEncode(HeaderText);
		}

		/// <summary>Fills a data cell when the row is made (also on postback, before data).</summary>
		public virtual void InitializeCell(TableCell cell, GridItem item)
		{
		}

		/// <summary>Fills a data cell from the row's data item (only when data bound).</summary>
		public virtual void DataBindCell(TableCell cell, GridItem item)
		{
		}

		internal static string FormatValue(object row, string field, string format)
		{
			if (row == null || string.IsNullOrEmpty(field))
				return "";
			object value = DataBinder.GetPropertyValue(row, field);
			if (value == null || value == DBNull.Value)
				return "";
			return string.IsNullOrEmpty(format) ? Convert.ToString(value, CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, format, value);
		}
	}

	/// <summary>Shows one field of the data item as (encoded) text.</summary>
	public class GridBoundColumn : GridColumn
	{
		public string DataField { get; set; } = "";

		public string DataFormatString { get; set; } = "";

		public bool HtmlEncode { get; set; } = true;

		protected override string DefaultUniqueName
		{
			get { return !string.IsNullOrEmpty(DataField) ? DataField : base.DefaultUniqueName; }
		}

		public override void DataBindCell(TableCell cell, GridItem item)
		{
			string text = FormatValue(item.DataItem, DataField, DataFormatString);
			cell.Text = text.Length == 0 ? "&nbsp;" : (HtmlEncode ? HttpUtility.HtmlEncode(text) : text);
		}
	}

	/// <summary>Instantiates ItemTemplate in each row (the row is the template's container).</summary>
	public class GridTemplateColumn : GridColumn
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(GridItem))]
		[Browsable(false)]
		public ITemplate ItemTemplate { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(GridItem))]
		[Browsable(false)]
		public ITemplate HeaderTemplate { get; set; }

		public override void InitializeHeaderCell(TableCell cell)
		{
			if (HeaderTemplate != null)
				HeaderTemplate.InstantiateIn(cell);
			else
				base.InitializeHeaderCell(cell);
		}

		public override void InitializeCell(TableCell cell, GridItem item)
		{
			if (ItemTemplate != null)
				ItemTemplate.InstantiateIn(cell);
		}
	}

	/// <summary>A link, push or image button per row raising CommandName through the grid's ItemCommand.</summary>
	public class GridButtonColumn : GridColumn
	{
		public string CommandName { get; set; } = "";

		public string CommandArgument { get; set; } = "";

		public string Text { get; set; } = "";

		public string DataTextField { get; set; } = "";

		public string DataTextFormatString { get; set; } = "";

		public string ImageUrl { get; set; } = "";

		public GridButtonColumnType ButtonType { get; set; } = GridButtonColumnType.LinkButton;

		protected override string DefaultUniqueName
		{
			get { return !string.IsNullOrEmpty(CommandName) ? CommandName + "Column" : base.DefaultUniqueName; }
		}

		public override void InitializeCell(TableCell cell, GridItem item)
		{
			IButtonControl button;
			switch (ButtonType)
			{
				case GridButtonColumnType.PushButton:
					button = new Button { UseSubmitBehavior = false };
					break;
				case GridButtonColumnType.ImageButton:
					button = new GridImageButton { ImageUrl = ImageUrl, AlternateText = Text };
					break;
				default:
					button = new LinkButton();
					break;
			}
			button.CommandName = CommandName;
			button.CommandArgument = CommandArgument;
			button.Text = Text;
			button.CausesValidation = false;
			cell.Controls.Add((WebControl)button);
		}

		public override void DataBindCell(TableCell cell, GridItem item)
		{
			if (string.IsNullOrEmpty(DataTextField) || cell.Controls.Count == 0)
				return;
			IButtonControl button = cell.Controls[0] as IButtonControl;
			if (button != null)
				button.Text = FormatValue(item.DataItem, DataTextField, DataTextFormatString);
		}
	}

	/// <summary>An "Edit" link per row raising the grid's EditCommand.</summary>
	public class GridEditCommandColumn : GridButtonColumn
	{
		public GridEditCommandColumn()
		{
			CommandName = RadGrid.EditCommandName;
			Text = "Edit";
		}
	}

	/// <summary>The columns of a table view, addressable by position or UniqueName.</summary>
	public class GridColumnCollection : IList
	{
		private readonly List<GridColumn> columns = new List<GridColumn>();

		public int Count { get { return columns.Count; } }

		public GridColumn this[int index] { get { return columns[index]; } }

		public GridColumn FindByUniqueName(string name)
		{
			return columns.Find(c => string.Equals(c.UniqueName, name, StringComparison.OrdinalIgnoreCase));
		}

		public void Add(GridColumn column) { columns.Add(column); }
		public void Clear() { columns.Clear(); }

		int IList.Add(object value) { columns.Add((GridColumn)value); return columns.Count - 1; }
		bool IList.Contains(object value) { return columns.Contains(value as GridColumn); }
		int IList.IndexOf(object value) { return columns.IndexOf(value as GridColumn); }
		void IList.Insert(int index, object value) { columns.Insert(index, (GridColumn)value); }
		void IList.Remove(object value) { columns.Remove(value as GridColumn); }
		void IList.RemoveAt(int index) { columns.RemoveAt(index); }
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		object IList.this[int index] { get { return columns[index]; } set { columns[index] = (GridColumn)value; } }
		void ICollection.CopyTo(Array array, int index) { ((ICollection)columns).CopyTo(array, index); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
		public IEnumerator GetEnumerator() { return columns.GetEnumerator(); }
	}

	/// <summary>The detail table definitions of a table view (markup &lt;DetailTables&gt;).</summary>
	public class GridTableViewCollection : IList
	{
		private readonly List<GridTableView> views = new List<GridTableView>();

		public int Count { get { return views.Count; } }

		public GridTableView this[int index] { get { return views[index]; } }

		public void Add(GridTableView view) { views.Add(view); }

		int IList.Add(object value) { views.Add((GridTableView)value); return views.Count - 1; }
		bool IList.Contains(object value) { return views.Contains(value as GridTableView); }
		int IList.IndexOf(object value) { return views.IndexOf(value as GridTableView); }
		void IList.Insert(int index, object value) { views.Insert(index, (GridTableView)value); }
		void IList.Remove(object value) { views.Remove(value as GridTableView); }
		void IList.RemoveAt(int index) { views.RemoveAt(index); }
		void IList.Clear() { views.Clear(); }
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		object IList.this[int index] { get { return views[index]; } set { views[index] = (GridTableView)value; } }
		void ICollection.CopyTo(Array array, int index) { ((ICollection)views).CopyTo(array, index); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
		public IEnumerator GetEnumerator() { return views.GetEnumerator(); }
	}
}
