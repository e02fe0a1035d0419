/*
 * Walks one project through the project service: listing by status, the name-exists check, editing
 * and saving, searching and deleting. The project comes from NewFlow, and the CP number is read
 * back with a direct query on ams_contracts rather than through the edit model.
 */
using System;
using System.Linq;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Workflow
{
    [Collection("Database")]
    public class ProjectTests : InWebRequest
    {
        public ProjectTests(DatabaseFixture db) : base(db) { }

        [Fact]
        public void T6_ProjectListEditSaveDelete()
        {
            Flow f = NewFlow("T6");
            IProjectService p = Service(l => l.ProjectServices);
            Assert.Contains(p.GetProjects(SystemCompanyID, ProjectStatus.All, true), x => x.ContractID == f.ProjectId);
            Assert.Contains(p.GetProjects(SystemCompanyID, ProjectStatus.Active, true), x => x.ContractID == f.ProjectId && x.Status == "Active");
            // With an empty id the check finds the project's own name; passing the project's id
            // leaves that project out, so its own name counts as free when renaming it.
            Assert.True(p.DoesProjectNameExits(f.ProjectName, "", Admin));
            Assert.False(p.DoesProjectNameExits(f.ProjectName, f.ProjectId, Admin));

            ProjectEditModel edit = p.GetProjectForEdit(f.ProjectId, SystemCompanyID, true);
            Assert.Equal(f.ProjectName, edit.ProjectName);
            Assert.Equal(new Guid(f.TemplateId), edit.TemplateId);
            edit.ProjectName += " renamed";
            edit.Status = 1;   // disabled
            edit.CPNumber = "4711";
            Assert.True(p.Save(edit, SystemCompanyID));
            Assert.Equal(edit.ProjectName, p.GetProjectForEdit(f.ProjectId, SystemCompanyID, true).ProjectName);
            Assert.Equal("4711", Convert.ToString(Scalar("SELECT CPNnumber FROM ams_contracts WHERE ContractID = '" + f.ProjectId + "'")));
            // Saving status 1 moves the project into the Disabled listing with the text Inactive
            // and out of the Active one.
            Assert.Contains(p.GetProjects(SystemCompanyID, ProjectStatus.Disabled, true), x => x.ContractID == f.ProjectId && x.Status == "Inactive");
            Assert.DoesNotContain(p.GetProjects(SystemCompanyID, ProjectStatus.Active, true), x => x.ContractID == f.ProjectId);
            // Searching with the renamed name minus its first three characters still matches, and
            // only this project.
            Assert.Equal(new[] { f.ProjectId }, p.SearchProjects(SystemCompanyID, edit.ProjectName.Substring(3)).Select(x => x.ContractID));
            Assert.Empty(p.SearchProjects(SystemCompanyID, "Contoso Packaging"));   // the customer company's project

            // After deletion the project is gone even from the All listing.
            Assert.True(p.DeleteProject(f.ProjectId));
            Assert.DoesNotContain(p.GetProjects(SystemCompanyID, ProjectStatus.All, true), x => x.ContractID == f.ProjectId);
        }
    }
}
