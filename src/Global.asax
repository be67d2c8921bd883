<%@ Application Language="C#" %>
<script runat="server">
	void Session_Start(object sender, EventArgs e)
	{
		Session["QueryObj"] = new WipReference.Query();
		Session["CultureInfo"] = System.Configuration.ConfigurationManager.AppSettings["CultureInfo"];
	}

	// Response.Redirect ends the page with Thread.Abort. Where a page's catch takes that abort,
	// Mono can leave it pending and end a later request on the same thread; it is dropped here.
	void Application_EndRequest(object sender, EventArgs e)
	{
		if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
			System.Threading.Thread.ResetAbort();
	}
</script>
