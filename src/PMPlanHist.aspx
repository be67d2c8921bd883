<%@ Page language="c#" Codebehind="PMPlanHist.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMPlanHist" %>
<!DOCTYPE html>
<html>
<head>
	<title>PMPlanHist</title>
	<script type="text/javascript">
		function ShowPMHistDetail(sid) {
			window.open('PMPlanHistDetail.aspx?HistSID=' + encodeURIComponent(sid), 'PMPlanHistDetail', 'width=900,height=500,scrollbars=yes,resizable=yes');
		}
	</script>
</head>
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
				<td><asp:Label id="lblStartDate" runat="server" /></td>
				<td><asp:TextBox id="ttbStartDate" runat="server" /></td>
				<td><asp:Label id="lblEndDate" runat="server" /></td>
				<td><asp:TextBox id="ttbEndDate" runat="server" /></td>
				<td><asp:Label id="lblEnterStatus" runat="server" /></td>
				<td><asp:DropDownList id="ddlStatus" runat="server" AutoPostBack="True" /></td>
			</tr>
		</table>
		<asp:Button id="btnQuery" runat="server" />
		<asp:Button id="btnExport" runat="server" Enabled="False" />
		<br /><asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:BoundColumn DataField="ACTUALDATE" SortExpression="ACTUALDATE" HeaderText="colActualDate" />
				<asp:BoundColumn DataField="ENTERSTATUS" SortExpression="ENTERSTATUS" HeaderText="colEnterStatus" />
				<asp:TemplateColumn SortExpression="RUNBASE" HeaderText="colRunBase">
					<ItemTemplate> <asp:Label id="lblRunBase" runat="server" /> </ItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="PMTYPE" SortExpression="PMTYPE" HeaderText="colPMType" />
				<asp:BoundColumn DataField="RESOURCETYPE" SortExpression="RESOURCETYPE" HeaderText="colResourceType" />
				<asp:BoundColumn DataField="PMRESOURCE" SortExpression="PMRESOURCE" HeaderText="colResourceName" />
				<asp:BoundColumn DataField="PERIODCODE" SortExpression="PERIODCODE" />
				<asp:BoundColumn DataField="PLANDATE" SortExpression="PLANDATE" HeaderText="colPlanDate" />
				<asp:BoundColumn DataField="TOLERANCE" SortExpression="TOLERANCE" HeaderText="colTolerance" />
				<asp:BoundColumn DataField="PMGROUP" SortExpression="PMGROUP" HeaderText="colPMItemGroup" />
				<asp:BoundColumn DataField="EXTENDDAY" SortExpression="EXTENDDAY" HeaderText="colExtendDay" />
				<asp:BoundColumn DataField="EXTENDDESCR" HeaderText="colExtendDescr" />
				<asp:BoundColumn DataField="PMCOUNT" SortExpression="PMCOUNT" HeaderText="colPMCount" />
				<asp:BoundColumn DataField="ACCUMULATECOUNT" SortExpression="ACCUMULATECOUNT" HeaderText="colAccumulateCount" />
				<asp:BoundColumn DataField="DESCR" HeaderText="colDescr" />
				<asp:BoundColumn DataField="USERID" SortExpression="USERID" HeaderText="colUserID" />
				<asp:TemplateColumn HeaderText="colPMDetail" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
