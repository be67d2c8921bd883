/*
 * Shows the preventive maintenance plans for one resource, picked through three linked lists: a
 * resource type, a group or type under it, and a resource name. Changing the type refills the
 * groups and names, and changing the group refills the names. Each refill ends in QueryData, which
 * builds the plan query in LoadData, marks rows outside their date window as not editable in
 * CheckData, and binds the grid. Selected indexes and the last query are kept in Session, so a
 * later first load restores the same view. The skip and extend row actions queue SQL in SaveList,
 * run it through Query.DoTransaction, then requery.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using WipReference;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// PMPlan 的摘要描述。
	/// </summary>
	public class PMPlan : quaroLix.Utility.web.FRE.FREGridDataPage
	{
		protected System.Web.UI.WebControls.Label lblResourceType;
		protected System.Web.UI.WebControls.DropDownList ddlResourceType;
	
		protected System.Web.UI.WebControls.Label lblResourceName;
		protected System.Web.UI.WebControls.DropDownList ddlResourceName;

		protected System.Web.UI.WebControls.Label lblResourceGroup;
		protected System.Web.UI.WebControls.DropDownList ddlResourceGroup;
		
		protected System.Web.UI.WebControls.Button btnQuery;
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Label lblFunName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.DataGrid dgdQuery;

		/// <summary>
		/// Hidden inputs that btnExtend_Click reads: the day count, the description and a flag. The
		/// handler does nothing unless the flag is neither "False" nor empty.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfdExtendDay;

		protected System.Web.UI.HtmlControls.HtmlInputHidden hfdExtendDescr;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfdAddFlag;


		/// <summary>
		/// dvItem holds the enabled items of the item group's active version, and each one becomes
		/// a detail row. dvSetup holds the setup row joined to its period, which GetPlan and
		/// GetPlanByExtendDay read from row 0.
		/// </summary>
		private System.Data.DataView dvItem,dvSetup;
		/// <summary>
		/// Statements queued for one skip or extend action. Each request gets a new page object, so
		/// the list starts empty and holds only that action's statements when they reach
		/// DoTransaction.
		/// </summary>
		private ArrayList SaveList = new ArrayList();
		/// <summary>
		/// FieldName and FieldValue carry the column names chosen in a switch to the DataBind that
		/// follows it. sql holds the last query built, and Resourcetype holds the EQP, TOOL or CAR
		/// code that LoadData sets.
		/// </summary>
		private string FieldName,FieldValue,Resourcetype,sql;

		private void Page_Load(object sender, System.EventArgs e) 
		{
			try
			{
				// Users without the PMPlan right get a script that opens the application's default
				// page in the top frame, and the response stops here.
				if (!Query.ChkSysUserRight(User.Identity.Name, "PMPlan"))
				{
					Response.Write("<script>window.open('"+Request.ApplicationPath+"/Default.aspx','_top')</script>");
					Response.End();
					return;
				}
				if(!this.IsPostBack) 
				{
					this.dvQuery = null;
					// The lists are filled in the order type, group, name, and each saved index is
					// restored before the next fill, because each fill reads the selection of the
					// list before it.
					ShowResourceType();
					if (Session["pPlan_ResourceType"]!= null && Session["pPlan_ResourceType"].ToString()!="")
						this.ddlResourceType.SelectedIndex = Convert.ToInt32(Session["pPlan_ResourceType"].ToString());
					
					ShowResourceGroup();
					if (Session["pPlan_ResourceGroup"]!= null && Session["pPlan_ResourceGroup"].ToString()!="")
						this.ddlResourceGroup.SelectedIndex = Convert.ToInt32(Session["pPlan_ResourceGroup"].ToString());

					ShowResourceName();
					if (Session["pPlan_ResourceName"]!= null && Session["pPlan_ResourceName"].ToString()!="")
						this.ddlResourceName.SelectedIndex = Convert.ToInt32(Session["pPlan_ResourceName"].ToString());

					// The saved query is bound here, but QueryData below runs its own query and
					// rebinds the grid anyway.
					if(Session["pPlan_QuerySql"]!=null && Session["pPlan_QuerySql"].ToString()!="")
						this.dgdQuery.DataSource = Query.DoQuery(Session["pPlan_QuerySql"].ToString());
					
					// When there is no name to choose, the INF-00001 message is shown through the
					// catch below instead of a grid.
					if(ddlResourceName.SelectedItem != null)
						QueryData();
					else
						throw new Exception(Query.GetMessageString("INF-00001"));
				}
				
				// Column 5's header is set on every request, postbacks included, from the page's
				// text resources.
				this.dgdQuery.Columns[5].HeaderText=_UIFace.GetFaceString("colPeriodCode");
				
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
			finally 
			{
				// Control texts are applied on the first load only, and also when that load
				// failed.
				if(!this.IsPostBack)
					_UIFace.SetPageControlText(this);
			}
			
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit so that PMPlan_Init is attached before the
		/// Init event is raised.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 此為 ASP.NET Web Form 設計工具所需的呼叫。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 設計工具支援所需的方法 - 請勿使用程式碼編輯器
		/// 修改這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.ddlResourceType.SelectedIndexChanged += new System.EventHandler(this.ddlResourceType_SelectedIndexChanged);
			this.ddlResourceName.SelectedIndexChanged += new System.EventHandler(this.btnQuery_Click);
			this.ddlResourceGroup.SelectedIndexChanged +=new System.EventHandler(this.ddlResourceGroup_SelectedIndexChanged);
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			this.dgdQuery.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemCreated);
			this.dgdQuery.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.PreRender += new System.EventHandler(this.dgdQuery_PreRender);
			this.dgdQuery.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_EditCommand);
			this.dgdQuery.SortCommand +=new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgdQuery_SortCommand);
			this.dgdQuery.DeleteCommand +=new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_DeleteCommand);
			this.dgdQuery.ItemDataBound +=new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new EventHandler(this.PMPlan_Init);
		}
		
		#region 自訂函數

		/// <summary>
		/// SQL 字串值跳脫單引號
		/// </summary>
		private string EscapeSql(string value)
		{
			// Doubles each single quote so the value can sit inside a quoted SQL literal: a'b
			// becomes a''b. Null becomes an empty string.
			return value == null ? "" : value.Replace("'", "''");
		}
		
		/// <summary>
		/// 顯示資源類型
		/// </summary>
		private void ShowResourceType() 
		{
			try 
			{
				// The positions 0 to 5 here are the numbers stored in
				// Session["pPlan_ResourceType"], so reordering these entries changes what a saved
				// index restores.
				this.ddlResourceType.Items.Insert(0, new ListItem("EQP GROUP","EQPGROUP"));
				this.ddlResourceType.Items.Insert(1, new ListItem("EQP TYPE","EQPTYPE"));
				this.ddlResourceType.Items.Insert(2, new ListItem("Tool GROUP","TOOLGROUP"));
				this.ddlResourceType.Items.Insert(3, new ListItem("Tool TYPE","TOOLTYPE"));
				this.ddlResourceType.Items.Insert(4, new ListItem("CAR GROUP","CARGROUP"));
				this.ddlResourceType.Items.Insert(5, new ListItem("CAR TYPE","CARTYPE"));
				this.ddlResourceType.SelectedIndex = 0;
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}

		/// <summary>
		/// 顯示資源群組
		/// </summary>
		private void ShowResourceGroup() 
		{
			try 
			{
				string sqltemp;
				System.Data.DataView dva = new DataView();
	


				// Picks the data source and column names for the second list. The two equipment
				// cases use Query lookups with a value column; the tool and carrier cases run
				// plain queries with no value column, so their items carry text only.
				switch(ddlResourceType.SelectedItem.Value.ToUpper())
				{
					case "EQPGROUP":
					{
						dva = this.Query.GetEqpAllGroup();

						if(dva!=null)
						{
							dva.Sort="GROUPNAME";
							FieldName = "GROUPNAME";
							FieldValue = "EQP_GROUP_SID";
						}
						break;
					}
					case "EQPTYPE":
					{							
						dva = this.Query.GetEqpAllType();

						if(dva!=null)
						{
							dva.Sort="TYPE";
							FieldName = "TYPE";
							FieldValue = "EQP_TYPE_SID";
						}				
						break;
					}
					case "TOOLGROUP":
					{
						sqltemp = "SELECT GROUPNAME FROM MES_TOOL_GROUP ORDER BY GROUPNAME";
						dva = Query.DoQuery(sqltemp);

						if(dva!=null)
						{
							FieldName = "GROUPNAME";
							FieldValue = "";
						}				
						break;
					}
					case "TOOLTYPE":
					{
						sqltemp = "SELECT TYPE FROM MES_TOOL_TYPE ORDER BY TYPE";
						dva = Query.DoQuery(sqltemp);

						if(dva!=null)
						{
							FieldName = "TYPE";
							FieldValue = "";
						}						
						break;
					}
					case "CARGROUP":
					{
						sqltemp = "SELECT GROUPNAME FROM MES_CMS_GROUP ORDER BY GROUPNAME";
						dva = Query.DoQuery(sqltemp);

						if(dva!=null)
						{
							FieldName = "GROUPNAME";
							FieldValue = "";
						}						
						break;
					}
					case "CARTYPE":
					{			
						sqltemp = "SELECT TYPE FROM MES_CMS_TYPE ORDER BY TYPE";
						dva = Query.DoQuery(sqltemp);

						if(dva!=null)
						{
							FieldName = "TYPE";
							FieldValue = "";
						}						
						break;
					}
				}

				// If the chosen case returned null, the list binds to null and keeps the column
				// names from an earlier call.
				this.ddlResourceGroup.DataSource = dva;
				this.ddlResourceGroup.DataTextField = FieldName;
				this.ddlResourceGroup.DataValueField = FieldValue;
				this.ddlResourceGroup.DataBind();
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}

		/// <summary>
		/// 顯示資源名稱
		/// </summary>
		private void ShowResourceName() 
		{
			try 
			{
				string sqltemp;
				System.Data.DataView dva = new DataView();
				// With no type or group there are no names, and the old ones are dropped.
				if (this.ddlResourceType.SelectedItem == null || this.ddlResourceGroup.SelectedItem == null)
				{
					this.ddlResourceName.Items.Clear();
					return;
				}

				// Each case reads the group list's selected Text, not its value, so tool and
				// carrier groups, which were bound without a value column, still match. The text
				// enters the queries through EscapeSql.
				switch(ddlResourceType.SelectedItem.Value.ToUpper())
				{
					case "EQPGROUP":
					{
						dva = this.Query.GetEqpGroupEquip(ddlResourceGroup.SelectedItem.Text);
						if(dva!=null)
						{
							FieldName = "EQUIPMENT";
							dva.Sort="EQUIPMENT";
						}
						break; 
					}
					case "EQPTYPE":
					{
						dva = this.Query.GetEqpTypeEquip(ddlResourceGroup.SelectedItem.Text);
						if(dva!=null)
						{
							FieldName = "EQUIPMENT";
							dva.Sort="EQUIPMENT";
						}										
						break;
					}
					case "TOOLGROUP":
					{
						sqltemp =
							" SELECT MES_TOOL_MAST.TOOLNAME FROM MES_TOOL_GROUP,MES_TOOL_GROUP_TOOL,MES_TOOL_MAST "+
							" WHERE MES_TOOL_GROUP.GROUPNAME = '"+EscapeSql(ddlResourceGroup.SelectedItem.Text)+"'"+
							" AND MES_TOOL_GROUP_TOOL.TOOL_MAST_SID = MES_TOOL_MAST.TOOL_MAST_SID "+
							" AND MES_TOOL_GROUP_TOOL.TOOL_GROUP_SID = MES_TOOL_GROUP.TOOL_GROUP_SID "+
							" ORDER BY MES_TOOL_MAST.TOOLNAME";
						dva = Query.DoQuery(sqltemp);
						if(dva!=null)
						{
							FieldName = "TOOLNAME";
							dva.Sort="TOOLNAME";
						}						
						break;
					}
					case "TOOLTYPE":
					{
						sqltemp =
							" SELECT MES_TOOL_MAST.TOOLNAME FROM MES_TOOL_TYPE,MES_TOOL_MAST"+
							" WHERE MES_TOOL_TYPE.TYPE='"+EscapeSql(ddlResourceGroup.SelectedItem.Text)+"'"+
							" AND MES_TOOL_TYPE.TOOL_TYPE_SID = MES_TOOL_MAST.TOOL_TYPE_SID"+
							" ORDER BY MES_TOOL_MAST.TOOLNAME";
						dva = Query.DoQuery(sqltemp);
						if(dva!=null)
						{
							FieldName = "TOOLNAME";
							dva.Sort="TOOLNAME";
						}											
						break;
					}
					case "CARGROUP":
					{
						sqltemp =
							" SELECT B.CARRIERNO FROM MES_CMS_GROUP A,MES_CMS_CAR B,MES_CMS_GROUP_CAR C"+
							" WHERE A.GROUPNAME = '"+EscapeSql(ddlResourceGroup.SelectedItem.Text)+"'"+
							" AND C.CMS_CAR_SID = B.CMS_CAR_SID "+
							" AND C.CMS_GROUP_SID = A.CMS_GROUP_SID "+
							" ORDER BY B.CARRIERNO";
						dva = Query.DoQuery(sqltemp);
						if(dva!=null)
						{
							FieldName = "CARRIERNO";
							dva.Sort="CARRIERNO";
						}						
						break;
					}
					case "CARTYPE":
					{			
						sqltemp =
							" SELECT B.CARRIERNO FROM MES_CMS_TYPE A,MES_CMS_CAR B"+
							" WHERE A.TYPE='"+EscapeSql(ddlResourceGroup.SelectedItem.Text)+"'"+
							" AND A.CMS_TYPE_SID = B.CMS_TYPE_SID"+
							" ORDER BY B.CARRIERNO";
						dva = Query.DoQuery(sqltemp);							
						if(dva!=null)
						{
							FieldName = "CARRIERNO";
							dva.Sort="CARRIERNO";
						}						
						break;
					}
				}

				// No DataValueField is set here, so each name's value is its text, and LoadData
				// reads the text.
				this.ddlResourceName.Items.Clear();
				this.ddlResourceName.DataSource = dva;
				this.ddlResourceName.DataTextField = FieldName;
				this.ddlResourceName.DataBind();
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}

		/// <summary>
		/// 查詢資料
		/// </summary>
		private void QueryData()
		{
			try 
			{
				LoadData();
				// dvQuery is null when LoadData found no rows, because CheckData replaces an empty
				// view with null. In that case the grid is hidden and INF-00001 is shown.
				if (dvQuery != null)
				{			
					this.dgdQuery.Visible = true;	
					// Every requery starts again at the first page.
					this.dgdQuery.CurrentPageIndex = 0;
					dgdQuery.DataSource=dvQuery;
					this.dgdQuery.DataBind();
				}
				else
				{
					this.dgdQuery.Visible = false;
					throw new Exception(Query.GetMessageString("INF-00001"));
				}
			}
			catch(Exception err)
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, this.lblStatus);
			}
			finally
			{	
				// This runs even after a failure, so the next first load restores the same three
				// selections.
				Session["pPlan_ResourceGroup"] = this.ddlResourceGroup.SelectedIndex;
				Session["pPlan_ResourceType"] = this.ddlResourceType.SelectedIndex;
				Session["pPlan_ResourceName"] = this.ddlResourceName.SelectedIndex;
			}
		}

		#endregion

		#region Event

		/// <summary>
		/// Also wired to the name list's SelectedIndexChanged, so picking a name requeries just as
		/// the button does.
		/// </summary>
		private void btnQuery_Click(object sender, System.EventArgs e) 
		{
			QueryData();
		}

		private void ddlResourceType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Groups must be refilled before names, because the names are read for the newly
				// selected group.
				ShowResourceGroup();
				ShowResourceName();
				if(ddlResourceName.SelectedItem != null)
					QueryData();
				else
				{
					// With no name the previous resource's plans are dropped.
					this.dvQuery = null;
					this.dgdQuery.Visible = false;
				}
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}

		private void ddlResourceGroup_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				ShowResourceName();
				if(ddlResourceName.SelectedItem != null)
					QueryData();
				else
				{
					// With no name the previous resource's plans are dropped.
					this.dvQuery = null;
					this.dgdQuery.Visible = false;
				}
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}
		private void dgdQuery_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e) 
		{
			try 
			{
				// DataSetIndex indexes into dvQuery, so this assumes dvQuery still holds the rows
				// in the order the grid was bound with. The plan key is passed to
				// PMPlanModify.aspx through Session["pKey"].
				Session["pKey"] = this.dvQuery[e.Item.DataSetIndex]["PM_PLAN_SID"].ToString();

				Response.Redirect("PMPlanModify.aspx");
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}
		private void dgdQuery_ItemDataBound (object sender, DataGridItemEventArgs e)
		{
			try
			{
				// Only items whose cell 1 holds exactly one control get these changes. The indexes
				// assume buttons at Controls[0] of cells 1 and 2 and at Controls[1] of cell 3, the
				// same position dgdQuery_ItemCreated uses.
				if (e.Item.Cells[1].Controls.Count == 1)
				{
					// All three buttons are disabled on rows that CheckData marked "F". The button
					// texts are set on every row either way.
					if (this.dvQuery[e.Item.DataSetIndex]["EDITENABLE"].ToString()=="F")
					{
						((System.Web.UI.WebControls.Button)e.Item.Cells[1].Controls[0]).Enabled=false;
						((System.Web.UI.WebControls.Button)e.Item.Cells[2].Controls[0]).Enabled=false;
						((System.Web.UI.WebControls.Button)e.Item.Cells[3].Controls[1]).Enabled=false;
					}

					((System.Web.UI.WebControls.Button)e.Item.Cells[1].Controls[0]).Text=_UIFace.GetFaceString("btnSkip");
					((System.Web.UI.WebControls.Button)e.Item.Cells[2].Controls[0]).Text=_UIFace.GetFaceString("btnFinish");
					((System.Web.UI.WebControls.Button)e.Item.Cells[3].Controls[1]).Text=_UIFace.GetFaceString("btnExtend");
				}
			}
			catch (Exception err)
			{
				// Writes the error straight into the label with its own colors, instead of calling
				// SetErrMessage.
				this.lblStatus.Text = err.Message;
				this.lblStatus.Style.Add("Background-color", "DarkRed");
				this.lblStatus.Style.Add("Color", "White");
			}
		}

		private void dgdQuery_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{
				string sqltemp,iSid;
				// One id is taken up front because the history row and each of its detail rows
				// share it.
				iSid = Query.GetStoreProc(WipReference.STORE_PROC.GetSid);

				// Lists the enabled items in the active version of this plan's item group. Each
				// one gets a detail row marked SKIP below.
				sqltemp=" SELECT A.*"+
					" FROM MES_PM_ITEM A,MES_PM_ITEMGROUP_ITEM B,MES_PM_ITEMGROUP_VER C ,MES_PM_ITEMGROUP D"+
					" WHERE D.PM_ITEMGROUP_SID = '"+EscapeSql(this.dvQuery[e.Item.DataSetIndex]["PM_ITEMGROUP_SID"].ToString())+"'" +
					" AND A.STATUS = 'Enable'"+
					" AND B.PM_ITEM_SID = A.PM_ITEM_SID"+
					" AND B.PM_ITEMGROUP_VER_SID = C.PM_ITEMGROUP_VER_SID"+
					" AND C.REVSTATE ='ACTIVE'"+
					" AND D.PM_ITEMGROUP_SID = C.PM_ITEMGROUP_SID ";
						
				dvItem=Query.DoQuery(sqltemp);

				//寫入資料表 MES_PM_HIST
				DbInsert db=new DbInsert("MES_PM_HIST");
				db.Values("PM_HIST_SID", iSid);
				db.Values("PM_SETUP_SID", this.dvQuery[e.Item.DataSetIndex]["PM_SETUP_SID"].ToString());
				db.Values("PM_PERIOD_SID", this.dvQuery[e.Item.DataSetIndex]["PM_PERIOD_SID"].ToString());
				db.Values("PM_ITEMGROUP_SID", this.dvQuery[e.Item.DataSetIndex]["PM_ITEMGROUP_SID"].ToString());
				db.Values("RESOURCETYPE", this.dvQuery[e.Item.DataSetIndex]["RESOURCETYPE"].ToString());
				db.Values("PMTYPE", this.dvQuery[e.Item.DataSetIndex]["PMTYPE"].ToString());
				db.Values("RESOURCESID", this.dvQuery[e.Item.DataSetIndex]["RESOURCESID"].ToString());
				db.Values("RESOURCENAME", this.dvQuery[e.Item.DataSetIndex]["RESOURCENAME"].ToString());
				db.Values("PLANDATE", this.dvQuery[e.Item.DataSetIndex]["PLANDATE"].ToString());
				db.Values("ACTUALDATE", Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate));
				db.Values("TOLERANCE", this.dvQuery[e.Item.DataSetIndex]["TOLERANCE"].ToString());
				// The old plan is recorded with status SKIP, its original PLANDATE, and the system
				// date as ACTUALDATE.
				db.Values("PMSTATUS","SKIP");
				db.Values("ALM_TYPE_SID", this.dvQuery[e.Item.DataSetIndex]["ALM_TYPE_SID"].ToString());
				db.Values("USERID",User.Identity.Name);
				db.Values("UPDATETIME", Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate));
				db.Values("TAG", "1");
				// Statements queue in this order: history insert, the next plan's insert from
				// GetPlan, delete of the old plan, then the detail inserts.
				SaveList.Add(db.GetSql());

				//計算 Plan
				GetPlan(e.Item.DataSetIndex);	

				//刪除 Plan
				SaveList.Add("DELETE FROM MES_PM_PLAN WHERE PM_PLAN_SID ='"+EscapeSql(this.dvQuery[e.Item.DataSetIndex]["PM_PLAN_SID"].ToString())+"'");

				//寫入資料表 MES_PM_HIST_DETAIL
				if(dvItem!=null)
				{
					for(int i=0;i<dvItem.Count;i++)
					{
						DbInsert db2=new DbInsert("MES_PM_HIST_DETAIL");
						db2.Values("PM_HIST_DETAIL_SID", Query.GetStoreProc(WipReference.STORE_PROC.GetSid));
						db2.Values("PM_HIST_SID", iSid);
						db2.Values("PM_ITEM_SID", dvItem[i]["PM_ITEM_SID"].ToString());
						db2.Values("ITEMNAME", dvItem[i]["ITEMNAME"].ToString());
						db2.Values("ITEMSTATUS","SKIP");
						db2.Values("SAMPLESEQ", "");
						db2.Values("ITEMVALUE","");
						db2.Values("USERID", User.Identity.Name);
						db2.Values("UPDATETIME", Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate));
						SaveList.Add(db2.GetSql());
					}
				}
	
				if (SaveList.Count == 0)
					return;
				SaveList.TrimToSize();
				string[] SqlNonQuery=new string[SaveList.Count+1];
				for (int i = 0; i < SaveList.Count; i++)
					SqlNonQuery.SetValue(Convert.ToString(SaveList[i]), i);			

				// The success message is set only when DoTransaction returns true, but the grid is
				// requeried either way.
				if (Query.DoTransaction(SqlNonQuery))
				{
					lblStatus.Text = Query.GetMessageString("INF-00002","");
				}	

				QueryData();

				// (Count-1)/PageSize is the index of the last page. For example, 21 rows at 10 per
				// page give 20/10 = 2, so a page index of 3 would drop to 2.
				if(dgdQuery.CurrentPageIndex > (dvQuery.Count-1)/dgdQuery.PageSize)
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1)/dgdQuery.PageSize;
			}
			catch(Exception err)
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}


		/// <summary>
		/// Rebuilds dvQuery for the selected name. It throws ERR-00015 when the name list is empty,
		/// and the caller's catch shows that message.
		/// </summary>
		private void LoadData() 
		{
			this.dvQuery = null;
			if (this.ddlResourceName.Items.Count<= 0)
				throw new Exception(Query.GetMessageString("ERR-00015"));


			// A group choice and a type choice map to the same stored code: EQPGROUP and EQPTYPE
			// give EQP, TOOLGROUP and TOOLTYPE give TOOL, and CARGROUP and CARTYPE give CAR.
			switch(ddlResourceType.SelectedItem.Value.ToUpper())
			{
				case "EQPGROUP":
				case "EQPTYPE":
				{
					Resourcetype="EQP";
					break;
				}
				case "TOOLGROUP":
				case "TOOLTYPE":
				{
					Resourcetype="TOOL";
					break;
				}
				case "CARGROUP":
				case "CARTYPE":
				{
					Resourcetype="CAR";
					break;
				}
			}
	
			// Each row gets a literal EDITENABLE value of 'T', which CheckData may change to F.
			// The type code is one of three fixed strings, so only the name is escaped. Rows are
			// ordered by plan date, then by name.
			sql= "SELECT MES_PM_PLAN.*,MES_PM_ITEMGROUP.GROUPNAME AS PMGROUP,MES_PM_PLAN.RESOURCENAME AS PMRESOURCE,MES_PM_PERIOD.PERIODCODE,'T' EDITENABLE,MES_PM_PERIOD.PERIODNAME " +
					" FROM MES_PM_PLAN,MES_PM_ITEMGROUP,MES_PM_PERIOD" +
					" WHERE MES_PM_PLAN.RESOURCENAME = '" + EscapeSql(this.ddlResourceName.SelectedItem.Text.ToString()) + "'" +
					" AND MES_PM_PLAN.RESOURCETYPE = '" + Resourcetype.ToString() + "'" +
					" AND MES_PM_PLAN.PM_ITEMGROUP_SID = MES_PM_ITEMGROUP.PM_ITEMGROUP_SID"+
					" AND MES_PM_PLAN.PM_PERIOD_SID = MES_PM_PERIOD.PM_PERIOD_SID"+
					" ORDER BY MES_PM_PLAN.PLANDATE,MES_PM_PLAN.RESOURCENAME ";

			dvQuery = Query.DoQuery(sql);
			CheckData();
			// The query and type code are kept for a later first load, which binds pPlan_QuerySql
			// before requerying.
			Session["pPlan_QuerySql"] = sql; 
			Session["ResourceType"]=Resourcetype;
		}

		/// <summary>
		/// Queues the insert of the next plan after a skip. The setup row supplies the period code,
		/// rule and tolerance, and GetPlanDate moves the date forward one period. The window then
		/// spans the tolerance on either side: with tolerance 3, the start is 3 days before the
		/// plan date and the due date 3 days after.
		/// </summary>
		private void GetPlan(int RowIndex)
		{
			sql=	" SELECT MES_PM_SETUP.PM_SETUP_SID,MES_PM_SETUP.PMTYPE,MES_PM_SETUP.PM_PERIOD_SID,MES_PM_SETUP.PM_ITEMGROUP_SID,MES_PM_SETUP.TOLERANCE,MES_PM_SETUP.PERIODRULE,MES_PM_SETUP.SEC_RIGHT_SID,MES_PM_SETUP.ALM_TYPE_SID,MES_PM_PERIOD.PERIODCODE ";
			sql+=" FROM MES_PM_SETUP,MES_PM_PERIOD ";
			sql+=" WHERE MES_PM_SETUP.PM_SETUP_SID='"+EscapeSql(this.dvQuery[RowIndex]["PM_SETUP_SID"].ToString())+"' ";
			sql+=" AND MES_PM_SETUP.PM_PERIOD_SID = MES_PM_PERIOD.PM_PERIOD_SID ";
			
			dvSetup=Query.DoQuery(sql);

			// TOLERANCE must convert to an integer. Otherwise this throws, and the handler's catch
			// shows the error before DoTransaction runs.
			int Tol=Convert.ToInt32(this.dvSetup[0]["TOLERANCE"].ToString());
			System.DateTime PlanDate=Convert.ToDateTime(GetPlanDate(dvSetup[0]["PERIODCODE"].ToString(),this.dvQuery[RowIndex]["PLANDATE"].ToString(),dvSetup[0]["PERIODRULE"].ToString()));
			System.DateTime StartDate=PlanDate.AddDays(-Tol);
			System.DateTime DueDate=PlanDate.AddDays(Tol);

			//寫入資料表 MES_PM_PLAN
			DbInsert db2=new DbInsert("MES_PM_PLAN");
			db2.Values("PM_PLAN_SID", Query.GetStoreProc(WipReference.STORE_PROC.GetSid));
			db2.Values("PM_SETUP_SID", dvSetup[0]["PM_SETUP_SID"].ToString());
			db2.Values("PM_PERIOD_SID", dvSetup[0]["PM_PERIOD_SID"].ToString());
			db2.Values("PM_ITEMGROUP_SID", dvSetup[0]["PM_ITEMGROUP_SID"].ToString());
			// RESOURCETYPE, RESOURCESID and RESOURCENAME come from row 0, not dvQuery[RowIndex]; every row
			// shares them only because LoadData filters on one resource name and type.
			db2.Values("RESOURCETYPE", this.dvQuery[0]["RESOURCETYPE"].ToString());
			db2.Values("PMTYPE", dvSetup[0]["PMTYPE"].ToString());
			db2.Values("RESOURCESID", this.dvQuery[0]["RESOURCESID"].ToString());
			db2.Values("RESOURCENAME", this.dvQuery[0]["RESOURCENAME"].ToString());
			// Dates are written as text at midnight, so the hours and minutes GetPlanDate kept are
			// dropped here.
			db2.Values("STARTDATE",string.Format("{0:yyyy\\/MM\\/dd 00:00:00}",StartDate));
			db2.Values("PLANDATE",string.Format("{0:yyyy\\/MM\\/dd 00:00:00}",PlanDate));
			db2.Values("TOLERANCE", dvSetup[0]["TOLERANCE"].ToString());
			db2.Values("DUEDATE",string.Format("{0:yyyy\\/MM\\/dd 00:00:00}",DueDate));
			db2.Values("SENDMAIL", "N");
			db2.Values("ALM_TYPE_SID", dvSetup[0]["ALM_TYPE_SID"].ToString());
			db2.Values("USERID",User.Identity.Name);
			db2.Values("UPDATETIME", Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate));
			db2.Values("TAG", "1");
			db2.Values("SEC_RIGHT_SID", dvSetup[0]["SEC_RIGHT_SID"].ToString());
			SaveList.Add(db2.GetSql());

		}

		/// <summary>
		/// Returns a base date moved forward by one period. Rule "ACTUAL" starts from the current
		/// time; any other rule starts from the old plan date. The code's last character is the
		/// unit and the rest is the count: "2W" adds 14 days and "3M" adds three months. An unknown
		/// unit leaves the date as it is, and a count that is not a number throws.
		/// </summary>
		private string GetPlanDate(string Code,string BaseDate,string Rule)
		{
			System.DateTime Now=System.DateTime.Now;
			System.DateTime PlanDate;
			if(Rule=="ACTUAL")
				PlanDate=Now;
			else
				PlanDate=Convert.ToDateTime(BaseDate);
				
			string DType= Code.Substring(Code.Length-1,1);
			int DNum=Convert.ToInt32(Code.Substring(0,Code.Length-1));

			switch(DType)
			{
				case "D":
					PlanDate=PlanDate.AddDays(DNum);
					break;
				case "W":
					PlanDate=PlanDate.AddDays(7*DNum);
					break;
				case "M":
					PlanDate=PlanDate.AddMonths(DNum);
					break;
				case "Y":
					PlanDate=PlanDate.AddYears(DNum);
					break;
			}
			// Seconds are forced to 00, while hours and minutes are kept.
			return string.Format("{0:yyyy\\/MM\\/dd HH:mm:00}",PlanDate);
		}


		/// <summary>
		/// Queues the insert of the plan that replaces an extended one. Unlike GetPlan, the new
		/// plan date is the old PLANDATE plus ExtendDay, with no period step. With ExtendDay 5 and
		/// tolerance 2, the start falls 3 days and the due date 7 days after the old plan date.
		/// </summary>
		private void GetPlanByExtendDay(int RowIndex,int ExtendDay)
		{
			sql=	" SELECT MES_PM_SETUP.PM_SETUP_SID,MES_PM_SETUP.PMTYPE,MES_PM_SETUP.PM_PERIOD_SID,MES_PM_SETUP.PM_ITEMGROUP_SID,MES_PM_SETUP.TOLERANCE,MES_PM_SETUP.PERIODRULE,MES_PM_SETUP.ALM_TYPE_SID,MES_PM_SETUP.SEC_RIGHT_SID,MES_PM_PERIOD.PERIODCODE ";
			sql+=" FROM MES_PM_SETUP,MES_PM_PERIOD ";
			sql+=" WHERE MES_PM_SETUP.PM_SETUP_SID='"+EscapeSql(this.dvQuery[RowIndex]["PM_SETUP_SID"].ToString())+"' ";
			sql+=" AND MES_PM_SETUP.PM_PERIOD_SID = MES_PM_PERIOD.PM_PERIOD_SID ";
			
			dvSetup=Query.DoQuery(sql);



			int Tol=Convert.ToInt32(this.dvSetup[0]["TOLERANCE"].ToString());
			System.DateTime PlanDate=Convert.ToDateTime(this.dvQuery[RowIndex]["PLANDATE"].ToString()).AddDays(ExtendDay);
			System.DateTime StartDate=PlanDate.AddDays(-Tol);
			System.DateTime DueDate=PlanDate.AddDays(Tol);

			//寫入資料表 MES_PM_PLAN
			DbInsert db2=new DbInsert("MES_PM_PLAN");
			db2.Values("PM_PLAN_SID", Query.GetStoreProc(WipReference.STORE_PROC.GetSid));
			db2.Values("PM_SETUP_SID", dvSetup[0]["PM_SETUP_SID"].ToString());
			db2.Values("PM_PERIOD_SID", dvSetup[0]["PM_PERIOD_SID"].ToString());
			db2.Values("PM_ITEMGROUP_SID", dvSetup[0]["PM_ITEMGROUP_SID"].ToString());
			// RESOURCETYPE comes from row 0 while the resource id and name come from dvQuery[RowIndex]; the
			// query filters on one resource type, so row 0 holds the same type.
			db2.Values("RESOURCETYPE", this.dvQuery[0]["RESOURCETYPE"].ToString());
			db2.Values("PMTYPE", dvSetup[0]["PMTYPE"].ToString());
			db2.Values("RESOURCESID", this.dvQuery[RowIndex]["RESOURCESID"].ToString());
			db2.Values("RESOURCENAME", this.dvQuery[RowIndex]["RESOURCENAME"].ToString());
			db2.Values("STARTDATE",string.Format("{0:yyyy\\/MM\\/dd 00:00:00}",StartDate));
			db2.Values("PLANDATE",string.Format("{0:yyyy\\/MM\\/dd 00:00:00}",PlanDate));
			db2.Values("TOLERANCE", dvSetup[0]["TOLERANCE"].ToString());
			db2.Values("DUEDATE",string.Format("{0:yyyy\\/MM\\/dd 00:00:00}",DueDate));
			db2.Values("SENDMAIL", "N");
			db2.Values("ALM_TYPE_SID", dvSetup[0]["ALM_TYPE_SID"].ToString());
			db2.Values("USERID",User.Identity.Name);
			db2.Values("UPDATETIME", Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate));
			db2.Values("TAG", "1");
			db2.Values("SEC_RIGHT_SID", dvSetup[0]["SEC_RIGHT_SID"].ToString());
			SaveList.Add(db2.GetSql());
		}

		/// <summary>
		/// Sets EDITENABLE to F on each row whose start-to-due window does not contain today, then
		/// accepts the changes as current values. Today comes from the first ten characters of the
		/// database system date, so the time of day is ignored. An empty view becomes null, which
		/// QueryData reports.
		/// </summary>
		private void CheckData()
		{
			try 
			{
				for (int i = 0; i < dvQuery.Count; i++)
				{
					// The system date is fetched again for each row.
					DateTime Now = Convert.ToDateTime(Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate).Substring(0,10));
					DateTime StartDate = Convert.ToDateTime(dvQuery[i]["STARTDATE"].ToString());
					DateTime DueDate = Convert.ToDateTime(dvQuery[i]["DUEDATE"].ToString());
					    
					// The boundaries count as inside: a row that starts or is due today stays
					// editable.
					if(StartDate>Now || DueDate<Now)
						dvQuery[i]["EDITENABLE"]="F";
				}
				dvQuery.Table.AcceptChanges();

				if(dvQuery.Count==0)
					dvQuery = null;
			}
			catch(Exception err)
			{
				lblStatus.Text = err.Message;
				this.lblStatus.Style.Add("Background-color", "DarkRed");
				this.lblStatus.Style.Add("Color", "White");
			}
		}

		#endregion

		#region 換頁
		private void dgdQuery_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e) 
		{
			// Leaves edit mode and rebinds to the current dvQuery, which keeps any sort set by
			// dgdQuery_SortCommand.
			dgdQuery.EditItemIndex = -1;
			dgdQuery.CurrentPageIndex = e.NewPageIndex;
			this.dgdQuery.DataSource = dvQuery ;
			this.dgdQuery.DataBind();
		}
		#endregion

		#region 重新換算總共幾頁

		private void dgdQuery_PreRender(object sender, System.EventArgs e) 
		{
			try 
			{
				ShowPageTotal(dgdQuery);
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}

		#endregion

		#region 資料排序

		private void dgdQuery_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e) 
		{
			dgdQuery.EditItemIndex = -1;
			// The sort is applied to dvQuery itself, so later paging and DataSetIndex lookups
			// follow the sorted order.
			dvQuery.Sort = e.SortExpression;
			this.dgdQuery.DataSource = dvQuery ;
			this.dgdQuery.DataBind();
		}
		#endregion

		#region Query 每列 Button 事件
		private void dgdQuery_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e) 
		{
			try 
			{
				// The handler must be attached each time items are created, postbacks included.
				// Otherwise the extend button's click has no handler to raise on the postback.
				if (e.Item.ItemType == ListItemType.AlternatingItem ||
					e.Item.ItemType == ListItemType.EditItem ||
					e.Item.ItemType == ListItemType.Item ||
					e.Item.ItemType == ListItemType.SelectedItem)
				{
					System.Web.UI.WebControls.Button btn = (System.Web.UI.WebControls.Button)e.Item.Cells[3].Controls[1];
					btn.Click += new EventHandler(this.btnExtend_Click);
					// On mouse-down the client-side ExtendClick script runs before the postback.
					btn.Attributes["OnMouseDown"]="javascript:ExtendClick() ";
				}
			}
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}

		#endregion

		#region Extend

		/// <summary>
		/// 展延
		/// </summary>
		private void btnExtend_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(hfdAddFlag.Value=="False"||hfdAddFlag.Value=="")
					return;

				// The row index is found by walking up from the clicked button to its cell and
				// then to its grid row.
				TableCell cell = (TableCell) ((Button) sender).Parent;
				DataGridItem row = (DataGridItem) cell.Parent;
				int RowIndex=row.DataSetIndex;
				string sqltemp,iSid;

				
				// Only a FormatException becomes ERR-00005. A number beyond the Int16 range throws
				// an OverflowException, which reaches the outer catch with its own message.
				try
				{
					Convert.ToInt16(hfdExtendDay.Value.ToString());
				}
				catch(FormatException)
				{
					throw new Exception(Query.GetMessageString("ERR-00005", _UIFace.GetFaceString("lblExtendDay")));
				}
						
				// A day count of zero or less is refused with ERR-00003.
				if(Convert.ToInt16(hfdExtendDay.Value)<=0)
				{
					throw new Exception(Query.GetMessageString("ERR-00003", _UIFace.GetFaceString("lblExtendDay")));
				}

				iSid = Query.GetStoreProc(WipReference.STORE_PROC.GetSid);

				// The same item query as in the skip handler, run for the clicked row's item
				// group.
				sqltemp=" SELECT A.*"+
					" FROM MES_PM_ITEM A,MES_PM_ITEMGROUP_ITEM B,MES_PM_ITEMGROUP_VER C ,MES_PM_ITEMGROUP D"+
					" WHERE D.PM_ITEMGROUP_SID = '"+EscapeSql(this.dvQuery[RowIndex]["PM_ITEMGROUP_SID"].ToString())+"'" +
					" AND A.STATUS = 'Enable'"+
					" AND B.PM_ITEM_SID = A.PM_ITEM_SID"+
					" AND B.PM_ITEMGROUP_VER_SID = C.PM_ITEMGROUP_VER_SID"+
					" AND C.REVSTATE ='ACTIVE'"+
					" AND D.PM_ITEMGROUP_SID = C.PM_ITEMGROUP_SID ";

				dvItem=Query.DoQuery(sqltemp);

				//寫入資料表 MES_PM_HIST
				DbInsert db=new DbInsert("MES_PM_HIST");
				db.Values("PM_HIST_SID", iSid);
				db.Values("PM_SETUP_SID", this.dvQuery[RowIndex]["PM_SETUP_SID"].ToString());
				db.Values("PM_PERIOD_SID", this.dvQuery[RowIndex]["PM_PERIOD_SID"].ToString());
				db.Values("PM_ITEMGROUP_SID", this.dvQuery[RowIndex]["PM_ITEMGROUP_SID"].ToString());
				db.Values("RESOURCETYPE", this.dvQuery[RowIndex]["RESOURCETYPE"].ToString());
				db.Values("PMTYPE", this.dvQuery[RowIndex]["PMTYPE"].ToString());
				db.Values("RESOURCESID", this.dvQuery[RowIndex]["RESOURCESID"].ToString());
				db.Values("RESOURCENAME", this.dvQuery[RowIndex]["RESOURCENAME"].ToString());
				db.Values("PLANDATE", this.dvQuery[RowIndex]["PLANDATE"].ToString());
				db.Values("ACTUALDATE", Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate));
				db.Values("TOLERANCE", this.dvQuery[RowIndex]["TOLERANCE"].ToString());
				// The history row gets status EXTEND, the day count and the trimmed description.
				// The detail rows below use ITEMSTATUS SKIP, as the skip handler does.
				db.Values("PMSTATUS","EXTEND");
				db.Values("ALM_TYPE_SID", this.dvQuery[RowIndex]["ALM_TYPE_SID"].ToString());
				db.Values("USERID",User.Identity.Name);
				db.Values("UPDATETIME", Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate));
				db.Values("TAG", "1");
				db.Values("ExtendDay", Convert.ToInt16(hfdExtendDay.Value));
				db.Values("ExtendDescr", hfdExtendDescr.Value.ToString().Trim());
				SaveList.Add(db.GetSql());

				int ExDay=Convert.ToInt16(hfdExtendDay.Value);
				// The replacement plan is queued before the old plan's delete, in the same
				// statement list.
				GetPlanByExtendDay(RowIndex,ExDay);	

				//刪除 Plan
				SaveList.Add("DELETE FROM MES_PM_PLAN WHERE PM_PLAN_SID ='"+EscapeSql(this.dvQuery[RowIndex]["PM_PLAN_SID"].ToString())+"'");

				//寫入資料表 MES_PM_HIST_DETAIL
				if(dvItem!=null)
				{
					for(int i=0;i<dvItem.Count;i++)
					{
						DbInsert db2=new DbInsert("MES_PM_HIST_DETAIL");
						db2.Values("PM_HIST_DETAIL_SID", Query.GetStoreProc(WipReference.STORE_PROC.GetSid));
						db2.Values("PM_HIST_SID", iSid);
						db2.Values("PM_ITEM_SID", dvItem[i]["PM_ITEM_SID"].ToString());
						db2.Values("ITEMNAME", dvItem[i]["ITEMNAME"].ToString());
						db2.Values("ITEMSTATUS","SKIP");
						db2.Values("SAMPLESEQ", "");
						db2.Values("ITEMVALUE","");
						db2.Values("USERID", User.Identity.Name);
						db2.Values("UPDATETIME", Query.GetStoreProc(WipReference.STORE_PROC.GetSysDate));
						SaveList.Add(db2.GetSql());
					}
				}
	
				if (SaveList.Count == 0)
					return;
				SaveList.TrimToSize();
				string[] SqlNonQuery=new string[SaveList.Count+1];
				for (int i = 0; i < SaveList.Count; i++)
					SqlNonQuery.SetValue(Convert.ToString(SaveList[i]), i);			

				if (Query.DoTransaction(SqlNonQuery))
				{
					lblStatus.Text = Query.GetMessageString("INF-00002","");
				}	

				QueryData();

				if(dgdQuery.CurrentPageIndex > (dvQuery.Count-1)/dgdQuery.PageSize)
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1)/dgdQuery.PageSize;
			}
			catch(Exception err)
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}
		}
		#endregion

		/// <summary>
		/// Looks up the function title for the current culture. The label keeps its markup text
		/// when the lookup returns an empty string.
		/// </summary>
		private void PMPlan_Init(object sender, EventArgs e)
		{
			try
			{
				_freName = "PMPlan";
				_freTitle = GetFunName(_freName,CultureName);

				if( _freTitle != "")
					this.lblFunName.Text=_freTitle;
			}				
			catch (Exception err) 
			{
				quaroLix.Resource.Display.SetErrMessage(err.Message, lblStatus);
			}


		}
	}
}
