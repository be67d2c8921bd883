/*
 * Tests PMSetup.aspx, where a PM setup on an equipment group creates one plan per machine, and
 * PMFuturePlanQuery.aspx, which projects plans forward over a day count. Machines builds a group
 * with one machine per entry in baseDates, and a null entry means that machine has no base row.
 * Add opens the setup page and optionally sorts it. It then adds a row, selects resource type and
 * module by their own postbacks, and posts the whole row built by Row. Plans reads the plans back
 * through the setup of a group. PMFuturePlanQueryTests seeds two plans dated today, on a 10-day
 * period and an 8-hour period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PM.Tests
{
	public class PMSetupTests
	{
		static PMSetupTests()
		{
			Browser.Sql("INSERT INTO MES_PM_PERIOD (PM_PERIOD_SID,PERIODNAME,PERIODCODE,STATUS,ACTIVEFLAG,TAG) VALUES ('SUP1','SUMONTH','1M','Enable','T',1);" +
				"INSERT INTO MES_PM_ITEMGROUP (PM_ITEMGROUP_SID,GROUPNAME,ACTIVEVERSION,CURRENTVERSION,TAG) VALUES ('SUG','SUGROUP',1,1,1);" +
				"INSERT INTO MES_PM_ITEMGROUP_VER (PM_ITEMGROUP_VER_SID,PM_ITEMGROUP_SID,ITEMGROUPNAME,VERSION,REVSTATE,ACTIVEFLAG,TAG) VALUES ('SUGV','SUG','SUGROUP',1,'ACTIVE','YES',1);");
		}

		/// <summary>An equipment group with two machines; base dates for those given.</summary>
		static void Machines(string group, params string[] baseDates)
		{
			Browser.Sql("INSERT INTO MES_EQP_GROUP (EQP_GROUP_SID,GROUPNAME,STATUS) VALUES ('" + group + "','" + group + "','Enable');");
			for (int i = 0; i < baseDates.Length; i++)
			{
				// Machine ids are the group plus an index, for example SUR1 and 0 give "SUR10",
				// the name in the missing-base-date message.
				string id = group + i;
				Browser.Sql("INSERT INTO MES_EQP_EQP (EQP_EQP_SID,EQUIPMENT,STATUS) VALUES ('" + id + "','" + id + "','Enable');" +
					"INSERT INTO MES_EQP_GROUP_EQP (EQP_GROUP_SID,EQP_EQP_SID) VALUES ('" + group + "','" + id + "');" +
					(baseDates[i] == null ? "" : "INSERT INTO MES_PM_BASE (PM_BASE_SID,RESOURCEID,BASEDATE,TAG) VALUES ('B" + id + "','" + id + "','" + baseDates[i] + "',1);"));
			}
		}

		static Dictionary<string, string> Row(string group, string tolerance)
		{
			// Tolerance is passed as raw text so the validation cases can send blanks, fractions
			// and negatives.
			return new Dictionary<string, string> { { "dgdQuery$ctl02$ddlPMTypeEdit", "PM" }, { "dgdQuery$ctl02$ddlPeriodEdit", "SUP1" },
				{ "dgdQuery$ctl02$ddlResourceTypeEdit", "EQPGROUP" }, { "dgdQuery$ctl02$ddlResourceNameEdit", group },
				{ "dgdQuery$ctl02$txtTolerance", tolerance }, { "dgdQuery$ctl02$ddlPeriodRuleEdit", "PLAN" }, { "dgdQuery$ctl02$ddlGroupEdit", "SUG" },
				{ "dgdQuery$ctl02$ddlModuleEdit", "ALM-PM" }, { "dgdQuery$ctl02$ddlAlarmTypeEdit", "AT-PMDUE" }, { "dgdQuery$ctl02$ctl01", "Save" } };
		}

		static Browser Add(string group, string tolerance, string sort = null)
		{
			Browser b = Browser.SignedIn();
			b.Get("PMSetup.aspx");
			// sort is a postback target such as the header link dgdQuery$ctl01$ctl04.
			if (sort != null) b.PostBack(sort);
			b.Click("btnAdd", "Add");
			b.PostBack("dgdQuery$ctl02$ddlResourceTypeEdit", new Dictionary<string, string> { { "dgdQuery$ctl02$ddlResourceTypeEdit", "EQPGROUP" } });
			b.PostBack("dgdQuery$ctl02$ddlModuleEdit", new Dictionary<string, string> { { "dgdQuery$ctl02$ddlModuleEdit", "ALM-PM" } });
			b.Post(Row(group, tolerance));
			return b;
		}

		static string Plans(string group)
		{
			return Browser.Sql("SELECT P.RESOURCENAME, P.STARTDATE, P.PLANDATE, P.DUEDATE FROM MES_PM_PLAN P JOIN MES_PM_SETUP S ON S.PM_SETUP_SID = P.PM_SETUP_SID" +
				" WHERE S.RESOURCEID = '" + group + "' ORDER BY P.RESOURCENAME").Replace("\t", " ");
		}

		static string Day(DateTime d) { return d.ToString("yyyy/MM/dd") + " 00:00:00"; }

		[Fact]
		public void AddMakesAPlanPerMachineEditRebuildsDeleteRemoves()
		{
			// With the 1M period, the first plan of the past base date is expected at
			// past.AddMonths(2), about three days ahead of today. The future base date is used as
			// it is.
			DateTime past = DateTime.Today.AddMonths(-2).AddDays(3), future = DateTime.Today.AddDays(20);
			Machines("SUADD", past.ToString("yyyy/MM/dd"), future.ToString("yyyy/MM/dd"));
			Machines("SUZERO", "2026/01/01");
			// This setup with tolerance 0 is accepted, since only values below 0 are refused.
			Add("SUZERO", "0");
			Browser b = Add("SUADD", "3", "dgdQuery$ctl01$ctl04");
			Assert.Equal("Added successfully. ", b.Text("lblStatus"));
			DateTime rolled = past.AddMonths(2);
			// Tolerance 3 puts each window three days on either side of the plan date.
			Assert.Equal("SUADD0 " + Day(rolled.AddDays(-3)) + " " + Day(rolled) + " " + Day(rolled.AddDays(3)) + "\n" +
				"SUADD1 " + Day(future.AddDays(-3)) + " " + Day(future) + " " + Day(future.AddDays(3)), Plans("SUADD"));
			b.PostBack("ddlResourceType", new Dictionary<string, string> { { "ddlResourceType", "EQPGROUP" } });
			b.PostBack("ddlResourceName", new Dictionary<string, string> { { "ddlResourceName", "SUADD" } });
			// The read-only row shows module and alarm type by their names PMAlarm and PMDue, not
			// by their ids.
			Assert.Equal(new[] { "PM", "SUMONTH", "EQPGROUP", "SUADD", "3", "PLAN", "SUGROUP", "PMAlarm", "PMDue" },
				Regex.Matches(b.Page, "id=\"dgdQuery_ctl02_[^\"]*\">([^<]*)</span>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());

			b.Click("dgdQuery$ctl02$ctl01", "Edit");
			b.Post(new Dictionary<string, string> { { "dgdQuery$ctl02$txtTolerance", "5" }, { "dgdQuery$ctl02$ctl01", "Save" } });
			Assert.Equal("Saved successfully. ", b.Text("lblStatus"));
			// Editing raises the setup's TAG from 1 to 2 and keeps the old tolerance 3 with tag 1
			// in the history table.
			Assert.Equal("5\t2", Browser.Sql("SELECT TOLERANCE, TAG FROM MES_PM_SETUP WHERE RESOURCEID = 'SUADD'"));
			Assert.Equal("3\t1", Browser.Sql("SELECT H.TOLERANCE, H.TAG FROM MES_PM_SETUP_HIST H JOIN MES_PM_SETUP S ON S.PM_SETUP_SID = H.PM_SETUP_SID WHERE S.RESOURCEID = 'SUADD'"));
			// The plans are rebuilt with the new tolerance, so the start moves to five days before
			// the plan date.
			Assert.StartsWith("SUADD0 " + Day(rolled.AddDays(-5)), Plans("SUADD"));

			string setup = Browser.Sql("SELECT PM_SETUP_SID FROM MES_PM_SETUP WHERE RESOURCEID = 'SUADD'");
			string setups = Browser.Sql("SELECT COUNT(*) FROM MES_PM_SETUP");
			Browser guest = Browser.SignedIn("GUEST");
			guest.Get("PMSetup.aspx");
			guest.Click("btnQuery", "Query");
			guest.Click("dgdQuery$ctl02$ctl00", "Delete");
			// A delete made by GUEST leaves the number of setups unchanged.
			Assert.Equal(setups, Browser.Sql("SELECT COUNT(*) FROM MES_PM_SETUP"));
			b.Click("dgdQuery$ctl02$ctl00", "Delete");
			Assert.Equal("Deleted successfully. ", b.Text("lblStatus"));
			Assert.Equal("0\t0", Browser.Sql("SELECT (SELECT COUNT(*) FROM MES_PM_SETUP WHERE PM_SETUP_SID = '" + setup + "'), (SELECT COUNT(*) FROM MES_PM_PLAN WHERE PM_SETUP_SID = '" + setup + "')"));
			// After the delete the setup and its plans are gone, and three history rows with tags
			// 0, 1 and 2 remain.
			Assert.Equal("0\n1\n2", Browser.Sql("SELECT TAG FROM MES_PM_SETUP_HIST WHERE PM_SETUP_SID = '" + setup + "' ORDER BY TAG"));
		}

		[Fact]
		public void CancelDropsTheNewRow()
		{
			Browser b = Browser.SignedIn();
			b.Get("PMSetup.aspx");
			b.Click("btnAdd", "Add");
			Assert.Contains("txtTolerance", b.Page);
			b.Click("dgdQuery$ctl02$ctl02", "Cancel");
			Assert.DoesNotContain("txtTolerance", b.Page);
		}

		[Theory]
		[InlineData("SUR1", "1", "SUR10 has no PM base date.")]
		[InlineData("SUR2", "", "Tolerance is required and cannot contain spaces.")]
		[InlineData("SUR3", "1.5", "Tolerance is not a valid value.")]
		[InlineData("SUR4", "-1", "Tolerance cannot be less than 0.")]
		[InlineData("SUR5", "1", "No resource was found.")]
		public void BadSetupsAreRefused(string group, string tolerance, string message)
		{
			// SUR1's first machine has no base row, SUR5 has no machines at all, and the other
			// groups get one machine with a base date.
			if (group == "SUR1") Machines(group, null, "2026/01/01");
			else if (group == "SUR5") Machines(group);
			else Machines(group, "2026/01/01");
			Assert.Equal(message, Add(group, tolerance).Text("lblStatus"));
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_SETUP WHERE RESOURCEID = '" + group + "'"));
		}
	}

	public class PMFuturePlanQueryTests
	{
		static PMFuturePlanQueryTests()
		{
			// FUP1 repeats every 10 days and FUP2 every 8 hours, and both plans are dated today.
			Browser.Sql("INSERT INTO MES_PM_PERIOD (PM_PERIOD_SID,PERIODNAME,PERIODCODE,STATUS,ACTIVEFLAG,TAG) VALUES ('FUP1','FUTENDAYS','10D','Enable','T',1),('FUP2','FUHOURS','8H','Enable','T',1);" +
				"INSERT INTO MES_PM_ITEMGROUP (PM_ITEMGROUP_SID,GROUPNAME,TAG) VALUES ('FUG','FUGROUP',1);" +
				"INSERT INTO MES_EQP_EQP (EQP_EQP_SID,EQUIPMENT,STATUS) VALUES ('FUEQP','FUEQP','Enable');" +
				"INSERT INTO MES_EQP_GROUP_EQP (EQP_GROUP_SID,EQP_EQP_SID,EQUIPMENT) VALUES ('EG-FAB2','FUEQP','FUEQP');" +
				"INSERT INTO MES_PM_PLAN (PM_PLAN_SID,PM_PERIOD_SID,PM_ITEMGROUP_SID,PMTYPE,RESOURCETYPE,RESOURCESID,RESOURCENAME,PLANDATE,TOLERANCE) VALUES " +
				"('FUPL','FUP1','FUG','PM','EQP','FUEQP','FUEQP','" + DateTime.Today.ToString("yyyy/MM/dd") + " 00:00:00',2)," +
				"('FUPH','FUP2','FUG','PM','EQP','FUEQP','FUEQP','" + DateTime.Today.ToString("yyyy/MM/dd") + " 00:00:00',2);");
		}

		static Browser Query(string days, string button = "btnQuery", string period = "FUP1")
		{
			Browser b = Browser.SignedIn();
			b.Get("PMFuturePlanQuery.aspx");
			b.PostBack("ddlPeriod", new Dictionary<string, string> { { "ddlPeriod", period } });
			// The day count is posted with either the query or the export button, chosen by the
			// caller.
			b.Post(new Dictionary<string, string> { { "ttbQueryPeriod", days }, { button, "x" } });
			return b;
		}

		[Fact]
		public void PlansRepeatUpToTheDayCount()
		{
			Browser b = Query("30");
			// Thirty days with a 10-day period gives today, +10, +20 and +30, so the last day is
			// included.
			string[] dates = Enumerable.Range(0, 4).Select(i => DateTime.Today.AddDays(10 * i).ToString("yyyy/MM/dd")).ToArray();
			Assert.Equal(dates, Regex.Matches(b.Page, "<td>FUEQP</td><td>(\\d{4}/\\d\\d/\\d\\d)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
			Assert.Contains("value=\"30\"", b.Page);
			// The hour-based plan yields a single row over the same 30 days.
			Assert.Single(Regex.Matches(Query("30", "btnQuery", "FUP2").Page, "<td>FUEQP</td>"));
		}

		[Fact]
		public void GroupChosenInPMPlanIsPreselectedAndFiltersThePlans()
		{
			Browser b = Browser.SignedIn();
			b.Get("PMPlan.aspx");
			b.PostBack("ddlResourceGroup", new Dictionary<string, string> { { "ddlResourceGroup", "EG-FAB2" } });
			b.Get("PMFuturePlanQuery.aspx");
			// The group chosen on PMPlan.aspx in the same session is preselected here.
			Assert.Contains("<option selected=\"selected\" value=\"EG-FAB2\">", b.Page);
			b.PostBack("ddlPeriod", new Dictionary<string, string> { { "ddlPeriod", "FUP1" } });
			b.Post(new Dictionary<string, string> { { "ttbQueryPeriod", "10" }, { "btnQuery", "x" } });
			Assert.Contains("<td>FUEQP</td>", b.Page);
			b.PostBack("ddlResourceGroup", new Dictionary<string, string> { { "ddlResourceGroup", "EG-FAB1" } });
			b.Click("btnQuery");
			// With EG-FAB1 selected, FUEQP of EG-FAB2 drops out of the result.
			Assert.DoesNotContain("<td>FUEQP</td>", b.Page);
		}

		[Fact]
		public void ExportDownloadsTheRows()
		{
			Browser b = Query("10", "btnExport");
			Assert.Matches("/PM/REPORT/+PMFuturePlan\\d+\\.csv$", b.Url);
			string file = System.IO.File.ReadAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable("REPORT_DIR"), b.Url.Substring(b.Url.LastIndexOf('/') + 1)), System.Text.Encoding.Unicode);
			Assert.StartsWith("PM Type\tPeriod Name\tResource Type\tResource Name\tPlan Date\tTolerance\tPM Item Group\t", file);
			// With 10 days ahead the file holds the repeat at today plus 10.
			Assert.Contains("PM\tFUTENDAYS\tEQP\tFUEQP\t" + DateTime.Today.AddDays(10).ToString("yyyy/MM/dd") + "\t2\tFUGROUP\t", file);
		}

		[Theory]
		[InlineData("7.5", "Days Ahead is not a valid value.")]
		[InlineData("-1", "Days Ahead cannot be less than 0.")]
		public void BadDayCountsAreRefused(string days, string message)
		{
			Browser b = Query(days);
			Assert.Equal(message, b.Text("lblStatus"));
			// A valid query after the refusal lists the plan again and leaves lblStatus empty.
			b.Post(new Dictionary<string, string> { { "ttbQueryPeriod", "10" }, { "btnQuery", "x" } });
			Assert.Contains("<td>FUEQP</td>", b.Page);
			Assert.Equal("", b.Text("lblStatus"));
		}
	}
}
