<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_cat_labels" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Categorization policy wizard, step "labels": the label the policy puts on the e-mails it applies to. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="Label" /><br />
	<asp:Label ID="lblDescription" runat="server" Text="The label put on the e-mails this policy applies to (a new one, or one the other policies use):" /></p>
<p>
	<rad:RadComboBox ID="comboRetentionLabels" runat="server" AllowCustomText="true" EnableLoadOnDemand="true" ExternalCallBackPage="~/labelsstreamer.aspx" Width="260px" OnSelectedIndexChanged="comboRetentionLabels_SelectedIndexChanged" />
	<asp:Image ID="imgError" runat="server" AlternateText="!" Visible="false" />
</p>
