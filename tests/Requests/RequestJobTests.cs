using System;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.Web;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Requests.JobHost;

namespace WFM.Tests.Requests
{
    /// <summary>Jobs R7-R9 and R12 on a request made on the seeded project, through IBLogic as the web application joins it.</summary>
    [Collection("Database")]
    public class RequestJobTests
    {
        readonly DatabaseFixture db;
        public RequestJobTests(DatabaseFixture db) { this.db = db; Use(db); }

        IWorkFlowService Workflows() => NewRequest().Workflows.As(AdminUser());

        [Fact]
        public void R7_RequestDocuments_UploadVersionListAndDelete()
        {
            string app = NewApplication();
            var wf = Workflows();
            Assert.False(wf.IsDocumentExists("spec.txt", app));
            var added = wf.UpdateDocuments(new[] { new UploadedFile("spec.txt", "text/plain", Encoding.UTF8.GetBytes("v1")) }, app, false).Single();
            Assert.Equal("spec.txt", added.Key);
            wf.UpdateDocuments(new[] { new UploadedFile("spec.txt", "text/plain", Encoding.UTF8.GetBytes("v2!")) }, app, true);

            Assert.True(wf.IsDocumentExists("SPEC.TXT", app));
            DocumentList doc = wf.GetApplicatinDocuments(app).Single();
            Assert.Equal(2, doc.FileVersion);
            Assert.Equal("admin", doc.UploadedBy);
            Assert.Equal("v2!", Encoding.UTF8.GetString(wf.GetDocumentById(doc.DocumentID).FileContent));
            DocumentList old = wf.GetPreviousVersions(app, doc.DocumentID).Single();
            Assert.Equal(1, old.FileVersion);
            Assert.Equal("v1", Encoding.UTF8.GetString(wf.GetDocumentById(old.DocumentID).FileContent));

            Assert.Equal(1, wf.DeleteDocument(doc.DocumentID));
            Assert.Empty(wf.GetApplicatinDocuments(app));
            Assert.Null(wf.GetDocumentById(old.DocumentID));
        }

        [Fact]
        public void R7_RequestFiles_DownloadableAndUploadedFilesOnTheShare()
        {
            string app = NewApplication();
            var wf = Workflows();
            InRequestWithFileShare(root =>
            {
                Assert.Empty(wf.GetDownLoadableFiles(app));
                string folder = wf.GetApplicationDownloadbleFileLocation(app);
                Assert.StartsWith(root, folder);
                File.WriteAllText(Path.Combine(folder, "package.msi"), "msi");
                WFUploadFileList file = wf.GetDownLoadableFiles(app).Single();
                Assert.Equal("package.msi", file.ServerFileName);
                Assert.Equal("3", file.FileSize);
                Assert.Empty(wf.GetDownLoadableFiles(app, "setup"));

                string uploaded = Path.Combine(root, "setup.exe");
                File.WriteAllText(uploaded, "exe!");
                Exec(db, "INSERT INTO AMS_UploadedFiles (ApplicationId, CLIENTFILEPATH, FILESIZE, FILETYPE, ServerFilePath, STATUS, UPLOADDATE, USERID) VALUES ('" +
                    app + "', 'C:\\\\setup.exe', 4, " + (int)AdminStudio.Global.AMS_ENUM.FILE_TYPE.Deployment + ", '" + uploaded + "', 1, UTC_TIMESTAMP(), '" + Admin + "')");
                Assert.Equal("setup.exe", wf.GetUploadedFiles(app).Single().ServerFileName);
            });
        }

