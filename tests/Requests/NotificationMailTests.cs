using System;
using System.Data;
using System.Linq;
using AdminStudio.Data;
using AdminStudio.Mail;
using AdminStudio.Trace;
using AdminStudio.Workflow;
using WFM.Data.ViewModels;
using WFM.Tests.Infrastructure;
using WFM.Tests.SignIn;
using Xunit;
using static WFM.Tests.Requests.JobHost;

namespace WFM.Tests.Requests
{
    /// <summary>Job R13 as the program sends it: a subscriber of a request's status and data changes gets the mails web.config names
    /// (AMSEmailer, AMSTemplateEmailer, AMSTokenHelper) when the request's status is saved and when its data change after acceptance.</summary>
    [Collection("Database")]
    public class NotificationMailTests
    {
        readonly DatabaseFixture db;
        public NotificationMailTests(DatabaseFixture db) { this.db = db; Use(db); }

        [Fact]
        public void R13_NotificationMail_StatusAndDataChangesMailTheSubscriber()
        {
            string app = NewApplication();
            Exec(db, "UPDATE ams_applicationitem SET DataText = 'Acrobat Reader' WHERE ApplicationID = '" + app + "' AND ItemID = '" + NameItem + "'");
            string watcher = Guid.NewGuid().ToString(), mail = "w" + watcher.Substring(0, 6) + "@wfm.local";
            Exec(db, "INSERT INTO ams_person (PersonID, UserName, CompanyID, email, Disabled, IsGroup, IsAutoImported) VALUES ('" + watcher + "', '" + mail + "', '" + SystemCompany + "', '" + mail + "', 0, 0, 0)");
            var wf = NewRequest().Workflows.As(AdminUser());
            wf.OverrideNotifications(app, true);
            foreach (string person in new[] { Admin, watcher })
                wf.InsertNotificationforUser(new WorkflowObjectNotification { ApplicationId = app, Id = app, NodeType = "R", SubscriberType = "1", PersonID = person, companyId = SystemCompany });
            var subscribers = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompany).WorkflowRootNotifications.Where(r => r.CompanyName != "Role").Select(r => "{\"RoleId\":\"" + r.RoleId + "\",\"EventType\":3}");
            wf.UpdateWorkflowNotifications(app, "[" + string.Join(",", subscribers) + "]");   // flags: 1 status changed, 2 data changed

            string[] mails = TestHost.Mails(() =>
            {
                WFProperties props = wf.GetAppProperties(app, AdminUser());
                props.Status = "2";
                wf.SaveAppProperties(props, AdminUser());

                var submission = new DataSubmission(DbProviderFactory.Create(WebTrace.Instance), app);
                DataSet data = submission.GetApplicationDataSet();
                submission.SubmitApplicationRequestEx(data, Admin, true);   // submitted and accepted
                bool conditions = false;
                submission.UpdateRecord(data, data.Tables["AMS_ApplicationItem"].Select("ItemID = '" + NameItem + "'").Single()["ApplicationItemID"].ToString(), Admin, "Acrobat Reader 12", ref conditions);
                submission.SubmitApplicationRequestEx(data, Admin, true);   // its data changed
            }, "ApplicationStatusChangedTemplate", "DataChangedTemplate");

            Assert.Contains(mails, m => m.Contains("To: admin@localhost") && m.Contains(mail) && m.Contains("Subject: Request Acrobat Reader status changed") && m.Contains("The status of request Acrobat Reader has changed."));   // one mail to both
            Assert.Contains(mails, m => m.Contains("To: admin@localhost") && m.Contains("Subject: Data of request Acrobat Reader 12 changed") && m.Contains("The data of request Acrobat Reader 12 has changed."));
            Assert.Equal("Unknown Field", new AMSTokenHelper(DbProviderFactory.Create(WebTrace.Instance), app).ReplaceTokens("%%#Unknown Field#%%"));   // a token naming no data item
        }
    }
}
