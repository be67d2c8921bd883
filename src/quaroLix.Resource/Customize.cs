using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaroLix.Resource
{
	/// <summary>The texts of the pages from a resource, in the session's culture.</summary>
	public class Customize
	{
		private readonly ResourceManager resource;
		private readonly CultureInfo culture;

		public Customize(string baseName, Assembly assembly, object culture)
		{
			resource = new ResourceManager(baseName, assembly);
			resource.IgnoreCase = true;
			this.culture = culture == null ? CultureInfo.CurrentUICulture : new CultureInfo(culture.ToString());
		}

		/// <summary>The text of key; null when the resource has none.</summary>
		public string GetFaceString(string key)
		{
			return resource.GetString(key, culture);
		}

		/// <summary>Sets the text of each control whose ID, and each grid column header whose text, is a key.</summary>
		public void SetPageControlText(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				string text = control.ID == null ? null : GetFaceString(control.ID);
				if (text != null)
				{
					if (control is Label) ((Label)control).Text = text;
					else if (control is Button) ((Button)control).Text = text;
					else if (control is CheckBox) ((CheckBox)control).Text = text;
					else if (control is HtmlInputButton) ((HtmlInputButton)control).Value = text;
				}
				if (control is DataGrid) SetHeaderText((DataGrid)control);
				if (control.HasControls()) SetPageControlText(control);
			}
		}

		/// <summary>Column headers whose text is a key, in the columns and in a header row already bound.</summary>
		private void SetHeaderText(DataGrid grid)
		{
			DataGridItem headerRow = null;
			if (grid.Controls.Count > 0)
				foreach (Control row in grid.Controls[0].Controls)
					if (row is DataGridItem && ((DataGridItem)row).ItemType == ListItemType.Header) headerRow = (DataGridItem)row;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				string header = grid.Columns[i].HeaderText == "" ? null : GetFaceString(grid.Columns[i].HeaderText);
				if (header == null) continue;
				grid.Columns[i].HeaderText = header;
				if (headerRow == null) continue;
				TableCell cell = headerRow.Cells[i];
				if (cell.HasControls() && cell.Controls[0] is LinkButton) ((LinkButton)cell.Controls[0]).Text = header;
				else cell.Text = header;
			}
		}
	}

	/// <summary>How the pages show a message.</summary>
	public class Display
	{
		/// <summary>The message in the label, in the error look.</summary>
		public static void SetErrMessage(string message, Label label)
		{
			label.Text = message;
			label.BackColor = Color.DarkRed;
			label.ForeColor = Color.White;
		}
	}
}
