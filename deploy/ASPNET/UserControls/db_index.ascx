<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_index" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Archive-store wizard, step "index": the folder of the store's search index on the Search service's host. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblNote" runat="server" Text="Folder of the search index of this archive store:" /></p>
<p><asp:TextBox ID="TXB_Filename" runat="server" CssClass="editbox" Width="420px" Text='<%# IndexPath %>' />
	<asp:Image ID="IMG_Error" runat="server" AlternateText="!" Visible="false" /></p>
<p><asp:Label ID="lblFullPath" runat="server" Text="Give the full path of an empty folder, or of the store's existing index, on the Search service's computer." /></p>
<asp:Panel ID="Panel1" runat="server" Height="180px" ScrollBars="Auto" BorderWidth="1px">
	<rad:RadTreeView ID="RadTreeView1" runat="server" OnNodeExpand="RadTreeView1_NodeExpand" OnNodeClick="RadTreeView1_NodeClick" />
</asp:Panel>
