/*
 * Tests for the PM item page and the PM period page. Item tests post a whole item form on the page
 * opened with Add, changing single fields to hit each rule; period tests edit new or existing rows
 * inline in the period grid and save them with the row's own button. Both check the status label,
 * then the stored row, its TAG and the history table.
 */
using System.Collections.Generic;
using Xunit;

namespace PM.Tests
{
	public class PMItemTests
	{
		static Dictionary<string, string> Item(string name, string extra = "")
		{
			Dictionary<string, string> f = new Dictionary<string, string> { { "ttbItemName", name }, { "Status", "rbtEnable" }, { "DCFlag", "rbtYes" },
				{ "ddlDataType", "NUMBER" }, { "ttbSampleSize", "2" }, { "ttbUCL", "10" }, { "ttbLCL", "1" }, { "ttbTarget", "" }, { "ttbDisplayMsg", "Check" }, { "btnSave", "x" } };
			// Changes come as "field=value;field=value"; "field=" sends an empty value.
			foreach (string pair in extra.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
				f[pair.Split('=')[0]] = pair.Split('=')[1];
			return f;
		}

		static Browser Modify()
		{
			Browser b = Browser.SignedIn();
			b.Get("PMItem.aspx");
			b.Click("btnAdd", "Add");
			return b;
		}

		[Fact]
		public void AddThenEditTwiceOnTheSamePageAddAgainAndExit()
		{
			Browser b = Modify();
			b.Post(Item("ITADD"));
			Assert.Equal("Added successfully. ", b.Text("lblStatus"));
			// Status Enable is stored with ACTIVEFLAG T and DC flag Yes as T; a new item starts at
			// TAG 1.
			Assert.Equal("Enable\tT\tT\tNUMBER\t2\t10\t1\t1", Browser.Sql("SELECT STATUS,ACTIVEFLAG,DCFLAG,DATATYPE,SAMPLESIZE,UPSPEC,LOWSPEC,TAG FROM MES_PM_ITEM WHERE ITEMNAME='ITADD'"));
			b.Post(new Dictionary<string, string> { { "ttbDescription", "one" }, { "btnSave", "x" } });
			b.Post(new Dictionary<string, string> { { "ttbDescription", "two" }, { "Status", "rbtDisable" }, { "btnSave", "x" } });
			Assert.Equal("Saved successfully. ", b.Text("lblStatus"));
			Assert.Equal("two\tDisable\tF\t3", Browser.Sql("SELECT DESCR,STATUS,ACTIVEFLAG,TAG FROM MES_PM_ITEM WHERE ITEMNAME='ITADD'"));
			// Each save copies the row as it stood into MES_PM_ITEM_HIST: TAG 1 with no
			// description, then TAG 2 with "one"; Disable sets ACTIVEFLAG F.
			Assert.Equal("1\t\n2\tone", Browser.Sql("SELECT TAG,DESCR FROM MES_PM_ITEM_HIST WHERE ITEMNAME='ITADD' ORDER BY TAG"));
			b.Click("btnAdd");
			// Add clears the form, so the next save adds a second item.
			Assert.DoesNotContain("value=\"ITADD\"", b.Page);
			b.Post(Item("ITADD2"));
			Assert.Equal("1", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEM WHERE ITEMNAME='ITADD2'"));
			b.Click("btnExit");
			Assert.EndsWith("/PMItem.aspx", b.Url);
		}

		[Theory]
		[InlineData("ITRULE1", "ttbItemName=IT RULE", "Item Name is required and cannot contain spaces.")]
		[InlineData("ITRULE2", "ttbSampleSize=", "Sample Size is not a valid value.")]
		[InlineData("ITRULE3", "ttbSampleSize=0", "Sample Size must be greater than 0.")]
		[InlineData("ITRULE4", "ttbUCL=", "UCL is required and cannot contain spaces.")]
		[InlineData("ITRULE5", "ttbLCL=x", "LCL must be a number.")]
		[InlineData("ITRULE6", "ttbUCL=0", "UCL must be greater than 0.")]
		[InlineData("ITRULE7", "ddlDataType=BOOLEAN", "Target is required and cannot contain spaces.")]
		[InlineData("ITRULE8", "ttbDisplayMsg=", "Display Message is required and cannot contain spaces.")]
		public void BadItemsAreRefused(string name, string change, string message)
		{
			Browser b = Modify();
			b.Post(Item(name, change));
			Assert.Equal(message, b.Text("lblStatus"));
			// The pattern covers all names of this theory, "IT RULE" too.
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEM WHERE ITEMNAME LIKE 'IT%RULE%'"));
		}

		[Fact]
		public void DuplicateNameIsRefused()
		{
			Modify().Post(Item("ITDUP"));
			Browser b = Modify();
			b.Post(Item("ITDUP"));
			Assert.Equal("ITDUP already exists.", b.Text("lblStatus"));
		}

		[Fact]
		public void ListFiltersPagesAndEditsFromTheList()
		{
			for (int i = 0; i < 11; i++)
				Browser.Sql("INSERT INTO MES_PM_ITEM (PM_ITEM_SID,ITEMNAME,STATUS,ACTIVEFLAG,DCFLAG,TAG) VALUES ('ITL" + i + "','ITLIST" + i.ToString("00") + "','Disable','F','F',1)");
			Browser b = Browser.SignedIn();
			b.Get("PMItem.aspx");
			b.Post(new Dictionary<string, string> { { "ttbItemName", "itlist" }, { "btnQuery", "Query" } });
			Assert.Contains("<td>ITLIST09</td>", b.Page);
			Assert.DoesNotContain("<td>ITLIST10</td>", b.Page);
			b.Pager("2");
			Assert.Contains("<td>ITLIST10</td>", b.Page);
			b.Get("PMItem.aspx");
			// A plain Get of the list page shows page 2 again, so the query and page outlast
			// leaving the page.
			Assert.Contains("<td>ITLIST10</td>", b.Page);
			b.Click("dgdQuery$ctl02$ctl01", "Edit");
			Assert.Contains("value=\"ITLIST10\"", b.Page);
			// Edit opens the first row of that page, ITLIST10; saving raises its TAG to 2.
			b.Post(new Dictionary<string, string> { { "ttbDescription", "edited" }, { "ttbSampleSize", "1" }, { "ttbDisplayMsg", "m" }, { "btnSave", "x" } });
			Assert.Equal("edited\t2", Browser.Sql("SELECT DESCR,TAG FROM MES_PM_ITEM WHERE ITEMNAME='ITLIST10'"));
			b.Get("PMItem.aspx");
			b.Post(new Dictionary<string, string> { { "ttbItemName", "itlist" }, { "btnQuery", "Query" } });
			b.PostBack("dgdQuery$ctl01$ctl00");
			Assert.Contains("<td>ITLIST00</td>", b.Page);
		}

		[Fact]
		public void DeleteKeepsHistoryAndRefusesActiveItems()
		{
			Browser.Sql("INSERT INTO MES_PM_ITEM (PM_ITEM_SID,ITEMNAME,STATUS,ACTIVEFLAG,TAG) VALUES ('ITD1','ITDEL1','Disable','F',1),('ITD2','ITDEL2','Enable','T',1)");
			Browser b = Browser.SignedIn();
			b.Get("PMItem.aspx");
			b.Post(new Dictionary<string, string> { { "ttbItemName", "ITDEL" }, { "btnQuery", "Query" } });
			// Row ctl03 is ITDEL2, enabled and refused; ITDEL1 is deleted, leaving a copy in
			// history.
			b.Click("dgdQuery$ctl03$ctl00", "Delete");
			Assert.Equal("An active record cannot be deleted.", b.Text("lblStatus"));
			b.Click("dgdQuery$ctl02$ctl00", "Delete");
			Assert.Equal("Deleted successfully. ITDEL1", b.Text("lblStatus"));
			Assert.Equal("ITDEL2", Browser.Sql("SELECT ITEMNAME FROM MES_PM_ITEM WHERE ITEMNAME LIKE 'ITDEL%'"));
			Assert.Equal("ITDEL1", Browser.Sql("SELECT ITEMNAME FROM MES_PM_ITEM_HIST WHERE ITEMNAME LIKE 'ITDEL%'"));
		}
	}

	public class PMPeriodTests
	{
		static Browser Added(string prefix)
		{
			Browser b = Browser.SignedIn();
			b.Get("PMPeriod.aspx");
			// Querying first loads the grid that Add puts its new row into.
			b.Post(new Dictionary<string, string> { { "ttbPeriod", prefix }, { "btnQuery", "Query" } });
			b.Click("btnAdd", "Add");
			return b;
		}

		static string Save(Browser b, string row, string name, string value, string unit, string status = "rbtEnable")
		{
			// The row's fields go by the grid row name; its ctl01 button is Save.
			b.Post(new Dictionary<string, string> { { "dgdQuery$" + row + "$tbPeriodName", name }, { "dgdQuery$" + row + "$Status", status },
				{ "dgdQuery$" + row + "$tbPeriodValue", value }, { "dgdQuery$" + row + "$ddlPeriodCode", unit },
				{ "dgdQuery$" + row + "$tbDescription", "d" }, { "dgdQuery$" + row + "$ctl01", "Save" } });
			return b.Text("lblStatus");
		}

		[Fact]
		public void AddEditAndDelete()
		{
			Browser b = Added("PDA");
			Assert.Equal("Added successfully. PDA1", Save(b, "ctl02", "PDA1", "3", "M"));
			// Value 3 and unit M are stored together as period code 3M.
			Assert.Equal("3M\tEnable\tT\t1", Browser.Sql("SELECT PERIODCODE,STATUS,ACTIVEFLAG,TAG FROM MES_PM_PERIOD WHERE PERIODNAME='PDA1'"));
			b.Click("dgdQuery$ctl02$ctl01", "Edit");
			Assert.Equal("Saved successfully. PDA1", Save(b, "ctl02", "PDA1", "6", "W", "rbtDisable"));
			Assert.Equal("6W\tDisable\tF\t2", Browser.Sql("SELECT PERIODCODE,STATUS,ACTIVEFLAG,TAG FROM MES_PM_PERIOD WHERE PERIODNAME='PDA1'"));
			// The edit saves 6W, disabled, at TAG 2 and keeps the 3M row in history.
			Assert.Equal("3M\t1", Browser.Sql("SELECT PERIODCODE,TAG FROM MES_PM_PERIOD_HIST WHERE PERIODNAME='PDA1'"));
			b.PostBack("dgdQuery$ctl01$ctl01");
			b.Click("btnAdd", "Add");
			// After this add, row ctl02 is the enabled PDA2 and ctl03 the disabled PDA1.
			Assert.Equal("Added successfully. PDA2", Save(b, "ctl02", "PDA2", "1", "D"));
			b.Click("dgdQuery$ctl02$ctl00", "Delete");
			Assert.Equal("An active record cannot be deleted.", b.Text("lblStatus"));
			b.Click("dgdQuery$ctl03$ctl00", "Delete");
			Assert.Equal("Deleted successfully. PDA1", b.Text("lblStatus"));
			Assert.Equal("PDA2", Browser.Sql("SELECT PERIODNAME FROM MES_PM_PERIOD WHERE PERIODNAME LIKE 'PDA%'"));
		}

		[Fact]
		public void CancelDropsTheNewRowAndOnlyOneIsAdded()
		{
			Browser b = Added("PDC");
			b.Click("btnAdd", "Add");
			// Pressing Add again keeps a single editable new row; Cancel removes it.
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(b.Page, "name=\"[^\"]*tbPeriodName\""));
			b.Click("dgdQuery$ctl02$ctl02", "Cancel");
			Assert.DoesNotContain("tbPeriodName\"", b.Page);
		}

		[Theory]
		[InlineData("PD R", "1", "Period Name is required and cannot contain spaces.")]
		[InlineData("PDR1", "x", "InsertToolAttribute : Period Value is not a valid value.")]
		[InlineData("PDR2", "0", "Period Value is not a valid value.")]
		public void BadPeriodsAreRefused(string name, string value, string message)
		{
			Assert.Equal(message, Save(Added("PDR"), "ctl02", name, value, "D"));
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_PERIOD WHERE PERIODNAME LIKE 'PD%R%'"));
		}

		[Fact]
		public void DuplicateNameIsRefused()
		{
			Save(Added("PDDUP"), "ctl02", "PDDUP", "1", "D");
			Assert.Equal("PDDUP already exists.", Save(Added("PDDUP"), "ctl02", "PDDUP", "2", "D"));
		}
	}
}
