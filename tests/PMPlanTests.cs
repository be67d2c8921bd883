/*
 * PlanData seeds the reference rows shared by the plan tests and gives helpers to build and read
 * them. PMPlanTests drives the listing, Skip and Extend on PMPlan.aspx, and PMPlanModifyTests
 * drives the Finish page. Resource inserts an equipment in EG-FAB1 with a base row, a setup and
 * one plan per day offset. Listed opens PMPlan.aspx and selects the group, then the resource.
 * Plans reads back start, plan and due dates. Rows persist between tests, so each test uses its
 * own resource name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace PM.Tests
{
	/// <summary>Plans of one resource, made with SQL as PMSetup would make them.</summary>
	public class PlanData
	{
		static PlanData()
		{
			// PLOIL is numeric with two samples and limits 1 to 10. PLLOOK has DCFLAG 'F' and
			// sample size 0. PLNOTE is text with one sample. Group PLG has an active version 1
			// holding all three items.
			Browser.Sql("INSERT INTO MES_PM_PERIOD (PM_PERIOD_SID,PERIODNAME,PERIODCODE,STATUS,ACTIVEFLAG,TAG) VALUES ('PLP','PLWEEK','1W','Enable','T',1);" +
				"INSERT INTO MES_PM_ITEM (PM_ITEM_SID,ITEMNAME,STATUS,DCFLAG,SAMPLESIZE,DATATYPE,UPSPEC,LOWSPEC,DISPLAYMSG,TAG) VALUES " +
				"('PLI1','PLOIL','Enable','T',2,'NUMBER','10','1','Oil level',1),('PLI2','PLLOOK','Enable','F',0,'CHAR','','','Look',1),('PLI3','PLNOTE','Enable','T',1,'CHAR','','','Note',1);" +
				"INSERT INTO MES_PM_ITEMGROUP (PM_ITEMGROUP_SID,GROUPNAME,ACTIVEVERSION,CURRENTVERSION,TAG) VALUES ('PLG','PLGROUP',1,1,1);" +
				"INSERT INTO MES_PM_ITEMGROUP_VER (PM_ITEMGROUP_VER_SID,PM_ITEMGROUP_SID,ITEMGROUPNAME,VERSION,REVSTATE,ACTIVEFLAG,TAG) VALUES ('PLGV','PLG','PLGROUP',1,'ACTIVE','YES',1);" +
				"INSERT INTO MES_PM_ITEMGROUP_ITEM (PM_ITEMGROUP_ITEM_SID,PM_ITEMGROUP_VER_SID,PM_ITEM_SID) VALUES ('PLGI1','PLGV','PLI1'),('PLGI2','PLGV','PLI2'),('PLGI3','PLGV','PLI3');");
		}

		/// <summary>
		/// For example, Day(-2) gives the date two days before today at 00:00:00, the same form the
		/// plan rows store.
		/// </summary>
		public static string Day(int days) { return DateTime.Today.AddDays(days).ToString("yyyy/MM/dd") + " 00:00:00"; }

		/// <summary>An equipment in group FAB1 in the given state, with a base row and one plan per offset (days from today).</summary>
		public static void Resource(string name, string rule, string state, params int[] offsets)
		{
			// The setup uses period PLP (1W) with tolerance 2 and the given rule. The base starts
			// with PMTOTALCOUNT 3, which the finish test expects to become 4.
			Browser.Sql("INSERT INTO MES_EQP_EQP (EQP_EQP_SID,EQUIPMENT,STATUS,CURRENTSTATE,TAG) VALUES ('" + name + "','" + name + "','Enable','" + state + "',1);" +
				"INSERT INTO MES_EQP_GROUP_EQP (EQP_GROUP_SID,EQP_EQP_SID,EQUIPMENT) VALUES ('EG-FAB1','" + name + "','" + name + "');" +
				"INSERT INTO MES_PM_BASE (PM_BASE_SID,RESOURCEID,RESOURCETYPE,BASEDATE,RUNBASE,PMCOUNT,TOLERANCECOUNT,ACCUMULATECOUNT,TOTALCOUNT,PMTOTALCOUNT,PM_ITEMGROUP_SID,TAG) VALUES " +
				"('B" + name + "','" + name + "','EQP','2026/01/01','Y',100,5,120,900,3,'PLG',1);" +
				"INSERT INTO MES_PM_SETUP (PM_SETUP_SID,PMTYPE,RESOURCETYPE,RESOURCEID,PM_PERIOD_SID,PM_ITEMGROUP_SID,TOLERANCE,PERIODRULE,ALM_TYPE_SID,SEC_RIGHT_SID,TAG) VALUES " +
				"('S" + name + "','PM','EQPID','" + name + "','PLP','PLG',2,'" + rule + "','AT-PMDUE','ALM-PM',1);");
			// Each plan's window is its plan date plus or minus the tolerance of 2. The plan id
			// appends the offset, so offset -1 gives "P" + name + "-1".
			foreach (int d in offsets)
				Browser.Sql("INSERT INTO MES_PM_PLAN (PM_PLAN_SID,PM_SETUP_SID,PM_PERIOD_SID,PM_ITEMGROUP_SID,PMTYPE,RESOURCETYPE,RESOURCESID,RESOURCENAME,PLANDATE,STARTDATE,DUEDATE,TOLERANCE,SENDMAIL,ALM_TYPE_SID,SEC_RIGHT_SID,TAG) VALUES " +
					"('P" + name + d + "','S" + name + "','PLP','PLG','PM','EQP','" + name + "','" + name + "','" + Day(d) + "','" + Day(d - 2) + "','" + Day(d + 2) + "',2,'N','AT-PMDUE','ALM-PM',1);");
		}

		public static string Plans(string name)
		{
			// Each plan becomes one line of "start plan due", ordered by plan date.
			return Browser.Sql("SELECT STARTDATE, PLANDATE, DUEDATE FROM MES_PM_PLAN WHERE RESOURCENAME = '" + name + "' ORDER BY PLANDATE").Replace("\t", " ");
		}

		public static Browser Listed(string name)
		{
			Browser b = Browser.SignedIn();
			b.Get("PMPlan.aspx");
			b.PostBack("ddlResourceGroup", new Dictionary<string, string> { { "ddlResourceGroup", "EG-FAB1" } });
			b.PostBack("ddlResourceName", new Dictionary<string, string> { { "ddlResourceName", name } });
			return b;
		}
	}

	public class PMPlanTests : PlanData
	{
		[Fact]
		public void ListDisablesPlansOutsideTheirWindow()
		{
			Resource("PLLIST", "PLAN", "RUN", 0, 7, 14, 21, 28, 35, 42, 49, 56, 63, 70);
			Browser b = Listed("PLLIST");
			// Row ctl02 is today's plan, inside its Day(-2) to Day(2) window, so Skip is enabled.
			Assert.Matches("name=\"dgdQuery\\$ctl02\\$ctl00\" value=\"Skip\" />", b.Page);
			// Row ctl03 is 7 days out, outside its window, so Skip and Extend are both disabled.
			Assert.Matches("name=\"dgdQuery\\$ctl03\\$ctl00\" value=\"Skip\" disabled=\"disabled\"", b.Page);
			Assert.Matches("name=\"dgdQuery\\$ctl03\\$btnExtend\"[^>]*disabled=\"disabled\"", b.Page);
			Assert.Contains(">Period</a>", b.Page);
			b.Pager("2");
			// The eleventh plan, Day(70), is expected on page 2 of the grid.
			Assert.Contains("<td>" + Day(70) + "</td>", b.Page);
		}

		[Theory]
		[InlineData("PLSKIP", "PLAN", 7)]
		[InlineData("PLSKIPA", "ACTUAL", 7)]
		public void SkipWritesHistoryAndTheNextPlan(string name, string rule, int next)
		{
			Resource(name, rule, "RUN", -1);
			Browser b = Listed(name);
			b.Click("dgdQuery$ctl02$ctl00", "Skip");
			Assert.Equal("Saved successfully. ", b.Text("lblStatus"));
			// Under PLAN the next plan counts 7 days from the skipped plan date Day(-1), and under
			// ACTUAL from today. For example, PLAN gives Day(4) Day(6) Day(8) and ACTUAL gives
			// Day(5) Day(7) Day(9).
			int from = rule == "PLAN" ? -1 : 0;
			Assert.Equal(Day(from + next - 2) + " " + Day(from + next) + " " + Day(from + next + 2), Plans(name));
			Assert.Equal("SKIP\t" + Day(-1), Browser.Sql("SELECT PMSTATUS, PLANDATE FROM MES_PM_HIST WHERE RESOURCENAME = '" + name + "'"));
			// Skipping writes one SKIP detail row for every item in the group, including PLLOOK.
			Assert.Equal("PLLOOK SKIP\nPLNOTE SKIP\nPLOIL SKIP", Browser.Sql("SELECT D.ITEMNAME, D.ITEMSTATUS FROM MES_PM_HIST_DETAIL D JOIN MES_PM_HIST H ON H.PM_HIST_SID = D.PM_HIST_SID WHERE H.RESOURCENAME = '" + name + "' ORDER BY D.ITEMNAME").Replace("\t", " "));
		}

		static string Extend(Browser b, string days, string flag = "True")
		{
			// The hidden fields stand for what the extend dialog returns. hfdAddFlag "True"
			// confirms the extension, and "False" is a cancelled dialog.
			b.Post(new Dictionary<string, string> { { "hfdExtendDay", days }, { "hfdExtendDescr", "parts late" }, { "hfdAddFlag", flag }, { "dgdQuery$ctl02$btnExtend", "Extend" } });
			return b.Text("lblStatus");
		}

		[Fact]
		public void ExtendMovesThePlanByTheDays()
		{
			Browser dialog = Browser.SignedIn();
			dialog.Get("PMPlanExtend.aspx");
			Assert.Contains("id=\"txtExtendDay\"", dialog.Page);
			Assert.Contains("id=\"txtExtendDescr\"", dialog.Page);
			Assert.Matches("id=\"btnOK\"[^>]*value=\"OK\"", dialog.Page);
			// The plan at Day(1) has the window Day(-1) to Day(3), which includes today, so Extend
			// is enabled.
			Resource("PLEXT", "PLAN", "RUN", 1);
			Browser b = Listed("PLEXT");
			Assert.Equal("Saved successfully. ", Extend(b, "5"));
			// All three dates move by 5 days, for example plan Day(1) becomes Day(6).
			Assert.Equal(Day(4) + " " + Day(6) + " " + Day(8), Plans("PLEXT"));
			Assert.Equal("EXTEND\t5\tparts late", Browser.Sql("SELECT PMSTATUS, EXTENDDAY, EXTENDDESCR FROM MES_PM_HIST WHERE RESOURCENAME = 'PLEXT'"));
		}

		[Theory]
		[InlineData("x", "True", "Extend Days is not a valid value.")]
		[InlineData("0", "True", "Extend Days must be greater than 0.")]
		[InlineData("5", "False", null)]
		public void ExtendRefusedOrCancelledLeavesThePlan(string days, string flag, string message)
		{
			// A name is derived from the inputs so each case gets its own resource row.
			string name = "PLEXR" + Math.Abs((days + flag).GetHashCode() % 1000);
			Resource(name, "PLAN", "RUN", 1);
			Browser b = Listed(name);
			string shown = Extend(b, days, flag);
			if (message != null) Assert.Equal(message, shown);
			// The dates are unchanged and no history row exists, whether the input was refused or
			// the dialog was cancelled.
			Assert.Equal(Day(-1) + " " + Day(1) + " " + Day(3), Plans(name));
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_HIST WHERE RESOURCENAME = '" + name + "'"));
		}
	}

	public class PMPlanModifyTests : PlanData
	{
		public static string Save(Browser b, string first, string second, string note = "n")
		{
			// The note goes into the single box of grid row ctl02 and the two oil readings into
			// row ctl03. Other test classes reuse this helper on their modify pages.
			b.Post(new Dictionary<string, string> { { "dgdQuery$ctl02$ctl00", note }, { "dgdQuery$ctl03$ctl00", first }, { "dgdQuery$ctl03$ctl01", second }, { "ttbDescr", "done" }, { "btnSave", "x" } });
			return b.Text("lblStatus");
		}

		static Browser Finish(string name)
		{
			Browser b = Listed(name);
			b.Click("dgdQuery$ctl02$ctl01", "Finish");
			return b;
		}

		[Fact]
		public void FinishWritesReadingsNextPlanCountAndState()
		{
			// The resource is in state PM with a plan today, the case where finishing changes its
			// state.
			Resource("PLFIN", "PLAN", "PM", 0);
			Browser b = Finish("PLFIN");
			Assert.EndsWith("/PMPlanModify.aspx", b.Url);
			Assert.Contains("value=\"PLFIN\"", b.Page);
			Assert.Contains(">PLOIL</td>", b.Page);
			Assert.Equal("Saved successfully. ", Save(b, "5.5", "10"));
			// After a successful save the Save button is rendered disabled.
			Assert.Matches("name=\"btnSave\"[^>]*disabled=\"disabled\"", b.Page);
			Assert.Equal("FINISH\tdone", Browser.Sql("SELECT PMSTATUS, DESCR FROM MES_PM_HIST WHERE RESOURCENAME = 'PLFIN'"));
			// PLLOOK gets a sample-0 row with an empty value, and the readings are stored as
			// typed.
			Assert.Equal("PLLOOK 0 \nPLNOTE 1 n\nPLOIL 1 5.5\nPLOIL 2 10", Browser.Sql("SELECT D.ITEMNAME, D.SAMPLESEQ, D.ITEMVALUE FROM MES_PM_HIST_DETAIL D JOIN MES_PM_HIST H ON H.PM_HIST_SID = D.PM_HIST_SID WHERE H.RESOURCENAME = 'PLFIN' ORDER BY D.ITEMNAME, D.SAMPLESEQ").Replace("\t", " "));
			// Day(0) plus 7 gives Day(7), and tolerance 2 gives the window Day(5) to Day(9).
			Assert.Equal(Day(5) + " " + Day(7) + " " + Day(9), Plans("PLFIN"));
			Assert.Equal("4\t" + DateTime.Today.ToString("yyyy/MM/dd"), Browser.Sql("SELECT PMTOTALCOUNT, LEFT(LASTPMDATE, 10) FROM MES_PM_BASE WHERE RESOURCEID = 'PLFIN'"));
			// State goes from PM to IDLE, the value the class data item EQPFinishPM holds, and TAG
			// rises to 2.
			Assert.Equal("IDLE\t2", Browser.Sql("SELECT CURRENTSTATE, TAG FROM MES_EQP_EQP WHERE EQUIPMENT = 'PLFIN'"));
			b.Click("btnExit");
			Assert.EndsWith("/PMPlan.aspx", b.Url);
		}

		[Fact]
		public void ResourceOutsideItsPMStateKeepsIt()
		{
			Resource("PLRUN", "PLAN", "RUN", 0);
			Assert.Equal("Saved successfully. ", Save(Finish("PLRUN"), "5", "10"));
			// A resource in RUN keeps both its state and its TAG of 1.
			Assert.Equal("RUN\t1", Browser.Sql("SELECT CURRENTSTATE, TAG FROM MES_EQP_EQP WHERE EQUIPMENT = 'PLRUN'"));
		}

		[Theory]
		[InlineData("PLREF1", "5", "", "PLOIL Measurement 2 is required.")]
		[InlineData("PLREF2", "5", "11", "PLOIL Measurement 2 is outside its limits.")]
		public void BadReadingsAreRefused(string name, string first, string second, string message)
		{
			Resource(name, "PLAN", "PM", 0);
			// PLOIL's limits are 1 to 10, so 11 is refused, and an empty second sample counts as
			// missing.
			Assert.Equal(message, Save(Finish(name), first, second));
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_HIST WHERE RESOURCENAME = '" + name + "'"));
			Assert.Equal("PM", Browser.Sql("SELECT CURRENTSTATE FROM MES_EQP_EQP WHERE EQUIPMENT = '" + name + "'"));
		}

		[Fact]
		public void MissingClassDataIsRefused()
		{
			Resource("PLCLS", "PLAN", "PM", 0);
			Browser b = Finish("PLCLS");
			// The class data row is deleted after the page is open, so only the save runs without
			// it. The finally block restores it with IDLE so later finish tests still see that
			// state.
			Browser.Sql("DELETE FROM MES_SYS_CLASS_DATA WHERE CLASS = 'PM' AND ITEM = 'EQPFinishPM'");
			try
			{
				Assert.Equal("The PM class data is missing.", Save(b, "5", "10"));
				Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_HIST WHERE RESOURCENAME = 'PLCLS'"));
			}
			finally
			{
				Browser.Sql("INSERT INTO MES_SYS_CLASS_DATA (CLASS, ITEM, VALUE) VALUES ('PM', 'EQPFinishPM', 'IDLE')");
			}
		}
	}
}
