/*
 * Shows one preventive maintenance plan row and records its completion. Page_Load runs LoadData on
 * every request: it picks the plan row from the session query into dv and idx, reads the item
 * group's enabled items into dvItem, and adds one measurement column per sample.
 * dgdQuery_ItemDataBound then puts text boxes into those columns. On save, BackData checks each
 * reading and queues SQL in SaveList: a history row, the next plan, the plan delete and one detail
 * row per reading. btnSave_Click then adds a base-count update and an optional resource state
 * change, and runs them all through MesTransaction.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using WipReference;
using quaroLix.Data;
using quaroLix.Resource;
using System.Text.RegularExpressions;

namespace quaroLix.PM.Admin
{
	public class PMPlanNowModify : System.Web.UI.Page
	{
		/// <summary>
		/// Holds SQL strings in the order they are queued; btnSave_Click copies them into the batch
		/// for MesTransaction.
		/// </summary>
		private System.Collections.ArrayList SaveList = new ArrayList();
		/// <summary>
		/// Index into dv of the row whose PM_PLAN_SID equals the session key; stays 0 when no row
		/// matches, so the first row is used.
		/// </summary>
		private int idx=0;
		protected System.Web.UI.WebControls.Label lblResourceName;
		protected System.Web.UI.WebControls.Label lblResourceType;
		protected System.Web.UI.WebControls.Label lblPeriod;
		protected System.Web.UI.WebControls.Label lblPlanDate;
		protected System.Web.UI.WebControls.Label lblTolerance;
		protected System.Web.UI.WebControls.Label lblItemGroup;
		protected System.Web.UI.WebControls.TextBox ttbResourceName;
		protected System.Web.UI.WebControls.TextBox ttbResourceType;
		protected System.Web.UI.WebControls.TextBox ttbPeriod;
		protected System.Web.UI.WebControls.TextBox ttbPlanDate;
		protected System.Web.UI.WebControls.TextBox ttbTolerance;
		protected System.Web.UI.WebControls.TextBox ttbItemGroup;
		protected System.Web.UI.WebControls.TextBox ttbSendMail;
		protected System.Web.UI.WebControls.Button btnExit;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Label lblFunName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		private quaroLix.Resource.Customize oUI;
		/// <summary>
		/// dv holds the plan rows from the session query, dvItem the enabled items of the active
		/// item group version, dvSetup the setup row read in GetPlan, and dvQuery the spec row read
		/// per reading.
		/// </summary>
		private System.Data.DataView dv;
		private System.Data.DataView dvItem;
		private System.Data.DataView dvSetup;
		private System.Data.DataView dvQuery;
		private WipReference.Query oSysQuery;
		/// <summary>
		/// Reused for several queries in turn, so its value depends on which method ran last.
		/// </summary>
		private string sql;
		private string key;
		protected System.Web.UI.WebControls.Label lblSendAlarm;
		protected System.Web.UI.WebControls.TextBox ttbDescr;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected System.Web.UI.WebControls.DataGrid dgdQuery;

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Keeps the browser from reusing a cached copy of this form.
				Response.Cache.SetCacheability(HttpCacheability.NoCache);

				// When the session has no query object the cast gives null, the next call throws,
				// and the catch below shows the message in lblStatus.
				oSysQuery = (WipReference.Query)Session["QueryObj"];
				
				// A user without the PMPlanNow right gets a script that loads Default.aspx in the
				// top window, and the response ends there.
				if(!oSysQuery.ChkSysUserRight(User.Identity.Name,"PMPlanNow"))
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
					Response.End();
					return;
				}
				

				quaroLix.Data.quaroLixQuery query = new quaroLix.Data.quaroLixQuery(oSysQuery,Session["CultureInfo"]);
				string funName = query.GetFunName("PMPlanNow",Session["CultureInfo"].ToString());
				
				if (funName != "") lblFunName.Text = funName;

				// Text lookups come from the assembly named by the ResourceAssembly app setting,
				// in the session culture.
				oUI = new quaroLix.Resource.Customize("quaroLix.Face",Assembly.Load(ConfigurationSettings.AppSettings["ResourceAssembly"]), Session["CultureInfo"]);
				
				// Set before LoadData adds the measurement columns, and set again after
				// SetPageControlText on the first load so this header text is what shows.
				dgdQuery.Columns[1].HeaderText = oUI.GetFaceString("colItemName");

				// Runs on postbacks too, because the measurement columns and text boxes are built
				// in code. BackData can only read dgdQuery.Items and their text boxes if they
				// exist again on the save request.
				LoadData();

				if (! IsPostBack)
				{
					dgdQuery.Visible=true;
					sql = (string)Session["pPlanNow_QuerySql"];
					key = (string)Session["qKey"];
					// Runs only on the first load, so the plan fields become read-only display;
					// ttbDescr is not disabled and stays editable.
					SetupControl();

					oUI.SetPageControlText(this);

					dgdQuery.Columns[1].HeaderText = oUI.GetFaceString("colItemName");
					
					dgdQuery.DataBind();
				}
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 此為 ASP.NET Web Form 設計工具所需的呼叫。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
		///		這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);			
			this.dgdQuery.ItemDataBound+=new DataGridItemEventHandler(dgdQuery_ItemDataBound);			
			this.Load += new System.EventHandler (this.Page_Load);
		}
		#endregion
		/// <summary>
		/// Disables the plan field text boxes that LoadData fills from dv, leaving only the
		/// description and the grid for input.
		/// </summary>
		private void SetupControl()
		{
			try
			{
				ttbItemGroup.Enabled=false;
				ttbPeriod.Enabled=false;
				ttbPlanDate.Enabled=false;
				ttbResourceName.Enabled=false;
				ttbResourceType.Enabled=false;
				ttbSendMail.Enabled=false;
				ttbTolerance.Enabled=false;
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
			}
		}

		private void LoadData()
		{		
			try
			{
					// Reads the plan query and the chosen plan key from session on each call; the
					// local key hides the field of the same name.
					sql = (string)Session["pPlanNow_QuerySql"];
					string key = (string)Session["qKey"];
					
					idx = 0;
			
					dv = oSysQuery.DoQuery(sql);
					// With no result the method returns early, leaving the text boxes empty and
					// the grid unbound.
					if (dv == null) return;
					// Checks every row, so if several rows share the key the last match wins.
					for (int i = 0; i < dv.Count; i++)
					if (key == dv[i]["PM_PLAN_SID"].ToString())
						idx = i;
					ttbItemGroup.Text=dv[idx]["PMGROUP"].ToString();
					ttbPeriod.Text=dv[idx]["PERIODCODE"].ToString();
					ttbPlanDate.Text=dv[idx]["PLANDATE"].ToString();
					ttbResourceName.Text=dv[idx]["RESOURCENAME"].ToString();
					ttbResourceType.Text=dv[idx]["RESOURCETYPE"].ToString();
					ttbSendMail.Text=dv[idx]["SENDMAIL"].ToString();
					ttbTolerance.Text=dv[idx]["TOLERANCE"].ToString();

					//Read PM Item Setup Data
					sql = " SELECT B.*"
						+ " FROM MES_PM_ITEMGROUP_ITEM A,MES_PM_ITEM B,MES_PM_ITEMGROUP_VER C,MES_PM_ITEMGROUP D"
						+ " WHERE D.PM_ITEMGROUP_SID = '" + Query.SqlValue(dv[idx]["PM_ITEMGROUP_SID"].ToString())  + "'"
						+ " AND B.STATUS = 'Enable'"
						+ " AND A.PM_ITEM_SID = B.PM_ITEM_SID"
						+ " AND A.PM_ITEMGROUP_VER_SID = C.PM_ITEMGROUP_VER_SID"
						+ " AND D.PM_ITEMGROUP_SID = C.PM_ITEMGROUP_SID"
						+ " AND C.REVSTATE ='ACTIVE'";

					// Selects every enabled item of the plan's item group, taken through its
					// version with REVSTATE ACTIVE, and joins item rows via MES_PM_ITEMGROUP_ITEM.
					dvItem = oSysQuery.DoQuery(sql);

					if(dvItem != null){
					try
					{
						int maxSampleSize = 0, sampleSize;
						// The grid gets as many measurement columns as the largest SAMPLESIZE
						// among items with DCFLAG "T". For example, sample sizes 2 and 5 give
						// columns Measurement1 to Measurement5. A SAMPLESIZE that is not a number
						// adds no column; its row shows the error and the save refuses it.
						for(int i=0;i<dvItem.Count;i++){
							if(dvItem[i]["DCFLAG"].ToString() == "T" && int.TryParse(dvItem[i]["SAMPLESIZE"].ToString(), out sampleSize))
							if(sampleSize > maxSampleSize){
								maxSampleSize = sampleSize;						
							}
						}

						// The columns have no data field, so their cells stay empty until
						// dgdQuery_ItemDataBound adds text boxes. That method and BackData both
						// treat cell index 2 as the first measurement.
						for(int i = 0;i < maxSampleSize;i++){
							BoundColumn bCol = new BoundColumn();
							bCol.HeaderStyle.Wrap = false;
							bCol.HeaderText = oUI.GetFaceString("Measurement") + (i+1);
							dgdQuery.Columns.Add(bCol);
						}

						// Sorting by ITEMNAME before binding fixes the row order. BackData pairs
						// dgdQuery.Items[i] with dvItem[i], and ItemDataBound reads dvItem by
						// DataSetIndex, so both rely on this order.
						dvItem.Sort="ITEMNAME";
						dgdQuery.DataSource=dvItem;
						dgdQuery.DataBind();
					}
					catch (System.Exception DataEx)
                    {
                        // A FormatException is swallowed here, while every other error is rethrown.
                        if (DataEx.GetType().FullName.ToString()!="System.FormatException" )
                            throw DataEx;
					}
				}

			}
			
			catch(Exception err)
			{
				
				// Only the message is kept; Page_Load's catch shows it in lblStatus.
				throw new Exception(err.Message);

			}
		}
		/// <summary>
		/// Validates all readings and queues every statement before anything runs; any exception
		/// before DoMesTransaction leaves SaveList unexecuted and only shows the error.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Queues the history insert, the next plan insert, the plan delete and the detail
				// inserts, and throws on the first bad or missing reading.
				BackData();

				// 更新LASTPM 與 PMTOTALCOUNT
				if (dv[idx]["RESOURCESID"].ToString().Length > 0)
				{
					// When the plan has a RESOURCESID, its MES_PM_BASE row is read and an update
					// is queued. The update sets PMTOTALCOUNT to the value returned by
					// Query.IncreaseTag, and sets USERID, UPDATETIME and LASTPMDATE to the
					// database date.
					string Count="";
					string SQL="SELECT PMTOTALCOUNT FROM MES_PM_BASE "
						+ "WHERE RESOURCEID = N'" + Query.SqlValue(dv[idx]["RESOURCESID"].ToString())
						+ "'";
					DataView dvPMTotalCount=oSysQuery.DoQuery(SQL);
					if (dvPMTotalCount != null)
					{
						string m_sNow=oSysQuery.GetStoreProc(STORE_PROC.SP_sysDate);
						Count=dvPMTotalCount[0]["PMTOTALCOUNT"].ToString();
						// An empty count is passed to IncreaseTag as "0".
						if (Count == "")  Count="0";
						Count = Query.IncreaseTag(Count);
						
						SQL=
						"UPDATE MES_PM_BASE "
						+"SET   PMTOTALCOUNT ='"+Count 
						+"' , USERID = N'" +  Query.SqlValue(User.Identity.Name) 
						+"' , UPDATETIME=N'" + m_sNow
						+ "' , LASTPMDATE=N'" + m_sNow
						+ "' WHERE RESOURCEID=N'" + Query.SqlValue(dv[idx]["RESOURCESID"].ToString()) 
						+"'";
						SaveList.Add(SQL);
					}
				}

				// 完成後 需將此筆 MES_PM_PLAN 移到 MES_PM_HIST，並將 MES_PM_PLAN 刪除
				if(SaveList.Count == 0) return;

				// The array gets SaveList.Count + 1 slots; the loop fills the first Count and the
				// last slot stays null.
				SaveList.TrimToSize();
				string[] sSaveData = new string[SaveList.Count+1];
				for(int i=0;i<SaveList.Count;i++)
					sSaveData.SetValue(Convert.ToString(SaveList[i]),(i));

				   #region Transaction
                    string para_pFunction = "PMPlanNow";

                    string sysSid = oSysQuery.GetStoreProc(STORE_PROC.SP_sysGetSID);
                    string sysDate = oSysQuery.GetStoreProc(STORE_PROC.SP_sysDate);

                    string para_pResourceType = "";
                    string para_pResource = "";
                    // The displayed resource name is used as the resource id for the state checks.
                    // Resource type and resource are passed as empty strings.
                    string para_pResourceId = ttbResourceName.Text;
                    string curState = "";
                    string finishState = "";
                    DataRowView drv = null;
                    
                    // One transaction object takes the SQL batch first, then at most one state
                    // change chosen by resource type, and DoMesTransaction runs them.
                    MesTransaction t = new MesTransaction(User.Identity.Name,null, para_pFunction, oSysQuery);

                    paraDoSqls oDoSqls = new paraDoSqls(sSaveData);
                   
                    t.Add(oDoSqls);


                    #region SpecialCheck

                    // Resource type comes from session, not from the plan row. A type other than
                    // EQP, TOOL or CAR adds no state change.
                    switch (Session["ResourceType"].ToString())
                    {
                        #region EQP
                        case "EQP":
					
                        
						// Example: if the equipment's CURRENTSTATE equals the EQPPM class value, a
						// change to the EQPFinishPM value is queued; in any other state nothing is
						// added.
						curState = oSysQuery.GetClassData("PM", "EQPPM");
						finishState = oSysQuery.GetClassData("PM", "EQPFinishPM");
						if(oSysQuery.GetEqpInfo(para_pResourceId, "CURRENTSTATE", "SYS") == curState)
						{
							drv = oSysQuery.GetEqpTag(para_pResourceId);
							paraChangeState oState = new paraChangeState(para_pResourceId
								, finishState, sysDate, drv, para_pResourceType, para_pResource
								, "", sysSid, para_pFunction);

							t.Add(oState);
						}
                        break;
                        #endregion

                        #region TOOL
                        case "TOOL":
                        curState = oSysQuery.GetClassData("PM", "TOOLPM");
                        finishState = oSysQuery.GetClassData("PM", "TOOLFinishPM");
						// Tools are checked with ATTRTYPE.SYS, and the first row of GetToolSysAttr
						// supplies the tag row.
						if(oSysQuery.GetToolInfo(para_pResourceId, "CURRENTSTATE", ATTRTYPE.SYS) == curState)
						{
							drv = oSysQuery.GetToolSysAttr(para_pResourceId)[0];
							paraToolChangeState oState = new paraToolChangeState(para_pResourceId, finishState
									, sysDate, drv, para_pResourceType, para_pResource
									, "", sysSid, para_pFunction);
							t.Add(oState);
						}
                        break;
                        #endregion
                        #region CAR
                        case "CAR":
                        curState = oSysQuery.GetClassData("PM", "CARPM");
                        finishState = oSysQuery.GetClassData("PM", "CARFinishPM");
                        // Carriers compare the STATE attribute rather than CURRENTSTATE.
                        if (oSysQuery.GetCARInfo(para_pResourceId, "STATE", "SYS") == curState)
                        {
                            drv = oSysQuery.GetCARTag(para_pResourceId);
                            paraCMSChangeState oState = new paraCMSChangeState(para_pResourceId, finishState
                                    , sysDate, drv, para_pResourceType, para_pResource
                                    , "", sysSid, para_pFunction);
                            t.Add(oState);
                        }
                        break;
                        #endregion
                    }
                    #endregion


                    t.DoMesTransaction();
                    #endregion


				// After a successful run, the success message is shown and Save is disabled for
				// this page.
				lblStatus.Text = oSysQuery.GetMessageString("INF-00002", "");
			btnSave.Enabled=false;
		
			}				
				
				
			catch(Exception err)
			{
				// Errors from validation, queries or the transaction all land here as a message in
				// lblStatus.
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}
		/// <summary>
		/// Builds the history record for dv[idx] with a new sid that every detail row shares as
		/// PM_HIST_SID. ACTUALDATE and UPDATETIME each come from a separate SP_sysDate call.
		/// </summary>
		private void BackData()
		{
			string sid = oSysQuery.GetStoreProc(STORE_PROC.SP_sysGetSID);
            DbInsert insert = new DbInsert("MES_PM_HIST");

            insert.Values("PM_HIST_SID", sid);
            insert.Values("PM_SETUP_SID", dv[idx]["PM_SETUP_SID"].ToString());
            insert.Values("PM_PERIOD_SID", dv[idx]["PM_PERIOD_SID"].ToString());
            insert.Values("PM_ITEMGROUP_SID", dv[idx]["PM_ITEMGROUP_SID"].ToString());
            insert.Values("RESOURCETYPE", dv[idx]["RESOURCETYPE"].ToString());
            insert.Values("PMTYPE", dv[idx]["PMTYPE"].ToString());
            insert.Values("RESOURCESID", dv[idx]["RESOURCESID"].ToString());
            insert.Values("RESOURCENAME", dv[idx]["RESOURCENAME"].ToString());
            insert.Values("PLANDATE", dv[idx]["PLANDATE"].ToString());
            insert.Values("ACTUALDATE", oSysQuery.GetStoreProc(STORE_PROC.SP_sysDate));
            insert.Values("TOLERANCE", dv[idx]["TOLERANCE"].ToString());
            insert.Values("PMSTATUS", "FINISH");
            insert.Values("ALM_TYPE_SID", dv[idx]["ALM_TYPE_SID"].ToString());
            insert.Values("USERID", User.Identity.Name);
            insert.Values("UPDATETIME", oSysQuery.GetStoreProc(STORE_PROC.SP_sysDate));
            insert.Values("TAG", "1");
            insert.Values("DESCR", ttbDescr.Text);
            SaveList.Add(insert.GetSql());
			
						
			// Queues the next plan insert before the delete of the current plan.
			GetPlan(idx);


			// Remove MES_PM_PLAN data .......
		
			SaveList.Add("DELETE FROM MES_PM_PLAN WHERE PM_PLAN_SID ='" + Query.SqlValue(dv[idx]["PM_PLAN_SID"].ToString())+"'");


			// Walks grid rows by position and reads the matching dvItem row at the same index.
			for(int i = 0;i < dgdQuery.Items.Count ;i++){
				// cellindex 2 is the first measurement cell. samplecount only grows after a
				// reading is stored, and an empty reading throws, so it equals j whenever a cell
				// is read.
				int cellindex = 2;
				int samplecount = 0;

				// Items without DCFLAG "T" take no readings and get one detail row with SAMPLESEQ
				// 0 and an empty ITEMVALUE.
				if(dvItem[i]["DCFLAG"].ToString() != "T"){
					
					DbInsert insertByDetail = new DbInsert("MES_PM_HIST_DETAIL");
                    insertByDetail.Values("PM_HIST_DETAIL_SID", oSysQuery.GetStoreProc(STORE_PROC.SP_sysGetSID));
                    insertByDetail.Values("PM_HIST_SID", sid);
                    insertByDetail.Values("PM_ITEM_SID", dvItem[i]["PM_ITEM_SID"].ToString());
                    insertByDetail.Values("ITEMNAME",    dvItem[i]["ITEMNAME"].ToString());
                    insertByDetail.Values("ITEMSTATUS", "FINISH");
                    insertByDetail.Values("SAMPLESEQ", 0);
                    insertByDetail.Values("ITEMVALUE", "");
                    insertByDetail.Values("USERID", User.Identity.Name);
                    insertByDetail.Values("UPDATETIME", oSysQuery.GetStoreProc(STORE_PROC.SP_sysDate));
                    SaveList.Add(insertByDetail.GetSql());
				}
				else{ 

				// One reading per sample. For example, SAMPLESIZE 3 reads the cells at indexes 2,
				// 3 and 4 of that row.
				for(int j = 0;j < Convert.ToInt32(dvItem[i]["SAMPLESIZE"].ToString());j++){
					string getitemdata = ((TextBox)dgdQuery.Items[i].Cells[cellindex+samplecount].Controls[0]).Text;
					string itemname	= dvItem[i]["ITEMNAME"].ToString();
					// Example: item "Temp" and the second sample give "Temp" plus the Measurement
					// text plus 2, used in error messages.
					string itemnamedisp = itemname + oUI.GetFaceString("Measurement") +(j+1);

					if(getitemdata != ""){
						// Readings longer than 255 characters are rejected with ERR-00007.
						if(getitemdata.Length>255)						
							throw new Exception(oSysQuery.GetMessageString("ERR-00007"));


						// The spec is looked up by item name and taken from the first returned
						// row.
						sql = "SELECT DATATYPE,UPSPEC,LOWSPEC FROM MES_PM_ITEM "
							+" WHERE ItemName =N'" + Query.SqlValue(itemname) + "'" ;

						dvQuery = oSysQuery.DoQuery(sql) ;
						// 規格須>=要輸入的ItemValue 所以不存在規格內叫出來

						if(dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && !IsNumber(getitemdata))
							throw new Exception(oSysQuery.GetMessageString("WRN-00035",itemname));		

						// When both limits are set, the reading must lie within LOWSPEC..UPSPEC
						// inclusive. When only one is set, only that side is checked. Readings and
						// limits are compared as decimals, as IsNumber accepts "1.5".
						if(dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["LOWSPEC"].ToString()!="" && dvQuery[0]["UPSPEC"].ToString()!="")
						{		
							// With LOWSPEC 10 and UPSPEC 20, readings 10 and 20 pass and 20.5
							// fails. Items of DATATYPE CHAR skip every numeric check.
							if(Convert.ToDecimal(dvQuery[0]["LOWSPEC"]) > Convert.ToDecimal(getitemdata) 
								|| Convert.ToDecimal(getitemdata) > Convert.ToDecimal(dvQuery[0]["UPSPEC"]))
								throw new Exception(oSysQuery.GetMessageString("ERR-00016",itemnamedisp));
						}
						else
						{
							// With only LOWSPEC 10 set, 9.9 fails and any larger value passes; the
							// next check mirrors this for UPSPEC alone.
							if(dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["LOWSPEC"].ToString()!="" && Convert.ToDecimal(dvQuery[0]["LOWSPEC"]) > Convert.ToDecimal(getitemdata))
								throw new Exception(oSysQuery.GetMessageString("ERR-00016",itemnamedisp));

							if(dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["UPSPEC"].ToString()!="" && Convert.ToDecimal(getitemdata) > Convert.ToDecimal(dvQuery[0]["UPSPEC"]))
								throw new Exception(oSysQuery.GetMessageString("ERR-00016",itemnamedisp));
						}
					
						DbInsert insertByDetail = new DbInsert("MES_PM_HIST_DETAIL");
                        insertByDetail.Values("PM_HIST_DETAIL_SID", oSysQuery.GetStoreProc(STORE_PROC.SP_sysGetSID));
                        insertByDetail.Values("PM_HIST_SID", sid);
                        insertByDetail.Values("PM_ITEM_SID", dvItem[i]["PM_ITEM_SID"].ToString());
                        insertByDetail.Values("ITEMNAME", itemname);
                        insertByDetail.Values("ITEMSTATUS", "FINISH");
                        // Sample numbers in history start at 1, leaving 0 for items that take no
                        // readings.
                        insertByDetail.Values("SAMPLESEQ", j + 1);
                        insertByDetail.Values("ITEMVALUE", getitemdata);
                        insertByDetail.Values("USERID", User.Identity.Name);
                        insertByDetail.Values("UPDATETIME", oSysQuery.GetStoreProc(STORE_PROC.SP_sysDate));
						SaveList.Add(insertByDetail.GetSql());
						samplecount++;
					}else{
						
						// Every sample cell must be filled; the first empty one stops the save
						// with ERR-00021.
						throw new Exception(oSysQuery.GetMessageString("ERR-00021",itemnamedisp));
					}
				}//end for 
				}//end if
       
			}//end for
		}//end function


		/// <summary>
		/// For each data row, adds one text box per sample to cells 2 onward. Header and footer
		/// rows, and items without DCFLAG "T", get none. Items with fewer samples than the widest
		/// item leave trailing cells empty.
		/// </summary>
		private void dgdQuery_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{		
			try
			{				
				if(e.Item.ItemType == ListItemType.AlternatingItem ||
					e.Item.ItemType == ListItemType.Item)
				{
					int samplesize = 0;
					if(dvItem[e.Item.DataSetIndex]["DCFLAG"].ToString() == "T")
					 samplesize = System.Convert.ToInt32(dvItem[e.Item.DataSetIndex]["SAMPLESIZE"]);
					
					for(int i = 0;i <samplesize;i++){
						TextBox txtCell = new TextBox();
						// A unit-less value parses as pixels, so each box is 90 pixels wide.
						txtCell.Width = Unit.Parse("90");
						txtCell.EnableViewState = true;
						e.Item.Cells[i+2].Controls.Add(txtCell); 
					}
					
				}
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
			}
		}
		/// <summary>
		/// Reads the setup row and period code for the plan, works out the next plan date, and
		/// queues a MES_PM_PLAN insert. Its start and due dates are the plan date minus and plus
		/// TOLERANCE days; it is called with idx, so dv[idx] and RowIndex name the same row.
		/// </summary>
		private void GetPlan(int RowIndex)
		{
			
			//Get Setup Data and Period Code
			
			//Read PM Setup Data
			sql = " SELECT MES_PM_SETUP.PM_SETUP_SID,MES_PM_SETUP.PMTYPE,MES_PM_SETUP.PM_PERIOD_SID,MES_PM_SETUP.PM_ITEMGROUP_SID,MES_PM_SETUP.TOLERANCE,MES_PM_SETUP.SEC_RIGHT_SID,MES_PM_SETUP.PERIODRULE,MES_PM_SETUP.ALM_TYPE_SID,MES_PM_PERIOD.PERIODCODE "
				+ " FROM MES_PM_SETUP,MES_PM_PERIOD "
				+ " WHERE MES_PM_SETUP.PM_SETUP_SID='" + Query.SqlValue(dv[RowIndex]["PM_SETUP_SID"].ToString()) + "' "
				+ " AND MES_PM_SETUP.PM_PERIOD_SID = MES_PM_PERIOD.PM_PERIOD_SID ";

			// The setup is joined with its period to get PERIODCODE; the first row is used.
			dvSetup = oSysQuery.DoQuery(sql);
			
			//Calculate Next Plan

			int PMTolerance = int.Parse(dvSetup[0]["TOLERANCE"].ToString());
			DateTime PlanDate = DateTime.Parse( GetPlanDate(dvSetup[0]["PERIODCODE"].ToString(),dv[idx]["PLANDATE"].ToString(),dvSetup[0]["PERIODRULE"].ToString()) ) ;
			// Example: TOLERANCE 3 and next plan date D give STARTDATE D minus 3 days and DUEDATE
			// D plus 3 days.
			System.DateTime StartDate = PlanDate.AddDays(-PMTolerance);
			System.DateTime dueDate = PlanDate.AddDays(PMTolerance);
			//Add Next Plan
			DbInsert insert = new DbInsert("MES_PM_PLAN");
            insert.Values("PM_PLAN_SID", oSysQuery.GetStoreProc(STORE_PROC.SP_sysGetSID));
            insert.Values("PM_SETUP_SID", dvSetup[0]["PM_SETUP_SID"].ToString());
            insert.Values("PM_PERIOD_SID", dvSetup[0]["PM_PERIOD_SID"].ToString());
            insert.Values("PM_ITEMGROUP_SID", dvSetup[0]["PM_ITEMGROUP_SID"].ToString());
            insert.Values("RESOURCETYPE", dv[idx]["RESOURCETYPE"].ToString());
            insert.Values("PMTYPE", dvSetup[0]["PMTYPE"].ToString());
            insert.Values("RESOURCESID", dv[idx]["RESOURCESID"].ToString());
            insert.Values("RESOURCENAME", dv[idx]["RESOURCENAME"].ToString());
            // All three dates are stored with the time part fixed at midnight.
            insert.Values("STARTDATE", StartDate.ToString("yyyy/MM/dd 00:00:00"));
            insert.Values("PLANDATE", PlanDate.ToString("yyyy/MM/dd 00:00:00"));
            insert.Values("TOLERANCE", dvSetup[0]["TOLERANCE"].ToString());
            insert.Values("DUEDATE", dueDate.ToString("yyyy/MM/dd 00:00:00"));
            insert.Values("SENDMAIL", "N");
            insert.Values("ALM_TYPE_SID", dvSetup[0]["ALM_TYPE_SID"].ToString());
            insert.Values("USERID", User.Identity.Name);
            insert.Values("UPDATETIME", oSysQuery.GetStoreProc(STORE_PROC.SP_sysDate));
            insert.Values("TAG", "1");
            insert.Values("SEC_RIGHT_SID", dvSetup[0]["SEC_RIGHT_SID"].ToString());
            SaveList.Add(insert.GetSql());

		}

		/// <summary>
		/// Rule ACTUAL counts from now; any other rule counts from the current plan's PLANDATE. The
		/// last character of Code is the unit and the rest is the count: "2W" adds 14 days and "3M"
		/// adds 3 months.
		/// </summary>
		private string GetPlanDate(string Code,string BaseDate,string Rule)
		{
			System.DateTime today= System.DateTime.Now;
			System.DateTime baseDate ;

			if(Rule == "ACTUAL") baseDate=today;
			else baseDate = System.DateTime.Parse(BaseDate);
			
			string type = Code.Substring(Code.Length-1,1);
			// A code whose leading part is not an integer throws here and ends the save with that
			// message.
			int cnt	= Int32.Parse(Code.Substring(0, Code.Length-1));

			// An unknown unit letter adds nothing, so the next plan falls on the base date.
			switch(type){
				case "D" :			
					baseDate = baseDate.AddDays(cnt);			
					break;
				case "W" :
					baseDate = baseDate.AddDays(cnt*7);							
					break;
				case "M" :		
					baseDate = baseDate.AddMonths(cnt);
					break;
				case "Y" :
					baseDate = baseDate.AddYears(cnt);					
					break;

			}

			// In a custom format "/" is the current culture's date separator, so the string
			// follows the server culture.
			return baseDate.ToString("yyyy/MM/dd 00:00:00");

		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Returns to the plan list page without saving.
				Response.Redirect("PMPlanNow.aspx");
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
			}
		}
        /// <summary>
        /// Accepts only digits, "." and "-". Strings with two or more dots or two or more minus
        /// signs are rejected, and the whole string must fit a decimal or integer pattern. Example:
        /// "12.5", ".5" and "-3" pass, while "1.2.3" and "1,000" fail.
        /// </summary>
        public bool IsNumber(string strNumber)
        {
            // Any character other than a digit, dot or minus fails at once.
            Regex notNumberic = new Regex("[^0-9.-]");
            Regex notNumbericPoint = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
            Regex notNumbericMinus = new Regex("[0-9]*[-][0-9]*[-][0-9]*");
            // A leading "-", "." or "-." may be followed by digits, and the string must end in at
            // least one digit.
            string decimalFormat = @"^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
            string integralFormat = @"^([-]|[0-9])[0-9]*$";
            Regex isFormat =
                new Regex("(" + decimalFormat + ")|(" + integralFormat + ")");

            if (notNumberic.IsMatch(strNumber))
            {
                return false;
            }
            else if (notNumbericPoint.IsMatch(strNumber))
            {
                return false;
            }
            else if (notNumbericMinus.IsMatch(strNumber))
            {
                return false;
            }
            else if (!isFormat.IsMatch(strNumber))
            {
                return false;
            }

            return true;

        }
	}
}
