<%@ Page Language="C#" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.Default" %>
<!DOCTYPE html>
<html>
<head><title>PM</title></head>
<body>
	<form id="frmMst" runat="server">
		<h3><asp:Label ID="lblFunName" runat="server" Text="Preventive Maintenance" /></h3>
		<asp:Panel ID="pnlSignIn" runat="server">
			<asp:Label ID="lblUserID" runat="server" />
			<asp:TextBox ID="ttbUserID" runat="server" />
			<asp:Button ID="btnSignIn" runat="server" />
		</asp:Panel>
		<asp:Panel ID="pnlMenu" runat="server" />
		<p><asp:Label ID="lblStatus" runat="server" EnableViewState="False" /></p>
	</form>
</body>
</html>
