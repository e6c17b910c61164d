<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_ds_verify" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Mail-server wizard, step "verify": one callback tests the connection through the data source tests of Core2
     (/DSTests); the host's UpdateProg enables the wizard's buttons when the answer comes. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<rad:RadCallback ID="RadCallback" runat="server" OnCallback="RadCallback_Callback"
	ControlsToUpdate="LBL_Progress2" />
<p><asp:Label ID="LBL_Progress2" runat="server" /></p>
