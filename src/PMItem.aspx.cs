/*
 * An ASP.NET Web Forms page that lists rows of MES_PM_ITEM in a pageable, sortable DataGrid,
 * filtered by an item-name prefix, where the user can delete a row or go to PMItemModify.aspx to
 * add or edit one. The query result is a DataView kept in Session["dvQuery"]. On postback,
 * PMItem_Init reads it back before Page_Load and the grid events use it, so handlers work on the
 * cached rows and do not query again. Session also holds the search text, the page last viewed,
 * and the action and key handed to the modify page. Handlers show caught exception messages in
 * lblStatus.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Reflection;
using WipReference;
using quaroLix.Data;
using quaroLix.Data.Schema;

namespace quaroLix.PM.Admin
{
	public class PMItem : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblFunName;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.DataGrid dgdQuery;
		protected System.Web.UI.WebControls.Label lblItemName;
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Button btnQuery;
		private WipReference.Query  oSysQuery;
		private quaroLix.Resource.Customize  oUI;
		/// <summary>
		/// Rows for this request. Grid events index it with e.Item.DataSetIndex, so it must hold
		/// the same rows in the same order as when the grid was bound.
		/// </summary>
		private DataView dvQuery;
		protected string sql;
		protected string UpdateTime;
		/// <summary>
		/// Filled from message ANS-00002 on each load; it is protected so the page markup can use
		/// it.
		/// </summary>
		protected string DelConfirmStr="";
		protected System.Web.UI.WebControls.TextBox ttbItemName;

		private void Page_Load(object sender, System.EventArgs e)
		{
		  try
		  {
		    Response.Cache.SetCacheability(HttpCacheability.NoCache);
			// If Session has no query object, the right check below throws, and the catch shows
			// that message instead of the page.
			oSysQuery=(WipReference.Query)Session["QueryObj"];
			 //> 檢查使用者是否有此功能的權限
			 if( !oSysQuery.ChkSysUserRight(User.Identity.Name,"PMItem"))
			 {
	           // A user without the "PMItem" right has the application's Default.aspx opened in
	           // the top window, and the response ends.
	           Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
	           Response.End();
	           return;
			 }
 
			DelConfirmStr = oSysQuery.GetMessageString("ANS-00002");

			quaroLixQuery  oMesQuery=new quaroLixQuery(oSysQuery,Session["CultureInfo"]);
			string sFunName=oMesQuery.GetFunName("PMItem",Session["CultureInfo"].ToString());
			if(sFunName!="")   lblFunName.Text=sFunName;

			// Pressing Enter in the name box clicks btnQuery and cancels the browser's default
			// submit.
			ttbItemName.Attributes["onkeypress"]=" if (window.event.keyCode==13) {btnQuery.click();return false; }";
			oUI =new quaroLix.Resource.Customize("quaroLix.Face",Assembly.Load(System.Configuration.ConfigurationSettings.AppSettings["ResourceAssembly"]),Session["CultureInfo"]);

			// A first visit drops any cached view, restores the last search text, runs the query,
			// and clears the session keys that ClearSession lists.
			if(!Page.IsPostBack)   
			{
			   dvQuery=null;
			   Session["dvQuery"]=null;
			   if(Session["PMItemName"]!=null)   ttbItemName.Text=Session["PMItemName"].ToString();
			   QueryData();
			   ClearSession();
			   oUI.SetPageControlText(this);
			}
			else  dgdQuery.DataSource=dvQuery;

			// Restores the page the user last paged to. If the list has since shrunk, for example
			// a saved index of 3 with a PageCount of 2, it falls back to the last page, index 1,
			// or to index 0 when no row is left.
			if(Session["PMItemCurrPage"]!=null)
			  if(Convert.ToInt32(Session["PMItemCurrPage"].ToString())<dgdQuery.PageCount)
			        dgdQuery.CurrentPageIndex=Convert.ToInt32(Session["PMItemCurrPage"].ToString());
			  else dgdQuery.CurrentPageIndex=Math.Max(dgdQuery.PageCount-1,0);
			// The first load bound page 0 before the remembered page was set, so it is bound again.
			if(!IsPostBack) dgdQuery.DataBind();
		  }
		  catch (Exception ce)
		  {
			quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			return;
		  }
		}
		/// <summary>
		/// InitializeComponent attaches PMItem_Init before base.OnInit raises Init, so the cached
		/// view is restored before Load and the grid events run.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: 此為 ASP.NET Web Form 設計工具所需的呼叫。
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
		/// 這個方法的內容。
		/// </summary>
		private void InitializeComponent()
		{
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.dgdQuery.ItemCreated += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemCreated);
			this.dgdQuery.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgdQuery_PageIndexChanged);
			this.dgdQuery.PreRender += new System.EventHandler(this.dgdQuery_PreRender);
			this.dgdQuery.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_EditCommand);
			this.dgdQuery.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgdQuery_SortCommand);
			this.dgdQuery.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgdQuery_DeleteCommand);
			this.dgdQuery.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
			this.ID = "PMItem";
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.PMItem_Init);

		}
		
		/// <summary>
		/// Stores action "U" and the row's SID for PMItemModify.aspx. DataSetIndex counts across
		/// all pages, so it indexes dvQuery in its current sort order.
		/// </summary>
		private void dgdQuery_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
		    try
		    {
				Session["PMItemAction"]="U";
				Session["PMItemKey"]=dvQuery[e.Item.DataSetIndex]["SID"].ToString();
				Response.Redirect("PMItemModify.aspx");	
		    }
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			}
		}

		/// <summary>
		/// Rows whose ACTIVEFLAG is "T" are refused with warning WRN-00028. Otherwise the record's
		/// delete statements run as one DoTransaction keyed by the row's TAG and SID. The row then
		/// leaves the cached view and the grid is bound again.
		/// </summary>
		private void dgdQuery_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{
				string sSID,sTAG,sRecTime;
				ArrayList alSql=new ArrayList();
				sRecTime=oSysQuery.GetStoreProc(STORE_PROC.STORE_PROC_CFG);
				
				if( dvQuery[e.Item.DataSetIndex]["ACTIVEFLAG"].ToString()=="T") 
							throw new Exception(oSysQuery.GetMessageString("WRN-00028"));
	
				sSID=dvQuery[e.Item.DataSetIndex]["SID"].ToString();
				sTAG=dvQuery[e.Item.DataSetIndex]["TAG"].ToString();
				PmItemRec oPmItem=new  PmItemRec(sSID,oSysQuery);
				alSql.AddRange(oPmItem.GetDeleteSqls(User.Identity.Name,sRecTime));
				// If the record returns no delete statements, the method returns without a message
				// and the grid stays as it was.
				if(alSql.Count==0) return;
			
				alSql.TrimToSize();
				string[] sAQuerySql=new string[alSql.Count+1];
				for(int i=0;i<alSql.Count;i++)
                       sAQuerySql.SetValue(System.Convert.ToString(alSql[i]),i);

				oSysQuery.DoTransaction(sTAG,"MES_PM_ITEM","PM_ITEM_SID",sSID,sAQuerySql);	
				
				// The third grid cell's text names the deleted item in message INF-00005.
				lblStatus.Text=oSysQuery.GetMessageString("INF-00005",e.Item.Cells[2].Text);
				dvQuery[e.Item.DataSetIndex].Delete();
				dvQuery.Table.AcceptChanges();

				// Keeps the page index in range after the delete. For example, with a page size of
				// 10 and 20 rows left while on page 2, (20-1)/10 = 1, so the grid moves to page 1.
				// With no rows left, (0-1)/10 truncates to 0.
				if(dgdQuery.CurrentPageIndex>(dvQuery.Count-1)/dgdQuery.PageSize)
					dgdQuery.CurrentPageIndex=(dvQuery.Count-1)/dgdQuery.PageSize;
				Session["dvQuery"]=dvQuery;
				dgdQuery.DataBind();
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			}
		}

		/// <summary>
		/// Replaces button captions and status labels with localized text. The edit branch applies
		/// when an edit index is set and cell 2 has more than one control. The fixed cell and
		/// control positions depend on the grid's column layout.
		/// </summary>
		private void dgdQuery_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{
	      		 if( e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.EditItem || e.Item.ItemType==ListItemType.AlternatingItem)  
				 {
					if(dgdQuery.EditItemIndex!=-1 &&  e.Item.Cells[2].Controls.Count>1)
					{
						((Button)e.Item.Cells[0].Controls[0]).Text=oUI.GetFaceString("btnDelete");
						((Button)e.Item.Cells[1].Controls[0]).Text=oUI.GetFaceString("btnSave");
						((Button)e.Item.Cells[1].Controls[2]).Text=oUI.GetFaceString("btnCancel");
					}
					else
					{
						((Button)e.Item.Cells[0].Controls[0]).Text=oUI.GetFaceString("btnDelete");
						((Button)e.Item.Cells[1].Controls[0]).Text=oUI.GetFaceString("btnEdit");

						// Status "Enable" shows the enable text, and any other value shows the
						// disable text. DCFLAG "T" works the same way for yes and no.
						if(dvQuery[e.Item.DataSetIndex]["Status"].ToString()=="Enable")
							((Label)e.Item.Cells[3].Controls[1]).Text=oUI.GetFaceString("rbtEnable");
						else
							((Label)e.Item.Cells[3].Controls[1]).Text=oUI.GetFaceString("rbtDisable");

						if(dvQuery[e.Item.DataSetIndex]["DCFLAG"].ToString()=="T")
							((Label)e.Item.Cells[4].Controls[1]).Text=oUI.GetFaceString("rbtYes");
						else
							((Label)e.Item.Cells[4].Controls[1]).Text=oUI.GetFaceString("rbtNo");
					}
	   			 }
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			}
		}

		/// <summary>
		/// ItemCreated runs on postbacks too, when items are rebuilt from view state, so it relies
		/// on dvQuery from Session. The delete button sets the client variables bDelete and DelKey,
		/// with ITEMNAME escaped by ScriptValue.
		/// </summary>
		private void dgdQuery_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			try
			{
				if( e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.EditItem || e.Item.ItemType==ListItemType.AlternatingItem)  
				{
					((Button)e.Item.Cells[0].Controls[0]).Attributes["OnMouseOut"]="bDelete=false;";
					((Button)e.Item.Cells[0].Controls[0]).Attributes["OnClick"]="bDelete=true; DelKey='" 
							+ WipReference.Query.ScriptValue(dvQuery[e.Item.DataSetIndex]["ITEMNAME"].ToString())+ "';";
	   		   }
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			}
		}

		private void btnQuery_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Saves the trimmed search text so that a first visit to the page restores it.
				Session["PMItemName"]=ttbItemName.Text.Trim();
				Session["PMItemCurrPage"]=null;
				QueryData();
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage( ce.Message,lblStatus);
			}
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Action "A" with an empty key tells the modify page to add a new record.
				Session["PMItemAction"]="A";
				Session["PMItemKey"]="";
				Response.Redirect("PMItemModify.aspx");	
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message, lblStatus);
			}
			
		}

		private void ClearSession()
		{
			try
			{
				Session["pAction"]=null;
				Session["pKey"]=null;
				Session["pQuerySql"]=null;
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			}
		}

		/// <summary>
		/// Builds a case-insensitive prefix match on ITEMNAME. For example, the text "ab" gives
		/// LIKE UPPER(N'ab%'). With no text, all rows are returned, sorted by name.
		/// </summary>
		private void QueryData()
		{
			try
			{
				sql="SELECT PM_ITEM_SID AS SID,ITEMNAME,DESCR,DCFLAG,DISPLAYMSG,STATUS,TAG,ACTIVEFLAG FROM MES_PM_ITEM ";
				if(ttbItemName.Text.Trim().Length>0)
				   sql=sql + " WHERE UPPER(ITEMNAME) LIKE UPPER(N'" + WipReference.Query.SqlValue(ttbItemName.Text) + "%')  ORDER BY ITEMNAME";	
				else
					sql=sql + " ORDER BY ITEMNAME";	

			   dvQuery=oSysQuery.DoQuery(sql);
			   Session["dvQuery"]=dvQuery;
			   // A null result binds an empty grid and throws INF-00001, which the catch below
			   // shows in lblStatus.
			   if(dvQuery==null) 
			   {
				   dgdQuery.DataSource=null;
				   dgdQuery.DataBind();
				   throw new Exception(oSysQuery.GetMessageString("INF-00001"));
			   }
			   dgdQuery.DataSource=dvQuery;
			   // A new search starts at the first page, and btnQuery_Click forgets the remembered
			   // page. Only a first visit restores Session["PMItemCurrPage"] afterward.
			   dgdQuery.CurrentPageIndex=0;
			   dgdQuery.DataBind();
		     }
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage( ce.Message,lblStatus);
			}
		}

		/// <summary>
		/// Leaves edit mode and saves the new page index, which Page_Load restores on a later first
		/// visit.
		/// </summary>
		private void dgdQuery_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			try
			{
				dgdQuery.EditItemIndex=-1;
				dgdQuery.CurrentPageIndex=e.NewPageIndex;
		        Session["PMItemCurrPage"]=dgdQuery.CurrentPageIndex;
				dgdQuery.DataBind();
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			}
		}

		/// <summary>
		/// Adds " Total : n Page(s)" in white to the first cell of the last row of the grid's
		/// table. It does nothing when the grid has no items or that table has only one row.
		/// </summary>
		private void ShowPageTotal()
		{
			try
			{
				if (dgdQuery.Items.Count==0 || dgdQuery.Controls.Count==0)  return;
				TableRow  oRow=new TableRow();
				int RCount=((Table)dgdQuery.Controls[0]).Rows.Count-1;
				if (RCount>0) 
				{
					oRow=((Table)dgdQuery.Controls[0]).Rows[RCount];

					Label lbl=new Label();
					Literal lt=new Literal();
					lt.Text=" ";

					lbl.Text=" Total : " +  Convert.ToString(dgdQuery.PageCount) + " Page(s)";
					lbl.ForeColor=System.Drawing.Color.White;
					oRow.Cells[0].Controls.Add(lt);
					oRow.Cells[0].Controls.Add(lbl);
				}
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			}
		}

		/// <summary>
		/// PreRender runs after the event handlers have bound the grid again, so the added total is
		/// not lost to a later DataBind.
		/// </summary>
		private void dgdQuery_PreRender(object sender, System.EventArgs e)
		{
			try
			{

				ShowPageTotal();
			}
			catch (Exception ce)
			{
				quaroLix.Resource.Display.SetErrMessage(ce.Message,lblStatus);
			}
		}

		private void PMItem_Init(object sender, System.EventArgs e)
		{
			// Only postbacks read the cached view. A first visit builds a new one in QueryData.
			if(Page.IsPostBack)  dvQuery=(System.Data.DataView) Session["dvQuery"];
		}

		/// <summary>
		/// Sorting reorders the cached view that DataSetIndex points into, so later edit and delete
		/// events use the sorted positions.
		/// </summary>
		private void dgdQuery_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			dgdQuery.EditItemIndex=-1;
			dvQuery.Sort=e.SortExpression;
			dgdQuery.DataBind();
		}
	}
}
