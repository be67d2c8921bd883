/*
 * Edits a maintenance item group and its numbered versions on one ASP.NET page, reading the
 * current group from session values and doing all database work through the query object kept in
 * session. On first load it fills the group header, the version drop-down and the candidate item
 * list. After that, the selected version's REVSTATE decides the status text, the labels and
 * command arguments of the activate and online buttons, and the client confirm scripts. Assign and
 * unassign change only the on-page assigned list; btnSave_Click writes that list back by replacing
 * the version's item rows. Add-version, delete, activate and online/offline each build SQL
 * statements, pass them to DoTransaction, and then re-read the data to refresh the controls.
 */
using quaroLix.Data;
using quaroLix.Resource;
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Configuration;
using System.Reflection;
using System.Drawing.Imaging;
using WipReference;

namespace quaroLix.PM.Admin
{
    /// <summary>
    /// Code-behind whose protected control fields are bound to the markup by name. A new instance
    /// serves each request, so instance fields hold state for one request only; anything that must
    /// survive a postback lives in session, view state or hidden form fields.
    /// </summary>
    public class PMGroupModify : System.Web.UI.Page
    {
        #region controls in page
        protected System.Web.UI.WebControls.Button btnAssign;
        protected System.Web.UI.WebControls.Button btnUnAssign;

        protected System.Web.UI.WebControls.Label lblStatus;

        protected System.Web.UI.WebControls.TextBox ttbTag;

        protected System.Web.UI.WebControls.Label lblFunName;

        protected System.Web.UI.WebControls.Label lblAssignedItem;
        protected System.Web.UI.WebControls.ListBox ltbAssignedItem;
        protected System.Web.UI.WebControls.Label lblCandidateItem;
        protected System.Web.UI.WebControls.ListBox ltbCandidateItem;

        protected System.Web.UI.WebControls.TextBox ttbSID;
        protected System.Web.UI.WebControls.TextBox ttbVerTag;

        protected System.Web.UI.WebControls.Button btnDelete;
        protected System.Web.UI.WebControls.Button btnAddVer;
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.WebControls.Button btnExit;

        protected System.Web.UI.WebControls.DropDownList ddlVer;

        protected System.Web.UI.WebControls.Label lblEditVer;

        /// <summary>
        /// Confirm text for btnOnLine, filled from a message key by ShowVerInfo or
        /// GetActiveMessage. It is protected so the page markup can read it after the handlers have
        /// run.
        /// </summary>
        protected string ActiveConfirmStr = "";
        /// <summary>
        /// Text of the save-before-exit prompt, set on every request in Page_Load and protected for
        /// use by the markup.
        /// </summary>
        protected string SaveConfirmStr = "";
        protected string AddVerConfirm = "";

        protected System.Web.UI.WebControls.TextBox ttbGroupName;
        protected System.Web.UI.WebControls.Label lblGroupName;

        protected System.Web.UI.WebControls.TextBox ttbStatus;
        protected System.Web.UI.WebControls.Label lblRouteStatus;

        protected System.Web.UI.WebControls.TextBox ttbActiveVer;
        protected System.Web.UI.WebControls.Label lblActiveVer;

        protected System.Web.UI.HtmlControls.HtmlTable Table1;

        protected System.Web.UI.WebControls.TextBox ttbDescr;
        protected System.Web.UI.WebControls.Label lblDescription;

        protected System.Web.UI.WebControls.Button btnSetActive;
        #endregion

        /// <summary>
        /// Recreated in Page_Load on each request, so every handler that runs after Load can call
        /// GetFaceString for localized labels.
        /// </summary>
        private quaroLix.Resource.Customize oUI;//Use for display info

        protected CultureInfo ci;

        /// <summary>
        /// Set to true when an assign or unassign changes the on-page list; as an instance field it
        /// starts false again on the next request.
        /// </summary>
        protected bool SaveFlag = false;

        /// <summary>
        /// Taken from Session["QueryObj"] in Page_Load; every read and write on this page goes
        /// through it, so the handlers depend on Page_Load having set it first.
        /// </summary>
        protected WipReference.Query oSysQuery;

        protected System.Web.UI.WebControls.Button btnAddPMGroup;

        protected System.Web.UI.WebControls.Button btnOnLine;

        #region Web Form Designer generated code
        /// <summary>
        /// Handlers are attached in InitializeComponent before base.OnInit runs, so Page_Load and
        /// the postback handlers are registered before the page raises Load and its control events.
        /// </summary>
        protected override void OnInit(EventArgs e)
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
            this.btnAssign.Click += new System.EventHandler(this.btnAssign_Click);
            this.btnUnAssign.Click += new System.EventHandler(this.btnUnAssign_Click);
            this.ddlVer.SelectedIndexChanged += new System.EventHandler(this.ddlVer_SelectedIndexChanged);
            this.btnAddPMGroup.Click += new System.EventHandler(this.btnAddPMGroup_Click);
            this.btnAddVer.Click += new System.EventHandler(this.btnAddVer_Click);
            this.btnSetActive.Click += new System.EventHandler(this.btnSetActive_Click);
            this.btnOnLine.Click += new System.EventHandler(this.btnOnLine_Click);
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion
        #region Page_Load
        /// <summary>
        /// Runs on every request, before any button or drop-down handler. First loads fill the
        /// controls and set up add or edit mode. Every request then refreshes the status text and
        /// button set from the selected version, and enables delete, assign and unassign only for a
        /// draft status text. Handlers that run later may change these button states again.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {   //Add "No Cache" features
                // Without an Action in session the page has no mode, so the user is sent back to
                // the group list and this request stops here.
                if (Session["Action"] == null)
                    Response.Redirect("PMGroup.aspx");

                // No-cache headers make the browser fetch the page again instead of showing a
                // stored copy with stale version state.
                Response.Cache.SetCacheability(HttpCacheability.NoCache);

                oSysQuery = (WipReference.Query)Session["QueryObj"];

                // The login name is checked against the PMGroup right. On failure, a script loads
                // the application's Default.aspx into the top window and Response.End stops the
                // page.
                if (!oSysQuery.ChkSysUserRight(User.Identity.Name, "PMGroup"))
                {
                    Response.Write("<script>window.open('" + Request.ApplicationPath + "/Default.aspx','_top')</script>");
                    Response.End();
                    return;
                }

                quaroLix.Data.quaroLixQuery ciDataQuery = new quaroLix.Data.quaroLixQuery(oSysQuery, Session["CultureInfo"]);

                // The function title is looked up for the session culture; an empty result leaves
                // the label with its markup text.
                string strResult = ciDataQuery.GetFunName("PMGroup", Session["CultureInfo"].ToString());
                if (strResult != "")
                    this.lblFunName.Text = strResult;

                //Make sure the user click save button before exit
                SaveConfirmStr = oSysQuery.GetMessageString("ANS-00007");
                // The client variable bExit is cleared when the pointer leaves Exit and set on
                // click, and the description box sets the client SaveFlag when clicked.
                btnExit.Attributes["OnMouseOut"] = "bExit=false;";
                btnExit.Attributes["OnClick"] = "bExit=true;";
                ttbDescr.Attributes["onclick"] = " SaveFlag = true;";
                // Submitting frmMst from onchange posts the page, which raises
                // ddlVer_SelectedIndexChanged on the server; bExit is set first.
                ddlVer.Attributes["onchange"] = "bExit=true;frmMst.onsubmit();";

