<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.ExcludeArchive" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Archiving restrictions (ExcludeArchive): which directions of e-mail are archived (incoming, outgoing, internal)
     and the list of e-mail addresses and accounts excluded from, or solely included in, archiving (CSArchiving).
     Entries are added and removed on the page; Save stores them all. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Archiving restrictions" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="Which e-mail is archived, and the addresses and accounts excluded from or included in archiving." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:Label ID="lblArchivingOptions" runat="server" CssClass="section" Text="Archiving options" />
	<asp:Label ID="lblArchivingOptionsDesc" runat="server" CssClass="sectionDesc" Text="Archive these kinds of e-mail:" />
	<asp:CheckBox ID="inboundBox" runat="server" Text="Incoming e-mail" /><br />
	<asp:CheckBox ID="outboundBox" runat="server" Text="Outgoing e-mail" /><br />
	<asp:CheckBox ID="internalBox" runat="server" Text="Internal e-mail" />
	<asp:Label ID="lblUserExcludeOptions" runat="server" CssClass="section" Text="Archiving restrictions" />
	<asp:Label ID="lblUserExcludeDescription" runat="server" CssClass="sectionDesc" Text="Leave out, or archive only, the e-mail of the addresses and accounts in the list." />
	<asp:CheckBox ID="chkEnableArchivingRestriction" runat="server" Text="Enable archiving restrictions" AutoPostBack="true" OnCheckedChanged="chkEnableArchivingRestriction_CheckedChanged" />
	<fieldset id="fldRestrictionSettings" runat="server" style="margin-top: 6px">
		<legend><asp:Label ID="lblArchivingRestrictionSettings" runat="server" Text="Restriction settings" /></legend>
		<asp:Label ID="lblUsingExclusionList" runat="server" Text="Using the list as an exclusion list:" /><br />
		<asp:RadioButton ID="optExcludeFromList" runat="server" GroupName="ExcludeMode" Text="Do not archive e-mail from or to the addresses in the list" /><br />
		<asp:RadioButton ID="optExcludeFromListLoose" runat="server" GroupName="ExcludeMode" Text="Do not archive e-mail whose sender and all recipients are in the list" />
		<asp:Label ID="lblExcludeFromListLooseNote" runat="server" Text="" /><br />
		<asp:Label ID="lblUsingInclusionList" runat="server" Text="Using the list as an inclusion list:" /><br />
		<asp:RadioButton ID="optArchiveFromList" runat="server" GroupName="ExcludeMode" Text="Archive only e-mail from or to the addresses in the list" /><br />
		<asp:RadioButton ID="optArchiveFromListStrict" runat="server" GroupName="ExcludeMode" Text="Archive only e-mail whose sender and all recipients are in the list" />
		<p>
			<asp:Label ID="lblUserList" runat="server" Text="List:" /><br />
			<rad:RadComboBox ID="cboExcludeOption" runat="server" AutoPostBack="true" Width="120px" OnSelectedIndexChanged="comboExcludeOption_SelectedIndexChanged" />
			<asp:TextBox ID="txtUser" runat="server" Width="240px" />
			<rad:RadComboBox ID="cboAccounts" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="240px" ExternalCallBackPage="~/usersstreamer.aspx" />
			<asp:Button ID="butAdd" runat="server" Text="Add" OnClick="addNewExcludeItem" />
		</p>
		<rad:RadGrid ID="lstExceptions" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstExceptions_DeleteCommand">
			<MasterTableView AutoGenerateColumns="false">
				<Columns>
					<rad:GridTemplateColumn HeaderText="">
						<ItemTemplate><img src='<%# ResolveImage(Container.DataItem) %>' alt="" onerror="this.style.display='none'" /></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Address or account">
						<ItemTemplate><%# Server.HtmlEncode(ResolveExcludeEntry((BradaTro.CS.ExcludeEntry)Container.DataItem)) %></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridButtonColumn CommandName="Delete" Text="Delete" />
				</Columns>
			</MasterTableView>
		</rad:RadGrid>
	</fieldset>
</asp:Content>
