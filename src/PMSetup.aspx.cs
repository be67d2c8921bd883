/*
 * Maintains preventive-maintenance setup rows (MES_PM_SETUP) in a paged, sortable grid and
 * rebuilds the plan rows (MES_PM_PLAN) that each setup yields. Page_Load checks the user's right.
 * On first load it fills the filter lists and calls QueryData, which stores its result in the
 * inherited dvQuery view; postbacks rebind the grid to that view. btnAdd_Click puts an unsaved row
 * marked MOD "A" at index 0, and the paging, edit, cancel, sort and delete handlers drop it before
 * they act, so only one can exist. Saving and deleting each pass their setup, history and plan
 * statements together to Query.DoTransaction.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using quaroLix.Utility.web.FRE;
using quaroLix.Resource;

using WipReference;

namespace quaroLix.PM.Admin
{
	public class PMSetup : FREGridDataPage
	{
		#region Web 表單設計工具產生的變數＂“  
		/// <summary>
		/// The two PM types that ShowPMTypes offers; fintSelectedIndex also compares against
		/// cstCALIBRATION.
		/// </summary>
		private const string cstPM = "PM";
		private const string cstCALIBRATION = "CALIBRATION";
		/// <summary>
		/// Cell indexes into each grid row. Template input controls sit at Controls[1] of a cell,
		/// and the command buttons at Controls[0], with Controls[2] for Cancel. The module column
		/// is cell 10 and is addressed by that number directly.
		/// </summary>
		private const int cstPM_SETUP_SID = 0;
		private const int cstDel = 1;
		private const int cstEdit = 2;
		private const int cstPMType = 3;
		private const int cstPeriodName = 4;
		private const int cstResourceType = 5;
		private const int cstResourceName = 6;
		private const int cstTolerance = 7;
		private const int cstPeriodRule = 8;
		private const int cstPMGroup = 9;
		private const int cstALMType = 11;
		private const int cstOldPMType = 12;
		private const int cstOldResourceType = 13;
		private const int cstResourceID = 14;
		private const int cstOldResourceName = 15;
		private const int cstPM_Period_SID = 16;
		private const int cstOldPeriodName = 17;
		private const int cstPM_ITEMGROUP_SID = 18;
		private const int cstOldPMGroup = 19;
		private const int cstOldPeriodRule = 20;
		private const int cstALM_TYPE_SID = 21;
		private const int cstOldALMGroup = 22;
		private const int cstTAG = 23;
		private const int cstMode = 24;
		protected System.Web.UI.WebControls.DataGrid dgdQuery; 
		protected System.Web.UI.WebControls.Button btnAdd;
		/// <summary>
		/// Delete confirmation text, loaded from message ANS-00002 on every request in Page_Load.
		/// It is protected, which makes it reachable from the page markup.
		/// </summary>
		protected string DelConfirmStr = "";
		protected System.Web.UI.WebControls.Button btnQuery; 
		protected System.Web.UI.WebControls.Label lblFunName; 
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Label lblPMType; 
		protected System.Web.UI.WebControls.Label lblPeriod; 
		protected System.Web.UI.WebControls.Label lblResourceType;
		protected System.Web.UI.WebControls.Label lblResourceName;
		protected System.Web.UI.WebControls.DropDownList ddlPMType;
		protected System.Web.UI.WebControls.DropDownList ddlPeriod;
		protected System.Web.UI.WebControls.DropDownList ddlResourceType;
		protected System.Web.UI.WebControls.DropDownList ddlResourceName;
		protected System.Web.UI.HtmlControls.HtmlTable tblQuery;
		protected System.Web.UI.WebControls.Panel pnlControl;
		/// <summary>
		/// Set when a handler removes the unsaved MOD "A" row during this request;
		/// dgdQuery_EditCommand reads it to lower the clicked item index by one. A new page object
		/// serves each request, so it starts false every time.
		/// </summary>
		private bool DelFlag = false;
		#endregion
		
		#region 網頁啟動事件處理函式
		/// <summary>
		/// 網頁啟動事件處理函式。
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 此為 ASP.NET Web 表單設計工具所需的呼叫。
			//
			InitializeComponent();
			// InitializeComponent must run first because it subscribes PMSetup_Init to the Init
			// event, and base.OnInit is what raises that event; swapping the two calls would skip
			// PMSetup_Init.
			base.OnInit(e);
		}
		
		/// <summary>
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
		/// 這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgdQuery.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemCreated);
			this.dgdQuery.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_CancelCommand);
			this.dgdQuery.PreRender += new System.EventHandler(this.dgdQuery_PreRender);
			this.dgdQuery.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_EditCommand);
			this.dgdQuery.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgdQuery_SortCommand);
			this.dgdQuery.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_UpdateCommand);
			this.dgdQuery.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_DeleteCommand);
			this.dgdQuery.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
			this.ddlPMType.SelectedIndexChanged += new System.EventHandler(this.ddlPMType_SelectedIndexChanged);
			this.ddlResourceType.SelectedIndexChanged += new System.EventHandler(this.ddlResourceType_SelectedIndexChanged);
			this.ddlPeriod.SelectedIndexChanged += new System.EventHandler(this.ddlPeriod_SelectedIndexChanged);
			this.ddlResourceName.SelectedIndexChanged += new System.EventHandler(this.ddlResourceName_SelectedIndexChanged);
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.PMSetup_Init);

		}
		#endregion
		
		#region 網頁載入事件處理函式
		/// <summary>
		/// Runs on every request, after PMSetup_Init has set the function name and title.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Users without the PMSetup right are sent to the top-level default page, and the
				// request ends there, so no grid command of theirs runs.
				if(!Query.ChkSysUserRight(User.Identity.Name,"PMSetup"))
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
					Response.End();
					return;
				}
				// Set before the IsPostBack branch so that the confirmation text is present on
				// every rendering, postbacks included.
				DelConfirmStr = Query.GetMessageString("ANS-00002");
				// Pressing Enter (key code 13) in any of the four filter lists clicks btnQuery on
				// the client and cancels the key's default action, so the keyboard runs a query.
				ddlPMType.Attributes["onkeypress"]=" if (window.event.keyCode==13) "+"{btnQuery.click()"+";return false; }";
				ddlResourceType.Attributes["onkeypress"]=" if (window.event.keyCode==13) "+"{btnQuery.click()"+";return false; }";
				ddlPeriod.Attributes["onkeypress"]=" if (window.event.keyCode==13) "+"{btnQuery.click()"+";return false; }";
				ddlResourceName.Attributes["onkeypress"]=" if (window.event.keyCode==13) "+"{btnQuery.click()"+";return false; }";

				// First load: dvQuery is cleared, the filter lists are filled and the unfiltered
				// query is bound. On postback the grid is handed the stored view again, so paging,
				// editing and the DataSetIndex lookups in the handlers resolve against the same
				// rows that were shown.
				if(!IsPostBack)
				{
					dvQuery	= null;
					ShowPMTypes();
					ShowPeriods();
					ShowResourceTypes();
					QueryData();
					// Applies the page's localized control texts, once, on first load.
					_UIFace.SetPageControlText(this);
				}
				else
					dgdQuery.DataSource=dvQuery;
			}
			catch(Exception Err)
			{
				// Errors are shown in lblStatus instead of escaping. Every event handler in this
				// page follows the same pattern, so a failing handler still lets the page render
				// with a message.
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		/// <summary>
		/// _freName must be set before GetFunName uses it to look up the function title for the
		/// current culture; the label is overwritten only when a title comes back.
		/// </summary>
		private void PMSetup_Init(object sender, System.EventArgs e)
		{
			try
			{
				_freName = "PMSetup";
				// Turns off caching of the response, so the browser requests the grid fresh
				// instead of reusing a stored copy.
				Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
				_freTitle = this.GetFunName(_freName, this.CultureName);
				if (_freTitle != "")
					lblFunName.Text = _freTitle;
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region  DropDownList ddlResourceType SelectedIndexChanged Event
		/// <summary>
		/// Changing the resource type refills the resource-name filter for that type and then
		/// re-runs the query. The refilled list starts on its blank first entry, so the name filter
		/// stays off until a name is picked.
		/// </summary>
		private void ddlResourceType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				ShowResources();		
				QueryData();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region Control Event
		#region Insert and Query Data
		/// <summary>
		/// Adds one unsaved row for the user to fill in and opens it in edit mode;
		/// dgdQuery_UpdateCommand later inserts it because its MOD value is "A".
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			try
			{
				DataTable	dt;
				DataRow		ndr;

				// QueryData leaves dvQuery null when its query returns nothing. In that case an
				// empty table is built with the columns the grid and the handlers read, so the new
				// row has somewhere to live.
				if(dvQuery == null)
				{
					dt = new DataTable();
					dt.Columns.Add("PM_SETUP_SID",typeof(string));
					dt.Columns.Add("PMTYPE",typeof(string));
					dt.Columns.Add("PERIODNAME",typeof(string));
					dt.Columns.Add("RESOURCETYPE",typeof(string));
					dt.Columns.Add("RESOURCENAME",typeof(string));
					dt.Columns.Add("TOLERANCE",typeof(decimal));
					dt.Columns.Add("PERIODRULE",typeof(string));
					dt.Columns.Add("GROUPNAME",typeof(string));
					dt.Columns.Add("ALMTYPENAME",typeof(string));
					dt.Columns.Add("RESOURCEID",typeof(string));
					dt.Columns.Add("PM_PERIOD_SID",typeof(string));
					dt.Columns.Add("PM_ITEMGROUP_SID",typeof(string));
					dt.Columns.Add("ALM_TYPE_SID",typeof(string));
					dt.Columns.Add("SEC_RIGHT_SID",typeof(string));
					dt.Columns.Add("TAG",typeof(string));
					dt.Columns.Add("Mod",typeof(string));
				
					dvQuery = new DataView(dt);
				}

				// Only one unsaved row may exist, so when row 0 is already marked "A" the click
				// does nothing. "MOD" and "Mod" name the same column, because DataTable column
				// lookup falls back to a case-insensitive match.
				if( dvQuery.Count > 0 &&
					dvQuery[0]["MOD"].ToString() == "A")
					return;

				// The id and name columns are blank, so the edit-row binding skips preselecting
				// them and falls back to each list's first entry. TOLERANCE 0 shows as 0 in the
				// text box. TAG "1" and MOD "A" mark the row as new.
				ndr = dvQuery.Table.NewRow();
				ndr["PM_SETUP_SID"]			= "";
				ndr["PMTYPE"]				= "";
				ndr["PERIODNAME"]			= "";
				ndr["RESOURCETYPE"]			= "";
				ndr["RESOURCENAME"]			= "";
				ndr["TOLERANCE"]			= 0;
				ndr["PERIODRULE"]			= "";
				ndr["GROUPNAME"]			= "";
				ndr["ALMTYPENAME"]			= "";
				ndr["RESOURCEID"]			= "";
				ndr["PM_PERIOD_SID"]		= "";
				ndr["PM_ITEMGROUP_SID"]		= "";
				ndr["ALM_TYPE_SID"]			= "";
				ndr["SEC_RIGHT_SID"]		= "";
				ndr["TAG"]					= "1";
				ndr["Mod"]					= "A";

				// The new row goes in at index 0, so it is only visible on the first page of the
				// unsorted view.
				if(this.dgdQuery.Items.Count > 0)
					this.dgdQuery.CurrentPageIndex = 0;
				
				// Clearing the sort makes view order follow table order. The row inserted at table
				// index 0 is then also view index 0, which EditItemIndex 0 and the later
				// dvQuery[0] checks rely on.
				dvQuery.Sort = "";
				dvQuery.Table.Rows.InsertAt(ndr,0);
				// Commits the insert in the in-memory table only; nothing reaches the database
				// until the row is saved.
				dvQuery.Table.AcceptChanges();

				// Opens item 0 of the current page in edit mode; dgdQuery_ItemDataBound then loads
				// and preselects that row's lists.
				dgdQuery.EditItemIndex = 0;
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}

		/// <summary>
		/// Runs QueryData with whatever filters are currently selected.
		/// </summary>
		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			try
			{
				QueryData();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region DataGrid dgdQuery ItemDataBound Event
		/// <summary>
		/// Fills each grid row as it binds. Display rows get their label texts from the bound view.
		/// The edit row gets its dropdowns loaded and preselected from the row's stored ids, and
		/// each list that depends on another is filled after the one it depends on.
		/// </summary>
		private void dgdQuery_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			try
			{
				string		strTemp;
				string		strSql;
				DataView	dv;

				if(e.Item.ItemType == ListItemType.Item ||
					e.Item.ItemType == ListItemType.AlternatingItem)
				{
					// e.Item.DataSetIndex is the row's position in the whole view, not on the
					// current page, so the same lookup works on any page. A label is overwritten
					// only when the column has a value.
					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["ResourceType"].ToString();
					if(strTemp.Length != 0)
						((Label)e.Item.Cells[cstResourceType].Controls[1]).Text = strTemp;

					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["ResourceName"].ToString();
					if(strTemp.Length != 0)
						((Label)e.Item.Cells[cstResourceName].Controls[1]).Text = strTemp;

					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["GroupName"].ToString();
					if(strTemp.Length != 0)
						((Label)e.Item.Cells[cstPMGroup].Controls[1]).Text = strTemp;
					
					// Looks up the module name for this row by its SEC_RIGHT_SID, with one query
					// per displayed row; a null result leaves the label unchanged.
					strSql = "SELECT  GROUPRIGHTS FROM MES_SEC_RIGHT WHERE SEC_RIGHT_SID = '"+Query.SqlValue(((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["SEC_RIGHT_SID"].ToString())+"' ";
					dv=Query.DoQuery(strSql);
					if(dv!=null)
						((Label)e.Item.Cells[10].Controls[1]).Text=dv[0]["GROUPRIGHTS"].ToString();

					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["ALMTYPENAME"].ToString();
					if(strTemp.Length != 0)
						((Label)e.Item.Cells[cstALMType].Controls[1]).Text = strTemp;

					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["Tolerance"].ToString();
					if(strTemp.Length != 0)
						((Label)e.Item.Cells[cstTolerance].Controls[1]).Text = strTemp;
				}
				else if(e.Item.ItemType == ListItemType.EditItem)
				{
					// Edit row: the tolerance text box takes the stored value, and a new row shows
					// 0.
					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["Tolerance"].ToString();
					if(strTemp.Length != 0)
						((TextBox)e.Item.Cells[cstTolerance].Controls[1]).Text = strTemp;
				
					// Period list: enabled periods sorted by name, with PERIODNAME as the text and
					// PM_PERIOD_SID as the value, so the row's stored PM_PERIOD_SID can be found
					// by value below.
					strSql = "SELECT PM_PERIOD_SID,PERIODNAME FROM MES_PM_PERIOD WHERE STATUS='Enable' OR STATUS='ENABLE'";
					dv=Query.DoQuery(strSql);

					if(dv != null)
					{
						dv.Sort = "PERIODNAME";
						((DropDownList)e.Item.Cells[cstPeriodName].Controls[1]).DataSource = dv;
						((DropDownList)e.Item.Cells[cstPeriodName].Controls[1]).DataTextField = "PERIODNAME";
						((DropDownList)e.Item.Cells[cstPeriodName].Controls[1]).DataValueField = "PM_PERIOD_SID";
					
						((DropDownList)e.Item.Cells[cstPeriodName].Controls[1]).DataBind();
					}

					// SelectedIndex is set to -1 before an item is marked, because a DropDownList
					// with two selected items fails when it renders. When FindByValue returns null
					// (the stored id is not in the list), nothing is selected and the list shows
					// its first entry.
					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["PM_PERIOD_SID"].ToString();
					ListItem li;
					if(strTemp.Length != 0)
					{
						li = ((DropDownList)e.Item.Cells[cstPeriodName].Controls[1]).Items.FindByValue(strTemp); 
						((DropDownList)e.Item.Cells[cstPeriodName].Controls[1]).SelectedIndex=-1;
						if(li!=null)
							li.Selected=true; 

					}
					// The resource type is preselected before the resource-name list is built,
					// because that list is loaded for whichever type ends up selected; a new row
					// has no stored type, so the first entry's value is used.
					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["RESOURCETYPE"].ToString();
					if(strTemp.Length != 0)
					{
						li = ((DropDownList)e.Item.Cells[cstResourceType].Controls[1]).Items.FindByValue(strTemp);
						((DropDownList)e.Item.Cells[cstResourceType].Controls[1]).SelectedIndex=-1;
						if(li!=null)
							li.Selected=true; 
					}

					// Builds this row's resource-name list for the selected type; a type with no
					// value leaves the list empty.
					ShowResourcesFromResourceType(((DropDownList)e.Item.Cells[cstResourceType].Controls[1]).SelectedItem.Value , (DropDownList)e.Item.Cells[cstResourceName].Controls[1]);

					// The resource is matched by RESOURCEID, the id stored for the chosen
					// equipment, tool, carrier, group or type.
					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["RESOURCEID"].ToString();
					if(strTemp.Length != 0)
					{
						li = ((DropDownList)e.Item.Cells[cstResourceName].Controls[1]).Items.FindByValue(strTemp);
						((DropDownList)e.Item.Cells[cstResourceName].Controls[1]).SelectedIndex=-1;
						if(li!=null)
							li.Selected=true; 
					}

					// Item-group list: group names from active item-group versions, valued by
					// PM_ITEMGROUP_SID.
					strSql = "SELECT PM_ITEMGROUP_SID, ITEMGROUPNAME AS GROUPNAME FROM MES_PM_ITEMGROUP_VER "
							+" WHERE REVSTATE = 'ACTIVE' ";
					dv=Query.DoQuery(strSql);

					if(dv != null)
					{
						dv.Sort = "GROUPNAME";
						((DropDownList)e.Item.Cells[cstPMGroup].Controls[1]).DataSource = dv;
						((DropDownList)e.Item.Cells[cstPMGroup].Controls[1]).DataTextField = "GROUPNAME";
						((DropDownList)e.Item.Cells[cstPMGroup].Controls[1]).DataValueField = "PM_ITEMGROUP_SID";
					
						((DropDownList)e.Item.Cells[cstPMGroup].Controls[1]).DataBind();
					}

					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["PM_ITEMGROUP_SID"].ToString();
					if(strTemp.Length != 0)
					{
						li = ((DropDownList)e.Item.Cells[cstPMGroup].Controls[1]).Items.FindByValue(strTemp); 
						((DropDownList)e.Item.Cells[cstPMGroup].Controls[1]).SelectedIndex=-1;
						if(li!=null)
							li.Selected=true; 

					}

					// Module list: the distinct ALMModule-class rights granted to groups that the
					// current user's profile belongs to. The text is GROUPRIGHTS and the value is
					// SEC_RIGHT_SID.
					strSql = "SELECT DISTINCT A.GROUPRIGHTS,A.SEC_RIGHT_SID FROM MES_SEC_RIGHT A,MES_SEC_USER_PRFL B,MES_SEC_GRP_USER C,MES_SEC_GRP GRP,MES_SEC_GRP_RIGHT D "
							+ "WHERE B.SEC_USER_PRFL_SID=N'"+Query.SqlValue(User.Identity.Name)+"' AND B.SEC_USER_PRFL_SID=C.SEC_USER_PRFL_SID "
							+ "AND C.SEC_GRP_SID=D.SEC_GRP_SID AND D.SEC_RIGHT_SID=A.SEC_RIGHT_SID  AND A.CLASS='ALMModule' ORDER BY 1";
					dv=Query.DoQuery(strSql);
					if(dv!=null)
					{
						dv.Sort = "GROUPRIGHTS";
						((DropDownList)e.Item.Cells[10].Controls[1]).DataSource = dv;
						((DropDownList)e.Item.Cells[10].Controls[1]).DataTextField = "GROUPRIGHTS";
						((DropDownList)e.Item.Cells[10].Controls[1]).DataValueField = "SEC_RIGHT_SID";
						((DropDownList)e.Item.Cells[10].Controls[1]).DataBind();
					}
					
					// li is reset so that the branch below depends only on this row. With a stored
					// module, the matching entry is selected. With none (a new row), strTemp takes
					// the value of the list's first entry, so the alarm-type list built next
					// matches the module being shown.
					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["SEC_RIGHT_SID"].ToString();
					li=null;
					if(strTemp.Length != 0)
					{
						li = ((DropDownList)e.Item.Cells[10].Controls[1]).Items.FindByValue(strTemp); 
						((DropDownList)e.Item.Cells[10].Controls[1]).SelectedIndex=-1;
						if(li!=null)
							li.Selected=true; 

					}
					else if(((DropDownList)e.Item.Cells[10].Controls[1]).Items.Count > 0)
						strTemp = ((DropDownList)e.Item.Cells[10].Controls[1]).SelectedItem.Value;
						
                    // Alarm-type list: enabled types that belong to the module in strTemp.
                    // Building it after the module list keeps the two lists consistent, and
                    // ddlModule_SelectedIndexChanged rebuilds it when the user picks another
                    // module.
                    strSql = " SELECT ALM_TYPE_SID,TYPE  FROM MES_ALM_TYPE "
                        +"   WHERE UPPER(STATUS)='ENABLE'    "
                        + "   AND SEC_RIGHT_SID = '" + Query.SqlValue(strTemp) + "' ";

					dv=Query.DoQuery(strSql);

					if(dv != null)
					{
						dv.Sort = "TYPE";
						((DropDownList)e.Item.Cells[cstALMType].Controls[1]).DataSource = dv;
						((DropDownList)e.Item.Cells[cstALMType].Controls[1]).DataTextField = "TYPE";
						((DropDownList)e.Item.Cells[cstALMType].Controls[1]).DataValueField = "ALM_TYPE_SID";
					
						((DropDownList)e.Item.Cells[cstALMType].Controls[1]).DataBind();
					}

					// Preselects the row's stored alarm type when it is among that module's types.
					strTemp = ((DataView)((DataGrid)sender).DataSource)[e.Item.DataSetIndex]["ALM_TYPE_SID"].ToString();
					if(strTemp.Length != 0)
					{
						li = ((DropDownList)e.Item.Cells[cstALMType].Controls[1]).Items.FindByValue(strTemp); 
						((DropDownList)e.Item.Cells[cstALMType].Controls[1]).SelectedIndex=-1;
						if(li!=null)
							li.Selected=true; 

					}
				}
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region DataGrid dgdQuery PageIndexChanged Event
		/// <summary>
		/// Changing page abandons any open edit. An unsaved row at index 0 is dropped first, since
		/// it exists only in memory, and the view is rebound without it.
		/// </summary>
		private void dgdQuery_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
		 
			try
			{
				if(dgdQuery.EditItemIndex != -1 &&
					dvQuery[0]["MOD"].ToString() == "A")
				{
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();
					DelFlag = true;

				}
				 
				dgdQuery.EditItemIndex = -1;
				// Clamps the requested page to the last page that has rows, (Count - 1) / PageSize
				// in integer division. For example, 25 rows at PageSize 10 give a last page of 2,
				// so a request for page 3 lands on 2. An empty view gives -1 / 10, which C#
				// truncates to 0.
				if(e.NewPageIndex > (dvQuery.Count-1) / dgdQuery.PageSize )
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1) / dgdQuery.PageSize;
				else
					dgdQuery.CurrentPageIndex = e.NewPageIndex;
				// No DataSource is set here; the grid still holds dvQuery from Page_Load's
				// postback branch.
				dgdQuery.DataBind();			
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region DataGrid dgdQuery Edit CancelCommand Event
		/// <summary>
		/// Opens the clicked row for editing. A pending unsaved row is removed first, which moves
		/// every later row up one place, so the clicked index is lowered by one: clicking item 4
		/// while the new row sits at 0 edits what is then item 3.
		/// </summary>
		private void dgdQuery_EditCommand(object source, DataGridCommandEventArgs e)
		{ 
			try
			{
				if(dvQuery[0]["MOD"].ToString() == "A")
				{
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();
					DelFlag = true;
				}

				if(DelFlag)
					dgdQuery.EditItemIndex = e.Item.ItemIndex-1;
				else
					dgdQuery.EditItemIndex = e.Item.ItemIndex;
						 
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		/// <summary>
		/// Closes the edit row without saving; an unsaved new row is thrown away rather than left
		/// blank in the grid.
		/// </summary>
		private void dgdQuery_CancelCommand(object source, DataGridCommandEventArgs e)
		{ 
			try
			{
				// ItemIndex is -1 for header and footer items, which have no data row.
				if(e.Item.ItemIndex == -1)
					return;
				// The cancelled row is checked by its DataSetIndex, but removal is always at table
				// index 0, because that is where btnAdd_Click puts the new row.
				if(dvQuery[e.Item.DataSetIndex]["MOD"].ToString() == "A")
				{
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();
					DelFlag = true;
				}

				dgdQuery.EditItemIndex = -1;
				dgdQuery.DataBind();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region DataGrid dgdQuery Delete Event
		/// <summary>
		/// Deletes the clicked row. An unsaved row is only dropped from memory. A stored setup is
		/// removed from the database together with its plans, with history rows written in the same
		/// call, and only then is the grid updated.
		/// </summary>
		private void dgdQuery_DeleteCommand(object source, DataGridCommandEventArgs e)
		{
			xRec		r1,r3;
			string[]	strSql = new string[4];
 			try
			{
				if(e.Item.ItemIndex == -1)
					return;
           
				// Both row 0 and the clicked row must be "A". Since the unsaved row only ever sits
				// at index 0, this means the click was on that row itself.
				if( dvQuery[0]["MOD"].ToString().ToUpper() == "A" &&
					dvQuery[e.Item.DataSetIndex]["MOD"].ToString().ToUpper() == "A")
				{
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();

					dgdQuery.EditItemIndex = -1;
					dgdQuery.DataBind();
					
					return;
				}
				
				if(dvQuery[e.Item.DataSetIndex]["MOD"].ToString().ToUpper() != "A")
				{
					// Four statements passed together: strSql[0] deletes the setup, [1] and [2]
					// write history, and [3] deletes the setup's plans.
					strSql[0] = "DELETE FROM MES_PM_SETUP "
							  + "WHERE PM_SETUP_SID='" + Query.SqlValue(dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString())+"'";

					// Re-reads the stored row so that the first history row holds the database's
					// current values rather than the grid's cached ones. A null result means the
					// setup is already gone, and the delete stops with INF-00001.
					string strSel = "SELECT * FROM MES_PM_SETUP "
								  + "WHERE PM_SETUP_SID='" + Query.SqlValue(dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString())+"'";
					DataView dvSel = Query.DoQuery(strSel);

					if(dvSel == null)
						throw new Exception(Query.GetMessageString("INF-00001",dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString()));
					 
					// A single timestamp used as RECTIME on both history rows, so the pair carries
					// the same record time.
					string strRecTime=Query.GetStoreProc(STORE_PROC.UTCNOW);
					r1 = new xRec();
					r1["PM_SETUP_SID"]		=	dvSel[0]["PM_SETUP_SID"].ToString();
					r1["PMTYPE"]			=	dvSel[0]["PMTYPE"];
					r1["RESOURCETYPE"]		=	dvSel[0]["RESOURCETYPE"];
					r1["RESOURCEID"]		=	dvSel[0]["RESOURCEID"];
					r1["PM_PERIOD_SID"]		=	dvSel[0]["PM_PERIOD_SID"];
					r1["PM_ITEMGROUP_SID"]	=	dvSel[0]["PM_ITEMGROUP_SID"];
					r1["TOLERANCE"]			=	dvSel[0]["TOLERANCE"];
					r1["PERIODRULE"]		=	dvSel[0]["PERIODRULE"];
					r1["ALM_TYPE_SID"]		=	dvSel[0]["ALM_Type_SID"];
					r1["SEC_RIGHT_SID"]		=	dvSel[0]["SEC_RIGHT_SID"];
					r1["TAG"]				=	dvSel[0]["TAG"];
					r1["USERID"]			=	dvSel[0]["USERID"];
					r1["UPDATETIME"]		=	dvSel[0]["UpdateTime"];
					r1["RECTIME"]			=	strRecTime;
					strSql[1] = r1.GetInsertSql("MES_PM_SETUP_HIST");
					
					// The second history row copies the grid's values but sets TAG to 0, USERID to
					// the current user and a fresh UPDATETIME, which sets it apart from the
					// snapshot above.
					r3 = new xRec();
					r3["PM_SETUP_SID"]		=	dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString();
					r3["PMTYPE"]			=	dvQuery[e.Item.DataSetIndex]["PMTYPE"];
					r3["RESOURCETYPE"]		=	dvQuery[e.Item.DataSetIndex]["RESOURCETYPE"];
					r3["RESOURCEID"]		=	dvQuery[e.Item.DataSetIndex]["RESOURCEID"];
					r3["PM_PERIOD_SID"]		=	dvQuery[e.Item.DataSetIndex]["PM_PERIOD_SID"];
					r3["PM_ITEMGROUP_SID"]	=	dvQuery[e.Item.DataSetIndex]["PM_ITEMGROUP_SID"];
					r3["TOLERANCE"]			=	dvQuery[e.Item.DataSetIndex]["TOLERANCE"];
					r3["PERIODRULE"]		=	dvQuery[e.Item.DataSetIndex]["PERIODRULE"];
					r3["ALM_TYPE_SID"]		=	dvQuery[e.Item.DataSetIndex]["ALM_Type_SID"];
					r3["SEC_RIGHT_SID"]		=	dvQuery[e.Item.DataSetIndex]["SEC_RIGHT_SID"];
					r3["TAG"]				=	0;
					r3["USERID"]			=	User.Identity.Name;
					r3["UPDATETIME"]		=	Query.GetStoreProc(STORE_PROC.UTCNOW);
					r3["RECTIME"]			=	strRecTime;
					strSql[2] = r3.GetInsertSql("MES_PM_SETUP_HIST");

                    strSql[3] = "DELETE FROM MES_PM_PLAN "
                             + "WHERE PM_SETUP_SID = '" + Query.SqlValue(dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString()) + "'";
                    
                    // DoTransaction receives the row's TAG, the table name and the key along with
                    // the four statements. A failure surfaces as an exception that jumps to the
                    // catch, so the in-memory row below is removed only after this returns.
                    Query.DoTransaction(dvQuery[e.Item.DataSetIndex]["TAG"].ToString(),
						"MES_PM_SETUP",
						"PM_SETUP_SID",
						dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString(),
						strSql);

					 
				}

				lblStatus.Text= Query.GetMessageString("INF-00005","");
				// Delete hides the row from the view, because the view shows only current rows;
				// dvQuery[0] below therefore already refers to the first remaining row.
				dvQuery[e.Item.DataSetIndex].Delete();

				// An unsaved row that is still present is discarded as well, so the grid leaves
				// edit mode with no blank row left behind.
				if(dvQuery.Count > 0 && dvQuery[0]["MOD"].ToString()== "A")
					dvQuery.Table.Rows.RemoveAt(0);

				// AcceptChanges removes the deleted row from the table.
				dvQuery.Table.AcceptChanges();

				// Pulls the page back if the deletion emptied the last page. For example, 11 rows
				// at PageSize 10 leave page 1 with one row; deleting it leaves 10, and (10 - 1) /
				// 10 = 0 moves the grid to page 0.
				if(dgdQuery.CurrentPageIndex > (dvQuery.Count-1) / dgdQuery.PageSize )
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1) / dgdQuery.PageSize;

				dgdQuery.EditItemIndex = -1;
				dgdQuery.DataBind();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region InsertPMPlan
		/// <summary>
		/// Appends one MES_PM_PLAN insert per resource covered by the setup to sqllist, without
		/// running anything; the caller sends the whole list. An ID type covers one resource, while
		/// a GROUP or TYPE covers every member found through the group-member tables or the type
		/// column.
		/// </summary>
		private	void InsertPMPlan(DropDownList ddlResourceType,DropDownList ddlResourceName,DropDownList ddlPeriodName,xRec PM_SETUP,ArrayList sqllist)
		{
			xRec		r2;
            string strSql = "";
            string strResType = ddlResourceType.SelectedItem.Value.ToUpper();
            // Turns the selected resource into rows of RESOURCESID and RESOURCENAME for the
            // individual equipment, tools or carriers it covers. The case values are the ones
            // ShowResourceTypes puts in the type list.
            switch (strResType)
            {
                case "EQPID":
                    strSql = "SELECT EQP_EQP_SID AS RESOURCESID,EQUIPMENT AS RESOURCENAME FROM MES_EQP_EQP "
                         + "WHERE EQP_EQP_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
                case "EQPGROUP":
                    strSql = "SELECT EQP.EQP_EQP_SID AS RESOURCESID,EQP.EQUIPMENT AS RESOURCENAME FROM MES_EQP_GROUP_EQP GP,MES_EQP_EQP EQP "
                        + "WHERE GP.EQP_EQP_SID=EQP.EQP_EQP_SID AND EQP_GROUP_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
                case "EQPTYPE":
                    strSql = "SELECT EQP_EQP_SID AS RESOURCESID,EQUIPMENT AS RESOURCENAME FROM MES_EQP_EQP "
                        + "WHERE EQP_TYPE_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
                case "TOOLID":
                    strSql = "SELECT TOOL_MAST_SID AS RESOURCESID,TOOLNAME AS RESOURCENAME FROM MES_TOOL_MAST "
                        + "WHERE TOOL_MAST_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
                case "TOOLGROUP":
                    strSql = "SELECT TOOL.TOOL_MAST_SID AS RESOURCESID,TOOL.TOOLNAME AS RESOURCENAME "
                         + "FROM MES_TOOL_GROUP_TOOL GP,MES_TOOL_MAST TOOL "
                         + "WHERE TOOL.TOOL_MAST_SID = GP.TOOL_MAST_SID "
                         + "AND TOOL_GROUP_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
                case "TOOLTYPE":
                    strSql = "SELECT TOOL_MAST_SID AS RESOURCESID,TOOLNAME AS RESOURCENAME FROM MES_TOOL_MAST "
                        + "WHERE TOOL_TYPE_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
                case "CARID":
                    strSql = "SELECT CMS_CAR_SID AS RESOURCESID,CARRIERNO AS RESOURCENAME FROM MES_CMS_CAR "
                        + "WHERE CMS_CAR_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
                case "CARGROUP":
                    strSql = "SELECT CAR.CMS_CAR_SID AS RESOURCESID,CAR.CARRIERNO AS RESOURCENAME "
                        + "FROM MES_CMS_GROUP_CAR GP,MES_CMS_CAR CAR "
                        + "WHERE CAR.CMS_CAR_SID = GP.CMS_CAR_SID "
                        + "AND CMS_GROUP_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
                case "CARTYPE":
                    strSql = "SELECT CMS_CAR_SID AS RESOURCESID,CARRIERNO AS RESOURCENAME FROM MES_CMS_CAR "
                        + "WHERE CMS_TYPE_SID = '" + Query.SqlValue(ddlResourceName.SelectedItem.Value) + "'";
                    break;
            }
            DataView dv = Query.DoQuery(strSql);
			
			// With no resources, no plans can be made. Throwing here aborts the save before the
			// caller runs its statements, so no setup is written either.
			if(dv == null)
				throw new Exception(Query.GetMessageString("ERR-00015"));
					
			for(int i=0; i<dv.Table.Rows.Count; i++)
			{
				DataView dvPeriod;
				// Reads the selected period on each pass; its PERIODCODE decides how GetPlanDate
				// steps forward from the base date.
				dvPeriod = Query.DoQuery("SELECT * FROM MES_PM_PERIOD "
					+ "WHERE PM_PERIOD_SID=N'"+Query.SqlValue(ddlPeriodName.SelectedItem.Value)+"'");
				
				// Each resource needs a base date in MES_PM_BASE. A missing row, a blank date or
				// one that CorrectDate cannot parse stops the whole save with WRN-00031 naming
				// that resource.
				DataView dvBase = Query.DoQuery("SELECT * FROM MES_PM_BASE "
					+ "WHERE RESOURCEID = N'" + Query.SqlValue(dv[i]["RESOURCESID"].ToString()) + "'");
				if(dvBase == null || dvBase[0]["BASEDATE"].ToString() == "")
					throw new Exception(Query.GetMessageString("WRN-00031",dv[i]["RESOURCENAME"].ToString()));

				if( CorrectDate(dvBase[0]["BASEDATE"].ToString()) == "-1" || dvBase[0]["BASEDATE"].ToString() == "")
					throw new Exception(Query.GetMessageString("WRN-00031",dv[i]["RESOURCENAME"].ToString()));

				// The plan date is the first date reached by stepping from the base date by the
				// period that is no longer before now.
				string strPlanDate = GetPlanDate(dvPeriod[0]["PERIODCODE"].ToString(),dvBase[0]["BASEDATE"].ToString());

				r2	= new xRec();
				r2["PM_PLAN_SID"]			=	Query.GetStoreProc(STORE_PROC.SEQGEN);
				r2["PM_SETUP_SID"]			=	PM_SETUP["PM_SETUP_SID"];
				r2["PM_PERIOD_SID"]			=	PM_SETUP["PM_PERIOD_SID"];
				r2["PM_ITEMGROUP_SID"]		=	PM_SETUP["PM_ITEMGROUP_SID"];
				// Plan rows store only the resource category (EQP, TOOL or CAR), derived from the
				// setup's ID, GROUP or TYPE value.
				switch( PM_SETUP["ResourceType"].ToString().ToUpper() )
				{
					case "EQPID":
					case "EQPGROUP":
					case "EQPTYPE":
						r2["ResourceType"]		=	"EQP";
						break;
					case "TOOLID":
					case "TOOLGROUP":
					case "TOOLTYPE":
						r2["ResourceType"]		=	"TOOL";
						break;
					case "CARID":
					case "CARGROUP":
					case "CARTYPE":
						r2["ResourceType"]		=	"CAR";
						break;
				}
				r2["PMTYPE"]				=	PM_SETUP["PMType"];
				r2["RESOURCESID"]			=	dv[i]["RESOURCESID"];
				r2["RESOURCENAME"]			=	dv[i]["RESOURCENAME"];
				// The plan window spans the tolerance in days on either side of the plan date: a
				// plan day D with tolerance 3 gives STARTDATE D-3 and DUEDATE D+3, all at
				// midnight. An empty plan date from a failed GetPlanDate makes Convert.ToDateTime
				// throw, which ends the save in the caller's catch.
				r2["STARTDATE"]				=	Convert.ToDateTime(strPlanDate).AddDays(-(Convert.ToInt32(PM_SETUP["Tolerance"].ToString()))).ToString("yyyy/MM/dd 00:00:00");
				r2["PLANDATE"]				=	Convert.ToDateTime(strPlanDate).ToString("yyyy/MM/dd 00:00:00");
				r2["TOLERANCE"]				=	PM_SETUP["Tolerance"].ToString();
				r2["DUEDATE"]				=	Convert.ToDateTime(strPlanDate).AddDays(Convert.ToInt32(PM_SETUP["Tolerance"].ToString())).ToString("yyyy/MM/dd 00:00:00");
				r2["SENDMAIL"]				=	"N";
				r2["ALM_TYPE_SID"]			=	PM_SETUP["ALM_TYPE_SID"];
				r2["SEC_RIGHT_SID"]			=	PM_SETUP["SEC_RIGHT_SID"];
				r2["TAG"]					=	"1";
				r2["USERID"]				=	User.Identity.Name;
				r2["UPDATETIME"]			=	Query.GetStoreProc(STORE_PROC.UTCNOW);
				sqllist.Add(r2.GetInsertSql("MES_PM_PLAN"));
			}
		}
		#endregion
		#region DataGrid dgdQuery Update Event
		/// <summary>
		/// Saves the edit row. ValidateInput runs first and throws on the first missing or bad
		/// field, so nothing reaches the database until every field passes.
		/// </summary>
		private void dgdQuery_UpdateCommand(object source, DataGridCommandEventArgs e)
		{
			xRec					r2,r3;
			string					strResult ="";
			ArrayList				sqllist=new ArrayList();

			try
			{
				ValidateInput(source,e);
				// Record time for the history row written in the update branch.
				string strRecTime=Query.GetStoreProc(STORE_PROC.UTCNOW);	//Query DateTime

				// The edit row's controls, located through the cell constants, with the input
				// control at Controls[1].
				DropDownList ddlPMType		 =	(DropDownList)e.Item.Cells[cstPMType].Controls[1];
				DropDownList ddlPeriodName	 =	(DropDownList)e.Item.Cells[cstPeriodName].Controls[1];
				DropDownList ddlResourceType =	(DropDownList)e.Item.Cells[cstResourceType].Controls[1];
				DropDownList ddlResourceName =	(DropDownList)e.Item.Cells[cstResourceName].Controls[1];
				TextBox		 txtTolerance	 =	(TextBox)e.Item.Cells[cstTolerance].Controls[1];
				DropDownList ddlPeriodRule   =	(DropDownList)e.Item.Cells[cstPeriodRule].Controls[1];
				DropDownList ddlPMGroupName	 =	(DropDownList)e.Item.Cells[cstPMGroup].Controls[1];
				DropDownList ddlALMType		 =	(DropDownList)e.Item.Cells[cstALMType].Controls[1];
				DropDownList ddlModule		 =	(DropDownList)e.Item.Cells[10].Controls[1];

				// A row marked "A" is the unsaved row from btnAdd_Click and is inserted; any other
				// row is updated.
				if(dvQuery == null ||
					dvQuery[e.Item.DataSetIndex]["MOD"].ToString() == "A")
				{
                    r2 = new xRec();
                        // A new key from SEQGEN; InsertPMPlan copies it onto every plan row it
                        // builds.
                        r2["PM_SETUP_SID"] = Query.GetStoreProc(STORE_PROC.SEQGEN);
                        r2["PMTYPE"] = ddlPMType.SelectedItem.Value;
                        r2["RESOURCETYPE"] = ddlResourceType.SelectedItem.Value;
                        r2["RESOURCEID"] = ddlResourceName.SelectedItem.Value;
                        r2["PM_PERIOD_SID"] = ddlPeriodName.SelectedItem.Value;
                        r2["PM_ITEMGROUP_SID"] = ddlPMGroupName.SelectedItem.Value;
                        r2["TOLERANCE"] = txtTolerance.Text;
                        r2["PERIODRULE"] = ddlPeriodRule.SelectedItem.Value;
                        r2["ALM_TYPE_SID"] = ddlALMType.SelectedItem.Value;
                        r2["SEC_RIGHT_SID"] = ddlModule.SelectedItem.Value;
                        r2["TAG"] = "1";
                    
						r2["USERID"] = User.Identity.Name;
						r2["UPDATETIME"] = Query.GetStoreProc(STORE_PROC.UTCNOW);
					// The setup insert goes first in sqllist, ahead of the plan inserts that carry
					// its key; DoTransaction receives the statements in list order.
					sqllist.Add(r2.GetInsertSql("MES_PM_SETUP"));
					
					InsertPMPlan(ddlResourceType,ddlResourceName,ddlPeriodName,r2,sqllist);

					string[] sqlstr = new string[sqllist.Count];
					for(int i=0; i<sqllist.Count; i++)
						sqlstr[i] = sqllist[i].ToString();

					Query.DoTransaction(sqlstr);
					
					strResult = Query.GetMessageString("INF-00003","");
				}
				else
				{
					// Existing row: TAG becomes Query.IncreaseTag of the TAG value the grid holds.
					r2 = new xRec();
						r2["PMTYPE"] = ddlPMType.SelectedItem.Value;
						r2["RESOURCETYPE"] = ddlResourceType.SelectedItem.Value;
						r2["RESOURCEID"] = ddlResourceName.SelectedItem.Value;
						r2["PM_PERIOD_SID"] = ddlPeriodName.SelectedItem.Value;
						r2["PM_ITEMGROUP_SID"] = ddlPMGroupName.SelectedItem.Value;
						r2["TOLERANCE"] = txtTolerance.Text;
						r2["PERIODRULE"] = ddlPeriodRule.SelectedItem.Value;
						r2["ALM_TYPE_SID"] = ddlALMType.SelectedItem.Value;
						r2["SEC_RIGHT_SID"] = ddlModule.SelectedItem.Value;
						r2["TAG"] = Query.IncreaseTag(dvQuery[e.Item.DataSetIndex]["TAG"].ToString());
						
						r2["USERID"] = User.Identity.Name;
						r2["UPDATETIME"] = Query.GetStoreProc(STORE_PROC.UTCNOW);
					// The update statement is generated here, before the key is put on r2 below.
					// The key is therefore used only in the WHERE clause and is not among the
					// values written.
					sqllist.Add(r2.GetUpdateSql("MES_PM_SETUP","PM_SETUP_SID='" + Query.SqlValue(dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString()) + "'"));
					// The rebuilt plans below belong to this setup.
					r2["PM_SETUP_SID"] = dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString();

					// The stored row is read before DoTransaction runs, so the history row below
					// records the values as they were before this update.
					DataView dv = Query.DoQuery("SELECT * FROM MES_PM_SETUP "
						+"WHERE PM_SETUP_SID = '" + Query.SqlValue(dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString())+"'");
					// A setup that another user deleted meanwhile is gone.
					if (dv == null)
						throw new Exception(Query.GetMessageString("WRN-00001"));
					
					r3 = new xRec();
					r3["PM_SETUP_SID"]			=	dv[0]["PM_SETUP_SID"].ToString();
					r3["PMTYPE"]			    =   dv[0]["PMType"];
					r3["RESOURCETYPE"]			=	dv[0]["ResourceType"];
					r3["RESOURCEID"]			=	dv[0]["ResourceID"];
					r3["PM_PERIOD_SID"]			=	dv[0]["PM_PERIOD_SID"];
					r3["PM_ITEMGROUP_SID"]		=	dv[0]["PM_ITEMGROUP_SID"];
					r3["TOLERANCE"]				=	dv[0]["Tolerance"];
					r3["PERIODRULE"]			=	dv[0]["PeriodRule"];
					r3["ALM_TYPE_SID"]			=	dv[0]["ALM_TYPE_SID"];
					r3["SEC_RIGHT_SID"]			=	dv[0]["SEC_RIGHT_SID"];
					r3["TAG"]					=	dv[0]["TAG"];
					r3["USERID"]				=	dv[0]["UserID"];
					r3["UPDATETIME"]			=	dv[0]["UpdateTime"];
					r3["RECTIME"]				=	strRecTime;
					sqllist.Add(r3.GetInsertSql("MES_PM_SETUP_HIST"));

					// Order matters here: the old plans are deleted before InsertPMPlan appends
					// the new ones, so the rebuilt plans are the only ones left for this setup.
					sqllist.Add("DELETE FROM MES_PM_PLAN "
						+ "WHERE PM_SETUP_SID='" + Query.SqlValue(dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString())+"'");
					
					InsertPMPlan(ddlResourceType,ddlResourceName,ddlPeriodName,r2,sqllist);

					string[] sqlstr = new string[sqllist.Count];
					for(int i=0; i<sqllist.Count; i++)
						sqlstr[i] = sqllist[i].ToString();

					Query.DoTransaction(sqlstr);

					strResult = Query.GetMessageString("INF-00002","");
				}

				// Updates the grid row in memory from the saved values and the dropdown texts, so
				// the grid shows the change without a new query. Setting MOD to "U" turns a saved
				// new row into an ordinary one.
				dvQuery[e.Item.DataSetIndex].BeginEdit();
				// A new row takes the generated key; an edited row keeps its own.
				dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"]		= r2["PM_SETUP_SID"] != null ? r2["PM_SETUP_SID"].ToString() : dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"];
				dvQuery[e.Item.DataSetIndex]["PMTYPE"]				= r2["PMType"].ToString();
				dvQuery[e.Item.DataSetIndex]["RESOURCETYPE"]		= r2["ResourceType"].ToString();
				dvQuery[e.Item.DataSetIndex]["TOLERANCE"]			= r2["Tolerance"].ToString();
				dvQuery[e.Item.DataSetIndex]["PERIODRULE"]			= r2["PeriodRule"].ToString();
				dvQuery[e.Item.DataSetIndex]["RESOURCEID"]			= r2["ResourceID"].ToString();
				dvQuery[e.Item.DataSetIndex]["PM_PERIOD_SID"]		= r2["PM_Period_SID"].ToString();
				dvQuery[e.Item.DataSetIndex]["PM_ITEMGROUP_SID"]	= r2["PM_ITEMGroup_SID"].ToString();
				dvQuery[e.Item.DataSetIndex]["ALM_TYPE_SID"]		= r2["ALM_TYPE_SID"].ToString();
				dvQuery[e.Item.DataSetIndex]["TAG"]					= r2["TAG"].ToString();
				dvQuery[e.Item.DataSetIndex]["MOD"]					= "U";
				// Display names come from the texts of the selected items, so the grid shows what
				// the user picked.
				dvQuery[e.Item.DataSetIndex]["RESOURCENAME"]		= ddlResourceName.SelectedItem.Text;
				dvQuery[e.Item.DataSetIndex]["PERIODNAME"]			= ddlPeriodName.SelectedItem.Text;
				dvQuery[e.Item.DataSetIndex]["GROUPNAME"]			= ddlPMGroupName.SelectedItem.Text;
				dvQuery[e.Item.DataSetIndex]["ALMTYPENAME"]			= ddlALMType.SelectedItem.Text;
				dvQuery[e.Item.DataSetIndex]["SEC_RIGHT_SID"]		= ddlModule.SelectedItem.Value;
				dvQuery[e.Item.DataSetIndex].EndEdit();
				// Commits the edit in the in-memory table before the grid leaves edit mode and
				// rebinds.
				dvQuery.Table.AcceptChanges();

				dgdQuery.EditItemIndex = -1;
				dgdQuery.DataSource = dvQuery;
				dgdQuery.DataBind();

				lblStatus.Text = strResult;
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region DataGrid dgdQuery ItemCreated Event
		/// <summary>
		/// Runs whenever grid items are created: on binding, and again when the grid rebuilds its
		/// items on postback. The handlers attached here to controls inside the edit row therefore
		/// exist in time for their events to fire.
		/// </summary>
		private void dgdQuery_ItemCreated(object sender, DataGridItemEventArgs e)
		{
			try
			{
				// Every data row gets localized Delete and Edit texts. The delete button sets the
				// client flag bSubmit on click and clears it when the pointer leaves.
				if(e.Item.ItemType == ListItemType.EditItem	||
					e.Item.ItemType == ListItemType.Item ||
					e.Item.ItemType == ListItemType.AlternatingItem ||
					e.Item.ItemType == ListItemType.SelectedItem)
				{
					((Button)e.Item.Cells[cstDel].Controls[0]).Attributes["OnMouseOut"] = "bSubmit=false;";
					((Button)e.Item.Cells[cstDel].Controls[0]).Attributes["OnClick"] = "bSubmit=true;";

					((Button)e.Item.Cells[cstDel].Controls[0]).Text=_UIFace.GetFaceString("btnDelete");
					((Button)e.Item.Cells[cstEdit].Controls[0]).Text=_UIFace.GetFaceString("btnEdit");
				}

				// In the edit row, the Edit button becomes Save and the button at Controls[2]
				// becomes Cancel.
				if(e.Item.ItemType == ListItemType.EditItem)
				{
					((Button)e.Item.Cells[cstEdit].Controls[0]).Text=_UIFace.GetFaceString("btnSave");
					((Button)e.Item.Cells[cstEdit].Controls[2]).Text=_UIFace.GetFaceString("btnCancel");

					DropDownList ddlResourceType = (DropDownList)e.Item.Cells[cstResourceType].Controls[1];
					// Changing the resource type in the edit row posts back at once and refills
					// that row's resource-name list.
					ddlResourceType.SelectedIndexChanged += new EventHandler(ddlResourceTypeInGrid_SelectedIndexChanged);
					ddlResourceType.AutoPostBack = true;

					DropDownList ddlModule = (DropDownList)e.Item.Cells[10].Controls[1];
					// Changing the module refills the edit row's alarm-type list.
					ddlModule.SelectedIndexChanged += new EventHandler(ddlModule_SelectedIndexChanged);
					
					((Button)e.Item.Cells[cstEdit].Controls[0]).Attributes["id"]="btnSave";
					// From the edit column onward, pressing Enter in any cell clicks the Save
					// button, which was given the id btnSave just above for this script.
					for(int i = cstEdit; i < e.Item.Cells.Count; i++)
						e.Item.Cells[i].Attributes["onkeypress"]=" if (window.event.keyCode==13) "+"{btnSave.click()"+";return false; }";
					
				}
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		/// <summary>
		/// Shows the paging totals just before the grid renders, after every handler has finished
		/// changing it.
		/// </summary>
		private void dgdQuery_PreRender(object sender, EventArgs e)
		{
			try
			{
				ShowPageTotal(dgdQuery);
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion
		#region DropDownList ddlResourceTypeInGrid_SelectedIndexChanged Event
		/// <summary>
		/// Works on the row at dgdQuery.EditItemIndex, so it depends on a row being open for
		/// editing.
		/// </summary>
		private void ddlResourceTypeInGrid_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				string selectedResourceType = ((DropDownList)sender).SelectedItem.Value;
				ShowResourcesFromResourceType(selectedResourceType,(DropDownList)dgdQuery.Items[dgdQuery.EditItemIndex].Cells[cstResourceName].Controls[1]);
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion

		private void ddlModule_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				string			strModule = ((DropDownList)sender).SelectedItem.Value;

				// Targets the alarm-type list of the row currently open for editing.
				DropDownList	ddlALMType = (DropDownList)dgdQuery.Items[dgdQuery.EditItemIndex].Cells[cstALMType].Controls[1];

                string strSqlPMGroup = "SELECT ALM_TYPE_SID AS SID, TYPE  FROM MES_ALM_TYPE  WHERE "
                    +" SEC_RIGHT_SID = '" + Query.SqlValue(strModule) + "'  AND  UPPER(STATUS )='ENABLE' ";

				DataView dvPMGroup = Query.DoQuery(strSqlPMGroup);
				if(dvPMGroup!=null)
				{
					ddlALMType.DataSource = dvPMGroup;
					ddlALMType.DataTextField = "TYPE";
					ddlALMType.DataValueField = "SID";
					ddlALMType.DataBind();
				}
				else
				{
					// When the module has no alarm types, the list is emptied, and ValidateInput
					// then refuses the save for the missing alarm type.
					ddlALMType.DataSource = null;
					ddlALMType.DataBind();
					ddlALMType.Items.Clear();
				}
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#region DropDownList ddlPMType SelectedIndexChanged Event
		/// <summary>
		/// Each filter change re-runs QueryData immediately; the period and resource-name handlers
		/// below do the same.
		/// </summary>
		private void ddlPMType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				QueryData();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion 
		#region DropDownList ddlPeriod SelectedIndexChanged Event
		private void ddlPeriod_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				QueryData();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion 
		#region DropDownList ddlResourceName SelectedIndexChanged Event
		private void ddlResourceName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				QueryData();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		} 
		#endregion
		#endregion

		#region ShowDropDownList
		/// <summary>
		/// Lists the two PM types with a blank first entry. QueryData treats the blank entry as no
		/// filter, since it filters only when SelectedIndex &gt; 0.
		/// </summary>
		private void ShowPMTypes()
		{
			try
			{
				ddlPMType.Items.Clear();
				ddlPMType.Items.Add(new ListItem(cstCALIBRATION,cstCALIBRATION));
				ddlPMType.Items.Add(new ListItem(cstPM,cstPM));
				ddlPMType.Items.Insert(0,"");
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		/// <summary>
		/// Fills the period filter with enabled periods by name, plus a blank first entry for no
		/// filter; a null query result leaves only the blank entry.
		/// </summary>
		private void ShowPeriods()
		{
			try
			{
				DataView dvPeriod;

				string strPeriod = "SELECT PM_PERIOD_SID,PERIODNAME FROM MES_PM_PERIOD WHERE STATUS = 'Enable'";
				dvPeriod = Query.DoQuery(strPeriod);
				if(dvPeriod!=null)
					dvPeriod.Sort = "PERIODNAME";

				ddlPeriod.Items.Clear();
				ddlPeriod.DataSource = dvPeriod;
				ddlPeriod.DataTextField = "PERIODNAME";
				ddlPeriod.DataValueField = "PM_PERIOD_SID";
				ddlPeriod.DataBind();
				ddlPeriod.Items.Insert(0,"");
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		/// <summary>
		/// Fixed resource types whose values are the keys compared by the switches in
		/// ShowResources, ShowResourcesFromResourceType, InsertPMPlan and QueryData. Items are
		/// appended without clearing, and this method is called only from the first-load branch of
		/// Page_Load.
		/// </summary>
		private void ShowResourceTypes()
		{
			try
			{
				ddlResourceType.Items.Add(new ListItem("EQP ID","EQPID"));
				ddlResourceType.Items.Add(new ListItem("EQP GROUP","EQPGROUP"));
				ddlResourceType.Items.Add(new ListItem("EQP TYPE","EQPTYPE"));
				ddlResourceType.Items.Add(new ListItem("TOOL ID","TOOLID"));
				ddlResourceType.Items.Add(new ListItem("TOOL GROUP","TOOLGROUP"));
				ddlResourceType.Items.Add(new ListItem("TOOL TYPE","TOOLTYPE"));
				ddlResourceType.Items.Add(new ListItem("CAR ID","CARID"));
				ddlResourceType.Items.Add(new ListItem("CAR GROUP","CARGROUP"));
				ddlResourceType.Items.Add(new ListItem("CAR TYPE","CARTYPE"));
				ddlResourceType.Items.Insert(0,"");
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		/// <summary>
		/// Refills the resource-name filter for the selected resource type and puts a blank first
		/// entry on top. The blank type entry matches no case, so only the blank name entry is
		/// left.
		/// </summary>
		private void ShowResources()
		{
			// -1 means the type list has no selection at all, and the name list is then left
			// untouched.
			if(ddlResourceType.SelectedIndex == -1)
				return;
			if(ddlResourceType.SelectedIndex == 0)
				ddlResourceName.Items.Clear();
										
			ddlResourceName.Items.Clear();	
			
			try
			{
				string strResType = ddlResourceType.SelectedItem.Value;
				DataView dvResource;

                switch (strResType)
                {
                    case "EQPID":
                        dvResource = Query.GetEqpAllEquip();
                        if (dvResource != null)
                            dvResource.Sort = "EQUIPMENT";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "EQUIPMENT";
                        ddlResourceName.DataValueField = "EQP_EQP_SID";
                        ddlResourceName.DataBind();
                        break;
                    case "EQPGROUP":
                        dvResource = Query.GetEqpAllGroup();
                        if (dvResource != null)
                            dvResource.Sort = "GROUPNAME";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "GROUPNAME";
                        ddlResourceName.DataValueField = "EQP_GROUP_SID";
                        ddlResourceName.DataBind();
                        break;
                    case "EQPTYPE":
                        dvResource = Query.GetEqpAllType();
                        if (dvResource != null)
                            dvResource.Sort = "TYPE";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "TYPE";
                        ddlResourceName.DataValueField = "EQP_TYPE_SID";
                        ddlResourceName.DataBind();
                        break;
                    case "TOOLID":
                        dvResource = Query.DoQuery("SELECT TOOL_MAST_SID,TOOLNAME FROM MES_TOOL_MAST "
                        + "WHERE STATUS = 'Enable' OR STATUS = 'ENABLE' ");
                        if (dvResource != null)
                            dvResource.Sort = "ToolName";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "TOOLNAME";
                        ddlResourceName.DataValueField = "TOOL_MAST_SID";
                        ddlResourceName.DataBind();
                        break;
                    case "TOOLGROUP":
                        dvResource = Query.DoQuery("SELECT GROUPNAME,TOOL_GROUP_SID FROM MES_TOOL_GROUP "
                        + "WHERE STATUS = 'Enable'  OR STATUS = 'ENABLE'");
                        if (dvResource != null)
                            dvResource.Sort = "GroupName";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "GROUPNAME";
                        ddlResourceName.DataValueField = "TOOL_GROUP_SID";
                        ddlResourceName.DataBind();
                        break;
                    case "TOOLTYPE":
                        dvResource = Query.DoQuery("SELECT TOOL_TYPE_SID, TYPE FROM MES_TOOL_TYPE "
                        + "WHERE STATUS = 'Enable' OR STATUS = 'ENABLE'");
                        if (dvResource != null)
                            dvResource.Sort = "Type";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "TYPE";
                        ddlResourceName.DataValueField = "TOOL_TYPE_SID";
                        ddlResourceName.DataBind();
                        break;
                    case "CARID":
                        dvResource = Query.DoQuery("SELECT CMS_CAR_SID,CARRIERNO FROM MES_CMS_CAR "
                        + "WHERE STATUS = 'Enable'  OR STATUS = 'ENABLE'");
                        if (dvResource != null)
                            dvResource.Sort = "CARRIERNO";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "CARRIERNO";
                        ddlResourceName.DataValueField = "CMS_CAR_SID";
                        ddlResourceName.DataBind();
                        break;
                    case "CARGROUP":
                        dvResource = Query.DoQuery("SELECT GROUPNAME,CMS_GROUP_SID FROM MES_CMS_GROUP "
                        + "WHERE STATUS = 'Enable'  OR STATUS = 'ENABLE'");
                        if (dvResource != null)
                            dvResource.Sort = "GROUPNAME";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "GROUPNAME";
                        ddlResourceName.DataValueField = "CMS_GROUP_SID";
                        ddlResourceName.DataBind();
                        break;
                    case "CARTYPE":
                        dvResource = Query.DoQuery("SELECT CMS_TYPE_SID, TYPE FROM MES_CMS_TYPE "
                        + "WHERE STATUS = 'Enable' OR STATUS = 'ENABLE'");
                        if (dvResource != null)
                            dvResource.Sort = "TYPE";
                        ddlResourceName.DataSource = dvResource;
                        ddlResourceName.DataTextField = "TYPE";
                        ddlResourceName.DataValueField = "CMS_TYPE_SID";
                        ddlResourceName.DataBind();
                        break;
                }

				ddlResourceName.Items.Insert(0,"");
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		/// <summary>
		/// Fills the given list, used for the edit row's resource names, for a resource type. No
		/// blank entry is added, so the first resource is preselected. An empty type leaves the
		/// list empty, which ValidateInput then rejects.
		/// </summary>
		private void ShowResourcesFromResourceType(string strResourceType,DropDownList ddlResource)
		{
			ddlResource.Items.Clear();
			if(strResourceType==null || strResourceType.Length==0)
				return;
			try
			{
				string strResType = strResourceType;
				DataView dvResource;
                switch (strResType)
                {
                    case "EQPID":
                        dvResource = Query.GetEqpAllEquip();
                        if (dvResource != null)
                        {
                            dvResource.Sort = "EQUIPMENT";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "EQUIPMENT";
                            ddlResource.DataValueField = "EQP_EQP_SID";
                            ddlResource.DataBind();
                        }
                        break;
                    case "EQPGROUP":
                        dvResource = Query.GetEqpAllGroup();
                        if (dvResource != null)
                        {
                            dvResource.Sort = "GROUPNAME";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "GROUPNAME";
                            ddlResource.DataValueField = "EQP_GROUP_SID";
                            ddlResource.DataBind();
                        }
                        break;
                    case "EQPTYPE":
                        dvResource = Query.GetEqpAllType();
                        if (dvResource != null)
                        {
                            dvResource.Sort = "TYPE";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "TYPE";
                            ddlResource.DataValueField = "EQP_TYPE_SID";
                            ddlResource.DataBind();
                        }
                        break;
                    case "TOOLID":
                        dvResource = Query.DoQuery("SELECT TOOL_MAST_SID,TOOLNAME FROM MES_TOOL_MAST WHERE STATUS='Enable' OR STATUS='ENABLE'");
                        if (dvResource != null)
                        {
                            dvResource.Sort = "TOOLNAME";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "TOOLNAME";
                            ddlResource.DataValueField = "TOOL_MAST_SID";
                            ddlResource.DataBind();
                        }
                        break;
                    case "TOOLGROUP":
                        dvResource = Query.DoQuery("SELECT GROUPNAME,TOOL_GROUP_SID FROM MES_TOOL_GROUP WHERE STATUS='Enable' OR STATUS='ENABLE'");
                        if (dvResource != null)
                        {
                            dvResource.Sort = "GROUPNAME";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "GROUPNAME";
                            ddlResource.DataValueField = "TOOL_GROUP_SID";
                            ddlResource.DataBind();
                        }
                        break;
                    case "TOOLTYPE":
                        dvResource = Query.DoQuery("SELECT TOOL_TYPE_SID, TYPE FROM MES_TOOL_TYPE WHERE STATUS='Enable' OR STATUS='ENABLE'");
                        if (dvResource != null)
                        {
                            dvResource.Sort = "TYPE";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "TYPE";
                            ddlResource.DataValueField = "TOOL_TYPE_SID";
                            ddlResource.DataBind();
                        }
                        break;
                    case "CARID":
                        dvResource = Query.DoQuery("SELECT CMS_CAR_SID,CARRIERNO FROM MES_CMS_CAR WHERE STATUS='Enable'  OR STATUS='ENABLE'");
                        if (dvResource != null)
                        {
                            dvResource.Sort = "CARRIERNO";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "CARRIERNO";
                            ddlResource.DataValueField = "CMS_CAR_SID";
                            ddlResource.DataBind();
                        }
                        break;
                    case "CARGROUP":
                        dvResource = Query.DoQuery("SELECT GROUPNAME,CMS_GROUP_SID FROM MES_CMS_GROUP WHERE STATUS='Enable' OR STATUS='ENABLE'");
                        if (dvResource != null)
                        {
                            dvResource.Sort = "GROUPNAME";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "GROUPNAME";
                            ddlResource.DataValueField = "CMS_GROUP_SID";
                            ddlResource.DataBind();
                        }
                        break;
                    case "CARTYPE":
                        dvResource = Query.DoQuery("SELECT CMS_TYPE_SID, TYPE FROM MES_CMS_TYPE WHERE STATUS='Enable' OR STATUS='ENABLE'");
                        if (dvResource != null)
                        {
                            dvResource.Sort = "TYPE";
                            ddlResource.DataSource = dvResource;
                            ddlResource.DataTextField = "TYPE";
                            ddlResource.DataValueField = "CMS_TYPE_SID";
                            ddlResource.DataBind();
                        }
                        break;

                }
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		#endregion

		#region QueryData
		/// <summary>
		/// Builds and runs the grid query from the filter lists and binds the result on page 0. The
		/// SQL template has three slots: {0} for extra WHERE conditions, {1} for an extra selected
		/// column and {2} for an extra table. The inner joins on period, item group and alarm type
		/// mean that a setup is listed only when all three referenced rows exist.
		/// </summary>
		private void QueryData()
		{
			string	strSql= "SELECT SETUP.*,PERIOD.PERIODNAME,ITEMGROUP.GROUPNAME,ALMTYPE.TYPE AS ALMTYPENAME, ALMTYPE.GROUPRIGHTS,'U' AS MOD{1} "
				+"FROM MES_PM_SETUP SETUP,MES_PM_PERIOD PERIOD,MES_PM_ITEMGROUP ITEMGROUP,MES_ALM_TYPE ALMTYPE{2} "
				+"WHERE PERIOD.PM_PERIOD_SID = SETUP.PM_PERIOD_SID "
				+"AND ITEMGROUP.PM_ITEMGROUP_SID = SETUP.PM_ITEMGROUP_SID "
				+"AND ALMTYPE.ALM_TYPE_SID = SETUP.ALM_TYPE_SID"
				+"{0}";	
			string	strWhere = "",strAdd1="";
			string  strAdd2="";
			try
			{
				// The grid leaves edit mode and is emptied first, so a failing query leaves an
				// empty grid rather than the old rows.
				dgdQuery.EditItemIndex = -1;
				dgdQuery.DataSource = null;
				dgdQuery.DataBind();

				// Each filter applies only when a non-blank entry is picked, and it matches the
				// value either as given or upper-cased.
				if(ddlPMType.SelectedIndex > 0)
					strWhere = strWhere.Insert(strWhere.Length," And (SETUP.PMTYPE = N'"+Query.SqlValue(ddlPMType.SelectedItem.Value)+"' OR SETUP.PMTYPE = N'"+Query.SqlValue(ddlPMType.SelectedItem.Value).ToUpper()+"') ");	
				if(ddlPeriod.SelectedIndex > 0)
					strWhere = strWhere.Insert(strWhere.Length," And SETUP.PM_PERIOD_SID = '"+Query.SqlValue(ddlPeriod.SelectedItem.Value)+"' ");	
				if(ddlResourceType.SelectedIndex > 0)																			
					strWhere = strWhere.Insert(strWhere.Length," And (SETUP.RESOURCETYPE = N'"+Query.SqlValue(ddlResourceType.SelectedItem.Value)+"' OR SETUP.RESOURCETYPE = N'"+Query.SqlValue(ddlResourceType.SelectedItem.Value).ToUpper()+"')");	
				// When a resource name is picked, the resource table for that type is joined to
				// supply RESOURCENAME directly. For TOOLID, {1} becomes ,RESOURCES.TOOLNAME AS
				// RESOURCENAME, {2} becomes ,MES_TOOL_MAST RESOURCES, and {0} gains a condition
				// tying RESOURCES.TOOL_MAST_SID to SETUP.RESOURCEID.
				if(ddlResourceName.SelectedIndex > 0)
				{
					strWhere = strWhere.Insert(strWhere.Length," AND SETUP.RESOURCEID = N'"+Query.SqlValue(ddlResourceName.SelectedItem.Value)+"' ");
					
					string strResourceType = ddlResourceType.SelectedItem.Value.ToUpper();
					switch(strResourceType)
					{
						case "EQPID":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.EQP_EQP_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.EQUIPMENT AS RESOURCENAME";
							strAdd2=",MES_EQP_EQP RESOURCES";
							break;
						case "EQPGROUP":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.EQP_GROUP_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.GROUPNAME AS RESOURCENAME";
							strAdd2=",MES_EQP_GROUP RESOURCES";
							break;
						case "EQPTYPE":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.EQP_TYPE_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.TYPE AS RESOURCENAME";
							strAdd2=",MES_EQP_TYPE RESOURCES";
							break;
						case "TOOLID":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.TOOL_MAST_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.TOOLNAME AS RESOURCENAME";
							strAdd2=",MES_TOOL_MAST RESOURCES";
							break;
						case "TOOLGROUP":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.TOOL_GROUP_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.GROUPNAME AS RESOURCENAME";
							strAdd2=",MES_TOOL_GROUP RESOURCES";
							break;
						case "TOOLTYPE":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.TOOL_TYPE_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.TYPE AS RESOURCENAME";
							strAdd2=",MES_TOOL_TYPE RESOURCES";
							break;
						case "CARID":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.CMS_CAR_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.CARRIERNO AS RESOURCENAME";
							strAdd2=",MES_CMS_CAR RESOURCES";
							break;
						case "CARGROUP":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.CMS_GROUP_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.GROUPNAME AS RESOURCENAME";
							strAdd2=",MES_CMS_GROUP RESOURCES";
							break;
						case "CARTYPE":
							strWhere = strWhere.Insert(strWhere.Length," AND RESOURCES.CMS_TYPE_SID = SETUP.RESOURCEID");
							strAdd1=",RESOURCES.TYPE AS RESOURCENAME";
							strAdd2=",MES_CMS_TYPE RESOURCES";
							break;
					}

					strSql = string.Format(strSql,strWhere,strAdd1,strAdd2);
				}
				else if( strWhere.Length > 0)
					strSql = string.Format(strSql,strWhere,"","");
				else
					strSql = string.Format(strSql,"","","");

				// A null result, which this code treats as no rows, clears the grid and shows
				// INF-00001. dvQuery stays null, so btnAdd_Click builds an empty table the next
				// time.
				dvQuery=Query.DoQuery(strSql);
                if (dvQuery == null)
                {
                    dgdQuery.DataSource = null;
                    dgdQuery.DataBind();
                    throw new Exception(Query.GetMessageString("INF-00001"));
                }

				// Without the join, RESOURCENAME is missing. The column is added with ResourceID's
				// data type and filled by one lookup per row, chosen by the row's resource type;
				// an unknown type selects a blank name from MES_PM_SETUP.
				if(!dvQuery.Table.Columns.Contains("ResourceName"))
				{
					dvQuery.Table.Columns.Add("ResourceName",dvQuery.Table.Columns["ResourceID"].DataType);

					for(int i = 0;i < dvQuery.Count; i++)
					{
                        string strResourceType = dvQuery[i]["RESOURCETYPE"].ToString().ToUpper();
                        switch (strResourceType)
						{
							case "EQPID":
								strSql = "SELECT EQUIPMENT AS RESOURCENAME FROM MES_EQP_EQP "
									+"WHERE EQP_EQP_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							case "EQPGROUP":
                                strSql = "SELECT GROUPNAME AS RESOURCENAME FROM MES_EQP_GROUP "
									+"WHERE EQP_GROUP_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							case "EQPTYPE":
                                strSql = "SELECT TYPE AS RESOURCENAME FROM MES_EQP_TYPE "
									+"WHERE EQP_TYPE_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							case "TOOLID":
                                strSql = "SELECT TOOLNAME AS RESOURCENAME FROM MES_TOOL_MAST "
									+"WHERE TOOL_MAST_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							case "TOOLGROUP":
                                strSql = "SELECT GROUPNAME AS RESOURCENAME FROM MES_TOOL_GROUP "
									+"WHERE TOOL_GROUP_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							case "TOOLTYPE":
                                strSql = "SELECT TYPE AS RESOURCENAME FROM MES_TOOL_TYPE "
									+"WHERE TOOL_TYPE_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							case "CARID":
                                strSql = "SELECT CARRIERNO AS RESOURCENAME FROM MES_CMS_CAR "
									+"WHERE CMS_CAR_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							case "CARGROUP":																												   
                                strSql = "SELECT GROUPNAME AS RESOURCENAME FROM MES_CMS_GROUP  "
									+"WHERE CMS_GROUP_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							case "CARTYPE":
                                strSql = "SELECT TYPE AS RESOURCENAME FROM MES_CMS_TYPE "
									+"WHERE CMS_TYPE_SID = '"+Query.SqlValue(dvQuery[i]["RESOURCEID"].ToString())+"'";
								break;
							default:
                                strSql = "SELECT '' AS RESOURCENAME FROM MES_PM_SETUP";
								break;
						}
						DataView dv = Query.DoQuery(strSql);

						// A row whose lookup returns null keeps an empty name.
						if(dv!=null)
							dvQuery[i]["RESOURCENAME"] = dv[0]["RESOURCENAME"];
					}
				}
				
				// The default order is by PM type. The page index is reset to 0 because the new
				// result may have fewer pages than the old one.
				if(dvQuery!=null)
					dvQuery.Sort="PMTYPE";

				dgdQuery.DataSource=dvQuery;
				dgdQuery.CurrentPageIndex = 0;
				dgdQuery.DataBind();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}

		#endregion

		#region GetPlanDate
		/// <summary>
		/// Returns the next plan date. Starting from the base date, it adds one period at a time (D
		/// days, W weeks, M months, Y years) until the date is no longer before now. A base date
		/// already at or after now is returned unchanged. Example: code "7D" with a base date 10
		/// days ago steps to 3 days ago, then to 4 days ahead, which is returned.
		/// </summary>
		private string GetPlanDate(string Code,string BaseDate)
		{
			try
			{
				DateTime	now =DateTime.Now;
				DateTime	SDate=Convert.ToDateTime(BaseDate);
				// The last character is the unit and the rest is the count: "3M" gives Val 3 and
				// Typ M.
				string		Typ = Code.Substring(Code.Length - 1,1);
				int			Val = Convert.ToInt32(Code.Substring(0,Code.Length-1));

				while(SDate < now)			//必需是過去的時間
				{
					switch( Typ )
					{
						case "D":
							SDate=SDate.AddDays(Val);
							break;
						case "W":
							SDate=SDate.AddDays(Val*7);
							break;
						case "M":
							SDate=SDate.AddMonths(Val);
							break;
						case "Y":
							SDate=SDate.AddYears(Val);
							break;
					}
				}
				return SDate.ToString("yyyy/MM/dd 00:00:00");
			}
			catch(Exception Err)
			{
				// On any failure, such as a bad code or base date, the error is shown and an empty
				// string is returned.
				Display.SetErrMessage(Err.Message,lblStatus);
				return "";
			}
		}
		#endregion
		#region ValidateInput
		/// <summary>
		/// Checks the edit row's fields in a fixed order and throws at the first problem, so the
		/// user sees one message at a time; dgdQuery_UpdateCommand catches it and shows it.
		/// </summary>
		private void ValidateInput(object source,DataGridCommandEventArgs e)
		{
			try
			{
				DropDownList		ddlPMType		=	(DropDownList)e.Item.Cells[cstPMType].Controls[1];
				DropDownList		ddlPeriodName	=	(DropDownList)e.Item.Cells[cstPeriodName].Controls[1];
				DropDownList		ddlResourceType =	(DropDownList)e.Item.Cells[cstResourceType].Controls[1];
				DropDownList		ddlResourceName =	(DropDownList)e.Item.Cells[cstResourceName].Controls[1];
				TextBox				txtTolerance	=	(TextBox)e.Item.Cells[cstTolerance].Controls[1];
				DropDownList		ddlPeriodRule	=	(DropDownList)e.Item.Cells[cstPeriodRule].Controls[1];
				DropDownList		ddlPMGroupName	=	(DropDownList)e.Item.Cells[cstPMGroup].Controls[1];
				DropDownList		ddlALMGroup		=	(DropDownList)e.Item.Cells[cstALMType].Controls[1];

				// ERR-00004 names the missing column by its localized label. PM type is checked by
				// its value, the other lists by their text.
				if(ddlPMType.SelectedItem == null || ddlPMType.SelectedItem.Value.ToString() == "")
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("colPMType")));
				if(ddlPeriodName.SelectedItem == null || ddlPeriodName.SelectedItem.Text == "")
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("colPeriodName")));
				if(ddlResourceType.SelectedItem == null || ddlResourceType.SelectedItem.Text == "")
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("colResourceType")));
				if(ddlResourceName.SelectedItem == null || ddlResourceName.SelectedItem.Text == "")
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("colResourceName")));
				if(txtTolerance.Text=="")
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("colTolerance")));
				if(ddlPeriodRule.SelectedItem == null || ddlPeriodRule.SelectedItem.Text == "")
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("colPeriodRule")));
				if(ddlPMGroupName.SelectedItem == null || ddlPMGroupName.SelectedItem.Text == "")
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("colGroupName")));
				if(ddlALMGroup.SelectedItem == null || ddlALMGroup.SelectedItem.Text == "")
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("colAlarmType")));

				// Tolerance must parse as a whole number, or FormatException becomes ERR-00005,
				// and it must not be negative (ERR-00002); zero is accepted. A number too large
				// for Int32 raises OverflowException, which passes through the general catch with
				// its own message.
				Convert.ToInt32(((TextBox)e.Item.Cells[cstTolerance].Controls[1]).Text);
				if(Convert.ToInt32(((TextBox)e.Item.Cells[cstTolerance].Controls[1]).Text) < 0)
					throw new Exception(Query.GetMessageString("ERR-00002",_UIFace.GetFaceString("colTolerance")));
			}
			catch(FormatException)
			{
				throw new Exception(Query.GetMessageString("ERR-00005",_UIFace.GetFaceString("colTolerance")));
			}
			catch(Exception Err)
			{
				throw Err;
			}
		}
		#endregion

		#region Sort Method
		//*******************Sort******************
		protected int fintSelectedIndex(string strDataType,string strColumn)
		{
			// Maps a stored value to a list position for two columns. PMTYPE gives 0 for
			// CALIBRATION and 1 otherwise, PERIODRULE gives 0 for PLAN and 1 otherwise, and any
			// other column gives 0. Example: ("PM", "PMTYPE") returns 1.
			try
			{
				switch(strColumn.ToUpper())
				{
					case "PMTYPE":
						return strDataType==cstCALIBRATION ? 0 : 1;
					case "PERIODRULE":
						return strDataType=="PLAN" ? 0 : 1;
				}
				return 0;
	
			}	
			catch(Exception e)
			{   
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// Sorting closes any edit and drops the unsaved row, then sorts the stored view by the
		/// clicked column's sort expression. The sort stays on dvQuery until QueryData resets it to
		/// PMTYPE.
		/// </summary>
		private void dgdQuery_SortCommand(object source, DataGridSortCommandEventArgs e)
		{
			try
			{
				if(dvQuery[0]["Mod"].ToString()=="A")
				{	
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();
				}

				dgdQuery.EditItemIndex = -1;				
				dvQuery.Sort = e.SortExpression;            
				dgdQuery.DataSource=dvQuery;
				dgdQuery.DataBind();
			}
			catch(Exception Err)
			{
				Display.SetErrMessage(Err.Message,lblStatus);
			}
		}
		//*******************Sort******************
		#endregion

		#region CorrectDate
		private string CorrectDate(string date)
		{
			// Returns "" for a blank date, "-1" when DateTime.Parse fails, and otherwise the date
			// as yyyy/MM/dd. InsertPMPlan uses it only to reject base dates that cannot be parsed.
			try
			{
				if(date.Trim()=="")
					return "";
				DateTime olddate=DateTime.Parse(date);
				return String.Format("{0:yyyy/MM/dd}",olddate);
			}
			catch
			{
				return "-1";
			}
		}

		#endregion
	
	}
}
