<%@ Application Language="C#" %>
<script runat="server">
	void Session_Start(object sender, EventArgs e)
	{
		Session["QueryObj"] = new WipReference.Query();
		Session["CultureInfo"] = System.Configuration.ConfigurationManager.AppSettings["CultureInfo"];
	}
</script>
