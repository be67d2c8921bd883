/*
 * Completes one preventive-maintenance plan. The page loads the plan chosen on the list page,
 * whose query and key come from session. It shows that plan's fields read-only and builds a grid
 * of the plan's enabled check items, with one text box per required measurement sample. On save,
 * BackData and GetPlan queue SQL in SaveList: a history row, the next plan worked out from the
 * period code, deletion of the current plan, and one detail row per item or sample. btnSave_Click
 * then adds a PM count update and, when the resource's state matches, a state change, and runs
 * everything as one MesTransaction.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Reflection;
using quaroLix.Resource;
using WipReference;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// Reads its inputs from session: QueryObj, CultureInfo, pPlan_QuerySql, pKey and ResourceType.
	/// </summary>
	public class PMPlanModify : System.Web.UI.Page
	{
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
		/// <summary>
		/// Culture-aware text source; it supplies the item-name header and the numbered Measurement
		/// column and sample labels.
		/// </summary>
		private quaroLix.Resource.Customize oUI;
		/// <summary>
		/// Statements collected during one save, in the order they are added; nothing in this list
		/// runs until DoMesTransaction.
		/// </summary>
		ArrayList SaveList = new ArrayList();
		/// <summary>
		/// Result of the list page's plan query; the row at idx is the plan being completed.
		/// </summary>
		DataView dv;
		/// <summary>
		/// Check items sorted by ITEMNAME; row i here is grid row i, which is how ItemDataBound and
		/// BackData pair rows with items.
		/// </summary>
		DataView dvItem;
		DataView dvSetup;
		DataView dvQuery;
		/// <summary>
		/// Shared query object from session, used for every read and for the transaction.
		/// </summary>
		WipReference.Query oSysQuery;
		/// <summary>
		/// Scratch SQL text, reused by LoadData, GetPlan and the spec lookup in BackData.
		/// </summary>
		string sql ;
		/// <summary>
		/// Index into dv of the selected plan; it stays 0 when no row matches the key.
		/// </summary>
		int idx=0 ;
		string key;
		protected System.Web.UI.WebControls.Label lblSendAlarm;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected System.Web.UI.WebControls.TextBox ttbDescr;
		protected System.Web.UI.WebControls.DataGrid dgdQuery;

		/// <summary>
		/// Runs on every request. LoadData is called on postbacks too, so the measurement columns
		/// and text boxes are rebuilt before btnSave_Click reads their posted values.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{			
			try
			{
				Response.Cache.SetCacheability(HttpCacheability.NoCache);
				oSysQuery = (WipReference.Query)Session["QueryObj"];				
				// Without the PMPlan right, a script sends the top frame to the application's
				// Default.aspx and the response ends there.
				if (!oSysQuery.ChkSysUserRight(User.Identity.Name,"PMPlan"))
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
					Response.End();
					return;
				}

				quaroLix.Data.quaroLixQuery ciQuery = new quaroLix.Data.quaroLixQuery(oSysQuery, Session["CultureInfo"]);
				// An empty function name leaves the label's markup text as it is.
				string funName = ciQuery.GetFunName("PMPlan", Session["CultureInfo"].ToString());
				if (funName != "")
					lblFunName.Text = funName;

				oUI = new Customize("quaroLix.Face", Assembly.Load(ConfigurationSettings.AppSettings["ResourceAssembly"])
												, Session["CultureInfo"]);
				// On the first request only: set the localized control texts and lock the plan
				// fields; later requests keep these through view state.
				if(!IsPostBack)
				{
					oUI.SetPageControlText(this);
					dgdQuery.Visible =true; 
					sql = (string)Session["pPlan_QuerySql"];
					key = (string)Session["pKey"];
				
					SetupControl();    			
				}	
			
				// Column 1 is the item-name column from the markup; measurement columns are added
				// after it, starting at cell 2.
				dgdQuery.Columns[1].HeaderText = oUI.GetFaceString("colItemName");
				LoadData();
			}  
            catch(Exception err)
				{
				Display.SetErrMessage(err.Message,this.lblStatus);
			}

		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 此呼叫為 ASP.NET Web Form 設計工具所必須的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器
		/// 修改這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			this.dgdQuery.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Disables every plan text box so the shown plan data cannot be edited; only ttbDescr
		/// stays open for input.
		/// </summary>
		private void SetupControl()
		{
			try
			{
				ttbItemGroup.Enabled =false;
				ttbPeriod.Enabled =false;
				ttbPlanDate.Enabled =false;
				ttbResourceName.Enabled =false;
				ttbResourceType.Enabled =false;
				ttbSendMail.Enabled =false;
				ttbTolerance.Enabled =false;
			}
			catch(Exception err)
			{
				Display.SetErrMessage(err.Message,this.lblStatus);
			}		
		}
        
		private void LoadData()
		{
			try
			{

				// Re-read from session on every call, because the first-request values are not
				// kept across postbacks.
				sql = (string)Session["pPlan_QuerySql"];
				key = (string)Session["pKey"];

				idx =0;
				dv = oSysQuery.DoQuery(sql);

				// If several rows match the key, the last one wins; if none does, idx stays 0 and
				// the first row is shown.
				for (int i=0 ;i < dv.Count;i++ )
				{
					if(key == dv[i]["PM_Plan_SID"].ToString())
						idx = i;
				}
				ttbItemGroup.Text = dv[idx]["PMGROUP"].ToString();
				ttbPeriod.Text = dv[idx]["PERIODCODE"].ToString();
				ttbPlanDate.Text = dv[idx]["PLANDATE"].ToString();
				ttbResourceName.Text = dv[idx]["RESOURCENAME"].ToString();
				ttbResourceType.Text = dv[idx]["RESOURCETYPE"].ToString();
				ttbSendMail.Text = dv[idx]["SENDMAIL"].ToString();
				ttbTolerance.Text = dv[idx]["TOLERANCE"].ToString();

				sql = " SELECT B.*  FROM MES_PM_ITEMGROUP_ITEM A,MES_PM_ITEM B,MES_PM_ITEMGROUP_VER C,MES_PM_ITEMGROUP D ";
				// Lists only enabled items that belong to the ACTIVE version of the selected
				// plan's item group.
				sql+= " WHERE D.PM_ITEMGROUP_SID = '" + Query.SqlValue(dv[idx]["PM_ITEMGROUP_SID"].ToString()) + "' ";
				sql+= " AND B.STATUS = 'Enable' ";
				sql+= " AND A.PM_ITEM_SID = B.PM_ITEM_SID ";
				sql+= " AND A.PM_ITEMGROUP_VER_SID = C.PM_ITEMGROUP_VER_SID ";
				sql+= " AND D.PM_ITEMGROUP_SID = C.PM_ITEMGROUP_SID ";
				sql+= " AND C.REVSTATE ='ACTIVE'";
				dvItem = oSysQuery.DoQuery(sql);	
		
			
				// A null result leaves the grid unbound and adds no measurement columns.
				if( dvItem != null )
				{
					try 
					{
						// The grid needs one column per sample of the most demanding
						// data-collection item. For example, items with sizes 2 and 5 give 5
						// measurement columns. A SAMPLESIZE that is not a number adds no column;
						// its row shows the error and the save refuses it.
						int SampleSize = 0, ItemSampleSize;
						for (int i=0 ;i < dvItem.Count ; i ++)
						{
							if(dvItem[i]["DCFLAG"].ToString() =="T" && int.TryParse(dvItem[i]["SAMPLESIZE"].ToString(), out ItemSampleSize))
							{
								if(ItemSampleSize > SampleSize)
									SampleSize = ItemSampleSize;								
							}
						}
						for (int i=0 ;i < SampleSize; i ++)
						{
							BoundColumn col = new BoundColumn();
							col.HeaderStyle.Wrap = false;
							col.HeaderText = oUI.GetFaceString("Measurement") + (i+1);							
							dgdQuery.Columns.Add (col );
						}
						// The sort must come before DataBind; ItemDataBound's DataSetIndex and
						// BackData's row index both assume this order.
						dvItem.Sort = "ITEMNAME";

						dgdQuery.DataSource = dvItem;
						dgdQuery.DataBind();
					}
					catch(System.Exception e3)
					{
						// A FormatException ends the grid build here; other errors still propagate.
						if (e3.GetType().FullName != "System.FormatException")
							throw e3;
					}


				}
				
			}
			catch(System.Exception e)
			{	
				// The error is rethrown with its message only; Page_Load catches it and shows it
				// in lblStatus.
				throw new Exception(e.Message);
			}

		}

		/// <summary>
		/// Builds the whole statement list first, so a spec violation or a missing value throws in
		/// BackData before anything is executed.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			try
			{
				BackData();

				// The PM counter in MES_PM_BASE is updated only when the plan row carries a
				// resource SID.
				if(dv[idx]["RESOURCESID"].ToString().Length > 0)
				{
					string strPMTotalCount = "" ;
					string sSql1 = "SELECT PMTOTALCOUNT FROM MES_PM_BASE WHERE RESOURCEID = N'" + Query.SqlValue(dv[idx]["RESOURCESID"].ToString()) + "'";
					DataView dvPMTotalCount = oSysQuery.DoQuery(sSql1);
					if (dvPMTotalCount != null)
					{
						string strStoreTime1 =oSysQuery.GetStoreProc( STORE_PROC.STORE_TIME );
						// Reads the first row of the query; an empty counter counts as "0" before
						// Query.IncreaseTag is applied.
						strPMTotalCount = dvPMTotalCount[0]["PMTOTALCOUNT"].ToString();
						if (strPMTotalCount == "")
							strPMTotalCount = "0";

						strPMTotalCount = Query.IncreaseTag(strPMTotalCount);
						// One timestamp from the store procedure sets both UPDATETIME and
						// LASTPMDATE.
						string strSqlUpdate = "UPDATE MES_PM_BASE SET   PMTOTALCOUNT ='" + Query.SqlValue(strPMTotalCount) + "' , USERID = N'" + Query.SqlValue(User.Identity.Name) + "' , UPDATETIME='" + strStoreTime1 + "' , LASTPMDATE='" + strStoreTime1 + "' "
						+ " WHERE RESOURCEID=N'" + Query.SqlValue(dv[idx]["RESOURCESID"].ToString())+ "'";
						SaveList.Add(strSqlUpdate);
					}
				}

				if (SaveList.Count == 0)
					return;
                            
				SaveList.TrimToSize();

				string [] str = new string[SaveList.Count +1];
				for (int i = 0 ;i < SaveList.Count ; i++)
					str.SetValue(Convert.ToString(SaveList[i]),i);

				
				string fun = "PMPlan";

				//StoreProcedure
				string strStoreSid =oSysQuery.GetStoreProc( STORE_PROC.STORE_SID );
				string strStoreTime =oSysQuery.GetStoreProc( STORE_PROC.STORE_TIME );
				string strComment = "";
				string strOper= "";

				// The SQL batch goes in first, ahead of any state-change step added below.
				MesTransaction oTransaction = new MesTransaction(User.Identity.Name , null , fun, oSysQuery) ;
				paraDoSqls oDoSqls = new paraDoSqls(str);
				oTransaction.Add(oDoSqls);
						
				////////////////////////////////////////取得單位資料////////////////////////////////////////
				DataRowView drv = null;
				// Picks the two class-data codes for the resource type. Any type other than EQP,
				// TOOL or CAR leaves both empty, and the checks below then throw WRN-00084.
				switch (Session["ResourceType"].ToString())
				{
					case "EQP":

						strComment = oSysQuery.GetClassData("PM","EQPPM");
						strOper = oSysQuery.GetClassData("PM","EQPFinishPM");
						break;
				
					case "TOOL":
					
						strComment = oSysQuery.GetClassData("PM","TOOLPM");
						strOper = oSysQuery.GetClassData("PM","TOOLFinishPM");
						break;
				
					case "CAR":

						strComment = oSysQuery.GetClassData("PM","CARPM");
						strOper = oSysQuery.GetClassData("PM","CARFinishPM");
						break;

				}
				if(strComment == null || strComment == "")
					throw new Exception(oSysQuery.GetMessageString("WRN-00084"));

				if(strOper == null || strOper == "")
					throw new Exception(oSysQuery.GetMessageString("WRN-00084"));

				string strResourceName= ttbResourceName.Text;
				switch (Session["ResourceType"].ToString())
				{
					case "EQP":										

						// The state change is queued only when the resource's current state equals
						// strComment; otherwise the transaction runs just the SQL batch.
						if (oSysQuery.GetEqpInfo(strResourceName,"CURRENTSTATE","SYS") == strComment)
						{
							drv = oSysQuery.GetEqpTag(strResourceName);
							paraChangeState oState = new paraChangeState(strResourceName, strOper , strStoreTime , drv ,"","", "" , strStoreSid , fun);										
							oTransaction.Add(oState);
						}
						break;
				
					case "TOOL":
						// Tools read CURRENTSTATE with the ATTRTYPE.SYS enum, and the first row of
						// their system attributes becomes the tag row.
						if (oSysQuery.GetToolInfo(strResourceName,"CURRENTSTATE",ATTRTYPE.SYS) == strComment)
						{
							drv = oSysQuery.GetToolSysAttr(strResourceName)[0];
							paraToolChangeState oState = new paraToolChangeState(strResourceName , strOper , strStoreTime , drv ,"","", "" , strStoreSid , fun);										
							oTransaction.Add(oState);
						}
						break;
				
					case "CAR":

						// Carriers compare their STATE attribute rather than CURRENTSTATE.
						if (oSysQuery.GetCARInfo(strResourceName,"STATE","SYS") == strComment)
						{
							drv = oSysQuery.GetCARTag(strResourceName);
							paraCMSChangeState oState = new paraCMSChangeState(strResourceName , strOper , strStoreTime , drv ,"","", "" , strStoreSid , fun);										
							oTransaction.Add(oState);
						}
						break;
				}
				// If this throws, the catch shows the message and the save button stays enabled.
				oTransaction.DoMesTransaction();		
			
				lblStatus.Text = oSysQuery.GetMessageString("INF-00002", "");
				// Disabling the button after success stops this page from submitting the same
				// completion again.
				btnSave.Enabled =false;
			
			}
			catch(Exception err)
			{
				Display.SetErrMessage(err.Message,this.lblStatus);
				
			}
		}

		/// <summary>
		/// Queues statements in this order: history insert, next-plan insert, delete of the current
		/// plan, then detail rows for each grid row. Every detail row shares strStoreSid as its
		/// history key.
		/// </summary>
		private void BackData()
		{
			//StoreProcedure
			string strStoreSid =oSysQuery.GetStoreProc( STORE_PROC.STORE_SID );	

			DbInsert dbHist = new DbInsert("MES_PM_HIST");

			dbHist.Values("PM_HIST_SID",strStoreSid);
			dbHist.Values("PM_SETUP_SID",dv[idx]["PM_SETUP_SID"].ToString());
			dbHist.Values("PM_PERIOD_SID",dv[idx]["PM_PERIOD_SID"].ToString());
			dbHist.Values("PM_ITEMGROUP_SID",dv[idx]["PM_ITEMGROUP_SID"].ToString());
			dbHist.Values("RESOURCETYPE",dv[idx]["RESOURCETYPE"].ToString());
			dbHist.Values("PMTYPE",dv[idx]["PMTYPE"].ToString());
			dbHist.Values("RESOURCESID",dv[idx]["RESOURCESID"].ToString());			
			dbHist.Values("RESOURCENAME",dv[idx]["RESOURCENAME"].ToString());
			dbHist.Values("PLANDATE",dv[idx]["PLANDATE"].ToString());
			// ACTUALDATE and UPDATETIME each get their own store-procedure time call.
			dbHist.Values("ACTUALDATE",oSysQuery.GetStoreProc( STORE_PROC.STORE_TIME ));
			dbHist.Values("TOLERANCE",dv[idx]["TOLERANCE"].ToString());
			dbHist.Values("PMSTATUS","FINISH");
			dbHist.Values("ALM_TYPE_SID",dv[idx]["ALM_TYPE_SID"].ToString());
			dbHist.Values("USERID",User.Identity.Name);
			dbHist.Values("UPDATETIME",oSysQuery.GetStoreProc( STORE_PROC.STORE_TIME ));
            dbHist.Values("TAG","1");

			dbHist.Values("DESCR", this.ttbDescr.Text);

			SaveList.Add(dbHist.GetSql());


			// The next plan is queued before the current plan's delete, and both come from the
			// same row of dv.
			GetPlan(idx);			
			SaveList.Add("DELETE FROM MES_PM_PLAN WHERE PM_PLAN_SID ='" + Query.SqlValue(dv[idx]["PM_PLAN_SID"].ToString()) + "'");
			
			for (int i=0;i < dgdQuery.Items.Count; i ++)			
			{
				int CellCnt = 2;
				int findCnt = 0;
				
				// An item without data collection gets one FINISH detail row with SAMPLESEQ 0 and
				// an empty value.
				if(dvItem[i]["DCFLAG"].ToString() != "T")
				{
					DbInsert db = new DbInsert("MES_PM_HIST_DETAIL");
					db.Values("PM_HIST_DETAIL_SID",oSysQuery.GetStoreProc( STORE_PROC.STORE_SID ));
					db.Values("PM_HIST_SID",strStoreSid);
					db.Values("PM_ITEM_SID",dvItem[i]["PM_ITEM_SID"].ToString());
					db.Values("ITEMNAME",dvItem[i]["ITEMNAME"].ToString());
					db.Values("ITEMSTATUS","FINISH");
					db.Values("SAMPLESEQ",0);
					db.Values("ITEMVALUE","");
					db.Values("USERID",User.Identity.Name);
					db.Values("UPDATETIME",oSysQuery.GetStoreProc( STORE_PROC.STORE_TIME ));
					SaveList.Add(db.GetSql());
				}
				else
				{
					// One detail row per sample; SAMPLESEQ runs from 1 to SAMPLESIZE.
					for (int j=0 ;j < Convert.ToInt32(dvItem[i]["SAMPLESIZE"].ToString()); j ++)
					{
						
						// Sample text boxes start at cell 2. An empty box throws before findCnt
						// moves, so findCnt equals j; for SAMPLESIZE 3 this reads cells 2, 3 and
						// 4.
						string itemvalue = ((System.Web.UI.WebControls.TextBox)dgdQuery.Items [i].Cells [findCnt + CellCnt] .Controls [0] ) .Text;
						string itemname = dvItem[i]["ITEMNAME"].ToString();
						string disItemName = itemname + oUI.GetFaceString("Measurement") + (j+1);

						if(itemvalue != "" )
						{
							//判斷測試值是否超出規格上下限
							sql = "SELECT DATATYPE,UPSPEC,LOWSPEC FROM MES_PM_ITEM "; 
							sql+= " WHERE ItemName =N'" + Query.SqlValue(itemname) +"'";
							// Spec limits are looked up by item name, and the first returned row
							// is used.
							dvQuery = oSysQuery.DoQuery(sql);

							// Spec limits are compared as decimals, and both bounds are inclusive.
							// For example, LOWSPEC 10 and UPSPEC 20 accept 10 through 20. CHAR
							// items are never checked, and only the limits that are set apply.
							if(dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["LOWSPEC"].ToString() != "" && dvQuery[0]["UPSPEC"].ToString() != "")
							{
								if(Convert.ToDecimal(dvQuery[0]["LOWSPEC"]) > Convert.ToDecimal(itemvalue)|| Convert.ToDecimal(itemvalue) >Convert.ToDecimal(dvQuery[0]["UPSPEC"]))
									throw new Exception(oSysQuery.GetMessageString("ERR-00016",disItemName));			
							}
							else if(dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["LOWSPEC"].ToString() != "" )
							{
								if(Convert.ToDecimal(dvQuery[0]["LOWSPEC"]) > Convert.ToDecimal(itemvalue))
									throw new Exception(oSysQuery.GetMessageString("ERR-00016",disItemName));			
							}
							else if(dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["UPSPEC"].ToString() != "" )
							{
								if(Convert.ToDecimal(itemvalue) >Convert.ToDecimal(dvQuery[0]["UPSPEC"]))
									throw new Exception(oSysQuery.GetMessageString("ERR-00016",disItemName));			
							}

							DbInsert db =new DbInsert("MES_PM_HIST_DETAIL");
							db.Values("PM_HIST_DETAIL_SID",oSysQuery.GetStoreProc( STORE_PROC.STORE_SID ));
							db.Values("PM_HIST_SID",strStoreSid);
							db.Values("PM_ITEM_SID",dvItem[i]["PM_ITEM_SID"].ToString());
							db.Values("ITEMNAME",itemname);
							db.Values("ITEMSTATUS","FINISH");
							db.Values("SAMPLESEQ",j +1);
							db.Values("ITEMVALUE",itemvalue );
							db.Values("USERID",User.Identity.Name);
							db.Values("UPDATETIME",oSysQuery.GetStoreProc( STORE_PROC.STORE_TIME ));
							SaveList.Add(db.GetSql());
							
							findCnt++;						
							
						}
						else
						{
							// Every sample of a data-collection item must be filled in; one blank
							// box stops the whole save with ERR-00021.
							throw new Exception(oSysQuery.GetMessageString("ERR-00021",disItemName));			
						}

						
					}
				}
				
			}

		}

		/// <summary>
		/// Adds SAMPLESIZE text boxes to each data row of a data-collection item, from cell 2
		/// onward. An item needing fewer samples than the widest item leaves its extra cells empty.
		/// Header and footer rows are skipped.
		/// </summary>
		private void dgdQuery_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{			
				if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem || e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item)
				{					
			
					int itemSize = 0;
					if(dvItem[(e.Item.DataSetIndex)]["DCFLAG"].ToString() == "T") 
						itemSize = Convert.ToInt32(dvItem[(e.Item.DataSetIndex)]["SAMPLESIZE"]);
			
					for (int i=0; i < itemSize; i++)
					{
						System.Web.UI.WebControls.TextBox txtBox = new System.Web.UI.WebControls.TextBox();							
						// Fixed width of 90 keeps the input boxes the same size across measurement
						// columns.
						txtBox.Width  = new Unit (90);

						txtBox.EnableViewState = true;
						e.Item.Cells[i+2].Controls.Add(txtBox);
					}					
				}
			}
			catch(Exception err)
			{
				Display.SetErrMessage(err.Message,this.lblStatus);
			}
		}

		/// <summary>
		/// Queues the insert for the next plan from the setup row and its period. The window runs
		/// Tolerance days on each side of the new plan date; with tolerance 3 it opens 3 days
		/// before and closes 3 days after.
		/// </summary>
		private void GetPlan(int RowIndex)
		{
			sql = " SELECT MES_PM_SETUP.PM_SETUP_SID,MES_PM_SETUP.PMTYPE,MES_PM_SETUP.PM_PERIOD_SID,MES_PM_SETUP.PM_ITEMGROUP_SID,MES_PM_SETUP.TOLERANCE,MES_PM_SETUP.PERIODRULE,MES_PM_SETUP.ALM_TYPE_SID,MES_PM_SETUP.SEC_RIGHT_SID,MES_PM_PERIOD.PERIODCODE ";			
			sql+= " FROM MES_PM_SETUP,MES_PM_PERIOD ";			
			sql+= " WHERE MES_PM_SETUP.PM_SETUP_SID='" + Query.SqlValue(dv[RowIndex]["PM_SETUP_SID"].ToString()) + "' ";
			sql+= " AND MES_PM_SETUP.PM_PERIOD_SID = MES_PM_PERIOD.PM_PERIOD_SID ";
			dvSetup = oSysQuery.DoQuery(sql);

			// Tolerance must be an integer count of days, or Convert.ToInt32 throws.
			int Tolerance = Convert.ToInt32(dvSetup[0]["TOLERANCE"].ToString());
			// The next date is counted from the old plan's date. This uses dv[idx] rather than
			// dv[RowIndex], which are the same row when called with idx.
			DateTime dtPlanDate = Convert.ToDateTime(GetPlanDate (dvSetup[0]["PERIODCODE"].ToString(),dv[idx]["PLANDATE"].ToString(),dvSetup[0]["PERIODRULE"].ToString())) ;
			DateTime dtStartDate = dtPlanDate.AddDays(-Tolerance) ;
			DateTime dtDueDate = dtPlanDate.AddDays(Tolerance) ;

			DbInsert dbPlan = new DbInsert("MES_PM_PLAN");
			dbPlan.Values("PM_PLAN_SID",oSysQuery.GetStoreProc( STORE_PROC.STORE_SID ) );
			dbPlan.Values("PM_SETUP_SID",dvSetup[0]["PM_SETUP_SID"].ToString() );
			dbPlan.Values("PM_PERIOD_SID",dvSetup[0]["PM_PERIOD_SID"].ToString() );
			dbPlan.Values("PM_ITEMGROUP_SID",dvSetup[0]["PM_ITEMGROUP_SID"].ToString() );
			dbPlan.Values("RESOURCETYPE",dv[idx]["RESOURCETYPE"].ToString() );
            dbPlan.Values("PMTYPE",dvSetup[0]["PMTYPE"].ToString() );
			dbPlan.Values("RESOURCESID",dv[idx]["RESOURCESID"].ToString() );
			dbPlan.Values("RESOURCENAME",dv[idx]["RESOURCENAME"].ToString() );
			// The window dates are written at midnight, with the time fixed in the format string.
			dbPlan.Values("STARTDATE", dtStartDate.ToString ("yyyy/MM/dd 00:00:00"));
			dbPlan.Values("PLANDATE", dtPlanDate.ToString ("yyyy/MM/dd 00:00:00"));
			dbPlan.Values("TOLERANCE",dvSetup[0]["TOLERANCE"].ToString() );
			dbPlan.Values("DUEDATE",dtDueDate.ToString ("yyyy/MM/dd 00:00:00"));
			// The new plan starts with SENDMAIL set to N.
			dbPlan.Values("SENDMAIL","N");
			dbPlan.Values("ALM_TYPE_SID",dvSetup[0]["ALM_TYPE_SID"].ToString() );
			dbPlan.Values("USERID",User.Identity.Name);
			dbPlan.Values("UPDATETIME",oSysQuery.GetStoreProc( STORE_PROC.STORE_TIME ));
			dbPlan.Values("TAG","1");
			dbPlan.Values("SEC_RIGHT_SID",dvSetup[0]["SEC_RIGHT_SID"].ToString());
			SaveList.Add(dbPlan.GetSql());
		}

		/// <summary>
		/// Moves the start date forward by one period and returns it formatted at midnight. Rule
		/// ACTUAL counts from the current time; any other rule counts from BaseDate.
		/// </summary>
		private string GetPlanDate(string Code ,string BaseDate ,string Rule)
		{
			DateTime dtToday = DateTime.Now; 

			DateTime time;
			if(Rule == "ACTUAL")
				time = dtToday;
			else
				time = Convert.ToDateTime(BaseDate);

			// The last character is the unit and the rest is the count, so "2W" adds 14 days and
			// "3M" adds three calendar months. A code holding only a unit letter has no count, and
			// Convert.ToInt32 throws.
			string strunit = Code.Substring(Code.Length -1 ,1);				
			int Period = Convert.ToInt32 (Code.Substring(0,Code.Length-1));
			
			//計算下次PM日期

			switch (strunit)
			{
				case "D"://Day
					time = time.AddDays(Period) ;
					break;

				case "W"://Week
					time = time.AddDays(Period*7) ;
					break;

				case "M"://Month
					time = time.AddMonths(Period) ;
					break;

				case "Y"://Year
					time = time.AddYears(Period) ;
					break;

			}
			
			return time.ToString ("yyyy/MM/dd 00:00:00");
		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Returns to the plan list page without saving anything.
				Response.Redirect("PMPlan.aspx");	
			}
			catch(Exception err)
			{
				Display.SetErrMessage(err.Message,this.lblStatus);
			}
		}

	}

}
