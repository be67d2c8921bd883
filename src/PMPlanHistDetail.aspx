<%@ Page language="c#" Codebehind="PMPlanHistDetail.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMPlanHistDetail" %>
<!DOCTYPE html>
<html>
<head><title>PMPlanHistDetail</title></head>
<body>
	<form id="frmMst" method="post" runat="server">
		<table id="Table1" runat="server">
			<tr>
				<td><asp:Label id="lblResourceName" runat="server" /></td><td><asp:TextBox id="ttbResourceName" runat="server" ReadOnly="True" /></td>
				<td><asp:Label id="lblResourceType" runat="server" /></td><td><asp:TextBox id="ttbResourceType" runat="server" ReadOnly="True" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblItemGroup" runat="server" /></td><td><asp:TextBox id="ttbItemGroup" runat="server" ReadOnly="True" /></td>
				<td><asp:Label id="lblPeriod" runat="server" /></td><td><asp:TextBox id="ttbPeriod" runat="server" ReadOnly="True" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblPlanDate" runat="server" /></td><td><asp:TextBox id="ttbPlanDate" runat="server" ReadOnly="True" /></td>
				<td><asp:Label id="lblTolerance" runat="server" /></td><td><asp:TextBox id="ttbTolerance" runat="server" ReadOnly="True" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblSendAlarm" runat="server" /></td><td><asp:TextBox id="ttbSendMail" runat="server" ReadOnly="True" /></td>
				<td><asp:Label id="lblDescription" runat="server" /></td><td><asp:TextBox id="ttbDescr" runat="server" ReadOnly="True" /></td>
			</tr>
		</table>
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<Columns>
				<asp:BoundColumn DataField="DISPLAYMSG" HeaderText="colDisplayMsg" />
				<asp:BoundColumn DataField="ITEMNAME" />
			</Columns>
		</asp:DataGrid>
		<asp:Button id="btnExit" runat="server" />
		<br /><asp:Label id="lblStatus" runat="server" EnableViewState="False" />
	</form>
</body>
</html>