        [Fact]
        public void R8_NotificationSubscriptions_SubscribeOverrideAndUpdate()
        {
            string app = NewApplication();
            var wf = Workflows();
            Notifications n = wf.GetWorkflowNotifications(app, null, "R", app, null);
            Assert.Equal(new[] { SystemCompany, Customer }, n.Companies.Select(c => c.Value));
            Assert.Contains(n.WorkflowNavigation, w => w.ItemName == "Package Application" && w.NodeType == "S");
            Assert.False(n.IsNotificationOverridden);

            wf.OverrideNotifications(app, true);
            Assert.True(wf.InsertNotificationforUser(new WorkflowObjectNotification { ApplicationId = app, Id = app, NodeType = "R", SubscriberType = "1", PersonID = Admin, companyId = SystemCompany }));
            n = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompany);
            Assert.True(n.IsNotificationOverridden);
            TemplateRootNotification admin = n.WorkflowRootNotifications.Single(r => r.CompanyName != "Role");   // the person next to the company's roles
            Assert.Equal(0, admin.EventType);

            Assert.True(wf.UpdateWorkflowNotifications(app, "[{\"RoleId\":\"" + admin.RoleId + "\",\"EventType\":3}]"));
            admin = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompany).WorkflowRootNotifications.Single(r => r.RoleId == admin.RoleId);
            Assert.Equal(3, admin.EventType);
        }

        [Fact]
        public void R12_AuditTrail_RenameAndNotificationChangesAreRecorded()
        {
            string app = NewApplication("Audit " + Guid.NewGuid().ToString("N").Substring(0, 6));
            var wf = Workflows();
            WFProperties props = wf.GetAppProperties(app, AdminUser());
            string oldName = props.ApplicationName;
            props.ApplicationName = oldName + " v2";
            wf.SaveAppProperties(props, AdminUser());
            Assert.Equal(oldName + "|" + oldName + " v2", Scalar(db, "SELECT CONCAT(OldValue, '|', NewValue) FROM AMS_AuditTrail WHERE ApplicationID = '" + app + "' AND AuditTypeCode = 305"));

            wf.OverrideNotifications(app, true);
            wf.InsertNotificationforUser(new WorkflowObjectNotification { ApplicationId = app, Id = app, NodeType = "R", SubscriberType = "1", PersonID = Admin, companyId = SystemCompany });
            string subscriber = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompany).WorkflowRootNotifications.Single(r => r.CompanyName != "Role").RoleId;
            wf.UpdateWorkflowNotifications(app, "[{\"RoleId\":\"" + subscriber + "\",\"EventType\":1}]");
            Assert.Equal(1L, Convert.ToInt64(Scalar(db, "SELECT COUNT(*) FROM AMS_AuditTrail WHERE AuditTablePK = '" + subscriber + "' AND ChangedBy = '" + Admin + "' AND Comment = 'General Application Notifications Updated'")));
        }

        [Fact]
        public void R9_WorkflowContacts_AddFindUpdateAndCompanyLinks()
        {
            string app = NewApplication();
            var wf = Workflows();
            var contact = new WFContact { Name = "Jane Roe", Email = "jroe@wfm.local", Phone = "1", Mobile = "2", Username = "jroe", CompanyId = SystemCompany, ApplicationId = app, ApplicationItemId = NameItem };
            int id = wf.AddWFContact(contact);
            Assert.True(id > 0);
            Assert.Equal(id, wf.AddWFContact(contact));   // the same contact is found, not added twice
            Assert.Equal(0, wf.AddWFContact(new WFContact { Name = " " }));
            Assert.Equal(id, wf.SearchWFContacts(SystemCompany, "Jane").Single().Id);

            contact.Id = id; contact.Email = "jane.roe@wfm.local";
            wf.UpdateWFContact(contact);
            Assert.Equal("jane.roe@wfm.local", wf.GetWFContact(id).Single().Email);

            Exec(db, "INSERT INTO AMS_CustomWorkFlowLink (CompanyID, LinkText, LinkUrl, LinkTarget, LinkParameter, ActionName, ControllName) VALUES ('" + SystemCompany + "', 'Wiki', 'http://wiki', '_blank', 'id', 'Index', 'Home')");
            Assert.Equal("http://wiki", wf.GetCompanyLinks(SystemCompany).Single(l => l.LinkText == "Wiki").LinkUrl);
        }
    }
}
