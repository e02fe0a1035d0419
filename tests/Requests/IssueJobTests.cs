/*
 * Takes one issue through its life on a fresh request, using IssuesService inside a web request,
 * because the request's data set lives in the session. The issue is created, checked for
 * duplicates by its abstract, read back for editing and in the list, answered, and closed, after
 * which every issue on the request shows the resolved status.
 */
using System;
using System.Linq;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Requests
{
    /// <summary>Issues on a request through IBLogic's IssuesService, inside a web request (the request's data set lives in the session).</summary>
    [Collection("Database")]
    public class IssueJobTests
    {
        public IssueJobTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void R10_Issues_CreateDuplicateListAnswerAndClose()
        {
            string app = NewApplication();
            InRequest(() =>
            {
                IIssuesService issues = Service(l => l.Issues);
                string id = null;
                // An IssueID of Guid.Empty makes Save create a new issue, and the new ID comes
                // back through the ref argument.
                Assert.True(issues.Save(new IssueEdit { IssueID = Guid.Empty.ToString(), ApplicationID = app, IssueType = "2", PersonId = AdminID, IssueAbstract = "Setup fails", IssueText = "Error 1603" }, AdminID, ref id));
                Assert.False(string.IsNullOrEmpty(id));
                // The duplicate check compares abstracts within the request: the same abstract is
                // found, a different one is not.
                Assert.True(issues.CheckForDuplicateIssue("Setup fails", app));
                Assert.False(issues.CheckForDuplicateIssue("Other", app));

                IssueEdit edit = issues.GetIssueForEdit(id);
                Assert.Equal("Setup fails", edit.IssueAbstract);
                Assert.True(edit.IsCreaterAServicerUser);
                IssuesList listed = issues.GetAllIssues(0, false, SystemCompanyID, AdminID, null, app).Single(i => i.IssueID == id);
                Assert.Equal("Error 1603", listed.IssueText);

                edit.Response = "Run as admin";
                string reply = null;
                // Saving the edit that already carries the ID updates that issue with the
                // response.
                Assert.True(issues.Save(edit, AdminID, ref reply));
                Assert.True(issues.CloseIssue(id, app));
                // A new service instance reads the list after CloseIssue, so the resolved status
                // comes from stored data.
                Assert.All(Service(l => l.Issues).GetAllIssues(0, false, SystemCompanyID, AdminID, null, app), i => Assert.Equal((int)AdminStudio.Global.AMS_ENUM.IssueStatus.RESOLVLED, i.Status));
            });
        }
    }
}
