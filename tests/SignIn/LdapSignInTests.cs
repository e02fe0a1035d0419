using System;
using AdminStudio.Data;
using AdminStudio.Trace;
using AMSBusinessLayer;
using LDAPDirectoryServices;
using WFM.Tests.Infrastructure;
using Xunit;

namespace WFM.Tests.SignIn
{
    /// <summary>Directory sign-in (job A1, LDAP users) and group look-up against the throwaway slapd.</summary>
    [Collection("Database")]
    public class LdapSignInTests : IClassFixture<DirectoryFixture>
    {
        const string JohnDN = "CN=John Doe,OU=Users,DC=wfm,DC=local";
        readonly DatabaseFixture db;
        readonly DirectoryFixture ldap;
        static string s_directoryServiceID;

        public LdapSignInTests(DatabaseFixture db, DirectoryFixture ldap)
        {
            this.db = db;
            this.ldap = ldap;
            TestHost.UseDatabase(db);
        }

        /// <summary>Saves the directory service as the settings page does, and John Doe as an imported account of it.</summary>
        string DirectoryServiceID(DBProvider provider)
        {
            if (s_directoryServiceID != null)
                return s_directoryServiceID;
            var dsc = new DirectoryServiceConnection(provider, EDirectoryServiceType.AD);
            dsc.DirectoryServiceName = "WFMLDAP" + ldap.Port;
            dsc.HostName = "127.0.0.1";
            dsc.HostPort = ldap.Port;
            dsc.DistinguishedName = DirectoryFixture.BaseDN;
            dsc.DomainName = "wfm.local";
            dsc.AdminUserName = DirectoryFixture.AdminDN;
            dsc.AdminPassword = DirectoryFixture.Password;
            Assert.True(dsc.Update());
            using (var c = db.Open())
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO ams_person (PersonID, UserName, FName, LName, CompanyID, email, Disabled, IsGroup, IsAutoImported, DirectoryServiceID, DistinguishedName) " +
                    "VALUES ('" + Guid.NewGuid() + "', 'jdoe', 'John', 'Doe', '00000000-0000-0000-0000-000000000001', 'jdoe@wfm.local', 0, 0, 0, '" + dsc.DirectoryServiceID + "', '" + JohnDN + "')";
                cmd.ExecuteNonQuery();
            }
            return s_directoryServiceID = dsc.DirectoryServiceID;
        }

        [Fact]
        public void A1_LdapSignIn_BindsAsTheDirectoryUser()
        {
            DBProvider provider = DbProviderFactory.Create(WebTrace.Instance);
            string dsId = DirectoryServiceID(provider);

            IAuthenticateUser user = AuthenticateFactory.GetAuthenticationObject(provider, "jdoe", EUserType.eLdapUser, DirectoryFixture.Password, null, null, dsId);
            Assert.True(user.Authenticate());
            Assert.Equal("jdoe", user.GetUser().UserName);

            IAuthenticateUser wrong = AuthenticateFactory.GetAuthenticationObject(provider, "jdoe", EUserType.eLdapUser, "not-it", null, null, dsId);
            Assert.False(wrong.Authenticate());
        }

        [Fact]
        public void A8_DirectoryLookUp_FindsUserAndGroups()
        {
            DBProvider provider = DbProviderFactory.Create(WebTrace.Instance);
            var util = new LdapUtil(new DirectoryServiceConnection(provider, DirectoryServiceID(provider)));

            string[] groups = util.GetUserGroups(JohnDN);
            Assert.Contains("CN=WFM Admins,OU=Groups,DC=wfm,DC=local", groups);
            Assert.Contains("CN=Packagers,OU=Groups,DC=wfm,DC=local", groups);
            Assert.Equal("jdoe@wfm.local", util.GetEmailAddress(JohnDN));

            LdapUser found = util.GetLdapUserInfo("WFM\\asmith");
            Assert.Equal("CN=Anna Smith,OU=Users,DC=wfm,DC=local", found.DistinguishedName);
            Assert.Equal("Anna Smith", found.DisplayName);

            Assert.True(util.GetAllGroups().ContainsKey("WFMLDAP" + ldap.Port + "\\Packagers"));
        }

        [Fact]
        public void A10_DirectoryUserAttributes_ReadFromTheSchemaEntries()
        {
            DBProvider provider = DbProviderFactory.Create(WebTrace.Instance);
            string[] attributes = new DirectoryServiceConnection(provider, DirectoryServiceID(provider)).GetUserAttributes();
            Assert.Contains("mail", attributes);
            Assert.Contains("sAMAccountName", attributes);
            Assert.Contains("telephoneNumber", attributes);
        }

        [Fact]
        public void DirectoryConnection_RefusesWrongAdminPassword()
        {
            using (var conn = new LdapConnection("127.0.0.1", ldap.Port, DirectoryFixture.AdminDN, "bad", System.DirectoryServices.AuthenticationTypes.Secure))
            {
                conn.DistinguishedName = DirectoryFixture.BaseDN;
                Assert.False(conn.Connect());
                Assert.Contains("Invalid Credentials", conn.ErrorMessage);
            }
        }
    }
}
