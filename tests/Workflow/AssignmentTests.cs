/*
 * Exercises how work gets assigned to roles and users: the project service's assignment choices,
 * auto-assignment of a directory-sourced data element to a role, and the work-assignment service's
 * assign, list and remove cycle. Each test builds its own flow with NewFlow and runs inside the
 * InWebRequest base. The directory fixture supplies a directory service for the auto-assignment
 * case. That case depends on order: the element must be inserted before the work items are read,
 * and the project must be saved before the chosen role shows again.
 */
using System;
using System.Linq;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Workflow
{
    /// <summary>
    /// The Database collection keeps these tests from running in parallel with other classes in the
    /// same collection, since they share one database fixture.
    /// </summary>
    [Collection("Database")]
    public class AssignmentTests : InWebRequest, IClassFixture<DirectoryFixture>
    {
        /// <summary>
        /// Kept from the class fixture so a test can create a directory service record to hang an
        /// attribute on.
        /// </summary>
        readonly DirectoryFixture ldap;
        public AssignmentTests(DatabaseFixture db, DirectoryFixture ldap) : base(db) { this.ldap = ldap; }

        [Fact]
        public void T7_ProjectAssignmentChoices()
        {
            Flow f = NewFlow("T7");
            IProjectService p = Service(l => l.ProjectServices);
            AssignContracts assign = p.GetAssignContracts(SystemCompanyID);
            Assert.Contains(assign.CompaniesList, c => c.Text == "AMS_SYSTEM" && c.Value == SystemCompanyID);
            Assert.Contains(assign.RolesList, r => r.Value == AdminRoleID);
            Assert.Contains(p.GetUserAccountsByRoles(SystemCompanyID, AdminRoleID, "", false), u => u.PersonID == AdminID && u.UserName == "admin");
            // a template with no directory-attribute or web-service element has nothing to auto-assign
            Assert.Empty(p.GetAutoassignmentWorkItems(SystemCompanyID, SystemCompanyID, f.TemplateId, f.ProjectId));

            // a data value filled from the directory's account name can be auto-assigned to a role
            string directory = ldap.SaveDirectoryService(Unique("T7 directory"));
            Assert.True(Service(l => l.DirectoryAttributeService).Save(new DirectoryServiceAttributeEdit { AttributeName = "sAMAccountName", AttributeAlias = "Account", DirectoryServiceName = directory }));
            ITemplate t = Service(l => l.TemplateService);
            TemplateDataMiniorItem owner = t.GetTemplateDataElement(f.GroupId, f.TemplateId, WFMEnums.ModelAction.Add);
            owner.DataMinorItemDesc = owner.DataMinorItemInternalDesc = "Owner";
            owner.DataType = WFMEnums.TemplateElementType.ActiveDirectorySource;
            // The directory was just created with one attribute, so Single holds; its Value is
            // that attribute's id as text, parsed for the element's int link.
            owner.DirectoryDataElementId = int.Parse(t.GetDirectoryServiceAttributes(directory).Single().Value);
            t.InsertDataElement(owner);
            // After the insert, the one directory-sourced element yields exactly one work item, so
            // Single holds here where the earlier call returned an empty list.
            Autoassignment item = Service(l => l.ProjectServices).GetAutoassignmentWorkItems(SystemCompanyID, SystemCompanyID, f.TemplateId, f.ProjectId).Single();
            // Before any role is chosen, the selected id reads as the empty Guid's string form;
            // Package is the flow's data group and Owner the element named above.
            Assert.Equal(("Package", "Owner", Guid.Empty.ToString()), (item.MajorItme, item.MinorItme, item.SelectedId));
            Assert.Contains(item.RolestoAssign, r => r.Text == "AMS_SYSTEM: Administrators" && r.Value == AdminRoleID);

            // the project's edit page stores the role chosen for it, and shows it again
            ProjectEditModel project = Service(l => l.ProjectServices).GetProjectForEdit(f.ProjectId, SystemCompanyID, true);
            // The dictionary is keyed by the element's id taken from the work item, so the chosen
            // role lands on the Owner element.
            project.AutoAssignWorkValues[item.MinorItmeId] = AdminRoleID;
            Assert.True(Service(l => l.ProjectServices).Save(project, SystemCompanyID));
            // Reading the items again after the save shows the choice was persisted, not only held
            // on the model.
            Assert.Equal(AdminRoleID, Service(l => l.ProjectServices).GetAutoassignmentWorkItems(SystemCompanyID, SystemCompanyID, f.TemplateId, f.ProjectId).Single().SelectedId);
        }

        [Fact]
        public void T10_WorkAssignmentAssignListRemove()
        {
            Flow f = NewFlow("T10");
            // Two requests: one on the test's project, and one made with no project argument,
            // which the asserts below show belongs to another company.
            string app = NewApplication(Unique("T10 request"), f.ProjectId), other = Unique("T10 other");
            string otherApp = NewApplication(other);
            IWorkAssignmentService w = Service(l => l.WorkAssignmentServices);
            AssignWorksViewModel model = w.GetAssingEditModel(app);
            Assert.Equal(SystemCompanyID, model.CompanyID);
            Assert.Contains(model.rolesModel, r => r.RoleId == AdminRoleID);
            // the same service then shows another company's request
            model = w.GetAssingEditModel(otherApp);
            Assert.Equal((other, "Contoso"), (model.CurrentWorkflow, model.CompanyName));

            Assert.True(Service(l => l.WorkAssignmentServices).SaveUserAssignmentDetails(app, AdminID, AdminRoleID, AdminID, f.ProjectId, "admin"));
            // The third argument picks the listing: as the removal below shows, "1" lists assigned
            // requests and "0" unassigned ones; the row is matched by turning the string id into a
            // Guid.
            AssignWorksListModel row = Service(l => l.WorkAssignmentServices).GetAssignWorksList(SystemCompanyID, "", "1").Single(x => x.ApplicationID == new Guid(app));
            Assert.Equal("admin", row.UserName);
            Assert.Equal("Administrators", row.Roles);
            Assert.Contains(Service(l => l.WorkFlowService).GetWorkFlow(Admin, SystemCompanyID, true), x => x.ApplicationID == new Guid(app));   // the requests assigned to me

            // Removing by role, user and request moves the request from the "1" listing to the "0"
            // one.
            Assert.True(Service(l => l.WorkAssignmentServices).RemoveAssignment(AdminRoleID, AdminID, app));
            Assert.DoesNotContain(Service(l => l.WorkAssignmentServices).GetAssignWorksList(SystemCompanyID, "", "1"), x => x.ApplicationID == new Guid(app));
            Assert.Contains(Service(l => l.WorkAssignmentServices).GetAssignWorksList(SystemCompanyID, "", "0"), x => x.ApplicationID == new Guid(app));
        }
    }
}
