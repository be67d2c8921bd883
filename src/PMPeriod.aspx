<%@ Page language="c#" Codebehind="PMPeriod.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMPeriod" %>
<!DOCTYPE html>
<html>
<head>
	<title>PMPeriod</title>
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
		<asp:Label id="lblPeriodName" runat="server" />
		<asp:TextBox id="ttbPeriod" runat="server" />
		<asp:Button id="btnQuery" runat="server" />
		<asp:Button id="btnAdd" runat="server" />
		<asp:Button id="Button1" runat="server" Visible="False" />
		<br /><asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Delete" />
				<asp:EditCommandColumn ButtonType="PushButton" />
				<asp:BoundColumn DataField="SID" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="TAG" ReadOnly="True" Visible="False" />
				<asp:TemplateColumn SortExpression="PERIODNAME" HeaderText="colPeriodName">
					<ItemTemplate> <asp:Label id="lblPeriodNameItem" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:TextBox id="tbPeriodName" runat="server" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="STATUS" HeaderText="colStatus">
					<ItemTemplate> <asp:Label id="lblStatusItem" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:RadioButton id="rbtEnable" runat="server" GroupName="Status" /> <asp:RadioButton id="rbtDisable" runat="server" GroupName="Status" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="PERIODCODE" HeaderText="colPeriodValue">
					<ItemTemplate> <asp:Label id="lblPeriodCode" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:TextBox id="tbPeriodValue" runat="server" Columns="5" /> <asp:DropDownList id="ddlPeriodCode" runat="server" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="DESCR" HeaderText="colDescr">
					<ItemTemplate> <asp:Label id="lblDescr" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:TextBox id="tbDescription" runat="server" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="ACTIVEFLAG" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="MOD" ReadOnly="True" Visible="False" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
