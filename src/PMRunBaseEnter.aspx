<%@ Page language="c#" Codebehind="PMRunBaseEnter.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMRunBaseEnter" %>
<!DOCTYPE html>
<html>
<head><title>PMRunBaseEnter</title></head>
<body>
	<form id="frmMst" method="post" runat="server">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<asp:Label id="lblResourceType" runat="server" />
		<asp:DropDownList id="ddlResourceType" runat="server" AutoPostBack="True">
			<asp:ListItem Value="EQP">EQP</asp:ListItem><asp:ListItem Value="TOOL">TOOL</asp:ListItem><asp:ListItem Value="CAR">CAR</asp:ListItem>
		</asp:DropDownList>
		<br /><asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:ButtonColumn ButtonType="PushButton" CommandName="Edit" />
				<asp:BoundColumn DataField="PMRESOURCE" HeaderText="colResourceName" />
				<asp:BoundColumn DataField="PMGROUP" HeaderText="colPMItemGroup" />
				<asp:BoundColumn DataField="PMCOUNT" HeaderText="colPMCount" />
				<asp:BoundColumn DataField="ACCUMULATECOUNT" HeaderText="colAccumulateCount" />
				<asp:BoundColumn DataField="TOTALCOUNT" HeaderText="colTotalCount" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
