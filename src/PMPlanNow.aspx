<%@ Page language="c#" Codebehind="PMPlanNow.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMPlanNow" %>
<!DOCTYPE html>
<html>
<head><title>PMPlanNow</title></head>
<body>
	<form id="frmMst" method="post" runat="server">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Edit" />
				<asp:BoundColumn DataField="RESOURCENAME" HeaderText="colResourceName" />
				<asp:BoundColumn DataField="RESOURCETYPE" HeaderText="colResourceType" />
				<asp:BoundColumn DataField="PMGROUP" HeaderText="colPMItemGroup" />
				<asp:BoundColumn DataField="PERIODCODE" HeaderText="colPeriodCode" />
				<asp:BoundColumn DataField="PLANDATE" HeaderText="colPlanDate" />
				<asp:BoundColumn DataField="STARTDATE" HeaderText="colStartDate" />
				<asp:BoundColumn DataField="DUEDATE" HeaderText="colDueDate" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
