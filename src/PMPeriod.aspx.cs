/*
 * Lists, adds, edits and deletes rows of MES_PM_PERIOD in a paged, sortable DataGrid. The query
 * result is kept as a DataView in Session["dvQuery"] and restored in PMPeriod_Init on every
 * postback, so all grid handlers work on the same cached view and update it after each database
 * write to keep the two in step. A new record starts as a placeholder row with MOD "A" at position
 * 0 of the table and is edited in place; loaded and saved rows carry MOD "U". Cancel, paging,
 * sorting and delete drop that placeholder before leaving edit mode. Writes go through
 * oSysQuery.DoTransaction, with the row's TAG passed on updates and deletes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Reflection;
using System.Configuration;
using WipReference;
using quaroLix.Resource;
using quaroLix.Data;
using quaroLix.Data.Schema;

namespace quaroLix.PM.Admin
{
	public class PMPeriod : System.Web.UI.Page
	{
		protected Button btnAdd;
		protected Label lblStatus;
		protected TextBox ttbPeriod;
		/// <summary>
		/// Taken from Session["QueryObj"]; used for the rights check, messages, queries, new keys
		/// and transactions.
		/// </summary>
		private WipReference.Query oSysQuery;
		private string sql;		
		quaroLix.Resource.Customize oUI;
		protected Button btnQuery;
		protected DataGrid dgdQuery;
		protected Label lblFunName;
		protected Label lblPeriodName;
		protected Button Button1;
		/// <summary>
		/// Null on first load; on postback it is the session copy restored in PMPeriod_Init, and
		/// DataSetIndex values from the grid index straight into it.
		/// </summary>
		private DataView dvQuery;

			
		/// <summary>
		/// Filled from message key ANS-00002 on every load; protected so the page markup can read
		/// it.
		/// </summary>
		protected  string DelConfirmStr="";   
		/// <summary>
		/// Set when Cancel or paging removed the placeholder at index 0. Because rows below it move
		/// up one, dgdQuery_EditCommand subtracts one from the clicked item index. A new page
		/// object is created for each request, so it starts false each time.
		/// </summary>
		private bool DelFlag=false;
		/// <summary>
		/// Runs after PMPeriod_Init has restored oSysQuery and dvQuery. It checks the right, sets
		/// the function title and client script, then queries on first load or rebinds the cached
		/// view on postback.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{		
			try
			{
				Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
					
				oSysQuery = (WipReference.Query)Session["QueryObj"];	

				// System right check
				if(!oSysQuery.ChkSysUserRight(User.Identity.Name, "PMPeriod"))
				{	
					// A user without the PMPeriod right gets a script that sends the top window to
					// Default.aspx, and the response stops here.
					Response.Write("<script>window.open('"+Request.ApplicationPath+"/Default.aspx','_top')</script>");
					Response.End();
					return;
				}

				quaroLix.Data.quaroLixQuery oQuery;
				oQuery= new quaroLixQuery(oSysQuery,Session["CultureInfo"]);				
				string sFunName=oQuery.GetFunName("PMPeriod", Session["CultureInfo"].ToString() );

				if(sFunName!="")
					lblFunName.Text=sFunName;


                 
 				DelConfirmStr = oSysQuery.GetMessageString("ANS-00002");	

				// Pressing Enter in the search box clicks btnQuery instead of submitting the form
				// another way.
				ttbPeriod.Attributes["onkeypress"]=" if (window.event.keyCode==13) {btnQuery.click();return false; }" ;	
				
				//Client資源檔,外部dll resource
				oUI=new quaroLix.Resource.Customize("quaroLix.Face",Assembly.Load(ConfigurationSettings.AppSettings["ResourceAssembly"]),Session["CultureInfo"]);

				// Clearing the session copy first keeps a view from an earlier visit out of this
				// page's handlers.
				if(!IsPostBack)
				{
					dvQuery=null;
					Session["dvQuery"]=null;
					QueryData();	
				
					oUI.SetPageControlText(this);
				}
				else //因aspx net2009/4/20 若沒以下會第一個DataRow的Sacn Code會挖掉，Table會少一筆
				{
					// Handlers call DataBind without setting DataSource again, except for Add, so
					// the restored view has to be attached here on every postback.
					dgdQuery.DataSource=dvQuery;
				}
						
			}
			catch ( Exception ex)
			{			
				Display.SetErrMessage(ex.Message, lblStatus);	
			}	
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 此為 ASP.NET Web Form Designer 所需的呼叫.
			//
			InitializeComponent();
			// base.OnInit raises the Init event, so InitializeComponent has to attach
			// PMPeriod_Init before this call or the session state would not be restored.
			base.OnInit(e);
		}
		
		/// <summary>
		/// 此為設計工具支援所必需的方法 - 請勿使用程式碼編輯器修改
		/// 這個方法的內容.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.dgdQuery.ItemCreated += new DataGridItemEventHandler(this.dgdQuery_ItemCreated);
			this.dgdQuery.PageIndexChanged += new DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.CancelCommand +=new DataGridCommandEventHandler(this.dgdQuery_CancelCommand);
			this.dgdQuery.PreRender += new System.EventHandler(this.dgdQuery_PreRender);
			this.dgdQuery.EditCommand += new DataGridCommandEventHandler(this.dgdQuery_EditCommand);
			this.dgdQuery.SortCommand += new DataGridSortCommandEventHandler(this.dgdQuery_SortCommand);
			this.dgdQuery.UpdateCommand += new DataGridCommandEventHandler(this.dgdQuery_UpdateCommand);
			this.dgdQuery.DeleteCommand += new DataGridCommandEventHandler(this.dgdQuery_DeleteCommand);
			this.dgdQuery.ItemDataBound += new DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.PMPeriod_Init);

		}
		#endregion

		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			QueryData();
		}

		#region QueryData

		
	
		/// <summary>
		/// Reloads the grid from the database. Every row gets MOD 'U' so it counts as saved. A
		/// search text of "wk" matches names starting with WK, because both sides are upper-cased
		/// and a trailing % is added.
		/// </summary>
		private void QueryData()
		{
			try
			{				
				sql="SELECT PM_PERIOD_SID AS SID, PERIODNAME, PERIODCODE, DESCR, STATUS, ACTIVEFLAG, "
					+" TAG, 'U' AS  MOD "
					+" FROM MES_PM_PERIOD ";
					
				if(ttbPeriod.Text.Trim().Length>0)
					sql=sql+" WHERE UPPER(PERIODNAME) LIKE UPPER(N'"+WipReference.Query.SqlValue( ttbPeriod.Text )
						+"%')  ORDER BY PERIODNAME";	
				else
					sql=sql+" ORDER BY PERIODNAME";	

				// The new view replaces the session copy even when it is null. When it is null,
				// btnAdd_Click later builds an empty table.
				dvQuery=oSysQuery.DoQuery(sql);
	
				Session["dvQuery"]=dvQuery;
					

				// A null view clears the grid and is reported with message INF-00001 in lblStatus.
				if (dvQuery==null)
				{
					dgdQuery.DataSource=null;
					dgdQuery.DataBind();
					throw new Exception(oSysQuery.GetMessageString("INF-00001"));
				}
	
				dgdQuery.DataSource=dvQuery;
				// The new result may have fewer pages than the old one, so the grid goes back to
				// page 0 and leaves edit mode.
				dgdQuery.CurrentPageIndex = 0;
				dgdQuery.EditItemIndex = -1;
				dgdQuery.DataBind();


			}
			catch (Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}	
		}
		#endregion

		
		#region dgdQuery_ItemCreated
		//因為需要將刪除鍵的Javascript Confirm語法加上
		//在這個dgdQuery_ItemCreated增加檢查項目都會由這增加
		private void dgdQuery_ItemCreated(object sender, DataGridItemEventArgs e)
		{
			// Runs for every item, including items the grid rebuilds on postback, and reads
			// dvQuery by DataSetIndex. That is why the view has to be restored in Init.
			try	
			{												
				//在EditItem時e.Item.Cells[0]是Update鍵,
				if( e.Item.ItemType == ListItemType.EditItem
					|| e.Item.ItemType == ListItemType.Item
					|| e.Item.ItemType == ListItemType.AlternatingItem)
				{	
				
					// Only saved rows get the client-side bDelete and DelKey script, with the
					// period name escaped by ScriptValue. The "A" placeholder gets none.
					if(dvQuery[e.Item.DataSetIndex]["MOD"].ToString()=="U")
					{
						//e.Item.Cells[0].Controls[0]是Delete鍵
						((Button)e.Item.Cells[0].Controls [0]).Attributes["OnMouseOut"]="bDelete=false;";
						((Button)e.Item.Cells[0].Controls [0]).Attributes["OnClick"]=
							"bDelete=true; DelKey='"+WipReference.Query.ScriptValue( dvQuery[e.Item.DataSetIndex]["periodname"].ToString()) +"';";
					}

					if( e.Item.ItemType ==  ListItemType.EditItem)
					{
						//在EditItem時e.Item.Cells[1]是Save鍵
						((Button)e.Item.Cells[1].Controls [0]).Attributes["id"]="btnSave";
						// Cells 0 and 1 hold the command buttons. Every later cell sends Enter to
						// the button given the id btnSave.
						for(int i=2;i<e.Item.Cells.Count;i++) //將其他Cell的Enter鍵都附上執行Save鍵功能
							e.Item.Cells[i].Attributes["onkeypress"]=" if (window.event.keyCode==13) {btnSave.click();return false; }" ;	

					}												
				}									
			}

			catch (Exception ex)
			{			
				Display.SetErrMessage(ex.Message, lblStatus);	
			}	
		}
		#endregion

		#region deletecommand
		/// <summary>
		/// Deleting the unsaved placeholder only drops it from the cache. Deleting a saved row runs
		/// the statements from PmPeriodRec in one transaction, then removes the row from the cached
		/// view.
		/// </summary>
		private void dgdQuery_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{

				// The placeholder can only sit at index 0, so when both checks hold the clicked
				// row is the placeholder and no database call is made.
				if(dvQuery[0]["MOD"].ToString()=="A" 
					&& dvQuery[e.Item.DataSetIndex]["Mod"].ToString()=="A" )
				{
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();
					dgdQuery.EditItemIndex = -1;
					dgdQuery.DataBind();
					return;
				}

									

				ArrayList arrPara=new ArrayList();


				string strRecTime=oSysQuery.GetStoreProc(WipReference.STORE_PROC.PKCommon_GetNewGMTime);
				
				// Rows with ACTIVEFLAG "T", meaning enabled, are refused with WRN-00028 before any
				// SQL is built.
				if( dvQuery[e.Item.DataSetIndex]["ACTIVEFLAG"].ToString()=="T")
					throw new Exception(oSysQuery.GetMessageString("WRN-00028"));

			    string sSid=dvQuery[e.Item.DataSetIndex]["SID"].ToString();
				string strTAG=dvQuery[e.Item.DataSetIndex]["TAG"].ToString();
				
				PmPeriodRec cRec = new PmPeriodRec( sSid, oSysQuery);
				
				arrPara.AddRange(cRec.GetDeleteSqls(User.Identity.Name, strRecTime));
								
				// With no statements the method returns here, so the database, the cache and the
				// grid are left unchanged.
				if(arrPara.Count==0) return;
				
				arrPara.TrimToSize();
				string[] rtnSql=new string[arrPara.Count+1];
				for(int i=0;i<arrPara.Count;i++)
					rtnSql.SetValue(Convert.ToString(arrPara[i]), i);
								
				// The row's TAG, table, key column and SID go along with the statements, so the
				// transaction works on this exact record.
				oSysQuery.DoTransaction(strTAG,"MES_PM_PERIOD","PM_PERIOD_SID",sSid,rtnSql);
			
				lblStatus.Text=oSysQuery.GetMessageString("INF-00005",dvQuery[e.Item.DataSetIndex]["PeriodName"].ToString());
			
				// Delete marks the row, and the AcceptChanges below removes it from the table.
				dvQuery[e.Item.DataSetIndex].Delete(); 
				
				// A placeholder still left at index 0 is dropped as well, because the grid leaves
				// edit mode.
				if(dvQuery.Count>0 && dvQuery[0]["MOD"].ToString()=="A")
					dvQuery.Table.Rows.RemoveAt(0);
	
				// Keeps the current page inside the new range. With PageSize 10, 11 rows and page
				// 1 shown, one delete leaves 10 rows, and (10-1)/10 = 0 moves the grid to page 0.
				// With 0 rows, -1/10 truncates to 0.
				if(dgdQuery.CurrentPageIndex > ((dvQuery.Count-1)/dgdQuery.PageSize))
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1)/dgdQuery.PageSize;
				
				dvQuery.Table.AcceptChanges();	
				dgdQuery.EditItemIndex = -1;

				Session["dvQuery"]=dvQuery;				
				dgdQuery.DataBind();
				
				
			}
			catch( Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}				
		}

		#endregion

		
		#region EditCommand
		/// <summary>
		/// Cancel runs first, so any open edit ends and a placeholder is dropped. For example, if
		/// item 3 is clicked while the placeholder is item 0, the row becomes item 2 and DelFlag
		/// selects index 2.
		/// </summary>
		private void dgdQuery_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
		
			try
			{

				//如果有Mod A機制，EditItemIndex童正確，要修正(-1)
				dgdQuery_CancelCommand(source,e);
				if(DelFlag)
					dgdQuery.EditItemIndex = e.Item.ItemIndex-1;
				else
					dgdQuery.EditItemIndex = e.Item.ItemIndex;	
			
				dgdQuery.DataBind();						

				
			}
			catch( Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}					
		}


		#endregion
		
		
		#region UpdateCommand
		private void dgdQuery_UpdateCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			
			try
			{						
				// Reads the row's MOD from the text of grid cell 9, not from dvQuery.
				string modKey=e.Item.Cells[9].Text;					

				// 資料檢查正確性
				TextBox tbPeriodName=(TextBox)e.Item.Cells[4].Controls[1];

				if(modKey =="A")
				{
				

					// A new name must be non-empty and contain no space. Names of existing rows
					// cannot be edited, so they are not checked here.
					if (tbPeriodName.Text.Length ==0 || tbPeriodName.Text.IndexOf(" ") != -1 )
						throw new Exception(oSysQuery.GetMessageString("ERR-00004",oUI.GetFaceString("lblPeriodName") ));

					// Any exception from Insert or Update skips the two lines below, so the grid
					// stays in edit mode and the message appears in lblStatus.
					InsertToolAttribute(source, e);
				}
				else
				{
					
					UpdateToolAttribute(source, e);												
				}												
				
				dgdQuery.EditItemIndex = -1;
				dgdQuery.DataBind();				
			}
			catch( Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}					
					
		}

		/// <summary>
		/// Inserts the placeholder's values as a new row. It then turns the cached placeholder into
		/// a saved row with the new key, TAG "1" and MOD "U".
		/// </summary>
		private void InsertToolAttribute(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{
				string sSid;

				TextBox tbPeriodName=(TextBox)e.Item.Cells[4].Controls[1];

				RadioButton rbtStatus=(RadioButton)e.Item.Cells[5].Controls[1];

				TextBox tbPeriodValue=(TextBox)e.Item.Cells[6].Controls[1];
				DropDownList ddlPeriodCode=(DropDownList)e.Item.Cells[6].Controls[3];				

				TextBox tbDescription=(TextBox)e.Item.Cells[7].Controls[1];

				sql="SELECT 1 FROM MES_PM_PERIOD "
					+"WHERE PERIODNAME = N'"+ WipReference.Query.SqlValue(tbPeriodName.Text) +"'";

				// Any row returned means the exact name is already taken, and the insert stops
				// with ERR-00001.
				DataView tDv=oSysQuery.DoQuery(sql);

				if(tDv!=null)
					throw new Exception(oSysQuery.GetMessageString("ERR-00001",tbPeriodName.Text));
				
				// The period count must be an integer above 0. Text that is not a number raises
				// FormatException, which the first catch turns into a readable message.
				if (Convert.ToInt32(tbPeriodValue.Text) <= 0)
					throw new Exception(oUI.GetFaceString("colPeriodValue")+oSysQuery.GetMessageString("ERR-00005"));
					
				// The new key comes from GetStoreProc, and the same value is also stored in the
				// view's SID.
				sSid=oSysQuery.GetStoreProc(WipReference.STORE_PROC.PKSEQUENCE_NextSeq);

				DbInsert oInsert=new DbInsert("MES_PM_PERIOD");

				oInsert.Values("PM_PERIOD_SID",sSid);									
				oInsert.Values("PERIODNAME",tbPeriodName.Text);				
				// PERIODCODE is the count followed by the unit letter. For example, "7" with D
				// gives "7D". ItemDataBound splits it back into these two parts.
				oInsert.Values("PERIODCODE",tbPeriodValue.Text.Trim()+ddlPeriodCode.SelectedItem.Value);
				oInsert.Values("DESCR",tbDescription.Text);				
				if(rbtStatus.Checked)
				{
					oInsert.Values("STATUS","Enable");	
					oInsert.Values("ACTIVEFLAG","T");		
				}
				else
				{
					oInsert.Values("STATUS","Disable");	
					oInsert.Values("ACTIVEFLAG","F");		
				}

				oInsert.Values("TAG","1");				
				oInsert.Values("USERID",User.Identity.Name);
                oInsert.Values("UPDATETIME", oSysQuery.GetStoreProc(WipReference.STORE_PROC.PKCommon_GetNewGMTime));

				sql=oInsert.GetSql();
				oInsert=null;
				
				oSysQuery.DoTransaction(sql);				
				lblStatus.Text = oSysQuery.GetMessageString("INF-00003",tbPeriodName.Text);					
				
				// The row is edited in place after the insert succeeds, so it keeps index 0 in the
				// table.
				dvQuery[e.Item.DataSetIndex].BeginEdit();
				dvQuery[e.Item.DataSetIndex]["SID"]=sSid;
				dvQuery[e.Item.DataSetIndex]["PERIODNAME"]=tbPeriodName.Text;
				dvQuery[e.Item.DataSetIndex]["PERIODCODE"]=tbPeriodValue.Text.Trim()+ddlPeriodCode.SelectedItem.Value;
				dvQuery[e.Item.DataSetIndex]["DESCR"]=tbDescription.Text;

				if(rbtStatus.Checked)
				{
					dvQuery[e.Item.DataSetIndex]["STATUS"]="Enable";	
					dvQuery[e.Item.DataSetIndex]["ACTIVEFLAG"]="T";					
				}
				else
				{
					dvQuery[e.Item.DataSetIndex]["STATUS"]="Disable";	
					dvQuery[e.Item.DataSetIndex]["ACTIVEFLAG"]="F";					
				}
				dvQuery[e.Item.DataSetIndex]["TAG"]="1";
				dvQuery[e.Item.DataSetIndex]["MOD"]="U";
				dvQuery[e.Item.DataSetIndex].EndEdit();
							
				dvQuery.Table.AcceptChanges();

			}

			catch(System.FormatException)
			{
					throw new Exception("InsertToolAttribute : "+oUI.GetFaceString("colPeriodValue")+oSysQuery.GetMessageString("ERR-00005"));

			}
			catch(Exception ex)
			{
				// Only the message is passed on, and dgdQuery_UpdateCommand shows it.
				throw new Exception(ex.Message);
			}			
		}
		
		/// <summary>
		/// Saves the edited values of an existing row through PmPeriodRec, passing the cached TAG.
		/// It then writes the same values and an increased TAG into the cached row, so the next
		/// save of this row uses the new TAG.
		/// </summary>
		private void UpdateToolAttribute(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{										
				
				// SID and TAG come from the cached row. The grid cells hold only the edited
				// values.
				string strRecTime=oSysQuery.GetStoreProc(WipReference.STORE_PROC.PKCommon_GetNewGMTime);
				//修改時別讀新ID，直接讀Orig dv的欄位
				string sSid=dvQuery[e.Item.DataSetIndex]["SID"].ToString();
				string strTAG=dvQuery[e.Item.DataSetIndex]["TAG"].ToString();

				TextBox tbPeriodName=(TextBox)e.Item.Cells[4].Controls[1];

				RadioButton rbtStatus=(RadioButton)e.Item.Cells[5].Controls[1];

				TextBox tbPeriodValue=(TextBox)e.Item.Cells[6].Controls[1];
				DropDownList ddlPeriodCode=(DropDownList)e.Item.Cells[6].Controls[3];				
				
				TextBox tbDescription=(TextBox)e.Item.Cells[7].Controls[1];



				if (Convert.ToInt32(tbPeriodValue.Text) <= 0)
					throw new  Exception(oSysQuery.GetMessageString("ERR-00005",oUI.GetFaceString("colPeriodValue")));

				ArrayList arrPara=new ArrayList();

								

				PmPeriodRec cRec=new PmPeriodRec(sSid, oSysQuery);
				
				cRec["PERIODNAME"]=tbPeriodName.Text;
				cRec["PERIODCODE"]=tbPeriodValue.Text.Trim()+ddlPeriodCode.SelectedItem.Value;
				cRec["DESCR"]=tbDescription.Text;				
				// ACTIVEFLAG follows the status, as on insert, so a disabled period can be deleted.
				// The cached row below follows the same rule.
				if(rbtStatus.Checked)
				{
					cRec["STATUS"]="Enable";	
					cRec["ACTIVEFLAG"]="T";		
				}
				else
				{
					cRec["STATUS"]="Disable";	
					cRec["ACTIVEFLAG"]="F";		
				}
						
				
				arrPara.AddRange(cRec.GetUpdateSqls(User.Identity.Name, strRecTime));

				// With no statements the method returns without a message, and the cached row
				// keeps its old values.
				if(arrPara.Count==0) return;
				
				arrPara.TrimToSize();
				string[] rtnSql=new string[arrPara.Count+1];
				for(int i=0;i<arrPara.Count;i++)
					rtnSql.SetValue(Convert.ToString(arrPara[i]), i);
								
				oSysQuery.DoTransaction(strTAG,"MES_PM_PERIOD","PM_PERIOD_SID",sSid,rtnSql);
				lblStatus.Text = oSysQuery.GetMessageString("INF-00002",tbPeriodName.Text);					
				
				//更新此plu的Dataview
				dvQuery[e.Item.DataSetIndex].BeginEdit();
				dvQuery[e.Item.DataSetIndex]["PERIODNAME"]=tbPeriodName.Text;
				dvQuery[e.Item.DataSetIndex]["PERIODCODE"]=tbPeriodValue.Text.Trim()+ddlPeriodCode.SelectedItem.Value;
				dvQuery[e.Item.DataSetIndex]["DESCR"]=tbDescription.Text;
							
				if(rbtStatus.Checked)
				{
					dvQuery[e.Item.DataSetIndex]["STATUS"]="Enable";	
					dvQuery[e.Item.DataSetIndex]["ACTIVEFLAG"]="T";										
				}
				else
				{
					dvQuery[e.Item.DataSetIndex]["STATUS"]="Disable";
					dvQuery[e.Item.DataSetIndex]["ACTIVEFLAG"]="F";
				}
				// The cache gets IncreaseTag of the TAG that was sent, so it follows the value the
				// transaction was given.
				dvQuery[e.Item.DataSetIndex]["TAG"]=WipReference.Query.IncreaseTag(strTAG);					
				dvQuery[e.Item.DataSetIndex]["MOD"]="U";
				dvQuery[e.Item.DataSetIndex].EndEdit();
					
				dvQuery.Table.AcceptChanges();
				
																
			}

			catch(System.FormatException)
			{
				throw new Exception(oSysQuery.GetMessageString("ERR-00005",oUI.GetFaceString("colPeriodValue")));
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message);
			}			
		}
		
		#endregion
		
			
		#region CancelCommand
		/// <summary>
		/// Leaves edit mode. A placeholder at index 0 is removed and DelFlag is set so that an
		/// EditCommand in the same request can shift its index.
		/// </summary>
		private void dgdQuery_CancelCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{
					//不需更改編修狀態
					if(dgdQuery.EditItemIndex ==-1) return;

					// Only index 0 can hold the placeholder, so checking that one row is enough.
					if(dvQuery[0]["MOD"].ToString()=="A")
					{
						dvQuery.Table.Rows.RemoveAt(0);
						dvQuery.Table.AcceptChanges();
						DelFlag=true;
						
					}


					dgdQuery.EditItemIndex = -1;
					dgdQuery.DataBind();
			}
			catch( Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}					
		}
	
		#endregion

		#region AddCommand
		/// <summary>
		/// Adds one placeholder row at the top of the first page and opens it for editing.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			try
			{
	
				// When the query returned nothing, an empty table with the same columns as the
				// query lets a first record be added.
				if ( dvQuery == null )
				{
					DataTable dtNew=new DataTable();

					dtNew.Columns.Add("SID", typeof(string));
					dtNew.Columns.Add("TAG", typeof(string));
					dtNew.Columns.Add("PERIODNAME", typeof(string));
					dtNew.Columns.Add("PERIODCODE", typeof(string));					
					dtNew.Columns.Add("DESCR", typeof(string));					
					dtNew.Columns.Add("STATUS", typeof(string));					
					dtNew.Columns.Add("ACTIVEFLAG", typeof(string));					
					dtNew.Columns.Add("MOD", typeof(string));					

					dvQuery=new DataView(dtNew);
					Session["dvQuery"]=dvQuery;

				}
				// Only one placeholder can exist at a time, so a second click does nothing.
				if(dvQuery.Count>0 && dvQuery[0]["Mod"].ToString()=="A") return;
				DataRow dr=dvQuery.Table.NewRow();
				
				dr["SID"]="";
				dr["PERIODNAME"]="";
				dr["PERIODCODE"]="";
				dr["DESCR"]="";
				dr["STATUS"]="Disable";
				dr["ACTIVEFLAG"]="F";
				dr["TAG"]="1";
				dr["MOD"]="A";
				// The new row is inserted at index 0 and edited as item 0, so the grid has to show
				// the first page of the unsorted view.
				if(dgdQuery.Items.Count>0)
					dgdQuery.CurrentPageIndex=0;
				dvQuery.Sort="";
				// AcceptChanges leaves the placeholder Unchanged, like the loaded rows, so the
				// later RemoveAt and AcceptChanges calls delete it cleanly.
				dvQuery.Table.Rows.InsertAt(dr,0);
				dvQuery.Table.AcceptChanges();
				dgdQuery.DataSource=dvQuery;
				dgdQuery.EditItemIndex = 0;
				dgdQuery.DataBind();
				
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}
		#endregion

		#region dgdQuery_ItemDataBound
		/// <summary>
		/// Fills the edit template of the row being edited, or the display labels of the other
		/// rows, from the cached view.
		/// </summary>
		private void dgdQuery_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			try
			{
				// Get Item Master Data
				if( e.Item.ItemType == ListItemType.EditItem
					|| e.Item.ItemType == ListItemType.Item
					|| e.Item.ItemType == ListItemType.AlternatingItem)
				{
					
					// Only the edit template has more than one control in cell 1, the Save and
					// Cancel buttons. Display rows hold just the Edit button.
					if(dgdQuery.EditItemIndex != -1 && e.Item.Cells[1].Controls.Count>1)
					{										
						TextBox tbPeriodName=(TextBox)e.Item.Cells[4].Controls[1];					
						RadioButton rbtEnable=(RadioButton)e.Item.Cells[5].Controls[1];

						RadioButton rbtDisable=(RadioButton)e.Item.Cells[5].Controls[3];

						TextBox tbPeriodValue=(TextBox)e.Item.Cells[6].Controls[1];

						DropDownList ddlPeriodCode=(DropDownList)e.Item.Cells[6].Controls[3];				
						

						// The unit list is rebuilt every time the edit row is bound, with items D,
						// W, M and Y.
						ddlPeriodCode.Items.Add("D");					
						ddlPeriodCode.Items.FindByText("D").Value="D";
						ddlPeriodCode.Items.Add("W");					
						ddlPeriodCode.Items.FindByText("W").Value="W";
						ddlPeriodCode.Items.Add("M");
						ddlPeriodCode.Items.FindByText("M").Value="M";
						ddlPeriodCode.Items.Add("Y");
						ddlPeriodCode.Items.FindByText("Y").Value="Y";

						TextBox tbDescr=(TextBox)e.Item.Cells[7].Controls[1];

						

						((Button)e.Item.Cells[0].Controls[0]).Text = oUI.GetFaceString("btnDelete");
						((Button)e.Item.Cells[1].Controls[0]).Text = oUI.GetFaceString("btnSave");
						((Button)e.Item.Cells[1].Controls[2]).Text = oUI.GetFaceString("btnCancel");
						rbtEnable.Text= oUI.GetFaceString("rbtEnable");
						rbtDisable.Text= oUI.GetFaceString("rbtDisable");

						tbPeriodName.Text=dvQuery[e.Item.DataSetIndex]["PeriodName"].ToString();

						string strPeriodCode=dvQuery[e.Item.DataSetIndex]["PeriodCode"].ToString();
						
						if(dvQuery[e.Item.DataSetIndex]["Mod"].ToString()=="A")
						{
							// Only a placeholder lets the name be typed, and it starts with an
							// empty count and unit D.
							tbPeriodName.Enabled=true;
							tbPeriodValue.Text="";
							ddlPeriodCode.SelectedIndex =-1;
							ddlPeriodCode.Items.FindByText("D").Selected=true;
						}
						else
						{
							tbPeriodName.Enabled=false;							
							// "12W" is shown as count "12" with unit "W", taken from the last
							// character.
							tbPeriodValue.Text=strPeriodCode.Substring(0,strPeriodCode.Length-1);
							ddlPeriodCode.SelectedIndex =-1;
														
							ListItem period=ddlPeriodCode.Items.FindByValue(strPeriodCode.Substring(strPeriodCode.Length-1,1));
							if(period!=null)
								period.Selected=true;
							else
								ddlPeriodCode.Items.Insert(0,strPeriodCode.Substring(strPeriodCode.Length-1,1));
						}		
				
						if(dvQuery[e.Item.DataSetIndex]["STATUS"].ToString()=="Enable")
							rbtEnable.Checked=true;
						else
							rbtDisable.Checked=true;

						tbDescr.Text=dvQuery[e.Item.DataSetIndex]["DESCR"].ToString();
																	
					}
					else
					{
						((Button)e.Item.Cells[0].Controls[0]).Text = oUI.GetFaceString("btnDelete");
						((Button)e.Item.Cells[1].Controls[0]).Text = oUI.GetFaceString("btnEdit");

						((Label)e.Item.Cells[4].Controls[1]).Text=dvQuery[e.Item.DataSetIndex]["PERIODNAME"].ToString();

						if(dvQuery[e.Item.DataSetIndex]["STATUS"].ToString()=="Enable")
							((Label)e.Item.Cells[5].Controls[1]).Text=oUI.GetFaceString("rbtEnable");
						else
							((Label)e.Item.Cells[5].Controls[1]).Text=oUI.GetFaceString("rbtDisable");

						((Label)e.Item.Cells[6].Controls[1]).Text=dvQuery[e.Item.DataSetIndex]["PERIODCODE"].ToString();

						((Label)e.Item.Cells[7].Controls[1]).Text=dvQuery[e.Item.DataSetIndex]["DESCR"].ToString();
						
					}
				}

			}
			catch(Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}		
		}
		#endregion

		#region OnSession
		/// <summary>
		/// Runs before view state is loaded, so the rebuilt grid items and all handlers see the
		/// cached view and query object.
		/// </summary>
		private void PMPeriod_Init(object sender, System.EventArgs e)
		{
			if(IsPostBack)
			{
				oSysQuery=(WipReference.Query)Session["QueryObj"];	
				dvQuery=(DataView)Session["dvQuery"];
			}
		}

		#endregion

		#region ShowPageTotal
		/// <summary>
		/// Writes "Total : N Page(s)" into the first cell of the grid table's last row. It does
		/// nothing when there are no items or the table has only one row.
		/// </summary>
		private void ShowPageTotal()
		{
			try
			{
				if(dgdQuery.Items.Count==0 || dgdQuery.Controls.Count==0) return;
				TableRow aRow=new TableRow();
				int aLastRowIndex=((Table)dgdQuery.Controls[0]).Rows.Count-1;
						
				if(aLastRowIndex>0)
				{	
					//取出最後一列
							
					aRow=((Table)dgdQuery.Controls[0]).Rows[aLastRowIndex];
					Label aLab=new Label();
					Literal lit=new Literal();
					lit.Text=" ";
					aLab.Text=" Total : "+Convert.ToString(dgdQuery.PageCount)+" Page(s)";  
							
					//此為Laber字體為White
					aLab.ForeColor=Color.White;   
					//加入此歉空白位置是為了Table的結尾不會置中對齊，會Lock Item 的寬度															
					aRow.Cells[0].Controls.Add(lit);
					//把總筆數加到倒數行再size的那個cell裡，此時#lastrowstyle 的設定會失效（目前只用於顯示）
					aRow.Cells[0].Controls.Add(aLab);                        
				}  
			}
			catch(Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}
		}
		#endregion

				
		#region dgdQuery_PageIndexChanged
		private void dgdQuery_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			try
			{
				//Mod A機制必須退掉
				if(dgdQuery.EditItemIndex!=-1 && dvQuery[0]["MOD"].ToString()=="A")
				{
					
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();
					DelFlag=true;
				}
				
				//退出編輯狀態，更改編輯項目序號到-1				
				dgdQuery.EditItemIndex = -1;
				
				// Keeps the requested page inside the range. With 25 rows and PageSize 10 the last
				// index is (25-1)/10 = 2, so a request for page 3 shows page 2.
				if(e.NewPageIndex > ((dvQuery.Count-1)/dgdQuery.PageSize))
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1)/dgdQuery.PageSize;
				else
					dgdQuery.CurrentPageIndex = e.NewPageIndex;
				
				
				//bind資料
				dgdQuery.DataBind();

			}
			catch( Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}	
				
		}
		#endregion

		#region dgdQuery_PreRender
		/// <summary>
		/// PreRender comes after every event handler has bound the grid, so the total is added to
		/// the table that is finally rendered.
		/// </summary>
		private void dgdQuery_PreRender(object sender, System.EventArgs e)
		{
			//若為Item型態則在此呼叫顯示字型,可避免在Header段顯示已使用字型內容
			try
			{
				ShowPageTotal();
			}
			catch( Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}	
		}

		#endregion

		#region Sort
		private void dgdQuery_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			try
			{
				
				// Sorting would move the placeholder away from index 0, where the other handlers
				// look for it, so it is dropped first.
				if(dvQuery[0]["Mod"].ToString()=="A" )
				{
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();
				}
				//退出編輯狀態，更改編輯項目序號到-1
				dgdQuery.EditItemIndex = -1;
				// The sort expression comes from the clicked column and stays on the cached view
				// for later postbacks until btnAdd_Click clears it.
				dvQuery.Sort = e.SortExpression;
				dgdQuery.DataBind();		
			}
			catch( Exception ex)
			{
				Display.SetErrMessage(ex.Message, lblStatus);	
			}	
		}


		#endregion

		


	}
}
