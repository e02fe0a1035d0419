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
    /// <summary>The refusals the template, project and request jobs rest on.</summary>
    [Collection("Database")]
    public class WorkflowRuleTests : InWebRequest
    {
        public WorkflowRuleTests(DatabaseFixture db) : base(db) { }

        [Fact]
        public void DuplicateTemplateAndProjectNamesAreRefused()
        {
            Flow f = NewFlow("Rules");
            ITemplate t = Service(l => l.TemplateService);
            string name = t.GetTemplateForEdit(f.TemplateId, WFMEnums.ModelAction.Edit).Template.TemplateName;
            TemplateMain twin = t.GetTemplateForEdit(Guid.Empty.ToString(), WFMEnums.ModelAction.Add).Template;
            twin.TemplateName = name;
            Assert.Equal(Guid.Empty.ToString(), t.InsertTemplate(twin).TemplateID);   // not inserted
            Assert.Single(t.GetTemplatesforCompany(SystemCompanyID, 2), x => x.TemplateName == name);

            IProjectService p = Service(l => l.ProjectServices);
            ProjectEditModel project = p.GetProjectForEdit(null, SystemCompanyID, true);
            project.ProjectName = f.ProjectName;
            project.CompanyId = new Guid(SystemCompanyID);
            project.TemplateId = new Guid(f.TemplateId);
            Assert.False(p.Save(project, SystemCompanyID));
        }

        [Fact]
        public void TestRunOfAnIncompleteTemplateIsRefused()
        {
            ITemplate t = Service(l => l.TemplateService);
            string id = NewTemplate("No phases");
            string message = t.CreateTestWorkflow(id, "No phases", out bool ok);
            Assert.False(ok);
            Assert.False(string.IsNullOrEmpty(message));
        }

        [Fact]
        public void CreatingARequestNeedsTheEditPermission()
        {
            Flow f = NewFlow("Rules no edit");
            WFMUser viewer = Admin;
            viewer.UserPermissions = viewer.UserPermissions.Where(p => p.Key != (int)WFMEnums.WFM_UI_Permission.EditWF).ToList();
            Assert.Contains(viewer.UserPermissions, p => p.Key == (int)WFMEnums.WFM_UI_Permission.ApplicationRequest_Edit);   // EditWF is a permission of its own
            string name = Unique("Rules request");
            Assert.Equal("", Service(l => l.WorkFlowService).AddInternalWorkFlow(new WorkFlow { Name = name, ProjectID = f.ProjectId }, viewer));
            Assert.False(Service(l => l.WorkFlowService).DoesWFNameExits(name, viewer));
        }
    }
}
