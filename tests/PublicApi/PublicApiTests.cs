/*
 * Exercises the public client API against the seeded database. Each test talks to the same fixture
 * database, either through an AesSession built on its connection string or through TestHost's
 * static helpers, which the constructor points at that fixture. A session has to be authenticated
 * before the API objects are used on it, so most tests start from SignedIn. The tests cover
 * several parts of the API: requests created, saved, reloaded, advanced and assigned, projects and
 * their data groups listed, package results read from inserted rows, the automation launch failing
 * without an install, and the salted password hash.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AdminStudio.Public.Automation;
using AdminStudio.Public.ConflictSolver;
using AdminStudio.Public.Security;
using AdminStudio.Public.Session;
using AdminStudio.Public.WorkflowManager;
using AdminStudio.Public.WorkflowManager.Exceptions;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.PublicApi
{
    /// <summary>The public client API (002) over the seeded database (db/seed.sql admin/admin, db/seed-public.sql project).</summary>
    [Collection("Database")]
    public class PublicApiTests
    {
        /// <summary>
        /// Both names must match the seed; ApplicationRequest and ProjectManager look the project
        /// and the group up by these texts, and the lookups fail on any other spelling.
        /// </summary>
        const string Project = "Public API Project", Group = "Application Details";
        readonly DatabaseFixture db;

        /// <summary>
        /// Use hands the fixture to TestHost, so Exec, InRequest and WithFileShare reach the same
        /// database as the sessions made here.
        /// </summary>
        public PublicApiTests(DatabaseFixture db) { this.db = db; Use(db); }

        /// <summary>
        /// The assert fails the test at sign-in itself when the seeded credentials are refused, so
        /// later failures are not blamed on the API call that follows.
        /// </summary>
        AesSession SignedIn()
        {
            var session = new AesSession(db.ConnectionString);
            Assert.True(session.AuthenticateUser("admin", "admin"));
            return session;
        }

        [Fact]
        public void P1_AesSession_AcceptsTheRightPasswordAndRefusesAWrongOne()
        {
            Assert.True(new AesSession(db.ConnectionString).AuthenticateUser("admin", "admin"));
            var refused = new AesSession(db.ConnectionString);
            Assert.False(refused.AuthenticateUser("admin", "wrong"));
            // A refused AuthenticateUser leaves the session unauthenticated, and
            // ValidateAuthentication reports that by throwing rather than by returning false.
            Assert.Throws<UnauthorizedAccessException>(() => refused.ValidateAuthentication());

            // inside the web application: the session the start began, with the user the sign-in put there
            InRequest(() =>
            {
                // LoadFromWebSession builds its session from the person stored here; this ID is
                // the one SessionManager reports after the seeded admin signs in.
                System.Web.HttpContext.Current.Session["PersonID"] = "00000000-0000-0000-0000-000000000003";
                WithWebSettings(() => AesSession.LoadFromWebSession().ValidateAuthentication(), "AMSWebServer");
            });
        }

        [Fact]
        public void P2_ApplicationRequest_CreateSetSaveLoadAdvanceAssignAndItsMsiFiles()
        {
            WithFileShare(root =>
            {
                var session = SignedIn();
                // The Guid suffix keeps the name unique on the shared database, and the apostrophe
                // must come back unchanged from save and load, as the name comparison below
                // checks.
                string name = "O'Brien Tool " + Guid.NewGuid().ToString("N");
                var created = ApplicationRequest.Create(session, Project, name);
                created.SetDataItem("Application Name", Group, "Notepad++ 8.6");
                created.SetDataItem("Package Type", Group, "MSI");
                created.Save();

                // Load reads the request back from the database by its ID, so the values compared
                // next went through Save rather than staying in memory.
                var loaded = ApplicationRequest.Load(session, created.ID);
                Assert.Equal(new[] { name, name }, new[] { created.Name, loaded.Name });
                Assert.Equal("Notepad++ 8.6", loaded.GetDataItem("Application Name", Group));
                // A new request starts at the step Package Application; AdvanceWorkflow(false)
                // then moves it one step on, to Test Package.
                Assert.Equal("Package Application", loaded.CurrentWorkflowStepName);

                Assert.True(created.AdvanceWorkflow(false));
                Assert.Equal("Test Package", created.CurrentWorkflowStepName);
                created.SetWorkAssignments(CompanyType.Servicer, "Administrators", "admin");
                // Only the start of the stored assignment is checked, since the text kept for the
                // role may hold more after the user name.
                Assert.StartsWith("admin", (string)created.GetWorkAssignments(CompanyType.Servicer)["Administrators"]);

                // its package files on the share: the uploaded MSIs, the completed packages
                string upload = AdminStudio.Web.FileShare.FileShareHelper.GetAppUploadPath("AMS_SYSTEM", "Contoso", created.Name, created.ID);
                string download = AdminStudio.Web.FileShare.FileShareHelper.GetDownloadPath("AMS_SYSTEM", "Contoso", created.Name, created.ID);
                File.WriteAllText(Path.Combine(upload, "setup.msi"), "msi");
                File.WriteAllText(Path.Combine(upload, "readme.txt"), "txt");
                File.WriteAllText(Path.Combine(download, "packaged.msi"), "msi");
                // Only the .msi file in the upload folder is listed: readme.txt is left out, and
                // packaged.msi is left out because it sits in the download folder, which feeds the
                // completed packages instead.
                Assert.Equal(new[] { Path.Combine(upload, "setup.msi") }, created.GetMSIFiles().Cast<string>());
                Assert.Equal(new[] { Path.Combine(download, "packaged.msi") }, created.GetCompletedPackageFiles().Cast<string>());
            });
        }

        [Fact]
        public void ApplicationRequest_RefusesValuesOutsideTheChoicesAndUnknownNames()
        {
            var request = ApplicationRequest.Create(SignedIn(), Project, "P2 checks " + Guid.NewGuid().ToString("N"));
            // The choices come back in seed order, MSI before App-V.
            Assert.Equal(new[] { "MSI", "App-V" }, request.GetAvailableChoices("Package Type", Group).Cast<string>());
            // Each kind of bad input raises its own exception: a value outside the choices, an
            // unknown group, an unknown role and an unknown project.
            Assert.Throws<ArgumentOutOfRangeException>(() => request.SetDataItem("Package Type", Group, "ZIP"));
            Assert.Throws<DataGroupNotFound>(() => request.SetDataItem("Application Name", "No Such Group", "x"));
            Assert.Throws<RoleNotFound>(() => request.SetWorkAssignments(CompanyType.Servicer, "No Such Role", "admin"));
            var missing = Assert.Throws<ProjectNotFound>(() => ApplicationRequest.Create(request.Session, "No Such Project", "x"));
            Assert.Equal("The project 'No Such Project' was not found.", missing.Message); // StringResources.EXP_PRJ_NOT_FOUND
        }

        [Fact]
        public void P3_ProjectManager_ListsTheSeededProjectWithItsDataGroups()
        {
            var manager = new ProjectManager(SignedIn());
            // The first table of GetProjects holds a Value column with the name and an ID column;
            // Single fails if the seeded name appears twice.
            DataRow project = manager.GetProjects().Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["Value"] == Project);
            var groups = manager.GetDataGroups((string)project["ID"], false).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Value"]);
            Assert.Equal(new[] { Group }, groups);
            // The second argument is a data group ID taken from the seed.
            var items = manager.GetDataGroupElements((string)project["ID"], "00000002-0000-0000-0000-000000000010").Tables[0];
            // ValidValues packs the choices as ID~text pairs joined by '|', here one pair each for
            // MSI and App-V.
            Assert.Equal("00000002-0000-0000-0000-000000000013~MSI|00000002-0000-0000-0000-000000000014~App-V",
                items.Rows.Cast<DataRow>().Single(r => (string)r["Value"] == "Package Type")["ValidValues"]);
        }

        [Fact]
        public void P4_Package_ReadsTheValidationAndConflictResultsOfARequestsPackage()
        {
            const string app = "00000002-0000-0000-0000-000000000040";
            // Package 9401 is registered to the request through asAMSAppRegistrations, and the
            // validation and conflict rows point to it through PkgRowID_, which is how the Package
            // calls below find them.
            Exec("INSERT INTO cstblPackage (RowID, ProductName, ImportDate) VALUES (9401, 'Notepad++', GETDATE()); " +
                "INSERT INTO asAMSAppRegistrations (AMSAppGUID, PkgRowID_) VALUES ('" + app + "', 9401); " +
                "INSERT INTO cstblValidationResults (PkgRowID_, ICERule, Severity, ErrorString) VALUES (9401, 'ICE03', 2, 'Invalid format string'); " +
                "INSERT INTO cstblConflictResults (PkgRowID_, ACERule, DisplayString) VALUES (9401, 'ACE04', 'Same file, other version')");
            var package = (Package)Assert.Single(Package.GetPackages(SignedIn(), app));
            Assert.Equal("Notepad++", package.ProductName);
            Assert.Equal(app, package.GetAssociatedApplicationRequestID());
            var validation = (Package.ValidationData)Assert.Single(package.GetValidationResults());
            // Severity comes back as the text "2", though it was inserted as a number.
            Assert.Equal(new[] { "ICE03", "2", "Invalid format string" }, new[] { validation.ICE, validation.Severity, validation.Message });
            var conflict = (Package.ConflictData)Assert.Single(package.GetConflictResults());
            Assert.Equal(new[] { "ACE04", "Same file, other version" }, new[] { conflict.ACE, conflict.Message });
        }

        [Fact]
        public void P5_AutomationServices_NeedsTheAdminStudioInstallToStartTheJobLoader()
        {
            var session = SignedIn();
            session.AESUrl = "http://127.0.0.1:8080/";
            var request = ApplicationRequest.Create(session, Project, "P5 request " + Guid.NewGuid().ToString("N"));
            // The job description is built (request, callback, user certificate); JobManagerLoader.exe is looked up
            // under HKLM\Software\MinoNex\AdminStudio (ASLocation), which only a Windows AdminStudio install has.
            var ex = Assert.Throws<BaseException>(() => new AutomationServices(session).RunAsyncValidate(request.ID, true));
            Assert.StartsWith("Could not launch the Async process", ex.Message);
            // A null session is refused in the constructor, before any job is built.
            Assert.Throws<ArgumentNullException>(() => new AutomationServices(null));
        }

        [Fact]
        public void P6_Encryptor_SaltedHashIsSha1OfThePasswordsSha1AndTheSalt()
        {
            string salt = null;
            // The salt goes in as null and HashPassword fills it through the ref parameter, as 32
            // lowercase hex digits.
            string hash = new Encryptor().HashPassword("password", ref salt);
            Assert.Matches("^[0-9a-f]{32}$", salt);
            // sha1("password") = 5baa61e4c9b93f3f0682250b6cf8331b7ee68fd8; the salt is appended to that hex text and hashed again.
            using (var sha1 = SHA1.Create())
            {
                // The expected value takes SHA-1 over the ASCII of the first hash's hex text
                // followed by the salt, then writes each byte as two lowercase hex digits, 40
                // characters in all.
                string expected = string.Concat(sha1.ComputeHash(Encoding.ASCII.GetBytes("5baa61e4c9b93f3f0682250b6cf8331b7ee68fd8" + salt)).Select(b => b.ToString("x2")));
                Assert.Equal(expected, hash);
            }
            // A null password gives a null hash rather than an exception.
            Assert.Null(new Encryptor().HashPassword(null, ref salt));
        }
    }
}
