using System;
using System.Data;
using AdminStudio.Data;
using AdminStudio.Trace;
using AMSBusinessLayer;
using WFM.Tests.Infrastructure;
using Xunit;

namespace WFM.Tests.SignIn
{
    /// <summary>Database sign-in through AuthenticateFactory (job A1): the browser sends sha1(stored hash + salt).</summary>
    [Collection("Database")]
    public class SignInTests
    {
        readonly DatabaseFixture db;
        public SignInTests(DatabaseFixture db) { this.db = db; TestHost.UseDatabase(db); }

        static string ClientHash(string password, string salt)
        {
            return PasswordManager.EncodeSha1(PasswordManager.EncodeSha1(password) + salt);
        }

        static IAuthenticateUser Sign(DBProvider provider, string user, string password)
        {
            return AuthenticateFactory.GetAuthenticationObject(provider, user, EUserType.eAMSUser, password, ClientHash(password, "s4lt"), "s4lt", null);
        }

        [Fact]
        public void A1_DatabaseSignIn_AcceptsRightPasswordAndLoadsRoles()
        {
            DBProvider provider = DbProviderFactory.Create(WebTrace.Instance);
            IAuthenticateUser user = Sign(provider, "admin", "admin");
            Assert.True(user.Authenticate());
            Assert.False(user.IsLocked());
            Assert.Equal("admin", user.GetUser().UserName);
            Assert.Contains("00000000-0000-0000-0000-000000000002", user.GetRoles());
        }

        [Fact]
        public void DatabaseSignIn_RefusesWrongPasswordAndUnknownUser()
        {
            DBProvider provider = DbProviderFactory.Create(WebTrace.Instance);
            Assert.False(Sign(provider, "admin", "wrong").Authenticate());
            IAuthenticateUser nobody = Sign(provider, "nobody", "admin");
            Assert.False(nobody.Authenticate());
            Assert.False(nobody.IsLocked());
        }

        [Fact]
        public void DatabaseSignIn_RefusesLockedAccount()
        {
            string id = Guid.NewGuid().ToString();
            using (var c = db.Open())
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO ams_person (PersonID, UserName, FName, LName, Password, CompanyID, email, Disabled, IsGroup, IsAutoImported) " +
                    "VALUES ('" + id + "', 'locked.user', 'Locked', 'User', 'SHA1" + PasswordManager.EncodeSha1("secret") + "', '00000000-0000-0000-0000-000000000001', 'locked@localhost', 1, 0, 0)";
                cmd.ExecuteNonQuery();
            }
            DBProvider provider = DbProviderFactory.Create(WebTrace.Instance);
            IAuthenticateUser user = Sign(provider, "locked.user", "secret");
            Assert.False(user.Authenticate());
            Assert.True(user.IsLocked());
        }
    }
}
