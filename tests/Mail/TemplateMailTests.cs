using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Reflection;
using AdminStudio.Data;
using AdminStudio.Mail;
using AdminStudio.Trace;
using WFM.Stubs.Smtp;
using WFM.Tests.Infrastructure;
using WFM.Tests.SignIn;
using Xunit;

namespace WFM.Tests.Mail
{
    /// <summary>Notification mail (job R13): a database template, its %%#token#%% replaced from the request, sent over SMTP
    /// to the pickup stand-in, which leaves it as an .eml file.</summary>
    [Collection("Database")]
    public class TemplateMailTests
    {
        const string Admin = "00000000-0000-0000-0000-000000000003";
        readonly DatabaseFixture db;
        public TemplateMailTests(DatabaseFixture db) { this.db = db; TestHost.UseDatabase(db); }

        void Exec(string sql)
        {
            using (var c = db.Open())
            using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
        }

        [Fact]
        public void R13_TemplateMail_ReplacesTokensAndLandsInPickupDirectory()
        {
            string app = Guid.NewGuid().ToString(), item = Guid.NewGuid().ToString(), template = "Issue Created " + app;
            Exec("INSERT INTO ams_emailtemplates (ID, EmailTemplateName, EmailTemplateSubject, Notification) VALUES ('" + Guid.NewGuid() +
                 "', '" + template + "', 'New issue on %%#Package Name#%%', '<p>Package: %%#Package Name#%% (%%#Unknown Field#%%)</p>')");
            Exec("INSERT INTO ams_dataminoritemtpl (DataMinorItemID, DataMinorItemDesc, DataType) VALUES ('" + item + "', 'Package Name', 1)");
            Exec("INSERT INTO ams_applicationitem (ApplicationItemID, ApplicationID, ItemID, DataText) VALUES ('" + Guid.NewGuid() + "', '" + app + "', '" + item + "', 'Acrobat Reader 11')");

            DBProvider provider = DbProviderFactory.Create(WebTrace.Instance);
            var emailer = new AMSTemplateEmailer(provider, Admin);
            Tuple<string, string> content = emailer.GetTemplateContent(template);
            var tokens = new AMSTokenHelper(provider, app);
            string subject = tokens.ReplaceTokens(content.Item2), body = tokens.ReplaceTokens(content.Item1);
            Assert.Equal("New issue on Acrobat Reader 11", subject);
            Assert.Equal("<p>Package: Acrobat Reader 11 (Unknown Field)</p>", body);

            string pickup = Path.Combine(Path.GetTempPath(), "wfm-pickup-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            using (var smtp = new PickupSmtpServer(0, pickup))
            {
                // What web.config's <appSettings AMSSMTPServer> and <smtp><network host port> give the web application.
                typeof(AMSTemplateEmailer).GetField("mstrSMTPServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(emailer, "127.0.0.1");
                var section = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                section.Network.Port = smtp.Port;

                emailer.SendEmail("wfm@localhost", "jdoe@wfm.local;asmith@wfm.local", subject, body, true);

                string[] mails = Directory.GetFiles(pickup, "*.eml");
                Assert.Single(mails);
                string mail = File.ReadAllText(mails[0]);
                Assert.Contains("Subject: New issue on Acrobat Reader 11", mail);
                Assert.Contains("jdoe@wfm.local", mail);
                Assert.Contains("asmith@wfm.local", mail);
            }
            Directory.Delete(pickup, true);
        }
    }
}
