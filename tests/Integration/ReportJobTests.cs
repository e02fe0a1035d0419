/*
 * Exercises the reporting services on the shared test database. Each test inserts its own rows
 * with Exec, reads generated ids back with Scalar, and calls the report methods through Service.
 * Service resolves a fresh IBLogic per call and acts as the administrator unless another user is
 * passed. Ids and names come from Random or Guid values so rows from other runs stay apart, which
 * is why assertions pick their own row with Single or Contains instead of counting whole results.
 * The SLA test changes a seeded step template and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Integration
{
    /// <summary>Report jobs (SLA report, AIR project list) of IBLogic's ReportService over the stand-in database.</summary>
    [Collection("Database")]
    public class ReportJobTests
    {
        /// <summary>
        /// Use resets the connection string and web settings on every construction, but rebuilds
        /// the dependency container only when the fixture differs from the last one used.
        /// </summary>
        public ReportJobTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void I4_CatalogPackageReport_ListsThePackagesOfApplicationGroups()
        {
            // Next(999) yields 0 to 998, so the group id falls in 8000 to 8998; the same number is
            // reused as the package type OID.
            int group = 8000 + new Random().Next(999), type = group;
            Exec("INSERT INTO cstblgroups (RowID, GroupName, Properties) VALUES (" + group + ", 'Acrobat Reader', 16)");
            Exec("INSERT INTO ascmsupportedpackagetypes (OID, PackageTypeDescription, FileExtension) VALUES (" + type + ", 'Windows Installer', 'msi')");
            Exec("INSERT INTO cstblpackage (DisplayedProductName, ProductName, ProductVersion, Manufacturer, ImportDate, Flags, PkgType) VALUES ('Acrobat Reader DC', 'Acrobat Reader DC', '23.1', 'Adobe', UTC_TIMESTAMP(), 0, " + type + ")");
            // Takes the largest RowID as the id of the package row inserted just above, since that
            // insert supplies no RowID of its own.
            int package = Convert.ToInt32(Scalar("SELECT MAX(RowID) FROM cstblpackage"));
            Exec("INSERT INTO cstblgrouppackages (ParentGroupCode, PkgRowID_, MEMBERGROUPCODE) VALUES (" + group + ", " + package + ", 0)");

            // List joins the package to its group and package type, so the group name and the type
            // description come back on the package's row.
            SearchPackagesList row = Service(l => l.ASReportsService).List().Single(p => p.PkgRowID == package.ToString());
            Assert.Equal("Acrobat Reader", row.PackageApplicationName);
            Assert.Equal("Windows Installer", row.PackageTypeDescription);
            Assert.Equal("Adobe", row.Manufacturer);

            // the catalog search (SearchEngine) by a criterion of the search form: manufacturer contains ...
            Func<string, System.Collections.Generic.List<ASReportsService.SearchUnit>> byManufacturer = text => new System.Collections.Generic.List<ASReportsService.SearchUnit>
            { new ASReportsService.SearchUnit { iSC = new ASReportsService.SearchCriterionImpl { Title = "Manufacturer", Table = "cstblPackage", Column = "Manufacturer" }, dropDown = text } };
            // A criterion carried in dropDown is expected to match by substring, so "dob" finds
            // the package by its manufacturer.
            SearchPackagesList found = Service(l => l.ASReportsService).GetPackagesList(byManufacturer("dob")).Single(p => p.PkgRowID == package.ToString());
            Assert.Equal("Acrobat Reader DC", found.DisplayedProductName);
            // Appending the random group number gives a manufacturer text that no row is expected
            // to contain, so the result must be empty.
            Assert.Empty(Service(l => l.ASReportsService).GetPackagesList(byManufacturer("Microsoft " + group)));
            // ... or, typed in its text box with no comparison chosen, equals the text
            Func<string, System.Collections.Generic.List<ASReportsService.SearchUnit>> typed = text => new System.Collections.Generic.List<ASReportsService.SearchUnit>
            { new ASReportsService.SearchUnit { iSC = new ASReportsService.SearchCriterionImpl { Title = "Manufacturer", Table = "cstblPackage", Column = "Manufacturer" }, tb = text } };
            // Text in tb matches by equality, and other packages from earlier runs may share the
            // same manufacturer, so only membership is asserted.
            Assert.Contains(Service(l => l.ASReportsService).GetPackagesList(typed("Adobe")), p => p.PkgRowID == package.ToString());
        }

        [Fact]
        public void I9_CustomReports_SaveListForTheRoleAndDelete()
        {
            // This is the same id as TestHost.AdminRoleID; the report is published to this role,
            // and the user below holds only this role.
            const string AdminRole = "00000000-0000-0000-0000-000000000002";
            var user = Admin;
            user.UserRoles = new[] { AdminRole };
            string name = "Open requests " + Guid.NewGuid().ToString("N").Substring(0, 6);
            IReportService reports = Service(l => l.Reports, user);
            string id = reports.SaveReport(new CustomReports { ReportName = name, ReportTypeId = (int)WFM.Data.WFMEnums.ReportType.CustomSQL,
                CustomSQLQuery = "SELECT ApplicationLName FROM AMS_Application", SelectedRoles = AdminRole });
            // SaveReport returns the new report's id, and the test treats "-1" as a failed save.
            Assert.NotEqual("-1", id);
            AllReportsList listed = Service(l => l.Reports, user).GetAllReports(user).Single(r => r.ReportId == id);
            Assert.Equal(name, listed.ReportName);
            Assert.Equal("Published", listed.Status);
            Assert.False(listed.IsSystem);
            CustomReports edit = Service(l => l.Reports, user).EditCustomReports(id);
            // EditCustomReports returns the stored SQL text in ReportData.
            Assert.Equal((name, "SELECT ApplicationLName FROM AMS_Application"), (edit.ReportName, edit.ReportData));

            Assert.True(Service(l => l.Reports, user).Delete(id));
            // The report must be gone from the role's list once it is deleted.
            Assert.DoesNotContain(Service(l => l.Reports, user).GetAllReports(user), r => r.ReportId == id);
        }

        [Fact]
        public void I10_SlaReport_ListsALateStepOfARequest()
        {
            string app = NewApplication("SLA " + Guid.NewGuid().ToString("N").Substring(0, 6));
            // NewApplication creates one application item per template step, so this reads the
            // item of the seeded step Step1 for this request.
            string item = Convert.ToString(Scalar("SELECT ApplicationItemID FROM ams_applicationitem WHERE ApplicationID = '" + app + "' AND ItemID = '" + Step1 + "'"));
            // Backdates the item's audit entry by three hours; the report measures elapsed time
            // from ChangedDate.
            Exec("INSERT INTO ams_audittrail (AuditTrailID, AuditTypeCode, AuditTablePK, ApplicationID, ChangedBy, ChangedDate) VALUES (UUID(), 90, '" + item + "', '" + app + "', '" + AdminID + "', TIMESTAMPADD(HOUR, -3, UTC_TIMESTAMP()))");
            // Turns on SLA tracking for the seeded step with a due period of 2. The finally block
            // below resets it so the shared template stays untracked for other tests.
            Exec("UPDATE ams_wfminoritemtpl SET TrackSLA = 1, DuePeriod = 2 WHERE WFMinorItemID = '" + Step1 + "'");
            try
            {
                // Single fails if the report omits the item or lists it twice.
                WorkflowStepsSLAList row = Service(l => l.Reports).GetWorkflowSLAStepsReport(false).Single(r => r.ApplicationItemID == item);
                Assert.Equal("Contoso Packaging", row.Project);
                Assert.Equal("Late", row.SLAStatus);   // three hours into a two-hour step
                Assert.True(string.IsNullOrEmpty(row.EndTime));

                // the project SLA report, drilled from the template to the project, phase, step and its requests
                IEnumerable<T> Level<T>(SLAReports.RequestTypes level, string key) => (IEnumerable<T>)Service(l => l.Reports).GetSLAReports(new SLAReports
                    { ReportType = (int)SLAReports.ReportTypes.ProjectSla, RequestType = (int)level, RequestTypeId = key, SelectedTemplate = "00000002-0000-0000-0000-000000000001", DateFrom = DateTime.Today.AddDays(-1), DateTo = DateTime.Today.AddDays(1) }).DisplayReport;
                // Each drill level takes its key from the level above: template, then project,
                // then phase, then step, then the step's requests. The date window runs from
                // yesterday to tomorrow so today's request falls inside it.
                string projectKey = Level<TemplateAvgSLA>(SLAReports.RequestTypes.Template, null).Single(r => r.ProjectID == Project).ProjectID;
                string phaseKey = Level<ProjectAvgSLA>(SLAReports.RequestTypes.Project, projectKey).Single(r => r.Phase == "Packaging").ProjectPhaseID;
                StepsAvgSLA step = Level<StepsAvgSLA>(SLAReports.RequestTypes.Phase, phaseKey).Single(r => r.Step == "Package Application");
                WFSLA late = Level<WFSLA>(SLAReports.RequestTypes.Tasks, step.StepID).Single(r => r.RequestItemID == item);
                // In days, 2/24 = 0.083 is shown as "0.08" and 3/24 = 0.125 as "0.13".
                Assert.Equal((app, "0.08", "0.13"), (late.RequestID, late.SLADays, late.ActualDays));   // two hours' SLA, three hours taken

                // the request detail report: the request, its phase and the step in it
                ViewSLAReports view = Service(l => l.Reports).ViewSLAReports(app, null);
                // CreatedBy is "admin" because NewApplication creates the request as the Admin
                // user.
                Assert.Equal(("Contoso Packaging", "admin"), (view.Project, view.CreatedBy));
                // The phase id taken from the detail view keys the RequestDetail report for all
                // tasks in that phase.
                string phase = ((IEnumerable<RequestWFPhaseDetails>)view.DisplayReport).Single(p => p.Phase == "Packaging").PhaseID;
                RequestWFStepDetails stepOfRequest = ((IEnumerable<RequestWFStepDetails>)Service(l => l.Reports).GetSLAReports(new SLAReports
                    { ReportType = (int)SLAReports.ReportTypes.RequestDetail, RequestID = app, RequestType = (int)SLAReports.RequestTypes.AllTasksInPhase, RequestTypeId = phase }).DisplayReport)
                    .Single(r => r.Step == "Package Application");
                // CompletedOn is null because the step was never finished.
                Assert.Equal(("0.08", "0.13", null), (stepOfRequest.SLADays, stepOfRequest.ActualDays, stepOfRequest.CompletedOn));
            }
            finally { Exec("UPDATE ams_wfminoritemtpl SET TrackSLA = 0, DuePeriod = NULL WHERE WFMinorItemID = '" + Step1 + "'"); }
        }

        [Fact]
        public void I11_AirReports_ProjectListOverviewMetricsAndDetails()
        {
            // The contract id doubles as the source of the name suffix, keeping the name unique
            // per run.
            string project = Guid.NewGuid().ToString(), name = "Win11 " + project.Substring(0, 6);
            // Three consecutive title ids, starting between 6000 and 6998, keep this run's
            // applications apart from other runs.
            int title = 6000 + new Random().Next(999);
            Exec("INSERT INTO ams_contracts (ContractID, ContractName, CompanyID, ContractType, IsTestContract, StartDate) VALUES ('" + project + "', '" + name + "', '" + SystemCompanyID + "', 2, 0, UTC_TIMESTAMP())");
            Exec("INSERT INTO dar_fnmsapplicationview (SoftwareTitleID, EvidenceID, Name, Publisher, Version, Category) VALUES " +
                "(" + title + ", 1, 'Reader', 'Adobe', '11', 'Office'), (" + (title + 1) + ", 1, 'Flash', 'Adobe', '32', 'Web'), (" + (title + 2) + ", 1, '7-Zip', 'Igor Pavlov', '19', 'Office')");
            // Two titles get action 3 and one gets action 2; the assertions below expect 3 to read
            // "Upgrade" and 2 to read "Retire".
            Exec("INSERT INTO dar_projectapplicationsstate (ProjectID, SoftwareTitleID, EvidenceID, SelectedActionID) VALUES " +
                "('" + project + "', " + title + ", 1, 3), ('" + project + "', " + (title + 1) + ", 1, 2), ('" + project + "', " + (title + 2) + ", 1, 3)");
            IReportService reports = Service(l => l.Reports);

            Assert.Contains(reports.GetAIRProjectsList(), p => p.Value == project && p.Text == name);
            // The list holds only this kind of contract project, so the seeded workflow project is
            // absent.
            Assert.DoesNotContain(reports.GetAIRProjectsList(), p => p.Value == Project);   // a WFM project
            AirProjectOverView overview = reports.ProjectsOVerView().Single(o => o.ProjectId == project);
            Assert.Equal(3, overview.NoOfApps);
            Assert.Equal(0, overview.NoReadyToDeploy);
            // One publisher owns two of the three titles, Reader and Flash; the other owns 7-Zip.
            Assert.Equal(new[] { "Adobe:2", "Igor Pavlov:1" }, reports.ProjectDetailsByPublisher(project).Cast<AirPublisherDetails>().Select(p => p.Publisher + ":" + p.Applications));
            // Reader and 7-Zip are in one category and Flash is in the other, giving counts of 2
            // and 1.
            Assert.Equal(new[] { "Office:2", "Web:1" }, reports.ProjectDetailsByCategory(project).Cast<AirCategoryDetails>().Select(p => p.Category + ":" + p.Applications));
            Assert.Equal(new[] { "Retire:1", "Upgrade:2" }, reports.ProjectMetrics(project).Cast<ProjectMetrics>().Select(m => m.ProjectAction + ":" + m.NoOfApps));
            var upgrades = reports.ProjectDetailsByAction(project, 3).Cast<AirProjetDetailsByAction>().ToList();
            // Filtering by action 3 leaves the two upgrade titles, in the order they were
            // inserted.
            Assert.Equal(new[] { "Reader", "7-Zip" }, upgrades.Select(u => u.Name));
            Assert.All(upgrades, u => Assert.Equal(("Upgrade", "Not Started"), (u.SelectedAction, u.ProgressStatus)));
            // With no action given, all three of the project's titles are returned.
            Assert.Equal(3, reports.ProjectDetailsByAction(project).Count());
        }
    }
}
