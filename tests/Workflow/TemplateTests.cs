/*
 * Tests how the template service edits templates, phases, steps, data groups and elements,
 * permissions and notifications, and how it copies a template and runs a test request on it. It
 * also checks what template changes do to requests already running. Most tests start from NewFlow;
 * T3 builds a bare template with NewTemplate, and T1 builds one from the Add model. Branches after
 * a phase are saved through SaveBranch, using maps from Choices that link each option to a phase,
 * and their stored links are checked with direct SQL on the template tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Workflow
{
    [Collection("Database")]
    public class TemplateTests : InWebRequest
    {
        public TemplateTests(DatabaseFixture db) : base(db) { }

        [Fact]
        public void T1_TemplateListEditUpdateDelete()
        {
            ITemplate svc = Service(l => l.TemplateService);
            // The Add model is requested with the empty Guid as its id because no template exists
            // yet; InsertTemplate returns the template with a new id.
            TemplateMain t = svc.GetTemplateForEdit(Guid.Empty.ToString(), WFMEnums.ModelAction.Add).Template;
            t.TemplateName = Unique("T1 template");
            string id = svc.InsertTemplate(t).TemplateID;
            Assert.NotEqual(Guid.Empty.ToString(), id);

            // The new template appears in the company listing and is not a system template.
            Assert.Contains(svc.GetTemplatesforCompany(SystemCompanyID, 2), x => x.TemplateID.ToString() == id);
            TemplateEdit edit = svc.GetTemplateForEdit(id, WFMEnums.ModelAction.Edit);
            Assert.Equal(t.TemplateName, edit.Template.TemplateName);
            Assert.False(svc.IsSystemTemplate(id));

            edit.Template.TemplateName += " renamed";
            Assert.True(svc.UpdateTemplate(edit.Template));
            Assert.Equal(edit.Template.TemplateName, svc.GetTemplateForEdit(id, WFMEnums.ModelAction.Edit).Template.TemplateName);

            // Deleting removes the template from the same listing.
            Assert.True(svc.DeleteTemplate(id));
            Assert.DoesNotContain(svc.GetTemplatesforCompany(SystemCompanyID, 2), x => x.TemplateID.ToString() == id);
        }
    
        [Fact]
        public void T2_TemplatePhasesAndSteps()
        {
            Flow f = NewFlow("T2");   // its phase made by InsertTemplatePhase
            string open = NewApplication(Unique("T2 open"), f.ProjectId), done = NewApplication(Unique("T2 done"), f.ProjectId);
            Exec("UPDATE ams_application SET StatusSummary = 90 WHERE ApplicationID = '" + done + "'");   // completed
            ITemplate svc = Service(l => l.TemplateService);
            string tid = f.TemplateId, pid = f.PhaseId;
            TemplateStep step = svc.GetTemplateStepItem(pid, tid, WFMEnums.ModelAction.Add, null);
            step.WFMinorItemDesc = "Create package";
            // Inserting the step while requests exist adds it to the open request and leaves the
            // completed one alone, as the next asserts check.
            string sid = svc.InsertTemplateStep(step).WFMinorItemID;

            var nodes = svc.GetTemplatePhaseItems(tid).ToList();
            Assert.Contains(nodes, n => n.ItemId == pid && n.ItemName == "Packaging");
            Assert.Contains(nodes, n => n.ItemId == sid && n.ItemParent == pid);
            Assert.Equal("Packaging", svc.GetTemplatePhase(pid, WFMEnums.ModelAction.Edit).WFMajorItemName);
            // the open request gets the new step; the completed one keeps its steps, moved to an inactive copy of the template
            Assert.Contains(Service(l => l.WorkFlowService).GetWorkflowNavigationItems(open), n => n.ItemName == "Create package" && n.ItemId != null);   // an item of the request
            Assert.DoesNotContain(Service(l => l.WorkFlowService).GetWorkflowNavigationItems(done), n => n.ItemName == "Create package");
            // The completed request's TemplateID now points to a different template, compared
            // without regard to case; that template's Status is 0.
            string copy = Scalar("SELECT TemplateID FROM ams_application WHERE ApplicationID = '" + done + "'").ToString();
            Assert.NotEqual(tid, copy, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT Status FROM ams_templates WHERE TemplateID = '" + copy + "'")));

            TemplateStep edit = svc.GetTemplateStepItem(sid, tid, WFMEnums.ModelAction.Edit, null);
            Assert.Equal("Create package", edit.WFMinorItemDesc);
            edit.WFMinorItemDesc = "Sign package";
            svc.UpdateTemplateStep(edit);
            Assert.Equal("Sign package", svc.GetTemplateStepItem(sid, tid, WFMEnums.ModelAction.Edit, null).WFMinorItemDesc);
            svc.DeleteTemplateStep(edit);
            Assert.DoesNotContain(svc.GetTemplatePhaseItems(tid), n => n.ItemId == sid);
            // Deleting the step also removes the open request's item for it, which a direct count
            // shows as zero.
            Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM ams_applicationitem WHERE ApplicationID = '" + open + "' AND ItemID = '" + sid + "'")));   // and leaves the open request

            // a branch after the phase, saved again under new names: no merge point comes in, the choices keep their phases
            var work = Choices(f, out _);
            // Produces the template's phase count followed by the sorted SelectionValue>NextItemID
            // pairs of the condition step after this phase, for example
            // "3MSI>…,Script>…,ThinApp>…". An added phase raises the count, and a moved link
            // changes a pair.
            Func<string> links = () => Scalar("SELECT CONCAT(COUNT(*), (SELECT GROUP_CONCAT(SelectionValue, '>', NextItemID ORDER BY SelectionValue) FROM ams_wfminoritemtpl WHERE WFMajorItemID = " +
                "(SELECT NextItemID FROM ams_wfmajoritemtpl WHERE WFMajorItemID = '" + pid + "'))) FROM ams_wfmajoritemtpl WHERE TemplateID = '" + tid + "'").ToString();
            var choices = new Dictionary<string, string> { ["MSI"] = work["MSI"], ["ThinApp"] = work["ThinApp"] };
            SaveBranch(pid, "Intake", choices);
            string before = links();
            // Script appears even though it was not mapped, and ThinApp, which sorts last, ends
            // the string.
            Assert.Contains("MSI>" + work["MSI"] + ",Script>", before);
            Assert.EndsWith("ThinApp>" + work["ThinApp"], before);
            SaveBranch(pid, "Intake 2", choices);
            SaveBranch(pid, "Intake 3", choices);
            // Saving again under new names must leave the count and the links unchanged, so no
            // extra phase is added each time.
            Assert.Equal(before, links());
            choices["ThinApp"] = work["Script"];   // one choice changed
            SaveBranch(pid, "Intake 4", choices);
            // Only the ThinApp link changes, to the Script phase; the count and the other links
            // stay the same.
            Assert.Equal(before.Replace("ThinApp>" + work["ThinApp"], "ThinApp>" + work["Script"]), links());
        }

        [Fact]
        public void T3_TemplateDataGroupsAndElements()
        {
            ITemplate svc = Service(l => l.TemplateService);
            string tid = NewTemplate("T3");
            TemplateDataMajorItem group = svc.GetTemplateDataGroup(tid, WFMEnums.ModelAction.Add);
            group.DataMajorItemName = "Package";
            group.DataMajorItemType = WFMEnums.TemplateDataGroupType.WFM;
            string gid = svc.InsertDataGroup(group).DataMajorItemID;

            TemplateDataMiniorItem element = svc.GetTemplateDataElement(gid, tid, WFMEnums.ModelAction.Add);
            element.DataMinorItemDesc = element.DataMinorItemInternalDesc = "Package Type";
            element.DataType = WFMEnums.TemplateElementType.Dropdownlistbox;
            // The options are separated by newlines, and the same string is expected back from the
            // element and from GetDataElementContent.
            element.SelectionList = "MSIX\nMSI\nApp-V";
            element.IsCondition = 1;   // a branch may depend on it
            string eid = svc.InsertDataElement(element).DataMinorItemID;

            var nodes = svc.GetTemplateDataItems(tid).ToList();
            Assert.Contains(nodes, n => n.ItemId == gid && n.ItemName == "Package");
            Assert.Contains(nodes, n => n.ItemId == eid && n.ItemParent == gid && n.ItemName == "Package Type");
            // When read back with the Update action, the options are taken from
            // DataElementContent.
            TemplateDataMiniorItem saved = svc.GetTemplateDataElement(eid, tid, WFMEnums.ModelAction.Update);
            Assert.Equal((WFMEnums.TemplateElementType.Dropdownlistbox, 1, "MSIX\nMSI\nApp-V"), (saved.DataType, saved.IsCondition, saved.DataElementContent.SelectionList));
            Assert.Equal("MSIX\nMSI\nApp-V", Service(l => l.TemplateService).GetDataElementContent(new DataElementParams { DataType = saved.DataType, DataMinorItemID = eid }).SelectionList);
            saved.TemplateID = tid;   // the edit form posts these back
            saved.SelectionList = saved.DataElementContent.SelectionList;
            Assert.True(Service(l => l.TemplateService).UpdateDataElement(saved));
            Assert.Equal(1, Service(l => l.TemplateService).GetTemplateDataElement(eid, tid, WFMEnums.ModelAction.Update).IsCondition);   // opens again once saved
            Assert.True(svc.DeleteDataElement(saved));
            Assert.DoesNotContain(svc.GetTemplateDataItems(tid), n => n.ItemId == eid);
        }

        [Fact]
        public void T4_TemplatePermissionsAndNotifications()
        {
            Flow f = NewFlow("T4");
            ITemplate svc = Service(l => l.TemplateService);
            // Permissions go in as JSON keyed by role id; the reads after each update show View
            // without Edit stored as R, and both stored as W.
            Assert.True(svc.UpdatePermissions(f.PhaseId, f.TemplateId, f.TemplateId, "{\"" + AdminRoleID + "\":{\"View\":true,\"Edit\":false}}", "P"));
            TemplateObjectPermission admins = Service(l => l.TemplateService).GetObjectPermissions(f.PhaseId, f.TemplateId, f.TemplateId).Single(p => p.RoleId == AdminRoleID);
            Assert.Equal("R", admins.PermissionValue);

            Assert.True(Service(l => l.TemplateService).UpdatePermissions(f.PhaseId, f.TemplateId, f.TemplateId, "{\"" + AdminRoleID + "\":{\"View\":true,\"Edit\":true}}", "P"));
            Assert.Equal("W", Service(l => l.TemplateService).GetObjectPermissions(f.PhaseId, f.TemplateId, f.TemplateId).Single(p => p.RoleId == AdminRoleID).PermissionValue);

            // who gets mail on the template's events
            Assert.Equal(0, Service(l => l.TemplateService).GetTemplateNotifications(f.TemplateId, SystemCompanyID).Single(n => n.RoleId == AdminRoleID).EventType);
            Assert.True(Service(l => l.TemplateService).UpdateTemplateNotifications(f.TemplateId, "[{\"RoleId\":\"" + AdminRoleID + "\",\"EventType\":3,\"IsPerson\":0}]"));
            Assert.Equal(3, Service(l => l.TemplateService).GetTemplateNotifications(f.TemplateId, SystemCompanyID).Single(n => n.RoleId == AdminRoleID).EventType);
        }

        [Fact]
        public void T5_CopyTemplateAndTestRun()
        {
            Flow f = NewFlow("T5");
            var work = Choices(f, out _);
            SaveBranch(f.PhaseId, "Packaging", new Dictionary<string, string> { ["MSI"] = work["MSI"] });   // the branch is not complete yet
            ITemplate svc = Service(l => l.TemplateService);
            // The copy model lists the company's templates to copy from, and the flow's template
            // is among them.
            CopyTemplate copy = svc.GetCopyTemplate(SystemCompanyID);
            Assert.Contains(copy.TemplatesFromList, t => t.Value == f.TemplateId);
            copy.TemplateFromId = f.TemplateId;
            copy.TemplateCopyName = Unique("T5 copy");
            string file = null;
            // file starts as null and is passed by ref.
            Assert.True(svc.SaveCopyTemplate(copy, AdminID, SystemCompanyID, ref file));
            Assert.False(Service(l => l.TemplateService).SaveCopyTemplate(copy, AdminID, SystemCompanyID, ref file));   // the name is taken
            // The copy's id is found through its unique name in the company listing.
            string tid = svc.GetTemplatesforCompany(SystemCompanyID, 2).Single(t => t.TemplateName == copy.TemplateCopyName).TemplateID.ToString();
            var nodes = svc.GetTemplatePhaseItems(tid).ToList();
            Assert.Contains(nodes, n => n.ItemName == "Build package");
            Assert.Contains(svc.GetTemplateDataItems(tid), n => n.ItemName == "Package Name");

            // the copy's condition offers the same choices; its branch, completed, lets a test request run
            string pid = nodes.Single(n => n.ItemName == "Packaging").ItemId;
            // Returns a phase's condition option texts, sorted and comma-joined, for example
            // AppX,MSI,Script,ThinApp, so the source and the copy compare as one string.
            Func<string, string> options = p => string.Join(",", svc.GetConditonOptions(svc.GetTemplatePhase(p, WFMEnums.ModelAction.Edit).PhaseConditionId).Select(o => o.Text).OrderBy(o => o));
            Assert.Equal("AppX,MSI,Script,ThinApp", options(f.PhaseId));
            Assert.Equal(options(f.PhaseId), options(pid));
            // The copy's branch maps every choice to the copy's own "<choice> work" phase, which
            // completes the branch.
            SaveBranch(pid, "Packaging", work.ToDictionary(c => c.Key, c => nodes.Single(n => n.ItemName == c.Key + " work").ItemId));
            string app = svc.CreateTestWorkflow(tid, "T5", out bool ok);
            // The returned string serves as the assert message when ok is false.
            Assert.True(ok, app);
            // The test request starts in the copied Packaging phase.
            Assert.Equal(pid, Service(l => l.WorkFlowService).GetWorkflowCurrentStep(app).CurrentWFMajorItemID);
            // Resetting creates a new test request with a different id.
            string again = Service(l => l.TemplateService).ResetTestTemplate(tid, "T5", out ok);
            Assert.True(ok, again);
            Assert.NotEqual(app, again);
            Assert.True(Service(l => l.TemplateService).ClearTestTemplate(tid));
            // After the template's test requests are cleared, the reset request has no current
            // phase.
            Assert.Null(Service(l => l.WorkFlowService).GetWorkflowCurrentStep(again).CurrentWFMajorItemID);
        }
    }
}
