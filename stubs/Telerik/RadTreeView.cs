// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Telerik.WebControls
{
	/// <summary>
	/// Tree rendered as nested lists. Nodes with children open and close on the client; a node with
	/// ExpandMode ServerSide/ServerSideCallBack posts back to raise NodeExpand (so the handler can
	/// add its children); a click on a node without NavigateUrl posts back to raise NodeClick when
	/// it is handled. The whole tree is kept in view state.
	/// LoadXmlString reads &lt;Tree&gt;&lt;Node Text=".." Value=".." NavigateUrl=".." Target=".."
	/// ImageUrl=".." ImageExpandedUrl=".." Expanded="True" ExpandMode="ServerSideCallBack"
	/// Category=".." ToolTip=".." Enabled="False" Visible="False"&gt;...&lt;/Node&gt;&lt;/Tree&gt;.
	/// </summary>
	public class RadTreeView : WebControl, IRadTreeNodeContainer, IPostBackEventHandler
	{
		private static readonly object EventNodeClick = new object();
		private static readonly object EventNodeExpand = new object();

		private readonly RadTreeNodeCollection nodes;

		public RadTreeView() : base(HtmlTextWriterTag.Div)
		{
			nodes = new RadTreeNodeCollection(this);
		}

		public RadTreeNodeCollection Nodes
		{
			get { return nodes; }
		}

		public event RadTreeNodeEventHandler NodeClick
		{
			add { Events.AddHandler(EventNodeClick, value); }
			remove { Events.RemoveHandler(EventNodeClick, value); }
		}

		public event RadTreeNodeEventHandler NodeExpand
		{
			add { Events.AddHandler(EventNodeExpand, value); }
			remove { Events.RemoveHandler(EventNodeExpand, value); }
		}

		/// <summary>Text shown while a server-side expand runs.</summary>
		public string LoadingMessage
		{
			get { return (string)ViewState["LoadingMessage"] ?? "Loading..."; }
			set { ViewState["LoadingMessage"] = value; }
		}

		public bool ShowLineImages
		{
			get { return (bool)(ViewState["ShowLineImages"] ?? true); }
			set { ViewState["ShowLineImages"] = value; }
		}

		/// <summary>
		/// Name of a client function called before a node's click is carried out, with an object
		/// {Text, Value, NavigateUrl, Category}; returning false cancels the click.
		/// </summary>
		public string BeforeClientClick
		{
			get { return (string)ViewState["BeforeClientClick"] ?? ""; }
			set { ViewState["BeforeClientClick"] = value; }
		}

		/// <summary>Every node of the tree, depth first.</summary>
		public ArrayList GetAllNodes()
		{
			ArrayList list = new ArrayList();
			foreach (RadTreeNode node in nodes)
				node.CollectNodes(list);
			return list;
		}

		public void ExpandAllNodes()
		{
			foreach (RadTreeNode node in GetAllNodes())
				if (node.Nodes.Count > 0)
					node.Expanded = true;
		}

		/// <summary>Replaces the nodes with the ones described by the XML (see the class summary).</summary>
		public void LoadXmlString(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			nodes.Clear();
			if (doc.DocumentElement != null)
				ReadNodes(doc.DocumentElement, nodes);
		}

		private static void ReadNodes(XmlElement parent, RadTreeNodeCollection target)
		{
			foreach (XmlNode child in parent.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				if (element == null || !string.Equals(element.LocalName, "Node", StringComparison.OrdinalIgnoreCase))
					continue;
				RadTreeNode node = new RadTreeNode();
				foreach (XmlAttribute attribute in element.Attributes)
				{
					string value = attribute.Value;
					switch (attribute.Name.ToLowerInvariant())
					{
						case "text": node.Text = value; break;
						case "value": node.Value = value; break;
						case "navigateurl": node.NavigateUrl = value; break;
						case "target": node.Target = value; break;
						case "image":
						case "imageurl": node.ImageUrl = value; break;
						case "expandedimage":
						case "imageexpandedurl": node.ImageExpandedUrl = value; break;
						case "category": node.Category = value; break;
						case "tooltip": node.ToolTip = value; break;
						case "enabled": node.Enabled = !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase); break;
						case "visible": node.Visible = !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase); break;
						case "expanded": node.Expanded = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase); break;
						case "selected": node.Selected = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase); break;
						case "expandmode":
							ExpandMode mode;
							if (Enum.TryParse(value, true, out mode))
								node.ExpandMode = mode;
							break;
					}
				}
				target.Add(node);
				ReadNodes(element, node.Nodes);
			}
		}

		/// <summary>The tree in the LoadXmlString format.</summary>
		public string GetXml()
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement("Tree");
				WriteNodes(writer, nodes);
				writer.WriteEndElement();
			}
			return sb.ToString();
		}

		private static void WriteNodes(XmlWriter writer, RadTreeNodeCollection list)
		{
			foreach (RadTreeNode node in list)
			{
				writer.WriteStartElement("Node");
				writer.WriteAttributeString("Text", node.Text);
				writer.WriteAttributeString("Value", node.Value);
				writer.WriteAttributeString("NavigateUrl", node.NavigateUrl);
				writer.WriteAttributeString("Target", node.Target);
				writer.WriteAttributeString("ImageUrl", node.ImageUrl);
				writer.WriteAttributeString("ImageExpandedUrl", node.ImageExpandedUrl);
				writer.WriteAttributeString("Category", node.Category);
				writer.WriteAttributeString("ToolTip", node.ToolTip);
				writer.WriteAttributeString("Enabled", node.Enabled ? "True" : "False");
				writer.WriteAttributeString("Visible", node.Visible ? "True" : "False");
				writer.WriteAttributeString("Expanded", node.Expanded ? "True" : "False");
				writer.WriteAttributeString("Selected", node.Selected ? "True" : "False");
				writer.WriteAttributeString("ExpandMode", node.ExpandMode.ToString());
				WriteNodes(writer, node.Nodes);
				writer.WriteEndElement();
			}
		}

		protected override object SaveViewState()
		{
			return new Pair(base.SaveViewState(), GetXml());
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
			string xml = pair.Second as string;
			if (!string.IsNullOrEmpty(xml))
				LoadXmlString(xml);
		}

		private RadTreeNode FindByPath(string path)
		{
			RadTreeNodeCollection list = nodes;
			RadTreeNode node = null;
			foreach (string part in path.Split('_'))
			{
				int index;
				if (!int.TryParse(part, out index) || index < 0 || index >= list.Count)
					return null;
				node = list[index];
				list = node.Nodes;
			}
			return node;
		}

		/// <summary>"e:path" expands a server-side node (NodeExpand); "c:path" clicks a node (NodeClick).</summary>
		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			if (string.IsNullOrEmpty(eventArgument) || eventArgument.Length < 3)
				return;
			RadTreeNode node = FindByPath(eventArgument.Substring(2));
			if (node == null)
				return;
			if (eventArgument[0] == 'e')
			{
				if (node.Expanded && node.Nodes.Count > 0)
				{
					node.Expanded = false;
					return;
				}
				node.Expanded = true;
				RadTreeNodeEventHandler handler = (RadTreeNodeEventHandler)Events[EventNodeExpand];
				if (handler != null && (node.Nodes.Count == 0 || node.ExpandMode == ExpandMode.ServerSide))
					handler(this, new RadTreeNodeEventArgs(node));
			}
			else if (eventArgument[0] == 'c')
			{
				foreach (RadTreeNode other in GetAllNodes())
					other.Selected = false;
				node.Selected = true;
				RadTreeNodeEventHandler handler = (RadTreeNodeEventHandler)Events[EventNodeClick];
				if (handler != null)
					handler(this, new RadTreeNodeEventArgs(node));
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
				Page.ClientScript.RegisterClientScriptBlock(typeof(RadTreeView), "RadTreeView",
					"function RadTreeToggle(id){var u=document.getElementById(id);if(!u)return;var o=u.style.display=='none';u.style.display=o?'':'none';" +
					"var t=document.getElementById(id+'_t');if(t)t.innerHTML=o?'&#8722;':'+';}", true);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, string.IsNullOrEmpty(CssClass) ? "RadTreeView" : "RadTreeView " + CssClass);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderNodes(writer, nodes, true);
		}

		private void RenderNodes(HtmlTextWriter writer, RadTreeNodeCollection list, bool visible)
		{
			if (list.Count == 0)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (RadTreeNode node in list)
			{
				if (!node.Visible)
					continue;
				string id = ClientID + "_" + node.Path;
				bool serverExpand = node.ExpandMode != ExpandMode.ClientSide;
				bool expandable = node.Nodes.Count > 0 || serverExpand;
				if (node.Selected)
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "TreeNodeSelected");
				writer.RenderBeginTag(HtmlTextWriterTag.Li);

				if (expandable)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Id, id + "_c_t");
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "TreeToggle");
					// A server-expanded node without children yet (Expanded from the tree's XML) asks the server too.
					bool toServer = serverExpand && (node.Nodes.Count == 0 || (node.ExpandMode == ExpandMode.ServerSide && !node.Expanded));
					writer.AddAttribute(HtmlTextWriterAttribute.Href, toServer
						? Page.ClientScript.GetPostBackClientHyperlink(this, "e:" + node.Path, true)
						: "javascript:RadTreeToggle('" + id + "_c')");
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(node.Expanded && node.Nodes.Count > 0 ? "&#8722;" : "+");
					writer.RenderEndTag();
					writer.Write(" ");
				}

				string image = node.Expanded && !string.IsNullOrEmpty(node.ImageExpandedUrl) ? node.ImageExpandedUrl : node.ImageUrl;
				if (!string.IsNullOrEmpty(image))
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(image));
					writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
					writer.Write(" ");
				}

				if (node.Enabled)
				{
					string href = !string.IsNullOrEmpty(node.NavigateUrl) ? ResolveClientUrl(node.NavigateUrl)
						: (Events[EventNodeClick] != null ? Page.ClientScript.GetPostBackClientHyperlink(this, "c:" + node.Path, true) : "javascript:void(0)");
					writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
					if (!string.IsNullOrEmpty(node.Target))
						writer.AddAttribute(HtmlTextWriterAttribute.Target, node.Target);
					if (!string.IsNullOrEmpty(BeforeClientClick))
						writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "if(typeof(" + BeforeClientClick + ")=='function' && " + BeforeClientClick + "({Text:'" +
							HttpUtility.JavaScriptStringEncode(node.Text) + "',Value:'" + HttpUtility.JavaScriptStringEncode(node.Value) + "',NavigateUrl:'" +
							HttpUtility.JavaScriptStringEncode(node.NavigateUrl) + "',Category:'" + HttpUtility.JavaScriptStringEncode(node.Category) + "'})===false) return false;");
				}
				if (!string.IsNullOrEmpty(node.ToolTip))
					writer.AddAttribute(HtmlTextWriterAttribute.Title, node.ToolTip);
				writer.AddAttribute(HtmlTextWriterAttribute.Class, node.Enabled ? "TreeNode" : "TreeNodeDisabled");
				writer.RenderBeginTag(node.Enabled ? HtmlTextWriterTag.A : HtmlTextWriterTag.Span);
				// The code gives node text as HTML (folder names with &nbsp;): its entities are shown as their
				// characters, and the rest stays encoded, so a name can't bring markup in.
				writer.WriteEncodedText(HttpUtility.HtmlDecode(node.Text));
				writer.RenderEndTag();

				if (node.Nodes.Count > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Id, id + "_c");
					if (!node.Expanded)
						writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					RenderNodes(writer, node.Nodes, node.Expanded);
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
}
