<%@ Page language="c#" Codebehind="PMPlan.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMPlan" %>
<!DOCTYPE html>
<html>
<head>
	<title>PMPlan</title>
	<script type="text/javascript">
		// Extend asks for the days and a description in the PMPlanExtend dialog; its OK hands them
		// back through ExtendDone, which presses the row's Extend button again to post them.
		var extendButton = null, extendReady = false;
		function ExtendClick() {
			extendButton = window.event.target;
			extendReady = false;
			document.getElementById('hfdAddFlag').value = 'False';
			window.open('PMPlanExtend.aspx', 'PMPlanExtend', 'width=420,height=240');
		}
		function ExtendDone(day, descr) {
			document.getElementById('hfdExtendDay').value = day;
			document.getElementById('hfdExtendDescr').value = descr;
			document.getElementById('hfdAddFlag').value = 'True';
			extendReady = true;
			extendButton.click();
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
				<td><asp:Button id="btnQuery" runat="server" /></td>
			</tr>
		</table>
		<input type="hidden" id="hfdExtendDay" runat="server" />
		<input type="hidden" id="hfdExtendDescr" runat="server" />
		<input type="hidden" id="hfdAddFlag" runat="server" value="False" />
		<asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:BoundColumn DataField="PMRESOURCE" HeaderText="colResourceName" />
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Delete" />
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Edit" />
				<asp:TemplateColumn>
					<ItemTemplate> <asp:Button id="btnExtend" runat="server" OnClientClick="return extendReady;" /> </ItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="PMTYPE" SortExpression="PMTYPE" HeaderText="colPMType" />
				<asp:BoundColumn DataField="PERIODCODE" SortExpression="PERIODCODE" />
				<asp:BoundColumn DataField="PMGROUP" SortExpression="PMGROUP" HeaderText="colPMItemGroup" />
				<asp:BoundColumn DataField="PLANDATE" SortExpression="PLANDATE" HeaderText="colPlanDate" />
				<asp:BoundColumn DataField="STARTDATE" SortExpression="STARTDATE" HeaderText="colStartDate" />
				<asp:BoundColumn DataField="DUEDATE" SortExpression="DUEDATE" HeaderText="colDueDate" />
				<asp:BoundColumn DataField="TOLERANCE" SortExpression="TOLERANCE" HeaderText="colTolerance" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
