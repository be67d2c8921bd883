/*
 * Shows the rows of MES_PM_HIST for one chosen resource in a paged, sortable grid and can write
 * them to a report file. Three cascading lists narrow the choice: the resource type fills the
 * group list, the group fills the name list, and changes rerun the query when a name is selected.
 * LoadData builds SQL from the chosen name, the date boxes and the status, runs it into the
 * inherited dvQuery view and keeps the SQL in session. QueryData binds that view and saves the
 * three list indexes in session, which a later first load uses to restore the selections;
 * postbacks rebind the grid to dvQuery.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WipReference;
using quaroLix.Utility.web.FRE;

namespace quaroLix.PM.Admin
{
	/// <summary>
	///		PMPlanHist æ‘˘◊˜“µ
	/// </summary>
	public class PMPlanHist : FREGridDataPage
	{
		#region ◊ §
		/// <summary>
		/// Serves as the key for the user-right check, the page title lookup, the prefix of export
		/// file names and the class key for the export name format.
		/// </summary>
		private const string SystemClass  = "PMPlanHist";
		/// <summary>
		/// Item name read with SystemClass through GetClassData to get the date format used in
		/// export file names.
		/// </summary>
		private const string SystemItem ="ExportFileName";
		protected System.Web.UI.WebControls.Label lblResourceType;
		protected System.Web.UI.WebControls.DropDownList ddlResourceType;
		protected System.Web.UI.WebControls.Label lblResourceName;
		protected System.Web.UI.WebControls.DropDownList ddlResourceName;
		protected System.Web.UI.WebControls.Label lblResourceGroup;
		protected System.Web.UI.WebControls.DropDownList ddlResourceGroup;
		protected System.Web.UI.WebControls.Label lblFunName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblStartDate;
		protected System.Web.UI.WebControls.Label lblEndDate;
		protected System.Web.UI.WebControls.TextBox ttbStartDate;
		protected System.Web.UI.WebControls.TextBox ttbEndDate;
		protected System.Web.UI.WebControls.DropDownList ddlStatus;
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Button btnQuery;
		protected System.Web.UI.WebControls.Button btnExport;	//∑¢÷∑
		protected System.Web.UI.WebControls.DataGrid dgdQuery;
		protected System.Web.UI.WebControls.Label lblEnterStatus;
		/// <summary>
		/// Full path of the export file: the ReportPath setting joined directly to the generated
		/// file name.
		/// </summary>
		private string  mExportFileName;
		/// <summary>
		/// Column shown as item text in the group and name lists; ShowResourceGroup and
		/// ShowResourceName set it in each case before binding.
		/// </summary>
		private string FieldName;
		/// <summary>
		/// Value column of the group list: an SID column for equipment groups and types, empty for
		/// tool and carrier lists, whose queries return only a name column.
		/// </summary>
		private string FieldValue;
		/// <summary>
		/// Last query built by LoadData; it is also kept in session under pPlanHist_QuerySql.
		/// </summary>
		private string sql;
		/// <summary>
		/// Coarse type written into the query filter: EQP, TOOL or CAR, derived from the selected
		/// resource type.
		/// </summary>
		private string Resourcetype;
		private System.Collections.ArrayList SaveList = new System.Collections.ArrayList();
		/// <summary>
		/// Trimmed start box text. When it is not empty, each read runs CheckTimeString, which only
		/// posts an error to lblStatus on a bad date; the text is returned anyway and LoadData
		/// rejects it later.
		/// </summary>
		private string StartDate 
		{
			get
			{
				if(ttbStartDate.Text.Trim() != "") CheckTimeString(ttbStartDate.Text.Trim());
				return ttbStartDate.Text.Trim();
			}
		}
        /// <summary>
        /// Trimmed end box text, checked the same way as StartDate on every read.
        /// </summary>
        private string EndDate 
		{
			get
			{
				if(ttbEndDate.Text.Trim() != "") CheckTimeString(ttbEndDate.Text.Trim());
				return ttbEndDate.Text.Trim();
			}
		}
		/// <summary>
		/// Text of the selected status; the blank entry inserted at index 0 gives an empty string,
		/// which means no status filter.
		/// </summary>
		private string HistStatus   
		{
			get
			{
				string sStatus = "";
				if (ddlStatus.SelectedItem != null) sStatus = ddlStatus.SelectedItem.Text;
				return sStatus;
			}
		}
		#endregion
		#region ºÏ≤Èœ‘ æ∏Ò Ωµƒ∫Ø ˝
		/// <summary>
		/// Returns whether Date parses with Convert.ToDateTime; on failure it also shows ERR-00005
		/// on lblStatus. The date properties ignore the returned value.
		/// </summary>
		private bool CheckTimeString(string Date)
		{
			try
			{
				Convert.ToDateTime(Date);
				return true;
			}
			catch 
			{
				Resource.Display.SetErrMessage(Query.GetMessageString("ERR-00005" ,new string[] {_UIFace.GetFaceString("lblStartTime")}),lblStatus);
				return false;
			}
		}
		#endregion
		#region Page_Load
		/// <summary>
		/// ≥ı ºªØ“≥√Ê
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// A user without the right for this page gets a script that loads Default.aspx in
				// the top frame, and Response.End stops the rest of the page.
				if (!Query.ChkSysUserRight(User.Identity.Name,SystemClass))
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + @"/Default.aspx','_top')</script>");
					Response.End();
					return;
				}
				// Order matters on a first load: each list is built before its saved index is
				// applied, and the type index is set before ShowResourceGroup reads it, as the
				// group index is before ShowResourceName.
				if (!IsPostBack)						// µ⁄“ª¥Œ‘À––ÕÍ“≥√Ê£¨≥ı ºªØ“≥√Ê
				{
					LoadControlbyDefault();
					// Clears the shared view so no earlier result is bound before a query runs.
					dvQuery = null;
					ShowResourceType();
					


					// These indexes are written by the finally block of QueryData; empty or
					// missing entries leave the default selection.
					if (Session["pPlanHist_ResourceType"]!=null && Session["pPlanHist_ResourceType"].ToString()!="")
						ddlResourceType.SelectedIndex = Convert.ToInt32(Session["pPlanHist_ResourceType"].ToString());
                    ShowResourceGroup();
					if (Session["pPlanHist_ResourceGroup"]!=null && Session["pPlanHist_ResourceGroup"].ToString()!="")
						ddlResourceGroup.SelectedIndex = Convert.ToInt32(Session["pPlanHist_ResourceGroup"].ToString()); 
				    ShowResourceName();
					if (Session["pPlanHist_ResourceName"]!=null && Session["pPlanHist_ResourceName"].ToString()!="")
						ddlResourceName.SelectedIndex = Convert.ToInt32(Session["pPlanHist_ResourceName"].ToString()); 
					//≥ı ºªØ≤È—Ø
					if (Session["pPlanHist_QuerySql"]!=null && Session["pPlanHist_QuerySql"].ToString()!="")
					{
						// The saved SQL is run and set as the grid source, then QueryData rebuilds
						// the query from the restored controls and binds its result. With no saved
						// query, INF-00001 is thrown and shown through the catch below.
						this.dgdQuery.DataSource= Query.DoQuery(Session["pPlanHist_QuerySql"].ToString());
						QueryData ();
					}
					else
						throw new Exception(Query.GetMessageString("INF-00001"));
				}
				else
					dgdQuery.DataSource = dvQuery;
				//≤È—Ø’‚∏ˆ title(flow or jobstage£©°£
				dgdQuery.Columns[6].HeaderText = _UIFace.GetFaceString ("colPeriodCode");
			}
			catch (Exception err)
			{
				// Errors from any step above, including the no-data message, end up on lblStatus.
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
			finally
			{
				// Applies page control texts on first load only; being in finally, it also runs
				// after an error.
				if (!IsPostBack) _UIFace.SetPageControlText(this);
			}
		}
		#endregion
		#region Web Form .cs720.…˙≥…µƒ¥˙¬Î
		/// <summary>
		/// InitializeComponent runs before base.OnInit so that PMPlanHist_Init is already attached
		/// when the Init event is raised.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: øÁ“≥ µœ÷µÕº∂ ‰»Îƒ£ Ω©±∏ÀÍ có“™µƒµ˜”√°£
			InitializeComponent();
			base.OnInit(e);
		}
		/// <summary>
		/// …Ë≥ˆ∂¡»° π”√£®£≥£≤®¿Ì¬€°£Õº±Ì¡ø—›Ã®ºØ÷–ºœŒ™π˙À¿--÷ÿ“™--
		/// ≤ª“™”√¥˙¬Î±‡º≠∆˜ߥ»°°£‘⁄“‘œ¬Œª÷√¥˙¬Î
		/// </summary>
		private void InitializeComponent()
		{    
			this.ddlResourceType.SelectedIndexChanged += new System.EventHandler(this.ddlResourceType_SelectedIndexChanged);
			this.ddlResourceName.SelectedIndexChanged += new System.EventHandler(this.btnQuery_Click);
			this.ddlResourceGroup.SelectedIndexChanged += new System.EventHandler(this.ddlResourceGroup_SelectedIndexChanged);
			this.ddlStatus.SelectedIndexChanged += new System.EventHandler(this.ddlStatus_SelectedIndexChanged);
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			this.dgdQuery.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.PreRender += new System.EventHandler(this.dgdQuery_PreRender);
			this.dgdQuery.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgdQuery_SortCommand);
			this.dgdQuery.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.PMPlanHist_Init);
		}
		#endregion

	    #region private LoadControlbyDefault()
		/// <summary>
		/// Fills the date boxes with the seven days up to the database SYSDATE, as yyyy/MM/dd
		/// HH:mm:ss, and the status list with the distinct PMSTATUS values. Any failure is rethrown
		/// with its message, for Page_Load to show.
		/// </summary>
		private void LoadControlbyDefault()
		{
			try
			{
				
				ttbStartDate.Text = Convert.ToDateTime(Query.GetStoreProc(STORE_PROC.SYSDATE)).AddDays(-7).ToString("yyyy/MM/dd HH:mm:ss");
				ttbEndDate.Text =  Convert.ToDateTime(Query.GetStoreProc(STORE_PROC.SYSDATE)).ToString("yyyy/MM/dd HH:mm:ss");
					
					
				//HistStatus
				const string SQLSEL="SELECT DISTINCT PMSTATUS FROM MES_PM_HIST ORDER BY PMSTATUS";
				DataView dv = Query.DoQuery(SQLSEL);
				ddlStatus.Items.Clear();
				if (dv != null) 
				{
					ddlStatus.DataSource = dv;
					ddlStatus.DataTextField = "PMSTATUS";
					ddlStatus.DataBind();
				}
				// Inserted after binding so the blank, no-filter entry is first even when the
				// status query returns null.
				ddlStatus.Items.Insert(0, "");
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}

		}
		#endregion

		//œ‘ æ◊ ‘¥¿‡–Õ
		private void ShowResourceType()
		{
			try
			{
				// These values must match the upper-case case labels in ShowResourceGroup,
				// ShowResourceName and LoadData, and the fixed order is what lets a saved index in
				// session pick the same type again.
				ddlResourceType.Items.Insert(0,new ListItem("EQP GROUP","EQPGROUP"));
				ddlResourceType.Items.Insert(1,new ListItem("EQP TYPE","EQPTYPE"));
				ddlResourceType.Items.Insert(2,new ListItem("TOOL GROUP","TOOLGROUP"));
				ddlResourceType.Items.Insert(3,new ListItem("TOOL TYPE","TOOLTYPE"));
				ddlResourceType.Items.Insert(4,new ListItem("CAR GROUP","CARGROUP"));
				ddlResourceType.Items.Insert(5,new ListItem("CAR TYPE","CARTYPE"));
				ddlResourceType.SelectedIndex=0 ;
			}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
		

		//œ‘ æ◊ ‘¥Ãÿ–‘
		private void ShowResourceGroup()
		{
			try
			{
				string sqlselect="";
				DataView dv=new DataView();
				// Picks the source of the group list from the selected type; an unmatched type
				// leaves the empty DataView created above.
				switch (ddlResourceType.SelectedItem.Value.ToUpper())
				{	
					case "EQPGROUP":
						// Equipment groups and types come from Query helpers and carry an SID
						// value column; the other four cases read names only.
						dv = Query.GetEqpAllGroup();
						if (dv!=null)
						{
							dv.Sort="GROUPNAME";
							FieldName="GROUPNAME";
							FieldValue= "EQP_GROUP_SID";
						}
						break;
					case "EQPTYPE":
						dv = Query.GetEqpAllType();
						if (dv!=null)
						{
							dv.Sort="TYPE";
							FieldName="TYPE";
							FieldValue= "EQP_TYPE_SID";
						}
						break;
					case "TOOLGROUP":
						sqlselect="SELECT GROUPNAME "+
							"FROM MES_TOOL_GROUP "+
							"ORDER BY GROUPNAME";
						dv = Query.DoQuery(sqlselect);
						if (dv!=null)
						{
							FieldName="GROUPNAME";
							FieldValue= "";
						}
						break;
					case "TOOLTYPE":
						sqlselect="SELECT TYPE "+
							"FROM MES_TOOL_TYPE " +
							"ORDER BY TYPE";
						dv = Query.DoQuery(sqlselect);
						if (dv!=null)
						{
							FieldName="TYPE";
							FieldValue= "";
						}
						break;
					case "CARGROUP":
						sqlselect="SELECT GROUPNAME "+
							"FROM MES_CMS_GROUP " +
							"ORDER BY GROUPNAME";
						dv = Query.DoQuery(sqlselect);
						if (dv!=null)
						{
							FieldName="GROUPNAME";
							FieldValue= "";
						}
						break;
					case "CARTYPE":
						sqlselect="SELECT TYPE "+
							"FROM MES_CMS_TYPE " +
							"ORDER BY TYPE";
						dv = Query.DoQuery(sqlselect);
						if (dv!=null)
						{
							FieldName="TYPE";
							FieldValue= "";
						}
						break;
				}
				// DataValueField is empty for tool and carrier lists, so each item value equals
				// its text.
				ddlResourceGroup.DataSource =dv ;
				ddlResourceGroup.DataTextField =FieldName;
				ddlResourceGroup.DataValueField =FieldValue;
				ddlResourceGroup.DataBind();
			}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
			

		//œ‘ æ◊ ‘¥√˚≥∆
		private void ShowResourceName()
		{
			try
			{
				string sqlselect;
				DataView dv =new DataView();
				// Returns before touching the name list when no type or group is selected, for
				// example when the group source returned no rows.
				if (ddlResourceType.SelectedItem==null || ddlResourceGroup.SelectedItem==null )
					return ;
				switch (ddlResourceType.SelectedItem.Value.ToUpper())
				{	
					case "EQPGROUP":
						// The group text, not its value, is passed, so tool and carrier groups
						// (which have no value column) work the same way.
						dv=Query.GetEqpGroupEquip(ddlResourceGroup.SelectedItem.Text);
						if (dv!=null)
						{
							FieldName="EQUIPMENT";
							dv.Sort="EQUIPMENT";
						}
						break;
					case "EQPTYPE":
						dv =Query.GetEqpTypeEquip(ddlResourceGroup.SelectedItem.Text);
						if (dv!=null)
						{
							FieldName="EQUIPMENT";
							dv.Sort="EQUIPMENT";
						}
						break;
					case "TOOLGROUP":
						sqlselect = " SELECT MES_TOOL_MAST.TOOLNAME";
						// Group text goes through SqlValue and into an N'' literal; the joins
						// through MES_TOOL_GROUP_TOOL give the tools that belong to that group.
						sqlselect+= " FROM MES_TOOL_GROUP,MES_TOOL_GROUP_TOOL,MES_TOOL_MAST "+
							" WHERE MES_TOOL_GROUP.GROUPNAME = N'"+WipReference.Query.SqlValue(ddlResourceGroup.SelectedItem.Text)+"'";
						sqlselect+= " AND MES_TOOL_GROUP_TOOL.TOOL_MAST_SID = MES_TOOL_MAST.TOOL_MAST_SID "+
							" AND MES_TOOL_GROUP_TOOL.TOOL_GROUP_SID = MES_TOOL_GROUP.TOOL_GROUP_SID "+
							" ORDER BY MES_TOOL_MAST.TOOLNAME";
						dv = Query.DoQuery(sqlselect);
						if (dv!=null)
						{
							FieldName="TOOLNAME";
							dv.Sort="TOOLNAME";
						}
						break;
					case "TOOLTYPE":
						sqlselect = " SELECT MES_TOOL_MAST.TOOLNAME";
						sqlselect+= " FROM MES_TOOL_TYPE,MES_TOOL_MAST";
						sqlselect+= " WHERE MES_TOOL_TYPE.TYPE='"+WipReference.Query.SqlValue(ddlResourceGroup.SelectedItem.Text)+"'";
						sqlselect+= " AND MES_TOOL_TYPE.TOOL_TYPE_SID = MES_TOOL_MAST.TOOL_TYPE_SID";
						sqlselect+= " ORDER BY MES_TOOL_MAST.TOOLNAME";
						dv = Query.DoQuery(sqlselect);
						if (dv!=null)
						{
							FieldName="TOOLNAME";
							dv.Sort="TOOLNAME";
						}
						break;
					case "CARGROUP":
						sqlselect = " SELECT B.CARRIERNO FROM MES_CMS_GROUP A,MES_CMS_CAR B,MES_CMS_GROUP_CAR C WHERE A.GROUPNAME = N'"+WipReference.Query.SqlValue(ddlResourceGroup.SelectedItem.Text)+"'"+" AND C.CMS_CAR_SID = B.CMS_CAR_SID "+" AND C.CMS_GROUP_SID = A.CMS_GROUP_SID "+" ORDER BY B.CARRIERNO";
						dv = Query.DoQuery(sqlselect);
						if (dv!=null)
						{
							FieldName="CARRIERNO";
							dv.Sort="CARRIERNO";
						}
						break;
					case "CARTYPE":
                     sqlselect = " SELECT B.CARRIERNO FROM MES_CMS_TYPE A,MES_CMS_CAR B WHERE A.TYPE='"+WipReference.Query.SqlValue(ddlResourceGroup.SelectedItem.Text)+"'" +" AND A.CMS_TYPE_SID = B.CMS_TYPE_SID ORDER BY B.CARRIERNO";
						dv = Query.DoQuery(sqlselect);
						if (dv!=null)
						{
							FieldName="CARRIERNO";
							dv.Sort="CARRIERNO";
						}
						break;
				}
				// No DataValueField is set, so each resource name is both text and value; LoadData
				// reads the text.
				ddlResourceName.Items.Clear();
				ddlResourceName.DataSource=dv;
				ddlResourceName.DataTextField=FieldName;
				ddlResourceName.DataBind();
			}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
		//¡–±Ìœ‘ æΩ·π˚
		private void QueryData()
		{
			// Disables export until a result loads. A null view hides the grid and throws
			// INF-00001, which the catch turns into an empty grid and a status message; the
			// finally block saves the list indexes on success or failure.
			try
			{
				btnExport.Enabled = false;
				LoadData();
				if (dvQuery != null)
				{
					btnExport.Enabled = true; 
					dgdQuery.Visible=true;
					// A new result always starts on the first page.
					dgdQuery.CurrentPageIndex=0 ;								
					dgdQuery.DataSource = dvQuery;
					dgdQuery.DataBind();
				}
				else
				{
					dgdQuery.Visible=false;
					throw new Exception(Query.GetMessageString("INF-00001"));
				}
			}
			catch (Exception err)
			{
				btnExport.Enabled = false;//∑¢÷∑–ﬁ∏ƒ
				dvQuery=null;
				dgdQuery.DataSource =dvQuery;
				dgdQuery.DataBind();
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
			finally
			{			
				this.Session["pPlanHist_ResourceGroup"]=ddlResourceGroup.SelectedIndex;
				this.Session["pPlanHist_ResourceType"]=ddlResourceType.SelectedIndex;
				this.Session["pPlanHist_ResourceName"]=ddlResourceName.SelectedIndex;
			}
		}
		#region btnQuery_Click
		/// <summary>
		/// Also attached to the name list change, so picking another resource reruns the query.
		/// </summary>
		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			try
			{
				QueryData ();
					}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
		#endregion

		#region ddlResourceType_SelectedIndexChanged
		private void ddlResourceType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				ShowResourceGroup ();
				ShowResourceName();
				// Queries only when the rebuilt name list has a selected item.
				if (ddlResourceName.SelectedItem != null)
					QueryData ();
			}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
		#endregion

		#region ddlResourceGroup_SelectedIndexChanged
		private void ddlResourceGroup_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				ShowResourceName();
				if (ddlResourceName.SelectedItem != null)
					QueryData ();
			}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
		#endregion

		#region dgdQuery_ItemDataBound
		private void dgdQuery_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{
				// Only data rows are handled; DataSetIndex points into dvQuery, which lines up
				// because the grid is bound to that same view and sort. RUNBASE "Y" shows Yes in
				// the Label at Controls[1] of cell 2, any other value shows No.
				if ( e.Item.ItemType == ListItemType.Item ||
					e.Item.ItemType ==ListItemType.AlternatingItem)
				{
					//±‰∏¸ Œ™“˜∂¡–‘
					if (dvQuery[e.Item.DataSetIndex]["RUNBASE"].ToString() == "Y")
						((Label)e.Item.Cells[2].Controls[1]).Text  = "Yes";
					else
						((Label)e.Item.Cells[2].Controls[1]).Text  = "No";
					//Finish◊¥Ã¨¥¥Ω® ”Õº∞¥≈•,¥Úø™PMPlanHistDetail.aspx√Ê∞Â
					if (dvQuery[e.Item.DataSetIndex]["PMSTATUS"].ToString().ToUpper()== "FINISH")
					{
						// For rows whose status is FINISH in any case, cell 16 gets a link that
						// calls the client function ShowPMHistDetail with the row's PM_HIST_SID.
						HyperLink hlink = new HyperLink();
						hlink.Text =_UIFace.GetFaceString("colPMDetail");
						hlink.NavigateUrl = "javascript:ShowPMHistDetail('" + dvQuery[e.Item.DataSetIndex]["PM_HIST_SID"].ToString () + "');";
						e.Item.Cells[16].Controls.Add(hlink);
					}
				}
			}
			catch (Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
		#endregion
		#region LoadData
		/// <summary>
		/// Throws ERR-00015 when the name list is empty, so a query always has a resource name; its
		/// exceptions reach the caller, QueryData.
		/// </summary>
		private void LoadData()
		{	
			if (ddlResourceName.Items.Count <=0)
				throw new Exception(Query.GetMessageString("ERR-00015"));
			// The group and type choice of each kind maps to one value, e.g. TOOLGROUP and
			// TOOLTYPE both give TOOL.
			switch (ddlResourceType.SelectedItem.Value.ToUpper())
			{	
				case "EQPGROUP":
					Resourcetype= "EQP" ;
					break;
				case "EQPTYPE":
					Resourcetype= "EQP" ;
					break;
				case "TOOLGROUP":
					Resourcetype= "TOOL" ;
					break;
				case "TOOLTYPE":
					Resourcetype= "TOOL";
					break;
				case "CARGROUP":
					Resourcetype="CAR";
					break;
				case "CARTYPE":
					Resourcetype= "CAR";
					break;
			}
			string sqlWhere="";
			//check date time
			DateTime objStime,objEtime;
			try 
			{
				// A date that is given must parse before any filter is built, and an empty one
				// leaves that end of the range open. A start later than the end is rejected with
				// ERR-00025.
				objStime = StartDate == "" ? DateTime.MinValue : Convert.ToDateTime(StartDate);
			}
			catch
			{
				// The start label text is put into WRN-00196.
				throw new Exception (_UIMsg.GetMessageString("WRN-00196",lblStartDate.Text));
			}
			try 
			{
				objEtime = EndDate == "" ? DateTime.MaxValue : Convert.ToDateTime(EndDate);
			}
			catch
			{
				throw new Exception (_UIMsg.GetMessageString("WRN-00196",lblEndDate.Text));
			}	
			// Compare Date Time
			if (System.DateTime.Compare(objStime,objEtime)>0)
			{
				// Because an empty start is MinValue and an empty end is MaxValue, an open end
				// never fails this check.
				throw new Exception (Query.GetMessageString("ERR-00025",new string[] {lblStartDate.Text,lblEndDate.Text}));
			}
			//Do Condition for Search
			if( StartDate !=  "" && EndDate != "")
			{
				// With both dates, BETWEEN includes both ends; with only one date the comparison
				// below is strict, e.g. only a start gives " AND ACTUALDATE > '<start>'".
				sqlWhere= " AND ACTUALDATE BETWEEN '{0}' AND '{1}' ";
				sqlWhere =string.Format (sqlWhere,WipReference.Query.SqlValue(StartDate) ,WipReference.Query.SqlValue(EndDate) );
			}else if ( StartDate !=  "" )
			{
				sqlWhere= " AND ACTUALDATE > '{0}'" ;
				sqlWhere =string.Format (sqlWhere,WipReference.Query.SqlValue(StartDate) );
			}
			else if ( EndDate != "")
			{
				sqlWhere= " AND ACTUALDATE < '{0}'";
				sqlWhere =string.Format (sqlWhere,WipReference.Query.SqlValue(EndDate));
			}
			// A blank status adds no filter; otherwise PMSTATUS must equal the selected text.
			if (HistStatus != "")
				sqlWhere = sqlWhere + @" AND A.PMSTATUS = '" + WipReference.Query.SqlValue(HistStatus) + @"'";
			// The two statements select the same columns; Oracle uses (+) and the other database
			// *= for an outer join on MES_PM_PERIOD, so history rows without a period are still
			// returned. EDITENABLE is the constant 'T' on every row.
			if(Query.DbType==DBTYPE.ORACLE)
				this.sql = @"SELECT A.*,A.PMSTATUS AS EnterSTATUS,MES_PM_ITEMGROUP.GROUPNAME AS PMGROUP, A.RESOURCENAME AS PMRESOURCE , MES_PM_PERIOD.PERIODCODE,'T' EDITENABLE,MES_PM_PERIOD.PERIODNAME "
					+ "FROM MES_PM_HIST A,MES_PM_ITEMGROUP,MES_PM_PERIOD "
					+ @"WHERE A.RESOURCENAME = N'" +WipReference.Query.SqlValue(ddlResourceName.SelectedItem.Text.ToString()) + @"' "
					+ @"AND A.RESOURCETYPE = N'" +WipReference.Query.SqlValue(Resourcetype.ToString() )+ @"' "
					+ "AND A.PM_ITEMGROUP_SID = MES_PM_ITEMGROUP.PM_ITEMGROUP_SID AND A.PM_PERIOD_SID = MES_PM_PERIOD.PM_PERIOD_SID (+) "
					+ sqlWhere 
					+ " ORDER BY A.ACTUALDATE DESC,A.RESOURCENAME ";
			else
				this.sql = @"SELECT A.*,A.PMSTATUS AS EnterSTATUS,MES_PM_ITEMGROUP.GROUPNAME AS PMGROUP, A.RESOURCENAME AS PMRESOURCE ,MES_PM_PERIOD.PERIODCODE,'T' EDITENABLE,MES_PM_PERIOD.PERIODNAME  "
				+ "FROM MES_PM_HIST A,MES_PM_ITEMGROUP,MES_PM_PERIOD "
				+ @"WHERE A.RESOURCENAME = N'" +WipReference.Query.SqlValue(ddlResourceName.SelectedItem.Text.ToString()) + @"' "
				+ @"AND A.RESOURCETYPE = N'" +WipReference.Query.SqlValue(Resourcetype.ToString() )+ @"' "
				+ "AND A.PM_ITEMGROUP_SID = MES_PM_ITEMGROUP.PM_ITEMGROUP_SID AND A.PM_PERIOD_SID *= MES_PM_PERIOD.PM_PERIOD_SID  "
				+ sqlWhere 
				+ " ORDER BY A.ACTUALDATE DESC,A.RESOURCENAME ";

			// dvQuery may be null here; QueryData checks for that after this returns.
			dvQuery = Query.DoQuery(sql);
			CheckData();
			//≤È—Ø µº Ω·π˚
			Session["pPlanHist_QuerySql"] = this.sql;
		}
		#endregion
		#region CheckData
		private void CheckData()
		{
			try
			{
			}
			catch (Exception err)
			{
				lblStatus.Text=err.Message;
				lblStatus.Style.Add("Background-color","DarkRed");
				lblStatus.Style.Add("Color" , "White");
			}
		}
		#endregion
		#region dgdQuery_PageIndexChanged
		private void dgdQuery_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			try
			{
				// Rebinds the source set in Page_Load on postback, which is dvQuery, at the new
				// page.
				dgdQuery.EditItemIndex =-1;
				dgdQuery.CurrentPageIndex = e.NewPageIndex;
				dgdQuery.DataBind();
			}
			catch (Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
		#endregion
		#region dgdQuery_PreRender
		private void dgdQuery_PreRender(object sender, System.EventArgs e)
		{
			try
			{
				ShowPageTotal(dgdQuery);
			}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message,lblStatus);
			}
		}
		#endregion
		#region dgdQuery_SortCommand
		/// <summary>
		/// The sort is set on dvQuery itself, so ItemDataBound and the export read rows in the same
		/// order the grid shows them; the current page index is kept.
		/// </summary>
		private void dgdQuery_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			dgdQuery.EditItemIndex =-1;
			dvQuery.Sort=e.SortExpression;
			dgdQuery.DataSource = dvQuery;
			dgdQuery.DataBind();
		}
		#endregion
		#region PMPlanHist_Init
		private void PMPlanHist_Init(object sender, System.EventArgs e)
		{
			try
			{
				// _freName and _freTitle are inherited; the label keeps its markup text when no
				// title is found.
				_freName =SystemClass;
				_freTitle = GetFunName(_freName , CultureName );
				if ( _freTitle !="")
					lblFunName.Text = _freTitle;
			}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message ,lblStatus);
			}
		}
		#endregion
		#region ddlStatus_SelectedIndexChanged
		private void ddlStatus_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				QueryData();
			}
			catch(Exception err)
			{
				Resource.Display.SetErrMessage(err.Message ,lblStatus);
			}
		}
		#endregion

		#region btnExport°∑∑¢÷∑
		/// <summary>
		/// Turns a physical path under the application into a URL: the application folder is
		/// stripped by comparing upper-cased text, backslashes become slashes and ApplicationPath
		/// is prefixed. E.g. physical root C:\APP\ and path C:\App\Reports\ with ApplicationPath
		/// /app give /app/REPORTS/; the result is upper-case.
		/// </summary>
		private string GetUriPathTranslated(string path)
		{
			string strPath = Request.PhysicalApplicationPath.ToUpper();
			path = path.ToUpper().Replace( strPath, "");
			path = path.Replace("\\","/");
			path = Request.ApplicationPath + "/" + path;
			return path;
		}
		private void btnExport_Click(object sender,System.EventArgs e)
		{
			StreamWriter mysw = null;
			try
			{
				// Reruns the query so the file holds the current selection and filters.
				QueryData();

				//‘⁄ExportSysFileNameÕ¯“≥√Ê…Ë÷√∏√ClassµƒExportFileName
				string FileFormat = Query.GetClassData(SystemClass,SystemItem);
				// With no format configured for this class, a stamp such as "20240105193012" is
				// used.
				if (FileFormat == null)
					FileFormat = "yyyyMMddHHmmss";
				// The name is SystemClass followed by the current server time in FileFormat, plus
				// .csv.
				string fileName = SystemClass +DateTime.Now.ToString(FileFormat) + ".csv";
				// ReportPath is joined with no separator added, so the setting has to end with
				// one.
				mExportFileName = ConfigurationSettings.AppSettings["ReportPath"]+fileName;
				if (!Directory.Exists(ConfigurationSettings.AppSettings["ReportPath"]))
				{
					throw new Exception(Query.GetMessageString("ERR-00047",new string[]{ConfigurationSettings.AppSettings["ReportPath"]}));
				}
				
				// FileMode.Create replaces a file of the same name.
				FileStream fileStream =	new FileStream (mExportFileName ,FileMode.Create);
				// Encoding.Unicode writes UTF-16 text with a byte order mark.
				mysw = new StreamWriter(fileStream,Encoding.Unicode);
				string toPrint;
				// The header names the twelve fields in the order each line below writes them.
				toPrint="";
				foreach (string key in new string[] {"colUserID","colPMType","colPeriodName","colResourceType","colResourceName","colEnterStatus",
					"colActualDate","colExtendDay","colPlanDate","colTolerance","colPMItemGroup","colExtendDescr"})
					toPrint +=_UIFace.GetFaceString(key)+"\t";
				mysw.WriteLine(toPrint);

				//grabs the row values of grid Control and print in a line
				for (int j=0 ; j < dvQuery.Count; j ++)
				{
					toPrint="";
					// Each row writes twelve tab-separated fields, each followed by a tab;
					// PMResource and EnterStatus are aliases from LoadData, and the other names
					// are matched to table columns without regard to case.
					toPrint +=dvQuery[j]["UserID"].ToString()+"\t";
					toPrint +=dvQuery[j]["PMType"].ToString()+"\t";
					toPrint +=dvQuery[j]["PeriodName"].ToString()+"\t";

					toPrint +=dvQuery[j]["ResourceType"].ToString()+"\t";
					toPrint +=dvQuery[j]["PMResource"].ToString()+"\t";
					toPrint +=dvQuery[j]["EnterStatus"].ToString()+"\t";
					toPrint +=dvQuery[j]["ActualDate"].ToString()+"\t";
					toPrint +=dvQuery[j]["ExtendDay"].ToString()+"\t";
					toPrint +=dvQuery[j]["PlanDate"].ToString()+"\t";
					toPrint +=dvQuery[j]["Tolerance"].ToString()+"\t";
					toPrint +=dvQuery[j]["PMGroup"].ToString()+"\t";
					toPrint +=dvQuery[j]["ExtendDescr"].ToString()+"\t";
					mysw.WriteLine(toPrint);
				}
				// The file is completed and closed before the redirect, so the browser is sent to
				// a finished file under ReportPath.
				mysw.Flush();
				mysw.Close();
				fileStream.Close();
				lblStatus.Text = Query.GetMessageString("INF-00018");
				Response.Redirect(GetUriPathTranslated(ConfigurationSettings.AppSettings["ReportPath"]) + "/" + fileName);
			}
			catch (Exception err)
			{
				// A failed export still closes its file.
				if (mysw != null) mysw.Close();
				Resource.Display.SetErrMessage(err.Message ,lblStatus);
			}
		}
		#endregion
	}
}
