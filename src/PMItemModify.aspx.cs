/*
 * Backs an ASP.NET page that creates or edits one preventive-maintenance item, stored as a row in
 * MES_PM_ITEM. Two session values pick the mode: PMItemAction ("A" for add, anything else for
 * update) and PMItemKey (the row key, empty for a new item). On first load, Page_Load fills the
 * data-type list and then, when a key is present, the form from the stored row. On Save,
 * CheckInputData runs first, then InsertSetup or UpdateSetup builds SQL that btnSave_Click runs as
 * one transaction. After an insert the session switches to update mode with the new key, so the
 * next save edits that same row.
 */
using System;
using System.Collections;
using quaroLix.Data.Schema;

namespace quaroLix.PM.Admin {
	public class PMItemModify : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Label lblDCFlag;
		protected System.Web.UI.WebControls.RadioButton rbtYes;
		protected System.Web.UI.WebControls.Label lblSampleSize;
		protected System.Web.UI.WebControls.TextBox ttbSampleSize;
		protected System.Web.UI.WebControls.Label lblTarget;
		protected System.Web.UI.WebControls.TextBox ttbTarget;
		protected System.Web.UI.WebControls.Label lblUCL;
		protected System.Web.UI.WebControls.TextBox ttbUCL;
		protected System.Web.UI.WebControls.Label lblLCL;
		protected System.Web.UI.WebControls.TextBox ttbLCL;
		protected System.Web.UI.WebControls.Label lblDataType;
		protected System.Web.UI.WebControls.DropDownList ddlDataType;
		protected System.Web.UI.WebControls.Label lblDisplayMsg;
		protected System.Web.UI.WebControls.TextBox ttbDisplayMsg;
		protected System.Web.UI.WebControls.Label lblFunName;
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.RadioButton rbtDisable;
		protected System.Web.UI.WebControls.RadioButton rbtEnable;
		protected System.Web.UI.WebControls.TextBox ttbDescription;
		protected System.Web.UI.WebControls.Button btnExit;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Label lblItemName;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected System.Web.UI.WebControls.RadioButton rbtNo;
		protected System.Web.UI.WebControls.TextBox ttbItemName;
		protected System.Web.UI.WebControls.Label lblActiveFlag;
		protected System.Web.UI.WebControls.TextBox ttbActiveFlag;
		protected System.Web.UI.WebControls.TextBox ttbTag;
		/// <summary>
		/// Taken from Session["QueryObj"] on every request and used for all queries, messages,
		/// rights checks and transactions.
		/// </summary>
		private WipReference.Query oSysQuery;
		private quaroLix.Resource.Customize oUI;
		protected string sql;
		protected string DelConfirmStr = "";
		protected string UpdateTime;
		protected string sSID;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Label lblRouteStatus;
		protected System.Web.UI.WebControls.Button btnAdd;
		/// <summary>
		/// Used as scratch by both ShowItemInfo and InsertSetup, and overwritten by each query.
		/// </summary>
		private System.Data.DataView dvQuery ;

