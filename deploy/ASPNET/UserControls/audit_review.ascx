<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_review" %>
<%-- SQL Server auditing wizard, step "review": the summary of the audit database; Finish returns it to the page. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblReview" runat="server" CssClass="title" Text="Review the auditing settings and press Finish." /></p>
<p><asp:Label ID="lblServer" runat="server" /><br />
	<asp:Label ID="lblDatabase" runat="server" /><br />
	<asp:Label ID="lblEnabled" runat="server" /><br />
	<asp:Label ID="lblTracePath" runat="server" /></p>
