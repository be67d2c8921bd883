<%@ Page language="c#" Codebehind="PMPlanNowModify.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMPlanNowModify" %>
<!DOCTYPE html>
<html>
<head><title>PMPlanNowModify</title></head>
<body>
	<form id="frmMst" method="post" runat="server">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<table id="Table1" runat="server">
			<tr>
				<td><asp:Label id="lblResourceName" runat="server" /></td><td><asp:TextBox id="ttbResourceName" runat="server" /></td>
				<td><asp:Label id="lblResourceType" runat="server" /></td><td><asp:TextBox id="ttbResourceType" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblItemGroup" runat="server" /></td><td><asp:TextBox id="ttbItemGroup" runat="server" /></td>
				<td><asp:Label id="lblPeriod" runat="server" /></td><td><asp:TextBox id="ttbPeriod" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblPlanDate" runat="server" /></td><td><asp:TextBox id="ttbPlanDate" runat="server" /></td>
				<td><asp:Label id="lblTolerance" runat="server" /></td><td><asp:TextBox id="ttbTolerance" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblSendAlarm" runat="server" /></td><td><asp:TextBox id="ttbSendMail" runat="server" /></td>
				<td><asp:Label id="lblDescription" runat="server" /></td><td><asp:TextBox id="ttbDescr" runat="server" /></td>
			</tr>
		</table>
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<Columns>
				<asp:BoundColumn DataField="DISPLAYMSG" HeaderText="colDisplayMsg" />
				<asp:BoundColumn DataField="ITEMNAME" />
			</Columns>
		</asp:DataGrid>
		<asp:Button id="btnSave" runat="server" />
		<asp:Button id="btnExit" runat="server" />
		<br /><asp:Label id="lblStatus" runat="server" EnableViewState="False" />
	</form>
</body>
</html>
