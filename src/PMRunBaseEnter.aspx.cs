/*
 * Lists the run-count PM bases of the resource type chosen in ddlResourceType and passes the
 * chosen one to PMRunBaseEnterModify. RunBaseSql builds the shared SELECT. QueryData adds the
 * order and binds on the first load and on each type change, while the Enter handler adds a key
 * filter instead.
 */
using System;
using System.Web.UI.WebControls;
using quaroLix.Resource;
using quaroLix.Utility.web.FRE;
using WipReference;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// The resources kept by run count (MES_PM_BASE with RUNBASE 'Y') of a resource type; Enter
	/// opens PMRunBaseEnterModify to finish the chosen resource's PM.
	/// </summary>
	public class PMRunBaseEnter : FREGridDataPage
	{
		protected Label lblFunName;
		protected Label lblStatus;
		protected Label lblResourceType;
		protected DropDownList ddlResourceType;
		protected DataGrid dgdQuery;

		override protected void OnInit(EventArgs e)
		{
			this.ddlResourceType.SelectedIndexChanged += new EventHandler(this.ddlResourceType_SelectedIndexChanged);
			this.dgdQuery.EditCommand += new DataGridCommandEventHandler(this.dgdQuery_EditCommand);
			this.dgdQuery.PageIndexChanged += new DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.Load += new EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			try
			{
				if (!Query.ChkSysUserRight(User.Identity.Name, "PMRunBaseEnter"))
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
					Response.End();
					return;
				}
				_freTitle = GetFunName("PMRunBaseEnter", CultureName);
				if (_freTitle != "")
					lblFunName.Text = _freTitle;
				((ButtonColumn)dgdQuery.Columns[0]).Text = _UIFace.GetFaceString("btnEnter");
				if (!IsPostBack)
					QueryData();
				else
					dgdQuery.DataSource = dvQuery;
			}
			catch (Exception err)
			{
				Display.SetErrMessage(err.Message, lblStatus);
			}
			finally
			{
				if (!IsPostBack)
					_UIFace.SetPageControlText(this);
			}
		}

		/// <summary>The run-count resources of the selected type, with the columns PMRunBaseEnterModify reads.</summary>
		private string RunBaseSql()
		{
			string type = ddlResourceType.SelectedItem.Value;
			// TOOL and CAR pick their tables; any other value falls to equipment. The inner join
			// keeps only bases whose RESOURCEID is a SID in that table, which is what filters by
			// type. With CAR the text reads R.CARRIERNO AS PMRESOURCE FROM MES_PM_BASE B JOIN
			// MES_CMS_CAR R ON R.CMS_CAR_SID = B.RESOURCEID.
			string resource = type == "TOOL" ? "TOOLNAME AS PMRESOURCE FROM MES_PM_BASE B JOIN MES_TOOL_MAST R ON R.TOOL_MAST_SID"
				: type == "CAR" ? "CARRIERNO AS PMRESOURCE FROM MES_PM_BASE B JOIN MES_CMS_CAR R ON R.CMS_CAR_SID"
				: "EQUIPMENT AS PMRESOURCE FROM MES_PM_BASE B JOIN MES_EQP_EQP R ON R.EQP_EQP_SID";
			// The string ends in the WHERE clause with no ORDER BY, so callers can append either
			// an ORDER BY or more AND conditions. The LEFT JOIN keeps bases without an item group,
			// whose PMGROUP is null.
			return "SELECT B.PM_BASE_SID,B.PMCOUNT,B.ACCUMULATECOUNT,B.TOTALCOUNT,G.GROUPNAME AS PMGROUP,B.PM_ITEMGROUP_SID,B.RESOURCEID,R.TAG AS RESOURCETAG,B.TAG,R."
				+ resource + " = B.RESOURCEID LEFT JOIN MES_PM_ITEMGROUP G ON G.PM_ITEMGROUP_SID = B.PM_ITEMGROUP_SID WHERE B.RUNBASE = 'Y'";
		}

		private void QueryData()
		{
			dvQuery = Query.DoQuery(RunBaseSql() + " ORDER BY PMRESOURCE");
			// Paging restarts at page one because the new result may have fewer pages. The grid is
			// bound before the null check, so a type with no rows clears the previous rows before
			// INF-00001 is shown.
			dgdQuery.CurrentPageIndex = 0;
			dgdQuery.DataSource = dvQuery;
			dgdQuery.DataBind();
			if (dvQuery == null)
				throw new Exception(Query.GetMessageString("INF-00001"));
		}

		private void ddlResourceType_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				QueryData();
			}
			catch (Exception err)
			{
				Display.SetErrMessage(err.Message, lblStatus);
			}
		}

		private void dgdQuery_EditCommand(object source, DataGridCommandEventArgs e)
		{
			// PMRunBaseEnterModify reads the chosen resource's row, its key and its type.
			string key = dvQuery[e.Item.DataSetIndex]["PM_BASE_SID"].ToString();
			// The key is quoted with ' doubled because it is written into the SQL text, not passed
			// as a parameter.
			Session["pRunBaseEnter_QuerySql"] = RunBaseSql() + " AND B.PM_BASE_SID = N'" + Query.SqlValue(key) + "'";
			Session["PMRunBaseKey"] = key;
			Session["pRunBaseEnter_ResourceTypeName"] = ddlResourceType.SelectedItem.Value;
			Response.Redirect("PMRunBaseEnterModify.aspx");
		}

		private void dgdQuery_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			dgdQuery.CurrentPageIndex = e.NewPageIndex;
			dgdQuery.DataBind();
		}
	}
}
