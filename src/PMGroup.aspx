<%@ Page language="c#" Codebehind="PMGroup.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMGroup" %>
<!DOCTYPE html>
<html>
<head>
	<title>PMGroup</title>
	<script type="text/javascript">
		var bSubmit = false;
		function ConfirmDelete() {
			if (!bSubmit) return true;
			bSubmit = false;
			return confirm('<%= WipReference.Query.ScriptValue(DelConfirmStr) %>');
		}
	</script>
</head>
<body>
	<form id="frmMst" method="post" runat="server" onsubmit="return ConfirmDelete();">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<table>
			<tr>
				<td><asp:Label id="lblGroupName" runat="server" /></td>
				<td><asp:TextBox id="ttbGroupName" runat="server" /></td>
				<td><asp:Button id="btnQuery" runat="server" /> <asp:Button id="btnAdd" runat="server" /></td>
			</tr>
		</table>
		<asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Delete" />
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Edit" />
				<asp:BoundColumn DataField="SID" Visible="False" />
				<asp:BoundColumn DataField="GROUPNAME" SortExpression="GROUPNAME" HeaderText="colGroupName" />
				<asp:BoundColumn DataField="OnLineDescr" SortExpression="OnLineDescr" HeaderText="colDescr" />
				<asp:BoundColumn DataField="ACTIVEVERSION" SortExpression="ACTIVEVERSION" HeaderText="colActiveVersion" />
				<asp:BoundColumn DataField="CURRENTVERSION" SortExpression="CURRENTVERSION" HeaderText="colCurrentVersion" />
				<asp:BoundColumn DataField="TAG" Visible="False" />
				<asp:BoundColumn DataField="MOD" Visible="False" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