		private void Page_Load(object sender, System.EventArgs e) {
			try {
				// Turns off caching, so going back in the browser reloads the page instead of
				// showing stale item data.
				this.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);			
				oSysQuery = (WipReference.Query)Session["QueryObj"];
				// A user without the "PMItem" right gets a script that loads Default.aspx in the
				// top window, and the response ends before any data is read.
				if(! oSysQuery.ChkSysUserRight(User.Identity.Name,"PMItem"))
				{
					Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
					Response.End();
					return;
				}				
				DelConfirmStr = oSysQuery.GetMessageString("ANS-00002");
				quaroLix.Data.quaroLixQuery query = new quaroLix.Data.quaroLixQuery(oSysQuery,Session["CultureInfo"]);   
				string sTitle = query.GetFunName("PMItem",Session["CultureInfo"].ToString());
				if (sTitle != "")
					this.lblFunName.Text = sTitle;
				// Built on every request, postbacks included, because CheckInputData needs
				// oUI.GetFaceString to put field labels into its error messages.
				oUI = new quaroLix.Resource.Customize("quaroLix.Face",System.Reflection.Assembly.Load(System.Configuration.ConfigurationSettings.AppSettings["ResourceAssembly"]) , Session["CultureInfo"]); 					
				if (!IsPostBack)
				{
					// Must run before QueryData, because ShowItemInfo selects the stored data type
					// by finding its text in this list.
					ShowDataType();

					// If the session key is missing, ToString throws, and the catch below shows
					// that message in lblStatus.
					if (Session["PMItemKey"].ToString() == "")
					{
						this.ttbItemName.Enabled =true;
						this.rbtDisable.Checked =true;
					}
					else
					{
						QueryData();						
					}

					oUI.SetPageControlText(this);				
				}
			}
			catch(Exception ex) {
				quaroLix.Resource.Display.SetErrMessage(ex.Message,this.lblStatus);
			}
		}

		#region Web Form 設計工具產生的程式碼
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the Click and Load handlers are attached
		/// before the Load event fires.
		/// </summary>
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: 此為 ASP.NET Web Form 設計工具所需的呼叫。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器
		/// 修改這個方法的內容。
		/// </summary>
		private void InitializeComponent() {    
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		#endregion

		private void btnSave_Click(object sender, System.EventArgs e) 
		{
			// Collects the SQL text from InsertSetup or UpdateSetup, so that it all runs in one
			// DoTransaction call.
			ArrayList SqlLst=new ArrayList(); 
			
			try 
			{
				// Any failed check throws here with a localized message, so nothing is built or
				// saved and the catch shows the message.
				CheckInputData();			
				if (Session["PMItemAction"].ToString() == "A")
				{					
					InsertSetup(SqlLst);
				}
				else 
				{
					UpdateSetup(SqlLst);					
				}

				// If neither setup method added a statement, the save ends without a message.
				if (SqlLst.Count == 0) return; 
				SqlLst.TrimToSize();
				string [] sSqlTemp=new string[SqlLst.Count+1];

				for(int j=0;j<SqlLst.Count;j++) sSqlTemp.SetValue(Convert.ToString(SqlLst[j]), j);
				if (Session["PMItemAction"].ToString() == "A")			
				{
					oSysQuery.DoTransaction(sSqlTemp);
					lblStatus.Text = oSysQuery.GetMessageString("INF-00003","");
					// Switches the page to update mode with the key InsertSetup stored in sSID, so
					// a second Save updates this row instead of inserting a duplicate.
					Session["PMItemAction"] = "U";
					Session["PMItemKey"] =sSID;
					this.ttbItemName.Enabled =false;

				}
				else
				{
					// Unlike the insert path, this passes the page's current tag plus the table,
					// key column and key together with the statements.
					oSysQuery.DoTransaction(ttbTag.Text,"MES_PM_ITEM","PM_ITEM_SID",sSID,sSqlTemp);
					lblStatus.Text = oSysQuery.GetMessageString("INF-00002","");
					// Moves the page's tag forward with the same IncreaseTag call that UpdateSetup
					// used for the TAG column, so the next save starts from the value now stored.
					this.ttbTag.Text = WipReference.Query.IncreaseTag(this.ttbTag.Text);
				}
				// Re-enables Add, which btnAdd_Click disables while a new item is being entered.
				this.btnAdd.Enabled =true;				
			}
			catch(Exception ex) {
				quaroLix.Resource.Display.SetErrMessage(ex.Message,this.lblStatus);
			}										
		}

		/// <summary>
		/// Validates the form, throwing an Exception with a localized message at the first bad
		/// field. The item name must be non-empty and contain no space. The sample size must pass
		/// IsInt even when data collection is off. The display message is always required.
		/// </summary>
		private void CheckInputData() 
		{
			string  SampleSize=this.ttbSampleSize.Text.Trim();			
			string  Target=this.ttbTarget.Text.Trim();
			string  UCL=this.ttbUCL.Text.Trim();
			string  LCL=this.ttbLCL.Text.Trim();

			
			if (this.ttbItemName.Text.Length == 0 || this.ttbItemName.Text.IndexOf(" ") != -1 )
				throw new Exception(oSysQuery.GetMessageString("ERR-00004",oUI.GetFaceString("lblItemName")));
			if (!quaroLix.Data.quaroLixQuery.IsInt(SampleSize))
				throw new Exception(oSysQuery.GetMessageString("ERR-00005",oUI.GetFaceString("lblSampleSize")));
			// Stricter rules apply only when data collection (rbtYes) is on. For example, sample
			// size "0" passes IsInt and ToInt32, then fails the "<= 0" check with ERR-00003.
			if (this.rbtYes.Checked) 
			{
				if (SampleSize=="")
					throw new Exception(oSysQuery.GetMessageString("ERR-00004",oUI.GetFaceString("lblSamplesize")));
				try
				{
					Convert.ToInt32(SampleSize);
				}
				catch
				{
					throw new Exception(oSysQuery.GetMessageString("ERR-00048",oUI.GetFaceString("lblSamplesize")));	
				}	
				if (Convert.ToDouble(SampleSize)<= 0)
					throw new Exception(oSysQuery.GetMessageString("ERR-00003",oUI.GetFaceString("lblSampleSize")));	

				// Compares the shown text in upper case, so "Number" or "number" also selects the
				// numeric limit checks.
				if (this.ddlDataType.SelectedItem.Text.ToUpper() == "NUMBER")
				{
					// The values were trimmed above, so a space can only be inside the value. For
					// example, "1 0" is rejected here, while UCL "0" gets past this check and
					// fails the "< 1" check with ERR-00028.
					if (UCL.Length == 0 || UCL.IndexOf(" ") != -1 )
						throw new Exception(oSysQuery.GetMessageString("ERR-00004",oUI.GetFaceString("lblUCL")));
					try
					{
						Convert.ToInt32(UCL);	
					}
					catch
					{
						throw new Exception(oSysQuery.GetMessageString("ERR-00048",oUI.GetFaceString("lblUCL")));						
					}
					if (Convert.ToInt32(UCL)<1)
						throw new Exception(oSysQuery.GetMessageString("ERR-00028",oUI.GetFaceString("lblUCL"),"0"));
					if (LCL.Length == 0 || LCL.IndexOf(" ") != -1 )
						throw new Exception(oSysQuery.GetMessageString("ERR-00004",oUI.GetFaceString("lblLCL")));
					try
					{
						Convert.ToInt32(LCL);	
					}
					catch
					{
						throw new Exception(oSysQuery.GetMessageString("ERR-00048",oUI.GetFaceString("lblLCL")));
					}
					if (Convert.ToInt32(LCL)<1)
						throw new Exception(oSysQuery.GetMessageString("ERR-00028",oUI.GetFaceString("lblLCL"),"0"));
				}

				// For a boolean item, the target must be a whole number of at least 1, checked the
				// same way as the limits.
				if (this.ddlDataType.SelectedItem.Text.ToUpper() == "BOOLEAN")	
				{
					if (Target.Trim().Length == 0 || Target.IndexOf(" ") != -1 )
						throw new Exception(oSysQuery.GetMessageString("ERR-00004",oUI.GetFaceString("lblTarget")));			
					try
					{
						Convert.ToInt32(Target);
					}
					catch
					{					
						throw new Exception(oSysQuery.GetMessageString("ERR-00048",oUI.GetFaceString("lblTarget")));
					}
					if (Convert.ToInt32 (Target)<1)
						throw new Exception(oSysQuery.GetMessageString("ERR-00028",oUI.GetFaceString("lblTarget"),"0"));
				
				}
			}
			if (this.ttbDisplayMsg.Text.Length <=0)
				throw new Exception(oSysQuery.GetMessageString("ERR-00004",oUI.GetFaceString("lblDisplayMsg")));

		
		}

		private void btnExit_Click(object sender, System.EventArgs e) 
		{
			Response.Redirect("PMItem.aspx");		
		}
		private void QueryData()
		{			
			ShowItemInfo();
		}

		private void ShowDataType() 
		{			
			// Binds the list's text from the ITEM column of the "DataType" class items. The blank
			// entry is inserted at index 0 after binding, so the user can leave the data type
			// empty.
			ddlDataType.DataSource = oSysQuery.GetClassItem("DataType");
			ddlDataType.DataTextField = "ITEM";
			ddlDataType.DataBind();
			ddlDataType.Items.Insert(0,"");
		}

		/// <summary>
		/// Loads the row for Session["PMItemKey"] into the form and reads only the first row of the
		/// result. The TAG value is kept in ttbTag, so it comes back on postback for the update.
		/// </summary>
		private void ShowItemInfo() 
		{
			sql = "SELECT * FROM MES_PM_ITEM "+
				" WHERE PM_ITEM_SID ='" + WipReference.Query.SqlValue(Convert.ToString(Session["PMItemKey"])) + "'" ;

			dvQuery = oSysQuery.DoQuery(sql) ;
			if (dvQuery[0]["STATUS"].ToString()=="Enable")
			{
				this.rbtEnable.Checked =true;
				this.rbtDisable.Checked =false;
			}
			else 
			{
				this.rbtEnable.Checked =false;
				this.rbtDisable.Checked =true;
			}
			this.ttbItemName.Text = dvQuery[0]["ITEMNAME"].ToString();
			this.ttbSampleSize.Text = dvQuery[0]["SAMPLESIZE"].ToString();
			this.ttbTarget.Text = dvQuery[0]["TARGET"].ToString();
			this.ttbUCL.Text = dvQuery[0]["UPSPEC"].ToString();
			this.ttbLCL.Text = dvQuery[0]["LOWSPEC"].ToString();

			if (dvQuery[0]["DATATYPE"].ToString() !="")
			{
				this.ddlDataType.SelectedIndex = -1;				
				// A stored type that is not in the bound list is inserted at the top instead. A
				// drop-down list with no selected item shows its first entry, so that inserted
				// value is what the user sees.
				System.Web.UI.WebControls.ListItem li = this.ddlDataType.Items.FindByText(dvQuery[0]["DATATYPE"].ToString());
				if (li!=null) 
					li.Selected=true;
				else 
				{
					li=new System.Web.UI.WebControls.ListItem (dvQuery[0]["DATATYPE"].ToString(),dvQuery[0]["DataType"].ToString());
					this.ddlDataType.Items.Insert(0,li);
				}
			}
			else this.ddlDataType.SelectedIndex = -1;
						
			this.ttbDisplayMsg.Text= dvQuery[0]["DISPLAYMSG"].ToString();
			this.ttbDescription.Text = dvQuery[0]["DESCR"].ToString();	
			this.ttbActiveFlag.Text = dvQuery[0]["ACTIVEFLAG"].ToString();			
			// Only "F" shows as No; any other stored value, empty included, shows as Yes.
			if (dvQuery[0]["DCFLAG"].ToString()=="F")
			{
				this.rbtNo.Checked =true;
				this.rbtYes.Checked =false;
			}
			else 
			{
				this.rbtNo.Checked =false;
				this.rbtYes.Checked =true;
			}


			
			// Runs after the first status check and overrides it, so the stored "Disable" alone
			// clears Enable; any other value, empty included, ends up checked as Enable.
			if (dvQuery[0]["STATUS"].ToString()=="Disable")
			{
				this.rbtEnable.Checked =false;
				this.rbtDisable.Checked =true;
			}
			else 
			{
				this.rbtDisable.Checked =false;
				this.rbtEnable.Checked =true;
			}	
			this.ttbTag.Text = dvQuery[0]["TAG"].ToString() ;
			
		}

	
		/// <summary>
		/// Loads the stored record through PmItemRec, copies the form values onto it, and appends
		/// the update SQL that it generates for the current user and database time.
		/// </summary>
		private void UpdateSetup(System.Collections.ArrayList SqlLst) 
		{

			sSID = Session["PMItemKey"].ToString();
			string StoreTime =oSysQuery.GetStoreProc(WipReference.STORE_PROC.NOW_PROC); 
			quaroLix.Data.Schema.PmItemRec oMesItem =new quaroLix.Data.Schema.PmItemRec(sSID,oSysQuery);
			oMesItem["DISPLAYMSG"]=ttbDisplayMsg.Text;
			oMesItem["SAMPLESIZE"]=ttbSampleSize.Text;
			oMesItem["TARGET"]=ttbTarget.Text;
			oMesItem["UPSPEC"]=ttbUCL.Text; 
			oMesItem["LOWSPEC"]=ttbLCL.Text;
			if (this.ddlDataType.SelectedIndex !=-1)		
				oMesItem["DATATYPE"]=this.ddlDataType.SelectedItem.Text;		
			oMesItem["DESCR"]=this.ttbDescription.Text;
			if (this.rbtYes.Checked) 
				oMesItem["DCFLAG"] = "T";
			else 	
				oMesItem["DCFLAG"] = "F";
			// ACTIVEFLAG follows the status, as in InsertSetup, so a disabled item can be deleted.
			if (this.rbtEnable.Checked) 
			{
				oMesItem["STATUS"] = "Enable";
				oMesItem["ACTIVEFLAG"] = "T";
			}			
			else 		
			{
				oMesItem["STATUS"] = "Disable";
				oMesItem["ACTIVEFLAG"] = "F";
			}

			// Writes the incremented tag into the row. btnSave_Click makes the same increment to
			// ttbTag once the transaction succeeds.
			oMesItem["TAG"]=WipReference.Query.IncreaseTag(this.ttbTag.Text);
			string[] strTemp=oMesItem.GetUpdateSqls(User.Identity.Name,StoreTime);
			SqlLst.AddRange(strTemp);
		}
		
		/// <summary>
		/// Adds one INSERT for a new row after checking that the name is not already in use. The
		/// generated key goes into sSID, the field btnSave_Click reads to put the new key in the
		/// session during the same request.
		/// </summary>
		private void InsertSetup(System.Collections.ArrayList SqlLst) 
		{		
			try
			{
				//驗證是否已存在系統||
				sql = "SELECT 1 FROM MES_PM_ITEM "+
					" WHERE  ITEMNAME = N'"+ WipReference.Query.SqlValue(ttbItemName.Text)+"'" ;
				dvQuery = oSysQuery.DoQuery(sql) ;
				// Any non-null result counts as an existing row with this name, and the insert
				// stops with ERR-00001.
				if (dvQuery != null ) 
					throw new Exception(oSysQuery.GetMessageString("ERR-00001",ttbItemName.Text));			
				WipReference.DbInsert dbInsert = new WipReference.DbInsert("MES_PM_ITEM");
				sSID = oSysQuery.GetStoreProc(WipReference.STORE_PROC.OID_PROC);
				dbInsert.Values("PM_ITEM_SID",sSID ) ;
				dbInsert.Values("ITEMNAME", ttbItemName.Text);	
				dbInsert.Values("SAMPLESIZE", ttbSampleSize.Text);	
				dbInsert.Values("TARGET", ttbTarget.Text);
				dbInsert.Values("UPSPEC", ttbUCL.Text);
				dbInsert.Values("LOWSPEC", ttbLCL.Text);
				dbInsert.Values("DATATYPE", this.ddlDataType.SelectedItem.Text);				
				if (this.rbtYes.Checked) 
					dbInsert.Values("DCFLAG","T");
				else 
					dbInsert.Values("DCFLAG","F");
				if (this.rbtEnable.Checked) 
				{
					dbInsert.Values("ACTIVEFLAG","T");
					dbInsert.Values("STATUS","Enable");					
				}			
				else 		
				{
					dbInsert.Values("ACTIVEFLAG","F");
					dbInsert.Values("STATUS","Disable");									
				}
				dbInsert.Values("DESCR", ttbDescription.Text);	
				dbInsert.Values("DISPLAYMSG", this.ttbDisplayMsg.Text);	
				dbInsert.Values("USERID",User.Identity.Name);		
				dbInsert.Values("UPDATETIME",oSysQuery.GetStoreProc(WipReference.STORE_PROC.NOW_PROC)); 			
				// A new row starts at tag "1", and ttbTag is set to match, so the first update
				// after this insert increments from the stored value.
				dbInsert.Values("TAG","1"); 			
				this.ttbTag.Text = "1";
				SqlLst.Add(dbInsert.GetSql());				
			}
			catch(Exception ex) 
			{
				throw ex;					
			}
		}

		/// <summary>
		/// Resets the form and session to add mode with defaults: sample size 0, status Disable,
		/// data collection Yes, and empty text fields. The data-type list is rebound, and Add stays
		/// disabled until a successful save turns it back on.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			Session["PMItemAction"] = "A";
			Session["PMItemKey"]="";
			this.ttbTag.Text = "";
			this.ttbSampleSize.Text="0";
			this.rbtDisable.Checked =true; 
			this.rbtEnable.Checked =false; 
			this.ttbDisplayMsg.Text="";
			this.rbtYes.Checked =true; 
			this.rbtNo.Checked =false; 
			this.ttbTarget.Text="";
			this.ttbUCL.Text="";
			this.ttbLCL.Text="";
			this.ttbDescription.Text="";
			this.ttbItemName.Text="";
			this.ttbItemName.CssClass="csInput";
			this.ttbItemName.Enabled =true;
			ShowDataType();
			this.btnAdd.Enabled =false;
		}
	}
}
