/*
 * Shows the stored inspection values for one history record, chosen by the HistSID request
 * parameter, in a read-only grid. Page_Load takes the query object from session, sets up localized
 * text and calls LoadData on every request. LoadData fills the header text boxes, adds one
 * measurement column per sample up to the largest sample size, and binds the item list sorted by
 * name. Binding raises dgdQuery_ItemDataBound for each row, which reads HistSID and dvItem as
 * LoadData left them and fetches that item's values to place in disabled text boxes.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using quaroLix.Resource;
using WipReference;
namespace quaroLix.PM.Admin
{
    /// <summary>
    /// 機台點檢紀錄明細頁
    /// </summary>
    public class PMPlanHistDetail : System.Web.UI.Page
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
        protected System.Web.UI.WebControls.Label lblStatus;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Label lblSendAlarm;
        protected System.Web.UI.WebControls.Button btnExit;
        protected System.Web.UI.WebControls.TextBox ttbDescr;
        protected System.Web.UI.WebControls.Label lblDescription;
        private Resource.Customize oUI;
        ArrayList SaveList = new ArrayList();
        /// <summary>
        /// Header row; dvItem holds the item rows bound to the grid; dvDetail is replaced by each
        /// row's sample query.
        /// </summary>
        DataView dv;
        DataView dvItem;
        DataView dvDetail;
        WipReference.Query oSysQuery;
        string sql;
        string HistSID;
        protected System.Web.UI.WebControls.DataGrid dgdQuery;
        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                #region Header/Report Setting
                Response.Cache.SetCacheability(HttpCacheability.NoCache);
                // If the session holds no query object, the first DoQuery fails and the error
                // reaches lblStatus through the catch below.
                oSysQuery = (WipReference.Query)Session["QueryObj"];
                oUI  = new Resource.Customize("quaroLix.Face", System.Reflection.Assembly.Load(System.Configuration.ConfigurationSettings.AppSettings["ResourceAssembly"]), Session["CultureInfo"]);
                // Column 1's header is localized before binding, because LoadData adds the dynamic
                // columns after it.
                dgdQuery.Columns[1].HeaderText = oUI.GetFaceString("colItemName");
                // Runs on postbacks too, so the dynamic columns and text boxes are rebuilt and
                // refilled on each request.
                LoadData();
                btnExit.Attributes.Add("onclick", "window.close();");

                if (this.IsPostBack == false)
                {
                    dgdQuery.Visible = true;

                    // Control captions are set only on the first load.
                    oUI.SetPageControlText(this);
                }
                #endregion
            }
            catch( Exception ex )
            {
             Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgdQuery.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion


        private void LoadData()
        {
            try
            {
                // Doubling single quotes keeps the value inside the SQL string literals built here
                // and in the row handler. A missing HistSID makes ToString throw, and the message
                // is shown in lblStatus.
                HistSID = Request["HistSID"].ToString().Replace("'", "''");
                string sqlHeader = "SELECT B.RESOURCENAME,B.RESOURCETYPE,B.DESCR,A.GROUPNAME "
                                 +" FROM  MES_PM_HIST B,MES_PM_ITEMGROUP A "
                                 +" WHERE PM_HIST_SID = '" + HistSID + "' "
                                 +"AND   A.PM_ITEMGROUP_SID= B.PM_ITEMGROUP_SID";
                dv = oSysQuery.DoQuery(sqlHeader);
                // With no result the grid stays unbound. An empty result throws when row 0 is
                // read.
                if (dv == null) return;
                ttbResourceName.Text = dv[0]["ResourceName"].ToString();
                ttbResourceType.Text = dv[0]["ResourceType"].ToString();           
                ttbItemGroup.Text = dv[0]["GroupName"].ToString();
                ttbDescr.Text = dv[0]["DESCR"].ToString();
                
                // The detail table has one row per sample, so GROUP BY reduces it to one row per
                // item.
                string sqlDetail = "SELECT A.PM_ITEM_SID,A.ITEMNAME,A.SAMPLESIZE,A.DISPLAYMSG,A.DCFLAG "
                                 +" FROM MES_PM_HIST_DETAIL B,MES_PM_ITEM A "
                                 +" WHERE B.PM_HIST_SID ='"+HistSID+"' "
                                 +"AND B.PM_ITEM_SID = A.PM_ITEM_SID "
                                 +"GROUP BY A.PM_ITEM_SID,A.ITEMNAME,A.SAMPLESIZE,A.DISPLAYMSG,A.DCFLAG";
                dvItem = oSysQuery.DoQuery(sqlDetail);
                if(dvItem!=null) 
                {
                    try
                    {
                        //動態加入欄位
                        // A SAMPLESIZE that is not a number adds no column; its row shows the error.
                        int itemcnt = 0, size;
                        // Only items with DCFLAG "T" count. For example, T items with sizes 3 and
                        // 5 plus an F item with size 10 give itemcnt 5, so five columns are added.
                        for (int i = 0; i < dvItem.Count; i++)
                            if (dvItem[i]["DCFLAG"].ToString() == "T" && int.TryParse(dvItem[i]["SAMPLESIZE"].ToString(), out size) && size > itemcnt)
                                itemcnt = size;

                        for (int i = 0; i < itemcnt; i++)
                        {
                            BoundColumn myColumne = new BoundColumn();
                            myColumne.HeaderStyle.Wrap = false;
                            // Headers run from Measurement1 to MeasurementN.
                            myColumne.HeaderText = oUI.GetFaceString("Measurement") + (i + 1);
                            this.dgdQuery.Columns.Add(myColumne);
                        }
                        // The row handler indexes dvItem by DataSetIndex, so this sorted view must
                        // be the one bound, keeping its rows aligned with the grid rows.
                        dvItem.Sort = "ITEMNAME";
                        dgdQuery.DataSource = dvItem;
                        dgdQuery.DataBind();
                    }
                    catch (Exception ex) { if (ex.GetType().FullName != "System.FormatException") throw ex; }
               }
            }
            catch (Exception ex)
            {
                // Keeps only the message, which Page_Load then shows.
                throw new Exception(ex.Message);
            }
        }
        private void dgdQuery_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
        {
            try
            {
                // Header, footer and separator rows get no value boxes.
                if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem))
                {
                    int intCount =0;
                    // Items not flagged "T" keep intCount 0 and show no boxes.
                    if (dvItem[e.Item.DataSetIndex]["DCFLAG"].ToString() == "T") 
                    {
                        sql = " SELECT ITEMVALUE FROM MES_PM_HIST_DETAIL A "
                            + " WHERE PM_HIST_SID ='" + HistSID + "' "
                            + "AND PM_ITEM_SID ='" + dvItem[e.Item.DataSetIndex]["PM_ITEM_SID"].ToString().Replace("'", "''") + "' "
                            + "ORDER BY SAMPLESEQ";
                        dvDetail = oSysQuery.DoQuery(sql);
                        // A SAMPLESIZE that is not numeric throws here, and the catch below writes
                        // the message to lblStatus.
                        intCount = Convert.ToInt32(dvItem[e.Item.DataSetIndex]["SAMPLESIZE"]); 
                     }
                    for (int i = 0; i < intCount; i++)
                    {
                        TextBox ttbValue = new TextBox();
                        ttbValue.Width = new Unit(90);
                        ttbValue.EnableViewState = true;
                        // A sample with no stored value shows an empty box.
                        ttbValue.Text = i < dvDetail.Count ? dvDetail[i]["ITEMVALUE"].ToString() : "";
                        ttbValue.Enabled = false;
                        // The offset of 2 skips the first two columns, so sample i goes into the
                        // column headed Measurement(i+1).
                        e.Item.Cells[i+2].Controls.Add(ttbValue);
                    }  
                }

            }
            catch (Exception ex)
            {             
                // An error is reported for the row where it occurred, and binding goes on with the
                // next row.
                Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
    }
}
