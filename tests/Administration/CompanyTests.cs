/*
 * Integration tests of company administration, run in the shared "Database" xUnit collection. Most
 * tests first create a consumer company with a unique name through AddCompany, serviced by the
 * system company. They then drive the company, workflow-family, dashboard, preference and
 * deployment-site services and check what those services read back. Services are usually fetched
 * again through Service(...) between a write and the read that checks it. PostedFile supplies an
 * upload from bytes in memory, and BLogicExtensions adds a way to get the family service inside
 * the same Service(...) calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Administration
{
    /// <summary>Companies, their workflow families, preferences, SLA calendar and deployment sites.</summary>
    [Collection("Database")]
    public class CompanyTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the collection's fixture is handed to Use
        /// before every test body runs.
        /// </summary>
        public CompanyTests(DatabaseFixture db) { Use(db); }

        /// <summary>
        /// An HttpPostedFileBase kept wholly in memory, so a logo upload can be tested without a
        /// web request.
        /// </summary>
        sealed class PostedFile : HttpPostedFileBase
        {
            readonly string name; readonly byte[] data;
            public PostedFile(string name, byte[] data) { this.name = name; this.data = data; }
            public override string FileName => name;
            public override int ContentLength => data.Length;
            /// <summary>
            /// A new MemoryStream is built on each read, so every reader starts at position zero,
            /// however often the service reads it.
            /// </summary>
            public override Stream InputStream => new MemoryStream(data);
            public override void SaveAs(string filename) => File.WriteAllBytes(filename, data);
        }

        /// <summary>Adds a consumer company serviced by the system company, as the company page saves it.</summary>
        static Guid AddCompany(string name, HttpPostedFileBase logo = null, string logoRoot = "")
        {
            ICompanyService companies = Service(l => l.CompanyServices);
            Assert.True(companies.SaveCompany(Admin, new CompanyEditModel { Company = name, CRMID = "crm-" + name, CompanyUrl = "http://" + name + ".example" },
                SystemCompanyID, logo, logoRoot));
            return Service(l => l.CompanyServices).GetCompanies(Admin, SystemCompanyID).Single(c => c.Company == name).CompanyID;
        }

        [Fact]
        public void A3_Companies_AddWithLogoEditListDelete()
        {
            // A fresh temporary root per run means the later search for "*_logo.png" under it can
            // only find this test's logo.
            string root = Path.Combine(Path.GetTempPath(), "wfm-a3-" + Guid.NewGuid().ToString("N"));
            string name = Unique("Contoso");
            // The four bytes are only content; the test relies on the saved file name ending in
            // "_logo.png", not on what the bytes are.
            Guid id = AddCompany(name, new PostedFile("logo.png", new byte[] { 137, 80, 78, 71 }), root);
            ICompanyService companies = Service(l => l.CompanyServices);
            CompanyEditModel edit = companies.GetCompanyForEdit(id.ToString());
            Assert.Equal(name, edit.Company);
            Assert.Equal("http://" + name + ".example", companies.GetCompanyURL(id.ToString()));
            Assert.True(Directory.GetFiles(root, "*_logo.png", SearchOption.AllDirectories).Length == 1);
            // Access is checked both ways: the new company reaches the system company, and the
            // system company reaches the new one.
            Assert.Contains(SystemCompanyID, companies.GetAccessibleCompanyIds(id.ToString()), StringComparer.OrdinalIgnoreCase);
            Assert.Contains(id.ToString(), companies.GetAccessibleCompanyIds(SystemCompanyID), StringComparer.OrdinalIgnoreCase);
            Assert.Equal(new Guid(SystemCompanyID), Service(l => l.CompanyServices).GetServiceCompany(new WFMUser { CompanyId = id.ToString() }).CompanyID);   // serviced by it
            // The test expects no service company for Admin, unlike the consumer company's user
            // above.
            Assert.Null(Service(l => l.CompanyServices).GetServiceCompany(Admin));
            Assert.True(companies.IsAdminCompany(SystemCompanyID));

            // The model read for editing is saved again with a null logo and an empty root, to
            // check that a save without an upload keeps the stored logo path.
            edit.Company = name + " Ltd";
            Assert.True(Service(l => l.CompanyServices).SaveCompany(Admin, edit, SystemCompanyID, null, ""));
            CompanyEditModel saved = Service(l => l.CompanyServices).GetCompanyForEdit(id.ToString());
            Assert.EndsWith("_logo.png", edit.LogoPath);
            // The name and logo path are compared in one tuple: the name must be the new one and
            // the logo path the old one.
            Assert.Equal((name + " Ltd", edit.LogoPath), (saved.Company, saved.LogoPath));   // saved without a new logo, it keeps its logo

            Assert.True(Service(l => l.CompanyServices).DeleteCompany(id.ToString()));
            Assert.DoesNotContain(Service(l => l.CompanyServices).GetCompanies(Admin, SystemCompanyID), c => c.CompanyID == id);
        }

        [Fact]
        public void Companies_DuplicateNameIsRefused()
        {
            string name = Unique("Fabrikam");
            AddCompany(name);
            // Two cases are refused: a new company with a taken name, and an existing company
            // renamed to that name.
            Assert.False(Service(l => l.CompanyServices).SaveCompany(Admin, new CompanyEditModel { Company = name }, SystemCompanyID, null, ""));
            var other = Service(l => l.CompanyServices).GetCompanyForEdit(AddCompany(Unique("Northwind")).ToString());
            other.Company = name;
            Assert.False(Service(l => l.CompanyServices).SaveCompany(Admin, other, SystemCompanyID, null, ""));
        }

        [Fact]
        public void A4_WorkflowFamilies_AddListDelete()
        {
            Guid id = AddCompany(Unique("Litware"));
            CompanyEditModel edit = Service(l => l.CompanyServices).GetCompanyForEdit(id.ToString());
            Assert.False(string.IsNullOrEmpty(edit.ContainerTypeGUID));
            // Passing a family type and a name adds the family; an empty UpdateStatus marks
            // success, and the list then holds exactly that one family.
            WorkflowFamiliesStatus added = Service(l => l.CompanyServices).GetWorkflowFamilies(id.ToString(), edit.ContainerTypeGUID, "Office");
            Assert.Equal("", added.UpdateStatus);
            WorkflowFamilies office = Assert.Single(added.FamilyList);
            // Adding the same name a second time is refused, with "has been used" in the status.
            Assert.Contains("has been used", Service(l => l.CompanyServices).GetWorkflowFamilies(id.ToString(), edit.ContainerTypeGUID, "Office").UpdateStatus);
            Assert.Equal("Office", Assert.Single(Service(l => l.WFFamilyServiceOf()).GetApplicationFamilies(id.ToString())).ContainerName);
            // the same service then lists another company's families
            string other = AddCompany(Unique("Proseware")).ToString();
            ICompanyService companies = Service(l => l.CompanyServices);
            // With an empty type and name the call only lists, and each company sees only its own
            // families.
            Assert.Single(companies.GetWorkflowFamilies(id.ToString(), "", "").FamilyList);
            Assert.Empty(companies.GetWorkflowFamilies(other, "", "").FamilyList);

            // An empty result from the delete marks success.
            Assert.Empty(Service(l => l.CompanyServices).DeleteWorkflowFamilies(id.ToString(), office.ContainerGUID.ToString()));
            // a deleted family comes back when its name is added again
            Assert.Single(Service(l => l.CompanyServices).GetWorkflowFamilies(id.ToString(), edit.ContainerTypeGUID, "Office").FamilyList);

            // the company's active deployment sites (Disabled 0) list for its families
            foreach (string site in new[] { "Berlin", "Munich" })
                Assert.True(Service(l => l.DeploymentServices).SaveDeploymentSite(new DeploymentSiteEditModel { Companies = id.ToString(), DeploymentSiteName = site }, AdminID));
            // Sites saved without a Status count as active. The expected sequence is compared in
            // order, Berlin then Munich.
            Assert.Equal(new[] { "Berlin", "Munich" }, Service(l => l.WFFamilyServiceOf()).GetDeploymentSiteFamilies(id.ToString()).Select(f => f.ContainerName));
        }
        [Fact]
        public void A2_Dashboard_ShowsProjectsRequestsAndCompletedRequestsOfServicedCompanies()
        {
            string name = Unique("Adatum");
            Guid company = AddCompany(name);
            string contract = Guid.NewGuid().ToString(), phase = Guid.NewGuid().ToString();
            // Rows are inserted directly with MariaDB SQL (UUID, NOW, DATE_ADD). Visio's due date
            // is a day past and its risk date two days past. Acrobat gets an ApplicationEndDate,
            // so only Visio should list as a running request. Both rows are uploaded by AdminID.
            Exec("INSERT INTO ams_contracts (ContractID, ContractName, CompanyID, TemplateID, IsTestContract) VALUES ('" + contract + "', 'Desktop refresh', '" + company + "', UUID(), 0);" +
                "INSERT INTO ams_wfmajoritemtpl (WFMajorItemID, WFMajorItemName, SortOrder) VALUES ('" + phase + "', 'Packaging', 2);" +
                "INSERT INTO ams_application (ApplicationLName, CompanyID, ContractID, CurrentWFMajorItemID, StatusSummary, IsTestApplication, DueDate, RiskDate, UploadBy) VALUES " +
                "('Visio 2019', '" + company + "', '" + contract + "', '" + phase + "', 10, 0, DATE_ADD(NOW(), INTERVAL -1 DAY), DATE_ADD(NOW(), INTERVAL -2 DAY), '" + AdminID + "')," +
                "('Acrobat', '" + company + "', '" + contract + "', '" + phase + "', 90, 0, NOW(), NOW(), '" + AdminID + "');" +
                "UPDATE ams_application SET ApplicationEndDate = NOW() WHERE ApplicationLName = 'Acrobat'");
            IDashboardService dashboard = Service(l => l.DashboardServices);
            Assert.Contains(dashboard.GetCompanyProjectNames(Admin, SystemCompanyID), p => p.CompanyName == name && p.ProjectName == "Desktop refresh");
            var running = Assert.Single(dashboard.GetRequestData(Admin, SystemCompanyID), r => r.CompanyName == name);
            // The passed due date is expected to show as "Late", with the phase name taken from
            // the inserted major item.
            Assert.Equal(("Visio 2019", "Late", "Packaging"), (running.RequestName, running.RequestStatus, running.RequestPhase));
            Assert.Equal("Acrobat", Assert.Single(dashboard.GetCompletedRequestData(Admin, SystemCompanyID), r => r.CompanyName == name).RequestName);
            Assert.Empty(dashboard.GetRequestAssignmentData(Admin, SystemCompanyID).Where(r => r.CompanyName == name));
            Assert.Empty(dashboard.GetIssueData(Admin, SystemCompanyID).Where(r => r.CompanyName == name));
            Assert.Empty(dashboard.GetDARAppsData(Admin, company.ToString()));
            // a consumer company's user sees only the requests he uploaded
            var consumer = new WFMUser { PersonID = Guid.NewGuid().ToString(), CompanyId = company.ToString(), UserPermissions = new System.Collections.Generic.KeyValuePair<int, string>[0] };
            Assert.Empty(Service(l => l.DashboardServices).GetRequestData(consumer, company.ToString()));
            Assert.Single(Service(l => l.DashboardServices).GetCompanyProjectNames(consumer, company.ToString()));
            Assert.Empty(Service(l => l.DashboardServices).GetCompletedRequestData(consumer, company.ToString()));
            Assert.Empty(Service(l => l.DashboardServices).GetIssueData(consumer, company.ToString()));
            // a user of the service company without the right to manage projects does not see the serviced companies'
            var clerk = new WFMUser { PersonID = Guid.NewGuid().ToString(), CompanyId = SystemCompanyID, UserPermissions = new System.Collections.Generic.KeyValuePair<int, string>[0] };
            Assert.DoesNotContain(Service(l => l.DashboardServices).GetCompanyProjectNames(clerk, SystemCompanyID), p => p.CompanyName == name);
            Assert.DoesNotContain(Service(l => l.DashboardServices).GetRequestData(clerk, SystemCompanyID), r => r.CompanyName == name);
        }

        [Fact]
        public void A5_CompanyPreferences_CopiedToNewCompanySavedAndRead()
        {
            string name = Unique("Tailspin");
            Guid company = AddCompany(name);
            ICompanyPreferences prefs = Service(l => l.CompanyPreferences);
            Assert.Contains(prefs.GetAccountCompanyList(Admin), c => c.CompanyName == name);
            // A new company is expected to start with this preference set to "1", with "No" and
            // "Yes" as its choices.
            CompanyPreferencesList send = prefs.GetPreferencesByCompany(Admin, company.ToString()).Single(p => p.PreferenceName == "SendEmailToAutoImportedUsers");
            Assert.Equal("1", send.PreferenceValue);
            Assert.Equal(new[] { "No", "Yes" }, send.EnumValues.Select(v => v.Text).OrderBy(t => t));
            send.PreferenceValue = "0";
            // The save runs inside InRequest; only the new company's value changes to "0".
            InRequest(() => Assert.True(Service(l => l.CompanyPreferences).SavePreferences(new System.Collections.Generic.List<CompanyPreferencesList> { send }, company.ToString())));
            Assert.Equal("0", Service(l => l.CompanyPreferences).GetPreferencesByCompany(Admin, company.ToString()).Single(p => p.PreferenceName == "SendEmailToAutoImportedUsers").PreferenceValue);
            // the system company edits the global defaults
            Assert.Equal("1", Service(l => l.CompanyPreferences).GetPreferencesByCompany(Admin, SystemCompanyID).Single(p => p.PreferenceName == "SendEmailToAutoImportedUsers").PreferenceValue);
            Assert.Equal("1", Service(l => l.CompanyPreferences).GetConfigurationValue("SendEmailToAutoImportedUsers"));
        }

        [Fact]
        public void A7_DeploymentSites_AddEditListAndRefuseDuplicate()
        {
            string name = Unique("Woodgrove");
            Guid company = AddCompany(name);
            IDeploymentSiteService sites = Service(l => l.DeploymentServices);
            // A null ID gives an empty model whose company list already holds the new company.
            DeploymentSiteEditModel site = sites.DeploymentSiteForEdit(null, AdminID);
            Assert.Contains(site.CompaniesList, c => c.Text == name);
            site.Companies = company.ToString();
            string berlin = Unique("Berlin"), munich = Unique("Munich");
            site.DeploymentSiteName = berlin;
            Assert.True(sites.SaveDeploymentSite(site, AdminID));
            // The same model is saved again unchanged, and the repeated name is refused.
            Assert.False(Service(l => l.DeploymentServices).SaveDeploymentSite(site, AdminID));   // same name again
            DeploymentSiteList listed = Service(l => l.DeploymentServices).GetDeploymentSiteList(AdminID).Single(d => d.ContainerName == berlin);
            // A new site lists as active ("Active") and deployed ("Yes").
            Assert.Equal((name, "Active", "Yes"), (listed.CompanyName, listed.Disabled, listed.Deployed));

            DeploymentSiteEditModel edit = Service(l => l.DeploymentServices).DeploymentSiteForEdit(listed.DeploymentSiteId.ToString(), AdminID);
            Assert.Equal(berlin, edit.DeploymentSiteName);
            edit.DeploymentSiteName = munich;
            // Status 1 is expected to make the site list as "Inactive" under its new name.
            edit.Status = 1;
            Assert.True(Service(l => l.DeploymentServices).SaveDeploymentSite(edit, AdminID));
            Assert.Equal("Inactive", Service(l => l.DeploymentServices).GetDeploymentSiteList(AdminID).Single(d => d.ContainerName == munich).Disabled);
        }
    }

    /// <summary>
    /// The IBLogic argument is not used; the extension only lets the family service be picked
    /// inside the same Service(...) lambdas as the IBLogic properties. The cast throws if the
    /// resolver returns another type.
    /// </summary>
    static class BLogicExtensions
    {
        /// <summary>WFFamilyService is not a property of IBLogic: controllers take it from the resolver like this.</summary>
        public static IWFFamilyService WFFamilyServiceOf(this IBLogic logic) =>
            (IWFFamilyService)System.Web.Mvc.DependencyResolver.Current.GetService(typeof(IWFFamilyService));
    }
}
