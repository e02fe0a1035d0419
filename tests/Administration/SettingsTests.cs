/*
 * Exercises the admin settings services: external email addresses, email templates, request status
 * values, grid layouts, notifications, the SLA calendar, external data sources and time off. Each
 * test adds its own data under names from Unique, checks that duplicates are refused, reads the
 * data back, edits it and deletes it. Rows the services depend on are inserted with Exec. The
 * calendar test restores the previous settings in a finally block, because the calendar is one
 * shared record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Administration
{
    /// <summary>System settings pages: email addresses and templates, request status values, grid layouts, notifications.</summary>
    [Collection("Database")]
    public class SettingsTests
    {
        /// <summary>
        /// Passes the collection's database fixture to TestHost.Use.
        /// </summary>
        public SettingsTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void A11_EmailAddressesAndTemplates_AddEditDelete()
        {
            string mail = Unique("helpdesk") + "@contoso.example";
            Assert.True(Service(l => l.EmailAddressService).Save(new EmailAddressEdit { ExternalEmailAddress = mail }));
            // A second address with the same text is refused.
            Assert.False(Service(l => l.EmailAddressService).Save(new EmailAddressEdit { ExternalEmailAddress = mail }));   // duplicate
            Guid id = Service(l => l.EmailAddressService).GetEmailAddress().Single(a => a.ExternalEmailAddress == mail).ExternalEmailId;
            EmailAddressEdit address = Service(l => l.EmailAddressService).Edit(id.ToString());
            // Edit fills OldEmailAddress with the stored value, next to the editable one.
            Assert.Equal((mail, mail), (address.ExternalEmailAddress, address.OldEmailAddress));
            address.ExternalEmailAddress = "servicedesk@contoso.example";
            // Saving the loaded model, with its id, updates the row instead of adding one.
            Assert.True(Service(l => l.EmailAddressService).Save(address));
            Assert.True(Service(l => l.EmailAddressService).Delete(address));
            Assert.DoesNotContain(Service(l => l.EmailAddressService).GetEmailAddress(), a => a.ExternalEmailId == id);

            string tname = Unique("Step done");
            IEmailTemplateService templates = Service(l => l.EmailTemplateService);
            // The subject keeps its %%#RequestName#%% placeholder as plain text.
            Assert.True(templates.SaveEmailTemplate(new EmailTemplateEdit { EmailTemplateName = tname, EmailtemplateSubject = "%%#RequestName#%% done", BodyContent = "<p>Done</p>" }));
            // The same template name is refused, even with nothing else set.
            Assert.False(Service(l => l.EmailTemplateService).SaveEmailTemplate(new EmailTemplateEdit { EmailTemplateName = tname }));
            string tid = Service(l => l.EmailTemplateService).GetEmailTemplates().Single(t => t.Text == tname).Value;
            EmailTemplateEdit edit = Service(l => l.EmailTemplateService).EmailTemplateEdit(tid);
            // A new template is not yet used by any step.
            Assert.Equal(("%%#RequestName#%% done", "<p>Done</p>", false), (edit.EmailtemplateSubject, edit.BodyContent, edit.IsEmailTemplateUsed));
            edit.Remarks = "used by packaging";
            // Resaving the loaded template updates it; Remarks shows in the template list.
            Assert.True(Service(l => l.EmailTemplateService).SaveEmailTemplate(edit));
            Assert.Equal("used by packaging", Service(l => l.EmailTemplateService).GetEmailTemplateList().Single(t => t.id.Equals(tid, StringComparison.OrdinalIgnoreCase)).Remarks);
            Assert.True(Service(l => l.EmailTemplateService).DeleteEmailTemplate(tid));
            Assert.Empty(Service(l => l.EmailTemplateService).GetEmailTemplates().Where(t => t.Text == tname));
        }

        [Fact]
        public void EmailTemplate_UsedByAStepIsNotDeleted()
        {
            string tname = Unique("Rollback");
            Assert.True(Service(l => l.EmailTemplateService).SaveEmailTemplate(new EmailTemplateEdit { EmailTemplateName = tname, EmailtemplateSubject = "s", BodyContent = "b" }));
            string tid = Service(l => l.EmailTemplateService).GetEmailTemplates().Single(t => t.Text == tname).Value;
            // A workflow step row that uses the template as its rollback email.
            Exec("INSERT INTO ams_wfminoritemtpl (WFMinorItemID, EmailTemplateIdRollback) VALUES (UUID(), '" + tid + "')");
            Assert.True(Service(l => l.EmailTemplateService).EmailTemplateEdit(tid).IsEmailTemplateUsed);
            // Because a step uses it, the delete is refused.
            Assert.False(Service(l => l.EmailTemplateService).DeleteEmailTemplate(tid));
        }

        [Fact]
        public void A12_WorkflowStatusValues_AddEditDeleteMovesRequests()
        {
            IWorkflowStatusService statuses = Service(l => l.WorkflowStatusService);
            // Edit(null) gives an empty model for a new status.
            WorkflowStatusEdit added = statuses.Edit(null);
            string sname = Unique("On hold");
            added.StatusName = sname;
            added.Description = "Waiting for the vendor";
            Assert.True(statuses.Save(added));
            // StatusId -1 with a name already in use is refused.
            Assert.False(Service(l => l.WorkflowStatusService).Save(new WorkflowStatusEdit { StatusId = -1, StatusName = sname, Status = 1 }));
            WorkflowStatusList listed = Service(l => l.WorkflowStatusService).GetWorkflowStatus().Single(s => s.StatusName == sname);
            // Status 1 lists as "Active", and 0 lists as "Inactive" below.
            Assert.Equal("Active", listed.Status);

            WorkflowStatusEdit edit = Service(l => l.WorkflowStatusService).Edit(listed.StatusId.ToString());
            Assert.Equal((sname, sname, "Waiting for the vendor"), (edit.StatusName, edit.OldStatusName, edit.Description));
            edit.StatusName = "Parked";
            edit.Status = 0;
            Assert.True(Service(l => l.WorkflowStatusService).Save(edit));
            // The rename and the move to status 0 are both saved on the same id.
            Assert.Equal("Inactive", Service(l => l.WorkflowStatusService).GetWorkflowStatus().Single(s => s.StatusId == listed.StatusId).Status);

            string app = Guid.NewGuid().ToString();
            // A request held in the status about to be deleted.
            Exec("INSERT INTO ams_application (ApplicationID, ApplicationLName, AppStatusID) VALUES ('" + app + "', 'Parked request', " + listed.StatusId + ")");
            // deleting a status moves its requests to the status given in the model (here: 1, Active)
            Assert.True(Service(l => l.WorkflowStatusService).Delete(new WorkflowStatusEdit { StatusId = listed.StatusId, Status = 1 }));
            Assert.DoesNotContain(Service(l => l.WorkflowStatusService).GetWorkflowStatus(), s => s.StatusId == listed.StatusId);
            // The request now carries status 1.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT AppStatusID FROM ams_application WHERE ApplicationID = '" + app + "'")));
        }

        [Fact]
        public void A16_GridLayouts_StoredPerUserAndReplaced()
        {
            string person = Guid.NewGuid().ToString();
            IGridHelper grids = Service(l => l.GridHelperService);
            // The layout for CompanyGrid is posted with single quotes.
            Assert.True(grids.StoreUserGridLayouts(new[] { new KeyValuePair<string, string>("CompanyGrid", "{'cols':[1,2]}"), new KeyValuePair<string, string>("RolesGrid", "x") }, person));
            var stored = Service(l => l.GridHelperService).GetUserGridLayouts(person).ToDictionary(k => k.Key, k => k.Value);
            // It comes back with double quotes, so layouts are stored as normalised JSON.
            Assert.Equal("{\"cols\":[1,2]}", stored["CompanyGrid"]);
            // Storing a new set replaces all of the person's layouts: only RolesGrid, now "y", is
            // left.
            Assert.True(Service(l => l.GridHelperService).StoreUserGridLayouts(new[] { new KeyValuePair<string, string>("RolesGrid", "y") }, person));
            Assert.Equal("y", Assert.Single(Service(l => l.GridHelperService).GetUserGridLayouts(person)).Value);
        }

        [Fact]
        public void A17_NotificationsAndMessagePanel_SubscriptionsExcludedMessagesCountedReadDeleted()
        {
            string person = Guid.NewGuid().ToString();   // the message panel (UserNotifications): the user's messages counted, read and deleted
            // Two messages for the person and one for the admin; none are read yet.
            Exec("INSERT INTO ams_messages (MessageType, MessagePriority, MessageStatus, Subject, Message, PersonId, CreatedOn, MessageFrom) VALUES " +
                "(1, 1, 0, 'Step assigned', 'Package Visio', '" + person + "', NOW(), '00000000-0000-0000-0000-000000000000')," +
                "(1, 1, 0, 'Issue opened', 'Visio fails', '" + person + "', NOW(), '" + AdminID + "')," +
                "(1, 1, 0, 'Other user', 'x', '" + AdminID + "', NOW(), '" + AdminID + "')");
            // A user context for the person, with the admin's permissions; the services below run
            // as this user.
            var user = new WFMUser { PersonID = person, CompanyId = SystemCompanyID, UserPermissions = Admin.UserPermissions };
            IUserNotifications panel = Service(l => l.UserNotifications, user);
            // Only the person's own unread messages are counted, not the admin's.
            Assert.Equal(2, panel.GetNewNotificationCount());
            var items = panel.GetPanelNotificationItems(true).ToList();
            Assert.Equal(2, items.Count);
            Assert.Equal("System", items.Single(i => i.Subject == "Step assigned").SentBy);
            // A message sent by the admin shows the admin's display name.
            Assert.Equal("System Administrator", items.Single(i => i.Subject == "Issue opened").SentBy);   // from admin
            Assert.True(panel.UpdateReadStatus(items[0].MessageID.ToString()));
            // Marking one read leaves one new message.
            Assert.Equal(1, Service(l => l.UserNotifications, user).GetNewNotificationCount());
            // A list starting with "*" and naming one message removes the others and keeps that
            // one.
            Assert.True(Service(l => l.UserNotifications, user).DeleteNotifications("*," + items[0].MessageID));
            Assert.Equal(items[0].MessageID, Assert.Single(Service(l => l.UserNotifications, user).GetPanelNotificationItems(false)).MessageID);
            // "*" alone removes all of the person's messages.
            Assert.True(Service(l => l.UserNotifications, user).DeleteNotifications("*"));
            Assert.Empty(Service(l => l.UserNotifications, user).GetPanelNotificationItems(false));

            // the user's subscriptions (MyNotifications): his project's events, one of which he excludes
            string contract = Guid.NewGuid().ToString(), project = Unique("Win11 rollout");
            Exec("INSERT INTO ams_person (PersonID, UserName, CompanyID, email, Disabled, IsGroup, IsAutoImported) VALUES ('" + person + "', '" + Unique("watcher") + "', '" + SystemCompanyID + "', 'w@wfm.local', 0, 0, 0)");
            Exec("INSERT INTO ams_contracts (ContractID, ContractName, CompanyID, TemplateID, IsTestContract) VALUES ('" + contract + "', '" + project + "', '" + SystemCompanyID + "', UUID(), 0)");
            // One subscription row whose event type 3 covers two events, so two notifications are
            // listed.
            Exec("INSERT INTO ams_projectemails (ContractID_, EventType, PersonID_) VALUES ('" + contract + "', 3, '" + person + "')");   // status changed + submission
            INotificationsService notifications = Service(l => l.NotificationsServices);
            // The projects to subscribe to include the inserted contract, matched by name and id.
            Assert.Contains(notifications.PopulateProjects(person), p => p.Text == project && p.Value.Equals(contract, StringComparison.OrdinalIgnoreCase));
            var mine = Service(l => l.NotificationsServices).GetNotifications("0", true, null, person).ToList();
            Assert.Equal(2, mine.Count);
            Assert.All(mine, n => Assert.True(n.State));
            Assert.All(mine, n => Assert.Equal(project, n.ProjectName));

            NotificationsList first = mine[0];
            // The state update names the notification by the same fields the list returned, with
            // Status false to exclude it.
            Assert.True(Service(l => l.NotificationsServices).UpdateState(new NotificationItems { ObjectType = first.ObjectType, EventType = first.EventType, ObjectID = first.ObjectID,
                SourceRowID = first.SourceRowID, Inherited = first.Inherited, IsVirtual = first.IsVirtual, Status = false }, person));
            var after = Service(l => l.NotificationsServices).GetNotifications("0", true, null, person).ToList();
            // Only the excluded event is switched off; the other stays on.
            Assert.False(after.Single(n => n.EventType == first.EventType).State);
            Assert.True(after.Single(n => n.EventType != first.EventType).State);
        }
        /// <summary>
        /// Saves working hours, the weekend choice and two holidays, then reads them back.
        /// </summary>
        [Fact]
        public void A6_SlaCalendar_WorkDayWeekendsAndHolidaysSavedAndRead()
        {
            ICalenderSettingService calendar = Service(l => l.CalenderSettingService);
            // The current settings, kept so the finally block can put them back.
            CalenderSettingsModel before = calendar.EditCalenderSettings();
            try
            {
                var model = new CalenderSettingsModel { Hours = WFM.Data.WFMEnums.Hours.H7, Minutes = WFM.Data.WFMEnums.Minutes.M30, ExcludeWeekends = false };
                model.holidayInfo.Add(new HolidayInfo { Name = "New Year", Date = "2027-01-01" });
                model.holidayInfo.Add(new HolidayInfo { Name = "Boxing Day", Date = "2026-12-26" });
                Assert.True(Service(l => l.CalenderSettingService).Save(model));
                CalenderSettingsModel read = Service(l => l.CalenderSettingService).EditCalenderSettings();
                Assert.Equal((WFM.Data.WFMEnums.Hours.H7, WFM.Data.WFMEnums.Minutes.M30, false), (read.Hours, read.Minutes, read.ExcludeWeekends));
                // Sorted by name, so the order the holidays are stored in doesn't matter.
                Assert.Equal(new[] { "Boxing Day", "New Year" }, read.holidayInfo.Select(h => h.Name).OrderBy(n => n));
                // The date text read back is parsed, and only its date part is compared.
                Assert.Equal(new DateTime(2027, 1, 1), Convert.ToDateTime(read.holidayInfo.Single(h => h.Name == "New Year").Date).Date);
            }
            finally
            {
                // Restores the shared calendar even if an assert failed.
                Service(l => l.CalenderSettingService).Save(before);
            }
        }

        [Fact]
        public void A13_ExternalDataSources_AddEditRefuseDuplicateDelete()
        {
            string name = Unique("Inventory");
            IExternalDataSource sources = Service(l => l.ExternalDataService);
            var source = new ExternalDataSourceEdit { SourceName = name, ServerName = "db.example", UserName = "sa", Password = "pw", DBName = "cmdb", DBType = WFM.Data.WFMEnums.ExternalDBType.dbTypeSQLServer };
            Assert.True(sources.Save(source));
            // Saving the same model again is refused because the name is taken.
            Assert.False(Service(l => l.ExternalDataService).Save(source));   // the name is taken
            // The name is counted exactly once.
            Assert.Equal(1, Service(l => l.ExternalDataService).GetDataSourceCount(name));
            ExternalDataSourceList listed = Service(l => l.ExternalDataService).GridExternalDataSources().Single(s => s.SourceName == name);
            ExternalDataSourceEdit edit = Service(l => l.ExternalDataService).EditExternalDataSource(listed.id);
            // A new source is not yet in use.
            Assert.Equal(("db.example", "cmdb", WFM.Data.WFMEnums.ExternalDBType.dbTypeSQLServer, false), (edit.ServerName, edit.DBName, edit.DBType, edit.IsSourceBeingUsed));
            edit.DBType = WFM.Data.WFMEnums.ExternalDBType.dbTypeOracle;
            // The Oracle source is saved without a database name.
            edit.DBName = null;
            Assert.True(Service(l => l.ExternalDataService).Save(edit));
            // The grid reports the type as a number, here 0.
            Assert.Equal(0, Service(l => l.ExternalDataService).GridExternalDataSources().Single(s => s.SourceName == name).DBType);
            Assert.True(Service(l => l.ExternalDataService).DeleteDataSource(listed.id));
            // After the delete, the name is free.
            Assert.False(Service(l => l.ExternalDataService).DataSourceNameExists(name));
        }

        [Fact]
        public void A15_TimeOff_AddRefuseOverlapListUpdateDelete()
        {
            string person = Guid.NewGuid().ToString(), name = Unique("traveller");
            Exec("INSERT INTO ams_person (PersonID, UserName, CompanyID, Disabled, IsGroup, IsAutoImported) VALUES ('" + person + "', '" + name + "', '" + SystemCompanyID + "', 0, 0, 0)");
            // A user with no permissions, so the listing below is limited to his own time off.
            var user = new WFMUser { PersonID = person, CompanyId = SystemCompanyID, UserPermissions = new KeyValuePair<int, string>[0] };
            // A time-off period 10 to 12 days from today.
            DateTime begin = DateTime.Today.AddDays(10), end = DateTime.Today.AddDays(12);
            var off = new TimeOff { PersonId = person, BeginDate = begin, EndDate = end, Description = "Holiday", LastUpdatedById = AdminID };
            ITimeOffService timeOff = Service(l => l.TimeOffService, user);
            // Nothing overlaps before the first add.
            Assert.False(timeOff.IsTimeOffExist(off));
            Assert.Equal(1, timeOff.AddTimeOff(off));
            // A period from day 11 to day 15 overlaps the stored one, so it counts as existing.
            Assert.True(Service(l => l.TimeOffService, user).IsTimeOffExist(new TimeOff { PersonId = person, BeginDate = begin.AddDays(1), EndDate = end.AddDays(3) }));
            Assert.True(Service(l => l.TimeOffService, user).IsUserExists(ref off));

            TimeOff listed = Assert.Single(Service(l => l.TimeOffService, user).GetTimeOffData(false));   // the user sees his own
            // The begin date is converted with ToLocalTime before it is compared with the local
            // begin.
            Assert.Equal((name, "admin", begin), (listed.UserName, listed.LastUpdatedBy, listed.BeginDate.ToLocalTime()));
            // Without a user argument, the default context lists all its companies' time off,
            // including this entry.
            Assert.Contains(Service(l => l.TimeOffService).GetTimeOffData(), t => t.TimeOffID == listed.TimeOffID);   // the time-off admin sees his companies'
            // The period is summarised as begin and end in M/d form, joined by "-".
            Assert.Equal(begin.ToString("M/d") + "-" + end.ToString("M/d"), Service(l => l.TimeOffService, user).GetTimeOff(person));

            listed.Description = "Conference";
            listed.EndDate = end.AddDays(1);
            listed.LastUpdatedById = AdminID;   // as the page sets it
            // The update is saved, with a longer end date and a new description.
            Assert.Equal(1, Service(l => l.TimeOffService, user).UpdateTimeOff(listed, true));
            Assert.Equal("Conference", Service(l => l.TimeOffService, user).GetTimeOffData().Single().Description);
            Assert.Equal(1, Service(l => l.TimeOffService, user).DeleteTimeOff(listed.TimeOffID.ToString()));
            // With no time off left, the summary is an empty string.
            Assert.Equal("", Service(l => l.TimeOffService, user).GetTimeOff(person));
        }
    }
}
