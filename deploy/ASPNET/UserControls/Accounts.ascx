<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.Accounts" %>
<%-- The account list (Accounts): one row per archived account of the store, with its name, account, primary
     address and the number of its archived e-mails. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<style type="text/css">
.RadGrid table { width: 100%; border-collapse: collapse; }
.RadGrid th { text-align: left; background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 3px 5px; font-weight: normal; }
.RadGrid td { padding: 3px 5px; border-bottom: 1px solid #e4e8f0; }
</style>
<radT:RadGrid ID="AccountsGrid" runat="server" AutoGenerateColumns="false">
	<MasterTableView AutoGenerateColumns="false">
		<Columns>
			<radT:GridTemplateColumn HeaderText="Name">
				<ItemTemplate><span class="accountName"><%# GetUserName(Container.DataItem) %></span></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Account">
				<ItemTemplate><%# GetAccountName(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="E-mail address">
				<ItemTemplate><%# GetPrimaryAddress(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="E-mails">
				<ItemTemplate><span class="accountCount"><%# GetEmailsCount(Container.DataItem) %></span></ItemTemplate>
			</radT:GridTemplateColumn>
		</Columns>
	</MasterTableView>
</radT:RadGrid>
