using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Reflection;
using WFM.Data.ViewModels;
using WFM.Stubs.Smtp;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Requests.JobHost;

namespace WFM.Tests.Requests
{
    /// <summary>Job R13 as the program sends it: a subscriber of a request's status changes gets the status-change mail
    /// (AMSEmailer, AMSTemplateEmailer, AMSTokenHelper) when the request's status is saved.</summary>
    [Collection("Database")]
    public class NotificationMailTests
    {
        readonly DatabaseFixture db;
        public NotificationMailTests(DatabaseFixture db) { this.db = db; Use(db); }

        [Fact]
        public void R13_NotificationMail_StatusChangeMailsTheSubscriber()
        {
            string app = NewApplication(), template = "Status changed " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Exec(db, "INSERT INTO ams_emailtemplates (ID, EmailTemplateName, EmailTemplateSubject, Notification) VALUES (UUID(), '" + template + "', 'Request status changed', '<p>%%#Application Name#%% has a new status</p>')");
            Exec(db, "UPDATE ams_applicationitem SET DataText = 'Acrobat Reader' WHERE ApplicationID = '" + app + "' AND ItemID = '" + NameItem + "'");
            var wf = NewRequest().Workflows.As(AdminUser());
            wf.OverrideNotifications(app, true);
            wf.InsertNotificationforUser(new WorkflowObjectNotification { ApplicationId = app, Id = app, NodeType = "R", SubscriberType = "1", PersonID = Admin, companyId = SystemCompany });
            string subscriber = wf.GetWorkflowNotifications(app, null, "R", app, SystemCompany).WorkflowRootNotifications.Single(r => r.CompanyName != "Role").RoleId;
            wf.UpdateWorkflowNotifications(app, "[{\"RoleId\":\"" + subscriber + "\",\"EventType\":1}]");   // 1: request status changed

            string pickup = Path.Combine(Path.GetTempPath(), "wfm-pickup-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            NameValueCollection settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            string[] keys = { "ApplicationStatusChangedTemplate", "AMSSMTPServer" };
            string[] previous = keys.Select(k => settings[k]).ToArray();
            settings["ApplicationStatusChangedTemplate"] = template;   // web.config's appSettings in the web application
            settings["AMSSMTPServer"] = "127.0.0.1";
            var section = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            int port = section.Network.Port;
            try
            {
                using (var smtp = new PickupSmtpServer(0, pickup))
                {
                    section.Network.Port = smtp.Port;
                    WFProperties props = wf.GetAppProperties(app, AdminUser());
                    props.Status = "2";
                    wf.SaveAppProperties(props, AdminUser());

                    string mail = File.ReadAllText(Directory.GetFiles(pickup, "*.eml").Single());
                    Assert.Contains("Request status changed", mail);
                    Assert.Contains("admin@localhost", mail);
                    Assert.Contains("Acrobat Reader has a new status", mail);
                }
            }
            finally
            {
                section.Network.Port = port;
                for (int i = 0; i < keys.Length; i++) settings[keys[i]] = previous[i];
                if (Directory.Exists(pickup)) Directory.Delete(pickup, true);
            }
        }
    }
}
