/*
 * Tests for signing in and for the group list on PMGroup.aspx. SignInTests checks which user IDs
 * reach the menu; PMGroupTests inserts groups straight into the database, queries by a name prefix
 * and checks listing, paging and deletion against the tables.
 */
using System.Collections.Generic;
using Xunit;

namespace PM.Tests
{
	public class SignInTests
	{
		[Fact]
		public void AdminSignsInToTheMenu()
		{
			Browser b = Browser.SignedIn();
			Assert.Contains("href=\"PMGroup.aspx\"", b.Page);
			Assert.Contains("href=\"PMFuturePlanQuery.aspx\"", b.Page);
			// Once signed in, the page no longer carries the sign-in button.
			Assert.DoesNotContain("btnSignIn", b.Page);
		}

		[Fact]
		public void UnknownIdIsRefused()
		{
			Browser b = Browser.SignedIn("NOBODY");
			Assert.Equal("This user ID cannot sign in.", b.Text("lblStatus"));
			Assert.Contains("btnSignIn", b.Page);
		}

		[Fact]
		public void GuestWithoutRightIsSentToDefault()
		{
			Browser b = Browser.SignedIn("GUEST");
			b.Get("PMGroup.aspx");
			// A user without the right gets a script sending the top window back to Default.aspx,
			// and no grid.
			Assert.Contains("window.open('/PM/Default.aspx','_top')", b.Page);
			Assert.DoesNotContain("dgdQuery", b.Page);
		}
	}

	public class PMGroupTests
	{
		static void Group(string sid, string name, string activeFlag)
		{
			// Each group gets version 1 with the given ACTIVEFLAG and one item row, so a delete
			// has rows to remove in all three tables.
			Browser.Sql("INSERT INTO MES_PM_ITEMGROUP (PM_ITEMGROUP_SID,GROUPNAME,DESCR,CURRENTVERSION,TAG) VALUES ('" + sid + "','" + name + "','d',1,1);" +
				"INSERT INTO MES_PM_ITEMGROUP_VER (PM_ITEMGROUP_VER_SID,PM_ITEMGROUP_SID,VERSION,REVSTATE,ACTIVEFLAG,TAG) VALUES ('" + sid + "V','" + sid + "',1,'NONACTIVE','" + activeFlag + "',1);" +
				"INSERT INTO MES_PM_ITEMGROUP_ITEM (PM_ITEMGROUP_ITEM_SID,PM_ITEMGROUP_VER_SID,PM_ITEM_SID) VALUES ('" + sid + "I','" + sid + "V','X');");
		}

		static string Query(Browser b, string prefix)
		{
			b.Get("PMGroup.aspx");
			return b.Post(new Dictionary<string, string> { { "ttbGroupName", prefix }, { "btnQuery", "Query" } });
		}

		[Fact]
		public void ListsFiltersAndPages()
		{
			// Twelve LISTG groups plus LISTHX; the lower-case prefix "listg" still matches, and
			// only groups starting with it are listed.
			for (int i = 0; i < 12; i++) Group("LG" + i, "LISTG" + i.ToString("00"), "NO");
			Group("LH", "LISTHX", "NO");
			Browser b = Browser.SignedIn();
			Query(b, "listg");
			Assert.Contains("LISTG00", b.Page);
			Assert.DoesNotContain("LISTHX", b.Page);
			Assert.DoesNotContain("LISTG11", b.Page);
			// Ten rows to a page leave LISTG11 on page 2; the total text comes from ShowPageTotal
			// in the pager row.
			Assert.Contains("Total : 2 Page(s)", b.Page);
			b.Pager("2");
			Assert.Contains("LISTG11", b.Page);
			Assert.DoesNotContain("LISTG00", b.Page);
		}

		[Fact]
		public void PrefixWithoutMatchShowsNoData()
		{
			Browser b = Browser.SignedIn();
			Query(b, "NOSUCHGROUP");
			Assert.Equal("No data found.", b.Text("lblStatus"));
		}

		[Fact]
		public void DeleteRemovesGroupVersionsAndItems()
		{
			Group("DG1", "DELGROUP1", "NO");
			Browser.Sql("INSERT INTO MES_PM_ITEMGROUP_VER (PM_ITEMGROUP_VER_SID,PM_ITEMGROUP_SID,VERSION,REVSTATE,ACTIVEFLAG,TAG) VALUES ('DG1W','DG1',2,'NONACTIVE','NO',1);");
			Browser b = Browser.SignedIn();
			Query(b, "DELGROUP1");
			// Delete removes the group with both its versions and their item rows, and the row
			// leaves the grid.
			b.Click("dgdQuery$ctl02$ctl00", "Delete");
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEMGROUP WHERE PM_ITEMGROUP_SID='DG1'"));
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEMGROUP_VER WHERE PM_ITEMGROUP_SID='DG1'"));
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEMGROUP_ITEM WHERE PM_ITEMGROUP_VER_SID='DG1V'"));
			Assert.DoesNotContain("<td>DELGROUP1</td>", b.Page);
			// A group with no version at all can be deleted as well.
			Browser.Sql("INSERT INTO MES_PM_ITEMGROUP (PM_ITEMGROUP_SID,GROUPNAME,CURRENTVERSION,TAG) VALUES ('DG3','DELGROUP3',1,1);");
			Query(b, "DELGROUP3");
			b.Click("dgdQuery$ctl02$ctl00", "Delete");
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEMGROUP WHERE PM_ITEMGROUP_SID='DG3'"));
		}

		[Fact]
		public void DeleteOfGroupWithActiveVersionIsRefused()
		{
			Group("DG2", "DELGROUP2", "YES");
			Browser b = Browser.SignedIn();
			Query(b, "DELGROUP2");
			b.Click("dgdQuery$ctl02$ctl00", "Delete");
			// A version with ACTIVEFLAG YES blocks deleting its group.
			Assert.Equal("An active record cannot be deleted.", b.Text("lblStatus"));
			Assert.Equal("1", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEMGROUP WHERE PM_ITEMGROUP_SID='DG2'"));
		}
	}
}