                // Localized texts come from resources in the assembly named by the
                // ResourceAssembly app setting, for the session culture.
                oUI = new quaroLix.Resource.Customize("quaroLix.Face", System.Reflection.Assembly.Load(ConfigurationSettings.AppSettings["ResourceAssembly"]), Session["CultureInfo"]);
                // List and drop-down items survive postbacks through view state, so group data,
                // versions and candidates are queried only on the first request.
                if (!IsPostBack)
                {
                    oUI.SetPageControlText(this);
                    ActiveConfirmStr = "";
                    // ShowGroupInfo returns at once in add mode, so only edit mode fills the
                    // header and the versions here; ShowItems fills the candidates in both modes.
                    ShowGroupInfo();
                    ShowItems();

                    //Add operation
                    if (Session["Action"].ToString().ToUpper() == "ADD")
                    {
                        //First time can gernerate GroupName
                        ttbGroupName.Enabled = true;
                        // A new group has no stored version yet, so a placeholder item with text 1
                        // is added. btnSave_Click later gives it the new version's SID.
                        ddlVer.Items.Add("1");
                        btnSetActive.Visible = false;
                        btnOnLine.Visible = false;
                        btnAddVer.Enabled = false;
                        btnSave.Enabled = true;
                    }

                    //Edit operation
                    if (Session["Action"].ToString().ToUpper() == "EDIT")
                    {
                        // In edit mode the group is identified by the SID and name in session, so
                        // the name field stays locked.
                        ttbGroupName.Enabled = false;
                        btnSetActive.Visible = true;
                        btnOnLine.Visible = true;
                        btnAddVer.Enabled = true;
                        btnSave.Enabled = true;
                    }
                }

