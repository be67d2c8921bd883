/*
 * Shows one maintenance record for a resource, lets the user enter the measured values of its
 * maintenance items, and on save records the run-based maintenance as finished. Page_Load checks
 * the user's right; then, on every request, LoadData fills the header fields from the query held
 * in the session, loads the enabled items of the group's active version and adds one measurement
 * column per sample. dgdQuery_ItemDataBound then adds one text box per sample to each measured
 * row. btnSave_Click calls BackData, which checks each entry and queues history inserts in
 * SaveList. It then adds a total-count update, an accumulated-count reset and, when the resource
 * is in its maintenance state, a change to its finish state, and submits all of these through one
 * MesTransaction. The dv and dvItem views filled by LoadData are shared state that both the save
 * and the row-binding handler index into.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WipReference;
using quaroLix.Data;
using quaroLix.Resource;

namespace quaroLix.PM.Admin
{
    /// <summary>
    /// Each request gets a new instance, so SaveList and the views start empty and are refilled by
    /// Page_Load before any button handler runs.
    /// </summary>
    public class PMRunBaseEnterModify : System.Web.UI.Page
    {
        #region Init

        protected System.Web.UI.WebControls.Label lblResourceName;
        protected System.Web.UI.WebControls.Label lblResourceType;
        protected System.Web.UI.WebControls.Label lblItemGroup;
        protected System.Web.UI.WebControls.TextBox ttbResourceName;
        protected System.Web.UI.WebControls.TextBox ttbResourceType;
        protected System.Web.UI.WebControls.TextBox ttbItemGroup;
        protected System.Web.UI.WebControls.Button btnExit;
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.WebControls.Label lblStatus;
        protected System.Web.UI.WebControls.Label lblFunName;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Label lblPMCount;
        protected System.Web.UI.WebControls.Label lblAccumulateCount;
        protected System.Web.UI.WebControls.Label lblTotalCount;
        protected System.Web.UI.WebControls.TextBox ttbPMCount;
        protected System.Web.UI.WebControls.TextBox ttbAccumulateCount;
        protected System.Web.UI.WebControls.TextBox ttbTotalCount;
        protected System.Web.UI.WebControls.DataGrid dgdQuery;

        /// <summary>
        /// Supplies localized face strings; it is created in Page_Load before LoadData, which needs
        /// it for the measurement column headers.
        /// </summary>
        private quaroLix.Resource.Customize oUI;
        /// <summary>
        /// Result of the session query; only row 0 is used, and it supplies the resource, counts,
        /// item group and IDs that the save reads.
        /// </summary>
        private System.Data.DataView dv;
        /// <summary>
        /// Enabled items sorted by ItemName; row i matches grid item i because the grid is bound to
        /// this same sorted view.
        /// </summary>
        private System.Data.DataView dvItem;
        /// <summary>
        /// Spec row (DATATYPE, UPSPEC, LOWSPEC) for the item being checked in BackData; it is
        /// queried again for each entered sample.
        /// </summary>
        private System.Data.DataView dvQuery;
        /// <summary>
        /// Taken from Session["QueryObj"]; every read and the transaction go through it, so
        /// Page_Load sets it before anything else.
        /// </summary>
        private WipReference.Query oSysQuery;
        private string sql;
        private string key;
        /// <summary>
        /// Rule name passed to every transaction parameter built in btnSave_Click.
        /// </summary>
        private const string mRuleName = "PMRunBaseEnterModify";
        /// <summary>
        /// Statements gathered during one save: BackData's history inserts first, then the
        /// MES_PM_BASE update, submitted together as the last transaction step.
        /// </summary>
        private ArrayList SaveList = new ArrayList();
        #endregion

        #region Page_Load Event
        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {

                #region DisableBrowserCache
                // Browser caching is turned off, so going back reloads the current counts instead
                // of showing a stale form.
                this.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                #endregion

                #region CheckUserRight
                // If the session holds no query object, the cast yields null and the next call
                // throws; the catch below shows that error as a message.
                oSysQuery = (WipReference.Query)Session["QueryObj"];
                if (oSysQuery.ChkSysUserRight(User.Identity.Name, "PMRunBaseEnter") == false)
                {
                    // A user without the right gets the application's default page in the top
                    // frame, and the response ends, so nothing below runs.
                    Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
                    Response.End();
                    return;
                }

                quaroLix.Data.quaroLixQuery oData = new quaroLixQuery(oSysQuery, Session["CultureInfo"]);
                // An empty localized name leaves the label's existing text.
                string sActionName = oData.GetFunName("PMRunBaseEnter", Session["CultureInfo"].ToString());
                if (sActionName != "")
                    lblFunName.Text = sActionName;
                #endregion
                // The resource assembly is loaded by the name in the ResourceAssembly app setting.
                oUI = new quaroLix.Resource.Customize("quaroLix.Face", System.Reflection.Assembly.Load(System.Configuration.ConfigurationSettings.AppSettings["ResourceAssembly"]), Session["CultureInfo"]);
                dgdQuery.Columns[1].HeaderText = oUI.GetFaceString("colItemName");
                // This also runs on postbacks, because the dynamic measurement columns and text
                // boxes exist only when rebuilt, and btnSave_Click reads the boxes and dvItem
                // filled here.
                LoadData();
                if (!IsPostBack)
                {
                    dgdQuery.Visible = true;
                    sql = (string)Session["pRunBaseEnter_QuerySql"];

                    key = (string)Session["PMRunBaseKey"];

                    SetupControl();
                    oUI.SetPageControlText(this);
                    // Set again after SetPageControlText, so this header keeps the colItemName
                    // text.
                    dgdQuery.Columns[1].HeaderText = oUI.GetFaceString("colItemName");
                    // On the first request the grid is bound a second time, which raises
                    // dgdQuery_ItemDataBound again for every row.
                    dgdQuery.DataBind();
                }

            }
            catch (Exception exapp)
            {
                Display.SetErrMessage(exapp.Message, lblStatus);
            }
        }
        #endregion
        #region Web 表單設計工具產生的程式碼
        /// <summary>
        /// InitializeComponent wires the handlers, Page_Load included, before base.OnInit runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 此為 ASP.NET Web 表單設計工具所需的呼叫。
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            this.dgdQuery.ItemDataBound += new DataGridItemEventHandler(this.dgdQuery_ItemDataBound);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion


        #region Function
        #region SetupControl
        /// <summary>
        /// Disables every header text box, so the loaded values can be seen but not edited;
        /// disabled inputs are not posted, and LoadData refills them on each request.
        /// </summary>
        private void SetupControl()
        {
            try
            {
                #region AllAreNotEditable
                ttbItemGroup.Enabled = false;
                ttbPMCount.Enabled = false;
                ttbAccumulateCount.Enabled = false;
                ttbResourceName.Enabled = false;
                ttbResourceType.Enabled = false;
                ttbTotalCount.Enabled = false;
                #endregion
            }
            catch (Exception ex)
            {
                Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion
        //load資料
        #region LoadData
        private void LoadData()
        {
            // Any failure below is rethrown as a plain Exception that carries only the message,
            // which Page_Load shows in lblStatus.
            try
            {
                // The query SQL comes from the session; an empty result makes dv[0] throw, and the
                // page shows that error.
                sql = (string)Session["pRunBaseEnter_QuerySql"];
                dv = oSysQuery.DoQuery(sql);
                ttbResourceName.Text = dv[0]["PMRESOURCE"].ToString();
                // The resource type comes from the session rather than from the query row;
                // btnSave_Click switches on the same session value.
                ttbResourceType.Text = Session["pRunBaseEnter_ResourceTypeName"].ToString();
                ttbPMCount.Text = dv[0]["PMCOUNT"].ToString();
                ttbAccumulateCount.Text = dv[0]["ACCUMULATECOUNT"].ToString();
                ttbTotalCount.Text = dv[0]["TOTALCOUNT"].ToString();
                ttbItemGroup.Text = dv[0]["PMGROUP"].ToString();
                // Items are reached through the group's versions; only items with STATUS Enable
                // that belong to a version with REVSTATE ACTIVE are returned.
                sql = " SELECT B.*" +
                      " FROM MES_PM_ITEMGROUP_ITEM A,MES_PM_ITEM B,MES_PM_ITEMGROUP_VER C,MES_PM_ITEMGROUP D" +
                      " WHERE D.PM_ITEMGROUP_SID = '" + Query.SqlValue(dv[0]["PM_ITEMGROUP_SID"].ToString()) + "' " +
                      " AND B.STATUS = 'Enable'" +
                      " AND A.PM_ITEM_SID = B.PM_ITEM_SID " +
                      " AND A.PM_ITEMGROUP_VER_SID = C.PM_ITEMGROUP_VER_SID " +
                      " AND D.PM_ITEMGROUP_SID = C.PM_ITEMGROUP_SID " +
                      " AND C.REVSTATE ='ACTIVE'";

                dvItem = oSysQuery.DoQuery(sql);
                // When the query returns null, no measurement columns are added and the grid is
                // not bound.
                if (dvItem != null)
                {	//動態加入DataGridTextColunm
                    try
                    {
                        // The number of measurement columns is the largest SAMPLESIZE among items
                        // with DCFLAG "T". For example, sample sizes 3 and 5 give five columns,
                        // and the 3-sample row fills only the first three. A SAMPLESIZE that is
                        // not a number adds no column; its row shows the error and the save refuses it.
                        int MaxSampleSize = 0, SampleSize;
                        for (int i = 0; i < dvItem.Count; i++)
                            if (dvItem[i]["DCFLAG"].ToString() == "T" && int.TryParse(dvItem[i]["SAMPLESIZE"].ToString(), out SampleSize))
                                if (SampleSize > MaxSampleSize)
                                    MaxSampleSize = SampleSize;
                        // Columns are appended after the grid's designed columns;
                        // dgdQuery_ItemDataBound and BackData reach measurement j at cell j + 2.
                        for (int i = 0; i < MaxSampleSize; i++)
                        {
                            BoundColumn bc = new BoundColumn();
                            bc.HeaderStyle.Wrap = false;
                            // The header is the localized Measurement string followed by the
                            // 1-based index, so i = 2 gives that string followed by 3.
                            bc.HeaderText = oUI.GetFaceString("Measurement") + (i + 1);
                            dgdQuery.Columns.Add(bc);
                        }
                        // Sorting before binding fixes the order used by both the grid rows and
                        // the later dvItem[i] lookups.
                        dvItem.Sort = "ItemName";
                        dgdQuery.DataSource = dvItem;
                        // Binding raises dgdQuery_ItemDataBound for each row, and that handler
                        // adds the row's text boxes.
                        dgdQuery.DataBind();
                    }
                    catch (System.Exception exc)
                    {
                        // A FormatException is swallowed here; any other error is rethrown.
                        if (exc.GetType().FullName != "System.FormatException") throw exc;//填入不是數字則無作用
                    }
                }
            }
            catch (System.Exception exc)
            {
                throw new Exception(exc.Message);//reback
            }
        }
        #endregion

        /// <summary>
        /// History rows are checked and queued first; a failed check throws before any transaction
        /// step exists, so nothing is written and the error appears in lblStatus.
        /// </summary>
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                // BackData fills SaveList and throws on the first empty, too long, non-numeric or
                // out-of-spec value.
                BackData();

                string strFinishState = "";
                string strClassName = "";
                System.Data.DataRowView dr = dv[0];
                // Copies RESOURCETAG into row 0's Tag field; dr and dr1 are this same row, which
                // is passed to the attribute and state-change steps.
                dr["Tag"] = Convert.ToString(dv[0]["RESOURCETAG"]);
                #region 保養資訊         
                DataRowView dr1 = dv[0];
                string slDateTime = oSysQuery.GetStoreProc(STORE_PROC.DATETIME);
                // An empty RESOURCEID queues no MES_PM_BASE update.
                if (dv[0]["RESOURCEID"].ToString().Length > 0)
                {
                    string tag = "";
                    string sqls = "SELECT PMTOTALCOUNT FROM MES_PM_BASE WHERE RESOURCEID = N'" + Query.SqlValue(dv[0]["RESOURCEID"].ToString()) + "'";
                    DataView dvs = oSysQuery.DoQuery(sqls);
                    // dvs[0] assumes at least one MES_PM_BASE row for this resource whenever the
                    // query returns a view.
                    if (dvs != null)
                    {
                        string sDateTime = oSysQuery.GetStoreProc(STORE_PROC.DATETIME);

                        tag = dvs[0]["PMTOTALCOUNT"].ToString();
                        tag = Query.IncreaseTag(tag); //修改时TAG列为设备保养总和 +1
                        // The update also stamps LASTPMDATE and UPDATETIME with the same server
                        // time and records the current user.
                        string sqlUpdate = "UPDATE MES_PM_BASE SET "
                            + "   PMTOTALCOUNT ='" + tag + "' "
                            + " , USERID = N'" + Query.SqlValue(User.Identity.Name) + "' "
                            + " , UPDATETIME='" + sDateTime + "' "
                            + " , LASTPMDATE='" + sDateTime + "' "
                            + " WHERE RESOURCEID=N'" + Query.SqlValue(dv[0]["RESOURCEID"].ToString()) + "'";
                        SaveList.Add(sqlUpdate);
                    }
                }
                // Steps are added in this order: the accumulated-count attribute, the optional
                // state change, then the queued SQL.
                MesTransaction oTrx = new MesTransaction(User.Identity.Name, "", "PMRunBaseEnter", oSysQuery);

                // Sets the AccumulateCount attribute of the PM resource to 0 for the resource type
                // stored in the session.
                paraModifyPMAttribute oAttribute = new paraModifyPMAttribute(dv[0]["PMRESOURCE"].ToString(), Session["pRunBaseEnter_ResourceTypeName"].ToString(),
                "AccumulateCount", "0", slDateTime, dr1, "", "", "", "", mRuleName);
                oTrx.Add(oAttribute);
                // Looks up, for each resource type, the class data for the in-maintenance state
                // and for the finished state; any other type leaves both empty.
                switch (Session["pRunBaseEnter_ResourceTypeName"].ToString())
                {
                    case "EQP":
                        strClassName = oSysQuery.GetClassData("PM", "EQPPM");

                        strFinishState = oSysQuery.GetClassData("PM", "EQPFinishPM");
                        break;
                    case "TOOL":
                        strClassName = oSysQuery.GetClassData("PM", "TOOLPM");
                        strFinishState = oSysQuery.GetClassData("PM", "TOOLFinishPM");
                        break;
                    case "CAR":
                        strClassName = oSysQuery.GetClassData("PM", "CARPM");
                        strFinishState = oSysQuery.GetClassData("PM", "CARFinishPM");
                        break;
                }
                // An empty finish state, from an unknown type or missing class data, stops the
                // save with WRN-00084 before anything is submitted.
                if (strFinishState == null || strFinishState == "")
                    throw new Exception(oSysQuery.GetMessageString("WRN-00084"));

                // A state change is added only when the resource's current state equals the
                // in-maintenance class; otherwise the state stays as it is. Each type reads its
                // state from its own source and uses its own change-state parameter.
                switch (Session["pRunBaseEnter_ResourceTypeName"].ToString())
                {
                    case "EQP":
                        if (oSysQuery.GetEqpInfo(dv[0]["PMRESOURCE"].ToString(), "CURRENTSTATE", "SYS") == strClassName)
                        {
                            paraChangeState oState = new paraChangeState(dv[0]["PMRESOURCE"].ToString(), strFinishState, slDateTime, dr, "", "", "", "", mRuleName);
                            oTrx.Add(oState);
                        }
                        break;
                    case "CAR":
                        if (oSysQuery.GetCARInfo(dv[0]["PMRESOURCE"].ToString(), "STATE", "SYS") == strClassName)
                        {
                            paraCMSChangeState oState = new paraCMSChangeState(dv[0]["PMRESOURCE"].ToString(), strFinishState, slDateTime, dr, "", "", "", "", mRuleName);
                            oTrx.Add(oState);
                        }
                        break;
                    case "TOOL":
                        if (oSysQuery.GetToolInfo(dv[0]["PMRESOURCE"].ToString(), "CURRENTSTATE", ATTRTYPE.SYS) == strClassName)
                        {
                            paraToolChangeState oState = new paraToolChangeState(dv[0]["PMRESOURCE"].ToString(), strFinishState, slDateTime, dr, "", "", "", "", mRuleName);
                            oTrx.Add(oState);
                        }
                        break;
                }
                #endregion

                if (SaveList.Count == 0) return;
                SaveList.TrimToSize();
                // The array has one slot more than SaveList holds; the loop fills the first Count
                // entries in SaveList order.
                string[] sSql = new string[SaveList.Count + 1];
                for (int i = 0; i < SaveList.Count; i++)
                    sSql.SetValue(Convert.ToString(SaveList[i]), i);
                paraDoSqls oSql = new paraDoSqls(sSql);
                oTrx.Add(oSql);

                // On success the status label shows INF-00002 and Save is disabled, so the button
                // cannot submit the same maintenance again.
                if (oTrx.DoMesTransaction() == true)
                {
                    lblStatus.Style.Add("Color", "DarkRed");
                    lblStatus.Style.Add("Background-color", "White");
                    lblStatus.Text = oSysQuery.GetMessageString("INF-00002", "");
                    btnSave.Enabled = false;
                }

            }
            catch (Exception exapp)
            {
                Display.SetErrMessage(exapp.Message, lblStatus);
            }
        }
        /// <summary>
        /// Builds the MES_PM_HIST header insert and one MES_PM_HIST_DETAIL insert per unmeasured
        /// item or per sample, all linked by one SID. The statements only go into SaveList and run
        /// later in btnSave_Click.
        /// </summary>
        private void BackData()
        {
            // This SID is the header key and also the PM_HIST_SID of every detail row.
            string sSid = oSysQuery.GetStoreProc(STORE_PROC.SID);
            string sDateTime = oSysQuery.GetStoreProc(STORE_PROC.DATETIME);
            DbInsert oInsert = new DbInsert("MES_PM_HIST");

            oInsert.Values("PM_HIST_SID", sSid);
            oInsert.Values("RUNBASE", "Y");
            oInsert.Values("PMCOUNT", dv[0]["PMCOUNT"].ToString());
            oInsert.Values("ACCUMULATECOUNT", dv[0]["ACCUMULATECOUNT"].ToString());
            oInsert.Values("PM_ITEMGROUP_SID", dv[0]["PM_ITEMGROUP_SID"].ToString());
            oInsert.Values("RESOURCETYPE", Session["pRunBaseEnter_ResourceTypeName"].ToString());
            oInsert.Values("RESOURCESID", dv[0]["RESOURCEID"].ToString());
            oInsert.Values("RESOURCENAME", dv[0]["PMRESOURCE"].ToString());
            oInsert.Values("ACTUALDATE", sDateTime);
            oInsert.Values("PMSTATUS", "FINISH");
            oInsert.Values("USERID", User.Identity.Name);
            oInsert.Values("UPDATETIME", sDateTime);
            oInsert.Values("TAG", "1");
            SaveList.Add(oInsert.GetSql());
            // Grid item i and dvItem[i] are the same item, because both follow the ItemName sort
            // set in LoadData.
            for (int i = 0; i < dgdQuery.Items.Count; i++)
            {
                // iCount is the cell offset of the first measurement column; iColumn moves forward
                // by one for each accepted sample.
                int iCount = 2;
                int iColumn = 0;
                // An item that is not measured gets a single FINISH detail with SAMPLESEQ 0 and an
                // empty value.
                if (dvItem[i]["DcFlag"].ToString() != "T")
                {
                    DbInsert oInsert1 = new DbInsert("MES_PM_HIST_DETAIL");
                    oInsert1.Values("PM_HIST_DETAIL_SID", oSysQuery.GetStoreProc(STORE_PROC.SID));
                    oInsert1.Values("PM_HIST_SID", sSid);
                    oInsert1.Values("PM_ITEM_SID", dvItem[i]["PM_ITEM_SID"].ToString());
                    oInsert1.Values("ITEMNAME", dvItem[i]["ITEMNAME"].ToString());
                    oInsert1.Values("ITEMSTATUS", "FINISH");
                    oInsert1.Values("SAMPLESEQ", 0);
                    oInsert1.Values("ITEMVALUE", "");
                    oInsert1.Values("USERID", User.Identity.Name);
                    oInsert1.Values("UPDATETIME", oSysQuery.GetStoreProc(STORE_PROC.DATETIME));
                    SaveList.Add(oInsert1.GetSql());
                }
                else
                {
                    #region 填入pmhistdetail
                    // Reads one text box per sample; for SAMPLESIZE 3 it reads cells 2, 3 and 4,
                    // where each box is the first control in its cell, as dgdQuery_ItemDataBound
                    // added it.
                    for (int j = 0; j < Convert.ToInt32(dvItem[i]["SAMPLESIZE"].ToString()); j++)
                    {
                        string ItemValue = ((System.Web.UI.WebControls.TextBox)dgdQuery.Items[i].Cells[iColumn + iCount].Controls[0]).Text;
                        string strItemName = dvItem[i]["ITEMNAME"].ToString();
                        // Label made of the item name, the Measurement text and the 1-based sample
                        // number, used in the spec and empty-value errors.
                        string strMsg = strItemName + oUI.GetFaceString("Measurement") + (j + 1);
                        // An empty box throws ERR-00021 naming the sample, so every sample of a
                        // measured item must be filled.
                        if (ItemValue != "")
                        {
                            // Values longer than 255 characters are refused with ERR-00007.
                            if (ItemValue.Length > 255)
                                throw new Exception(oSysQuery.GetMessageString("ERR-00007"));
                           
                            // The spec is looked up by item name for each sample; dvQuery[0]
                            // assumes a matching MES_PM_ITEM row.
                            sql = "SELECT DATATYPE,UPSPEC,LOWSPEC FROM MES_PM_ITEM "
                                        + " WHERE ItemName =N'" + Query.SqlValue(strItemName) + "'";
                            dvQuery = oSysQuery.DoQuery(sql);
                            //test item 规格
                            if (dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["LOWSPEC"].ToString() != "" && dvQuery[0]["UPSPEC"].ToString() != "")
                            {
                                // When both limits are set and the type is not CHAR, the value
                                // must lie between LOWSPEC and UPSPEC inclusive; with 1.5 and 3,
                                // the value 3 passes and 3.2 throws ERR-00016. A non-numeric entry
                                // makes Convert.ToDecimal throw, and the save stops with that
                                // message.
                                if ((Convert.ToDecimal(dvQuery[0]["LOWSPEC"]) > Convert.ToDecimal(ItemValue)) || Convert.ToDecimal(ItemValue) > Convert.ToDecimal(dvQuery[0]["UPSPEC"]))
                                {
                                    throw new Exception(oSysQuery.GetMessageString("ERR-00016", strMsg));
                                }
                            }
                            else
                            {
                                // When only one limit is set, only that bound is checked; a CHAR
                                // type, or no limits, skips the check entirely.
                                if (dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["LOWSPEC"].ToString() != "")
                                {
                                    if (Convert.ToDecimal(dvQuery[0]["LOWSPEC"]) > Convert.ToDecimal(ItemValue))
                                        throw new Exception(oSysQuery.GetMessageString("ERR-00016", strMsg));
                                }
                                else
                                {
                                    if (dvQuery[0]["DATATYPE"].ToString().ToUpper() != "CHAR" && dvQuery[0]["UPSPEC"].ToString() != "")
                                    {
                                        if (Convert.ToDecimal(ItemValue) > Convert.ToDecimal(dvQuery[0]["UPSPEC"]))
                                        {
                                            throw new Exception(oSysQuery.GetMessageString("ERR-00016", strMsg));
                                        }
                                    }
                                }
                            }
                            DbInsert oInsert1 = new DbInsert("MES_PM_HIST_DETAIL");
                            oInsert1.Values("PM_HIST_DETAIL_SID", oSysQuery.GetStoreProc(STORE_PROC.SID));
                            oInsert1.Values("PM_HIST_SID", sSid);
                            oInsert1.Values("PM_ITEM_SID", dvItem[i]["PM_ITEM_SID"].ToString());
                            oInsert1.Values("ITEMNAME", strItemName);
                            oInsert1.Values("ITEMSTATUS", "FINISH");
                            // SAMPLESEQ is 1-based, so sample j is stored as j + 1.
                            oInsert1.Values("SAMPLESEQ", j + 1);
                            oInsert1.Values("ITEMVALUE", ItemValue);
                            oInsert1.Values("USERID", User.Identity.Name);
                            oInsert1.Values("UPDATETIME", sDateTime);
                            SaveList.Add(oInsert1.GetSql());
                            iColumn++;
                        }
                        else
                            throw new Exception(oSysQuery.GetMessageString("ERR-00021", strMsg));
                    }
                    #endregion
                }
            }
        }
        #endregion
        #region  dgdQuery_ItemDataBound
        /// <summary>
        /// Adds 90-unit text boxes to the data rows of measured items, one per sample, from cell 2
        /// onward; header and footer rows get none. A row with fewer samples than the widest item
        /// leaves its remaining cells empty.
        /// </summary>
        private void dgdQuery_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.AlternatingItem ||
                    e.Item.ItemType == ListItemType.Item)
                {
                    #region Add Control
                    int iSampleSize = 0;
                    // DataSetIndex points into the bound dvItem view, so the flag and size read
                    // here belong to the row being bound.
                    if (dvItem[e.Item.DataSetIndex]["DcFlag"].ToString() == "T")
                        iSampleSize = Convert.ToInt32(dvItem[e.Item.DataSetIndex]["SampleSize"]);
                    for (int i = 0; i < iSampleSize; i++)
                    {
                        TextBox oBox = new TextBox();
                        oBox.Width = new Unit(90);
                        oBox.EnableViewState = true;
                        e.Item.Cells[i + 2].Controls.Add(oBox);
                    }
                    #endregion
                }
            }
            catch (Exception exc)
            {
                Display.SetErrMessage(exc.Message, lblStatus);
            }
        }
        #endregion
        #region btnExit_Click Event
        /// <summary>
        /// Returns to PMRunBaseEnter.aspx without saving anything.
        /// </summary>
        private void btnExit_Click(object sender, System.EventArgs e)
        {
            try
            {
                Response.Redirect("PMRunBaseEnter.aspx");

            }
            catch (Exception exapp)
            {
                Display.SetErrMessage(exapp.Message, lblStatus);
            }
        }

        #endregion
    }
}
