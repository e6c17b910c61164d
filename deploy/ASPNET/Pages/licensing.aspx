<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.Licensing" %>
<%-- Licensing (Licensing): the licence key (CSLicensing.Key) and what the licence service says about it: evaluation
     days left, licensed and counted users, grace period. Every load checks the key in the box; Save stores it only
     when the licence service accepts it. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Licensing" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The licence key of the product and the state of the licence." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td style="width: 140px"><asp:Label ID="lblLicenseKey" runat="server" Text="Licence key:" AssociatedControlID="txtLicenseKey" /></td>
			<td><asp:TextBox ID="txtLicenseKey" runat="server" Width="320px" /></td>
			<td><asp:Button ID="butVerify" runat="server" Text="Verify" OnClick="VerifyUserKey" /></td>
		</tr>
		<tr>
			<td></td>
			<td colspan="2"><asp:Label ID="txtLicenseKeyWarning" runat="server" /></td>
		</tr>
	</table>
	<asp:PlaceHolder ID="plhInfo" runat="server" Visible="false">
		<asp:PlaceHolder ID="plhEvaluation" runat="server" Visible="false">
			<p><asp:Label ID="txtEvaluationText" runat="server" /></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhLicensed" runat="server" Visible="false">
			<table cellpadding="3" cellspacing="0">
				<tr>
					<td style="width: 140px"><asp:Label ID="lblLicenseStatus" runat="server" Text="Licence status:" /></td>
					<td><asp:Label ID="txtStatus" runat="server" /></td>
				</tr>
				<tr>
					<td><asp:Label ID="Label1" runat="server" /></td>
					<td><asp:Label ID="txtAddStatus" runat="server" /></td>
				</tr>
				<tr>
					<td></td>
					<td>
						<asp:ImageButton ID="imgEval" runat="server" AlternateText="Extend evaluation" OnClick="ExtendEvaluation" />
						<asp:ImageButton ID="imgBuy" runat="server" AlternateText="Buy now" OnClick="BuyNow" />
					</td>
				</tr>
			</table>
		</asp:PlaceHolder>
		<asp:Label ID="lblStatistics" runat="server" CssClass="section" Text="Statistics" />
		<table cellpadding="3" cellspacing="0">
			<tr>
				<td style="width: 140px"><asp:Label ID="lblLicensedUsers" runat="server" Text="Licensed users:" /></td>
				<td><asp:Label ID="txtLicensedUsers" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label ID="lblMailEnabledUsers" runat="server" Text="Mail-enabled users:" /></td>
				<td><asp:Label ID="txtRunningUsers" runat="server" /></td>
			</tr>
			<tr>
				<td></td>
				<td><asp:Label ID="txtRunningDays" runat="server" /></td>
			</tr>
		</table>
	</asp:PlaceHolder>
</asp:Content>
