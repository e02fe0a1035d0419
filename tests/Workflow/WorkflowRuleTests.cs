/*
 * Checks in one test that four requests are refused: a second template with a taken name, a second
 * project with a taken name, a test run of a template with no phases, and a workflow request from
 * a user without EditWF. Each refusal is asserted on the call's return value and, where it can be,
 * by reading back what was stored.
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
    /// <summary>The refusals the template, project and request jobs rest on.</summary>
    [Collection("Database")]
    public class WorkflowRuleTests : InWebRequest
    {
        public WorkflowRuleTests(DatabaseFixture db) : base(db) { }

        [Fact]
        public void Refused_DuplicateTemplateAndProjectNamesTestRunOfAnIncompleteTemplateRequestWithoutEditPermission()
        {
            Flow f = NewFlow("Rules");
            ITemplate t = Service(l => l.TemplateService);
            // The name of the template NewFlow created is reused so that the twin collides with
            // it.
            string name = t.GetTemplateForEdit(f.TemplateId, WFMEnums.ModelAction.Edit).Template.TemplateName;
            TemplateMain twin = t.GetTemplateForEdit(Guid.Empty.ToString(), WFMEnums.ModelAction.Add).Template;
            twin.TemplateName = name;
            Assert.Equal(Guid.Empty.ToString(), t.InsertTemplate(twin).TemplateID);   // not inserted
            // Reading the company's templates back confirms that the refused insert left exactly
            // one template with that name.
            Assert.Single(t.GetTemplatesforCompany(SystemCompanyID, 2), x => x.TemplateName == name);

            IProjectService p = Service(l => l.ProjectServices);
            ProjectEditModel project = p.GetProjectForEdit(null, SystemCompanyID, true);
            project.ProjectName = f.ProjectName;
            project.CompanyId = new Guid(SystemCompanyID);
            project.TemplateId = new Guid(f.TemplateId);
            // Save returns false because the project created by NewFlow already holds this name.
            Assert.False(p.Save(project, SystemCompanyID));

            // a test run of a template without phases
            string message = Service(l => l.TemplateService).CreateTestWorkflow(NewTemplate("No phases"), "No phases", out bool ok);
            Assert.False(ok);
            Assert.False(string.IsNullOrEmpty(message));

            // a request of a user without EditWF
            WFMUser viewer = Admin;
            viewer.UserPermissions = viewer.UserPermissions.Where(q => q.Key != (int)WFMEnums.WFM_UI_Permission.EditWF).ToList();
            // Because ApplicationRequest_Edit is kept, the refusal below can come only from the
            // removed EditWF.
            Assert.Contains(viewer.UserPermissions, q => q.Key == (int)WFMEnums.WFM_UI_Permission.ApplicationRequest_Edit);   // EditWF is a permission of its own
            string request = Unique("Rules request");
            // The refusal shows as an empty string, and the name lookup after it confirms that no
            // workflow was stored.
            Assert.Equal("", Service(l => l.WorkFlowService).AddInternalWorkFlow(new WorkFlow { Name = request, ProjectID = f.ProjectId }, viewer));
            Assert.False(Service(l => l.WorkFlowService).DoesWFNameExits(request, viewer));
        }
    }
}
