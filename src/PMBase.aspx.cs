/*
 * Maintains MES_PM_BASE settings for equipment, tool or carrier resources through a paged,
 * sortable grid. The user picks a resource type, which fills the group list through
 * GetResourceGroupInfo, and then a group, for which QueryData builds the query with
 * PmBaseDataRecord and keeps the result in dvQuery and the type code in Session. SaveToDataView
 * copies the base dates typed on the shown page into dvQuery before every page change, sort and
 * save, so dvQuery keeps the typed dates across pages. On save, ChkAllData checks the shown page's
 * dates, then each view row is inserted when it has no PM_BASE_SID and updated otherwise, each row
 * in its own DoTransaction call.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using WipReference;
using quaroLix.Utility.web.FRE;
using quaroLix.Resource;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// PMBase 的摘要描述。
	/// </summary>
	public class PMBase : FREGridDataPage
	{
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.TextBox ttbTag;
		protected System.Web.UI.WebControls.Button btnQuery;
		protected System.Web.UI.WebControls.Button btnSave;

		protected System.Web.UI.WebControls.Label lblFunName;
		protected System.Web.UI.WebControls.DropDownList ddlResourceType;
		protected System.Web.UI.WebControls.Label lblResourceType;
		protected System.Web.UI.WebControls.Label lblResourceGroup;
		protected System.Web.UI.WebControls.DropDownList ddlResourceGroup;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.RadioButton RadioButton3;
		protected System.Web.UI.WebControls.DataGrid dgdQuery;
		/// <summary>
		/// Holds the most recent statement built by any method; each builder overwrites it just
		/// before running it, so its value only matters between being set and the DoQuery or
		/// DoTransaction call that follows.
		/// </summary>
		string sql;
		/// <summary>
		/// Collects save errors: btnSave_Click empties it, ChkAllData sets it for a bad date,
		/// UpdateBaseDate appends one entry per failed row, and a nonempty value after the save
		/// loop becomes the error shown.
		/// </summary>
		string ErrorMsg;
		// The table row of each grid item on the page, taken by SaveToDataView before its writes.
		DataRow[] itemRows;

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// A user without the right for _freName gets a script that sends the top window to
				// the application's Default.aspx, and the response ends there; _freName is already
				// set because PMBase_Init runs on Init, before Load.
				if (!Query.ChkSysUserRight(User.Identity.Name,_freName))
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
					Response.End();
					return;
				}

				// On first load the cached view is dropped and the type list is built, which also
				// loads the group list; on postback the grid is pointed at dvQuery again so
				// paging, sorting and saving act on the same rows.
				if (!IsPostBack)
				{
					dvQuery = null;
					ResourceTypeSetup(sender, e);
					
				}
				else
					dgdQuery.DataSource = dvQuery;

			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
			finally
			{
				// Control texts are set only on first load, and in finally so that a failure above
				// still leaves a labeled page.
				if (!IsPostBack)
					_UIFace.SetPageControlText(this);
			}
		}

		#region Web 表單設計師產生的程式碼
		/// <summary>
		/// InitializeComponent must run before base.OnInit, because base.OnInit raises the Init
		/// event that PMBase_Init is attached to; in the other order PMBase_Init would not run for
		/// this request.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 此為 ASP.NET Web Form 設計師所需的呼叫。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 此為設計師支援所需的方法 - 請勿使用程式碼編輯器修改
		/// 這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgdQuery.ItemCreated += new DataGridItemEventHandler(this.dgdQuery_ItemCreated);
			this.dgdQuery.PageIndexChanged += new DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.PreRender += new EventHandler(this.dgdQuery_PreRender);
			this.dgdQuery.SortCommand += new DataGridSortCommandEventHandler(this.dgdQuery_SortCommand);
			this.dgdQuery.ItemDataBound += new DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
			this.ddlResourceType.SelectedIndexChanged += new EventHandler(this.ddlResourceType_SelectedIndexChanged);
			this.ddlResourceGroup.SelectedIndexChanged += new EventHandler(this.btnQuery_Click);
			this.btnQuery.Click += new EventHandler(this.btnQuery_Click);
			this.btnSave.Click += new EventHandler(this.btnSave_Click);
			this.Load += new EventHandler(this.Page_Load);
			this.Init += new EventHandler(this.PMBase_Init);

		}
		#endregion

		/// <summary>
		/// Rebuilds the type list with six entries whose values are the two-letter codes that
		/// GetResourceGroupInfo, QueryData and InsertBaseDate switch on. With nothing selected
		/// after Clear, a DropDownList reports its first item, EQP GROUP (EG), as selected, so each
		/// call below loads the EG groups.
		/// </summary>
		private void ResourceTypeSetup(System.Object sender, System.EventArgs e)
		{
			try
			{
				ddlResourceType.Items.Clear();

				ddlResourceType.Items.Add("EQP GROUP");
				// FindByText locates the item just added by its text so its value can be set to
				// the code; the texts must stay unique for this to work.
				ddlResourceType.Items.FindByText("EQP GROUP").Value = "EG";
				
				ddlResourceType.Items.Add("EQP TYPE");
				ddlResourceType.Items.FindByText("EQP TYPE").Value = "ET";

				ddlResourceType.Items.Add("TOOL GROUP");
				ddlResourceType.Items.FindByText("TOOL GROUP").Value = "TG";

				ddlResourceType.Items.Add("TOOL TYPE");
				ddlResourceType.Items.FindByText("TOOL TYPE").Value = "TT";

				ddlResourceType_SelectedIndexChanged(sender,e);

				ddlResourceType.Items.Add("CAR GROUP");
				ddlResourceType.Items.FindByText("CAR GROUP").Value = "CG";

				ddlResourceType.Items.Add("CAR TYPE");
				ddlResourceType.Items.FindByText("CAR TYPE").Value = "CT";

				// The group list left on the page comes from this call, because
				// GetResourceGroupInfo clears the list before each load.
				ddlResourceType_SelectedIndexChanged(sender,e);
			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
		}

		//Get the information of the Resource Group
		private void GetResourceGroupInfo(System.Object sender, System.EventArgs e)
		{
			try
			{
				ddlResourceGroup.Items.Clear();

				// Each query returns the key as SID and the name as RESOURCEGROUP, the two columns
				// bound below, so any new type must keep these aliases.
				switch(ddlResourceType.SelectedItem.Value)
				{
					case "EG":
						sql = "SELECT DISTINCT "+
							" EQP_GROUP_SID SID,GROUPNAME RESOURCEGROUP "+
							" FROM MES_EQP_GROUP"+
							" ORDER BY GROUPNAME";
						break;
					case "ET":
						sql = "SELECT DISTINCT "+
							" EQP_TYPE_SID SID,TYPE RESOURCEGROUP "+
							" FROM MES_EQP_TYPE"+
							" ORDER BY TYPE";
						break;
					case "TG":
						sql = "SELECT DISTINCT "+
							" TOOL_GROUP_SID SID,GROUPNAME RESOURCEGROUP "+
							" FROM MES_TOOL_GROUP"+
							" ORDER BY GROUPNAME";
						break;
					case "TT":
						sql = "SELECT DISTINCT "+
							" TOOL_TYPE_SID SID,TYPE RESOURCEGROUP "+
							" FROM MES_TOOL_TYPE"+
							" ORDER BY TYPE";
						break;
					case "CG":
						sql = "SELECT DISTINCT "+
							" CMS_GROUP_SID SID,GROUPNAME RESOURCEGROUP "+
							" FROM MES_CMS_GROUP"+
							" ORDER BY GROUPNAME";
						break;
					case "CT":
						sql = "SELECT DISTINCT "+
							" CMS_TYPE_SID SID,TYPE RESOURCEGROUP "+
							" FROM MES_CMS_TYPE"+
							" ORDER BY TYPE";
						break;
				}

				// A null view is reported with INF-00001 and the group list stays empty, since it
				// was cleared above.
				DataView dv = Query.DoQuery(sql);
				if (dv != null)
				{
					ddlResourceGroup.DataSource = dv;
					ddlResourceGroup.DataValueField = "SID";
					ddlResourceGroup.DataTextField = "ResourceGroup";
					ddlResourceGroup.DataBind();
				}
				else 
					throw new Exception(Query.GetMessageString("INF-00001", new string[0]));
				
			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
		}

		/// <summary>
		/// Blank or whitespace text gives an empty string, text that DateTime.Parse accepts in the
		/// current culture comes back as yyyy/MM/dd, and anything else, including a null argument
		/// whose Trim fails, gives the marker -1 that callers test for.
		/// </summary>
		private string CorrectDate(string date)
		{
			try
			{
				if (date.Trim() == "")
					return "";

				DateTime dtm = DateTime.Parse(date);
				// In a custom format the slash is the current culture's date separator, so the
				// stored text follows the server culture.
				return String.Format("{0:yyyy/MM/dd}",dtm);
			}
			catch
			{
				return "-1";
			}
		}

		/// <summary>
		/// Checks only the base-date boxes of the items on the shown page and throws on the first
		/// one that CorrectDate rejects. It reads itemRows, so SaveToDataView must run before it in
		/// the same request; the catch rethrows only the message, which btnSave_Click then shows.
		/// </summary>
		private void ChkAllData()
		{
			try
			{
				for(int i=0; i<dgdQuery.Items.Count; i++)
				{
					// Cell 2 holds the base-date box at control index 1; this position must match
					// the grid template, as in SaveToDataView and dgdQuery_ItemDataBound.
					string baseDate = ((TextBox)dgdQuery.Items[i].Cells[2].Controls[1]).Text;

					if (CorrectDate(baseDate) == "-1")
				    {
						// The message shows the row number and resource name of the item's row, on
						// any page and in any sort, so the user can find the bad date.
						ErrorMsg = (dgdQuery.Items[i].DataSetIndex+1).ToString()+"."+itemRows[i]["ResourceName"].ToString()+_UIFace.GetFaceString("colBaseDate");
						throw new Exception(Query.GetMessageString("ERR-00005", new string[] { ErrorMsg }));
					}
				}
			}
			catch(Exception exp)
			{
				throw new Exception(exp.Message);
			}
		}

		//查詢並顯示Grid
		private void QueryData()
		{
			// Rejects a missing type selection, then stores the type code in the session.
			// InsertBaseDate reads that stored code, so the resource type written for new rows
			// follows the query that loaded dvQuery even if the dropdown changes afterwards.
			if (ddlResourceType.SelectedItem == null ||
				ddlResourceType.SelectedItem.Value == ""  ||
				ddlResourceType.SelectedItem.Value == null)
				throw new Exception(Query.GetMessageString("INF-00001", new string[0]));
			else
				Session["PMBaseResourceType"] = ddlResourceType.SelectedItem.Value;

			// Group codes pass the group's link table as an extra argument and type codes do not.
			// All six cases filter by the selected group, whose SelectedItem is read unchecked
			// here because btnQuery_Click tests it first.
			switch(Session["PMBaseResourceType"].ToString())
			{
				case "EG":
					PmBaseDataRecord eqp_bdrec = new PmBaseDataRecord(
								         "EQP_EQP_SID",
										 "EQUIPMENT",
										 "MES_EQP_EQP",
										 "EQP_GROUP_SID",
										 ddlResourceGroup.SelectedItem.Value,
										 "MES_EQP_GROUP_EQP",
						                 Query.DbType);
					sql = eqp_bdrec.QuerySql;
					break;
				case "ET":
					PmBaseDataRecord eqp1_bdrec = new PmBaseDataRecord(
										 "EQP_EQP_SID",
										 "EQUIPMENT",
										 "MES_EQP_EQP",
										 "EQP_TYPE_SID",
										 ddlResourceGroup.SelectedItem.Value,
						                 Query.DbType);
					sql = eqp1_bdrec.QuerySql;
					break;
				case "TG":
					PmBaseDataRecord tool_bdrec = new PmBaseDataRecord(
									     "TOOL_MAST_SID",
										 "TOOLNAME",
										 "MES_TOOL_MAST",
										 "TOOL_GROUP_SID",
										 ddlResourceGroup.SelectedItem.Value,
										 "MES_TOOL_GROUP_TOOL",
										 Query.DbType);
					sql = tool_bdrec.QuerySql;
					break;
				case "TT":
					PmBaseDataRecord tool1_bdrec = new PmBaseDataRecord(
										 "TOOL_MAST_SID",
										 "TOOLNAME",
										 "MES_TOOL_MAST",
										 "TOOL_TYPE_SID",
										 ddlResourceGroup.SelectedItem.Value,
						                 Query.DbType);
					sql = tool1_bdrec.QuerySql;
					break;
				case "CG":
					PmBaseDataRecord car_bdrec = new PmBaseDataRecord(
									     "CMS_CAR_SID",
										 "CARRIERNO",
										 "MES_CMS_CAR",
										 "CMS_GROUP_SID",
										 ddlResourceGroup.SelectedItem.Value,
										 "MES_CMS_GROUP_CAR",
										 Query.DbType);
					sql = car_bdrec.QuerySql;
					break;
				case "CT":
					PmBaseDataRecord car1_bdrec = new PmBaseDataRecord(
										 "CMS_CAR_SID",
										 "CARRIERNO",
										 "MES_CMS_CAR",
										 "CMS_TYPE_SID",
										 ddlResourceGroup.SelectedItem.Value,
						                 Query.DbType);
					sql = car1_bdrec.QuerySql;
					break;
			}

			//從資料庫中直接讀資料
			dvQuery = Query.DoQuery(sql);

			// A null view empties the grid and leaves dvQuery null, so btnSave_Click does nothing
			// until a query succeeds.
			if(dvQuery == null)
			{
				dgdQuery.DataSource = null;
				dgdQuery.DataBind();
			}
			else
			{
				// A new result clears ttbTag and starts at page 0, so a page index from the
				// previous result cannot fall past the new last page.
				ttbTag.Text = "";

				dgdQuery.DataSource = dvQuery;

				dgdQuery.CurrentPageIndex = 0;
				dgdQuery.DataBind();
			}
		}
        
		/// <summary>
		/// Writes a new MES_PM_BASE row for view row i, using a key from SYSMESTABLEREF, then
		/// copies the written values into the view so a later save updates this row instead of
		/// inserting it again. There is no catch here, so a failure stops btnSave_Click's loop;
		/// rows sent before it went through their own DoTransaction calls.
		/// </summary>
		private void InsertBaseDate(int i)
		{
			string pmBaseSid = Query.GetStoreProc(STORE_PROC.SYSMESTABLEREF);
			string baseDate = System.Convert.ToString(dvQuery[i]["BaseDate"]);
			string runBase  = System.Convert.ToString(dvQuery[i]["RunBase"]);
			string pmCount  = System.Convert.ToString(dvQuery[i]["PMCount"]);
			string tolerance  = System.Convert.ToString(dvQuery[i]["ToleranceCount"]);
			string pmItemGroupSid  = System.Convert.ToString(dvQuery[i]["PM_ITEMGROUP_SID"]);


			DbInsert dbins = new DbInsert("MES_PM_BASE");
			dbins.Values("PM_BASE_SID",pmBaseSid);
			dbins.Values("RESOURCEID",dvQuery[i]["ResourceID"].ToString());
			dbins.Values("BASEDATE",CorrectDate(baseDate));
			
			// Only RunBase Y keeps the row's count, tolerance and item group; any other value,
			// including empty, stores N with zero counts and no item group. The counters start at
			// zero in both cases.
			if (runBase == "Y")
			{
				dbins.Values("RUNBASE","Y");
				dbins.Values("PMCOUNT",pmCount);
				dbins.Values("TOLERANCECOUNT",tolerance);
				dbins.Values("PM_ITEMGROUP_SID",pmItemGroupSid);
				dbins.Values("ACCUMULATECOUNT","0");
				dbins.Values("TOTALCOUNT","0");
			}
			else 
			{
				dbins.Values("RUNBASE","N");
				dbins.Values("PMCOUNT","0");
				dbins.Values("TOLERANCECOUNT","0");
				dbins.Values("PM_ITEMGROUP_SID","");
				dbins.Values("ACCUMULATECOUNT","0");
				dbins.Values("TOTALCOUNT","0");
			}

			dbins.Values("PMTOTALCOUNT","0");

			dbins.Values("ALM_TYPE_SID",dvQuery[i]["ALM_TYPE_SID"].ToString());
			dbins.Values("SEC_RIGHT_SID",dvQuery[i]["SEC_RIGHT_SID"].ToString());
			
			// A new row starts with TAG 1, which UpdateBaseDate later reads and increases.
			dbins.Values("TAG","1");
			dbins.Values("USERID",User.Identity.Name);
			dbins.Values("UPDATETIME",Query.GetStoreProc(STORE_PROC.SYSDATETIME));
			
			// The code stored by QueryData maps to EQP, TOOL or CAR; the group and type codes of
			// one kind share a value.
			switch(Session["PMBaseResourceType"].ToString())
			{
				case "EG":
				case "ET":
					dbins.Values("RESOURCETYPE","EQP");
					break;
				case "TG":
				case "TT":
					dbins.Values("RESOURCETYPE","TOOL");
					break;
				case "CG":
				case "CT":
					dbins.Values("RESOURCETYPE","CAR");
					break;
			}
			
			sql = dbins.GetSql();
			Query.DoTransaction(sql);

			// The view row is brought in line with what was written, and AcceptChanges marks it
			// unchanged; all database writes go through explicit SQL, not through the table's
			// change tracking.
			dvQuery[i].BeginEdit();
			dvQuery[i]["PM_BASE_SID"] = pmBaseSid;
			dvQuery[i]["TAG"] = 1;
			dvQuery[i]["BaseDate"] = CorrectDate(baseDate);
			if (runBase == "Y")
			{
				dvQuery[i]["RunBase"] = "Y";
				dvQuery[i]["PMCount"] = pmCount.Trim();
				dvQuery[i]["ToleranceCount"] = tolerance;
				dvQuery[i]["pm_itemgroup_sid"] = pmItemGroupSid;
			}
			else
			{
				dvQuery[i]["RunBase"] = "N";
				dvQuery[i]["PMCount"] = 0;
				dvQuery[i]["ToleranceCount"] = 0;
				dvQuery[i]["pm_itemgroup_sid"] = "";
			}
			dvQuery[i]["AccumulateCount"] = 0;
			dvQuery[i].EndEdit();

			dvQuery.Table.AcceptChanges();			
		}

		/// <summary>
		/// Sends the update of the existing row and one history statement from PmBaseRec in a
		/// single DoTransaction call, together with the row's current TAG and key. TAG becomes
		/// IncreaseTag of the old value in both the table and the view, so the next save passes the
		/// new value.
		/// </summary>
		private void UpdateBaseDate(int i)
		{
			try
			{
				// hisTime is taken once and stamps the history record; UPDATETIME gets its own
				// call below.
				string hisTime = Query.GetStoreProc(STORE_PROC.SYSDATETIME);
				
				string baseDate = System.Convert.ToString(dvQuery[i]["BaseDate"]);
				string runBase  = System.Convert.ToString(dvQuery[i]["RunBase"]);
				string pmCount  = System.Convert.ToString(dvQuery[i]["PMCount"]);
				string tolerance  = System.Convert.ToString(dvQuery[i]["TOLERANCECOUNT"]);
				string pmItemGroupSid  = System.Convert.ToString(dvQuery[i]["PM_ITEMGROUP_SID"]);
				string alm_type_sid = 	System.Convert.ToString(dvQuery[i]["ALM_TYPE_SID"]);
				string sec_right_sid = 	System.Convert.ToString(dvQuery[i]["SEC_RIGHT_SID"]);
				string tag = dvQuery[i]["TAG"].ToString();

				ArrayList list = new ArrayList();
				//Assign to DbHelper
				DbUpdate dbupd = new DbUpdate("MES_PM_BASE","PM_BASE_SID",dvQuery[i]["PM_BASE_SID"].ToString());
				dbupd.Set("BASEDATE",CorrectDate(baseDate));
				// Same RunBase rule as InsertBaseDate, except that the accumulated and total
				// counters are left as they are.
				if (runBase == "Y")
				{
					dbupd.Set("RUNBASE","Y");
					dbupd.Set("PMCOUNT",pmCount);
					dbupd.Set("TOLERANCECOUNT",tolerance);
					dbupd.Set("PM_ITEMGROUP_SID",pmItemGroupSid);
				}
				else 
				{
					dbupd.Set("RUNBASE","N");
					dbupd.Set("PMCOUNT","0");
					dbupd.Set("TOLERANCECOUNT","0");
					dbupd.Set("PM_ITEMGROUP_SID","");
				}
				dbupd.Set("ALM_TYPE_SID",alm_type_sid);
				dbupd.Set("SEC_RIGHT_SID",sec_right_sid);
				dbupd.Set("USERID",User.Identity.Name);
				dbupd.Set("UPDATETIME",Query.GetStoreProc(STORE_PROC.SYSDATETIME));
				dbupd.Set("TAG",Query.IncreaseTag(tag));

				sql = dbupd.GetSql();
				list.Add(sql);

				quaroLix.Data.Schema.PmBaseRec pmBaseRec = new quaroLix.Data.Schema.PmBaseRec(dvQuery[i]["PM_BASE_SID"].ToString(), Query);
				// Only the first statement from GetInsertHistSqls is used.
				string[] hisSql = pmBaseRec.GetInsertHistSqls(User.Identity.Name, hisTime);
				list.Add(hisSql[0]);
			
				if (list.Count == 0)
					return;
			
				list.TrimToSize();
				string[] finalSql = new string[list.Count+1];
				for(int j=0;j<list.Count;j++)
					finalSql.SetValue(Convert.ToString(list[j]),j);
			
			
				//Execute Sql
				Query.DoTransaction(tag,
					"MES_PM_BASE",
					"PM_BASE_SID",
					dvQuery[i]["PM_BASE_SID"].ToString(),
					finalSql);

				//Update the modify record to dvQuery
				dvQuery[i].BeginEdit();
				dvQuery[i]["TAG"] = Query.IncreaseTag(tag);
				dvQuery[i]["BASEDATE"] = CorrectDate(baseDate);
				if (runBase == "Y")
				{
					dvQuery[i]["RUNBASE"] = "Y";
					dvQuery[i]["PMCOUNT"] = pmCount;
					dvQuery[i]["TOLERANCECOUNT"] = tolerance;
					dvQuery[i]["PM_ITEMGROUP_SID"] = pmItemGroupSid;
				}
				else
				{
					dvQuery[i]["RUNBASE"] = "N";
					dvQuery[i]["PMCOUNT"] = "0";
					dvQuery[i]["TOLERANCECOUNT"] = "0";
					dvQuery[i]["PM_ITEMGROUP_SID"] = "";
				}
				dvQuery[i]["TAG"] = Query.IncreaseTag(tag);

				dvQuery[i].EndEdit();
				dvQuery.Table.AcceptChanges();
			}
			catch(Exception exp)
			{
				// A failure is recorded rather than thrown, so the save loop goes on with the next
				// rows. Each entry is the message, a space, the 1-based view position, a dot and
				// the resource name, with no separator between entries; a failure on view row 3
				// appends the message, then 3. and the name.
				ErrorMsg = ErrorMsg+exp.Message+" "+(i+1).ToString()+"."+dvQuery[i]["ResourceName"].ToString();
			}
		}

		/// <summary>
		/// Copies the base dates typed on the shown page into dvQuery's table; it runs before
		/// paging, sorting and saving, because the grid holds boxes only for the shown page.
		/// </summary>
		private void SaveToDataView()
		{
			try 
			{
				// DataSetIndex is the item's position in the view the grid was bound to, which may
				// be sorted. The rows of the shown page are all taken before the writes, as a
				// write to the sort column moves rows in the view.
				itemRows = new DataRow[dgdQuery.Items.Count];
				for(int i=0; i<dgdQuery.Items.Count; i++)
					itemRows[i] = dvQuery[dgdQuery.Items[i].DataSetIndex].Row;
				for(int i=0; i<dgdQuery.Items.Count; i++)
				{
					// A row's table position does not change when rows move in a sorted view, so
					// the writes below reach the right rows.
					int dvIndex = dvQuery.Table.Rows.IndexOf(itemRows[i]);

					TextBox ctl = (TextBox)dgdQuery.Items[i].Cells[2].Controls[1];
					// A valid date is stored in the form CorrectDate gives, as the save loop writes it,
					// so no row moves in a view sorted by it; ChkAllData refuses any other text.
					string baseDate = CorrectDate(ctl.Text);
					// Invalid text is stored as typed rather than as the -1 marker;
					// dgdQuery_ItemDataBound reports it when the row is bound again.
					dvQuery.Table.Rows[dvIndex]["BASEDATE"] = baseDate == "-1" ? ctl.Text : baseDate;
				}

				// Marks the copied values as unchanged; nothing here writes to the database.
				dvQuery.Table.AcceptChanges();
			}
			catch (Exception exp)
			{
				throw new Exception(exp.Message);
			}
		}

		/// <summary>
		/// Changing the type empties the grid and reloads the groups but keeps dvQuery, so a save
		/// still works on the rows from the last query.
		/// </summary>
		private void ddlResourceType_SelectedIndexChanged(System.Object sender, System.EventArgs e)
		{
			try
			{
				dgdQuery.DataSource = null;
				dgdQuery.DataBind();
				GetResourceGroupInfo(sender,e);
			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
		}

		/// <summary>
		/// Enables the five run settings of a grid row unless that row's radio button at control
		/// index 3 of cell 3 is checked. The sender's Parent.Parent must be the DataGridItem, and
		/// the cell and control positions must match the grid template.
		/// </summary>
		private void RunBaseCheckedChange(RadioButton checkedButton)
		{
			DataGridItem dgItem = (DataGridItem)checkedButton.Parent.Parent;

			TextBox pmCount = (TextBox)dgItem.Cells[4].Controls[1];
			TextBox tolerance = (TextBox)dgItem.Cells[5].Controls[1];

			DropDownList itemSet = (DropDownList)dgItem.Cells[6].Controls[1];
			DropDownList almGroup = (DropDownList)dgItem.Cells[7].Controls[1];
			DropDownList secRight = (DropDownList)dgItem.Cells[8].Controls[1];

			RadioButton runBaseN = (RadioButton)dgItem.Cells[3].Controls[3];

			if (runBaseN.Checked == true)
			{
				pmCount.Enabled = false;
				tolerance.Enabled = false;
				itemSet.Enabled = false;
				almGroup.Enabled = false;
				secRight.Enabled = false;
			}
			else
			{
				pmCount.Enabled = true;
				tolerance.Enabled = true;
				itemSet.Enabled = true;
				almGroup.Enabled = true;
				secRight.Enabled = true;
			}
		}

		/// <summary>
		/// Serves the query button, a group change and the reload after a successful save. A
		/// missing group is reported with ERR-00004, naming the group label, before QueryData can
		/// read it.
		/// </summary>
		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (ddlResourceGroup.SelectedItem == null)
					throw new Exception(Query.GetMessageString("ERR-00004", new string[] { _UIFace.GetFaceString("lblResourceGroup") }));

				QueryData();
			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
		}

		/// <summary>
		/// Order matters: SaveToDataView fills itemRows and copies the page's dates, ChkAllData
		/// then refuses a bad date on the shown page before anything is written, and the loop
		/// writes every row of the view, not only the shown page.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			ErrorMsg = "";
			try
			{
				if (dvQuery == null) return;

				//save all changes to dataview
				SaveToDataView();

				//check the BaseDate
				ChkAllData();

				for(int i=0; i<dvQuery.Count; i++)
				{
					string sid = dvQuery[i]["PM_BASE_SID"].ToString();

					// PM_BASE_SID of a row never saved is DBNull, whose ToString is empty, so that
					// row is inserted; rows with a key are updated.
					if (sid == "" || sid == null)
						InsertBaseDate(i);
					else
						UpdateBaseDate(i);
				}

				// On success the query runs again, reloading the grid from the database at page 0;
				// on failure the collected messages are shown and dvQuery keeps the in-memory
				// values of the rows that did save.
				if (ErrorMsg == "")
				{
					lblStatus.Text = Query.GetMessageString("INF-00002", new string[] { "" });
					btnQuery_Click(sender,e);
				}
				else
					throw new Exception(ErrorMsg);
			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
		}

		/// <summary>
		/// Numbers each data row from DataSetIndex, so numbering runs on across pages, and shows
		/// its base date in CorrectDate's form, with a blank date giving an empty box. A rejected
		/// date is reported with ERR-00005 and leaves the box as the template bound it; the catch
		/// is per item, so binding continues.
		/// </summary>
		private void dgdQuery_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{
				if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
					if (dvQuery != null)
				{
					Label indexLabel = (Label)e.Item.Cells[0].Controls[1];
					indexLabel.Text = System.Convert.ToString(e.Item.DataSetIndex+1);

					string baseDate = CorrectDate(dvQuery[e.Item.DataSetIndex]["BASEDATE"].ToString());

					if (baseDate != "-1")
						((TextBox)e.Item.Cells[2].Controls[1]).Text = baseDate;
					else
						throw new Exception(Query.GetMessageString("ERR-00005", new string[] { _UIFace.GetFaceString("colBaseDate") }));
				}

			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}

		}

		/// <summary>
		/// Saves the shown page's dates before rebinding, then caps the target page at
		/// (Count-1)/PageSize: with 25 rows and a page size of 10 the last index is 2, and with no
		/// rows integer division gives 0.
		/// </summary>
		private void dgdQuery_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{ 
			try 
			{ 
				dgdQuery.EditItemIndex = -1;

				SaveToDataView();

				if (e.NewPageIndex > (dvQuery.Count-1)/dgdQuery.PageSize)
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1)/dgdQuery.PageSize;
				else
					dgdQuery.CurrentPageIndex = e.NewPageIndex;
				
				dgdQuery.DataSource = dvQuery; 
				dgdQuery.DataBind(); 
			} 
			catch(Exception exp) 
			{ 
				Display.SetErrMessage(exp.Message,lblStatus);
			} 
		}

		/// <summary>
		/// Errors from the base class's ShowPageTotal are shown in the status label, as in the
		/// other handlers.
		/// </summary>
		private void dgdQuery_PreRender(object sender, System.EventArgs e)
		{
			try
			{
				ShowPageTotal(dgdQuery);
			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
		}

		/// <summary>
		/// Setting Sort reorders dvQuery in place; DataSetIndex, the save loop's index and
		/// UpdateBaseDate's row numbers all follow that order afterwards, while a new query builds
		/// a new view with no sort.
		/// </summary>
		private void dgdQuery_SortCommand(object source, DataGridSortCommandEventArgs e)
		{
			dgdQuery.EditItemIndex = -1;
			// The page's edits are copied into dvQuery before sorting, as before paging.
			SaveToDataView();

			dvQuery.Sort = e.SortExpression;
			dgdQuery.DataSource = dvQuery;

			dgdQuery.DataBind();
		}

		private void dgdQuery_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{
				if (e.Item.ItemType == ListItemType.Item ||
					e.Item.ItemType == ListItemType.AlternatingItem)
				{

				}
				else if (e.Item.ItemType == ListItemType.Footer)
				{
				}

			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
		}

		/// <summary>
		/// Runs on Init, before Page_Load, so _freName is set for the right check there; the title
		/// label keeps its text when GetFunName returns an empty string.
		/// </summary>
		private void PMBase_Init(object sender, System.EventArgs e)
		{
			try
			{
				_freName = "PMBase";
				_freTitle = GetFunName(_freName,CultureName);
				if (_freTitle != "") lblFunName.Text = _freTitle;
				
			}
			catch (Exception exp)
			{
				Display.SetErrMessage(exp.Message,lblStatus);
			}
		}
	}
}
