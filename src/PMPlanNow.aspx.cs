/*
 * Lists the PM plans due today and passes the chosen one to PMPlanNowModify through session
 * values. Only the first load reads and binds the rows; postbacks restore the grid's source, and
 * paging rebinds from that same view.
 */
using System;
using System.Web.UI.WebControls;
using quaroLix.Resource;
using quaroLix.Utility.web.FRE;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// The plans due now (today within STARTDATE..DUEDATE); Enter opens PMPlanNowModify to finish
	/// the chosen plan.
	/// </summary>
	public class PMPlanNow : FREGridDataPage
	{
		protected Label lblFunName;
		protected Label lblStatus;
		protected DataGrid dgdQuery;

		/// <summary>The due plans with the columns PMPlanNowModify reads; today is the database's.</summary>
		private const string DueSql = "SELECT MES_PM_PLAN.*,MES_PM_ITEMGROUP.GROUPNAME AS PMGROUP,MES_PM_PERIOD.PERIODCODE"
			+ " FROM MES_PM_PLAN,MES_PM_ITEMGROUP,MES_PM_PERIOD"
			+ " WHERE MES_PM_PLAN.PM_ITEMGROUP_SID = MES_PM_ITEMGROUP.PM_ITEMGROUP_SID"
			+ " AND MES_PM_PLAN.PM_PERIOD_SID = MES_PM_PERIOD.PM_PERIOD_SID"
			+ " AND LEFT(MES_PM_PLAN.STARTDATE,10) <= CONVERT(VARCHAR(10),GETDATE(),111)"
			+ " AND LEFT(MES_PM_PLAN.DUEDATE,10) >= CONVERT(VARCHAR(10),GETDATE(),111)"
			+ " ORDER BY MES_PM_PLAN.PLANDATE,MES_PM_PLAN.RESOURCENAME";

		override protected void OnInit(EventArgs e)
		{
			this.dgdQuery.EditCommand += new DataGridCommandEventHandler(this.dgdQuery_EditCommand);
			this.dgdQuery.PageIndexChanged += new DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.Load += new EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// Without the PMPlanNow right, the top frame is sent to Default.aspx and the
				// response ends before anything is bound.
				if (!Query.ChkSysUserRight(User.Identity.Name, "PMPlanNow"))
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
					Response.End();
					return;
				}
				_freTitle = GetFunName("PMPlanNow", CultureName);
				if (_freTitle != "")
					lblFunName.Text = _freTitle;
				((ButtonColumn)dgdQuery.Columns[0]).Text = _UIFace.GetFaceString("btnEnter");
				if (!IsPostBack)
				{
					// DoQuery returns null on zero rows, so an empty result shows INF-00001
					// instead of an empty grid. Dates are compared by their first ten characters
					// against GETDATE in style 111 (yyyy/mm/dd), so a plan is found only when its
					// dates are stored as text in that form.
					dvQuery = Query.DoQuery(DueSql);
					if (dvQuery == null)
						throw new Exception(Query.GetMessageString("INF-00001"));
					dgdQuery.DataSource = dvQuery;
					dgdQuery.DataBind();
				}
				else
					dgdQuery.DataSource = dvQuery;
			}
			catch (Exception err)
			{
				Display.SetErrMessage(err.Message, lblStatus);
			}
			finally
			{
				// This runs even after a failed query. It runs after DataBind so that the bound
				// header row's cells get their texts as well as the columns.
				if (!IsPostBack)
					_UIFace.SetPageControlText(this);
			}
		}

		private void dgdQuery_EditCommand(object source, DataGridCommandEventArgs e)
		{
			// PMPlanNowModify reads the due plans, the chosen plan and its resource type.
			Session["pPlanNow_QuerySql"] = DueSql;
			// DataSetIndex counts from the start of the whole view, not the current page. The row
			// read here is the clicked one on any page, provided dvQuery holds the rows in the
			// order they were bound.
			Session["qKey"] = dvQuery[e.Item.DataSetIndex]["PM_PLAN_SID"].ToString();
			Session["ResourceType"] = dvQuery[e.Item.DataSetIndex]["RESOURCETYPE"].ToString();
			Response.Redirect("PMPlanNowModify.aspx");
		}

		private void dgdQuery_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			dgdQuery.CurrentPageIndex = e.NewPageIndex;
			dgdQuery.DataBind();
		}
	}
}
