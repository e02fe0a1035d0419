/*
 * Runs jobs on IWorkFlowService against a fresh request made on the seeded project. Each test
 * calls NewApplication, so no test sees another's documents, subscriptions or contacts. Documents
 * are added and versioned, the share's folders are read, notification subscriptions are overridden
 * and updated, renames and notification changes are audited, and contacts and company links are
 * stored. Several checks read rows written with Exec directly, so they test what the service reads
 * back rather than what it wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.Web;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Requests
{
    /// <summary>Jobs on a request made on the seeded project, through IBLogic as the web application joins it.</summary>
    [Collection("Database")]
    public class RequestJobTests
    {
        public RequestJobTests(DatabaseFixture db) { Use(db); }

        /// <summary>
        /// Each call gets the service through Service.
        /// </summary>
        IWorkFlowService Workflows() => Service(l => l.Workflows);

        [Fact]
        public void R7_RequestDocumentsAndFiles_UploadVersionListDeleteAndTheShare()
        {
            string app = NewApplication();
            var wf = Workflows();
            Assert.False(wf.IsDocumentExists("spec.txt", app));
            // With false the file is added as a new document, and the result is keyed by its file
            // name.
            var added = wf.UpdateDocuments(new[] { new UploadedFile("spec.txt", "text/plain", Encoding.UTF8.GetBytes("v1")) }, app, false).Single();
            Assert.Equal("spec.txt", added.Key);
            // With true the same name becomes a new version of the existing document, so
            // FileVersion goes from 1 to 2.
            wf.UpdateDocuments(new[] { new UploadedFile("spec.txt", "text/plain", Encoding.UTF8.GetBytes("v2!")) }, app, true);

            // The existence check ignores case: SPEC.TXT finds spec.txt.
            Assert.True(wf.IsDocumentExists("SPEC.TXT", app));
            DocumentList doc = wf.GetApplicatinDocuments(app).Single();
            Assert.Equal(2, doc.FileVersion);
            Assert.Equal("admin", doc.UploadedBy);
            Assert.Equal("v2!", Encoding.UTF8.GetString(wf.GetDocumentById(doc.DocumentID).FileContent));
            // The previous version keeps its own DocumentID and content, so v1 can still be read
            // after v2 replaced it.
            DocumentList old = wf.GetPreviousVersions(app, doc.DocumentID).Single();
            Assert.Equal(1, old.FileVersion);
            Assert.Equal("v1", Encoding.UTF8.GetString(wf.GetDocumentById(old.DocumentID).FileContent));

            // Deleting the current document returns 1 and also removes the older version, which
            // then reads as null.
            Assert.Equal(1, wf.DeleteDocument(doc.DocumentID));
            Assert.Empty(wf.GetApplicatinDocuments(app));
            Assert.Null(wf.GetDocumentById(old.DocumentID));

            // the request's files on the share: the downloadable ones in its folder, the uploaded ones as recorded
            InRequest(() => WithFileShare(root =>
            {
                // The download folder holds nothing until a file is written into it.
                Assert.Empty(wf.GetDownLoadableFiles(app));
                string folder = wf.GetApplicationDownloadbleFileLocation(app);
                Assert.StartsWith(Path.Combine(root, "AMS_SYSTEM", "Contoso"), folder);   // the servicer's folder of the request's (project's) company
                File.WriteAllText(Path.Combine(folder, "package.msi"), "msi");
                WFUploadFileList file = wf.GetDownLoadableFiles(app).Single();
                Assert.Equal("package.msi", file.ServerFileName);
                // FileSize is the byte count as text: the content "msi" is 3 bytes.
                Assert.Equal("3", file.FileSize);
                // The name filter "setup" does not match package.msi, so the list is empty.
                Assert.Empty(wf.GetDownLoadableFiles(app, "setup"));

                string uploaded = Path.Combine(root, "setup.exe");
                File.WriteAllText(uploaded, "exe!");
                // Uploaded files are read from AMS_UploadedFiles rows, not from a folder; the C#
                // literal puts two backslashes into the SQL text.
                Exec("INSERT INTO AMS_UploadedFiles (ApplicationId, CLIENTFILEPATH, FILESIZE, FILETYPE, ServerFilePath, STATUS, UPLOADDATE, USERID) VALUES ('" +
                    app + "', 'C:\\\\setup.exe', 4, " + (int)AdminStudio.Global.AMS_ENUM.FILE_TYPE.Deployment + ", '" + uploaded + "', 1, UTC_TIMESTAMP(), '" + AdminID + "')");
                // ServerFileName is the file name of the recorded ServerFilePath.
                Assert.Equal("setup.exe", wf.GetUploadedFiles(app).Single().ServerFileName);
            }));
        }

        [Fact]
        public void R8_NotificationSubscriptions_SubscribeOverrideAndUpdate()
        {
            string app = NewApplication();
            var wf = Workflows();
            Notifications n = wf.GetWorkflowNotifications(app, null, "R", app, null);
            // The companies come in the order system company, then customer.
            Assert.Equal(new[] { SystemCompanyID, Customer }, n.Companies.Select(c => c.Value));
            // Workflow steps appear in the navigation with node type S.
            Assert.Contains(n.WorkflowNavigation, w => w.ItemName == "Package Application" && w.NodeType == "S");
            Assert.False(n.IsNotificationOverridden);

            wf.OverrideNotifications(app, true);
            // InsertNotificationforUser returns true once the request's notifications are
            // overridden.
            Assert.True(wf.InsertNotificationforUser(new WorkflowObjectNotification { ApplicationId = app, Id = app, NodeType = "R", SubscriberType = "1", PersonID = AdminID, companyId = SystemCompanyID }));
            n = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompanyID);
            Assert.True(n.IsNotificationOverridden);
            TemplateRootNotification admin = n.WorkflowRootNotifications.Single(r => r.CompanyName != "Role");   // the person next to the company's roles
            // A new subscriber starts with EventType 0, no events.
            Assert.Equal(0, admin.EventType);

            // The update takes a JSON array of RoleId and EventType pairs; 3 sets both flags.
            Assert.True(wf.UpdateWorkflowNotifications(app, "[{\"RoleId\":\"" + admin.RoleId + "\",\"EventType\":3}]"));
            admin = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompanyID).WorkflowRootNotifications.Single(r => r.RoleId == admin.RoleId);
            Assert.Equal(3, admin.EventType);
        }

        [Fact]
        public void R12_AuditTrail_RenameAndNotificationChangesAreRecorded()
        {
            string app = NewApplication("Audit " + Guid.NewGuid().ToString("N").Substring(0, 6));
            var wf = Workflows();
            WFProperties props = wf.GetAppProperties(app, Admin);
            string oldName = props.ApplicationName;
            props.ApplicationName = oldName + " v2";
            wf.SaveAppProperties(props, Admin);
            // A rename is audited with code 305, old and new names joined by '|', for example
            // "Audit 1a2b3c|Audit 1a2b3c v2".
            Assert.Equal(oldName + "|" + oldName + " v2", Scalar("SELECT CONCAT(OldValue, '|', NewValue) FROM AMS_AuditTrail WHERE ApplicationID = '" + app + "' AND AuditTypeCode = 305"));

            wf.OverrideNotifications(app, true);
            wf.InsertNotificationforUser(new WorkflowObjectNotification { ApplicationId = app, Id = app, NodeType = "R", SubscriberType = "1", PersonID = AdminID, companyId = SystemCompanyID });
            string subscriber = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompanyID).WorkflowRootNotifications.Single(r => r.CompanyName != "Role").RoleId;
            wf.UpdateWorkflowNotifications(app, "[{\"RoleId\":\"" + subscriber + "\",\"EventType\":1}]");
            // The update is audited once under the subscriber's RoleId; Convert.ToInt64 accepts
            // whatever numeric type the provider returns for COUNT.
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM AMS_AuditTrail WHERE AuditTablePK = '" + subscriber + "' AND ChangedBy = '" + AdminID + "' AND Comment = 'General Application Notifications Updated'")));
        }

        [Fact]
        public void R9_WorkflowContacts_AddFindUpdateAndCompanyLinks()
        {
            string app = NewApplication();
            var wf = Workflows();
            var contact = new WFContact { Name = "Jane Roe", Email = "jroe@wfm.local", Phone = "1", Mobile = "2", Username = "jroe", CompanyId = SystemCompanyID, ApplicationId = app, ApplicationItemId = NameItem };
            // A new contact gets a positive ID.
            int id = wf.AddWFContact(contact);
            Assert.True(id > 0);
            Assert.Equal(id, wf.AddWFContact(contact));   // the same contact is found, not added twice
            // A blank name returns 0, and no contact is added.
            Assert.Equal(0, wf.AddWFContact(new WFContact { Name = " " }));
            // The search matches the name's start "Jane" within the company.
            Assert.Equal(id, wf.SearchWFContacts(SystemCompanyID, "Jane").Single().Id);

            // UpdateWFContact needs the ID returned by AddWFContact to find the row.
            contact.Id = id; contact.Email = "jane.roe@wfm.local";
            wf.UpdateWFContact(contact);
            Assert.Equal("jane.roe@wfm.local", wf.GetWFContact(id).Single().Email);

            // The link is inserted directly, so GetCompanyLinks is tested on what it reads from
            // the table.
            Exec("INSERT INTO AMS_CustomWorkFlowLink (CompanyID, LinkText, LinkUrl, LinkTarget, LinkParameter, ActionName, ControllName) VALUES ('" + SystemCompanyID + "', 'Wiki', 'http://wiki', '_blank', 'id', 'Index', 'Home')");
            Assert.Equal("http://wiki", wf.GetCompanyLinks(SystemCompanyID).Single(l => l.LinkText == "Wiki").LinkUrl);
        }
    }
}
