/*
 * Tests approval templates through IApprovalsService (list, edit, save and delete) and the
 * approval step at run time. At run time, advancing a workflow starts the approval step and mails
 * the approver. The test then adds an approver as the requester, and also one imported from the
 * LDAP server that DirectoryFixture provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Trace;
using AdminStudio.Workflow;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Workflow
{
    [Collection("Database")]
    public class ApprovalTests : InWebRequest, IClassFixture<DirectoryFixture>
    {
        readonly DirectoryFixture ldap;
        /// <summary>
        /// The directory fixture is shared by all tests of the class and supplies the LDAP port
        /// used in T9.
        /// </summary>
        public ApprovalTests(DatabaseFixture db, DirectoryFixture ldap) : base(db) { this.ldap = ldap; }

        [Fact]
        public void T8_ApprovalTemplateListEditSaveDelete()
        {
            IApprovalsService a = Service(l => l.ApprovalServices);
            Assert.Contains(a.GetRolesForCompany(SystemCompanyID), r => r.Value == AdminRoleID && r.Text == "Administrators [AMS_SYSTEM]");
            ApprovalsEditModel m = a.Edit(null);
            m.Name = Unique("T8 approval");
            m.Type = "0";
            m.AllowOverride = 1;
            // AddAccountOrRole adds to the given list and returns it. The account added first gets
            // level 1, and the role added to the same list next gets level 2, as checked after
            // reloading.
            m.ApproverList = a.AddAccountOrRole(new List<ApproversList>(), AdminID, "Account");
            a.AddAccountOrRole((List<ApproversList>)m.ApproverList, AdminRoleID, "Role");
            // Only the first word of each Approver text is compared.
            Assert.Equal(new[] { "admin", "Administrators" }, m.ApproverList.Select(x => x.Approver.Split(' ')[0]));
            Assert.True(a.Save(m));

            string id = a.List().Single(x => x.Name == m.Name).ApprovalTemplateID.ToString();
            // A fresh service reads the template back, so what is checked is the saved data.
            ApprovalsEditModel edit = Service(l => l.ApprovalServices).Edit(id);
            Assert.Equal(m.Name, edit.Name);
            Assert.Contains(edit.ApproverList, x => x.PersonID == AdminID && x.Level == 1);
            Assert.Contains(edit.ApproverList, x => x.RoleID == AdminRoleID && x.Level == 2);

            Assert.False(Service(l => l.ApprovalServices).Save(new ApprovalsEditModel { Name = m.Name, Type = "1" }));   // the name is taken

            Assert.True(a.DeleteApproval(id));
            Assert.DoesNotContain(a.List(), x => x.Name == m.Name);
        }
    
        [Fact]
        public void T9_ApprovalStepAtRunTime()
        {
            IApprovalsService a = Service(l => l.ApprovalServices);
            ApprovalsEditModel m = a.Edit(null);
            m.Name = Unique("T9 approvers");
            m.Type = "0";
            m.ApproverList = a.AddAccountOrRole(new List<ApproversList>(), AdminID, "Account");
            Assert.True(a.Save(m));
            // The flow's approval step uses the template just saved, found again by its unique
            // name.
            Flow f = NewFlow("T9", a.List().Single(x => x.Name == m.Name).ApprovalTemplateID.ToString());
            string name = Unique("T9 request"), app = NewApplication(name, f.ProjectId);

            DBProvider db = DbProviderFactory.Create(WebTrace.Instance);
            // Mails collects the mail sent during the call; Single requires exactly one mail.
            string mail = Assert.Single(Mails(() =>
                Assert.True(WorkflowHelper.AdvanceWorkflowStep(db, app, f.PhaseId, f.DataStepId, AdminID, 1))));   // on to the approval step: it starts, the approver gets the mail
            AMS_ApplicationItem step = AMS_ApplicationItem.WFMinor_For_Application(db, app, f.WorkStepId);
            Assert.Contains("Subject: Request " + name + " - Approval Needed", mail);
            // The approve and reject links both carry the id of the approval step's application
            // item.
            Assert.Contains("<a href=\"http://127.0.0.1:8080/ASPX/ApprovalEmail.aspx?ApprovalStatus=Approved&ApplicationItemID=" + step.ApplicationItemID, mail);
            Assert.Contains("<a href=\"http://127.0.0.1:8080/ASPX/ApprovalEmail.aspx?ApprovalStatus=Rejected&ApplicationItemID=" + step.ApplicationItemID, mail);
            Assert.Contains("<a href=\"http://127.0.0.1:8080/aspx/emailresponse.aspx?ATTYPE=204&APPID=" + app + "&IID=0\">Workflow Progress</a>", mail);
            ApplicationItemApproval approval = ApplicationItemApproval.Instance_By_ApplicationItem(db, step.ApplicationItemID);
            Assert.NotNull(approval);
            // Right after the step starts there is exactly one approver, the admin account.
            ApplicationItemApprover first = ApplicationItemApprover.Instance_By_ApplicationItemApproval(db, approval.ApplicationItemApprovalID).Cast<ApplicationItemApprover>().Single();
            Assert.Equal(AdminID, first.PersonID_);

            string jdoe = Guid.NewGuid().ToString();
            // The person is inserted directly. The user name carries the first four characters of
            // the new id so that it stays unique across runs.
            Exec("INSERT INTO ams_person (PersonID, UserName, FName, LName, CompanyID, email, Disabled, IsGroup) VALUES ('" + jdoe + "', 'jdoe" + jdoe.Substring(0, 4) + "', 'John', 'Doe', '" + SystemCompanyID + "', 'jdoe@wfm.local', 0, 0)");
            Assert.True(Service(l => l.ApprovalServices).AddAccountToApprover(app, f.WorkStepId, jdoe));   // the requester adds an approver
            // The second call for the same person returns false.
            Assert.False(Service(l => l.ApprovalServices).AddAccountToApprover(app, f.WorkStepId, jdoe));   // not twice
            ApplicationItemApprover added = ApplicationItemApprover.Instance_By_ApplicationItemApproval(db, approval.ApplicationItemApprovalID).Cast<ApplicationItemApprover>().Single(x => x.PersonID_ == jdoe);
            Assert.True(added.AddedByRequester);
            // The requester's approver is placed at level 2, after the template's level-1
            // approver.
            Assert.Equal(2, added.Level);

            // a directory user picked by the DN the directory browse lists (as the picker sends it: DN~directory~company) is imported
            DirectoryServiceEdit ds = Service(l => l.DirectoryService).DirectoryServiceEdit(null);
            (ds.DirectoryServiceName, ds.HostName, ds.HostPort, ds.BaseDN, ds.DomainName, ds.AdminUserName, ds.AdminPassword) =
                (Unique("T9 directory"), "127.0.0.1", ldap.Port, DirectoryFixture.BaseDN, "wfm.local", DirectoryFixture.AdminDN, DirectoryFixture.Password);
            Assert.True(Service(l => l.DirectoryService).Save(ds));
            string dir = Service(l => l.DirectoryService).GetDirectoryServices().Single(d => d.DirectoryServiceName == ds.DirectoryServiceName).DirectoryServiceID.ToString();
            // Lists the directory's accounts and picks the single one whose value ends in
            // "\asmith".
            var anna = Service(l => l.AccountsGroupsServices).GetAccountsByDirectoryService(dir, false, true, null).Single(u => u.Value.EndsWith("\\asmith"));
            // The out value is discarded. The returned id is the imported person's PersonID.
            string imported = Service(l => l.ApprovalServices).AddLdapUser(anna.Text + "~" + dir + "~" + SystemCompanyID, anna.Value, true, out _);
            // The imported person keeps the distinguished name from the directory.
            Assert.Equal("CN=Anna Smith,OU=Users,DC=wfm,DC=local", AdminStudio.Data.RelationalObjects.Person.Instance(db, imported)?.DistinguishedName);
            // Once imported, the directory user can be added as an approver like any other
            // account.
            Assert.True(Service(l => l.ApprovalServices).AddAccountToApprover(app, f.WorkStepId, imported));
        }
    }
}
