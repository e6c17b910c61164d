<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_metapath" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Archive-store wizard, step "metapath": the Firebird database file (.fdb) on the Store's host, typed or picked
     from the host's folders. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblNote" runat="server" Text="Firebird database file of the archive store's metadata:" /></p>
<p><asp:TextBox ID="TXB_Filename" runat="server" CssClass="editbox" Width="420px" Text='<%# MetaPath %>' />
	<asp:Image ID="IMG_FdbError" runat="server" AlternateText="!" Visible="false" /></p>
<p><asp:Label ID="lblFullPathNote" runat="server" Text="Give the full path of a new or existing .fdb file on the Store's computer." /></p>
<asp:Panel ID="Panel1" runat="server" Height="180px" ScrollBars="Auto" BorderWidth="1px">
	<rad:RadTreeView ID="RadTreeView1" runat="server" OnNodeExpand="RadTreeView1_NodeExpand" OnNodeClick="RadTreeView1_NodeClick" />
</asp:Panel>
