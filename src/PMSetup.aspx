<%@ Page language="c#" Codebehind="PMSetup.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMSetup" %>
<!DOCTYPE html>
<html>
<head>
	<title>PMSetup</title>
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
		<asp:Panel id="pnlControl" runat="server">
			<table id="tblQuery" runat="server">
				<tr>
					<td><asp:Label id="lblPMType" runat="server" /></td>
					<td><asp:DropDownList id="ddlPMType" runat="server" AutoPostBack="True" /></td>
					<td><asp:Label id="lblPeriod" runat="server" /></td>
					<td><asp:DropDownList id="ddlPeriod" runat="server" AutoPostBack="True" /></td>
				</tr>
				<tr>
					<td><asp:Label id="lblResourceType" runat="server" /></td>
					<td><asp:DropDownList id="ddlResourceType" runat="server" AutoPostBack="True" /></td>
					<td><asp:Label id="lblResourceName" runat="server" /></td>
					<td><asp:DropDownList id="ddlResourceName" runat="server" AutoPostBack="True" /></td>
				</tr>
			</table>
			<asp:Button id="btnQuery" runat="server" />
			<asp:Button id="btnAdd" runat="server" />
		</asp:Panel>
		<asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:BoundColumn DataField="PM_SETUP_SID" ReadOnly="True" Visible="False" />
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Delete" />
				<asp:EditCommandColumn ButtonType="PushButton" />
				<asp:TemplateColumn SortExpression="PMTYPE" HeaderText="colPMType">
					<ItemTemplate> <asp:Label id="lblPMTypeItem" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "PMTYPE") %>' /> </ItemTemplate>
					<EditItemTemplate> <asp:DropDownList id="ddlPMTypeEdit" runat="server" SelectedIndex='<%# fintSelectedIndex(DataBinder.Eval(Container.DataItem, "PMTYPE").ToString(), "PMTYPE") %>'>
						<asp:ListItem Value="CALIBRATION">CALIBRATION</asp:ListItem><asp:ListItem Value="PM">PM</asp:ListItem>
					</asp:DropDownList> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="PERIODNAME" HeaderText="colPeriodName">
					<ItemTemplate> <asp:Label id="lblPeriodItem" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "PERIODNAME") %>' /> </ItemTemplate>
					<EditItemTemplate> <asp:DropDownList id="ddlPeriodEdit" runat="server" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="RESOURCETYPE" HeaderText="colResourceType">
					<ItemTemplate> <asp:Label id="lblResourceTypeItem" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:DropDownList id="ddlResourceTypeEdit" runat="server">
						<asp:ListItem Value="EQPID">EQP ID</asp:ListItem><asp:ListItem Value="EQPGROUP">EQP GROUP</asp:ListItem><asp:ListItem Value="EQPTYPE">EQP TYPE</asp:ListItem>
						<asp:ListItem Value="TOOLID">TOOL ID</asp:ListItem><asp:ListItem Value="TOOLGROUP">TOOL GROUP</asp:ListItem><asp:ListItem Value="TOOLTYPE">TOOL TYPE</asp:ListItem>
						<asp:ListItem Value="CARID">CAR ID</asp:ListItem><asp:ListItem Value="CARGROUP">CAR GROUP</asp:ListItem><asp:ListItem Value="CARTYPE">CAR TYPE</asp:ListItem>
					</asp:DropDownList> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="RESOURCENAME" HeaderText="colResourceName">
					<ItemTemplate> <asp:Label id="lblResourceNameItem" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:DropDownList id="ddlResourceNameEdit" runat="server" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="TOLERANCE" HeaderText="colTolerance">
					<ItemTemplate> <asp:Label id="lblToleranceItem" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:TextBox id="txtTolerance" runat="server" Columns="5" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="PERIODRULE" HeaderText="colPeriodRule">
					<ItemTemplate> <asp:Label id="lblPeriodRuleItem" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "PERIODRULE") %>' /> </ItemTemplate>
					<EditItemTemplate> <asp:DropDownList id="ddlPeriodRuleEdit" runat="server" SelectedIndex='<%# fintSelectedIndex(DataBinder.Eval(Container.DataItem, "PERIODRULE").ToString(), "PERIODRULE") %>'>
						<asp:ListItem Value="PLAN">PLAN</asp:ListItem><asp:ListItem Value="ACTUAL">ACTUAL</asp:ListItem>
					</asp:DropDownList> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="GROUPNAME" HeaderText="colPMItemGroup">
					<ItemTemplate> <asp:Label id="lblGroupItem" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:DropDownList id="ddlGroupEdit" runat="server" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="colAlarmModule">
					<ItemTemplate> <asp:Label id="lblModuleItem" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:DropDownList id="ddlModuleEdit" runat="server" AutoPostBack="True" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="ALMTYPENAME" HeaderText="colAlarmType">
					<ItemTemplate> <asp:Label id="lblAlarmTypeItem" runat="server" /> </ItemTemplate>
					<EditItemTemplate> <asp:DropDownList id="ddlAlarmTypeEdit" runat="server" /> </EditItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="PMTYPE" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="RESOURCETYPE" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="RESOURCEID" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="RESOURCENAME" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="PM_PERIOD_SID" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="PERIODNAME" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="PM_ITEMGROUP_SID" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="GROUPNAME" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="PERIODRULE" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="ALM_TYPE_SID" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="ALMTYPENAME" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="TAG" ReadOnly="True" Visible="False" />
				<asp:BoundColumn DataField="MOD" ReadOnly="True" Visible="False" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
