/*
 * Covers the role life cycle: create, edit, read as a permission tree, copy and delete, all
 * through RolesService. Permissions are posted as lists of ticked node ids, each a permission id
 * followed by "P". The test checks the stored result directly in ams_rolepermission. Reading the
 * tree needs an HttpContext rooted at the web project, which is set inside InRequest.
 */
using System;
using System.Linq;
using WFM.Data.ViewModels;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Administration
{
    /// <summary>Roles and their permissions: RolesService over RolesHelper, permissions filtered by config/Filter.xml.</summary>
    [Collection("Database")]
    public class RolesTests
    {
        /// <summary>
        /// Passes the collection's database fixture to TestHost.Use.
        /// </summary>
        public RolesTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void A9_Roles_CreateWithPermissionsEditCopyDelete()
        {
            // The built-in Administrators role is listed as a system role.
            Assert.Contains(Service(l => l.RolesServices).GetRolesList(Admin, SystemCompanyID, Admin), r => r.RoleName == "Administrators" && r.IsSystem);
            // a new role gets its permissions on every workflow template: have one
            Exec("INSERT INTO ams_templates (TemplateID, TemplateName) VALUES (UUID(), '" + Unique("Packaging") + "')");
            // as the roles page posts a new role: the ticked permission nodes ("<PermissionID>P")
            var added = new RolesEditModel { RoleName = Unique("Packagers"), RoleDesc = "Package requests", CompanyId = SystemCompanyID, WFMSelectRolesList = "101P,1001P" };
            // Stores one permission row per posted node: 101 and 1001.
            Assert.True(Service(l => l.RolesServices).SaveRole(added));
            string roleId = Service(l => l.RolesServices).GetRolesForCompany(SystemCompanyID).Single(r => r.Text == added.RoleName).Value;
            // COUNT(*) comes back as a provider integer type, so it is converted to long before
            // comparing.
            Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM ams_rolepermission WHERE RoleID = '" + roleId + "' AND PermissionID IN (101, 1001)")));
            RolesList listed = Service(l => l.RolesServices).GetRolesList(Admin, SystemCompanyID, Admin).Single(r => r.RoleId == roleId);
            Assert.Equal(("Package requests", "AMS_SYSTEM", false), (listed.RoleDesc, listed.CompanyName, listed.IsSystem));

            // The edit posts 101 on the WFM list and 3011 on the AIR list, and leaves out 1001.
            var edit = new RolesEditModel { RoleId = roleId, RoleName = added.RoleName, RoleDesc = "Packaging", CompanyId = SystemCompanyID, WFMSelectRolesList = "101P", AIRSelectRolesList = "3011P" };
            Assert.True(Service(l => l.RolesServices).SaveRole(edit));
            // Saving replaces the permission set: 1001 is gone and 3011 is added, giving
            // "101,3011".
            Assert.Equal("101,3011", Scalar("SELECT GROUP_CONCAT(PermissionID ORDER BY PermissionID) FROM ams_rolepermission WHERE RoleID = '" + roleId + "'"));
            // the roles page's permission tree: tasks and permissions in one UNION, the granted one ticked
            RolesEditModel tree = null;
            // The trailing separator makes this a folder path for the worker request's physical
            // root.
            string web = System.IO.Path.Combine(DatabaseFixture.RepoRoot(), "WFMWeb") + System.IO.Path.DirectorySeparatorChar;   // config/Filter.xml
            InRequest(() =>
            {
                // An HttpContext rooted at the web folder, set before the call inside InRequest.
                System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", web, "", "", new System.IO.StringWriter()));
                tree = Service(l => l.RolesServices).GetRoleForEdit(Admin, roleId, SystemCompanyID);
            }, web);
            Assert.Contains(tree.WFMrolesItemList, r => r.ID == "101P" && r.IsChecked);
            // Task nodes carry PermissionID "0" and are never ticked.
            Assert.Contains(tree.WFMrolesItemList, r => r.PermissionID == "0" && !r.IsChecked);
            // The WFM selection lists only 101P; 3011 belongs to the AIR list.
            Assert.Equal("101P", tree.WFMSelectRolesList);

            // The copy form lists roles that can be copied, including the new one.
            RolesCopyModel copy = Service(l => l.RolesServices).CopyRole(Admin, SystemCompanyID);
            Assert.Contains(copy.RolesList, r => r.Value == roleId);
            copy.CompaniesFromId = copy.CompaniesToId = SystemCompanyID;
            copy.RoleId = roleId;
            copy.RoleName = added.RoleName + " copy";
            Assert.True(Service(l => l.RolesServices).SaveRoleCopy(copy));
            string copyId = Service(l => l.RolesServices).GetRolesForCompany(SystemCompanyID).Single(r => r.Text == copy.RoleName).Value;
            // The copy gets the same permission set as its source.
            Assert.Equal("101,3011", Scalar("SELECT GROUP_CONCAT(PermissionID ORDER BY PermissionID) FROM ams_rolepermission WHERE RoleID = '" + copyId + "'"));

            Assert.True(Service(l => l.RolesServices).DeleteRole(roleId));
            Assert.DoesNotContain(Service(l => l.RolesServices).GetRolesForCompany(SystemCompanyID), r => r.Value == roleId);
        }
    }
}
