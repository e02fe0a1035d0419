using System;
using System.IO;
using System.Linq;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Data.WFMEnums;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Integration
{
    /// <summary>AdminStudio integration and DAR jobs through IBLogic, as the web application joins them.</summary>
    [Collection("Database")]
    public class IntegrationJobTests
    {
        /// <summary>
        /// A fixed template id, not used by any test shown here.
        /// </summary>
        const string Template = "00000002-0000-0000-0000-000000000001";
        readonly DatabaseFixture db;
        /// <summary>
        /// The fixture is kept for its ConnectionString, which I3 reads to build and later restore
        /// the default connection string. Use hands the fixture to the static TestHost helpers.
        /// </summary>
        public IntegrationJobTests(DatabaseFixture db) { this.db = db; Use(db); }

        /// <summary>
        /// xUnit runs the tests of one collection one after another, so the shared database rows
        /// and preferences touched here are never changed by two tests at once.
        /// </summary>
        [Fact]
        public void I1_ApiStepConfiguration_MethodUrlParametersAndTargets()
        {
            // Random().Next(99) yields 0 to 98, so the method id falls between 900 and 998.
            int method = 900 + new Random().Next(99);
            // The URL carries one {0} placeholder, matching the single parameter at index 0
            // inserted next.
            Exec("INSERT INTO AMS_AsIntegrationMethods (WebAPIId, IsInternal, MethodId, NeedtoPoll, RequestType, WebAPIName, WebAPIUrl) VALUES (" + method + ", 0, 0, 0, 1, 'Get package', 'catalog/deploymenttypes/{0}')");
            Exec("INSERT INTO AMS_AsIntegrationMethodParams (ParameterId, ParameterIndex, ParameterName, ParameterDescription, WebAPIId) VALUES (1, 0, 'PackageId', 'Row id of the package', " + method + ")");
            // Binds parameter index 0 of this method to the data item NameItem for the step Step1.
            // GetApiParamDetails reads this binding back for Phase and Step1.
            Exec("INSERT INTO AMS_ASINTEGRATIONMETHOD_DATAITEM_PARAMS (WebAPIId, ParameterIndex, parameterType, WFMinorItemID, ParamValue) VALUES (" + method + ", 0, 1, '" + Step1 + "', '" + NameItem + "')");
            ITemplate templates = Service(l => l.TemplateService);

            Assert.Equal("catalog/deploymenttypes/{0}", templates.GetApiUrl(method.ToString()));
            // Asked with an empty GUID, the parameter comes back with its name and description
            // from the params table but a null value, since no binding matches.
            AsApiParameters unset = templates.GetMethodParams(method.ToString(), Guid.Empty.ToString()).Single();
            Assert.Equal("PackageId", unset.ParameterName);
            Assert.Equal("Row id of the package", unset.ParameterDescription);
            Assert.Null(unset.ParameterValue);
            Assert.Equal(NameItem, templates.GetApiParamDetails(Phase, Step1, method.ToString()).Single().ParameterValue);   // bound to a data item for this step
            // A method id with no parameter rows yields an empty list rather than an error.
            Assert.Empty(templates.GetApiParamDetails(Phase, Step1, "-1"));

            // The template id and a null third argument still give back the URL and the one
            // parameter, so the properties don't depend on a step binding.
            ASAPIProperties props = templates.GetWebApiProperties(method.ToString(), Template, null);
            Assert.Equal("catalog/deploymenttypes/{0}", props.APIUrl);
            Assert.Single(props.ParamsList);

            // The OS row's id equals the number stored as the item's text on the next line, which
            // is how GetTargetEnvironments finds it.
            Exec("INSERT INTO ASSupportedOS (OID, Name, Architecture) VALUES (" + method + ", 'Windows 11', 'x64')");
            Exec("INSERT INTO AMS_DataMinorItemTextTpl (MinorItemID, DataMinorItemID, MinorItemText, SortOrder) VALUES (UUID(), '" + NameItem + "', '" + method + "', 9)");
            var targets = Service(l => l.Workflows).GetTargetEnvironments(null, NameItem);
            // The list starts with an empty entry, then shows each OS as "Name (Architecture)":
            // Windows 11 and x64 give "Windows 11 (x64)".
            Assert.Equal(new[] { "", "Windows 11 (x64)" }, targets.Select(t => t.Text));
        }

        [Fact]
        public void I2_IntegrationStep_RefusedWithoutTheIntegrationLicence()
        {
            string app = NewApplication();
            // With no integration licence, the step fails at once and reports the reason in
            // ErrorText instead of calling the server.
            ASIntegrationResults r = Service(l => l.ASIntegration).RunAsIntegrationStep(app, Phase, Step1, "1", 1);
            Assert.Equal(AsStepStatus.FAILED, r.Status);
            Assert.Contains("not licensed", r.ErrorText);

            // the step's AdminStudio details and import analysis results are shown without the server
            string target = "Distribution point " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Exec("INSERT INTO ams_wfminoritemdetails (WFMinorDetailId, WFMinorItemID, WFDetailValue) VALUES (UUID(), '" + Step1 + "', '" + target + "')");
            // Unlike RunAsIntegrationStep, reading the step's details succeeds without the licence
            // or a server.
            r = Service(l => l.ASIntegration).ARGetMinorItemDetails(app, Phase, Step1, ((int)ExpectedStepType.AutomatedAdminStudioImportAnalysis).ToString(), 1);
            Assert.Equal(AsStepStatus.SUCCESSFULL, r.Status);
            Assert.Contains(r.SelectedMinorDetails, d => d.Value == target);
            Assert.Empty(r.ARReportsModel);   // no package of this request imported yet
        }

        [Fact]
        public void I3_PackagesOnARequest_UncShareFilesTransformsAndASPackageProperties()
        {
            // A fresh temporary folder stands in for the UNC share; it is deleted with all its
            // contents in the finally block.
            string unc = Path.Combine(Path.GetTempPath(), "wfm-unc-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(unc);
            // Old rows for these two preferences are removed first so the insert doesn't leave two
            // values for the same name.
            Exec("DELETE FROM AMS_CompanyPreferences WHERE CompanyID = '" + SystemCompanyID + "' AND PreferenceName IN ('UNCSharePath', 'ASImportFormats')");
            // With 'msi, exe' as the import formats, the file list below shows app.msi and leaves
            // out readme.txt.
            Exec("INSERT INTO AMS_CompanyPreferences (CompanyID, PreferenceName, PreferenceValue) VALUES ('" + SystemCompanyID + "', 'UNCSharePath', '" + unc + "'), ('" + SystemCompanyID + "', 'ASImportFormats', 'msi, exe')");
            try
            {
                string app = NewApplication();
                var wf = Service(l => l.Workflows);
                // The request's target folder is a direct subfolder of the share. The test creates
                // it itself before writing files into it.
                string target = wf.GetTargetFolder(app);
                Assert.Equal(unc, Path.GetDirectoryName(target));
                Directory.CreateDirectory(target);
                File.WriteAllText(Path.Combine(target, "app.msi"), "msi");
                File.WriteAllText(Path.Combine(target, "readme.txt"), "txt");
                FilesListinUncpath files = wf.GetFileListfromUNCpath(app);
                Assert.Equal(target, files.UncPath);
                Assert.Equal(new[] { Path.Combine(target, "app.msi") }, files.FilesList.Select(f => f.FilePath));
                File.WriteAllText(Path.Combine(target, "fr-FR.mst"), "mst");   // the package's transform (App_Data/SupportExtensions.xml)
                // The transform is listed only once it exists on disk. It is looked up by the
                // package's file name and the request.
                Assert.Equal(new[] { Path.Combine(target, "fr-FR.mst") }, wf.GetTransformFiles("app.msi", app).FilesList.Select(f => f.FilePath));
                string asRef = Guid.NewGuid().ToString();   // the transform chosen for the package, and the errors of its failed import
                // SaveTransformFile records the chosen transform under asRef. Both lookups below
                // find it, by that reference and by the request id.
                Assert.True(wf.SaveTransformFile(asRef, app, NameItem, Path.Combine(target, "fr-FR.mst")));
                Assert.Equal(Path.Combine(target, "fr-FR.mst"), wf.GetTransformFilesforPackage(asRef).Single().UploadPath);
                Assert.Single(wf.GetTransformFilesforAppid(app));
                // The XML holds one receipt (77) with two message texts. The error details come
                // out numbered 1 and 2, each carrying the receipt id: "1 77 File not found" and "2
                // 77 Import aborted".
                Exec("INSERT INTO AMS_AsIntegrationStatus (ApplicationId, ASIntRefId, ASFunction, ErrorText, ResultMessage) VALUES ('" + app + "', '" + asRef + "', 1, 'Error in transaction', " +
                    "'<response><data><data><Receipt><ReceiptID>77</ReceiptID><Messages><Text>File not found</Text><Text>Import aborted</Text></Messages></Receipt></data></data></response>')");
                Assert.Equal(new[] { "1 77 File not found", "2 77 Import aborted" }, wf.GetASIntegrationErrorDetails(app, asRef, 1).Select(e => e.SerialNo + " " + e.ReceiptId + " " + e.ErrorText));
                // A result message that is not XML yields a single entry with the text unchanged.
                Exec("UPDATE AMS_AsIntegrationStatus SET ResultMessage = 'Timeout' WHERE ASIntRefId = '" + asRef + "'");   // not the server's XML: shown as it is
                Assert.Equal("Timeout", wf.GetASIntegrationErrorDetails(app, asRef, 1).Single().ErrorText);
            }
            finally
            {
                Exec("DELETE FROM AMS_CompanyPreferences WHERE CompanyID = '" + SystemCompanyID + "' AND PreferenceName IN ('UNCSharePath', 'ASImportFormats')");
                Directory.Delete(unc, true);
            }

            // the package's properties, set and read over HTTP on the AdminStudio server; SQL Server's form of the connection string: WFM sends it to the AdminStudio server (read through SQLDbAccess's SqlConnection)
            var cs = new MySqlConnector.MySqlConnectionStringBuilder(db.ConnectionString);
            // Swaps the default connection string for the Data Source/Initial Catalog form on the
            // same port. It is put back in the finally block even if an assertion fails.
            DatabaseFixture.SetConnectionString("DefaultConnectionString", "Data Source=127.0.0.1," + cs.Port + ";Initial Catalog=wfm;User ID=root", DatabaseFixture.ProviderName);
            // Each cleanup statement runs before its insert and again in finally, so reruns and
            // failures leave no ARAPIServer preference or methods 4 and 7 behind.
            const string prefs = "DELETE FROM AMS_CompanyPreferences WHERE PreferenceName = 'ARAPIServer'", methods = "DELETE FROM AMS_AsIntegrationMethods WHERE MethodId IN (4, 7)";
            try
            {
                using (var server = new WFM.Stubs.AdminStudioServer.AdminStudioServerStandIn())
                {
                    Exec(prefs);
                    Exec("INSERT INTO AMS_CompanyPreferences (CompanyID, PreferenceName, PreferenceValue) VALUES ('" + SystemCompanyID + "', 'ARAPIServer', '" + server.BaseUrl + "')");
                    Exec(methods);
                    // Method 7 (a Get with one placeholder) reads a package's properties; method 4
                    // (a Put with three placeholders) sets one property.
                    Exec("INSERT INTO AMS_AsIntegrationMethods (IsInternal, MethodId, NeedtoPoll, RequestType, WebAPIName, WebAPIUrl) VALUES " +
                        "(1, 7, 0, " + (int)ASRequestType.Get + ", 'Get package properties', 'catalog/deploymenttypes/{0}'), " +
                        "(1, 4, 0, " + (int)ASRequestType.Put + ", 'Set package property', 'catalog/deploymenttypes/{0}/properties/{1}?value={2}')");
                    var wf = Service(l => l.Workflows);

                    // Sets two properties on package "42". The second argument to Assert.False
                    // shows the service's error text if the call fails.
                    ASResponseResults set = wf.SetASPackagePropery(new[] { new System.Collections.Generic.KeyValuePair<string, string>("ProductVersion", "2.0"), new System.Collections.Generic.KeyValuePair<string, string>("Manufacturer", "Adobe") }, "42");
                    Assert.False(set.IssError, set.ErrorText);
                    var names = new[] { "ProductVersion", "Manufacturer", "Language" }.Select(n => new AsPackageProperty { PropertyName = n });
                    var read = wf.GetAsPackageProperty(names, "42", "Reader").ToList();
                    // Language was never set, so it comes back as "Not found" with its own status
                    // text, while the two set values read back unchanged.
                    Assert.Equal(new[] { "2.0", "Adobe", "Not found" }, read.Select(p => p.PropertyValue));
                    Assert.Equal("Error while retrieving value", read[2].StatusText);
                }
            }
            finally
            {
                Exec(prefs);
                Exec(methods);
                DatabaseFixture.SetConnectionString("DefaultConnectionString", db.ConnectionString, DatabaseFixture.ProviderName);
            }
        }

        [Fact]
        public void I5_LegacyAdminStudioLink_ASUserAndASWorkflowCheck()
        {
            string app = NewApplication();
            NewRequest();
            // This service is resolved through the MVC dependency resolver and needs CurrentUser
            // set before use.
            var service = (IAdminStudioService)System.Web.Mvc.DependencyResolver.Current.GetService(typeof(IAdminStudioService));
            service.CurrentUser = Admin;
            service.SetAdminStudioUserName(app, "ASAdmin");
            Assert.Equal("ASAdmin", Scalar("SELECT ASUserName FROM ams_application WHERE ApplicationID = '" + app + "'"));
            // Project's template has no phase of the AdminStudioAssess type, so the check is
            // false. Adding such a phase to a new template makes it true for a project using that
            // template.
            Assert.False(service.CheckASWorkflow(Project));   // its template has no AdminStudio phase
            string template = Guid.NewGuid().ToString(), project = Guid.NewGuid().ToString(), phase = Guid.NewGuid().ToString();
            Exec("INSERT INTO ams_wfmajoritemtpl (WFMajorItemID, TemplateID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder) VALUES ('" + phase + "', '" + template + "', 'AdminStudio', " + (int)AdminStudio.Global.AMS_ENUM.WFType.AdminStudioAssess + ", 1, 1)");
            Exec("INSERT INTO ams_wfminoritemtpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, Required, SortOrder, ConditionStatus, TrackSLA) VALUES (UUID(), '" + phase + "', 'Repackage', 1, 1, 1, 0, 0)");
            Exec("INSERT INTO ams_contracts (ContractID, ContractName, CompanyID, TemplateID) VALUES ('" + project + "', 'AS project', '" + SystemCompanyID + "', '" + template + "')");
            Assert.True(service.CheckASWorkflow(project));

            // a request in that AdminStudio phase gets its AdminStudio project, made from the phase's AdminStudio workflow template
            int asWorkflow = 700 + new Random().Next(99);
            // Children is '2', matching the two tasks inserted next.
            Exec("INSERT INTO wftbltemplates (TemplateID, Name, Description, Children) VALUES (" + asWorkflow + ", 'Repackage', 'MSI repackaging', '2')");
            Exec("INSERT INTO wftbltemplatetasks (TemplateID, TaskID, Description, ParentTaskID, TaskType, Children) VALUES (" + asWorkflow + ", 1, 'Capture', 0, 1, 0), (" + asWorkflow + ", 2, 'Test', 0, 1, 0)");
            // Links the phase to the workflow template; this link is what ASCreateProject builds
            // the project from.
            Exec("UPDATE ams_wfmajoritemtpl SET ASWorkflowID = " + asWorkflow + " WHERE TemplateID = '" + template + "'");
            Exec("INSERT INTO ams_templates (TemplateID, TemplateName, SCompanyID, status, TemplateType, IsGlobal, IsInUse, WFMajorCnt) VALUES ('" + template + "', 'AS template', '" + SystemCompanyID + "', 1, 1, 0, 1, 1)");
            // Enables the project for new workflows and gives it a request prefix and due period.
            // NewApplication below needs these to open a request in it.
            Exec("UPDATE ams_contracts SET Disabled = 0, EnabledForNewWorkFlows = 1, IsTestContract = 0, RequestPrefix = 'AS', DefaultDuePeriod = '5', StartDate = UTC_TIMESTAMP() WHERE ContractID = '" + project + "'");
            string asApp = NewApplication("AS " + asWorkflow, project);
            // Built directly rather than through Service, so the call runs outside the web-request
            // wiring.
            var workflows = new WorkFlowService();   // as AdminStudioService makes it
            workflows.ASCreateProject(asApp);
            int asProject = Convert.ToInt32(Scalar("SELECT ai.ASProjectID FROM ams_applicationitem ai JOIN ams_wfmajoritemtpl w ON w.WFMajorItemID = ai.ItemID WHERE ai.ApplicationID = '" + asApp + "'"));
            Assert.True(asProject > 0);
            Assert.Equal(asProject, Convert.ToInt32(Scalar("SELECT ASProjectID_ FROM asamsworkflowprojects WHERE AMSAppGUID_ = '" + asApp + "'")));
            // Both template tasks are copied into the new workflow, so it has 2 tasks.
            Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM wftblworkflowtasks WHERE WorkflowID = " + asProject)));
            Assert.Contains("Repackage", (string)Scalar("SELECT Name FROM wftbluserworkflows WHERE WorkflowID = " + asProject));
            // Called a second time, the method still leaves a single link row for the request.
            workflows.ASCreateProject(asApp);   // once per phase
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM asamsworkflowprojects WHERE AMSAppGUID_ = '" + asApp + "'")));
        }

        [Fact]
        public void I12_DarBlackLists_SaveRefuseDuplicateEditAndList()
        {
            IDARIntegration dar = Service(l => l.DarServices);
            string name = "Games " + Guid.NewGuid().ToString("N").Substring(0, 6);
            bool duplicate;
            // SaveBlackList returns the new id and sets duplicate through the out parameter.
            string id = dar.SaveBlackList(new BlackListEdit { Name = name, UpdatedBy = AdminID, Status = TemplateStatus.Active }, out duplicate);
            Assert.False(duplicate);
            BlackLists listed = dar.GetBlackList(1).Single(b => b.BlackListId == id);
            Assert.Equal(name, listed.Name);

            // Saving a new list under an existing name returns an empty string and sets duplicate
            // to true instead of creating a second row.
            Assert.Equal("", dar.SaveBlackList(new BlackListEdit { Name = name, UpdatedBy = AdminID, Status = TemplateStatus.Active }, out duplicate));
            Assert.True(duplicate);

            BlackListEdit edit = dar.GetBlackListForEdit(id);
            Assert.Equal(name, edit.Name);
            Assert.Equal(TemplateStatus.Active, edit.Status);
            edit.Status = TemplateStatus.Retired;
            // Saving an edit of the same list returns its own id; the name match with itself does
            // not count as a duplicate.
            Assert.Equal(id, dar.SaveBlackList(edit, out duplicate));
            // each web request gets its own service (GetBlackList adds its filter to the service's query)
            Assert.DoesNotContain(Service(l => l.DarServices).GetBlackList(1), b => b.BlackListId == id);
            Assert.Contains(Service(l => l.DarServices).GetBlackList(0), b => b.BlackListId == id);

            // a rationalization project over the machine PC-1 with the black list: its applications less the black-listed one
            string project = Guid.NewGuid().ToString(), pc = "PC-" + project.Substring(0, 6);
            // Next(999) gives 0 to 998, so titles run from 5000 to 5998; the inserts also use
            // title + 1 and title + 2.
            int title = 5000 + new Random().Next(999);
            Exec("INSERT INTO ams_contracts (ContractID, ContractName, CompanyID, ContractType, IsTestContract, StartDate) VALUES ('" + project + "', 'Wave', '" + SystemCompanyID + "', 2, 0, UTC_TIMESTAMP())");
            // Two applications sit on the project's machine and a third on another machine. With
            // title + 1 black-listed on the next line, only title (Reader) remains to rationalize.
            Exec("INSERT INTO dar_fnmsapplicationblacklistview (SoftwareTitleID, EvidenceID, AppName, MachineName) VALUES (" + title + ", 1, 'Reader', '" + pc + "'), (" +
                (title + 1) + ", 1, 'Solitaire', '" + pc + "'), (" + (title + 2) + ", 1, 'Flash', 'OTHER-" + pc + "')");
            Exec("INSERT INTO dar_blacklistapps (BlackListId, SoftwareTitleID, EvidenceID) VALUES ('" + id + "', " + (title + 1) + ", 1)");
            // A fresh service, for the same reason as the GetBlackList calls above.
            dar = Service(l => l.DarServices);
            Assert.True(dar.SaveProject(Admin, new DarProject { ProjectId = project, ProjectName = "Wave 1", ModelAction = ModelAction.Edit, FilterType = DARFnmsFilterType.MachineName,
                SelectedFilterKeys = pc, BlackListId = id, RationalizationType = ProjectType.RationalizeApp }));
            // Runs after SaveProject; the counts read back below come from this processing of the
            // machine filter and black list.
            dar.ProcessFilteredApps(project);
            DARProjectList saved = Service(l => l.DarServices).GetDarProject(project);
            Assert.Equal("Wave 1", saved.ProjectName);
            Assert.Equal(name, saved.BlackList);
            Assert.Equal(DARFnmsFilterType.MachineName, saved.FilterType);
            Assert.Equal(1, saved.AppsToRationalize);
            Assert.Equal(new[] { title }, Service(l => l.DarServices).GetApplicationsToRationalize(project).Select(a => a.SoftwareTitleID));
            // the project list shows a company its own projects, and a service company those of the companies it serves
            Assert.Contains(Service(l => l.DarServices).GetAllDarProjects(Admin, SystemCompanyID, true), p => p.ContractID == project);
            Assert.DoesNotContain(Service(l => l.DarServices).GetAllDarProjects(Admin, Customer), p => p.ContractID == project);
        }

        [Fact]
        public void I13_DarInventory_ApplicationNotesAndOwners()
        {
            IDARIntegration dar = Service(l => l.DarServices);
            int title = 7000 + new Random().Next(999);
            // "3" is the evidence id; the notes are read back with EvidenceID 3 for the same
            // title.
            Assert.True(dar.EditAppNotes(Admin, title.ToString(), "3", "needs review"));
            // A short pause between the two notes; the list is expected newest first, "retire it"
            // before "needs review".
            System.Threading.Thread.Sleep(20);
            Assert.True(dar.EditAppNotes(Admin, title.ToString(), "3", "retire it"));
            var notes = dar.GetApplicationNotes(new DarApplicationNote { SoftwareTitleID = title, EvidenceID = 3 }).ToList();
            Assert.Equal(new[] { "retire it", "needs review" }, notes.Select(n => n.Notes));
            Assert.All(notes, n => Assert.Equal("admin", n.UserName));

            string owner = "Owner " + title;
            Assert.True(dar.EditOwner(Guid.NewGuid().ToString(), title.ToString(), "3", owner));
            // The same owner name given twice, under a different first argument, still yields only
            // one owner with that name.
            Assert.True(dar.EditOwner(Guid.NewGuid().ToString(), title.ToString(), "3", owner));   // known owners are reused
            Assert.Single(dar.GetDarOwners(null), o => o.OwnerFName == owner);

            // the inventory (FlexNet Manager's devices and users) of a project filtered by machine, and all of it
            string project = Guid.NewGuid().ToString();
            Exec("INSERT INTO dar_fnmsdeviceview (DeviceID, DeviceName, OperatingSystem) VALUES (" + title + ", 'PC-" + title + "', 'Windows 10'), (" + (title + 1) + ", 'PC-" + (title + 1) + "', 'Windows 11')");
            // The project's filter holds one id, title. Inventory filtered by the project shows
            // only PC-title, while GetAllInventory(true) includes PC-(title+1) as well.
            Exec("INSERT INTO dar_projectfilterid (ProjectID, UID1) VALUES ('" + project + "', '" + title + "')");
            Exec("INSERT INTO dar_fnmsuserview (UserID, FullName, AccountName) VALUES (" + title + ", 'Jane Roe', 'jroe')");
            Assert.Equal(new[] { "PC-" + title }, dar.GetAllInventory(false, project).Select(d => d.DeviceName));
            Assert.Contains(dar.GetAllInventory(true), d => d.DeviceName == "PC-" + (title + 1));
            Assert.Contains(dar.GetAllUsers(true), u => u.AccountName == "jroe");

            // an application of the project to migrate, with the action chosen for it
            Exec("INSERT INTO dar_projectstatus (ProjectID, RationalizationStatus) VALUES ('" + project + "', 1)");
            Exec("INSERT INTO dar_fnmsapplicationview (SoftwareTitleID, EvidenceID, Name, Publisher, Version) VALUES (" + title + ", 3, 'Reader', 'Adobe', '11')");
            Exec("INSERT INTO dar_projectapplicationsstate (ProjectID, SoftwareTitleID, EvidenceID, SelectedActionID) VALUES ('" + project + "', " + title + ", 3, " + (int)RecommendedAction.Retain + ")");
            MigrateApps app = Assert.Single(dar.GetApplicationsToMigrate(project));
            // SelectedAction comes back as the action's name, so Retain stored as an int reads
            // back as "Retain".
            Assert.Equal(("Reader", "Retain"), (app.Name, app.SelectedAction));
        }
    }
}
