<%@ Page language="c#" Codebehind="PMRunBaseEnterModify.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMRunBaseEnterModify" %>
<!DOCTYPE html>
<html>
<head><title>PMRunBaseEnterModify</title></head>
<body>
	<form id="frmMst" method="post" runat="server">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<table id="Table1" runat="server">
			<tr>
				<td><asp:Label id="lblResourceName" runat="server" /></td><td><asp:TextBox id="ttbResourceName" runat="server" /></td>
				<td><asp:Label id="lblResourceType" runat="server" /></td><td><asp:TextBox id="ttbResourceType" runat="server" /></td>
				<td><asp:Label id="lblItemGroup" runat="server" /></td><td><asp:TextBox id="ttbItemGroup" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblPMCount" runat="server" /></td><td><asp:TextBox id="ttbPMCount" runat="server" /></td>
				<td><asp:Label id="lblAccumulateCount" runat="server" /></td><td><asp:TextBox id="ttbAccumulateCount" runat="server" /></td>
				<td><asp:Label id="lblTotalCount" runat="server" /></td><td><asp:TextBox id="ttbTotalCount" runat="server" /></td>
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
