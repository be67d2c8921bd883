<%@ Page language="c#" Codebehind="PMBase.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMBase" %>
<!DOCTYPE html>
<html>
<head><title>PMBase</title></head>
<body>
	<form id="frmMst" method="post" runat="server">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<asp:Label id="lblResourceType" runat="server" />
		<asp:DropDownList id="ddlResourceType" runat="server" AutoPostBack="True" />
		<asp:Label id="lblResourceGroup" runat="server" />
		<asp:DropDownList id="ddlResourceGroup" runat="server" AutoPostBack="True" />
		<asp:Button id="btnQuery" runat="server" />
		<asp:Button id="btnSave" runat="server" />
		<asp:Button id="Button1" runat="server" Visible="False" />
		<asp:RadioButton id="RadioButton3" runat="server" Visible="False" />
		<div style="display:none"><asp:TextBox id="ttbTag" runat="server" /></div>
		<br /><asp:Label id="lblStatus" runat="server" EnableViewState="False" />
		<asp:DataGrid id="dgdQuery" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" PageSize="10" CellPadding="3">
			<HeaderStyle BackColor="#4A3C8C" ForeColor="White" Font-Bold="True" />
			<PagerStyle Mode="NumericPages" BackColor="#4A3C8C" ForeColor="White" />
			<Columns>
				<asp:TemplateColumn HeaderText="colNo">
					<ItemTemplate> <asp:Label id="lblNo" runat="server" /> </ItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="RESOURCENAME" SortExpression="RESOURCENAME" HeaderText="colResourceName" />
				<asp:TemplateColumn SortExpression="BASEDATE" HeaderText="colBaseDate">
					<ItemTemplate> <asp:TextBox id="ttbBaseDate" runat="server" /> </ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
