<%@ Page language="c#" Codebehind="PMFuturePlanQuery.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMFuturePlanQuery" %>
<!DOCTYPE html>
<html>
<head><title>PMFuturePlanQuery</title></head>
<body>
	<form id="frmMst" method="post" runat="server">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<table id="Table1" runat="server">
			<tr>
				<td><asp:Label id="lblResourceType" runat="server" /></td>
				<td><asp:DropDownList id="ddlResourceType" runat="server" AutoPostBack="True" /></td>
				<td><asp:Label id="lblResourceGroup" runat="server" /></td>
				<td><asp:DropDownList id="ddlResourceGroup" runat="server" AutoPostBack="True" /></td>
				<td><asp:Label id="lblResourceName" runat="server" /></td>
				<td><asp:DropDownList id="ddlResourceName" runat="server" AutoPostBack="True" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblPeriod" runat="server" /></td>
				<td><asp:DropDownList id="ddlPeriod" runat="server" AutoPostBack="True" /></td>
				<td><asp:Label id="lblQueryPeriod" runat="server" /></td>
				<td><asp:TextBox id="ttbQueryPeriod" runat="server" Columns="5" /> <asp:Label id="lblDay" runat="server" /></td>
				<td colspan="2"><asp:Button id="btnQuery" runat="server" /> <asp:Button id="btnExport" runat="server" Enabled="False" /></td>
			</tr>
		</table>
		<asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:BoundColumn DataField="PMTYPE" SortExpression="PMTYPE" HeaderText="colPMType" />
				<asp:BoundColumn DataField="PERIODNAME" SortExpression="PERIODNAME" HeaderText="colPeriodName" />
				<asp:BoundColumn DataField="RESOURCETYPE" SortExpression="RESOURCETYPE" HeaderText="colResourceType" />
				<asp:BoundColumn DataField="PMRESOURCE" SortExpression="PMRESOURCE" HeaderText="colResourceName" />
				<asp:BoundColumn DataField="PLANDATE" SortExpression="PLANDATE" HeaderText="colPlanDate" />
				<asp:BoundColumn DataField="TOLERANCE" SortExpression="TOLERANCE" HeaderText="colTolerance" />
				<asp:BoundColumn DataField="GROUPNAME" SortExpression="GROUPNAME" HeaderText="colPMItemGroup" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
