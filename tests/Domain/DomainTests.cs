using System;
using System.Collections;
using System.Data;
using System.Linq;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using AMSBusinessLayer;
using AMSWebApplication;
using WFM.Tests.Infrastructure;
using Xunit;
using RO = AdminStudio.Data.RelationalObjects;

namespace WFM.Tests.Domain
{
    /// <summary>003's domain classes (row classes, companies, people, roles, templates, requests) on the throwaway MariaDB.</summary>
    [Collection("Database")]
    public class DomainTests
    {
        const string SystemCompany = "00000000-0000-0000-0000-000000000001";
        const string Admin = "00000000-0000-0000-0000-000000000003";
        readonly DBProvider db;
        public DomainTests(DatabaseFixture fixture) { db = DbProviderFactory.Create(WebTrace.Instance); }

        static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

        string NewCompany()
        {
            string id = Convert.ToString(db.GetNewID());
            db.ExecuteNonQuery(CommandType.Text, "INSERT INTO AMS_Company (CompanyID, CompanyName, IsServiceCompany) VALUES (@ID, @Name, 1)",
                db.CreateParameter("@ID", id), db.CreateParameter("@Name", Unique("co-")));
            return id;
        }

        /// <summary>A template with one data group (a list value with two options) and one phase of two steps.</summary>
        RO.Template NewTemplate(string companyID)
        {
            RO.Template t = new RO.Template(db) { TemplateName = Unique("tpl-"), SCompanyID = companyID, TemplateType = 0, Status = 1, IsGlobal = false, UpdatedBy = Admin, WFMajorCnt = 1 };
            t.SetValue("CreateDate", DateTime.UtcNow);
            t.SetValue("LastUpdate", DateTime.UtcNow);
            Assert.True(t.Insert());
            DataMajorItemTpl group = new DataMajorItemTpl(db) { TemplateID = t.TemplateID, DataMajorItemName = "Request data", DataMajorItemSampleFileURL = "TemplateDocs", SortOrder = 10, ConditionStatus = 0, UsedByWF = 0 };
            Assert.True(group.InsertMajorItem());
            DataMinorItemTpl value = new DataMinorItemTpl(db) { DataMajorItemID = group.DataMajorItemID, DataMinorItemDesc = "Platform", DataType = 3, Required = 1, SortOrder = 10, IsCondition = 0, ConditionStatus = 0 };
            Assert.True(value.InsertMinorItem());
            foreach (string option in new[] { "x86", "x64" })
                Assert.True(new DataMinorItemTextTpl(db) { DataMinorItemID = value.DataMinorItemID, MinorItemText = option, SortOrder = 10, DefaultItem = "0" }.Insert());
            WFMajorItemTpl phase = new WFMajorItemTpl(db) { TemplateID = t.TemplateID, WFMajorItemName = "Packaging", WFMajorItemType = 10, SortOrder = 10, nLinkToBranch = 0, nLinkToMerge = 0 };
            Assert.True(phase.Insert());
            for (int i = 1; i <= 2; i++)
                Assert.True(new WFMinorItemTpl(db) { WFMajorItemID = phase.WFMajorItemID, WFMinorItemDesc = "Step " + i, WFMinorItemType = 1, Required = 1, SortOrder = i * 10, ConditionStatus = 0 }.InsertMinorItem());
            return t;
        }

