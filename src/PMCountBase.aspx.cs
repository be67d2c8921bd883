/*
 * Lets a user set up preventive-maintenance count bases for the equipment, tools or carriers in
 * one chosen group or type, and store them in MES_PM_BASE. Choosing a resource type fills the
 * group list. Choosing a group, or pressing query, loads the matching resources into dvQuery and
 * binds them to the grid, where ItemDataBound fills each row's count, tolerance, item group,
 * module and alarm type. Paging, sorting and saving first copy the shown page's edits back into
 * dvQuery. Save then validates that page and inserts or updates one MES_PM_BASE row for each row
 * of dvQuery. Session["PMBaseResourceType"] carries the type code from the query to later saves.
 */
using System;
using WipReference;
using System.Data;
using quaroLix.Data.Schema;
using System.Web.UI.WebControls;
using System.Web.UI;
using quaroLix.Resource;
using System.Collections;
using quaroLix.Data;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// Grid page whose inherited members (dvQuery, Query, _UIFace, _freName, ShowPageTotal) hold
	/// the result set and database access used by every handler here.
	/// </summary>
	public class PMCountBase : quaroLix.Utility.web.FRE.FREGridDataPage
	{
		/// <summary>
		/// Each handler's catch writes its message here through Display.SetErrMessage, and a save
		/// that succeeds writes INF-00002 here.
		/// </summary>
		protected Label lblStatus;

		protected TextBox ttbTag;

		protected Button btnQuery;

		protected Button btnSave;

		protected Label lblFunName;

		protected DropDownList ddlResourceType;

		protected Label lblResourceType;

		protected Label lblResourceGroup;

		protected DropDownList ddlResourceGroup;

		protected Button Button1;

		protected RadioButton RadioButton3;

		protected DataGrid dgdQuery;

		/// <summary>
		/// Holds the text of the latest query or write built by any method here. It is shared
		/// rather than local, so its value depends on which method ran last.
		/// </summary>
		private string sql;

		/// <summary>
		/// Set to empty at the start of each save. UpdateBaseDate appends one entry per failed row
		/// so the loop can go on, and any text left after the loop fails the save.
		/// </summary>
		private string ErrorMsg;

		// The table row of each grid item on the page, taken by SaveToDataView before its writes.
		private DataRow[] itemRows;

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// _freName is set in PMCountBase_Init, which runs on Init before Load, so this
				// check sees this page's function name.
				if (!Query.ChkSysUserRight(User.Identity.Name,_freName))
				{
					// A user without the right has the top window sent to the application's
					// Default.aspx, and the response ends, so nothing below runs.
					Response.Write("<script>window.open('"+ Request.ApplicationPath +"/Default.aspx','_top')</script>");
					Response.End();
					return;
				}
				if(!IsPostBack)
				{
					// On the first request any earlier result set is dropped and the type list is
					// built, which also loads the group list.
					dvQuery=null;
					ResourceTypeSetup(sender,e);				
				}
				else
				{
					// On postback the grid gets its source back without a DataBind, so the paging,
					// sorting and saving handlers can work from dvQuery.
					dgdQuery.DataSource = dvQuery;
				}
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
			finally
			{
				// Control text is set only on the first request. Later requests keep the texts
				// held in view state.
				if (!IsPostBack)
				_UIFace.SetPageControlText(this);
			}	

		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent must run before base.OnInit, because base.OnInit raises Init,
			// and PMCountBase_Init is subscribed only inside InitializeComponent.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgdQuery.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemCreated);
			this.dgdQuery.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.PreRender += new System.EventHandler(this.dgdQuery_PreRender);
			this.dgdQuery.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgdQuery_SortCommand);
			this.dgdQuery.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
			this.ddlResourceType.SelectedIndexChanged += new System.EventHandler(this.ddlResourceType_SelectedIndexChanged);
			this.ddlResourceGroup.SelectedIndexChanged += new System.EventHandler(this.btnQuery_Click);
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.PMCountBase_Init);

		}
		#endregion

		private void ResourceTypeSetup(object sender, System.EventArgs e)
		{
			try
			{
				ddlResourceType.Items.Clear();
				ddlResourceType.Items.Add("EQP GROUP");
				// Each item's value is the two-letter code that GetResourceGroupInfo, QueryData
				// and InsertBaseDate switch on.
				ddlResourceType.Items.FindByText("EQP GROUP").Value="EG";
				ddlResourceType.Items.Add("EQP TYPE");
				ddlResourceType.Items.FindByText("EQP TYPE").Value="ET";
				ddlResourceType.Items.Add("TOOL GROUP");
				ddlResourceType.Items.FindByText("TOOL GROUP").Value="TG";
				ddlResourceType.Items.Add("TOOL TYPE");
				ddlResourceType.Items.FindByText("TOOL TYPE").Value="TT";
				// Loads the group list for the selected type. On a freshly filled list nothing has
				// been chosen, so the first item, EQP GROUP, counts as selected.
				ddlResourceType_SelectedIndexChanged(sender,e);      
				ddlResourceType.Items.Add("CAR GROUP");
				ddlResourceType.Items.FindByText("CAR GROUP").Value="CG";
				ddlResourceType.Items.Add("CAR TYPE");
				ddlResourceType.Items.FindByText("CAR TYPE").Value="CT";
				// Runs the same load again after the carrier items are added, while the first item
				// is still the selection.
				ddlResourceType_SelectedIndexChanged(sender,e);    
			}
			catch(Exception Exp)
            {
                Display.SetErrMessage(Exp.Message,lblStatus);
            }
		}

		private void GetResourceGroupInfo(object sender, System.EventArgs e)
		{
			try
			{
				ddlResourceGroup.Items.Clear();

				// Each query returns a SID column, used as the item value, and a RESOURCEGROUP
				// column, used as the text. The SID chosen in this list is later passed into
				// QueryData's record.
				switch(ddlResourceType.SelectedItem.Value)
				{
					case "EG":
						sql=  "SELECT DISTINCT  EQP_GROUP_SID SID,GROUPNAME RESOURCEGROUP "+ 
							" FROM MES_EQP_GROUP"+
							" ORDER BY GROUPNAME";
						break;
					case "ET":
						sql=  "SELECT DISTINCT  EQP_TYPE_SID SID,TYPE RESOURCEGROUP "+ 
							" FROM MES_EQP_TYPE"+
							" ORDER BY TYPE";
						break;
					case "TG":
						sql=  "SELECT DISTINCT  TOOL_GROUP_SID SID,GROUPNAME RESOURCEGROUP "+ 
							" FROM MES_TOOL_GROUP"+
							" ORDER BY GROUPNAME";
						break;
					case "TT":
						sql=  "SELECT DISTINCT  TOOL_TYPE_SID SID,TYPE RESOURCEGROUP "+ 
							" FROM MES_TOOL_TYPE"+
							" ORDER BY TYPE";
						break;
					case "CG":
						sql=  "SELECT DISTINCT  CMS_GROUP_SID SID,GROUPNAME RESOURCEGROUP "+ 
							" FROM MES_CMS_GROUP"+
							" ORDER BY GROUPNAME";
						break;
					case "CT":
						sql=  "SELECT DISTINCT  CMS_TYPE_SID SID,TYPE RESOURCEGROUP "+ 
							" FROM MES_CMS_TYPE"+
							" ORDER BY TYPE";
						break;
				}
				DataView dv = Query.DoQuery(sql);
				// With no result the group list stays empty after the Clear above, and the
				// INF-00001 message is shown in lblStatus.
				if(dv!=null)
				{
					ddlResourceGroup.DataSource=dv;
					ddlResourceGroup.DataValueField="SID";
					ddlResourceGroup.DataTextField="ResourceGroup";
					ddlResourceGroup.DataBind();
				}
				else
					throw new Exception(Query.GetMessageString("INF-00001"));
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}

		/// <summary>
		/// Normalizes a date string for storage. Blank or whitespace gives an empty string, a value
		/// that parses is rewritten as a four-digit year, two-digit month and two-digit day, and
		/// any value that fails, null included, gives -1. The slash in the format is the current
		/// culture's date separator.
		/// </summary>
		private string CorrectDate(string date)
		{
			try
			{
				if(date.Trim()=="")
					return "";
				DateTime dt=DateTime.Parse(date);
				return string.Format("{0:yyyy/MM/dd}",dt);
			}
			catch
			{
				return "-1";
			}  
		}

		/// <summary>
		/// Checks only the items of the page now shown and reads their controls, not dvQuery. It
		/// needs itemRows filled by SaveToDataView for these same items. A negative count fails. A
		/// positive count needs a whole-number tolerance and a chosen item group. A blank or zero
		/// count passes with no further check.
		/// </summary>
		private void ChkAllData()
		{
			try
			{
				for (int i=0;i<dgdQuery.Items.Count;i++)
				{
					string ttbCount =((TextBox)(dgdQuery.Items[i].Cells[2].Controls[1])).Text.Trim();
					string ttbTolerance =((TextBox)(dgdQuery.Items[i].Cells[3].Controls[1])).Text;
					string ddlPMItemGroup =((DropDownList)dgdQuery.Items[i].Cells[4].Controls[1]).SelectedItem.Value;

					//START	ErrorMsg 判斷 "PMItemGroup" 不可為空 若PMCount有值
						if (ttbCount.Length >0 && Convert.ToInt32(ttbCount) < 0)
						{
							throw new Exception(Query.GetMessageString("ERR-00027",_UIFace.GetFaceString("colPMCount"),"0"));
						}
						if(ttbCount.Length >0 && Convert.ToInt32(ttbCount) > 0)
						{
							//START		PM公差 不得為非數字判斷
							try
							{
								Convert.ToInt32(ttbTolerance);
							}
							catch
							{
								throw new Exception(Query.GetMessageString("ERR-00005",_UIFace.GetFaceString("colToleranceCount")));
							}
							//END		PM公差 不得為非數字判斷
							if(ddlPMItemGroup == null || ddlPMItemGroup.Trim() =="")
							{
								// The row number and name are those of the item's row, on any page
								// and in any sort.
								ErrorMsg = (dgdQuery.Items[i].DataSetIndex+1).ToString()+"."+
									itemRows[i]["ResourceName"].ToString()
									+" "+_UIFace.GetFaceString("colPMItemGroup");
								// For example, the first item on the second page, with ten items
								// per page and nothing chosen in its group list, is reported as
								// 11. followed by its resource name and the group column caption.
								throw new Exception(Query.GetMessageString("ERR-00004",ErrorMsg));
							}
						}
					//END		ErrorMsg 判斷 "PMItemGroup" 不可為空 若PMCount有值
					
				}
			}
			catch(Exception e)
			{
				// Only the message is passed on. btnSave_Click shows it, and no row is written,
				// because the writes come after this check.
				throw new Exception(e.Message);
			}
		}

		private void QueryData()
		{
			if(ddlResourceType.SelectedItem==null||ddlResourceType.SelectedItem.Value==""||ddlResourceType.SelectedItem.Value==null)
				throw new Exception(Query.GetMessageString("INF-00001"));
			// The code is kept in session because InsertBaseDate reads it on a later postback to
			// set RESOURCETYPE. A save therefore uses the type of the last query, not the current
			// list selection.
			Session["PMBaseResourceType"]=ddlResourceType.SelectedItem.Value;

			switch(Session["PMBaseResourceType"].ToString()) //Pm Base Resource ID
			{
				// The group codes pass a link table as an extra argument, while the type codes
				// (ET, TT, CT) pass only the type column on the resource table. The record builds
				// QuerySql from these arguments.
				case "EG":
					PmBaseDataRecord	pmRec01	  = new PmBaseDataRecord(
						"EQP_EQP_SID",
						"EQUIPMENT",
						"MES_EQP_EQP",
						"EQP_GROUP_SID",
						ddlResourceGroup.SelectedItem.Value,
						"MES_EQP_GROUP_EQP",
						Query.DbType);
					sql=pmRec01.QuerySql;
					break;
				case "ET":
					PmBaseDataRecord	pmRec02   = new PmBaseDataRecord(
						"EQP_EQP_SID",
						"EQUIPMENT",
						"MES_EQP_EQP",
						"EQP_TYPE_SID",
						ddlResourceGroup.SelectedItem.Value,
						Query.DbType);
					sql=pmRec02.QuerySql;
					break;
				case "TG":
					PmBaseDataRecord	pmRec03   = new PmBaseDataRecord(
						"TOOL_MAST_SID",
						"TOOLNAME",
						"MES_TOOL_MAST",
						"TOOL_GROUP_SID",
						ddlResourceGroup.SelectedItem.Value,
						"MES_TOOL_GROUP_TOOL",
						Query.DbType);
					sql=pmRec03.QuerySql;
					break;
				case "TT":
					PmBaseDataRecord	pmRec04   = new PmBaseDataRecord(
						"TOOL_MAST_SID",
						"TOOLNAME",
						"MES_TOOL_MAST",
						"TOOL_TYPE_SID",
						ddlResourceGroup.SelectedItem.Value,
						Query.DbType);
					sql=pmRec04.QuerySql;
					break;
				case "CG":
					PmBaseDataRecord	pmRec05   = new PmBaseDataRecord(
						"CMS_CAR_SID",
						"CARRIERNO",
						"MES_CMS_CAR",
						"CMS_GROUP_SID",
						ddlResourceGroup.SelectedItem.Value,
						"MES_CMS_GROUP_CAR",
						Query.DbType);
					sql=pmRec05.QuerySql;
					break;
				case "CT":
					PmBaseDataRecord	pmRec06   = new PmBaseDataRecord(
						"CMS_CAR_SID",
						"CARRIERNO",
						"MES_CMS_CAR",
						"CMS_TYPE_SID",
						ddlResourceGroup.SelectedItem.Value,
						Query.DbType);
					sql=pmRec06.QuerySql;
					break;
			}

			// The result becomes the grid's shared source, which Page_Load, paging, sorting and
			// saving read back on later postbacks.
			dvQuery= Query.DoQuery(sql);	
			if(dvQuery==null)
			{
				dgdQuery.DataSource=null;
				dgdQuery.DataBind();
				return ;
			}
			else
			{
				// This fills the group lists of the items left from the previous bind. The
				// DataBind below rebuilds the items, and ItemDataBound fills each new item's list.
				ShowPMItemGroup();
				this.ttbTag.Text = "";

				dgdQuery.DataSource=dvQuery;
				// A new query always starts at the first page.
				dgdQuery.CurrentPageIndex=0;
				dgdQuery.DataBind();
			}
		}

		private void InsertBaseDate(int i)
		{
			// A new key is fetched first. It is written to MES_PM_BASE and also stored back in the
			// row, so the next save takes the update path for this row.
			string sPm_Base_Sid = Query.GetStoreProc(STORE_PROC.GET_SID);

			//STEP-1. 抓取 Resource ID Col By dvQuery
				string ttbDate	= System.Convert.ToString(this.dvQuery[i]["BaseDate"]);
				// All values come from dvQuery row i in view order, not from the grid controls, so
				// SaveToDataView must already have copied the edits in.
				string ddlRunBa = System.Convert.ToString(this.dvQuery[i]["RunBase"]);
				string ttbCount = System.Convert.ToString(this.dvQuery[i]["PMCount"]);
				string ttbTolerance = System.Convert.ToString(this.dvQuery[i]["ToleranceCount"]);
				string ddlPMItemGroup = System.Convert.ToString(this.dvQuery[i]["PM_ITEMGROUP_SID"]);

			//STEP-2. 開始新增 MES_PM_BASE Col
				DbInsert dbSql = new DbInsert("MES_PM_BASE");
				dbSql.Values("PM_BASE_SID",sPm_Base_Sid);
				dbSql.Values("RESOURCEID",this.dvQuery[i]["ResourceID"].ToString());

				dbSql.Values("BASEDATE",CorrectDate(ttbDate));
				// ttbCount is blank on the rows of pages never shown, which SaveToDataView does not
				// fill. A count above 0 turns the base on. Otherwise, blank included, every counter
				// is written as 0 and the item group is left empty.
				if (ttbCount != "" && System.Convert.ToInt32(ttbCount)> 0)
				{
					dbSql.Values("RUNBASE","Y");
					dbSql.Values("PMCOUNT",ttbCount);
					dbSql.Values("TOLERANCECOUNT",ttbTolerance);
					dbSql.Values("PM_ITEMGROUP_SID",ddlPMItemGroup);
					dbSql.Values("ACCUMULATECOUNT","0");
					dbSql.Values("TOTALCOUNT","0");
				}
				else
				{
					 dbSql.Values("RUNBASE","N");
					 dbSql.Values("PMCOUNT","0");
					 dbSql.Values("TOLERANCECOUNT","0");
					 dbSql.Values("PM_ITEMGROUP_SID","");
					 dbSql.Values("ACCUMULATECOUNT","0");
					 dbSql.Values("TOTALCOUNT","0");					
				}
				dbSql.Values("PMTOTALCOUNT","0");
				dbSql.Values("ALM_TYPE_SID",this.dvQuery[i]["ALM_TYPE_SID"].ToString());
				dbSql.Values("SEC_RIGHT_SID",this.dvQuery[i]["SEC_RIGHT_SID"].ToString());
				dbSql.Values("TAG","1");
				dbSql.Values("USERID",User.Identity.Name);
			
				dbSql.Values("UPDATETIME",Query.GetStoreProc(STORE_PROC.GET_DATETIME));
			
			// RESOURCETYPE follows the session code stored by QueryData: EG and ET give EQP, TG
			// and TT give TOOL, CG and CT give CAR.
			switch(Session["PMBaseResourceType"].ToString())
			{
				case "EG":
				case "ET":
					dbSql.Values("RESOURCETYPE","EQP");
					break;
				case "TG":
				case "TT":
					dbSql.Values("RESOURCETYPE","TOOL");
					break;
				case "CG":
				case "CT":
					dbSql.Values("RESOURCETYPE","CAR");
					break;
			} 
				sql = dbSql.GetSql();
				// Nothing here catches a failure, so a failed insert ends the whole save loop in
				// btnSave_Click, and rows written before it stay written.
				Query.DoTransaction(sql);
			
				this.dvQuery[i].BeginEdit();
					this.dvQuery[i]["PM_BASE_SID"] = sPm_Base_Sid;
					this.dvQuery[i]["TAG"]=1;
					this.dvQuery[i]["BaseDate"] = CorrectDate(ttbDate);
					if (ddlRunBa == "Y")
					{
						this.dvQuery[i]["RunBase"] = "Y";
						this.dvQuery[i]["PMCount"] = ttbCount.Trim();   
						this.dvQuery[i]["ToleranceCount"] = ttbTolerance;
						this.dvQuery[i]["pm_itemgroup_sid"] = ddlPMItemGroup;
					}
					else
					{
						this.dvQuery[i]["RunBase"] = "N";
						this.dvQuery[i]["PMCount"] = 0;
						this.dvQuery[i]["ToleranceCount"] = 0;
						this.dvQuery[i]["pm_itemgroup_sid"] = "";
					}
					this.dvQuery[i]["AccumulateCount"] =0;
				this.dvQuery[i].EndEdit();
				// Accepting after each row leaves no pending changes in the table between one row
				// and the next.
				this.dvQuery.Table.AcceptChanges();

		}

		/// <summary>
		/// Updates the existing MES_PM_BASE row for dvQuery row i and adds history in one
		/// transaction, then copies the new values and tag into the row. Unlike InsertBaseDate it
		/// catches every failure and appends it to ErrorMsg as the message, a space, i+1, a dot and
		/// the resource name, so btnSave_Click moves on. A failure on the fifth row, for example,
		/// appends its message followed by 5. and that row's name.
		/// </summary>
		private void UpdateBaseDate(int i)
		{
			try
			{
				// sRecTime is read once and used as the history time, while UPDATETIME below asks
				// the database again.
				string sRecTime = Query.GetStoreProc(STORE_PROC.GET_DATETIME);

				//Step-1.抓取 Resource ID Col By dvQuery
				string ttbDate	= System.Convert.ToString(this.dvQuery[i]["BaseDate"]);
				string ddlRunBa = System.Convert.ToString(this.dvQuery[i]["RunBase"]);
				string ttbCount = System.Convert.ToString(this.dvQuery[i]["PMCount"]);
				string ttbTolerance = System.Convert.ToString(this.dvQuery[i]["TOLERANCECOUNT"]);
				string ddlPMItemGroup = System.Convert.ToString(this.dvQuery[i]["PM_ITEMGROUP_SID"]);

				string strAlarm_Type = System.Convert.ToString(this.dvQuery[i]["ALM_TYPE_SID"]);
				string strSecRight = System.Convert.ToString(this.dvQuery[i]["SEC_RIGHT_SID"]);
				// This tag is the row's current version. The update writes IncreaseTag of it, and
				// the old value goes to DoTransaction together with the table, the key column and
				// the key.
				string tagPMBase = this.dvQuery[i]["TAG"].ToString();

				//Step-3.釋放新增 Sql
				ArrayList sqlList = new ArrayList();
				string[] insHist ;

				//STEP-4.開始建立 MES_PM_BASE sql
				DbUpdate dbSql = new DbUpdate("MES_PM_BASE", "PM_BASE_SID", this.dvQuery[i]["PM_BASE_SID"].ToString());

				dbSql.Set("BASEDATE",CorrectDate(ttbDate));
				// A count above 0 keeps the base running with its values. Otherwise RUNBASE is N
				// and the counters and group are cleared.
				if(System.Convert.ToInt32(ttbCount) > 0)
				{
					dbSql.Set("RUNBASE","Y");
					dbSql.Set("PMCOUNT",ttbCount);
					dbSql.Set("TOLERANCECOUNT",ttbTolerance);
					dbSql.Set("PM_ITEMGROUP_SID",ddlPMItemGroup);
				}
				else
				{
					dbSql.Set("RUNBASE","N");
					dbSql.Set("PMCOUNT","0");
					dbSql.Set("TOLERANCECOUNT","0");
					dbSql.Set("PM_ITEMGROUP_SID","");
				}
				dbSql.Set("ALM_TYPE_SID",strAlarm_Type);
				dbSql.Set("SEC_RIGHT_SID",strSecRight);

				dbSql.Set("USERID",User.Identity.Name);
				dbSql.Set("UPDATETIME",Query.GetStoreProc(STORE_PROC.GET_DATETIME));
				dbSql.Set("TAG",Query.IncreaseTag(tagPMBase));

				sql = dbSql.GetSql();
				sqlList.Add(sql);

				PmBaseRec	pmObj	=	new PmBaseRec(this.dvQuery[i]["PM_BASE_SID"].ToString(), this.Query);
				insHist = pmObj.GetInsertHistSqls(this.User.Identity.Name,sRecTime);			
				// Only the first of the history statements is added to the list.
				sqlList.Add(insHist[0]);
			
				if(sqlList.Count==0)
					return ;

				sqlList.TrimToSize();
				string[] AllSql =new string[sqlList.Count+1];
				// The statements are copied into a plain string array for DoTransaction, the
				// update first and the history second.
				for(int iA=0;iA<sqlList.Count;iA++)
					AllSql.SetValue(Convert.ToString(sqlList[iA]),iA);

				//STEP-5.開始在DB更新資料
				Query.DoTransaction(tagPMBase,"MES_PM_BASE","PM_BASE_SID",this.dvQuery[i]["PM_BASE_SID"].ToString(),AllSql);

				//STEP-6.開始更新 dataview tag1 & update
				this.dvQuery[i].BeginEdit();
				this.dvQuery[i]["TAG"]=Query.IncreaseTag(tagPMBase);
				this.dvQuery[i]["BASEDATE"]=CorrectDate(ttbDate);

				if (ddlRunBa == "Y")
				{
					this.dvQuery[i]["RUNBASE"]="Y";
					this.dvQuery[i]["PMCOUNT"] =ttbCount;
					this.dvQuery[i]["TOLERANCECOUNT"]=ttbTolerance;
					this.dvQuery[i]["PM_ITEMGROUP_SID"]=ddlPMItemGroup;
				}
				else
				{
					this.dvQuery[i]["RUNBASE"]="N";
					this.dvQuery[i]["PMCOUNT"]="0";
					this.dvQuery[i]["TOLERANCECOUNT"]="0";
					this.dvQuery[i]["PM_ITEMGROUP_SID"]="";
				}
				this.dvQuery[i]["TAG"]=Query.IncreaseTag(tagPMBase);				
				this.dvQuery[i].EndEdit();
				//STEP-7.更新DataView.
				this.dvQuery.Table.AcceptChanges();
			}
			catch (Exception e)
			{
				this.ErrorMsg = ErrorMsg + e.Message + " " + (i+1).ToString()+"."+ this.dvQuery[i]["ResourceName"].ToString();
			}	
		}

		/// <summary>
		/// Fills the item-group list of each grid item now present with the active version of every
		/// item group. One blank row, with all columns null, gives each list an empty choice. When
		/// sorted by GROUPNAME that row comes first, because a DataView sorts null before any
		/// value. ItemDataBound's SelectedIndex 0 and ChkAllData's empty check rely on that.
		/// </summary>
		private void ShowPMItemGroup()
		{
			sql =" SELECT A.GROUPNAME , A.PM_ITEMGROUP_SID "+
				" FROM MES_PM_ITEMGROUP_VER B ,MES_PM_ITEMGROUP A"+
				" WHERE A.PM_ITEMGROUP_SID = B.PM_ITEMGROUP_SID "+
				"  AND B.REVSTATE = 'ACTIVE' "+
				"  AND B.VERSION = A.ACTIVEVERSION";

			DataView dv = Query.DoQuery(sql);
			if(dv!=null)
			{
				dv.Table.Rows.Add(dv.Table.NewRow());
				dv.Table.AcceptChanges();

				for (int j=0 ; j< dgdQuery.Items.Count ;j++)
				{
					DropDownList ddlPM_ItemGroup = (DropDownList)(dgdQuery.Items[j].Cells[4].Controls[1]);

					dv.Sort ="GROUPNAME";
					ddlPM_ItemGroup.DataSource = dv ;
					ddlPM_ItemGroup.DataTextField= "GROUPNAME" ;
					ddlPM_ItemGroup.DataValueField= "PM_ITEMGROUP_SID" ;
					ddlPM_ItemGroup.DataBind();
				}
			}
		}

		/// <summary>
		/// Copies the edits on the page shown from the grid controls into the matching rows of
		/// dvQuery's table, so they survive paging, sorting and saving. It must run before
		/// ChkAllData, which reads itemRows.
		/// </summary>
		private void SaveToDataView()
		{
			try
			{
				// DataSetIndex is the item's position in the view the grid was bound to, which may
				// be sorted. The rows are all taken before the writes, as a write to the sort
				// column moves rows in the view.
				itemRows = new DataRow[dgdQuery.Items.Count];
				for(int i = 0;i < dgdQuery.Items.Count;i ++)
					itemRows[i] = dvQuery[dgdQuery.Items[i].DataSetIndex].Row;
				for(int i = 0;i < dgdQuery.Items.Count;i ++)
				{
					// dvIndex is the row's position in the table, which the view's sort does not
					// affect, so the writes below reach the right row even after earlier writes
					// reorder the view.
					int dvIndex = dvQuery.Table.Rows.IndexOf(itemRows[i]);
					TextBox tbCount = (TextBox)dgdQuery.Items[i].Cells[2].Controls[1];
					TextBox tbTolerance  = (TextBox)dgdQuery.Items[i].Cells[3].Controls[1];
					DropDownList ddlPM_Item_Group = (DropDownList)dgdQuery.Items[i].Cells[4].Controls[1];
					DropDownList ddlModule = (DropDownList)dgdQuery.Items[i].Cells[5].Controls[1];
					DropDownList ddlAlarm_Type = (DropDownList)dgdQuery.Items[i].Cells[6].Controls[1];

					//# Module 若為空值
					if(ddlModule.SelectedItem != null)
						dvQuery.Table.Rows[dvIndex]["SEC_RIGHT_SID"] = ddlModule.SelectedItem.Value;
					else
						dvQuery.Table.Rows[dvIndex]["SEC_RIGHT_SID"] =DBNull.Value;

					//# Alarm Type 若為空值
					if(ddlAlarm_Type.SelectedItem != null)
						dvQuery.Table.Rows[dvIndex]["ALM_TYPE_SID"] = ddlAlarm_Type.SelectedItem.Value;
					else
						dvQuery.Table.Rows[dvIndex]["ALM_TYPE_SID"] = DBNull.Value;

					// Every copied row is marked Y here. The database value is decided later from
					// the count alone.
					dvQuery.Table.Rows[dvIndex]["RUNBASE"] = "Y";

					// A blank count stores 0 for both count and tolerance, whatever the tolerance
					// box holds. Otherwise the count must be a whole number and the tolerance
					// non-blank and whole. The blank-tolerance error and an OverflowException for
					// a number that is too large are not FormatExceptions, so they pass the
					// catches with their own messages.
					if ((tbCount.Text == null || tbCount.Text == "") || tbCount.Text.Trim() == "")
					{
						dvQuery.Table.Rows[dvIndex]["PMCOUNT"] = 0;
						dvQuery.Table.Rows[dvIndex]["TOLERANCECOUNT"] = 0;
					}
					else
					{
						try
						{
							Convert.ToInt32(tbCount.Text);
						}
						catch(FormatException)
						{
							throw new FormatException(Query.GetMessageString("ERR-00005",_UIFace.GetFaceString("colPMCount")));
						}
						try
						{
							if(tbTolerance.Text.Trim() == "")
								throw new Exception(Query.GetMessageString("ERR-00021",_UIFace.GetFaceString("colToleranceCount")));
							Convert.ToInt32(tbTolerance.Text);
						}
						catch(FormatException)
						{
							throw new FormatException(Query.GetMessageString("ERR-00005",_UIFace.GetFaceString("colToleranceCount")));
						}
					
						// The texts are stored as typed, without trimming. Convert.ToInt32 above
						// accepts spaces around the digits.
						dvQuery.Table.Rows[dvIndex]["PMCOUNT"] = tbCount.Text;
						dvQuery.Table.Rows[dvIndex]["TOLERANCECOUNT"] = tbTolerance.Text;

					}						

				//##### CHECK & SET pm_itemgroup Start #####
					if(ddlPM_Item_Group.SelectedItem != null)
						dvQuery.Table.Rows[dvIndex]["PM_ITEMGROUP_SID"] = ddlPM_Item_Group.SelectedItem.Value;
				//##### CHECK & SET pm_itemgroup End #####

				}
				// If an earlier item's values were written before a later one failed, they stay in
				// the table. The exception skips only this AcceptChanges, not those writes.
				dvQuery.Table.AcceptChanges();

			}
			catch(Exception e)
			{
				throw new Exception(e.Message);
			}
		}
		
		/// <summary>
		/// Empties the grid and reloads the group list for the new type, but does not clear dvQuery
		/// itself.
		/// </summary>
		private void ddlResourceType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				dgdQuery.DataSource=null;
				dgdQuery.DataBind();
				GetResourceGroupInfo(sender,e);
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}

		/// <summary>
		/// Also runs when the group list changes, because InitializeComponent wires it to that
		/// event, so picking a group queries at once. With no group selected it shows ERR-00004
		/// naming the group label.
		/// </summary>
		private void btnQuery_Click(object sender,System.EventArgs e)
		{
			try
			{
				if(ddlResourceGroup.SelectedItem==null)
					throw new Exception(Query.GetMessageString("ERR-00004",_UIFace.GetFaceString("lblResourceGroup")));
				QueryData();			
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			ErrorMsg="";
			try
			{
				if(dvQuery==null)
					return ;
				// The order matters. SaveToDataView copies the page's edits and fills itemRows,
				// which ChkAllData needs, and both can throw before any database write.
				SaveToDataView();
				ChkAllData();
				
				// Walks every row of dvQuery in view order, not just the page shown. Rows without
				// a PM_BASE_SID get a new base, and the others are updated.
				for(int i=0;i<dvQuery.Count;i++)
				{
					string sPmBaseSID =	dvQuery[i]["PM_BASE_SID"].ToString();
					if(sPmBaseSID=="" || sPmBaseSID==null)
						InsertBaseDate(i);
					else
						UpdateBaseDate(i);
				}

				if(ErrorMsg=="")
				{
					lblStatus.Text=Query.GetMessageString("INF-00002","");
					// After a clean save the data is read again from the database, which also
					// sends the grid back to its first page.
					btnQuery_Click(sender,e);
				}
				else
					throw new Exception(ErrorMsg);
			}
			catch(Exception ee)
			{
				Display.SetErrMessage(ee.Message,lblStatus);
			}		
		}

		private void dgdQuery_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{			
				// Runs for data rows only, and only when a result set exists. DataSetIndex is the
				// item's index in dvQuery across pages, so the number, count and tolerance shown
				// come from that row. With ten items per page, the third item of page two shows
				// 13.
				if((e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem)&&dvQuery!=null)
				{
					((Label)(e.Item.Cells[0].Controls[1])).Text =System.Convert.ToString(e.Item.DataSetIndex+1);					
					DropDownList ddlPM_ItemGroup = (DropDownList)(e.Item.Cells[4].Controls[1]);
					DropDownList ddlAlmModule = (DropDownList)(e.Item.Cells[5].Controls[1]);
					DropDownList ddlAlarmType = (DropDownList)(e.Item.Cells[6].Controls[1]);

					((TextBox)(e.Item.Cells[2].Controls[1])).Text = dvQuery[e.Item.DataSetIndex]["PMCount"].ToString();
					((TextBox)(e.Item.Cells[3].Controls[1])).Text = dvQuery[e.Item.DataSetIndex]["ToleranceCount"].ToString();

					//#############  BINDING PM ITEM GROUP Start  #############
					sql =" SELECT A.GROUPNAME , A.PM_ITEMGROUP_SID "+
						" FROM MES_PM_ITEMGROUP_VER B ,MES_PM_ITEMGROUP A"+
						" WHERE A.PM_ITEMGROUP_SID = B.PM_ITEMGROUP_SID "+
						"  AND B.REVSTATE = 'ACTIVE' "+
						"  AND B.VERSION = A.ACTIVEVERSION";
					// The item-group query runs once for each bound item, and the list gets the
					// same blank first entry as in ShowPMItemGroup.
					DataView dv = Query.DoQuery(sql);	
					if(dv!=null)
					{
						dv.Table.Rows.Add(dv.Table.NewRow());
						dv.Table.AcceptChanges();
						dv.Sort ="GROUPNAME";
						ddlPM_ItemGroup.DataSource = dv ;
						ddlPM_ItemGroup.DataTextField= "GROUPNAME" ;
						ddlPM_ItemGroup.DataValueField= "PM_ITEMGROUP_SID" ;
						ddlPM_ItemGroup.DataBind();
					}

					string strBindingPMItemGroup = dvQuery[e.Item.DataSetIndex]["PM_ITEMGROUP_SID"].ToString();
					if (strBindingPMItemGroup.Length != 0)
					{	
						// Clearing the selection before marking one item keeps a single item
						// selected, because a DropDownList refuses two at render. A stored group
						// missing from the active list is looked up by SID and appended as the
						// selected entry, so it still shows and is saved back unchanged.
						ListItem li = ddlPM_ItemGroup.Items.FindByValue(strBindingPMItemGroup);
						//選取以前2001/12/19
						ddlPM_ItemGroup.SelectedIndex = -1;
						//FindByValue如果找到的話就反白，反之則自行增新一個
						if (li != null)
						{
							li.Selected = true;
						}
						else
						{
							sql =" SELECT GROUPNAME " +
								" FROM MES_PM_ITEMGROUP " +
								" WHERE PM_ITEMGROUP_SID = N'" + Query.SqlValue(strBindingPMItemGroup) + "'";
							DataView dvUpdatePM = Query.DoQuery(sql);
							if (dvUpdatePM != null)
							{
								li = new ListItem(dvUpdatePM[0]["GROUPNAME"].ToString(),strBindingPMItemGroup);
								li.Selected = true;
								ddlPM_ItemGroup.Items.Add(li);
							}
						}
					}
					else
					{
						// With no stored group, index 0 is chosen, which is the blank entry.
						ddlPM_ItemGroup.SelectedIndex = 0;
					}
					//#############  BINDING PM ITEM GROUP End  ############

					//#############  BINDING SECRIGHT Start  #############
					string strBindingSecRight = System.Convert.ToString(dvQuery[e.Item.DataSetIndex]["SEC_RIGHT_SID"]);
					// ItemCreated filled the module list. A stored module missing from the user's
					// list is looked up and added so that it stays selected.
					if (strBindingSecRight.Length != 0)
					{
						ListItem li = ddlAlmModule.Items.FindByValue(strBindingSecRight);
						//選取以前2001/12/19
						ddlAlmModule.SelectedIndex = -1;
						if (li != null)
						{
							li.Selected = true;
							BindingDataSourceToAlmType(ddlAlmModule,ddlAlarmType);
						}
						else
						{
							string SecSql = string.Format("SELECT GROUPRIGHTS FROM MES_SEC_RIGHT WHERE SEC_RIGHT_SID =N'{0}'",Query.SqlValue(strBindingSecRight));
							DataView dvSec = Query.DoQuery(SecSql);
							if (dvSec != null)
							{
								li = new ListItem(System.Convert.ToString(dvSec[0]["GROUPRIGHTS"]),strBindingSecRight);
								ddlAlmModule.Items.Add(li);
								li.Selected = true;
								BindingDataSourceToAlmType(ddlAlmModule,ddlAlarmType);
							}
						}
					}
					else
					{
						ddlAlmModule.SelectedIndex = 0;
					}

					// The alarm-type list is rebound for whichever module ends up selected,
					// including the first one when none was stored. This must happen before the
					// stored alarm type is selected below.
					BindingDataSourceToAlmType(ddlAlmModule,ddlAlarmType);
					//#############  BINDING SECRIGHT End  ############

					//#############  BINDING ALM_TYPE Start  #############
					string strBindingAlmType = System.Convert.ToString(dvQuery[e.Item.DataSetIndex]["ALM_TYPE_SID"]);
					// This follows the same pattern as the group. The stored type is selected,
					// appended by lookup when the module's enabled types lack it, or the first
					// entry is taken when none is stored.
					if (strBindingAlmType.Length != 0)
					{
						ListItem li = ddlAlarmType.Items.FindByValue(strBindingAlmType);
						ddlAlarmType.SelectedIndex = -1;
						if (li != null)
						{
							li.Selected = true;
						}
						else
						{
							string AlmTypeSql = string.Format("SELECT TYPE FROM MES_ALM_TYPE WHERE ALM_TYPE_SID =N'{0}'",Query.SqlValue(strBindingAlmType));
							DataView dvAlmType = Query.DoQuery(AlmTypeSql);
							if (dvAlmType != null)
							{
								li = new ListItem(System.Convert.ToString(dvAlmType[0]["TYPE"]),strBindingAlmType);
								li.Selected = true;
								ddlAlarmType.Items.Add(li);
							}
						}
					}
					else
					{
						ddlAlarmType.SelectedIndex = 0;
					}
					//#############  BINDING ALM_TYPE End  #############
				}
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}

		private void dgdQuery_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			try
			{
				dgdQuery.EditItemIndex=-1;
				
				// Edits on the page being left are copied into dvQuery before the grid rebinds to
				// another page.
				SaveToDataView();
				
				// (Count-1)/PageSize is the last page index. With 25 rows and ten per page it is
				// 2, so a request for page 5 shows page 2. With no rows, -1/10 truncates to 0.
				if(e.NewPageIndex > (dvQuery.Count-1)/dgdQuery.PageSize)
					dgdQuery.CurrentPageIndex=(dvQuery.Count-1)/dgdQuery.PageSize;
				else
					dgdQuery.CurrentPageIndex=e.NewPageIndex;
				
				dgdQuery.DataSource=dvQuery;
				dgdQuery.DataBind();
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}

		private void dgdQuery_PreRender(object sender, System.EventArgs e)
		{
			try
			{
				// PreRender runs after all event handlers, so ShowPageTotal sees the grid as it
				// was finally bound for this request.
				ShowPageTotal(dgdQuery);				
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}

		private void dgdQuery_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			try
			{
				dgdQuery.EditItemIndex=-1;
				// The page's edits are copied into dvQuery before sorting, as before paging.
				SaveToDataView();
				// The current page index is kept, so the same page number is shown in the new
				// order.
				dvQuery.Sort =  e.SortExpression;
				dgdQuery.DataSource=dvQuery;
				dgdQuery.DataBind();
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}

		private void dgdQuery_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{
				// This runs both when the grid binds and when it rebuilds its items from view
				// state on postback. The module handler is therefore attached on every request
				// before postback events are raised, so a module change in a row reaches
				// ddlModule_SelectedIndexChanged. The list is filled with the modules open to the
				// current user, with one query for each item.
				if(e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem|| e.Item.ItemType == ListItemType.EditItem)
				{
					DropDownList ddlModule = (DropDownList)e.Item.Cells[5].Controls[1];
					ddlModule.SelectedIndexChanged +=new System.EventHandler(ddlModule_SelectedIndexChanged);
					Data.PMQuery query = new Data.PMQuery(Query,CurrentCulture);
					DataView dvModule = query.GetUserAllAvailableAlmModule(User.Identity.Name);
					if(dvModule != null)
					{
						dvModule.Sort = "GROUPRIGHTS";
						ddlModule.DataSource =dvModule;
						ddlModule.DataTextField = "GROUPRIGHTS";
						ddlModule.DataValueField = "SEC_RIGHT_SID";
						ddlModule.DataBind();
					}
				}
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}

		private void ddlModule_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				DropDownList ddlModule = (DropDownList)sender;
				// The row is the grid item that holds the list, its naming container.
				// Only the alarm type list in the same row is rebound, so changing the module in
				// one row leaves the other rows as they are.
				DropDownList ddlAlarm_Type = (DropDownList)((DataGridItem)ddlModule.NamingContainer).Cells[6].Controls[1];
				// This rebinds the alarm types to the enabled types of the newly selected module.
				BindingDataSourceToAlmType(ddlModule,ddlAlarm_Type);
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}
		}
		
		/// <summary>
		/// Fills the alarm-type list with the enabled types of the module selected in ddlAlmModule,
		/// so the module list must have a selection. When the query returns no view, the list is
		/// bound with no data source.
		/// </summary>
		private void BindingDataSourceToAlmType(DropDownList ddlAlmModule,DropDownList ddlAlarmType)
		{
			string strSecRightSid = ddlAlmModule.SelectedItem.Value;
			Data.PMQuery query = new Data.PMQuery(Query,CurrentCulture);
			DataView dvAlmType = query.GetAlmModuleAllEnableAlmType(strSecRightSid);
			if(dvAlmType != null)
			{
				ddlAlarmType.DataSource =dvAlmType;
				ddlAlarmType.DataTextField = "TYPE";
				ddlAlarmType.DataValueField = "SID";
				ddlAlarmType.DataBind();	
			}
			else
			{
				ddlAlarmType.DataSource =null;
				ddlAlarmType.DataBind();	
			}
		}

		private void PMCountBase_Init(object sender, System.EventArgs e)
		{
			try
			{
				// _freName is set here so that Page_Load's rights check, which runs later, uses
				// this page's function name. The title is shown only when one is found for the
				// current culture.
				_freName= "PMCountBase";
				_freTitle=GetFunName(_freName,CultureName);
				if(_freTitle!="")
					lblFunName.Text = _freTitle;
			}
			catch(Exception Exp)
			{
				Display.SetErrMessage(Exp.Message,lblStatus);
			}

		}
	}
}
