/*
 * Shows the PM plan dates that fall within the next N days for a chosen resource kind, group or
 * type, resource and period, and can export them to a tab-separated file. Three cascading lists
 * drive the filter: the kind decides which groups or types ShowResourceGroup loads, and the chosen
 * group decides which resource names ShowResourceName loads. The FieldName and FieldValue fields
 * pass column names from each switch to the list binding. QueryData builds one SQL query per kind,
 * reads each plan's first date and period code, and uses GetPlanDate to expand every plan into one
 * row per repeat date, up to the database's current date plus N days. The expanded rows live in
 * dvQuery, which the grid pages and sorts on later postbacks; any change to a filter list clears
 * it and disables export until the next query.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WipReference;
using quaroLix.Resource;
using quaroLix.Utility.web.FRE;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// Summary description for PMFuturePlanQuery.
	/// </summary>
	public class PMFuturePlanQuery : FREGridDataPage
	{
		protected System.Web.UI.WebControls.Label lblResourceType;
		protected System.Web.UI.WebControls.DropDownList ddlResourceType;
		protected System.Web.UI.WebControls.Label lblResourceGroup;
		protected System.Web.UI.WebControls.DropDownList ddlResourceGroup;
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Label lblFunName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.DataGrid dgdQuery;
		/// <summary>
		/// Full physical path of the last exported file, built from the ReportPath setting and a
		/// timestamped name in btnExport_Click.
		/// </summary>
		private string mExportFileName;
		/// <summary>
		/// Column names handed from a kind switch to the list binding. ShowResourceGroup sets both,
		/// and ShowResourceName overwrites only FieldName, so each method must set them before it
		/// binds. FieldValue is empty for the Tool and CAR kinds, whose queries return only the
		/// name column.
		/// </summary>
		private string FieldName;
		private string FieldValue;
		/// <summary>
		/// Holds the plan query while QueryData builds it, then is reused for the query that
		/// computes the window end.
		/// </summary>
		private string sql;
		/// <summary>
		/// Class and item keys for the stored timestamp format of the export file name; SystemClass
		/// is also the file name prefix.
		/// </summary>
		private const string SystemClass = "PMFuturePlan";
		private const string SystemItem = "ExportFileName";
		protected System.Web.UI.WebControls.Label lblQueryPeriod;
		protected System.Web.UI.WebControls.TextBox ttbQueryPeriod;
		protected System.Web.UI.WebControls.Label lblDay;
        protected System.Web.UI.WebControls.Label lblResourceName;
        protected System.Web.UI.WebControls.DropDownList ddlResourceName;
		protected System.Web.UI.WebControls.Label lblPeriod;
		protected System.Web.UI.WebControls.DropDownList ddlPeriod;
        protected System.Web.UI.WebControls.Button btnExport;
        protected System.Web.UI.WebControls.Button btnQuery;

		private ArrayList SaveList = new ArrayList();
		private void Page_Load(object sender, System.EventArgs e)
		{            
			try 
			{
				// A user without the page right gets a script that loads Default.aspx into the top
				// frame, and Response.End stops the page before any list is built.
				if (!Query.ChkSysUserRight(User.Identity.Name, "PMFuturePlanQuery")) 
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
					Response.End();
					return;
				}
				// Pressing Enter in the period box clicks the query button on the client and
				// returns false to cancel the keypress's own default.
				ttbQueryPeriod.Attributes["onkeypress"]=" if (window.event.keyCode==13) {btnQuery.click();return false; }";
				if (!IsPostBack)
				{
                    // A first load starts with no result, so the grid has nothing to show until a
                    // query runs.
                    dvQuery =  null;
					ShowResourceType();
					// Saved list positions, not values, are restored from session. Group indexes
					// only line up if the group list is rebuilt for the same type before they are
					// applied, which is why the order here matters. PMPlan's group list has no
					// "ALL", so its position moves one down here.
					if (Session["pPlan_ResourceType"] != null && Session["pPlan_ResourceType"].ToString() != "")
						ddlResourceType.SelectedIndex = Convert.ToInt32(Session["pPlan_ResourceType"].ToString());
					ShowResourceGroup();
					if (Session["pPlan_ResourceGroup"] != null && Session["pPlan_ResourceGroup"].ToString() != "")
						ddlResourceGroup.SelectedIndex = Convert.ToInt32(Session["pPlan_ResourceGroup"].ToString()) + 1;
					// Names are loaded after the group index is restored, so they belong to the
					// restored group and not to the first one.
					ShowResourceName();
					ShowPeriods();
					// The default window is 30 days after the database's current date.
					ttbQueryPeriod.Text = "30";
				}
				else	
				{
					// On a postback the grid is pointed back at the last expanded result, so
					// paging and sorting can rebind it without querying again.
					dgdQuery.DataSource = dvQuery;
				}
			}
            catch (Exception ex)
            {
                // Errors rethrown by the name and period loaders land here and are shown in
                // lblStatus.
                Display.SetErrMessage(ex.Message, lblStatus);
            }
			finally
			{
				// Because this runs in finally, control captions are applied on a first load even
				// when loading failed.
				if (!IsPostBack) _UIFace.SetPageControlText(this);
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ddlResourceType.SelectedIndexChanged += new System.EventHandler(this.ddlResourceType_SelectedIndexChanged);
			this.ddlPeriod.SelectedIndexChanged += new System.EventHandler(this.ddlPeriod_SelectedIndexChanged);
			this.ddlResourceGroup.SelectedIndexChanged += new System.EventHandler(this.ddlResourceGroup_SelectedIndexChanged);
			this.ddlResourceName.SelectedIndexChanged += new System.EventHandler(this.ddlResourceName_SelectedIndexChanged);
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			this.dgdQuery.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.PreRender += new EventHandler(dgdQuery_PreRender);
			this.dgdQuery.SortCommand += new DataGridSortCommandEventHandler(dgdQuery_SortCommand);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new EventHandler(this.PMFuturePlanQuery_Init);
		}
		#endregion

		private void ShowResourceType()
		{
			try
			{
				// Item values, not captions, drive every switch on the resource kind in this page.
				ddlResourceType.Items.Insert(0,new ListItem("EQP GROUP","EQPGROUP"));
                ddlResourceType.Items.Insert(1, new ListItem("EQP TYPE", "EQPTYPE"));
                ddlResourceType.Items.Insert(2, new ListItem("Tool GROUP", "TOOLGROUP"));
                ddlResourceType.Items.Insert(3, new ListItem("Tool TYPE", "TOOLTYPE")); 
				ddlResourceType.Items.Insert(4,new ListItem("CAR GROUP","CARGROUP"));
                ddlResourceType.Items.Insert(5, new ListItem("CAR TYPE", "CARTYPE"));
				// A DropDownList with no selected item reports its first item as selected, so on a
				// first load without a saved index the later loaders see EQPGROUP.
				ddlResourceType.SelectedIndex = -1;
			}
			catch(Exception ex)
			{
                Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		private void ShowResourceGroup()
		{
			try
			{
				string sSql;
				DataView dvTemp = new DataView();
				// The kind decides both where the list comes from and which columns give text and
				// value. An unmatched kind leaves dvTemp as an empty view and leaves FieldName and
				// FieldValue as they were.
				switch(ddlResourceType.SelectedItem.Value.ToUpper())
				{
					case "EQPGROUP":		// Eqp Group
						dvTemp = Query.GetEqpAllGroup();
						if (dvTemp != null) 
						{
							// The EQP lists are sorted on the view, while the Tool and CAR queries
							// below sort in SQL.
							dvTemp.Sort = "GROUPNAME";
							FieldName = "GROUPNAME";
							FieldValue = "EQP_GROUP_SID";
						}
						break;
					case "EQPTYPE":		// Eqp Type
						dvTemp = Query.GetEqpAllType();
						if (dvTemp != null) 
						{
							dvTemp.Sort = "TYPE";
							FieldName = "TYPE";
							FieldValue = "EQP_TYPE_SID";
						}
						break;
                    case "TOOLGROUP":
				        sSql = "SELECT GROUPNAME FROM MES_TOOL_GROUP ORDER BY GROUPNAME";
						dvTemp = Query.DoQuery(sSql);
						if (dvTemp != null) 
						{
							FieldName = "GROUPNAME";
							// An empty value field makes each item's value equal to its text,
							// which is the name the later queries match on.
							FieldValue = "";
						}
						break;
                    case "TOOLTYPE":
                        sSql = "SELECT TYPE FROM MES_TOOL_TYPE ORDER BY TYPE";
                        dvTemp = Query.DoQuery(sSql);
                        if (dvTemp != null)
                        {
                            FieldName = "TYPE";
                            FieldValue = "";
                        }
                        break;
					case "CARGROUP":
						sSql = "SELECT GROUPNAME FROM MES_CMS_GROUP ORDER BY GROUPNAME";
						dvTemp = Query.DoQuery(sSql);
						if (dvTemp != null) 
						{
							FieldName = "GROUPNAME";
							FieldValue = "";
						}
						break;
                    case "CARTYPE":
                        sSql = "SELECT TYPE FROM MES_CMS_TYPE ORDER BY TYPE";
                        dvTemp = Query.DoQuery(sSql);
                        if (dvTemp != null)
                        {
                            FieldName = "TYPE";
                            FieldValue = "";
                        }
                        break;
				}
				// A null view binds no rows, leaving the list with only ALL.
				ddlResourceGroup.DataSource = dvTemp;
				ddlResourceGroup.DataTextField = FieldName;
				ddlResourceGroup.DataValueField = FieldValue;
				ddlResourceGroup.DataBind();
				// ALL is inserted at position 0 after binding, so every real group sits one index
				// above its row in dvTemp. ShowResourceName and QueryData treat the text ALL as no
				// group filter.
				ddlResourceGroup.Items.Insert(0,"ALL");
			}
			catch(Exception ex)
			{
                Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

        private void ShowResourceName()
        {
            try
            {
                string sSql;
                DataView dvTemp = new DataView();
                // Nothing is loaded when either list has no selection, for example when the group
                // list failed to bind.
                if (ddlResourceType.SelectedItem == null || ddlResourceGroup.SelectedItem == null) return;
                switch (ddlResourceType.SelectedItem.Value.ToUpper())
                {
                    case "EQPGROUP":		// Eqp group
                        // The group is passed by its displayed text; with ALL, every piece of
                        // equipment is listed whatever its group.
                        if (ddlResourceGroup.SelectedItem.Text.ToUpper() == "ALL")
                            dvTemp = Query.GetEqpAllEquip();
                        else
                            dvTemp = Query.GetEqpGroupEquip(ddlResourceGroup.SelectedItem.Text);
                        if (dvTemp != null)
                        {
                            FieldName = "EQUIPMENT";
                            dvTemp.Sort = "EQUIPMENT";
                        }
                        break;
                    case "EQPTYPE":		// Eqp Type
                        if (ddlResourceGroup.SelectedItem.Text.ToUpper() == "ALL")
                            dvTemp = Query.GetEqpAllEquip();
                        else
                            dvTemp = Query.GetEqpTypeEquip(ddlResourceGroup.SelectedItem.Text);
                        if (dvTemp != null) 
                        {
                            FieldName = "EQUIPMENT";
                            dvTemp.Sort = "EQUIPMENT";
                        }
                        break;
                    case "TOOLGROUP":		// Tool Group
                        if (ddlResourceGroup.SelectedItem.Text.ToUpper() == "ALL")
                            sSql = "SELECT TOOL_MAST_SID,TOOLNAME FROM MES_TOOL_MAST ORDER BY TOOLNAME";
                        else
                            sSql = " SELECT MES_TOOL_MAST.TOOLNAME " +
                                " FROM MES_TOOL_GROUP,MES_TOOL_GROUP_TOOL,MES_TOOL_MAST " +
                                " WHERE MES_TOOL_GROUP.GROUPNAME = N'" + Query.SqlValue(ddlResourceGroup.SelectedItem.Text) + "'" +
                                " AND MES_TOOL_GROUP_TOOL.TOOL_MAST_SID = MES_TOOL_MAST.TOOL_MAST_SID " +
                                " AND MES_TOOL_GROUP_TOOL.TOOL_GROUP_SID = MES_TOOL_GROUP.TOOL_GROUP_SID " +
                                " ORDER BY MES_TOOL_MAST.TOOLNAME";

                        dvTemp = Query.DoQuery(sSql);
                        if (dvTemp != null)
                        {
                            FieldName = "TOOLNAME";
                            dvTemp.Sort = "TOOLNAME";
                        }
                        break;
                    case "TOOLTYPE":		// Tool Type
                        if (ddlResourceGroup.SelectedItem.Text.ToUpper() == "ALL")
                            sSql = "SELECT TOOL_MAST_SID,TOOLNAME FROM MES_TOOL_MAST ORDER BY TOOLNAME";
                        else
                            sSql = " SELECT MES_TOOL_MAST.TOOLNAME " +
                                " FROM MES_TOOL_TYPE,MES_TOOL_MAST " +
                                " WHERE MES_TOOL_TYPE.TYPE= N'" + Query.SqlValue(ddlResourceGroup.SelectedItem.Text) + "'" +
                                " AND MES_TOOL_TYPE.TOOL_TYPE_SID = MES_TOOL_MAST.TOOL_TYPE_SID " +
                                " ORDER BY MES_TOOL_MAST.TOOLNAME";
 
                        dvTemp = Query.DoQuery(sSql);
                        if (dvTemp != null)
                        {
                            FieldName = "TOOLNAME";
                            dvTemp.Sort = "TOOLNAME";
                        }
                        break;
                    case "CARGROUP":		// Car Group
                        if (ddlResourceGroup.SelectedItem.Text.ToUpper() == "ALL")
                            sSql = "SELECT CMS_CAR_SID,CARRIERNO FROM MES_CMS_CAR ORDER BY CARRIERNO";
                        else
                            sSql = " SELECT B.CARRIERNO " +
                                " FROM MES_CMS_GROUP A,MES_CMS_CAR B,MES_CMS_GROUP_CAR C" +
                                " WHERE A.GROUPNAME = N'" + Query.SqlValue(ddlResourceGroup.SelectedItem.Text) + "'" +
                                " AND C.CMS_CAR_SID = B.CMS_CAR_SID " +
                                " AND C.CMS_GROUP_SID = A.CMS_GROUP_SID " +
                                " ORDER BY B.CARRIERNO";
                        dvTemp = Query.DoQuery(sSql);
                        if (dvTemp != null)
                        {
                            FieldName = "CARRIERNO";
                            dvTemp.Sort = "CARRIERNO";
                        }
                        break;
                    case "CARTYPE":		// Car Type
                        if (ddlResourceGroup.SelectedItem.Text.ToUpper() == "ALL")
                            sSql = "SELECT CMS_CAR_SID,CARRIERNO FROM MES_CMS_CAR ORDER BY CARRIERNO";
                        else
                            sSql = " SELECT B.CARRIERNO " +
                                " FROM MES_CMS_TYPE A,MES_CMS_CAR B" +
                                " WHERE A.TYPE=N'" + Query.SqlValue(ddlResourceGroup.SelectedItem.Text) + "'" +
                                " AND A.CMS_TYPE_SID = B.CMS_TYPE_SID " +
                                " ORDER BY B.CARRIERNO";
                        dvTemp = Query.DoQuery(sSql);
                        if (dvTemp != null)
                        {
                            FieldName = "CARRIERNO";
                            dvTemp.Sort = "CARRIERNO";
                        }
                        break;
                }
                // No DataValueField is set, so each name's value is its text; QueryData reads only
                // the text.
                ddlResourceName.Items.Clear();
                ddlResourceName.DataSource = dvTemp;
                ddlResourceName.DataTextField = FieldName;
                ddlResourceName.DataBind();
                // As with groups, ALL at position 0 means no resource filter in QueryData.
                ddlResourceName.Items.Insert(0, "ALL");
            }
            catch (Exception ex)
            {
                // Unlike ShowResourceGroup, errors are rethrown with only their message, so the
                // caller shows them.
                throw new Exception(ex.Message);
            }
        }


		private void ShowPeriods()
		{
			try
			{
				// Only periods whose STATUS is 'Enable' are offered, sorted by name. The item
				// value holds PM_PERIOD_SID, but QueryData filters on the PERIODNAME text.
				string sSql = "SELECT PM_PERIOD_SID,PERIODNAME FROM MES_PM_PERIOD WHERE STATUS = 'Enable'";
				DataView dv;
				dv = Query.DoQuery(sSql);
				if (dv != null)
					dv.Sort = "PERIODNAME";
				ddlPeriod.Items.Clear();
				ddlPeriod.DataSource = dv;
				ddlPeriod.DataTextField = "PERIODNAME";
				ddlPeriod.DataValueField = "PM_PERIOD_SID";
				ddlPeriod.DataBind();
				ddlPeriod.Items.Insert(0,"ALL");
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}


		private void QueryData()
		{
			try 
			{
                // The window is validated first, so a bad value stops the query before any
                // database call.
                CheckData();
				// k counts the rows added to dvQuery across all plans.
				int k = 0;
				// The condition of the chosen group or type, by its name.
				string groupCondition = "";
				switch (ddlResourceType.SelectedItem.Value.ToUpper())
				{
					case "EQPGROUP":		// Eqp Group
						// Each kind joins the plan table to its own resource tables, and every
						// branch selects the same columns. PERIODCODE is used only to expand dates
						// and is not copied to the output.
						sql = "SELECT PMTYPE,PERIODNAME,RESOURCETYPE,RESOURCENAME AS PMRESOURCE,PLANDATE,TOLERANCE,E.GROUPNAME,D.PERIODCODE " +
							" FROM MES_EQP_GROUP A ,MES_EQP_GROUP_EQP B , MES_PM_PLAN C , MES_PM_PERIOD D ,MES_PM_ITEMGROUP E" +
							" WHERE A.EQP_GROUP_SID = B.EQP_GROUP_SID AND B.EQP_EQP_SID = C.RESOURCESID AND C.PM_PERIOD_SID = D.PM_PERIOD_SID AND C.PM_ITEMGROUP_SID = E.PM_ITEMGROUP_SID ";
						// The period and resource filters match on displayed text; ALL in either
						// list adds no condition.
						if(ddlPeriod.SelectedItem.Text != "ALL")
							sql = sql + "AND PERIODNAME = N'" + Query.SqlValue(ddlPeriod.SelectedItem.Text) + "' ";
						if(ddlResourceName.SelectedItem.Text != "ALL")
							sql = sql + "AND B.EQUIPMENT =N'" + Query.SqlValue(ddlResourceName.SelectedItem.Text) + "'";
						// The group condition is held back until the other filters are added, and
						// it uses the @name parameter rather than inlined text.
						groupCondition = " AND A.GROUPNAME = @name";
						break;
					case "EQPTYPE":		// Eqp Type
						sql = "SELECT PMTYPE,PERIODNAME,RESOURCETYPE,RESOURCENAME AS PMRESOURCE,PLANDATE,TOLERANCE,D.GROUPNAME,C.PERIODCODE " +
							" FROM MES_EQP_EQP A , MES_PM_PLAN B , MES_PM_PERIOD C ,MES_PM_ITEMGROUP D" +
							" WHERE A.EQP_EQP_SID = B.RESOURCESID AND B.PM_PERIOD_SID = C.PM_PERIOD_SID AND B.PM_ITEMGROUP_SID = D.PM_ITEMGROUP_SID ";
						if(ddlPeriod.SelectedItem.Text != "ALL")
							sql = sql + "AND PERIODNAME = N'" + Query.SqlValue(ddlPeriod.SelectedItem.Text) + "' ";
						if(ddlResourceName.SelectedItem.Text != "ALL")
							sql = sql + "AND A.EQUIPMENT =N'" + Query.SqlValue(ddlResourceName.SelectedItem.Text) + "'";
						// Type kinds match through a subquery on the type name, so every resource
						// of that type is kept.
						groupCondition = " AND A.EQP_TYPE_SID IN (SELECT EQP_TYPE_SID FROM MES_EQP_TYPE WHERE TYPE = @name)";
						break;
                    case "TOOLGROUP":		// Tool Group
						sql = "SELECT PMTYPE,PERIODNAME,RESOURCETYPE,RESOURCENAME AS PMRESOURCE,PLANDATE,TOLERANCE,E.GROUPNAME,D.PERIODCODE " +
							" FROM MES_TOOL_GROUP_TOOL A ,MES_TOOL_GROUP B ,MES_PM_PLAN C , MES_PM_PERIOD D ,MES_PM_ITEMGROUP E" +
							" WHERE A.TOOL_GROUP_SID = B.TOOL_GROUP_SID AND A.TOOL_MAST_SID = C.RESOURCESID AND C.PM_PERIOD_SID = D.PM_PERIOD_SID AND C.PM_ITEMGROUP_SID = E.PM_ITEMGROUP_SID ";
						if(ddlPeriod.SelectedItem.Text != "ALL")
							sql = sql + "AND PERIODNAME = N'" + Query.SqlValue(ddlPeriod.SelectedItem.Text) + "' ";
						if(ddlResourceName.SelectedItem.Text != "ALL")
							sql = sql + "AND C.RESOURCENAME=N'" + Query.SqlValue(ddlResourceName.SelectedItem.Text) + "'";
						groupCondition = " AND B.GROUPNAME = @name";
						break;
                    case "TOOLTYPE":		// Tool Type
						sql = "SELECT PMTYPE,PERIODNAME,RESOURCETYPE,RESOURCENAME AS PMRESOURCE,PLANDATE,TOLERANCE,D.GROUPNAME,C.PERIODCODE " +
							" FROM MES_TOOL_MAST A ,MES_PM_PLAN B , MES_PM_PERIOD C ,MES_PM_ITEMGROUP D" +
							" WHERE A.TOOLNAME = B.RESOURCENAME AND B.PM_PERIOD_SID = C.PM_PERIOD_SID AND B.PM_ITEMGROUP_SID = D.PM_ITEMGROUP_SID ";
						if(ddlPeriod.SelectedItem.Text != "ALL")
							sql = sql + "AND PERIODNAME = N'" + Query.SqlValue(ddlPeriod.SelectedItem.Text) + "' ";
						if(ddlResourceName.SelectedItem.Text != "ALL")
							sql = sql + "AND A.TOOLNAME = N'" + Query.SqlValue(ddlResourceName.SelectedItem.Text) + "'";
						groupCondition = " AND A.TOOL_TYPE_SID IN (SELECT TOOL_TYPE_SID FROM MES_TOOL_TYPE WHERE TYPE = @name)";
						break;
					case "CARGROUP":		// Car Group
						sql = "SELECT PMTYPE,PERIODNAME,RESOURCETYPE,RESOURCENAME AS PMRESOURCE,PLANDATE,TOLERANCE,E.GROUPNAME,D.PERIODCODE " +
							" FROM MES_CMS_GROUP A ,MES_CMS_GROUP_CAR B , MES_PM_PLAN C , MES_PM_PERIOD D ,MES_PM_ITEMGROUP E" +
							" WHERE A.CMS_GROUP_SID = B.CMS_GROUP_SID AND B.CMS_CAR_SID = C.RESOURCESID AND C.PM_PERIOD_SID = D.PM_PERIOD_SID AND C.PM_ITEMGROUP_SID = E.PM_ITEMGROUP_SID ";
						if(ddlPeriod.SelectedItem.Text != "ALL")
							sql = sql + "AND PERIODNAME = N'" + Query.SqlValue(ddlPeriod.SelectedItem.Text) + "' ";
						if(ddlResourceName.SelectedItem.Text != "ALL")
							sql = sql + "AND B.CARRIERNO=N'" + Query.SqlValue(ddlResourceName.SelectedItem.Text) + "'";
						groupCondition = " AND A.GROUPNAME = @name";
						break;
                    case "CARTYPE":		// Car Type
						sql = "SELECT PMTYPE,PERIODNAME,RESOURCETYPE,RESOURCENAME AS PMRESOURCE,PLANDATE,TOLERANCE,D.GROUPNAME,C.PERIODCODE " +
							" FROM MES_CMS_CAR A , MES_PM_PLAN B , MES_PM_PERIOD C ,MES_PM_ITEMGROUP D" +
							" WHERE A.CMS_CAR_SID = B.RESOURCESID AND B.PM_PERIOD_SID = C.PM_PERIOD_SID AND B.PM_ITEMGROUP_SID = D.PM_ITEMGROUP_SID ";
						if(ddlPeriod.SelectedItem.Text != "ALL")
							sql = sql + "AND PERIODNAME = N'" + Query.SqlValue(ddlPeriod.SelectedItem.Text) + "' ";
						if(ddlResourceName.SelectedItem.Text != "ALL")
							sql = sql + "AND A.CARRIERNO= N'" + Query.SqlValue(ddlResourceName.SelectedItem.Text) + "'";
						groupCondition = " AND A.CMS_TYPE_SID IN (SELECT CMS_TYPE_SID FROM MES_CMS_TYPE WHERE TYPE = @name)";
						break;
				}
				// Only a real group adds the condition; with ALL, @name is still passed but goes
				// unused.
				if(ddlResourceGroup.SelectedItem.Text != "ALL")
					sql += groupCondition;
				// This order only fixes the order in which plans are expanded; dvQuery is sorted
				// again after expansion.
				sql += " ORDER BY RESOURCENAME ";
				DataView dvPlan;
				dvPlan = Query.DoQuery(sql, "@name", ddlResourceGroup.SelectedItem.Text);
				// When no plans are found, the grid is cleared before INF-00001 is thrown, and the
				// click handler shows that message.
				if (dvPlan == null) 
				{
                    dvQuery = null; dgdQuery.DataSource = dvQuery; dgdQuery.DataBind(); 
					throw new Exception(Query.GetMessageString("INF-00001"));
				}
				// A fresh view is built for each query, so rows from an earlier query never mix
				// in.
				CreateEmptyDataView();
				// The database computes the window end as its current date plus the period days,
				// formatted as year/month/day text. With 30, the result is the date 30 days from
				// today.
				if (Query.DbType == DBTYPE.ORACLE)
					sql = "SELECT TO_CHAR(SYSDATE+" + ttbQueryPeriod.Text.Trim() + ",'YYYY/MM/DD') MAXDAY FROM DUAL ";
				else if (Query.DbType == DBTYPE.MSSQL)
					sql = "SELECT CONVERT(VARCHAR(30),GETDATE()+" + ttbQueryPeriod.Text.Trim() + ",111) MAXDAY ";
				DataView dvDate = Query.DoQuery(sql);
				// Parsing this text drops any time of day, so plan dates compare by whole days.
				DateTime maxDate = Convert.ToDateTime(dvDate[0]["MAXDAY"].ToString());
				for(int i = 0; i < dvPlan.Count; i++)
				{
					int iCount = 0;
					// The first plan date is taken from the first ten characters of PLANDATE's
					// text, which assumes the text starts with a full date; shorter text throws.
					DateTime dtFirstDate = Convert.ToDateTime(dvPlan[i]["PLANDATE"].ToString().Substring(0,10));
					// Each pass computes the iCount-th repeat from the first date and continues
					// while it falls on or before the window end. Example: first date 10 days ago,
					// code 1W, window 30: repeats at -10, -3, +4, +11, +18 and +25 days give six
					// rows, and +32 ends the loop. Past repeats are kept, and a first date after
					// the window gives no row.
					while(Convert.ToDateTime(GetPlanDate(iCount,dvPlan[i]["PERIODCODE"].ToString(),dtFirstDate.ToString())) <= maxDate )
					{
						DataRow r;
						r = dvQuery.Table.NewRow();
						r["PMTYPE"] = dvPlan[i]["PMTYPE"].ToString();
						r["PERIODNAME"] = dvPlan[i]["PERIODNAME"].ToString();
						r["RESOURCETYPE"] = dvPlan[i]["RESOURCETYPE"].ToString();
						r["PMRESOURCE"] = dvPlan[i]["PMRESOURCE"].ToString();
						r["PLANDATE"] = GetPlanDate(iCount,dvPlan[i]["PERIODCODE"].ToString(),dtFirstDate.ToString());
						r["TOLERANCE"] = dvPlan[i]["TOLERANCE"].ToString();
						r["GROUPNAME"] = dvPlan[i]["GROUPNAME"].ToString();
						// k equals the number of rows already in the table, so InsertAt adds each
						// row at the end; AcceptChanges marks each row unchanged.
						dvQuery.Table.Rows.InsertAt(r,k);
						dvQuery.Table.AcceptChanges();
						iCount ++;
						k ++;
						// A period code that does not move the date (a unit other than D, W, M or Y)
						// gives its first date once.
						if (GetPlanDate(iCount,dvPlan[i]["PERIODCODE"].ToString(),dtFirstDate.ToString()) == r["PLANDATE"].ToString())
							break;
					}
				}
				// The final order is by resource, then by the yyyy/MM/dd date text, which sorts
				// the same way the dates do.
				dvQuery.Sort = "PMRESOURCE,PLANDATE";
				// The grid goes back to the first page, since the new result may have fewer pages
				// than the old one.
				dgdQuery.CurrentPageIndex =0;
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();
			}
            catch (Exception ex)
            {
                // Any failure leaves export disabled, and the message is passed on to the caller.
                btnExport.Enabled = false;
                throw new Exception(ex.Message);
            }
		}

        private void btnQuery_Click(object sender, System.EventArgs e)
        {
            try
            {
                QueryData();
                // Export is enabled only after a query that completed without error.
                btnExport.Enabled = true;
            }
            catch (Exception ex)
            {
                Display.SetErrMessage(ex.Message, lblStatus);
            }
        }

		private void ddlResourceType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// The old names are cleared so that none from the previous kind remain if the
				// rebuild fails.
				ddlResourceName.DataSource = null;
				ddlResourceName.DataBind();
				// Rebuilding the groups and then running the group handler loads the names for the
				// first group of the new kind.
				ShowResourceGroup();
				ddlResourceGroup_SelectedIndexChanged(sender,e);
                
				// The result is dropped and export disabled, so the grid matches the new kind
				// until a query runs.
				dvQuery = null;
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();
				btnExport.Enabled = false;
			}
			catch (Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		private void ddlResourceGroup_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Any filter change drops the old result, so the grid never shows rows for a
				// filter that is no longer selected.
				dvQuery = null;
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();
				btnExport.Enabled = false;
				// ShowResourceName rethrows, so its errors land in this handler's catch.
				ShowResourceName();
			}
			catch (Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		private void CreateEmptyDataView()
		{
			try
			{
				// These are the columns QueryData fills; all are strings, including PLANDATE,
				// which holds yyyy/MM/dd text.
				DataTable dt = new DataTable();
				dt.Columns.Add("PMTYPE",typeof(System.String));
				dt.Columns.Add("PERIODNAME",typeof(System.String));
				dt.Columns.Add("RESOURCETYPE",typeof(System.String));
                dt.Columns.Add("PMRESOURCE",typeof(System.String));
                dt.Columns.Add("PLANDATE", typeof(System.String));
				dt.Columns.Add("TOLERANCE",typeof(System.String));
				dt.Columns.Add("GROUPNAME",typeof(System.String));
				// Paging, sorting and export all read the view that replaces dvQuery here.
				dvQuery = new DataView(dt);
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// Code is a number followed by a one-letter unit, and the result is FirstDate plus iCount
		/// times that step, as yyyy/MM/dd text. Example: code 2W with iCount 3 gives 2×3×7 = 42
		/// days after FirstDate, and 3M with iCount 2 gives six months later. An iCount of 0
		/// returns FirstDate itself.
		/// </summary>
		private string GetPlanDate(int iCount,string Code,string FirstDate)
		{
			try
			{
				DateTime dtPlanDate; 
				dtPlanDate = Convert.ToDateTime(FirstDate);
				// The last character is the unit and the rest is the count, so 12M splits into M
				// and 12. A one-character code leaves an empty count, and Convert.ToInt32 throws.
				string sType = Code.Substring(Code.Length -1 ,1);
				int iNum = Convert.ToInt32(Code.Substring(0,Code.Length-1));
				// Units other than D, W, M and Y leave the date unmoved, and the caller's loop
				// relies on that to stop.
				switch(sType)
				{
					case "D":
						dtPlanDate = dtPlanDate.AddDays(iNum * iCount);
						break;
					case "W":
						dtPlanDate = dtPlanDate.AddDays(iNum * iCount * 7);
						break;
					case "M":
						// Each repeat is computed from FirstDate, not from the previous repeat, so
						// month-end clamping does not build up. A first date on the 31st gives the
						// 30th in a 30-day month, then the 31st again where that day exists.
						dtPlanDate = dtPlanDate.AddMonths(iNum * iCount);
						break;
					case "Y":
						dtPlanDate = dtPlanDate.AddYears(iNum * iCount);
						break;
				}
				// The escaped slashes are literal, so the separator stays '/' in any culture,
				// matching the text of the window date.
				return string.Format("{0:yyyy\\/MM\\/dd}", dtPlanDate);
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		private void CheckData()
		{
			try
			{
				try 
				{
					// The text is parsed here only to test its format; a FormatException becomes
					// ERR-00005 with the label's caption.
					Convert.ToInt32(ttbQueryPeriod.Text.Trim());
				}
				catch (FormatException) 
				{
                    throw new Exception(Query.GetMessageString("ERR-00005", _UIFace.GetFaceString("lblQueryPeriod")));
				}
				// Zero is allowed and means today only, while negative values give ERR-00002. A
				// value too large for Int32 throws OverflowException, which the inner catch does
				// not take, so the outer catch passes on that message instead.
				if (Convert.ToInt32(ttbQueryPeriod.Text.Trim()) < 0) 
                    throw new Exception(Query.GetMessageString("ERR-00002", _UIFace.GetFaceString("lblQueryPeriod")));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
		}

		private void dgdQuery_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			// The grid leaves edit mode and rebinds the data source that Page_Load set from
			// dvQuery.
			dgdQuery.EditItemIndex = -1;	
			dgdQuery.CurrentPageIndex = e.NewPageIndex;
			dgdQuery.DataBind();		
		}

		private void dgdQuery_PreRender(object sender, EventArgs e)
		{
			try 
			{
				// This runs before every render of the grid, after any event handler has rebound
				// it.
				ShowPageTotal(dgdQuery);
			}
            catch (Exception ex)
            {
                Display.SetErrMessage(ex.Message, lblStatus);
            }
		}

		private void dgdQuery_SortCommand(object source, DataGridSortCommandEventArgs e)
		{
			try
			{
				dgdQuery.EditItemIndex = -1;
				// The view's Sort is replaced by the column's sort expression. With no result,
				// dvQuery is null and the error is shown in lblStatus.
				dvQuery.Sort = e.SortExpression;
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();
			}
			catch (Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		private void PMFuturePlanQuery_Init(object sender, EventArgs e)
		{
			try
			{
				// The page name must be set before GetFunName looks up the title for the current
				// culture; an empty title leaves the label's own text.
				_freName = "PMFuturePlanQuery";
				_freTitle = GetFunName(_freName,CultureName);
				if(_freTitle != "")
					lblFunName.Text = _freTitle;							
			}
			catch (Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		private void btnExport_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The query runs again, so the file follows the current filters in resource/date
				// order rather than the grid's column sort.
				QueryData();
				string sFormat;
				sFormat = Query.GetClassData(SystemClass,SystemItem);
				// Without a stored format, the name uses yyyyMMddHHmmss: PMFuturePlan, then the
				// 14-digit timestamp, then .csv.
				if(sFormat == null)
					sFormat = "yyyyMMddHHmmss";
				string sFileName = SystemClass+DateTime.Now.ToString(sFormat)+".csv";
				// ReportPath is joined by plain concatenation, so it needs its trailing separator
				// for the file to land inside the folder.
				mExportFileName = System.Configuration.ConfigurationSettings.AppSettings["ReportPath"] 
					+ sFileName;
				// The folder is checked before the file is opened; FileMode.Create then replaces
				// any existing file with the same name.
				if (!Directory.Exists(System.Configuration.ConfigurationSettings.AppSettings["ReportPath"])) 
					throw new Exception(Query.GetMessageString("ERR-00047",
                        System.Configuration.ConfigurationSettings.AppSettings["ReportPath"]));
				FileStream FileToUpload = new FileStream(mExportFileName,FileMode.Create);
				// Encoding.Unicode writes UTF-16. Fields are separated by tabs, not commas, and
				// each line ends with a trailing tab.
				StreamWriter FileToWrite = new StreamWriter(FileToUpload,System.Text.Encoding.Unicode);
				string sTempLine;
				sTempLine = "";
		
				// Header captions come from the grid's columns by position, so the grid must
				// declare at least as many columns as the table, in the same order.
				for(int j = 0; j < dvQuery.Table.Columns.Count; j++)
				{		
					sTempLine += dgdQuery.Columns[j].HeaderText+"\t";
				}
				FileToWrite.WriteLine(sTempLine);
				for(int i = 0; i < dvQuery.Count; i ++)
				{
					sTempLine = "";
					for(int j = 0; j < dvQuery.Table.Columns.Count; j++)
					{
						// A null cell is written as a single space; every cell is still followed
						// by a tab.
						if (dvQuery[i][j] is System.DBNull)
							sTempLine += " \t";
						else
							sTempLine = sTempLine + dvQuery[i][j].ToString()+"\t";	
					}
					FileToWrite.WriteLine(sTempLine);
				}
				FileToWrite.Flush();
				FileToWrite.Close();
				FileToUpload.Close();
				lblStatus.Text = Query.GetMessageString("INF-00018");
				// The browser is sent to the file's URL, which GetUriPathTranslated builds from
				// the same ReportPath.
				Response.Redirect(GetUriPathTranslated(System.Configuration.ConfigurationSettings.AppSettings["ReportPath"]) + "/" + sFileName);
			}
			catch (Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		/// <summary>
		/// Turns a physical folder under the application into an application-relative URL by
		/// removing the application's physical root, matched without regard to case through
		/// upper-casing. Example: root C:\WEB\ and path C:\Web\Reports give REPORTS, then
		/// ApplicationPath + "/REPORTS". The whole result comes back in upper case.
		/// </summary>
		private string GetUriPathTranslated(string path)		
		{
			string sPath = Request.PhysicalApplicationPath.ToUpper();
			path = path.ToUpper().Replace(sPath,"");
			path = path.Replace("\\","/");
			path = Request.ApplicationPath + "/" + path;
			return path;
		}

		private void ddlPeriod_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Only the result is reset, because the period list does not feed the group or
				// name lists.
				dvQuery = null;
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();
				btnExport.Enabled = false;
			}
			catch (Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		private void ddlResourceName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// A name change leaves the group and period lists as they are and only drops the
				// result.
				dvQuery = null;
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();
				btnExport.Enabled = false;
			}
			catch (Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);
			}
		}
	}
}
