<%@ Page language="c#" Codebehind="PMGroupModify.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMGroupModify" %>
<!DOCTYPE html>
<html>
<head>
	<title>PMGroupModify</title>
	<script type="text/javascript">
		var bExit = false;
		var SaveFlag = <%= SaveFlag ? "true" : "false" %>;
		function CheckExit() {
			if (!bExit) return true;
			bExit = false;
			return !SaveFlag || confirm('<%= WipReference.Query.ScriptValue(SaveConfirmStr) %>');
		}
	</script>
</head>
<body>
	<form id="frmMst" method="post" runat="server" onsubmit="return CheckExit();">
		<script type="text/javascript">document.frmMst = document.getElementById('frmMst');</script>
		<h3><asp:Label id="lblFunName" runat="server" /></h3>
		<table id="Table1" runat="server">
			<tr>
				<td><asp:Label id="lblGroupName" runat="server" /></td>
				<td><asp:TextBox id="ttbGroupName" runat="server" /></td>
				<td><asp:Label id="lblEditVer" runat="server" /></td>
				<td><asp:DropDownList id="ddlVer" runat="server" AutoPostBack="True" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblRouteStatus" runat="server" /></td>
				<td><asp:TextBox id="ttbStatus" runat="server" ReadOnly="True" Text="Draft" /></td>
				<td><asp:Label id="lblActiveVer" runat="server" /></td>
				<td><asp:TextBox id="ttbActiveVer" runat="server" ReadOnly="True" /></td>
			</tr>
			<tr>
				<td><asp:Label id="lblDescription" runat="server" /></td>
				<td colspan="3"><asp:TextBox id="ttbDescr" runat="server" Columns="60" /></td>
			</tr>
		</table>
		<table>
			<tr>
				<td><asp:Label id="lblCandidateItem" runat="server" /><br />
					<asp:ListBox id="ltbCandidateItem" runat="server" Rows="10" Width="200px" /></td>
				<td><asp:Button id="btnAssign" runat="server" /><br /><asp:Button id="btnUnAssign" runat="server" /></td>
				<td><asp:Label id="lblAssignedItem" runat="server" /><br />
					<asp:ListBox id="ltbAssignedItem" runat="server" Rows="10" Width="200px" /></td>
			</tr>
		</table>
		<p>
			<asp:Button id="btnAddPMGroup" runat="server" />
			<asp:Button id="btnAddVer" runat="server" />
			<asp:Button id="btnSave" runat="server" />
			<asp:Button id="btnSetActive" runat="server" />
			<asp:Button id="btnOnLine" runat="server" />
			<asp:Button id="btnDelete" runat="server" />
			<asp:Button id="btnExit" runat="server" />
		</p>
		<div style="display:none">
			<asp:TextBox id="ttbSID" runat="server" />
			<asp:TextBox id="ttbTag" runat="server" />
			<asp:TextBox id="ttbVerTag" runat="server" />
			<input type="hidden" id="hfdAddVerFlag" name="hfdAddVerFlag" value="false" />
			<input type="hidden" id="hfdAddVerRouteAttrFlag" name="hfdAddVerRouteAttrFlag" value="false" />
		</div>
		<asp:Label id="lblStatus" runat="server" EnableViewState="False" />
	</form>
</body>
</html>
