/*
 * Tests for the edit view of PMGroup.aspx, opened with Add, where an item group's versions get
 * their items, state and description. Each test adds a group of its own name through the page,
 * then checks the label, the Status box or the version rows read straight from the database.
 * Versions returns one line per version, "VERSION REVSTATE ACTIVEFLAG item count", ordered by
 * version.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace PM.Tests
{
	public class PMGroupModifyTests
	{
		static PMGroupModifyTests()
		{
			// INSERT IGNORE keeps a second run of this setup from failing when the two items exist
			// already.
			Browser.Sql("INSERT IGNORE INTO MES_PM_ITEM (PM_ITEM_SID,ITEMNAME,STATUS,DCFLAG,TAG) VALUES ('GM-A','GMOIL','Enable','N',1),('GM-B','GMFILTER','Enable','N',1);");
		}

		static Browser Add(string name, params string[] items)
		{
			Browser b = Browser.SignedIn();
			b.Get("PMGroup.aspx");
			b.Click("btnAdd", "Add");
			foreach (string item in items)
				b.Post(new Dictionary<string, string> { { "ltbCandidateItem", item }, { "btnAssign", "x" } });
			b.Post(new Dictionary<string, string> { { "ttbGroupName", name }, { "ttbDescr", "d" }, { "btnSave", "x" } });
			return b;
		}

		static string Versions(string name)
		{
			return Browser.Sql("SELECT V.VERSION, V.REVSTATE, V.ACTIVEFLAG, (SELECT COUNT(*) FROM MES_PM_ITEMGROUP_ITEM I WHERE I.PM_ITEMGROUP_VER_SID = V.PM_ITEMGROUP_VER_SID)" +
				" FROM MES_PM_ITEMGROUP_VER V JOIN MES_PM_ITEMGROUP G ON G.PM_ITEMGROUP_SID = V.PM_ITEMGROUP_SID WHERE G.GROUPNAME = '" + name + "' ORDER BY V.VERSION").Replace("\t", " ");
		}

		static string Option(Browser b, string version)
		{
			// The value of the option whose text is the version number, "" when none matches.
			return Regex.Match(b.Page, "<option[^>]*value=\"([^\"]*)\">" + version + "<").Groups[1].Value;
		}

		static string Status(Browser b)
		{
			// Expects the value attribute to come before the name in the ttbStatus tag.
			return Regex.Match(b.Page, "value=\"([^\"]*)\"[^>]*name=\"ttbStatus\"").Groups[1].Value;
		}

		[Fact]
		public void AddGroupWithItemsThenEditVersion()
		{
			Browser b = Add("GMADD", "GM-A", "GM-B");
			Assert.Equal("Added successfully. GMADD", b.Text("lblStatus"));
			// A new group gets version 1, NONACTIVE and NO, with both assigned items.
			Assert.Equal("1 NONACTIVE NO 2", Versions("GMADD"));
			Assert.Equal("Draft", Status(b));
			b.Post(new Dictionary<string, string> { { "ltbAssignedItem", "GM-B" }, { "btnUnAssign", "x" } });
			b.Post(new Dictionary<string, string> { { "ttbDescr", "changed" }, { "btnSave", "x" } });
			Assert.Equal("Updated successfully. Group Name:GMADD-Version:1", b.Text("lblStatus"));
			Assert.Equal("1 NONACTIVE NO 1", Versions("GMADD"));
			// Saving again updates version 1 in place, one item fewer, TAG 1 to 2.
			Assert.Equal("changed\t2", Browser.Sql("SELECT DESCR, TAG FROM MES_PM_ITEMGROUP_VER WHERE ITEMGROUPNAME = 'GMADD'"));
		}

		[Fact]
		public void GroupNameIsCheckedOnAdd()
		{
			Add("GMDUP");
			Assert.Equal("GMDUP already exists.", Add("GMDUP").Text("lblStatus"));
			Assert.Equal("Group Name is required and cannot contain spaces.", Add("GM SPACE").Text("lblStatus"));
			Assert.Equal("", Browser.Sql("SELECT GROUPNAME FROM MES_PM_ITEMGROUP WHERE GROUPNAME = 'GM SPACE'"));
		}

		[Fact]
		public void SaveAfterAnotherSaveIsRefused()
		{
			Browser b = Add("GMTAG", "GM-A");
			// TAG is raised behind the page, so the TAG the page holds no longer matches and the
			// save is refused without writing.
			Browser.Sql("UPDATE MES_PM_ITEMGROUP_VER SET TAG = TAG + 1 WHERE ITEMGROUPNAME = 'GMTAG'");
			b.Post(new Dictionary<string, string> { { "ttbDescr", "late" }, { "btnSave", "x" } });
			Assert.Equal("The record was changed by another user; query it again.", b.Text("lblStatus"));
			Assert.Equal("d", Browser.Sql("SELECT DESCR FROM MES_PM_ITEMGROUP_VER WHERE ITEMGROUPNAME = 'GMTAG'"));
		}

		[Fact]
		public void AddVersionCopiesItemsWhenAsked()
		{
			Browser b = Add("GMVER", "GM-A", "GM-B");
			// With hfdAddVerRouteAttrFlag true the new version copies the items of the current
			// one; with false it starts empty, as version 3 shows.
			b.Post(new Dictionary<string, string> { { "hfdAddVerFlag", "true" }, { "hfdAddVerRouteAttrFlag", "true" }, { "btnAddVer", "x" } });
			Assert.Equal("Added successfully. Group Name:GMVER-Version:2", b.Text("lblStatus"));
			b.Post(new Dictionary<string, string> { { "hfdAddVerFlag", "true" }, { "hfdAddVerRouteAttrFlag", "false" }, { "btnAddVer", "x" } });
			Assert.Equal("1 NONACTIVE NO 2\n2 NONACTIVE NO 2\n3 NONACTIVE NO 0", Versions("GMVER"));
			Assert.Equal("3", Browser.Sql("SELECT CURRENTVERSION FROM MES_PM_ITEMGROUP WHERE GROUPNAME = 'GMVER'"));
		}

		[Fact]
		public void ActivateOnLineOffLineAndInactivate()
		{
			Browser b = Add("GMACT", "GM-A");
			// Set Active switches the version between Enabled and Disabled; On Line switches it
			// between active and off line, and ACTIVEVERSION follows, 1 then 0.
			b.Click("btnSetActive");
			Assert.Equal("Enabled", Status(b));
			Assert.Equal("1 Enable YES 1", Versions("GMACT"));
			b.Click("btnOnLine");
			Assert.Equal("Active", Status(b));
			Assert.Equal("1 ACTIVE YES 1", Versions("GMACT"));
			Assert.Equal("1", Browser.Sql("SELECT ACTIVEVERSION FROM MES_PM_ITEMGROUP WHERE GROUPNAME = 'GMACT'"));
			b.Click("btnDelete");
			// An on-line version is refused on delete.
			Assert.Equal("The active version cannot be deleted.", b.Text("lblStatus"));
			b.Click("btnOnLine");
			Assert.Equal("Set off line. Group Name:GMACT-Version:1", b.Text("lblStatus"));
			Assert.Equal("0", Browser.Sql("SELECT ACTIVEVERSION FROM MES_PM_ITEMGROUP WHERE GROUPNAME = 'GMACT'"));
			b.Click("btnSetActive");
			Assert.Equal("Disabled", Status(b));
			Assert.Equal("1 Disable YES 1", Versions("GMACT"));
		}

		[Fact]
		public void DeletingVersionsDeletesTheGroupWithTheLast()
		{
			Browser b = Add("GMDEL", "GM-A");
			b.Post(new Dictionary<string, string> { { "hfdAddVerFlag", "true" }, { "hfdAddVerRouteAttrFlag", "true" }, { "btnAddVer", "x" } });
			// Deleting version 2 leaves version 1 and moves CURRENTVERSION back to 1; deleting the
			// last version removes the group and returns to the list.
			b.Click("btnDelete");
			Assert.Equal("1 NONACTIVE NO 1", Versions("GMDEL"));
			Assert.Equal("1", Browser.Sql("SELECT CURRENTVERSION FROM MES_PM_ITEMGROUP WHERE GROUPNAME = 'GMDEL'"));
			b.Click("btnDelete");
			Assert.EndsWith("/PMGroup.aspx", b.Url);
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEMGROUP WHERE GROUPNAME = 'GMDEL'"));
			Assert.Equal("0", Browser.Sql("SELECT COUNT(*) FROM MES_PM_ITEMGROUP_VER WHERE ITEMGROUPNAME = 'GMDEL'"));
		}

		[Fact]
		public void EditFromListPicksVersionAndExits()
		{
			Add("GMEDIT", "GM-A").Post(new Dictionary<string, string> { { "hfdAddVerFlag", "true" }, { "hfdAddVerRouteAttrFlag", "false" }, { "btnAddVer", "x" } });
			Browser b = Browser.SignedIn();
			b.Get("PMGroup.aspx");
			b.Post(new Dictionary<string, string> { { "ttbGroupName", "GMEDIT" }, { "btnQuery", "Query" } });
			b.Click("dgdQuery$ctl02$ctl01", "Edit");
			// Edit from the list opens the group's latest version, 2.
			Assert.Contains("<option selected=\"selected\" value=\"" + Option(b, "2") + "\">2<", b.Page);
			// Picking version 1 posts back and loads its items, GMOIL among them.
			b.PostBack("ddlVer", new Dictionary<string, string> { { "ddlVer", Option(b, "1") } });
			Assert.Contains("<option selected=\"selected\" value=\"" + Option(b, "1") + "\">1<", b.Page);
			Assert.Contains(">GMOIL</option>", b.Page.Substring(b.Page.IndexOf("ltbAssignedItem")));
			b.Click("btnExit");
			Assert.EndsWith("/PMGroup.aspx", b.Url);
		}
	}
}
