/*
 * Tests the two pages where due PM work is entered. PMPlanNow.aspx lists plans due now, and its
 * Enter button opens PMPlanNowModify.aspx. PMRunBaseEnter.aspx lists run-count resources that have
 * reached their count and opens PMRunBaseEnterModify.aspx. Both classes derive from PlanData, so
 * its static constructor seeds period PLP, group PLG and items PLOIL, PLLOOK and PLNOTE. Readings
 * are posted through PMPlanModifyTests.Save. After each save the tests read history, details, next
 * plans, counters and resource state back with Browser.Sql.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace PM.Tests
{
	public class PMPlanNowTests : PlanData
	{
		/// <summary>A carrier in its PM state with a plan dated two days back and due today.</summary>
		static void Carrier(string name)
		{
			// The plan is dated Day(-2) with a window from Day(-4) to Day(0), so it is due today.
			// PMTOTALCOUNT starts at 7 so the finish test can see it rise to 8.
			Browser.Sql("INSERT INTO MES_CMS_CAR (CMS_CAR_SID,CARRIERNO,STATUS,STATE,TAG) VALUES ('" + name + "','" + name + "','Enable','PM',1);" +
				"INSERT INTO MES_PM_BASE (PM_BASE_SID,RESOURCEID,RESOURCETYPE,BASEDATE,RUNBASE,PMTOTALCOUNT,TAG) VALUES ('B" + name + "','" + name + "','CAR','2026/01/01','N',7,1);" +
				"INSERT INTO MES_PM_SETUP (PM_SETUP_SID,PMTYPE,RESOURCETYPE,RESOURCEID,PM_PERIOD_SID,PM_ITEMGROUP_SID,TOLERANCE,PERIODRULE,TAG) VALUES ('S" + name + "','PM','CARID','" + name + "','PLP','PLG',2,'PLAN',1);" +
				"INSERT INTO MES_PM_PLAN (PM_PLAN_SID,PM_SETUP_SID,PM_PERIOD_SID,PM_ITEMGROUP_SID,PMTYPE,RESOURCETYPE,RESOURCESID,RESOURCENAME,PLANDATE,STARTDATE,DUEDATE,TOLERANCE,SENDMAIL,TAG) VALUES " +
				"('P" + name + "','S" + name + "','PLP','PLG','PM','CAR','" + name + "','" + name + "','" + Day(-2) + "','" + Day(-4) + "','" + Day(0) + "',2,'N',1);");
		}

		static Browser Entered(string name)
		{
			Browser b = Browser.SignedIn();
			b.Get("PMPlanNow.aspx");
			// The row is found by its Enter button followed by a cell with the name, and the
			// captured group is that button's control name. The assertion makes an unlisted
			// resource fail with a clear message instead of clicking nothing.
			Match row = Regex.Match(b.Page, "name=\"(dgdQuery\\$ctl\\d+\\$ctl00)\" value=\"Enter\" /></td><td>" + name + "</td>");
			Assert.True(row.Success, name + " is not listed as due");
			b.Click(row.Groups[1].Value, "Enter");
			return b;
		}

		[Fact]
		public void DuePlanIsEnteredAndFinished()
		{
			Carrier("PNCAR");
			// PNLATER's only plan is 7 days ahead, so it must not be listed as due.
			Resource("PNLATER", "PLAN", "RUN", 7);
			Browser b = Entered("PNCAR");
			Assert.DoesNotContain("<td>PNLATER</td>", Browser.SignedIn().Get("PMPlanNow.aspx"));
			Assert.EndsWith("/PMPlanNowModify.aspx", b.Url);
			Assert.Contains("value=\"PNCAR\"", b.Page);
			Assert.Equal("Saved successfully. ", PMPlanModifyTests.Save(b, "5.5", "10", "looks fine"));
			Assert.Equal("FINISH", Browser.Sql("SELECT PMSTATUS FROM MES_PM_HIST WHERE RESOURCENAME = 'PNCAR'"));
			// SAMPLESEQ > 0 leaves out the PLLOOK row, which is stored with sample 0.
			Assert.Equal("PLNOTE 1 looks fine\nPLOIL 1 5.5\nPLOIL 2 10", Browser.Sql("SELECT D.ITEMNAME, D.SAMPLESEQ, D.ITEMVALUE FROM MES_PM_HIST_DETAIL D JOIN MES_PM_HIST H ON H.PM_HIST_SID = D.PM_HIST_SID WHERE H.RESOURCENAME = 'PNCAR' AND D.SAMPLESEQ > 0 ORDER BY D.ITEMNAME, D.SAMPLESEQ").Replace("\t", " "));
			// PLAN rule with a 1W period: the old plan Day(-2) plus 7 gives Day(5), and tolerance
			// 2 puts the window at Day(3) to Day(7).
			Assert.Equal(Day(3) + " " + Day(5) + " " + Day(7), Plans("PNCAR"));
			Assert.Equal("8", Browser.Sql("SELECT PMTOTALCOUNT FROM MES_PM_BASE WHERE RESOURCEID = 'PNCAR'"));
			// The carrier was in state PM. Finishing sets it to IDLE and raises TAG from 1 to 2.
			Assert.Equal("IDLE\t2", Browser.Sql("SELECT STATE, TAG FROM MES_CMS_CAR WHERE CARRIERNO = 'PNCAR'"));
			b.Click("btnExit");
			Assert.EndsWith("/PMPlanNow.aspx", b.Url);
		}

		/// <summary>
		/// Each case uses its own carrier name because inserted rows persist. The 256-character
		/// note is one character over the 255 limit.
		/// </summary>
		public static object[][] BadReadings = {
			new object[] { "PNREF1", "abc", "n", "PLOIL must be a number." },
			new object[] { "PNREF2", "5", "", "PLNOTE Measurement 1 is required." },
			new object[] { "PNLONG", "5", new string('x', 256), "The value is longer than 255 characters." } };

		[Theory]
		[MemberData(nameof(BadReadings))]
		public void BadReadingsAreRefused(string name, string first, string note, string message)
		{
			Carrier(name);
			Browser b = Entered(name);
			Assert.Equal(message, PMPlanModifyTests.Save(b, first, "6", note));
			// A refused save writes no history row.
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_HIST WHERE RESOURCENAME = '" + name + "'"));
		}
	}

	public class PMRunBaseEnterTests : PlanData
	{
		[Fact]
		public void RunCountResourceIsEnteredAndFinished()
		{
			// RBT1 is run-based with PMCOUNT 100, tolerance count 5 and ACCUMULATECOUNT 130, and
			// its TAG is 4. RBT2 has RUNBASE 'N', so it must not be listed.
			Browser.Sql("INSERT INTO MES_TOOL_MAST (TOOL_MAST_SID,TOOLNAME,STATUS,CURRENTSTATE,TAG) VALUES ('RBT1','RBTOOL','Enable','PM',4),('RBT2','RBIDLE','Enable','PM',1);" +
				"INSERT INTO MES_PM_BASE (PM_BASE_SID,RESOURCEID,RESOURCETYPE,RUNBASE,PMCOUNT,TOLERANCECOUNT,ACCUMULATECOUNT,TOTALCOUNT,PMTOTALCOUNT,PM_ITEMGROUP_SID,TAG) VALUES " +
				"('BRBT1','RBT1','TOOL','Y',100,5,130,950,2,'PLG',1),('BRBT2','RBT2','TOOL','N',0,0,0,0,0,'',1);");
			Browser b = Browser.SignedIn();
			b.Get("PMRunBaseEnter.aspx");
			b.PostBack("ddlResourceType", new Dictionary<string, string> { { "ddlResourceType", "TOOL" } });
			// The cells are name, item group, PM count, accumulated count and total count.
			Assert.Contains("<td>RBTOOL</td><td>PLGROUP</td><td>100</td><td>130</td><td>950</td>", b.Page);
			Assert.DoesNotContain("<td>RBIDLE</td>", b.Page);
			Match row = Regex.Match(b.Page, "name=\"(dgdQuery\\$ctl\\d+\\$ctl00)\" value=\"Enter\" /></td><td>RBTOOL</td>");
			b.Click(row.Groups[1].Value, "Enter");
			Assert.EndsWith("/PMRunBaseEnterModify.aspx", b.Url);
			Assert.Contains("value=\"130\"", b.Page);
			Assert.Equal("Saved successfully. ", PMPlanModifyTests.Save(b, "5.5", "10"));
			// The history row keeps the counts as they were when the PM was finished.
			Assert.Equal("FINISH\tY\t100\t130", Browser.Sql("SELECT PMSTATUS, RUNBASE, PMCOUNT, ACCUMULATECOUNT FROM MES_PM_HIST WHERE RESOURCENAME = 'RBTOOL'"));
			// Finishing raises PMTOTALCOUNT from 2 to 3, resets ACCUMULATECOUNT to 0 and sets
			// LASTPMDATE to today.
			Assert.Equal("3\t0\t" + DateTime.Today.ToString("yyyy/MM/dd"), Browser.Sql("SELECT PMTOTALCOUNT, ACCUMULATECOUNT, LEFT(LASTPMDATE, 10) FROM MES_PM_BASE WHERE RESOURCEID = 'RBT1'"));
			Assert.Equal("IDLE\t5", Browser.Sql("SELECT CURRENTSTATE, TAG FROM MES_TOOL_MAST WHERE TOOLNAME = 'RBTOOL'"));
			// Four detail rows: two PLOIL samples, one PLNOTE sample and PLLOOK's sample-0 row.
			Assert.Equal("4", Browser.Sql("SELECT COUNT(*) FROM MES_PM_HIST_DETAIL D JOIN MES_PM_HIST H ON H.PM_HIST_SID = D.PM_HIST_SID WHERE H.RESOURCENAME = 'RBTOOL'"));
			b.Click("btnExit");
			Assert.EndsWith("/PMRunBaseEnter.aspx", b.Url);

			// An item without a sample size leaves the other items' boxes, and the save is refused.
			Browser.Sql("INSERT INTO MES_PM_ITEM (PM_ITEM_SID,ITEMNAME,STATUS,DCFLAG,TAG) VALUES ('RBI','RBNOSIZE','Enable','T',1);" +
				"INSERT INTO MES_PM_ITEMGROUP (PM_ITEMGROUP_SID,GROUPNAME,TAG) VALUES ('RBG','RBGROUP',1);" +
				"INSERT INTO MES_PM_ITEMGROUP_VER (PM_ITEMGROUP_VER_SID,PM_ITEMGROUP_SID,VERSION,REVSTATE,TAG) VALUES ('RBGV','RBG',1,'ACTIVE',1);" +
				"INSERT INTO MES_PM_ITEMGROUP_ITEM (PM_ITEMGROUP_ITEM_SID,PM_ITEMGROUP_VER_SID,PM_ITEM_SID) VALUES ('RBGI1','RBGV','PLI1'),('RBGI2','RBGV','RBI');" +
				"UPDATE MES_PM_BASE SET RUNBASE = 'Y', PMCOUNT = 10, ACCUMULATECOUNT = 20, PM_ITEMGROUP_SID = 'RBG' WHERE RESOURCEID = 'RBT2';");
			// The list is reloaded after the SQL turns RBT2 into a run-based resource with group
			// RBG, so RBIDLE now has an Enter button.
			b.PostBack("ddlResourceType", new Dictionary<string, string> { { "ddlResourceType", "TOOL" } });
			b.Click(Regex.Match(b.Page, "name=\"(dgdQuery\\$ctl\\d+\\$ctl00)\" value=\"Enter\" /></td><td>RBIDLE</td>").Groups[1].Value, "Enter");
			b.Post(new Dictionary<string, string> { { "dgdQuery$ctl01$ctl00", "5" }, { "dgdQuery$ctl01$ctl01", "6" }, { "btnSave", "x" } });
			Assert.Equal("Input string was not in a correct format.", b.Text("lblStatus"));
			// After the refusal no history exists for RBIDLE and ACCUMULATECOUNT is still 20.
			Assert.Equal("0\t20", Browser.Sql("SELECT (SELECT COUNT(*) FROM MES_PM_HIST WHERE RESOURCENAME = 'RBIDLE'), ACCUMULATECOUNT FROM MES_PM_BASE WHERE RESOURCEID = 'RBT2'"));
		}
	}
}
