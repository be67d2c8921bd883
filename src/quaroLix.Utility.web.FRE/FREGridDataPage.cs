using System;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using WipReference;

namespace quaroLix.Utility.web.FRE
{
	/// <summary>
	/// Base of the grid pages: the session's Query, the grid's rows kept in Session between
	/// requests, the Face texts and the function title.
	/// </summary>
	public class FREGridDataPage : Page
	{
		protected Query Query;
		protected Query _UIMsg;
		protected DataView dvQuery;
		protected quaroLix.Resource.Customize _UIFace;
		protected string _freName = "";
		protected string _freTitle = "";

		private string DataKey
		{
			get { return GetType().FullName + ".dvQuery"; }
		}

		protected string CultureName
		{
			get { return Session["CultureInfo"] == null ? "" : Session["CultureInfo"].ToString(); }
		}

		protected CultureInfo CurrentCulture
		{
			get { return new CultureInfo(CultureName); }
		}

		protected override void OnInit(EventArgs e)
		{
			Query = (Query)Session["QueryObj"];
			_UIMsg = Query;
			_UIFace = new quaroLix.Resource.Customize("quaroLix.Face",
				Assembly.Load(ConfigurationManager.AppSettings["ResourceAssembly"]), Session["CultureInfo"]);
			dvQuery = IsPostBack ? (DataView)Session[DataKey] : null;
			base.OnInit(e);
		}

		protected override void OnUnload(EventArgs e)
		{
			Session[DataKey] = dvQuery;
			base.OnUnload(e);
		}

		/// <summary>The title of a function in a culture; "" when there is none.</summary>
		protected string GetFunName(string funName, string cultureName)
		{
			return new quaroLix.Data.quaroLixQuery(Query, Session["CultureInfo"]).GetFunName(funName, cultureName);
		}

		/// <summary>Adds the page total to the grid's pager row.</summary>
		protected void ShowPageTotal(DataGrid grid)
		{
			if (grid.Items.Count == 0 || grid.Controls.Count == 0) return;
			Table table = (Table)grid.Controls[0];
			int last = table.Rows.Count - 1;
			if (last <= 0) return;
			Label total = new Label();
			total.Text = " Total : " + grid.PageCount + " Page(s)";
			total.ForeColor = Color.White;
			table.Rows[last].Cells[0].Controls.Add(new LiteralControl(" "));
			table.Rows[last].Cells[0].Controls.Add(total);
		}
	}
}
