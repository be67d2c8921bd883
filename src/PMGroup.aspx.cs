/*
 * Lists PM item groups from MES_PM_ITEMGROUP in a paged, sortable DataGrid, filtered by a
 * group-name prefix, and lets the user go to PMGroupModify.aspx to add or edit a group, or delete
 * a group with its versions and items. State is carried in Session: the query object under
 * "QueryObj", the result view under "dvQuery", the filter text under "PMGroupName" and the grid
 * page under "PMGroupNameCurrPage". On a postback, PMGroup_Init puts the cached view back before
 * Page_Load runs. Page_Load checks the user's right, and on a first request it restores the filter
 * and runs QueryData. The grid handlers then work on that cached view and rebind it without
 * querying again.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using quaroLix.Data;
using WipReference;

namespace quaroLix.PM.Admin
{
	public class PMGroup : System.Web.UI.Page
	{
		/// <summary>
		/// Grid column positions; cstDel and cstEdit pick the cells that hold the delete and edit
		/// buttons in dgdQuery_ItemCreated.
		/// </summary>
		const int cstDel = 0;
		const int cstEdit = 1;
		const int cstSID = 2;
		const int cstGroupName =3;
		const int cstDescr = 4;
		const int cstActiveVersion = 5;  
		const int cstCurrentVersion =6;				
		const int cstTAG =7;			
		const int cstMod = 8;
		protected System.Web.UI.WebControls.Label lblFunName;
		protected System.Web.UI.WebControls.DataGrid dgdQuery;
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.Label lblGroupName;
		protected System.Web.UI.WebControls.TextBox ttbGroupName;
		protected System.Web.UI.WebControls.Button btnQuery;
		quaroLix.Resource.Customize oUI;
		Query oSysQuery; 


		/// <summary>
		/// Current result view, kept in Session["dvQuery"] so paging, sorting, edit and delete on
		/// later postbacks use the same rows without a new query.
		/// </summary>
		protected DataView dvQuery;
		protected string DelConfirmStr = "";

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 此呼叫為 ASP.NET Web Form 設計工具所必須。
			//
			InitializeComponent();
			// InitializeComponent must run first so PMGroup_Init is already attached when
			// base.OnInit raises the Init event.
			base.OnInit(e);
		}
		
		/// <summary>
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器
		/// 修改這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgdQuery.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemCreated);
			this.dgdQuery.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.PreRender += new System.EventHandler(this.dgdQuery_PreRender);
			this.dgdQuery.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_EditCommand);
			this.dgdQuery.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgdQuery_SortCommand);
			this.dgdQuery.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_DeleteCommand);
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.PMGroup_Init);

		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Any failure, including a missing session query object, is shown in lblStatus rather
			// than thrown.
			try
			{			
				//*** Expires outdated
				Response.Cache.SetCacheability(HttpCacheability.NoCache);
				//***1.Get Query Object From Session--
				oSysQuery=(Query) (Session["QueryObj"]); 
				//--2.Check Right to use Function --
				if(!oSysQuery.ChkSysUserRight (this.User.Identity .Name ,"PMGroup"))
				{Response.Write("<script>window.open('" + Request.ApplicationPath +  "/Default.aspx','_top')</script>"); Response.End(); return ;}			
				//--3.set Function Name--
				quaroLix.Data.quaroLixQuery quaroLixQuery1=new quaroLixQuery(oSysQuery,Session["CultureInfo"]);
				string sFunName=quaroLixQuery1.GetFunName("PMGroup",Session["CultureInfo"].ToString());
				if(sFunName!="")lblFunName.Text =sFunName;			
			
				// Filled on every request from message ANS-00002, so the value is there however
				// the page was reached.
				DelConfirmStr = oSysQuery.GetMessageString("ANS-00002");						
				// Enter in the filter box clicks the query button on the client and cancels the
				// default form submit.
				ttbGroupName.Attributes["onkeypress"]=" if (window.event.keyCode==13) {btnQuery.click();return false; }";
			
				if(!IsPostBack)
				{
					// A first request drops any view cached by an earlier visit. The saved filter
					// then makes the grid show the same search after returning from the modify
					// page.
					dvQuery=null;
					Session["dvQuery"] = null;
					if(Session["PMGroupName"]!= null)ttbGroupName.Text= Session["PMGroupName"].ToString();
					QueryData();
					//多語系控制
					oUI.SetPageControlText(this);
				}
				else
				{
					// On a postback the grid is bound to the view PMGroup_Init restored, so
					// handlers that call DataBind have data to bind.
					dgdQuery.DataSource =dvQuery;					
				}			
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}
		}

		/// <summary>
		/// Runs before Page_Load on every request. oUI is needed on first requests too, by
		/// SetPageControlText and ItemCreated.
		/// </summary>
		private void PMGroup_Init(object sender, System.EventArgs e)
		{
			try
			{
				//*** Create UI Resource Objects
				oUI =  new  quaroLix.Resource.Customize("quaroLix.Face",System.Reflection.Assembly.Load(System.Configuration.ConfigurationSettings.AppSettings["ResourceAssembly"]),Session["CultureInfo"]);			
				//***1.Get Query Object From Session--
				if(IsPostBack)
				{
					oSysQuery=(Query) (Session["QueryObj"]); 
					if(Session["dvQuery"] != null )dvQuery= (System.Data.DataView) Session["dvQuery"]; else dvQuery = null;
				}
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			//Go to Add Groupp
			try
			{
				Session["Action"] = "Add";
				// The filter is saved so that the list shows the same search on return.
				Session["PMGroupName"]=ttbGroupName.Text;
				Response.Redirect ("PMGroupModify.aspx");						
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}

		}

		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			//Query Groupp
			try
			{
				Session["PMGroupName"] =ttbGroupName.Text;
				Session["PMGroupNameCurrPage"]=null;
				QueryData();
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}
		}

		private void dgdQuery_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			//Go to Edit Group
			try
			{
				Session["Action"] = "Edit";
				// DataSetIndex is the row's position in the whole source, not within the page, so
				// it indexes dvQuery directly on any page. The current page is saved so that
				// QueryData can return to it.
				Session["SID"] = dvQuery[e.Item.DataSetIndex]["SID"];
				Session["GroupName"] = dvQuery[e.Item.DataSetIndex]["GroupName"];	
				Session["PMGroupNameCurrPage"] = dgdQuery.CurrentPageIndex; 								
				Response.Redirect ("PMGroupModify.aspx");						
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}
		}
	
		private void dgdQuery_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			//Delete Group
			DataView dvPMItemGroupVer;
			string sSql;	
			System.Collections.ArrayList alExeSql= new System.Collections.ArrayList();

			try
			{			
							
				//--Check if ver is activeVer ---	
				sSql="SELECT ACTIVEFLAG FROM MES_PM_ITEMGROUP_VER WHERE ACTIVEFLAG = 'YES' AND PM_ITEMGROUP_SID='"+dvQuery[e.Item.DataSetIndex]["SID"].ToString()+"'";
				// DoQuery gives null when nothing matches, so a non-null view means an active
				// version exists and the delete is refused with WRN-00028.
				dvPMItemGroupVer = oSysQuery.DoQuery(sSql);	
				if(dvPMItemGroupVer!= null) throw new Exception(oSysQuery.GetMessageString("WRN-00028")); 
				
				//--Delete PMItemGroupItem--
				sSql="SELECT * FROM MES_PM_ITEMGROUP_VER WHERE PM_ITEMGROUP_SID = '"+dvQuery[e.Item.DataSetIndex]["SID"].ToString()+"'";
				// DELETE statements are collected child-first: items of each version, then the
				// versions, then the group. DoTransaction then runs them together.
				dvPMItemGroupVer=oSysQuery.DoQuery (sSql);
				if(dvPMItemGroupVer!=null)
				foreach (DataRowView drv in dvPMItemGroupVer)
				{
					sSql="SELECT * FROM MES_PM_ITEMGROUP_ITEM WHERE PM_ITEMGROUP_VER_SID ='"+drv["PM_ITEMGROUP_VER_SID"].ToString() +"'";
					DataView dvPMItemGroupItem=oSysQuery.DoQuery(sSql);
					if(dvPMItemGroupItem!=null)
					foreach( DataRowView drvPMItemGroupItem in dvPMItemGroupItem)
						alExeSql.Add("DELETE FROM MES_PM_ITEMGROUP_ITEM WHERE PM_ITEMGROUP_VER_SID = '"+drvPMItemGroupItem["PM_ITEMGROUP_VER_SID"].ToString() +"'"); 
				}	
	
				//--Delete PMItemGroupVer---
				alExeSql.Add("DELETE FROM MES_PM_ITEMGROUP_VER WHERE PM_ITEMGROUP_SID ='"+dvQuery[e.Item.DataSetIndex]["SID"].ToString()+"'"); 

				//--Delete PMItemGroup--
				alExeSql.Add("DELETE FROM MES_PM_ITEMGROUP WHERE PM_ITEMGROUP_SID ='"+dvQuery[e.Item.DataSetIndex]["SID"].ToString()+"'"); 
					
				//--Execute Sql---
				String []aryList2 =new string[alExeSql.Count];
				// Copies the list into the string array that DoTransaction takes.
				for(int iC=0;iC<alExeSql.Count;iC++)
				{aryList2[iC]= alExeSql[iC].ToString();  }
				oSysQuery.DoTransaction(aryList2);
				
				//--Update Page--
				lblStatus.Text= oSysQuery.GetMessageString("INF-00005", "");
				// The row is removed from the cached view instead of running the query again.
				// AcceptChanges commits the removal in the table.
				dvQuery[e.Item.DataSetIndex].Delete();
				dvQuery.Table.AcceptChanges();
				// Keeps the page in range. With page size 10 and 21 rows on page index 2, one
				// delete leaves 20 rows, (20-1)/10 = 1, so the page becomes 1. With no rows left,
				// (0-1)/10 truncates to 0.
				if(dgdQuery.CurrentPageIndex > (dvQuery.Count-1)/dgdQuery.PageSize)
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1)/dgdQuery.PageSize ;
				Session["dvQuery"] =dvQuery;
				dgdQuery.EditItemIndex= -1;
				dgdQuery.DataBind();				
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}		
		}

		private void dgdQuery_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{
				// Header, footer and pager items have no button cells, so only data rows are
				// touched. The delete button sets the client variable bSubmit to true on click and
				// to false on mouse-out.
				if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item
					|| e.Item.ItemType == ListItemType.EditItem || e.Item.ItemType == ListItemType.SelectedItem)
				{
					((Button)e.Item.Cells[cstDel].Controls[0]).Attributes["OnMouseOut"] ="bSubmit=false;";
					((Button)e.Item.Cells[cstDel].Controls[0]).Attributes["OnClick"] ="bSubmit=true;";			
					((Button)e.Item.Cells[cstDel].Controls[0]).Text =oUI.GetFaceString("btnDelete");			
					((Button)e.Item.Cells[cstEdit].Controls[0]).Text =oUI.GetFaceString("btnEdit");
				}
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}	
		}

		private void dgdQuery_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			//Handle paging
			try
			{	
				dgdQuery.EditItemIndex= -1;
				// A first row marked "A" is removed from the table before paging. Rows from
				// QueryData carry "U".
				if(dvQuery!=null && dvQuery[0]["Mod"].ToString().ToUpper() =="A")
				{
					dvQuery.Table.Rows.RemoveAt(0);
					dvQuery.Table.AcceptChanges();
				}
				// Clamps the requested page to the last page of the view.
				if(e.NewPageIndex > (dvQuery.Count-1)/dgdQuery.PageSize )
					dgdQuery.CurrentPageIndex = (dvQuery.Count-1)/dgdQuery.PageSize;
				else
					dgdQuery.CurrentPageIndex = e.NewPageIndex;				
				dgdQuery.DataBind();
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}
		}

		/// <summary>
		/// Runs after binding, once the pager row exists.
		/// </summary>
		private void dgdQuery_PreRender(object sender, System.EventArgs e)
		{
			//Show Total-Page
			try
			{ShowPageTotal();}catch(Exception ex)
			{quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);}
		}

		#region " fuction "
		private void QueryData()
		{
			//--Query Groups--
			try
			{					
				// Every row gets MOD 'U', and DESCR is returned as OnLineDescr.
				string sSql="SELECT 'U' AS MOD," + 
					" PM_ITEMGROUP_SID AS SID,"+
					" GROUPNAME," +			
					" DESCR AS OnLineDescr,"+
					" ACTIVEVERSION," + 
					" CURRENTVERSION," +
					" TAG,USERID,UPDATETIME" +
					" FROM MES_PM_ITEMGROUP " +	
					"  WHERE 1=1  ";
					
					
				// Case-insensitive prefix match: the filter "ab" becomes UPPER(GROUPNAME) LIKE
				// UPPER(N'ab%'). The text goes through Query.SqlValue first.
				if (ttbGroupName.Text.Trim().Length >0)
					sSql=sSql+" AND UPPER(GROUPNAME) LIKE UPPER(N'"+Query.SqlValue(ttbGroupName.Text) + "%') ORDER BY GROUPNAME";
				else
					sSql=sSql+" ORDER BY GROUPNAME"; 
				dvQuery=oSysQuery.DoQuery (sSql);
				Session["dvQuery"] = dvQuery;	

				// With no rows, the grid and the cache are cleared, and message INF-00001 is
				// thrown so the catch shows it in lblStatus.
				if (dvQuery==null) 
				{
					dgdQuery.DataSource = null;
                    Session["dvQuery"] = null;
					dgdQuery.DataBind();
					throw new Exception(oSysQuery.GetMessageString("INF-00001"));
				}
				dgdQuery.DataSource =dvQuery;
				dgdQuery.EditItemIndex= -1;									
				if(Session["PMGroupNameCurrPage"] != null  ) 
				{
					// A saved page beyond the last is clamped. Saved page 3 with 25 rows and page
					// size 10 gives iPages = (25-1)/10 = 2, so page 2.
					int iCurr=Convert.ToInt32(Session["PMGroupNameCurrPage"].ToString());
					int iPages=(dvQuery.Count-1)/dgdQuery.PageSize;
					if(iCurr > iPages) dgdQuery.CurrentPageIndex = iPages;
					else dgdQuery.CurrentPageIndex = iCurr;
				}				
				else dgdQuery.CurrentPageIndex=0;
				dgdQuery.DataBind ();
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}
		}

		private void ShowPageTotal()
		{
			//Show PageTotal
			try
			{
				if (dgdQuery.Items.Count==0 || dgdQuery.Controls.Count==0) return ;
				TableRow oPagerRow =new TableRow();              
				// Controls[0] is the grid's rendered table. The label is added to the first cell
				// of its last row, and only when the table has more than one row.
				int iItemCount = ((Table)dgdQuery.Controls[0]).Rows.Count -1;
				if(iItemCount > 0)
				{
					oPagerRow=((Table)dgdQuery.Controls[0]).Rows[iItemCount];
					Label oPagerLabel = new Label();
					Literal oLiteral = new Literal();
					oLiteral.Text = " " ;  
					oPagerLabel.Text= (" Total : "+ Convert.ToString(dgdQuery.PageCount)+" Page(s)");
					oPagerLabel.ForeColor= Color.White;					
					oPagerRow.Cells[0].Controls.Add(oLiteral);	
					oPagerRow.Cells[0].Controls.Add(oPagerLabel);
				}
			}
			catch(Exception ex)
			{
				quaroLix.Resource.Display.SetErrMessage(ex.Message,lblStatus);
			}		
		}

		private void dgdQuery_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			//Sort Data
			dgdQuery.EditItemIndex= -1;
			// Sorts the cached view in place with the column's sort expression; the page index is
			// left unchanged.
			dvQuery.Sort =e.SortExpression ;
			dgdQuery.DataBind ();		
		}
		#endregion
	}
}
