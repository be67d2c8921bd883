<%@ Page language="c#" Codebehind="PMPlanExtend.aspx.cs" AutoEventWireup="false" Inherits="quaroLix.PM.Admin.PMPlanExtend" %>
<!DOCTYPE html>
<html>
<head>
	<title>PMPlanExtend</title>
	<script type="text/javascript">
		function ExtendOK() {
			window.opener.ExtendDone(document.getElementById('txtExtendDay').value, document.getElementById('txtExtendDescr').value);
			window.close();
		}
	</script>
</head>
<body>
	<form id="frmMst" method="post" runat="server">
		<p><asp:Label id="lblInputExtendDay" runat="server" /></p>
		<table>
			<tr><td><asp:Label id="lblExtendDay" runat="server" /></td><td><input type="text" id="txtExtendDay" size="5" /></td></tr>
			<tr><td><asp:Label id="lblDescription" runat="server" /></td><td><input type="text" id="txtExtendDescr" size="40" /></td></tr>
		</table>
		<input type="button" id="btnOK" runat="server" onclick="ExtendOK();" />
		<input type="button" id="btnCancel" runat="server" onclick="window.close();" />
	</form>
</body>
</html>
