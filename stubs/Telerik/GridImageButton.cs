// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	/// <summary>Image button the grid puts in its own cells (expand/collapse, image button columns).</summary>
	public class GridImageButton : ImageButton
	{
		/// <summary>
		/// Without an image it renders as a text link (AlternateText) that posts back to this button,
		/// so the grid works without skin images.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			if (!string.IsNullOrEmpty(ImageUrl) || Page == null)
			{
				base.Render(writer);
				return;
			}
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, "", true));
			if (!string.IsNullOrEmpty(ToolTip))
				writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
			if (!string.IsNullOrEmpty(CssClass))
				writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
			writer.AddAttribute("onclick", "if(event.stopPropagation)event.stopPropagation();");
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.WriteEncodedText(AlternateText);
			writer.RenderEndTag();
		}
	}
}