                // Post data is loaded before Load, so on a postback this reads the version just
                // chosen in ddlVer before any event handler runs.
                GetActiveMessage();
                // The three buttons stay enabled only when the status text equals one of the two
                // literals here. GetActiveMessage writes that text from localized face strings, so
                // any other status disables all three.
                if ((ttbStatus.Text == "初稿") || (ttbStatus.Text == "Draft"))
                {
                    btnDelete.Enabled = true;
                    btnAssign.Enabled = true;
                    btnUnAssign.Enabled = true;
                }
                else
                {
                    btnDelete.Enabled = false;
                    btnAssign.Enabled = false;
                    btnUnAssign.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception in loading is shown on lblStatus instead of ending the request
                // with an error page.
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion

        #region ExitButton
        /// <summary>
        /// Leaves for the group list without saving anything; the session values stay as they are.
        /// </summary>
        private void btnExit_Click(object sender, System.EventArgs e)
        {
            try
            {
                Response.Redirect("PMGroup.aspx");
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }

        }
        #endregion

        #region ShowItems

        /// <summary>
        /// Fills the candidate list with every item whose STATUS is Enable in either spelling. Each
        /// entry shows ITEMNAME and carries PM_ITEM_SID as its value. btnAssign_Click copies this
        /// text and value pair into the assigned list.
        /// </summary>
        private void ShowItems()
        {
            try
            {
                //Show current Enable's all PMItem
                string strSql = "SELECT PM_ITEM_SID, ITEMNAME " +
                    "FROM MES_PM_ITEM " +
                    "WHERE STATUS = 'Enable' OR STATUS = 'ENABLE' " +
                    "ORDER BY ITEMNAME ";


                DataView oDataView = oSysQuery.DoQuery(strSql);

                // Cleared before binding, so a null view leaves the list empty rather than stale.
                ltbCandidateItem.Items.Clear();
                if (oDataView != null)
                {
                    oDataView.Sort = "ITEMNAME";
                    ltbCandidateItem.DataSource = oDataView;
                    ltbCandidateItem.DataTextField = "ITEMNAME";
                    ltbCandidateItem.DataValueField = "PM_ITEM_SID";
                    ltbCandidateItem.DataBind();
                }

            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }

        }
        #endregion

        #region ShowGroupInfo
        /// <summary>
        /// Loads the edited group: its name from session, its active version and group tag from
        /// MES_PM_ITEMGROUP, and all of its versions into ddlVer. It then selects the highest
        /// version and shows it through ShowVerInfo. In add mode it returns before touching any
        /// control. ttbTag holds the group tag that btnSave_Click compares with the stored tag, so
        /// this must run before an edit save. It is called again after add-version, delete and the
        /// first save to rebind the drop-down.
        /// </summary>
        private void ShowGroupInfo()
        {
            string strSql;
            DataView oDataView;

            try
            {
                //Create group 
                if (Session["Action"].ToString().ToUpper() == "ADD")
                {
                    return;
                }

                ttbGroupName.Text = Session["GroupName"].ToString();
                ttbGroupName.Enabled = false;
                ttbGroupName.CssClass = "CsLock";
                //Edit operation
                strSql = "SELECT * FROM MES_PM_ITEMGROUP WHERE PM_ITEMGROUP_SID ='" + Session["SID"].ToString().Trim() + "'";
                oDataView = oSysQuery.DoQuery(strSql);
                // Only the first row is read. ttbTag becomes the concurrency token checked in
                // btnSave_Click.
                ttbActiveVer.Text = oDataView[0]["ACTIVEVERSION"].ToString();
                ttbTag.Text = oDataView[0]["TAG"].ToString();

                //匹配ddlVer值
                strSql = " SELECT PM_ITEMGROUP_VER_SID, VERSION FROM MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_SID = '" + Session["SID"].ToString().Trim() + "' ORDER BY VERSION";

                oDataView = oSysQuery.DoQuery(strSql);

                if (oDataView != null)
                {
                    oDataView.Sort = "VERSION";

                    // Each item shows the version number and carries the version row's SID. Every
                    // per-version query on the page reads that SID from ddlVer.SelectedItem.Value.
                    ddlVer.DataSource = oDataView;
                    ddlVer.DataTextField = "VERSION";
                    ddlVer.DataValueField = "PM_ITEMGROUP_VER_SID";
                    ddlVer.DataBind();
                }

                // The highest version is selected by its text, so after each bind the newest
                // version is shown. For versions 1, 2 and 3, the item with text 3 is selected.
                strSql = " SELECT  MAX(VERSION) AS VERSION FROM MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_SID = '" + Session["SID"].ToString().Trim() + "'";

                oDataView = oSysQuery.DoQuery(strSql);

                // A null result leaves whatever selection the bind produced.
                if (oDataView != null)
                    ddlVer.Items.FindByText(oDataView[0]["VERSION"].ToString()).Selected = true;

                // ShowVerInfo reads the item selected just above, so it must come after the
                // selection.
                ShowVerInfo();


            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }

        }
        #endregion

        #region ControlButton
        /// <summary>
        /// Enables activate for users with the ActiveRoute right, and add-version and delete for
        /// users with the EditRoute right. Without EditRoute it disables assign and unassign. It
        /// only changes Enabled, never Visible.
        /// </summary>
        private void ControlButton()
        {
            try
            {
                if (oSysQuery.ChkSysUserRight(User.Identity.Name, "ActiveRoute"))
                    btnSetActive.Enabled = true;

                if (oSysQuery.ChkSysUserRight(User.Identity.Name, "EditRoute"))
                {
                    btnAddVer.Enabled = true;
                    btnDelete.Enabled = true;
                }
                else
                {
                    //If cannot modify the ver, disable the assign|Unassign button
                    btnAssign.Enabled = false;
                    btnUnAssign.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }

        }
        #endregion

        #region GetActiveMessage
        /// <summary>
        /// Maps the selected version's REVSTATE to the status text and to the labels, command
        /// arguments and visibility of btnSetActive and btnOnLine. It then builds the client
        /// confirm scripts for add-version and delete. The REVSTATE branches are the same as in
        /// ShowVerInfo; only this method builds the add-version script.
        /// </summary>
        private void GetActiveMessage()
        {
            string strSql = null;

            DataView oDataView;
            try
            {
                if (ddlVer.SelectedIndex == -1) return;
                // This comparison is case-sensitive, so only the exact value Add skips the lookup.
                if (Session["Action"].ToString() == "Add") return;


                strSql = "SELECT  DESCR,ACTIVEFLAG,VERSION,TAG,REVSTATE FROM MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";
                oDataView = oSysQuery.DoQuery(strSql);

                //can't activie all the PMItemgroupVer
                if (oDataView[0]["REVSTATE"].ToString() == "Disable")
                {
                    ttbStatus.Text = oUI.GetFaceString("rbtDisable");

                    btnSetActive.CommandArgument = "ACTIVE";
                    btnSetActive.Text = oUI.GetFaceString("btnActive");

                    btnSetActive.Visible = true;
                    btnOnLine.Visible = false;
                }

                //can't activie all the PMItemgroupVer
                if (oDataView[0]["REVSTATE"].ToString() == "NONACTIVE")
                {
                    ttbStatus.Text = oUI.GetFaceString("Nonactive");

                    btnSetActive.CommandArgument = "ACTIVE";
                    btnSetActive.Text = oUI.GetFaceString("btnActive");
                    btnSetActive.Visible = true;
                    btnOnLine.Visible = false;
                }
                // An enabled version can go online through btnOnLine with command ONLINE, or be
                // disabled through btnSetActive with command INACTIVE. The online prompt names the
                // selected version's text.
                if (oDataView[0]["REVSTATE"].ToString() == "Enable")
                {
                    ttbStatus.Text = oUI.GetFaceString("rbtEnable");

                    btnOnLine.CommandArgument = "ONLINE";
                    btnOnLine.Text = oUI.GetFaceString("OnLine");

                    btnOnLine.Visible = true;
                    ActiveConfirmStr = oSysQuery.GetMessageString("ANS-00009", ddlVer.SelectedItem.Text);
                    // The confirm shows on mouse down, and the scripted click runs only after the
                    // user accepts.
                    btnOnLine.Attributes["OnMouseDown"] = "if(confirm('" + ActiveConfirmStr + "','') ) btnOnLine.click();";

                    btnSetActive.CommandArgument = "INACTIVE";
                    btnSetActive.Text = oUI.GetFaceString("Inactive");

                    btnSetActive.Visible = true;

                }
                // An ACTIVE version cannot be disabled from here: btnSetActive is hidden and
                // btnOnLine offers OFFLINE.
                if (oDataView[0]["REVSTATE"].ToString() == "ACTIVE")
                {

                    ttbStatus.Text = oUI.GetFaceString("ACTIVE");

                    btnSetActive.Visible = false;

                    btnOnLine.CommandArgument = "OFFLINE";
                    btnOnLine.Text = oUI.GetFaceString("OffLine");

                    btnOnLine.Visible = true;
                    ActiveConfirmStr = oSysQuery.GetMessageString("ANS-00011", ddlVer.SelectedItem.Text);
                    btnOnLine.Attributes["OnMouseDown"] = "if(confirm('" + ActiveConfirmStr + "','') ) btnOnLine.click();";

                }


                //Check Current route version
                strSql = " SELECT CURRENTVERSION FROM MES_PM_ITEMGROUP " +
                    " WHERE GROUPNAME = N'" + WipReference.Query.SqlValue(ttbGroupName.Text) + "'";

                oDataView = oSysQuery.DoQuery(strSql);

                // The group's CURRENTVERSION, found by group name, plus one is the number put into
                // the first prompt; a stored 3 gives 4.
                string confirmstr = oSysQuery.GetMessageString("ANS-00018", Convert.ToString(Convert.ToInt32(oDataView[0]["CURRENTVERSION"]) + 1));

                string AddVerConfirm = oSysQuery.GetMessageString("ANS-00012", ddlVer.SelectedItem.Text);

                // Two prompts chain on the client. Accepting the first sets the hidden field
                // hfdAddVerFlag to true. The second, which names the selected version, sets
                // hfdAddVerRouteAttrFlag, and btnAddVer_Click reads that field to decide whether
                // to copy this version's items. Cancelling the first sets hfdAddVerFlag to false,
                // and no click follows.
                btnAddVer.Attributes["OnMouseDown"] = "if(confirm('" + confirmstr + "') == true) { " +
                    "document.frmMst.hfdAddVerFlag.value = 'true';" +
                    "if(confirm('" + AddVerConfirm + "')== true) " +
                    "document.frmMst.hfdAddVerRouteAttrFlag.value = 'true';" +
                    "else document.frmMst.hfdAddVerRouteAttrFlag.value='false'; btnAddVer.click();}" +
                    "else document.frmMst.hfdAddVerFlag.value='false';";

                // Delete confirm dialog string
                confirmstr = oSysQuery.GetMessageString("ANS-00008", ddlVer.SelectedItem.Text);
                // The delete prompt is rebuilt on every request, so it names the version currently
                // selected.
                btnDelete.Attributes["OnMouseDown"] = "if(confirm('" + confirmstr + "','') ) btnDelete.click();";

            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }

        }
        #endregion

        #region ShowVerInfo

        /// <summary>
        /// Shows the selected version. Status and button state come from REVSTATE as in
        /// GetActiveMessage; then come its description and version tag, then the items stored for
        /// it in MES_PM_ITEMGROUP_ITEM, joined to MES_PM_ITEM for their names. Reloading the
        /// assigned list drops any unsaved assign or unassign, also when the user switches
        /// versions. ttbVerTag receives the value that btnSave_Click compares with the stored
        /// version tag.
        /// </summary>
        private void ShowVerInfo()
        {
            string strSql = null;

            DataView oDataView;
            try
            {
                // With no selected version, or in the exact Add mode, no version row exists to
                // read yet.
                if (ddlVer.SelectedIndex == -1) return;
                if (Session["Action"].ToString() == "Add") return;


                strSql = "SELECT  DESCR,ACTIVEFLAG,VERSION,TAG,REVSTATE FROM MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";
                oDataView = oSysQuery.DoQuery(strSql);

                //can't activie all the PMItemgroupVer
                if (oDataView[0]["REVSTATE"].ToString() == "Disable")
                {
                    ttbStatus.Text = oUI.GetFaceString("rbtDisable");

                    btnSetActive.CommandArgument = "ACTIVE";
                    btnSetActive.Text = oUI.GetFaceString("btnActive");

                    btnSetActive.Visible = true;
                    btnOnLine.Visible = false;
                }

                //can't activie all the PMItemgroupVer
                if (oDataView[0]["REVSTATE"].ToString() == "NONACTIVE")
                {
                    ttbStatus.Text = oUI.GetFaceString("Nonactive");

                    btnSetActive.CommandArgument = "ACTIVE";
                    btnSetActive.Text = oUI.GetFaceString("btnActive");
                    btnSetActive.Visible = true;
                    btnOnLine.Visible = false;
                }
                if (oDataView[0]["REVSTATE"].ToString() == "Enable")
                {
                    ttbStatus.Text = oUI.GetFaceString("rbtEnable");

                    btnOnLine.CommandArgument = "ONLINE";
                    btnOnLine.Text = oUI.GetFaceString("OnLine");

                    btnOnLine.Visible = true;
                    ActiveConfirmStr = oSysQuery.GetMessageString("ANS-00009", ddlVer.SelectedItem.Text);
                    btnOnLine.Attributes["OnMouseDown"] = "if(confirm('" + ActiveConfirmStr + "','') ) btnOnLine.click();";
                    btnSetActive.CommandArgument = "INACTIVE";
                    btnSetActive.Text = oUI.GetFaceString("Inactive");

                    btnSetActive.Visible = true;

                }
                if (oDataView[0]["REVSTATE"].ToString() == "ACTIVE")
                {

                    ttbStatus.Text = oUI.GetFaceString("ACTIVE");

                    btnSetActive.Visible = false;

                    btnOnLine.CommandArgument = "OFFLINE";
                    btnOnLine.Text = oUI.GetFaceString("OffLine");

                    btnOnLine.Visible = true;
                    ActiveConfirmStr = oSysQuery.GetMessageString("ANS-00011", ddlVer.SelectedItem.Text);
                    btnOnLine.Attributes["OnMouseDown"] = "if(confirm('" + ActiveConfirmStr + "','') ) btnOnLine.click();";

                }

                // DESCR fills the shared description box. btnSave_Click writes it back to the
                // version, and to the group when the status text equals the Active face string.
                ttbDescr.Text = oDataView[0]["DESCR"].ToString();
                ttbVerTag.Text = oDataView[0]["TAG"].ToString();

                //Show ItemsOfVer
                if (this.oSysQuery.DbType == DBTYPE.MSSQL)
                    strSql = " SELECT ITEMSOFVER.PM_ITEM_SID, ITEM.ITEMNAME " +
                             "   FROM MES_PM_ITEMGROUP_ITEM ITEMSOFVER, MES_PM_ITEM ITEM" +
                             "  WHERE ITEMSOFVER.PM_ITEMGROUP_VER_SID = '"
                                     + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "' " +
                             "    AND ITEMSOFVER.PM_ITEM_SID = ITEM.PM_ITEM_SID ";

                else
                    strSql = " SELECT ITEMSOFVER.PM_ITEM_SID, ITEM.ITEMNAME" +
                             "   FROM MES_PM_ITEMGROUP_ITEM ITEMSOFVER, MES_PM_ITEM ITEM " +
                             "  WHERE ITEMSOFVER.PM_ITEMGROUP_VER_SID = '"
                                     + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "' " +
                             "    AND ITEMSOFVER.PM_ITEM_SID = ITEM.PM_ITEM_SID ";



                // Cleared before binding, so a version with no item rows shows an empty list.
                ltbAssignedItem.Items.Clear();
                oDataView = oSysQuery.DoQuery(strSql);
                if (oDataView != null)
                {
                    oDataView.Sort = "ITEMNAME";
                    ltbAssignedItem.DataSource = oDataView;
                    ltbAssignedItem.DataTextField = "ITEMNAME";
                    ltbAssignedItem.DataValueField = "PM_ITEM_SID";
                    ltbAssignedItem.DataBind();
                }

                // Delete confirm dialog string
                string confirmstr = oSysQuery.GetMessageString("ANS-00008", ddlVer.SelectedItem.Text);
                btnDelete.Attributes["OnMouseDown"] = "if(confirm('" + confirmstr + "','') ) btnDelete.click();";

            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion

        #region ddlVer_SelectedIndexChanged
        /// <summary>
        /// Page_Load has already run GetActiveMessage for the new selection. This handler reloads
        /// the description, tag and assigned items through ShowVerInfo and reapplies the draft rule
        /// to delete, assign and unassign.
        /// </summary>
        private void ddlVer_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                ShowVerInfo();
                //Check status for enable delete button and assign|unassign button
                if ((ttbStatus.Text == "初稿") || (ttbStatus.Text == "Draft"))
                {
                    btnDelete.Enabled = true;
                    btnAssign.Enabled = true;
                    btnUnAssign.Enabled = true;
                }
                else
                {
                    btnDelete.Enabled = false;
                    btnAssign.Enabled = false;
                    btnUnAssign.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion

        #region AddVer
        /// <summary>
        /// Creates the next version of the group in MES_PM_ITEMGROUP_VER with state NONACTIVE, tag
        /// 1 and ACTIVEFLAG NO. It can also copy the item rows of the version selected in ddlVer,
        /// and it raises the group's CURRENTVERSION to the new number. All statements are collected
        /// first and sent in one DoTransaction call. Afterwards the drop-down is rebound, and the
        /// new, highest version is selected and shown.
        /// </summary>
        private void btnAddVer_Click(object sender, System.EventArgs e)
        {
            string strSql;
            string strState;
            DataView oDataView;

            System.Collections.ArrayList saSql = new ArrayList();

            try
            {
                //Get version SID
                strSql = " SELECT MAX(VERSION) AS CURRENTVERSION FROM " +
                    " MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_SID = '" + Session["SID"].ToString() + "'";
                oDataView = oSysQuery.DoQuery(strSql);

                // The new number is the highest stored version plus one. With versions 1, 2 and 5
                // it is 6, whatever CURRENTVERSION says; a null view gives 1.
                if (oDataView != null)
                    strState = Convert.ToString(Convert.ToInt32(oDataView[0]["CURRENTVERSION"].ToString()) + 1);
                else
                    strState = "1";

                xRec oRec = new xRec();
                // A fresh SID from CI_GETSID keys the version row, and the copied item rows point
                // to it through oRec.
                oRec["PM_ITEMGROUP_VER_SID"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETSID);
                oRec["PM_ITEMGROUP_SID"] = Session["SID"].ToString();
                oRec["ITEMGROUPNAME"] = ttbGroupName.Text.Trim();
                oRec["VERSION"] = strState;
                oRec["REVSTATE"] = "NONACTIVE";
                oRec["USERID"] = User.Identity.Name;
                oRec["UPDATETIME"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);
                oRec["TAG"] = "1";
                oRec["ACTIVEFLAG"] = "NO";
                oRec["DESCR"] = "";

                strSql = oRec.GetInsertSql("MES_PM_ITEMGROUP_VER");

                saSql.Add(strSql);

                //Copy route 属性及节点 to last new version
                if (Request["hfdAddVerRouteAttrFlag"] == "true")
                {
                    //Get Route Attr
                    strSql = " SELECT * FROM MES_PM_ITEMGROUP_ITEM " +
                        " WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value.ToString()) + "'";
                    oDataView = oSysQuery.DoQuery(strSql);

                    if (oDataView != null)
                    {
                        for (int iNum = 0; iNum < oDataView.Count; iNum++)
                        {
                            strSql = "INSERT INTO MES_PM_ITEMGROUP_ITEM (" +
                                        "PM_ITEMGROUP_ITEM_SID,PM_ITEMGROUP_VER_SID,PM_ITEM_SID,ESSENTIAL,USERID,UPDATETIME" +
                                        ")  VALUES ('" +
                                        oSysQuery.GetStoreProc(STORE_PROC.CI_GETSID) + "',N'" +
                                        oRec["PM_ITEMGROUP_VER_SID"] + "',N'" +
                                        oDataView[iNum]["PM_ITEM_SID"] + "',N'" +
                                        oDataView[iNum]["ESSENTIAL"] + "',N'" +
                                        WipReference.Query.SqlValue(User.Identity.Name) + "',N'" +
                                        oRec["UpdateTime"] + "') ";
                            saSql.Add(strSql);
                        }
                    }
                }

                // CURRENTVERSION gets the same number that was given to the new version row.
                strSql = " UPDATE MES_PM_ITEMGROUP SET CURRENTVERSION ='" + strState + "'," +
                    " USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "', UPDATETIME='" + oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP) + "'" +
                    " WHERE PM_ITEMGROUP_SID ='" + Session["SID"].ToString() + "'";

                saSql.Add(strSql);


                saSql.TrimToSize();
                string[] saTotalSql = new String[saSql.Count + 1];

                // The queued statements are copied in order into the string array that
                // DoTransaction takes.
                for (int i = 0; i < saSql.Count; i++)
                {
                    saTotalSql.SetValue(Convert.ToString(saSql[i]), i);
                }

                // Statements run in the order built: the version insert, the item copies, then the
                // group update.
                oSysQuery.DoTransaction(saTotalSql);

                //Display message in front page
                ShowGroupInfo();
                // ShowGroupInfo has just rebound ddlVer and selected the highest version, which is
                // the new one. For version 4 the message argument reads group label:name-version
                // label:4.
                strState = lblGroupName.Text.Trim() + ":" + ttbGroupName.Text.Trim() + "-" + lblEditVer.Text.Trim() + ":" + strState;
                lblStatus.Text = oSysQuery.GetMessageString("INF-00003", strState);

                ttbStatus.Text = "";
                // The status text is cleared first, so ShowVerInfo sets it anew from the new
                // version's NONACTIVE state.
                ShowVerInfo();

                //After Add ver, must enable button again 
                btnDelete.Enabled = true;
                // These are enabled here because Page_Load set the buttons from the version
                // selected before the new one was added.
                btnAssign.Enabled = true;
                btnUnAssign.Enabled = true;
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion AddVer

        #region Delete PMGroupModify
        /// <summary>
        /// Removes the selected version and its item rows, but refuses a version whose ACTIVEFLAG
        /// is YES. If no versions remain, the group row is deleted too, its session keys are
        /// cleared, and the user returns to the list. Otherwise CURRENTVERSION is reset to the
        /// highest remaining version and the page is refreshed. Removing version 3 of 1, 2 and 3
        /// leaves CURRENTVERSION at 2; removing version 2 leaves it at 3.
        /// </summary>
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            if (ddlVer.SelectedIndex == -1)
            {
                return;
            }
            try
            {
                String strSql;

                DataView oDataView;

                //Check Selected Ver is active version or not
                strSql = "SELECT  DESCR,ACTIVEFLAG,VERSION FROM MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";
                oDataView = oSysQuery.DoQuery(strSql);

                // btnSetActive_Click and btnOnLine_Click set ACTIVEFLAG to YES, and nothing in
                // this class sets it back to NO, so a version that has been activated or put
                // online cannot be deleted here.
                if (oDataView[0]["ACTIVEFLAG"].ToString() == "YES")
                {
                    throw new Exception(oSysQuery.GetMessageString("WRN-00019"));
                }

                strSql = "DELETE FROM MES_PM_ITEMGROUP_VER WHERE PM_ITEMGROUP_VER_SID='"
                    + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";

                string SubSql = "DELETE FROM MES_PM_ITEMGROUP_ITEM WHERE PM_ITEMGROUP_VER_SID='"
                    + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";

                // The stored items go with the version, whatever the list shows after unsaved unassigns.
                oSysQuery.DoTransaction(strSql, SubSql);

                // The message is built before the refresh below, while ddlVer still holds the
                // deleted version's text.
                string strResult = lblGroupName.Text + ":" + ttbGroupName.Text.Trim() + "-"
                    + lblEditVer.Text.ToLower() + ":" + ddlVer.SelectedItem.Text;
                lblStatus.Text = oSysQuery.GetMessageString("INF-00005", strResult);

                //Check if whether ver is zero
                strSql = "SELECT COUNT(*) AS ICOUNT " +
                    " FROM MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_SID = '" + Session["SID"].ToString() + "'";
                oDataView = oSysQuery.DoQuery(strSql);

                // The count of versions left in the group decides whether the whole group goes.
                int iCount = Convert.ToInt32(oDataView[0]["ICOUNT"].ToString());
                if (iCount == 0)
                {
                    strSql = "DELETE MES_PM_ITEMGROUP WHERE PM_ITEMGROUP_SID='"
                        + Session["SID"].ToString() + "'";
                    // The group delete runs as its own DoTransaction call, after the version
                    // delete has been stored.
                    oSysQuery.DoTransaction(strSql);
                    //return to the PMGroup.aspx
                    strResult = lblGroupName.Text.Trim() + ":" + ttbGroupName.Text;
                    lblStatus.Text = oSysQuery.GetMessageString("INF-00005", strResult);

                    // With Action cleared, any later request to this page redirects to the list in
                    // Page_Load.
                    Session["SID"] = null;
                    Session["GroupName"] = null;
                    Session["Action"] = null;
                    Response.Redirect("PMGroup.aspx");
                }
                else
                {
                    strSql = " UPDATE MES_PM_ITEMGROUP " +
                        " SET CURRENTVERSION = (SELECT MAX(VERSION) " +
                        " FROM MES_PM_ITEMGROUP_VER " +
                        " WHERE PM_ITEMGROUP_SID ='" + Session["SID"].ToString() + "') WHERE PM_ITEMGROUP_SID = '" + Session["SID"].ToString() + "'";
                    //When delete success, refresh the create version
                    oSysQuery.DoTransaction(strSql);
                    // ShowGroupInfo rebinds ddlVer without the deleted version and selects the
                    // highest remaining one for ShowVerInfo.
                    ShowGroupInfo();
                    ShowVerInfo();
                }

                //Check status for enable delete button and assign|unassign button
                if ((ttbStatus.Text == "初稿") || (ttbStatus.Text == "Draft"))
                {
                    btnDelete.Enabled = true;
                    btnAssign.Enabled = true;
                    btnUnAssign.Enabled = true;
                }
                else
                {
                    btnDelete.Enabled = false;
                    btnAssign.Enabled = false;
                    btnUnAssign.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion Delete PMGroupModify

        #region btnSetActive_Click
        /// <summary>
        /// Toggles the selected version between Enable and Disable, taking the direction from the
        /// CommandArgument set by ShowVerInfo. ACTIVE moves a Disable or NONACTIVE version to
        /// Enable, and any other argument moves it to Disable. The page is saved first, and nothing
        /// more happens if that save reported an error. Both branches set ACTIVEFLAG to YES, and
        /// afterwards delete, assign and unassign are disabled.
        /// </summary>
        private void btnSetActive_Click(object sender, EventArgs e)
        {
            string strSql;

            try
            {
                if (ddlVer.SelectedIndex == -1) return;

                //Save first; a save that failed has shown its error, and nothing more is changed
                btnSave_Click(btnSave, e);
                // btnSave_Click returns nothing, so a DarkRed back colour on lblStatus is read as
                // the sign that its catch reported an error.
                if (lblStatus.BackColor == System.Drawing.Color.DarkRed) return;

                // One timestamp from CI_GETTIMESTAMP is used for the update.
                string strDateTime = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);


                if (btnSetActive.CommandArgument.ToUpper() == "ACTIVE")
                {
                    string[] str = new string[1];

                    //activate the PMItem
                    str[0] = " UPDATE MES_PM_ITEMGROUP_VER SET REVSTATE = 'Enable' , ACTIVEFLAG ='YES' , UPDATETIME ='" + strDateTime +
                        "', USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "'" +
                        "  WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";

                    oSysQuery.DoTransaction(str);

                    // ShowVerInfo re-reads REVSTATE, so the status text and button labels follow
                    // the new state.
                    ShowVerInfo();

                    string strResult = lblGroupName.Text.Trim() + ":" + ttbGroupName.Text.Trim() + "-"
                        + lblEditVer.Text.Trim() + ":" + ddlVer.SelectedItem.Text;
                    lblStatus.Text = oSysQuery.GetMessageString("INF-00008", strResult);
                }
                else
                {

                    strSql = " UPDATE MES_PM_ITEMGROUP_VER SET REVSTATE = 'Disable' , ACTIVEFLAG ='YES' , UPDATETIME ='" + strDateTime +
                        "', USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "'" +
                        "  WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";

                    oSysQuery.DoTransaction(strSql);
                    ShowVerInfo();

                    string strResult = lblGroupName.Text.Trim() + ":" + ttbGroupName.Text.Trim() + "-"
                        + lblEditVer.Text.Trim() + ":" + ddlVer.SelectedItem.Text;
                    lblStatus.Text = oSysQuery.GetMessageString("INF-00007", strResult);
                }
                //On/off activation, disable button
                btnDelete.Enabled = false;
                btnAssign.Enabled = false;
                btnUnAssign.Enabled = false;
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion btnSetActive_Click

        #region btnAssign_Click
        /// <summary>
        /// Copies the selected candidate into the assigned list on the page only; nothing is stored
        /// until btnSave_Click replaces the version's item rows with this list. With no version
        /// selected, the WRN-00049 message is shown; with no candidate selected, nothing happens.
        /// In edit mode a version with ACTIVEFLAG YES is refused with WRN-00029.
        /// </summary>
        private void btnAssign_Click(object sender, System.EventArgs e)
        {
            string strSql;
            DataView oDataView;
            try
            {
                if (ddlVer.SelectedIndex == -1)
                {
                    throw new Exception(oSysQuery.GetMessageString("WRN-00049"));
                }

                if (ltbCandidateItem.SelectedIndex == -1)
                {
                    return;
                }

                //Check Selected Ver is active version or not
                strSql = "SELECT  DESCR,ACTIVEFLAG,VERSION FROM MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";
                oDataView = oSysQuery.DoQuery(strSql);

                if (Session["Action"].ToString().ToUpper() == "EDIT" &&
                    oDataView != null && oDataView[0]["ACTIVEFLAG"].ToString() == "YES")
                {
                    //Excution version is active version
                    throw new Exception(oSysQuery.GetMessageString("WRN-00029"));
                }

                //check if the  PMItem is already in the assingAtem list
                ltbAssignedItem.SelectedIndex = -1;
                // Duplicates are found by display text, not by SID, so two items with the same
                // name count as one.
                ListItem oListItem = ltbAssignedItem.Items.FindByText(ltbCandidateItem.SelectedItem.Text);

                if (oListItem != null)
                {
                    string strResult = ltbCandidateItem.SelectedItem.Text;
                    throw new Exception(oSysQuery.GetMessageString("ERR-00001", strResult));
                }

                ltbAssignedItem.Items.Add(new ListItem(ltbCandidateItem.SelectedItem.Text, ltbCandidateItem.SelectedItem.Value));
                // Only the page list changes here, so the new item is lost if the user switches
                // versions before saving.
                SaveFlag = true;
            }

            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion btnAssign_Click

        #region btnUnassign_Click
        /// <summary>
        /// Removes the selected assigned item from the page list; the stored rows change only when
        /// btnSave_Click runs. The active-version check comes before the selection check, so in
        /// edit mode an active version shows WRN-00029 even when nothing is selected.
        /// </summary>
        private void btnUnAssign_Click(object sender, System.EventArgs e)
        {
            if (ddlVer.SelectedIndex == -1)
            {
                return;
            }
            try
            {

                string strSql;

                DataView oDataView;

                //Check selected ver is active version or not
                strSql = "SELECT  DESCR,ACTIVEFLAG,VERSION FROM MES_PM_ITEMGROUP_VER " +
                    " WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";
                oDataView = oSysQuery.DoQuery(strSql);

                if (Session["Action"].ToString().ToUpper() == "EDIT" && oDataView != null &&
                    oDataView[0]["ACTIVEFLAG"].ToString() == "YES")
                {
                    //That the assign version is active one
                    throw new Exception(oSysQuery.GetMessageString("WRN-00029"));
                }

                //No PMitem in the right
                if (ltbAssignedItem.SelectedIndex == -1)
                {
                    return;
                }

                ltbAssignedItem.Items.Remove(ltbAssignedItem.SelectedItem);
                SaveFlag = true;
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion

        #region UpdateItem
        /// <summary>
        /// Refuses active versions in edit mode in the same way as assign, then drops the first
        /// three characters of the selected assigned item's text on the page; nothing is stored.
        /// "AB-Pump" becomes "Pump". Text shorter than three characters makes Substring throw, and
        /// the catch shows that on lblStatus.
        /// </summary>
        private void btnUpdate_Click(object sender, System.EventArgs e)
        {

            try
            {
                //opration version version is null
                if (ddlVer.SelectedIndex == -1)
                {
                    return;
                }

                //has not select PMitem in the right
                if (ltbAssignedItem.SelectedIndex == -1) return;

                //Check selected ver  is active version or not
                string strSql = "SELECT  DESCR,ACTIVEFLAG,VERSION FROM MES_PM_ITEMGROUP_VER WHERE PM_ITEMGROUP_VER_SID ='"
                           + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";
                DataView oDataView = oSysQuery.DoQuery(strSql);

                if (Session["Action"].ToString().ToUpper() == "EDIT" && oDataView != null &&
                    oDataView[0]["ACTIVEFLAG"].ToString().ToUpper() == "YES")
                {
                    throw new Exception(oSysQuery.GetMessageString("WRN-00029"));
                }

                //this function is for update orders of routenode
                ltbAssignedItem.SelectedItem.Text = ltbAssignedItem.SelectedItem.Text.Substring(3, ltbAssignedItem.SelectedItem.Text.Length - 3);
            }

            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion

        #region SaveData
        /// <summary>
        /// Validates the group name. In add mode it inserts the group, version 1 and its items,
        /// then switches the session to edit mode. In edit mode it checks the stored tags against
        /// the ones on the page, raises them, and writes the description and items. Both paths end
        /// by reloading the version view and the draft-based button state. btnSetActive_Click and
        /// btnOnLine_Click call this first.
        /// </summary>
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            string strSID;
            string strVerSID;
            string strSql;
            DataView oDataView;
            DataView oDataView1;
            System.Collections.ArrayList saSql = new ArrayList();

            try
            {
                // An empty name, or one containing any space, is refused. Leading or trailing
                // spaces fail this check too, even though later code trims the name.
                if (ttbGroupName.Text.Length == 0 || ttbGroupName.Text.IndexOf(" ") != -1)
                {
                    throw new Exception(oSysQuery.GetMessageString("ERR-00004", oUI.GetFaceString("lblGroupName")));
                }

                //-----------------Save PMItemgroup----------------------//
                //Add new PMItemgroup
                if (Session["Action"].ToString().ToUpper() == "ADD")
                {
                    // A non-null view means a group with this name already exists, and ERR-00001
                    // is shown with the name.
                    oDataView = oSysQuery.DoQuery("SELECT GROUPNAME FROM MES_PM_ITEMGROUP WHERE GROUPNAME=N'" + WipReference.Query.SqlValue(ttbGroupName.Text) + "'");
                    if (oDataView != null)
                    {
                        throw new Exception(oSysQuery.GetMessageString("ERR-00001", ttbGroupName.Text.Trim()));
                    }

                    xRec oRec = new xRec();
                    // The new group starts at CURRENTVERSION 1 and tag 1. ttbTag shows that tag so
                    // the next edit save can compare against it.
                    oRec["PM_ITEMGROUP_SID"] = strSID = oSysQuery.GetStoreProc(STORE_PROC.CI_GETSID);
                    oRec["GROUPNAME"] = ttbGroupName.Text.Trim();
                    oRec["CURRENTVERSION"] = "1";
                    oRec["TAG"] = "1";
                    ttbTag.Text = oRec["Tag"].ToString();
                    oRec["USERID"] = User.Identity.Name;
                    oRec["UPDATETIME"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);

                    saSql.Add(oRec.GetInsertSql("MES_PM_ITEMGROUP"));

                    oRec = new xRec();
                    oRec["PM_ITEMGROUP_Ver_SID"] = strVerSID = oSysQuery.GetStoreProc(STORE_PROC.CI_GETSID);
                    oRec["PM_ITEMGROUP_SID"] = strSID;
                    oRec["ITEMGROUPNAME"] = ttbGroupName.Text.Trim();
                    oRec["VERSION"] = "1";
                    oRec["DESCR"] = ttbDescr.Text;
                    // Version 1 starts NONACTIVE with ACTIVEFLAG NO, so assign, unassign and
                    // delete stay open for it.
                    oRec["REVSTATE"] = "NONACTIVE";
                    oRec["ACTIVEFLAG"] = "NO";
                    oRec["TAG"] = "1";
                    ttbVerTag.Text = oRec["Tag"].ToString();
                    oRec["USERID"] = User.Identity.Name;
                    oRec["UPDATETIME"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);

                    // Gives the placeholder item added in Page_Load the new version SID;
                    // ShowGroupInfo below rebinds the list from the stored rows.
                    ddlVer.SelectedItem.Value = strVerSID;

                    saSql.Add(oRec.GetInsertSql("MES_PM_ITEMGROUP_VER"));

                    //-----------------Save PMitemgroup Item--------------------//
                    xRec oRecItem = new xRec();
                    // One xRec is reused, but each pass overwrites every field before
                    // GetInsertSql, so each statement holds its own item. Every item is stored
                    // with ESSENTIAL Y.
                    for (int i = 0; i < ltbAssignedItem.Items.Count; i++)
                    {
                        oRecItem["PM_ITEMGROUP_ITEM_SID"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETSID);
                        oRecItem["PM_ITEMGROUP_VER_SID"] = strVerSID;
                        oRecItem["PM_ITEM_SID"] = ltbAssignedItem.Items[i].Value;
                        oRecItem["USERID"] = User.Identity.Name;
                        oRecItem["UPDATETIME"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);
                        oRecItem["ESSENTIAL"] = "Y";

                        saSql.Add(oRecItem.GetInsertSql("MES_PM_ITEMGROUP_ITEM"));
                    }

                    if (saSql.Count == 0)
                        return;


                    saSql.TrimToSize();
                    string[] saTotalSql = new String[saSql.Count + 1];

                    for (int i = 0; i < saSql.Count; i++)
                    {
                        saTotalSql.SetValue(Convert.ToString(saSql[i]), i);
                    }

                    // The group insert, the version insert and the item inserts go to
                    // DoTransaction in that order, in one call.
                    oSysQuery.DoTransaction(saTotalSql);
                    lblStatus.Text = oSysQuery.GetMessageString("INF-00003", ttbGroupName.Text.Trim());

                    // Setting Action to Edit and storing the new SID and name make later requests,
                    // and the ShowGroupInfo call below, take the edit path.
                    Session["Action"] = "Edit";
                    Session["SID"] = strSID;
                    Session["GroupName"] = ttbGroupName.Text.Trim();

                    ShowGroupInfo();
                    btnDelete.Enabled = true;
                    btnAddVer.Enabled = true;
                }
                //-----------Edit PMItemgroup exists-------------//
                else
                {
                    //Check if it in the data base
                    strSql = "SELECT DESCR,ACTIVEFLAG,VERSION,TAG FROM MES_PM_ITEMGROUP_VER " +
                        "WHERE PM_ITEMGROUP_VER_SID='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";
                    oDataView1 = oSysQuery.DoQuery(strSql);

                    strSql = "SELECT TAG FROM MES_PM_ITEMGROUP WHERE PM_ITEMGROUP_SID='" + Session["SID"].ToString() + "'";
                    oDataView = oSysQuery.DoQuery(strSql);

                    // The tags act as change counters. If either stored tag differs from the value
                    // loaded into the page, the row was saved after this page read it, and
                    // WRN-00001 stops the save. A null view fails the same way.
                    if ((oDataView1 == null) || (oDataView1[0]["TAG"].ToString() != ttbVerTag.Text) ||
                        (oDataView == null) || (oDataView[0]["TAG"].ToString() != ttbTag.Text))
                    {
                        throw new Exception(oSysQuery.GetMessageString("WRN-00001"));
                    }

                    //-----------Different SQL if the modify version is the same as active version-------------//
                    if (oDataView1[0]["ACTIVEFLAG"].ToString() == "YES")
                    {
                        //If the modify version is active version, just modify the PMItemGroupVer item
                        xRec oRec = new xRec();
                        // For a version whose ACTIVEFLAG is YES, only its description and tag
                        // change; its item rows and the group tag are left alone.
                        oRec["DESCR"] = ttbDescr.Text;
                        // IncreaseTag derives the next tag from the one shown, and the textbox is
                        // updated to match, so the next save compares against the new value.
                        oRec["TAG"] = WipReference.Query.IncreaseTag(ttbVerTag.Text);
                        ttbVerTag.Text = oRec["Tag"].ToString();
                        oRec["USERID"] = User.Identity.Name;
                        oRec["UPDATETIME"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);

                        saSql.Add(oRec.GetUpdateSql("MES_PM_ITEMGROUP_VER", "PM_ITEMGROUP_VER_SID", ddlVer.SelectedItem.Value));
                    }
                    //-----------else modify the PMItemGroup and PMItemGroupVer item------------//
                    else
                    {

                        // Otherwise both tags are raised, so another page open on any version of
                        // this group fails its next save at the group tag check.
                        xRec oRec = new xRec();
                        //Modify PMItem information
                        oRec["Tag"] = WipReference.Query.IncreaseTag(ttbTag.Text);
                        ttbTag.Text = oRec["Tag"].ToString();
                        oRec["USERID"] = User.Identity.Name;
                        oRec["UPDATETIME"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);
                        saSql.Add(oRec.GetUpdateSql("MES_PM_ITEMGROUP", "PM_ITEMGROUP_SID", Session["SID"].ToString()));

                        oRec = new xRec();
                        oRec["DESCR"] = ttbDescr.Text;
                        oRec["TAG"] = WipReference.Query.IncreaseTag(ttbVerTag.Text);
                        ttbVerTag.Text = oRec["Tag"].ToString();
                        oRec["USERID"] = User.Identity.Name;
                        oRec["UPDATETIME"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);

                        saSql.Add(oRec.GetUpdateSql("MES_PM_ITEMGROUP_VER", "PM_ITEMGROUP_VER_SID", ddlVer.SelectedItem.Value));

                        //Delete the all the PMITEM in the version first, Then Insert what you want to save
                        strSql = "DELETE FROM MES_PM_ITEMGROUP_ITEM WHERE PM_ITEMGROUP_VER_SID = '"
                                    + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";

                        // The delete is queued before the inserts, so the version ends up with
                        // exactly the items in the on-page list; an empty list leaves it with
                        // none.
                        saSql.Add(strSql);

                        xRec oRecItem = new xRec();
                        for (int i = 0; i < ltbAssignedItem.Items.Count; i++)
                        {
                            oRecItem["PM_ITEMGROUP_ITEM_SID"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETSID);
                            oRecItem["PM_ITEMGROUP_VER_SID"] = ddlVer.SelectedItem.Value;
                            oRecItem["PM_ITEM_SID"] = ltbAssignedItem.Items[i].Value;
                            oRecItem["USERID"] = User.Identity.Name;
                            oRecItem["UPDATETIME"] = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);
                            oRecItem["ESSENTIAL"] = "Y";

                            saSql.Add(oRecItem.GetInsertSql("MES_PM_ITEMGROUP_ITEM"));
                        }
                    }

                    //Update description
                    if (ttbStatus.Text == oUI.GetFaceString("Active"))
                    {
                        // The group DESCR is written only when the status text equals the Active
                        // face string.
                        strSql = " UPDATE MES_PM_ITEMGROUP SET DESCR =N'" + WipReference.Query.SqlValue(ttbDescr.Text) + "' " +
                            " WHERE PM_ITEMGROUP_SID = '" + Session["SID"].ToString() + "'";
                        saSql.Add(strSql);
                    }
                    //--------------Process transaction-------------//
                    if (saSql.Count == 0)
                        return;

                    saSql.TrimToSize();
                    string[] saTotalSql = new String[saSql.Count + 1];

                    for (int i = 0; i < saSql.Count; i++)
                    {
                        saTotalSql.SetValue(Convert.ToString(saSql[i]), i);
                    }

                    // All queued statements go to DoTransaction in one call, and the message names
                    // the version still selected.
                    oSysQuery.DoTransaction(saTotalSql);

                    //Provide result message
                    string strResult = lblGroupName.Text + ":" + ttbGroupName.Text + "-"
                        + lblEditVer.Text + ":" + ddlVer.SelectedItem.Text;
                    lblStatus.Text = oSysQuery.GetMessageString("INF-00006", strResult);
                }

                // After either path, the version view is reloaded from the database, and
                // GetActiveMessage rebuilds the prompts from the current CURRENTVERSION.
                ShowVerInfo();
                // btnAddPMGroup is enabled after a save; nothing in this class disables it.
                btnAddPMGroup.Enabled = true;
                GetActiveMessage();
                if ((ttbStatus.Text == "初稿") || (ttbStatus.Text == "Draft"))
                {
                    btnDelete.Enabled = true;
                    btnAssign.Enabled = true;
                    btnUnAssign.Enabled = true;
                }
                else
                {
                    btnDelete.Enabled = false;
                    btnAssign.Enabled = false;
                    btnUnAssign.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion SaveData

        #region AddPMGroup
        /// <summary>
        /// Starts a new group: sets Action to Add, keeps the current name under PMGroupName, and
        /// reloads this page. That request is not a postback, so the first-load add setup runs.
        /// </summary>
        private void btnAddPMGroup_Click(object sender, System.EventArgs e)
        {
            try
            {
                Session["Action"] = "Add";
                Session["PMGroupName"] = ttbGroupName.Text;

                Response.Redirect("PMGroupModify.aspx");
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion

        #region OnlineOrOfflineRoute
        /// <summary>
        /// Puts the selected version online or takes it offline, as chosen by the CommandArgument
        /// from ShowVerInfo: ONLINE for an Enable version, OFFLINE for an ACTIVE one. Like
        /// btnSetActive_Click, it saves first and stops if the save reported an error. Online makes
        /// the selected version the group's ACTIVEVERSION and the only ACTIVE version of the group.
        /// Offline clears the group's active version and description and returns the version to
        /// Enable.
        /// </summary>
        private void btnOnLine_Click(object sender, System.EventArgs e)
        {
            string strSql = null;
            string strSql1 = null;

            try
            {
                if (ddlVer.SelectedIndex == -1) return;

                //Save first; a save that failed has shown its error, and nothing more is changed
                btnSave_Click(btnSave, e);
                // A DarkRed back colour on lblStatus is the failure signal left by btnSave_Click's
                // catch.
                if (lblStatus.BackColor == System.Drawing.Color.DarkRed) return;

                string strDateTime = oSysQuery.GetStoreProc(STORE_PROC.CI_GETTIMESTAMP);

                //Change the $$RouteVer active
                if (btnOnLine.CommandArgument.ToUpper() == "ONLINE")
                {
                    // Three statements run in this order: set the group's active version and
                    // description, demote any ACTIVE version of the group to Enable, then mark the
                    // selected one ACTIVE. Swapping the last two would demote the version just
                    // promoted. ACTIVEVERSION stores the version text, such as 4, not its SID.
                    string[] str = new string[3];

                    str[0] = " UPDATE MES_PM_ITEMGROUP SET ACTIVEVERSION ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Text) + 
                        "',UPDATETIME ='" + strDateTime + "',USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "'" +
                        ", DESCR = N'" + WipReference.Query.SqlValue(ttbDescr.Text) + "'WHERE PM_ITEMGROUP_SID ='" + Session["SID"].ToString() + "'";

                    str[1] = " UPDATE MES_PM_ITEMGROUP_VER SET REVSTATE = 'Enable' ," +
                        "UPDATETIME ='" + strDateTime + "'," + "USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "'" +
                        "  WHERE PM_ITEMGROUP_SID = '" + Session["SID"].ToString() + "'" +
                        " AND REVSTATE='ACTIVE' ";
                    str[2] = " UPDATE MES_PM_ITEMGROUP_VER SET REVSTATE = 'ACTIVE' ," +
                        " ACTIVEFLAG ='YES' , UPDATETIME =N'" + strDateTime + "', USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "'" +
                        "  WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";

                    oSysQuery.DoTransaction(str);

                    // The active-version box is set from the selection rather than re-read from
                    // the group row.
                    ttbActiveVer.Text = ddlVer.SelectedItem.Text;
                    ShowVerInfo();

                    string strResult = lblGroupName.Text.Trim() + ":" + ttbGroupName.Text.Trim() + "-"
                        + lblEditVer.Text.Trim() + ":" + ddlVer.SelectedItem.Text;
                    lblStatus.Text = oSysQuery.GetMessageString("INF-00021", strResult);
                }
                    //Disable the current Ver, Set active version to null
                else
                {
                    // MSSQL clears the two columns with empty strings and Oracle with NULL.
                    if (this.oSysQuery.DbType == DBTYPE.MSSQL)
                    {
                        strSql = " UPDATE MES_PM_ITEMGROUP SET ACTIVEVERSION ='' ,DESCR = '', UPDATETIME ='" +
                            strDateTime + "',USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "' WHERE PM_ITEMGROUP_SID ='" +
                            Session["SID"].ToString() + "'";
                    }
                    else if (this.oSysQuery.DbType == DBTYPE.ORACLE)
                    {
                        strSql = " UPDATE MES_PM_ITEMGROUP SET ACTIVEVERSION = NULL ,DESCR = null, UPDATETIME ='" +
                            strDateTime + "',USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "' WHERE PM_ITEMGROUP_SID ='" +
                            Session["SID"].ToString() + "'";
                    }

                    strSql1 = " UPDATE MES_PM_ITEMGROUP_VER SET REVSTATE = 'Enable' , ACTIVEFLAG ='YES' , UPDATETIME ='" +
                        strDateTime + "', USERID = N'" + WipReference.Query.SqlValue(User.Identity.Name) + "'" +
                        "  WHERE PM_ITEMGROUP_VER_SID ='" + WipReference.Query.SqlValue(ddlVer.SelectedItem.Value) + "'";

                    // The group update and the version update are sent together in one
                    // DoTransaction call.
                    oSysQuery.DoTransaction(strSql, strSql1);
                    ttbActiveVer.Text = "";
                    ShowVerInfo();

                    string strResult = lblGroupName.Text.Trim() + ":" + ttbGroupName.Text.Trim() + "-"
                        + lblEditVer.Text.Trim() + ":" + ddlVer.SelectedItem.Text;
                    lblStatus.Text = oSysQuery.GetMessageString("INF-00020", strResult);
                }
            }
            catch (Exception ex)
            {
                quaroLix.Resource.Display.SetErrMessage(ex.Message, lblStatus);
            }
        }
        #endregion OnlineOrOfflineRoute
    }
}
