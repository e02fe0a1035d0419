/*
 * Checks that subscribers receive notification mails when a request's status is saved and when its
 * data change after acceptance. The test names the request Acrobat Reader, adds a watcher person
 * with its own address, overrides the request's notifications and subscribes both the admin and
 * the watcher at request level. It then sets both event flags for each subscriber. Mails runs the
 * status save and the two submissions and returns the texts of the mails built from the two named
 * templates. Each expected mail has to carry both addresses in its To line, with the subject and
 * body naming the request.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using AdminStudio.Data;
using AdminStudio.Mail;
using AdminStudio.Trace;
using AdminStudio.Workflow;
using WFM.Data.ViewModels;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Requests
{
    /// <summary>Request notifications as the program sends them: a subscriber of a request's status and data changes gets the mails web.config names
    /// (AMSEmailer, AMSTemplateEmailer, AMSTokenHelper) when the request's status is saved and when its data change after acceptance.</summary>
    [Collection("Database")]
    public class NotificationMailTests
    {
        public NotificationMailTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void R13_NotificationMail_StatusAndDataChangesMailTheSubscriber()
        {
            string app = NewApplication();
            // The name item gives the request the name Acrobat Reader that the status mail's
            // subject and body show.
            Exec("UPDATE ams_applicationitem SET DataText = 'Acrobat Reader' WHERE ApplicationID = '" + app + "' AND ItemID = '" + NameItem + "'");
            // The Guid-derived name keeps the watcher unique; its email is the address the To line
            // must contain.
            string watcher = Guid.NewGuid().ToString(), mail = "w" + watcher.Substring(0, 6) + "@wfm.local";
            Exec("INSERT INTO ams_person (PersonID, UserName, CompanyID, email, Disabled, IsGroup, IsAutoImported) VALUES ('" + watcher + "', '" + mail + "', '" + SystemCompanyID + "', '" + mail + "', 0, 0, 0)");
            var wf = Service(l => l.Workflows);
            // The override comes first; the subscriptions below are made on the request's own
            // notification list, as R8 also does.
            wf.OverrideNotifications(app, true);
            foreach (string person in new[] { AdminID, watcher })
                wf.InsertNotificationforUser(new WorkflowObjectNotification { ApplicationId = app, Id = app, NodeType = "R", SubscriberType = "1", PersonID = person, companyId = SystemCompanyID });
            // Rows named Role are the company's roles; the rest are the person subscribers, and
            // each of them gets an entry with EventType 3, both flags set.
            var subscribers = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompanyID).WorkflowRootNotifications.Where(r => r.CompanyName != "Role").Select(r => "{\"RoleId\":\"" + r.RoleId + "\",\"EventType\":3}");
            wf.UpdateWorkflowNotifications(app, "[" + string.Join(",", subscribers) + "]");   // flags: 1 status changed, 2 data changed

            // Mails runs the action and keeps only the mails made from the template names passed
            // after it.
            string[] mails = Mails(() =>
            {
                WFProperties props = wf.GetAppProperties(app, Admin);
                // The new status value differs from the saved one, which is what triggers the
                // status mail.
                props.Status = "2";
                wf.SaveAppProperties(props, Admin);

                var submission = new DataSubmission(DbProviderFactory.Create(WebTrace.Instance), app);
                DataSet data = submission.GetApplicationDataSet();
                // The first submission accepts the request; a data change only mails once the
                // request has been accepted.
                submission.SubmitApplicationRequestEx(data, AdminID, true);   // submitted and accepted
                bool conditions = false;
                // UpdateRecord finds the name item's ApplicationItemID in the data set and sets
                // the new name; the conditions flag it returns is not checked.
                submission.UpdateRecord(data, data.Tables["AMS_ApplicationItem"].Select("ItemID = '" + NameItem + "'").Single()["ApplicationItemID"].ToString(), AdminID, "Acrobat Reader 12", ref conditions);
                submission.SubmitApplicationRequestEx(data, AdminID, true);   // its data changed
            }, "ApplicationStatusChangedTemplate", "DataChangedTemplate");

            // Group 1 of the multiline match is the text after "To: " on its own line.
            Func<string, string> to = m => Regex.Match(m, "^To: (.*)$", RegexOptions.Multiline).Groups[1].Value;   // one mail to both subscribers, in either order
            Assert.Contains(mails, m => to(m).Contains("admin@localhost") && to(m).Contains(mail) && m.Contains("Subject: Request Acrobat Reader status changed") && m.Contains("The status of request Acrobat Reader has changed."));
            Assert.Contains(mails, m => to(m).Contains("admin@localhost") && to(m).Contains(mail) && m.Contains("Subject: Data of request Acrobat Reader 12 changed") && m.Contains("The data of request Acrobat Reader 12 has changed."));
            Assert.Equal("Unknown Field", new AMSTokenHelper(DbProviderFactory.Create(WebTrace.Instance), app).ReplaceTokens("%%#Unknown Field#%%"));   // a token naming no data item
        }
    }
}
