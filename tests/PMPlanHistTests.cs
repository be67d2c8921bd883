/*
 * Seeds one period, one item group, two PM items, an equipment in group EG-FAB1, a tool and four
 * history rows with details, then checks through a signed-in Browser the PMPlanHist.aspx list, the
 * PMPlanHistDetail.aspx readings, the CSV export and the refused date ranges. The static
 * constructor runs once before the first test, so every test reads the same rows. HS1 to HS3 fall
 * on today and HS4 lies in 2020, which is what the default-range assertions count on. Query picks
 * group EG-FAB1 and then equipment HSEQP by postback, in that order. Rows scrapes the status and
 * run-base cells of the result grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PM.Tests
{
	public class PMPlanHistTests
	{
		static readonly string Now = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

		static PMPlanHistTests()
		{
			string today = DateTime.Today.ToString("yyyy/MM/dd");
			// HS3 has RUNBASE 'Y' with run counts and no period, plan date or tolerance, while the
			// others are date-based. The HS1 details are inserted in sample order 2, 1, 3 so the
			// detail test can see them re-sorted. HD4 is the HSLOOK item with sample 0 and an
			// empty value.
			Browser.Sql("INSERT INTO MES_PM_PERIOD (PM_PERIOD_SID,PERIODNAME,PERIODCODE,STATUS,TAG) VALUES ('HSP','HSWEEK','1W','Enable',1);" +
				"INSERT INTO MES_PM_ITEMGROUP (PM_ITEMGROUP_SID,GROUPNAME,TAG) VALUES ('HSG','HSGROUP',1);" +
				"INSERT INTO MES_PM_ITEM (PM_ITEM_SID,ITEMNAME,STATUS,DCFLAG,SAMPLESIZE,DISPLAYMSG,TAG) VALUES ('HSI1','HSOIL','Enable','T',3,'Oil',1),('HSI2','HSLOOK','Enable','F',0,'Look',1);" +
				"INSERT INTO MES_EQP_EQP (EQP_EQP_SID,EQUIPMENT,STATUS,CURRENTSTATE,TAG) VALUES ('HSEQP','HSEQP','Enable','IDLE',1);" +
				"INSERT INTO MES_TOOL_MAST (TOOL_MAST_SID,TOOLNAME,STATUS,TAG) VALUES ('HSTOOL','HSTOOL','Enable',1);" +
				"INSERT INTO MES_EQP_GROUP_EQP (EQP_GROUP_SID,EQP_EQP_SID,EQUIPMENT) VALUES ('EG-FAB1','HSEQP','HSEQP');" +
				"INSERT INTO MES_PM_HIST (PM_HIST_SID,PM_PERIOD_SID,PM_ITEMGROUP_SID,PMTYPE,RESOURCETYPE,RESOURCESID,RESOURCENAME,PLANDATE,ACTUALDATE,TOLERANCE,PMSTATUS,RUNBASE,PMCOUNT,ACCUMULATECOUNT,EXTENDDAY,EXTENDDESCR,USERID,TAG) VALUES " +
				"('HS1','HSP','HSG','PM','EQP','HSEQP','HSEQP','" + today + " 00:00:00','" + today + " 00:00:01',2,'FINISH','N',NULL,NULL,NULL,NULL,'ADMIN',1)," +
				"('HS2','HSP','HSG','PM','EQP','HSEQP','HSEQP','" + today + " 00:00:00','" + today + " 00:00:02',2,'EXTEND','N',NULL,NULL,4,'parts','ADMIN',1)," +
				"('HS3',NULL,'HSG',NULL,'EQP','HSEQP','HSEQP',NULL,'" + today + " 00:00:03',NULL,'FINISH','Y',100,120,NULL,NULL,'ADMIN',1)," +
				"('HS4','HSP','HSG','PM','EQP','HSEQP','HSEQP','2020/01/01 00:00:00','2020/01/02 00:00:00',2,'SKIP','N',NULL,NULL,NULL,NULL,'ADMIN',1);" +
				"INSERT INTO MES_PM_HIST_DETAIL (PM_HIST_DETAIL_SID,PM_HIST_SID,PM_ITEM_SID,ITEMNAME,SAMPLESEQ,ITEMVALUE,ITEMSTATUS) VALUES " +
				"('HD1','HS1','HSI1','HSOIL',2,'7','FINISH'),('HD2','HS1','HSI1','HSOIL',1,'6','FINISH'),('HD3','HS1','HSI1','HSOIL',3,'8','FINISH'),('HD4','HS1','HSI2','HSLOOK',0,'','FINISH');");
		}

		/// <summary>
		/// The extra fields are posted only after both selections, so a test can run a query or a
		/// date range on the chosen equipment in the same session.
		/// </summary>
		static Browser Query(Dictionary<string, string> fields = null)
		{
			Browser b = Browser.SignedIn();
			b.Get("PMPlanHist.aspx");
			b.PostBack("ddlResourceGroup", new Dictionary<string, string> { { "ddlResourceGroup", "EG-FAB1" } });
			b.PostBack("ddlResourceName", new Dictionary<string, string> { { "ddlResourceName", "HSEQP" } });
			if (fields != null) b.Post(fields);
			return b;
		}

		static string[] Rows(Browser b)
		{
			// Only rows whose cell holds a date in yyyy/MM/dd form followed by a status cell and a
			// span count. Each match yields "status spantext", for example "FINISH Yes".
			return Regex.Matches(b.Page, "<td>(\\d{4}/\\d\\d/\\d\\d [\\d:]+)</td><td>(\\w+)</td><td>\\s*<span[^>]*>(\\w+)</span>").Cast<Match>()
				.Select(m => m.Groups[2].Value + " " + m.Groups[3].Value).ToArray();
		}

		[Fact]
		public void HistoryInTheRangeNewestFirstWithRunCountsAndDetailLinks()
		{
			Browser b = Query();
			// The order follows the actual dates, newest first: HS3 at 00:00:03, HS2 at 00:00:02,
			// HS1 at 00:00:01. Yes and No reflect RUNBASE, and HS4 is outside the default range.
			Assert.Equal(new[] { "FINISH Yes", "EXTEND No", "FINISH No" }, Rows(b));
			// Only the two FINISH rows carry a detail link; the EXTEND row HS2 has none.
			Assert.Equal(new[] { "HS3", "HS1" }, Regex.Matches(b.Page, "ShowPMHistDetail\\(&#39;(\\w+)&#39;\\)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
			b.Post(new Dictionary<string, string> { { "ddlStatus", "EXTEND" }, { "btnQuery", "x" } });
			Assert.Equal(new[] { "EXTEND No" }, Rows(b));
			// ddlStatus is reset to empty to drop the EXTEND filter, and 2020/01/01 to 2020/01/03
			// covers only HS4's actual date 2020/01/02.
			b.Post(new Dictionary<string, string> { { "ddlStatus", "" }, { "ttbStartDate", "2020/01/01" }, { "ttbEndDate", "2020/01/03" }, { "btnQuery", "x" } });
			Assert.Equal(new[] { "SKIP No" }, Rows(b));
			b.PostBack("ddlResourceType", new Dictionary<string, string> { { "ddlResourceType", "TOOLGROUP" } });
			// MASK01 and MASK02 are not among the rows this class inserts, so this check depends
			// on tool groups already in the test database.
			Assert.Equal(new[] { "MASK01", "MASK02" }, Regex.Matches(Regex.Match(b.Page, "name=\"ddlResourceName\".*?</select>", RegexOptions.Singleline).Value,
				"value=\"(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
		}

		[Fact]
		public void DetailShowsReadingsInSampleOrder()
		{
			Browser b = Browser.SignedIn();
			b.Get("PMPlanHistDetail.aspx?HistSID=HS1");
			Assert.Contains("value=\"HSEQP\"", b.Page);
			Assert.Contains("value=\"HSGROUP\"", b.Page);
			// The readings appear as 6, 7, 8, which is SAMPLESEQ order (HD2, HD1, HD3), not insert
			// order. HSLOOK's empty value is not matched by \d+.
			Assert.Equal(new[] { "6", "7", "8" }, Regex.Matches(b.Page, "<input type=\"text\" value=\"(\\d+)\"[^>]*disabled").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
			Assert.Contains("onclick=\"window.close();\"", b.Page);
		}

		[Fact]
		public void ExportHeaderNamesTheTwelveFields()
		{
			Browser b = Query();
			b.Click("btnExport");
			Assert.Matches("/PM/REPORT/+PMPlanHist\\d+\\.csv$", b.Url);
			// The export redirects to the CSV's URL. The file is opened by that name in REPORT_DIR
			// and read as UTF-16 (Encoding.Unicode).
			string[] lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(Environment.GetEnvironmentVariable("REPORT_DIR"), b.Url.Substring(b.Url.LastIndexOf('/') + 1)), System.Text.Encoding.Unicode);
			Assert.Equal("User\tPM Type\tPeriod Name\tResource Type\tResource Name\tStatus\tActual Date\tExtend Days\tPlan Date\tTolerance\tPM Item Group\tExtend Reason\t", lines[0]);
			// Four lines are the header plus the three rows in the default range. lines[2] is HS2,
			// which shows that the export keeps the grid's newest-first order.
			Assert.Equal(4, lines.Length);
			Assert.Equal("ADMIN\tPM\tHSWEEK\tEQP\tHSEQP\tEXTEND\t" + DateTime.Today.ToString("yyyy/MM/dd") + " 00:00:02\t4\t" + DateTime.Today.ToString("yyyy/MM/dd") + " 00:00:00\t2\tHSGROUP\tparts\t", lines[2]);
		}

		[Theory]
		[InlineData("2026/02/01", "2026/01/01", "Start Date cannot be later than End Date.")]
		[InlineData("not a date", "2026/01/01", "Start Date is not a valid date.")]
		[InlineData("2026/01/01", "13/45/2026", "End Date is not a valid date.")]
		public void BadRangesAreRefused(string start, string end, string message)
		{
			// Each case has a single fault: start after end, an unparsable start, or an unparsable
			// end. The message must appear in lblStatus and the grid must stay empty.
			Browser b = Query(new Dictionary<string, string> { { "ttbStartDate", start }, { "ttbEndDate", end }, { "btnQuery", "x" } });
			Assert.Equal(message, b.Text("lblStatus"));
			Assert.Empty(Rows(b));
		}
	}
}
