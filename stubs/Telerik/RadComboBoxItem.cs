// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>
	/// One entry of a RadComboBox: rendered as an &lt;option&gt;. Attributes, colours, font and
	/// Enabled go onto the option element.
	/// </summary>
	public class RadComboBoxItem
	{
		private string text = "";
		private string value = "";
		private AttributeCollection attributes;
		private Style style;

		public RadComboBoxItem() { }

		public RadComboBoxItem(string text) : this(text, text) { }

		public RadComboBoxItem(string text, string value)
		{
			this.text = text ?? "";
			this.value = value ?? "";
		}

		public string Text
		{
			get { return text; }
			set { text = value ?? ""; }
		}

		public string Value
		{
			get { return value; }
			set { this.value = value ?? ""; }
		}

		public bool Selected { get; set; }

		public bool Enabled { get; set; } = true;

		public AttributeCollection Attributes
		{
			get { return attributes ?? (attributes = new AttributeCollection(new StateBag(true))); }
		}

		public Color BackColor
		{
			get { return Style.BackColor; }
			set { Style.BackColor = value; }
		}

		public Color ForeColor
		{
			get { return Style.ForeColor; }
			set { Style.ForeColor = value; }
		}

		public FontInfo Font
		{
			get { return Style.Font; }
		}

		internal Style Style
		{
			get { return style ?? (style = new Style()); }
		}

		internal bool HasStyle
		{
			get { return style != null && !style.IsEmpty; }
		}

		/// <summary>The parent combo, set when the item is added.</summary>
		public RadComboBox ComboBox { get; internal set; }

		public int Index
		{
			get { return ComboBox == null ? -1 : ComboBox.Items.IndexOf(this); }
		}

		internal void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Value, value);
			if (Selected)
				writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
			if (!Enabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			if (attributes != null)
				foreach (string key in attributes.Keys)
					writer.AddAttribute(key, attributes[key]);
			if (HasStyle)
				writer.AddAttribute(HtmlTextWriterAttribute.Style, style.GetStyleAttributes(null).Value);
			writer.RenderBeginTag(HtmlTextWriterTag.Option);
			writer.WriteEncodedText(text);
			writer.RenderEndTag();
		}
	}
}
