/*
 * Code-behind for a page that loads localized control text from a resource assembly named in
 * configuration, matched to the session's culture. OnInit attaches Page_Load to the Load event,
 * and Page_Load applies the text to the page's controls on the first request.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

#region 多語系更動
//多語系更動
using System.Reflection;

//多語系更動
#endregion


namespace quaroLix.PM.Admin
{
    public class PMPlanExtend : System.Web.UI.Page
    {
        /// <summary>
        /// Protected fields whose names match control IDs in the page markup, so ASP.NET binds
        /// those controls to them.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputButton btnOK;
        protected System.Web.UI.HtmlControls.HtmlInputButton btnCancel;
        protected System.Web.UI.WebControls.Label lblInputExtendDay;
        protected System.Web.UI.WebControls.Label lblExtendDay;
        protected System.Web.UI.WebControls.Label lblDescription;

        #region 自訂語系
        //自訂語系
        private quaroLix.Resource.Customize oUI;
        //自訂語系

        #endregion

        #region 多語系更動
        //多語系更動

        void Page_Load(object sender, EventArgs e)
        {
            // The resource object is rebuilt on every request, postbacks included.
            oUI = new quaroLix.Resource.Customize("quaroLix.Face", Assembly.Load(System.Configuration.ConfigurationSettings.AppSettings["ResourceAssembly"]), Session["CultureInfo"]);
            // Text is applied only on the first request, not on postbacks.
            if (!IsPostBack)
                oUI.SetPageControlText(this);
        }
        //多語系更動
        #endregion

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 此為 ASP.NET Web Form 設計工具所需的呼叫。
            //
            InitializeComponent();
            // Page_Load is attached here, before the page raises Load.
            base.OnInit(e);
        }

        /// <summary>
        ///		此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器
        ///		修改這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
