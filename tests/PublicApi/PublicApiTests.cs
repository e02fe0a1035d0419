using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AdminStudio.Public.Security;
using AdminStudio.Public.Session;
using AdminStudio.Public.WorkflowManager;
using AdminStudio.Public.WorkflowManager.Exceptions;
using WFM.Tests.Infrastructure;
using Xunit;

namespace WFM.Tests.PublicApi
{
    /// <summary>The public client API (002) over the seeded database (db/seed.sql admin/admin, db/seed-public.sql project).</summary>
    [Collection("Database")]
    public class PublicApiTests
    {
        const string Project = "Public API Project", Group = "Application Details";
        readonly DatabaseFixture db;

        public PublicApiTests(DatabaseFixture db) { this.db = db; }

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
            Assert.Throws<UnauthorizedAccessException>(() => refused.ValidateAuthentication());
        }

        [Fact]
        public void P2_ApplicationRequest_CreateSetSaveLoad()
        {
            var session = SignedIn();
            var created = ApplicationRequest.Create(session, Project, "P2 request " + Guid.NewGuid().ToString("N"));
            created.SetDataItem("Application Name", Group, "Notepad++ 8.6");
            created.SetDataItem("Package Type", Group, "MSI");
            created.Save();

            var loaded = ApplicationRequest.Load(session, created.ID);
            Assert.Equal(created.Name, loaded.Name);
            Assert.Equal("Notepad++ 8.6", loaded.GetDataItem("Application Name", Group));
            Assert.Equal("Package Application", loaded.CurrentWorkflowStepName);
        }

        [Fact]
        public void P2_ApplicationRequest_RefusesValuesOutsideTheChoicesAndUnknownNames()
        {
            var request = ApplicationRequest.Create(SignedIn(), Project, "P2 checks " + Guid.NewGuid().ToString("N"));
            Assert.Equal(new[] { "MSI", "App-V" }, request.GetAvailableChoices("Package Type", Group).Cast<string>());
            Assert.Throws<ArgumentOutOfRangeException>(() => request.SetDataItem("Package Type", Group, "ZIP"));
            Assert.Throws<DataGroupNotFound>(() => request.SetDataItem("Application Name", "No Such Group", "x"));
            Assert.Throws<ProjectNotFound>(() => ApplicationRequest.Create(request.Session, "No Such Project", "x"));
        }

        [Fact]
        public void P3_ProjectManager_ListsTheSeededProjectWithItsDataGroups()
        {
            var manager = new ProjectManager(SignedIn());
            DataRow project = manager.GetProjects().Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["Value"] == Project);
            var groups = manager.GetDataGroups((string)project["ID"], false).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Value"]);
            Assert.Equal(new[] { Group }, groups);
            var items = manager.GetDataGroupElements((string)project["ID"], "00000002-0000-0000-0000-000000000010").Tables[0];
            Assert.Equal("00000002-0000-0000-0000-000000000013~MSI|00000002-0000-0000-0000-000000000014~App-V",
                items.Rows.Cast<DataRow>().Single(r => (string)r["Value"] == "Package Type")["ValidValues"]);
        }

        [Fact]
        public void P6_Encryptor_SaltedHashIsSha1OfThePasswordsSha1AndTheSalt()
        {
            string salt = null;
            string hash = new Encryptor().HashPassword("password", ref salt);
            Assert.Matches("^[0-9a-f]{32}$", salt);
            // sha1("password") = 5baa61e4c9b93f3f0682250b6cf8331b7ee68fd8; the salt is appended to that hex text and hashed again.
            using (var sha1 = SHA1.Create())
            {
                string expected = string.Concat(sha1.ComputeHash(Encoding.ASCII.GetBytes("5baa61e4c9b93f3f0682250b6cf8331b7ee68fd8" + salt)).Select(b => b.ToString("x2")));
                Assert.Equal(expected, hash);
            }
            Assert.Null(new Encryptor().HashPassword(null, ref salt));
        }
    }
}
