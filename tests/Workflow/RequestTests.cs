/*
 * Covers a request's life on the workflow service and on the business layer beneath it: creation
 * and deletion, properties, navigation, phases and steps with their permissions, advancing steps,
 * branching on a data choice, copying with progress, related requests, and data submission. Each
 * test starts from NewFlow, whose template has a Packaging phase with a data entry step followed
 * by a Build package step. Requests are opened on that flow's project with NewApplication. Steps
 * are advanced through WorkflowHelper.AdvanceWorkflowStep, and data is entered through
 * DataSubmission; both take a DBProvider made from the web trace. Results are read back through
 * the service, and with direct SQL where the service exposes nothing.
 */
using System;
using System.Linq;
using AdminStudio.Data;
using AdminStudio.Trace;
using AdminStudio.Workflow;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Workflow
{
    [Collection("Database")]
    public class RequestTests : InWebRequest
    {
        public RequestTests(DatabaseFixture db) : base(db) { }

        [Fact]
        public void R1_RequestListCreateDelete()
        {
            Flow f = NewFlow("R1");
            string name = Unique("O'Brien Tool");   // stored and found as written
            IWorkFlowService w = Service(l => l.WorkFlowService);
            // The name check is false before NewApplication and true after it, so it sees the
            // request just made.
            Assert.False(w.DoesWFNameExits(name, Admin));
            string id = NewApplication(name, f.ProjectId);
            Assert.True(w.DoesWFNameExits(name, Admin));

            Assert.Contains(w.GetWorkFlow(Admin, SystemCompanyID), x => x.ApplicationID == new Guid(id) && x.Name == name && x.WFNumber.StartsWith("AR "));   // the new project's prefix, unlicensed
            // Status 0 is expected to include a request just made and not yet advanced.
            Assert.Contains(w.WorkflowListByStatus(SystemCompanyID, f.ProjectId, 0), x => x.ApplicationID == new Guid(id));
            Assert.Equal(name, w.GetWorkFlowInfo(id).Name);
            Assert.Equal(f.ProjectId, w.GetWorkflowModel(id).ProjectID);

            // Deleting drops the request from the user's workflow list.
            Assert.True(w.Delete(id));
            Assert.DoesNotContain(w.GetWorkFlow(Admin, SystemCompanyID), x => x.ApplicationID == new Guid(id));
        }
    
        [Fact]
        public void R2_RequestPropertiesPhasesStepsAndComments()
        {
            Flow f = NewFlow("R2");
            string name = Unique("R2 request"), app = NewApplication(name, f.ProjectId);
            IWorkFlowService w = Service(l => l.WorkFlowService);
            WFProperties props = w.GetAppProperties(app, Admin);
            Assert.Equal(name, props.ApplicationName);
            Assert.Equal(f.ProjectName, props.ContractName);

            // WorkStepId is the flow's second step, Build package.
            Assert.Equal("Build package", w.GetStep(f.WorkStepId).StepName);
            var nav = w.GetWorkflowNavigationItems(app).ToList();
            // The navigation tree has exactly one root, with the Packaging phase as a child;
            // Single fails if either is duplicated.
            WorkflowNode phaseNode = nav.Single(n => n.ItemName == "Packaging" && n.ItemParent == nav.Single(r => r.ItemParent == null).ItemId);
            // The phase's children come back in step order, with data entry first.
            Assert.Equal(new[] { "Enter package data", "Build package" }, nav.Where(n => n.ItemParent == phaseNode.ItemId).Select(n => n.ItemName));

            // A fresh request sits on the data entry step of the Packaging phase.
            ApplicationActiveStatus current = w.GetWorkflowCurrentStep(app);
            Assert.Equal(f.PhaseId, current.CurrentWFMajorItemID);
            Assert.Equal(f.DataStepId, current.CurrentWFMinorItemID);
            Assert.True(w.CheckStepPermission(app, f.DataStepId, f.PhaseId, "W", Admin, false));
            Assert.False(w.AreThereCriticalIssues(app, Admin));
            Assert.Contains(w.GetRequiredDataItems(app, f.DataStepId, true), d => d.DataMinorName == "Package Name");

            // Empty strings fill the arguments this test does not use; the comment is read back
            // through a fresh service to show it was stored.
            Assert.True(w.SavestepComments("Waiting for the vendor media", f.DataStepId, "", "", app, ""));
            Assert.Equal("Waiting for the vendor media", Service(l => l.WorkFlowService).GetStepComments(f.DataStepId, app).Comment);

            WFPhases phase = w.GetApplicationPhases(app, Admin).Single();
            Assert.Equal(("Packaging", true, true), (phase.PhaseName, phase.CurrentPhase, phase.CurrentStepEditable));   // the administrators have W on the phase
            var steps = w.GetStepsForPhase(app, f.PhaseId, Admin).ToList();
            // Only the data entry step is current, and both steps are editable because the phase's
            // W covers them.
            Assert.Equal(new[] { ("Enter package data", true, true), ("Build package", false, true) }, steps.Select(s => (s.StepName, s.CurrentStep, s.StepEditable)));
            // read only on the current step: W on the phase no longer makes it editable
            Exec("INSERT INTO ams_itemrole (ContractID, ItemID, RoleID, Permission) VALUES ('" + f.ProjectId + "', '" + f.DataStepId + "', '" + AdminRoleID + "', 'R')");
            Assert.False(w.GetApplicationPhases(app, Admin).Single().CurrentStepEditable);
            // Only the data entry step loses editing; Build package has no row of its own and
            // still takes W from the phase.
            Assert.Equal(new[] { false, true }, w.GetStepsForPhase(app, f.PhaseId, Admin).Select(s => s.StepEditable));
            // the administrators of the seeded projects (Public API Project, Contoso Packaging) have W on their phase too
            foreach (string seeded in new[] { "00000002-0000-0000-0000-000000000002", Project }.Select(p => NewApplication(Unique("R2 seeded"), p)))
            {
                // Each seeded request is checked on Phase and Step1 rather than on the flow's ids,
                // and both of its steps must be editable.
                Assert.Equal(new[] { true, true }, Service(l => l.WorkFlowService).GetStepsForPhase(seeded, Phase, Admin).Select(s => s.StepEditable));
                Assert.True(Service(l => l.WorkFlowService).CheckStepPermission(seeded, Step1, Phase, "W", Admin, false));
            }
        }
    
        [Fact]
        public void R3_AdvanceTheWorkflowStepByStep()
        {
            Flow f = NewFlow("R3");
            string app = NewApplication(Unique("R3 request"), f.ProjectId);
            // The business-layer helpers take a DBProvider directly rather than a service from the
            // locator.
            DBProvider db = DbProviderFactory.Create(WebTrace.Instance);
            IWorkFlowService w = Service(l => l.WorkFlowService);
            // Advancing the data entry step returns true and moves the request on to Build
            // package.
            Assert.True(WorkflowHelper.AdvanceWorkflowStep(db, app, f.PhaseId, f.DataStepId, AdminID, 1));
            Assert.Equal(f.WorkStepId, w.GetWorkflowCurrentStep(app).CurrentWFMinorItemID);
            Assert.False(WorkflowHelper.AdvanceWorkflowStep(db, app, f.PhaseId, f.DataStepId, AdminID, 1));   // done already

            // Build package is the last step of the only phase, so advancing it ends the workflow.
            Assert.True(WorkflowHelper.AdvanceWorkflowStep(db, app, f.PhaseId, f.WorkStepId, AdminID, 1));
            Assert.True(new AMSBusinessLayer.Application(db, app).IsComplete());   // the last step done: the request is complete

            // a branch after the phase on a dropdown data item: each request enters the phase its choice names
            var phases = Choices(f, out string type).Where(c => c.Key == "ThinApp" || c.Key == "MSI").ToDictionary(c => c.Key, c => c.Value);
            // SaveBranch puts the branch after the Packaging phase, mapping each chosen option to
            // its phase.
            SaveBranch(f.PhaseId, "Packaging", phases);
            foreach (var choice in phases)
            {
                app = NewApplication(Unique("R3 " + choice.Key), f.ProjectId);
                var submission = new DataSubmission(db, app);
                System.Data.DataSet data = submission.GetApplicationDataSet();
                bool conditions = false;
                // Select finds the request's row for the dropdown item, and Single fails unless
                // exactly one exists; the choice is written there and then submitted, so the
                // branch has a value to follow.
                Assert.True(submission.UpdateRecord(data, data.Tables["AMS_ApplicationItem"].Select("ItemID = '" + type + "'").Single()["ApplicationItemID"].ToString(), AdminID, choice.Key, ref conditions));
                submission.SubmitApplicationRequestEx(data, AdminID, true);
                // Advancing Build package ends the Packaging phase, so the request enters the
                // phase mapped to its choice.
                Assert.True(WorkflowHelper.AdvanceWorkflowStep(db, app, f.PhaseId, f.WorkStepId, AdminID, 1));
                Assert.Equal(choice.Value, w.GetWorkflowCurrentStep(app).CurrentWFMajorItemID);
            }
        }
    
        [Fact]
        public void R5_CopyARequestWithItsProgress()
        {
            Flow f = NewFlow("R5");
            string source = NewApplication(Unique("R5 request"), f.ProjectId);
            // The source is advanced past data entry first, so copying with progress has something
            // to carry over.
            Assert.True(WorkflowHelper.AdvanceWorkflowStep(DbProviderFactory.Create(WebTrace.Instance), source, f.PhaseId, f.DataStepId, AdminID, 1));
            string name = Unique("R5 copy");
            // Returns the new request's id; LinkToSourceWorkFlow ties the copy to its source,
            // which is checked through the related workflows below.
            string copy = Service(l => l.WorkFlowService).CopyWorkFlowInfo(new CopyWorkflow
            {
                ApplicationId = source, WorkFlowName = name, CopyWorkFlowProgress = true, LinkToSourceWorkFlow = true, SCaller = WFMEnums.Caller.Servicer
            });
            Assert.False(string.IsNullOrEmpty(copy));
            Assert.NotEqual(source, copy);
            IWorkFlowService w = Service(l => l.WorkFlowService);
            Assert.Equal(name, w.GetWorkFlowInfo(copy).Name);
            Assert.Equal(f.WorkStepId, w.GetWorkflowCurrentStep(copy).CurrentWFMinorItemID);   // the progress came along
            Assert.Contains(w.GetRelatedWorkflows(copy, SystemCompanyID, "Service"), r => r.ApplicationID == source);   // linked to its source
            // new requests and copies (by turns the servicer's with progress, the customer's without), mixed, on the system company's
            // project and Contoso's: each company numbers them on from its CompanyAppSeqNext, one after the other
            var made = new[] { source, copy }.Concat(new[] { f.ProjectId, Project, Project, f.ProjectId }.SelectMany((p, i) =>
            {
                string a = NewApplication(null, p);
                // Casting i % 2 alternates the caller 0, 1, 0, 1 over the four projects, and
                // progress is copied only when the caller is 0.
                var by = (WFMEnums.Caller)(i % 2);
                return new[] { a, Service(l => l.WorkFlowService).CopyWorkFlowInfo(new CopyWorkflow { ApplicationId = a, WorkFlowName = Unique("R5 copy"), CopyWorkFlowProgress = by == 0, SCaller = by }) };
            })).ToArray();
            // Each WFNumber is split at its space into prefix and number, then grouped by prefix.
            // Each group must equal a range that starts at its first number and runs for its
            // count: for example, 14, 15, 16 passes, but 14, 16, 17 fails on the gap.
            foreach (var numbers in made.Select(a => w.GetWorkFlowInfo(a).WFNumber.Split(' ')).GroupBy(n => n[0], n => int.Parse(n[1])))
                Assert.Equal(Enumerable.Range(numbers.First(), numbers.Count()), numbers);
        }

        [Fact]
        public void R6_RelatedRequestsAddListDelete()
        {
            string a = NewApplication(), b = NewApplication(), c = NewApplication();   // on the seeded customer project, by the servicer's administrator
            IWorkFlowService w = Service(l => l.WorkFlowService);
            // The related ids go in as one comma-joined string, and the call returns the resulting
            // related list.
            var related = w.AddRelatedWorkflows(a, b + "," + c, SystemCompanyID, "Service").ToList();
            // Both sides are sorted, because the order in which relations come back is not
            // checked.
            Assert.Equal(new[] { b, c }.OrderBy(x => x), related.Select(r => r.ApplicationID).OrderBy(x => x));
            RelatedWorkflows model = w.RelatedWorkflows(a, SystemCompanyID, "Service");
            Assert.Equal(2, model.RelatedWFList.Count());
            // Deleting b leaves only c in the list the call returns.
            Assert.Equal(new[] { c }, w.DeleteRelatedWorkflows(a, b, SystemCompanyID, "Service").Select(r => r.ApplicationID));
        }
    
        [Fact]
        public void R4_EnterDataSubmitAndAccept()
        {
            Flow f = NewFlow("R4");
            string app = NewApplication(Unique("R4 request"), f.ProjectId);
            DBProvider db = DbProviderFactory.Create(WebTrace.Instance);
            var submission = new DataSubmission(db, app);
            System.Data.DataSet data = submission.GetApplicationDataSet();
            var missing = new System.Collections.ArrayList();
            string major = "";
            Assert.False(submission.IsAppReqDataDone(data, false, ref missing, ref major));   // the required Package Name is empty
            bool conditions = false;
            // UpdateRecord takes the request's ApplicationItemID, so the Package Name row is
            // looked up by the element id.
            string item = data.Tables["AMS_ApplicationItem"].Select("ItemID = '" + f.ElementId + "'").Single()["ApplicationItemID"].ToString();
            Assert.True(submission.UpdateRecord(data, item, AdminID, "Acrobat Reader 11", ref conditions));
            Assert.True(submission.IsAppReqDataDone(data, false, ref missing, ref major));
            // Submitting complete data accepts it and moves the request on to Build package, as
            // checked below.
            submission.SubmitApplicationRequestEx(data, AdminID, true);

            IWorkFlowService w = Service(l => l.WorkFlowService);
            Assert.Contains(w.GetRequiredDataItems(app, f.DataStepId, true), d => d.DataMinorName == "Package Name" && d.DataValue == "Acrobat Reader 11");
            Assert.Equal(f.WorkStepId, w.GetWorkflowCurrentStep(app).CurrentWFMinorItemID);   // accepted: the data entry step is done
            // submitted again past the data entry step: an amendment, the request's iteration count goes up
            int iterations = Convert.ToInt32(Scalar("SELECT WFIterationCount FROM ams_application WHERE ApplicationID = '" + app + "'"));
            var amendment = new DataSubmission(db, app);
            amendment.SubmitApplicationRequestEx(amendment.GetApplicationDataSet(), AdminID, true);
            Assert.Equal(iterations + 1, Convert.ToInt32(Scalar("SELECT WFIterationCount FROM ams_application WHERE ApplicationID = '" + app + "'")));
        }
    }
}
