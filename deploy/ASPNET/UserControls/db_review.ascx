<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_review" %>
<%-- Archive-store wizard, step "review": the summary of the new or changed store; Finish returns it to the page. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblNote" runat="server" Text="Review the archive store settings and press Finish." /></p>
<asp:Panel ID="panel1" runat="server"><asp:Label ID="LBL_Summary" runat="server" /></asp:Panel>
