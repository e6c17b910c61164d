<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_traceverfiy" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- SQL Server auditing wizard, step "traceverify": a callback that starts (or stops) the SQL Server traces of the
     audited archive stores through the Store's audit component. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<rad:RadCallback ID="RadCallback1" runat="server" OnCallback="RadCallback_Callback"
	ControlsToUpdate="LBL_Progress2" />
<p><asp:Label ID="LBL_Progress2" runat="server" /></p>
