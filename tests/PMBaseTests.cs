/*
 * Tests for PMBase.aspx and PMCountBase.aspx, where a base date or a PM count is set per machine
 * of an equipment group. Each test creates its own group under a distinct name, signs in, queries
 * that group and edits grid rows through their posted names, then checks the status label and the
 * MES_PM_BASE and history rows. In these names ctl02 is the first row of the shown page and ctl03
 * the second. Twelve machines fill two pages of ten, so row numbers in messages run on across
 * pages: the second row of page 2 is row 12.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PM.Tests
{
	public class PMBaseTests
	{
		/// <summary>An equipment group of its own with two machines, queried on the page.</summary>
		public static Browser Queried(string page, string group)
		{
			// Two machines, <group>A and <group>B, are linked to a new group, so a query on the
			// group yields exactly these two rows.
			Browser.Sql("INSERT INTO MES_EQP_GROUP (EQP_GROUP_SID,GROUPNAME,STATUS) VALUES ('" + group + "','" + group + "','Enable');" +
				"INSERT INTO MES_EQP_EQP (EQP_EQP_SID,EQUIPMENT,STATUS,CURRENTSTATE,TAG) VALUES ('" + group + "A','" + group + "A','Enable','IDLE',1),('" + group + "B','" + group + "B','Enable','IDLE',1);" +
				"INSERT INTO MES_EQP_GROUP_EQP (EQP_GROUP_SID,EQP_EQP_SID,EQUIPMENT) VALUES ('" + group + "','" + group + "A','" + group + "A'),('" + group + "','" + group + "B','" + group + "B');");
			Browser b = Browser.SignedIn();
			b.Get(page);
			// Picks the new group in the list and presses Query, leaving the grid on the page for
			// the caller.
			b.Post(new Dictionary<string, string> { { "ddlResourceGroup", group }, { "btnQuery", "Query" } });
			return b;
		}

		/// <summary>Ten more machines in the group, so that a query fills two pages.</summary>
		internal static void MoreMachines(string group)
		{
			// Ten more machines, X0 to X9, make twelve rows; at ten to a page, page 2 holds X8 and
			// X9.
			for (int i = 0; i < 10; i++)
				Browser.Sql("INSERT INTO MES_EQP_EQP (EQP_EQP_SID,EQUIPMENT) VALUES ('" + group + "X" + i + "','" + group + "X" + i + "');" +
					"INSERT INTO MES_EQP_GROUP_EQP (EQP_GROUP_SID,EQP_EQP_SID) VALUES ('" + group + "','" + group + "X" + i + "');");
		}

		static string Save(Browser b, string first, string second)
		{
			// Save writes the first two rows of the shown page; row ctl03 is the second.
			b.Post(new Dictionary<string, string> { { "dgdQuery$ctl02$ttbBaseDate", first }, { "dgdQuery$ctl03$ttbBaseDate", second }, { "btnSave", "x" } });
			return b.Text("lblStatus");
		}

		[Fact]
		public void SaveInsertsThenUpdatesWithHistory()
		{
			Browser b = Queried("PMBase.aspx", "BSAVE");
			Assert.Contains("<td>BSAVEA</td>", b.Page);
			Assert.Contains("<td>BSAVEB</td>", b.Page);
			// A postback from the grid control dgdQuery$ctl01$ctl01 before the first save.
			b.PostBack("dgdQuery$ctl01$ctl01");
			// Dates in month/day/year or yyyy-m-d form are stored as yyyy/mm/dd: 1/5/2026 becomes
			// 2026/01/05.
			Assert.Equal("Saved successfully. ", Save(b, "1/5/2026", "2026/01/03"));
			Assert.Equal("EQP\t2026/01/05\tN\t1\nEQP\t2026/01/03\tN\t1", Browser.Sql("SELECT RESOURCETYPE,BASEDATE,RUNBASE,TAG FROM MES_PM_BASE WHERE RESOURCEID LIKE 'BSAVE%' ORDER BY RESOURCEID"));
			Assert.Contains("value=\"2026/01/05\"", b.Page);
			Assert.Equal("Saved successfully. ", Save(b, "2026-4-5", "2026/03/01"));
			// The second save updates both rows and raises TAG from 1 to 2, and the row as it
			// stood at TAG 1 goes into MES_PM_BASE_HIST.
			Assert.Equal("2026/04/05\t2\n2026/03/01\t2", Browser.Sql("SELECT BASEDATE,TAG FROM MES_PM_BASE WHERE RESOURCEID LIKE 'BSAVE%' ORDER BY RESOURCEID"));
			Assert.Equal("2026/01/05\t1", Browser.Sql("SELECT BASEDATE,TAG FROM MES_PM_BASE_HIST WHERE RESOURCEID = 'BSAVEA'"));
			// The date typed into row ctl02 is still shown after the postback, so unsaved edits
			// survive it.
			b.PostBack("dgdQuery$ctl01$ctl01", new Dictionary<string, string> { { "dgdQuery$ctl02$ttbBaseDate", "2026/06/01" } });
			Assert.Contains("value=\"2026/06/01\"", b.Page);
			Assert.Equal("Saved successfully. ", Save(b, "2026/05/01", "2026/04/05"));
			// After this second postback the first grid row is BSAVEB: 2026/05/01 lands on B and
			// 2026/04/05 on A, in the order of the rows shown.
			Assert.Equal("2026/04/05\n2026/05/01", Browser.Sql("SELECT BASEDATE FROM MES_PM_BASE WHERE RESOURCEID LIKE 'BSAVE%' ORDER BY RESOURCEID"));
		}

		[Theory]
		[InlineData("BBAD", "2.BBADBBase Date is not a valid value.")]
		[InlineData("BPBAD", "12.BPBADX9Base Date is not a valid value.")]
		public void BadDateNamesTheRowAndSavesNothing(string group, string message)
		{
			Browser b = Queried("PMBase.aspx", group);
			if (group == "BPBAD")
			{
				MoreMachines(group);
				// Querying again picks up the ten new machines before the pager is used.
				b.Click("btnQuery");
				b.Pager("2");
			}
			Assert.Equal(message, Save(b, "2026/01/05", "not a date"));
			// One bad row stops the whole save; no row of the group is written.
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_BASE WHERE RESOURCEID LIKE '" + group + "%'"));
		}

		[Fact]
		public void QueryWithoutGroupIsRefused()
		{
			// The type table is copied aside and emptied so the resource type offers no groups;
			// finally puts the rows back for the later tests.
			Browser.Sql("CREATE TABLE CMS_TYPE_SAVED AS SELECT * FROM MES_CMS_TYPE; DELETE FROM MES_CMS_TYPE;");
			try
			{
				Browser b = Browser.SignedIn();
				b.Get("PMBase.aspx");
				// The type list posts back when it changes; with no types there is no group to
				// show.
				b.PostBack("ddlResourceType", new Dictionary<string, string> { { "ddlResourceType", "CT" } });
				Assert.Equal("No data found.", b.Text("lblStatus"));
				b.Click("btnQuery");
				Assert.Equal("Resource Group is required and cannot contain spaces.", b.Text("lblStatus"));
			}
			finally
			{
				Browser.Sql("INSERT INTO MES_CMS_TYPE SELECT * FROM CMS_TYPE_SAVED; DROP TABLE CMS_TYPE_SAVED;");
			}
		}

		[Fact]
		public void PagingKeepsTheEditsOfThePageLeft()
		{
			Browser b = Queried("PMBase.aspx", "BPAGE");
			MoreMachines("BPAGE");
			b.Click("btnQuery");
			// A post without any button only sends the typed date, and nothing is saved.
			b.Post(new Dictionary<string, string> { { "dgdQuery$ctl02$ttbBaseDate", "2026/04/04" } });
			b.Pager("2");
			Assert.Contains("<td>BPAGEX9</td>", b.Page);
			Assert.DoesNotContain("<td>BPAGEA</td>", b.Page);
			b.Pager("1");
			// The date typed on page 1 is shown again after paging away and back, so edits stay in
			// the page's Session rows between requests.
			Assert.Contains("value=\"2026/04/04\"", b.Page);
		}
	}

	public class PMCountBaseTests
	{
		static PMCountBaseTests()
		{
			// An item group CBG with an active version, so the item-group list of each row can
			// offer it.
			Browser.Sql("INSERT INTO MES_PM_ITEMGROUP (PM_ITEMGROUP_SID,GROUPNAME,ACTIVEVERSION,CURRENTVERSION,TAG) VALUES ('CBG','CBGROUP',1,1,1);" +
				"INSERT INTO MES_PM_ITEMGROUP_VER (PM_ITEMGROUP_VER_SID,PM_ITEMGROUP_SID,VERSION,REVSTATE,ACTIVEFLAG,TAG) VALUES ('CBGV','CBG',1,'ACTIVE','YES',1);");
		}

		static string Save(Browser b, string count, string tolerance, string group = "")
		{
			// Writes count, tolerance and item group of the first row only.
			b.Post(new Dictionary<string, string> { { "dgdQuery$ctl02$ttbCount", count }, { "dgdQuery$ctl02$ttbTolerance", tolerance },
				{ "dgdQuery$ctl02$ddlPMItemGroup", group }, { "btnSave", "x" } });
			return b.Text("lblStatus");
		}

		static string Options(Browser b, string list)
		{
			// Reads the option texts of one list in the first row, joined with commas.
			Match m = Regex.Match(b.Page, "name=\"dgdQuery\\$ctl02\\$" + list + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
			return string.Join(",", Regex.Matches(m.Groups[1].Value, ">([^<]+)</option>").Cast<Match>().Select(o => o.Groups[1].Value));
		}

		[Fact]
		public void ModuleChangeReloadsTheRowsAlarmTypes()
		{
			Browser b = PMBaseTests.Queried("PMCountBase.aspx", "CMOD");
			Assert.Contains("CBGROUP", Options(b, "ddlPMItemGroup"));
			Assert.Equal("EQPAlarm,PMAlarm", Options(b, "ddlModule"));
			Assert.Equal("EQPDown,EQPWarning", Options(b, "ddlAlarmType"));
			// Changing the first row's module posts back and reloads that row's alarm types;
			// another row still has AT-EQPDOWN selected.
			b.PostBack("dgdQuery$ctl02$ddlModule", new Dictionary<string, string> { { "dgdQuery$ctl02$ddlModule", "ALM-PM" } });
			Assert.Equal("PMDue", Options(b, "ddlAlarmType"));
			Assert.Contains("<option selected=\"selected\" value=\"AT-EQPDOWN\">", b.Page);
		}

		[Fact]
		public void SaveInsertsThenUpdatesWithHistory()
		{
			Browser b = PMBaseTests.Queried("PMCountBase.aspx", "CSAVE");
			b.PostBack("dgdQuery$ctl02$ddlModule", new Dictionary<string, string> { { "dgdQuery$ctl02$ddlModule", "ALM-PM" } });
			Assert.Equal("Saved successfully. ", Save(b, "5", "1", "CBG"));
			// Every row is saved: A, with a count, gets RUNBASE Y and PM module; B, untouched, is
			// stored with RUNBASE N, zero counts, no item group and the defaults ALM-EQP and
			// AT-EQPDOWN.
			Assert.Equal("Y\t5\t1\tCBG\tALM-PM\tAT-PMDUE\t1\nN\t0\t0\t\tALM-EQP\tAT-EQPDOWN\t1",
				Browser.Sql("SELECT RUNBASE,PMCOUNT,TOLERANCECOUNT,PM_ITEMGROUP_SID,SEC_RIGHT_SID,ALM_TYPE_SID,TAG FROM MES_PM_BASE WHERE RESOURCEID LIKE 'CSAVE%' ORDER BY RESOURCEID"));
			b.PostBack("dgdQuery$ctl01$ctl01", new Dictionary<string, string> { { "dgdQuery$ctl02$ttbCount", "6" } });
			Assert.Contains("value=\"6\"", b.Page);
			Assert.Equal("Saved successfully. ", Save(b, "7", "2", "CBG"));
			// Count 6 typed on A before the postback was kept and saved, while 7 and 2 went to B,
			// the first row after it.
			Assert.Equal("6\t1\n7\t2", Browser.Sql("SELECT PMCOUNT,TOLERANCECOUNT FROM MES_PM_BASE WHERE RESOURCEID LIKE 'CSAVE%' ORDER BY RESOURCEID"));
			PMBaseTests.MoreMachines("CSAVE");
			b.Click("btnQuery");
			// A count of a single space is saved as RUNBASE N with PMCOUNT 0, and the ten new
			// machines are saved as well.
			Assert.Equal("Saved successfully. ", Save(b, " ", "", "CBG"));
			Assert.Equal("N\t0\t3", Browser.Sql("SELECT RUNBASE,PMCOUNT,TAG FROM MES_PM_BASE WHERE RESOURCEID = 'CSAVEA'"));
			Assert.Equal("10\tN", Browser.Sql("SELECT COUNT(*),MAX(RUNBASE) FROM MES_PM_BASE WHERE RESOURCEID LIKE 'CSAVEX%'"));
			// The latest history row is A as it stood at TAG 2, before the blank count.
			Assert.Equal("Y\t6\t2", Browser.Sql("SELECT RUNBASE,PMCOUNT,TAG FROM MES_PM_BASE_HIST WHERE RESOURCEID = 'CSAVEA' ORDER BY TAG DESC LIMIT 1"));
		}

		[Theory]
		[InlineData("CREF1", "-1", "1", "CBG", "PM Count cannot be less than 0.")]
		[InlineData("CREF2", "5", "", "CBG", "Tolerance Count is required.")]
		[InlineData("CREF3", "5", "1.5", "CBG", "Tolerance Count is not a valid value.")]
		[InlineData("CREF4", "5", "1", "", "1.CREF4A PM Item Group is required and cannot contain spaces.")]
		[InlineData("CREF5", "5", "1", "", "11.CREF5X8 PM Item Group is required and cannot contain spaces.")]
		public void BadCountsAreRefused(string resources, string count, string tolerance, string group, string message)
		{
			Browser b = PMBaseTests.Queried("PMCountBase.aspx", resources);
			if (resources == "CREF5")
			{
				PMBaseTests.MoreMachines(resources);
				b.Click("btnQuery");
				b.Pager("2");
			}
			Assert.Equal(message, Save(b, count, tolerance, group));
			// The pattern covers all cases of this theory, so none of them may have written a row.
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_BASE WHERE RESOURCEID LIKE 'CREF%'"));
		}
	}
}
