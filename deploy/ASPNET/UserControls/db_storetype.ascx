<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_storetype" %>
<%@ Import Namespace="BradaTro.CS" %>
<%-- Archive-store wizard, step "storetype": SQL Server, SQL Server with binaries in folders, or the embedded
     Firebird database with binaries in folders. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblSelectArchiveType" runat="server" Text="Select the type of the archive store:" /></p>
<p><asp:RadioButton ID="RB_DbSql" runat="server" GroupName="StoreType" Text="SQL Server database"
		Checked='<%# DbType == DatabaseType.MsSql %>' /><br />
	<asp:Label ID="lblSqlRecommend" runat="server" Text="E-mails and metadata in one SQL Server database." /></p>
<p><asp:RadioButton ID="RB_DbSqlFs" runat="server" GroupName="StoreType" Text="SQL Server database and file system"
		Checked='<%# DbType == DatabaseType.FS && MetaDbType == MetaDbEngine.MsSql %>' /><br />
	<asp:Label ID="lblSQLFsRecommend" runat="server" Text="Metadata in SQL Server, e-mails in folders." /></p>
<p><asp:Label ID="lbFs" runat="server" Text="File system with " /><asp:RadioButton ID="RB_FireBird" runat="server" GroupName="StoreType" Text="Firebird database"
		Checked='<%# DbType == DatabaseType.FS && MetaDbType == MetaDbEngine.FireBird %>' /><br />
	<asp:Label ID="lblFireBirdRecommend" runat="server" Text="Metadata in a Firebird database file, e-mails in folders." />
	<asp:Label ID="lbEmbedded" runat="server" Text="(embedded, no database server needed)" /></p>
