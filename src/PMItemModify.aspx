<%@ Page language="c#" Codebehind="PMItemModify.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMItemModify" %>
<!DOCTYPE html>
<html>
<head><title>PMItemModify</title></head>
<body>
	<form id="frmMst" method="post" runat="server">
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<table id="Table1" runat="server">
			<tr>
				<td><asp:Label id="lblItemName" runat="server" /></td>
				<td><asp:TextBox id="ttbItemName" runat="server" Enabled="False" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblRouteStatus" runat="server" /></td>
				<td><asp:RadioButton id="rbtEnable" runat="server" GroupName="Status" />
					<asp:RadioButton id="rbtDisable" runat="server" GroupName="Status" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblDCFlag" runat="server" /></td>
				<td><asp:RadioButton id="rbtYes" runat="server" GroupName="DCFlag" Checked="True" />
					<asp:RadioButton id="rbtNo" runat="server" GroupName="DCFlag" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblDataType" runat="server" /></td>
				<td><asp:DropDownList id="ddlDataType" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblSampleSize" runat="server" /></td>
				<td><asp:TextBox id="ttbSampleSize" runat="server" Text="0" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblTarget" runat="server" /></td>
				<td><asp:TextBox id="ttbTarget" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblUCL" runat="server" /></td>
				<td><asp:TextBox id="ttbUCL" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblLCL" runat="server" /></td>
				<td><asp:TextBox id="ttbLCL" runat="server" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblDisplayMsg" runat="server" /></td>
				<td><asp:TextBox id="ttbDisplayMsg" runat="server" Columns="60" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblDescription" runat="server" /></td>
				<td><asp:TextBox id="ttbDescription" runat="server" Columns="60" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblActiveFlag" runat="server" /></td>
				<td><asp:TextBox id="ttbActiveFlag" runat="server" ReadOnly="True" /></td>
			</tr>
		</table>
		<asp:Button id="btnAdd" runat="server" />
		<asp:Button id="btnSave" runat="server" />
		<asp:Button id="btnExit" runat="server" />
		<asp:Button id="Button1" runat="server" Visible="False" />
		<div style="display:none"><asp:TextBox id="ttbTag" runat="server" /></div>
		<br /><asp:Label id="lblStatus" runat="server" EnableViewState="False" />
	</form>
</body>
</html>
