/*
 * Signs a user in by an ID that must match a row of MES_SEC_USER_PRFL and then shows links to the
 * PM function pages. Page_Load runs before the click handler, so the query object and the texts
 * are ready when btnSignIn_Click uses them. After a successful sign-in the page redirects to
 * itself, and that authenticated request builds the menu.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using WipReference;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// Stand-in for the site's sign-in service: an ID found in MES_SEC_USER_PRFL is signed in by
	/// Forms authentication. Signed in, the page is the menu of the PM functions.
	/// </summary>
	public class Default : System.Web.UI.Page
	{
		protected Label lblFunName;
		protected Panel pnlSignIn;
		protected Label lblUserID;
		protected TextBox ttbUserID;
		protected Button btnSignIn;
		protected Panel pnlMenu;
		protected Label lblStatus;
		quaroLix.Resource.Customize oUI;
		Query oSysQuery;

		/// <summary>
		/// The menu's page names in display order; each becomes a link to its .aspx page, titled
		/// from MES_SYS_FUNCTION.
		/// </summary>
		static readonly string[] Functions = { "PMItem", "PMPeriod", "PMGroup", "PMBase", "PMCountBase", "PMSetup",
			"PMPlan", "PMPlanNow", "PMRunBaseEnter", "PMPlanHist", "PMFuturePlanQuery" };

		protected override void OnInit(EventArgs e)
		{
			btnSignIn.Click += new EventHandler(btnSignIn_Click);
			Load += new EventHandler(Page_Load);
			base.OnInit(e);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			oSysQuery = (Query)Session["QueryObj"];
			oUI = new quaroLix.Resource.Customize("quaroLix.Face", Assembly.Load(ConfigurationManager.AppSettings["ResourceAssembly"]), Session["CultureInfo"]);
			if (!IsPostBack) oUI.SetPageControlText(this);
			bool signedIn = User.Identity.IsAuthenticated;
			pnlSignIn.Visible = !signedIn;
			if (!signedIn) return;
			quaroLix.Data.quaroLixQuery titles = new quaroLix.Data.quaroLixQuery(oSysQuery, Session["CultureInfo"]);
			// Links are dynamic controls, which are not kept across postbacks, so the menu is
			// rebuilt on every authenticated load.
			foreach (string fun in Functions)
			{
				HyperLink link = new HyperLink();
				link.NavigateUrl = fun + ".aspx";
				link.Text = titles.GetFunName(fun, Session["CultureInfo"].ToString());
				pnlMenu.Controls.Add(link);
				pnlMenu.Controls.Add(new LiteralControl("<br />"));
			}
		}

		private void btnSignIn_Click(object sender, EventArgs e)
		{
			string id = ttbUserID.Text.Trim();
			if (id != "" && oSysQuery.DoQuery("SELECT SEC_USER_PRFL_SID FROM MES_SEC_USER_PRFL WHERE SEC_USER_PRFL_SID = @id", "@id", id) != null)
			{
				// The cookie is not persistent. Response.Redirect ends the response, so the
				// refusal message below is reached only for an empty ID or one with no matching
				// row.
				FormsAuthentication.SetAuthCookie(id, false);
				Response.Redirect("Default.aspx");
			}
			quaroLix.Resource.Display.SetErrMessage(oUI.GetFaceString("msgSignInRefused"), lblStatus);
		}
	}
}
