<%@ Page language="c#" Codebehind="PMItem.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMItem" %>
<!DOCTYPE html>
<html>
<head>
	<title>PMItem</title>
	<script type="text/javascript">
		var bDelete = false, DelKey = '';
		function ConfirmDelete() {
			if (!bDelete) return true;
			bDelete = false;
			return confirm('<%= WipReference.Query.ScriptValue(DelConfirmStr) %> ' + DelKey);
		}
	</script>
</head>
<body>
	<form id="frmMst" method="post" runat="server" onsubmit="return ConfirmDelete();">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<asp:Label id="lblItemName" runat="server" />
		<asp:TextBox id="ttbItemName" runat="server" />
		<asp:Button id="btnQuery" runat="server" />
		<asp:Button id="btnAdd" runat="server" />
		<br /><asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Delete" />
				<asp:EditCommandColumn ButtonType="PushButton" />
				<asp:BoundColumn DataField="ITEMNAME" SortExpression="ITEMNAME" HeaderText="colItemName" />
				<asp:TemplateColumn SortExpression="STATUS" HeaderText="colStatus">
					<ItemTemplate> <asp:Label id="lblItemStatus" runat="server" /> </ItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="DCFLAG" HeaderText="colDCFlag">
					<ItemTemplate> <asp:Label id="lblItemDCFlag" runat="server" /> </ItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="DISPLAYMSG" SortExpression="DISPLAYMSG" HeaderText="colDisplayMsg" />
				<asp:BoundColumn DataField="DESCR" SortExpression="DESCR" HeaderText="colDescr" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