        [Fact]
        public void A3_Company_ListsItsRolesAndTemplates()
        {
            string company = NewCompany();
            Roles role = Roles.get_New(db);
            role.RoleName = "Packagers";
            role.CompanyID = company;
            role.Insert();
            RO.Template template = NewTemplate(company);

            Company c = Company.GetInstance(db, company);
            Assert.Contains(role.RoleID, c.GetRoles().Cast<string>(), StringComparer.OrdinalIgnoreCase);
            Assert.Contains(template.TemplateID, c.GetTemplates().Cast<string>(), StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void A8_PersonManager_ListsUsersByStatus()
        {
            string company = NewCompany();
            RO.Person on = new RO.Person(db) { UserName = Unique("on-"), CompanyID = company, Disabled = false, IsGroup = 0, IsAutoImported = 0 };
            RO.Person off = new RO.Person(db) { UserName = Unique("off-"), CompanyID = company, Disabled = true, IsGroup = 0, IsAutoImported = 0 };
            on.Insert();
            off.Insert();

            var enabled = PersonManager.GetUsers(db, company, PersonManager.EPersonStatusFilter.View_Enabled).Cast<object>().Select(Id).ToList();
            var all = PersonManager.GetUsers(db, company, PersonManager.EPersonStatusFilter.View_All).Cast<object>().Select(Id).ToList();
            Assert.Contains(on.PersonID, enabled, StringComparer.OrdinalIgnoreCase);
            Assert.DoesNotContain(off.PersonID, enabled, StringComparer.OrdinalIgnoreCase);
            Assert.Contains(off.PersonID, all, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(on.UserName, new AMSBusinessLayer.Person(db, on.PersonID).UserName);
        }

        static string Id(object o) { return o is AMSBusinessLayer.Person p ? p.PersonID : Convert.ToString(o); }

        [Fact]
        public void A9_Role_CopyKeepsPermissions()
        {
            int task = Convert.ToInt32(db.InsertRowinTableWithIdentityColumn(CommandType.Text, "INSERT INTO AMS_Tasks (TaskName) VALUES (@Name)", db.CreateParameter("@Name", Unique("task-"))));
            int perm = Convert.ToInt32(db.InsertRowinTableWithIdentityColumn(CommandType.Text, "INSERT INTO AMS_Permission (TaskID, PermissionValue, Description) VALUES (@Task, 77, 'Edit')", db.CreateParameter("@Task", task)));
            Assert.Equal(77, Permission.get_InstanceByTask(db, task, "Edit").PermissionValue);

            Role role = new Role(db, Unique("r-"), SystemCompany, "source", new Hashtable());
            role.AddPermision(perm);
            Assert.True(role.Update(), role.ErrorMessage);

            Role copy = new Role(db, role.RoleID).CopyTo(Unique("copy-"), SystemCompany);
            Assert.True(copy.Update(), copy.ErrorMessage);
            Role reloaded = new Role(db, copy.RoleID);
            Assert.True(reloaded.PermmissionList.ContainsKey(perm));
            Assert.Equal("source", reloaded.RoleDescription);
        }

        [Fact]
        public void T5_CopyTemplate_CopiesPhasesStepsAndDataItems()
        {
            RO.Template source = NewTemplate(SystemCompany);
            string name = Unique("copy-");
            string copyID = AMS_TEMPLATE.CopyTemplate(source.TemplateID, name, db, Admin);

            Assert.NotEqual(db.GetZeroGuid().ToString(), copyID);
            Assert.NotEqual(source.TemplateID, copyID);
            RO.Template copy = RO.Template.get_Instance(db, copyID);
            Assert.Equal(name, copy.TemplateName);

            WFMajorItemTpl phase = (WFMajorItemTpl)WFMajorItemTpl.get_All_In_Template(db, copyID)[0];
            Assert.Equal("Packaging", phase.WFMajorItemName);
            Assert.Equal(new[] { "Step 1", "Step 2" }, WFMinorItemTpl.get_All_In_MajorItem(db, phase.WFMajorItemID).Cast<WFMinorItemTpl>().Select(s => s.WFMinorItemDesc));
            DataMajorItemTpl group = (DataMajorItemTpl)DataMajorItemTpl.get_All_In_Template(db, copyID)[0];
            DataMinorItemTpl value = (DataMinorItemTpl)DataMinorItemTpl.get_All_In_MajorItem(db, group.DataMajorItemID)[0];
            Assert.Equal(new[] { "x86", "x64" }, DataMinorItemTextTpl.get_All_In_MinorItem(db, value.DataMinorItemID).Cast<DataMinorItemTextTpl>().Select(o => o.MinorItemText).OrderByDescending(x => x));
            Assert.Single(DataMajorItemTpl.get_All_In_Template(db, source.TemplateID));
        }

        [Fact]
        public void R1_CreateNewApplicationInDB_MakesRequestItemsFromTemplate()
        {
            RO.Template template = NewTemplate(SystemCompany);
            Project project = new Project(db) { CustomerCompanyID = SystemCompany, TemplateID = template.TemplateID, ContractName = Unique("prj-"), RequestPrefix = "WF", DuePeriod = 5, RiskPeriod = 1 };
            Assert.True(project.CreateProject());

            string appID = AMS_APP.CreateNewApplicationInDB(db, SystemCompany, project.ProjectID, Admin, 1, "Request one");
            Assert.False(string.IsNullOrEmpty(appID));

            AMS_Application app = AMS_Application.get_Instance(db, appID);
            Assert.Equal("Request one", app.ApplicationLName);
            Assert.Equal(template.TemplateID, app.TemplateID, StringComparer.OrdinalIgnoreCase);
            Assert.True(app.DueDate > app.UploadDate);
            Assert.StartsWith("WF ", app.RequestNumber);

            var items = AMS_ApplicationItem.get_All_For_Application(db, appID);
            Assert.Equal(2, items.Count(i => i.DataWFType == AMS_ConstantsDO.TYPE_DATAWF && i.MajorMinorType == AMS_ConstantsDO.MINORITEM));
            Assert.Single(items, i => i.DataWFType == AMS_ConstantsDO.TYPE_NONDATAWF && i.MajorMinorType == AMS_ConstantsDO.MINORITEM);
            WFMajorItemTpl phase = (WFMajorItemTpl)WFMajorItemTpl.get_All_In_Template(db, template.TemplateID)[0];
            AMS_ApplicationItem appPhase = AMS_ApplicationItem.get_WFMajor_For_Application_Sorted(db, appID, phase.WFMajorItemID);
            Assert.Equal(2, AMS_ApplicationItem.get_All_Minor_For_MajorApplication_Sorted(db, appID, appPhase.ApplicationItemID).Count);
            Assert.Equal(phase.WFMajorItemID, app.CurrentWFMajorItemID, StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void T2_TemplateChange_MovesCompletedRequestsToACopy()
        {
            RO.Template template = NewTemplate(SystemCompany);
            Project project = new Project(db) { CustomerCompanyID = SystemCompany, TemplateID = template.TemplateID, ContractName = Unique("prj-") };
            project.CreateProject();
            string done = AMS_APP.CreateNewApplicationInDB(db, SystemCompany, project.ProjectID, Admin, 1, "done");
            string open = AMS_APP.CreateNewApplicationInDB(db, SystemCompany, project.ProjectID, Admin, 1, "open");
            AMS_Application app = AMS_Application.get_Instance(db, done);
            app.StatusSummary = (int)AMS_Application.StatusSummaryType.Completed;
            app.Update();

            AMS_APP.HandleCompletedApp(new TemplateItemInfo { strTemplateID = template.TemplateID, strTemplateName = template.TemplateName }, db, "", Admin);

            string copyID = AMS_Application.get_Instance(db, done).TemplateID;
            Assert.NotEqual(template.TemplateID, copyID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(template.TemplateID, AMS_Application.get_Instance(db, open).TemplateID, StringComparer.OrdinalIgnoreCase);
            WFMajorItemTpl copiedPhase = (WFMajorItemTpl)WFMajorItemTpl.get_All_In_Template(db, copyID)[0];
            Assert.NotNull(AMS_ApplicationItem.get_WFMajor_For_Application_Sorted(db, done, copiedPhase.WFMajorItemID));
            Assert.Equal(copiedPhase.WFMajorItemID, AMS_Application.get_Instance(db, done).CurrentWFMajorItemID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(0, RO.Template.get_Instance(db, copyID).Status);
        }

        [Fact]
        public void R8_ItemRoleNotification_FlagsFromEventTypeAndDeleteByRole()
        {
            string contract = Convert.ToString(db.GetNewID()), item = Convert.ToString(db.GetNewID()), role = Convert.ToString(db.GetNewID());
            ItemRole ir = ItemRole.get_New(db);
            ir.ContractID = contract;
            ir.ItemID = item;
            ir.RoleID = role;
            ir.EventType = (int)(WFItemNotificationEventType.WFIS_Initiated | WFItemNotificationEventType.WFIS_Edited);
            ir.MajorMinorType = AMS_ConstantsDO.MINORITEM;
            Assert.True(ir.Insert());

            ItemRole loaded = ItemRole.get_Instance_For_Role(db, contract, item, role);
            Assert.True(loaded.NotifyOnInitiated && loaded.NotifyOnEdited);
            Assert.False(loaded.NotifyOnRolledBack || loaded.NotifyOnCompleted);
            Assert.Equal(ir.EventType, loaded.GetEventType());

            Assert.True(ItemRole.NotificationExistsForRole(db, contract, item, role));
            Assert.True(ItemRole.DeleteNotificationForRole(db, contract, item, role));
            Assert.False(ItemRole.NotificationExistsForRole(db, contract, item, role));
        }

        [Fact]
        public void R3_AdvanceWorkflowStep_MovesRequestToTheNextStep()
        {
            RO.Template template = NewTemplate(SystemCompany);
            Project project = new Project(db) { CustomerCompanyID = SystemCompany, TemplateID = template.TemplateID, ContractName = Unique("prj-") };
            project.CreateProject();
            string appID = AMS_APP.CreateNewApplicationInDB(db, SystemCompany, project.ProjectID, Admin, 1, "advance");
            WFMajorItemTpl phase = (WFMajorItemTpl)WFMajorItemTpl.get_All_In_Template(db, template.TemplateID)[0];
            var steps = WFMinorItemTpl.get_All_In_MajorItem(db, phase.WFMajorItemID).Cast<WFMinorItemTpl>().ToList();

            Assert.True(AdminStudio.Workflow.WorkflowHelper.AdvanceWorkflowStep(db, appID, phase.WFMajorItemID, steps[0].WFMinorItemID, Admin, 2, false));
            Assert.Equal(steps[1].WFMinorItemID, AMS_Application.get_Instance(db, appID).CurrentWFMinorItemID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(1, AMS_ApplicationItem.get_WFMinor_For_Application(db, appID, steps[0].WFMinorItemID).AcceptBool);
        }

        [Fact]
        public void HandleAppItem_AddsAndRemovesANewTemplateStepOnOpenRequests()
        {
            RO.Template template = NewTemplate(SystemCompany);
            Project project = new Project(db) { CustomerCompanyID = SystemCompany, TemplateID = template.TemplateID, ContractName = Unique("prj-") };
            project.CreateProject();
            string appID = AMS_APP.CreateNewApplicationInDB(db, SystemCompany, project.ProjectID, Admin, 1, "open");
            WFMajorItemTpl phase = (WFMajorItemTpl)WFMajorItemTpl.get_All_In_Template(db, template.TemplateID)[0];
            WFMinorItemTpl step = new WFMinorItemTpl(db) { WFMajorItemID = phase.WFMajorItemID, WFMinorItemDesc = "Step 3", WFMinorItemType = 1, SortOrder = 30 };
            step.InsertMinorItem();
            TemplateItemInfo info = new TemplateItemInfo { strTemplateID = template.TemplateID, strMajorItemID = phase.WFMajorItemID, strMinorItemID = step.WFMinorItemID,
                nMajorMinorType = AMS_ConstantsDO.MINORITEM, nDataWFType = AMS_ConstantsDO.TYPE_DATAWF, nSortOrder = 30 };

            AMS_APP.HandleAppItem(info, db, "Add");
            AMS_ApplicationItem added = AMS_ApplicationItem.get_WFMinor_For_Application(db, appID, step.WFMinorItemID);
            Assert.Equal(AMS_ApplicationItem.get_WFMajor_For_Application_Sorted(db, appID, phase.WFMajorItemID).ApplicationItemID, added.ParentID);
            Assert.Equal(3, WFMajorItemTpl.get_Instance(db, phase.WFMajorItemID).WFMinorCnt);

            AMS_APP.HandleAppItem(info, db, "Delete");
            Assert.Null(AMS_ApplicationItem.get_WFMinor_For_Application(db, appID, step.WFMinorItemID));
        }
    }
}
