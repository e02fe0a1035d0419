/*
 * Drives sign-in, directory service setup and account import against a test LDAP server, calling
 * the services directly through TestHost. Each test that needs a directory service first saves one
 * through the fixture, then uses the id it gets back. The tests write rows straight into the
 * database with Exec to set up people, roles and groups. Sign-in tests build the login form as the
 * web page would post it. Two tests count this machine's open TCP connections to the directory
 * before and after, to show the services close what they open.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AdminStudio.Data;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Administration
{
    /// <summary>Sign-in through LoginService, directory services and accounts against the throwaway slapd.</summary>
    [Collection("Database")]
    public class DirectoryTests : IClassFixture<DirectoryFixture>
    {
        /// <summary>
        /// Class-wide fixture for the directory server; it supplies the port, base DN, password and
        /// the helpers that create and save directory services.
        /// </summary>
        readonly DirectoryFixture ldap;
        /// <summary>
        /// Passes the collection's database fixture to TestHost.Use and keeps the directory fixture
        /// for the helpers below.
        /// </summary>
        public DirectoryTests(DatabaseFixture db, DirectoryFixture ldap) { Use(db); this.ldap = ldap; }

        /// <summary>
        /// Builds an unsaved directory service model under a name made by Unique, binding with the
        /// given password; a wrong password lets a test check a failed connection.
        /// </summary>
        DirectoryServiceEdit NewDirectoryService(string password = DirectoryFixture.Password) => ldap.NewDirectoryService(Unique("WFMLDAP"), password);
        /// <summary>
        /// Saves a directory service under a fresh name and returns its id, which the tests pass on
        /// as the domain value at sign-in.
        /// </summary>
        string SaveDirectoryService() => ldap.SaveDirectoryService(Unique("WFMLDAP"));

        /// <summary>This machine's open connections to the directory (/proc/net/tcp: remote port, state ESTABLISHED).</summary>
        int OpenConnections() => File.ReadLines("/proc/net/tcp").Skip(1).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            .Count(f => f[2].EndsWith(":" + ldap.Port.ToString("X4")) && f[3] == "01");

        /// <summary>
        /// Returns the web project folder, which is passed to Login as its last argument.
        /// </summary>
        static string WebApp()
        {
            string dir = Path.Combine(DatabaseFixture.RepoRoot(), "WFMWeb");   // LoginService loads scripts/WfmScripts/xorDecrypt.js from here
            // Fails early, with a clear assert, if the script the login service needs is missing,
            // rather than later inside a sign-in.
            Assert.True(File.Exists(Path.Combine(dir, "scripts", "WfmScripts", "xorDecrypt.js")));
            return dir;
        }

        /// <summary>
        /// Fills a login form the way the page posts it: the plain password, the seed, and SHA1 of
        /// (SHA1 of the password followed by the seed). With the default seed, "admin" is hashed,
        /// then "8312" is appended to that hash before it is hashed again.
        /// </summary>
        static LoginViewModel Form(string password, string seed = "8312")
        {
            // Starting from GetEmptyLogin keeps whatever defaults the service puts in an empty
            // form.
            LoginViewModel model = Service(l => l.LoginService).GetEmptyLogin();
            model.SeedValue = seed;
            model.Password = password;
            model.EncriptedPwd = AMSBusinessLayer.PasswordManager.EncodeSha1(AMSBusinessLayer.PasswordManager.EncodeSha1(password) + seed);
            return model;
        }

        [Fact]
        public void A1_LoginService_SignsInDatabaseDirectoryAndGuestUsers()
        {
            // The saved service must show up in the login page's domain list, matched without
            // regard to the case of its id.
            string dsId = SaveDirectoryService();
            ILoginService login = Service(l => l.LoginService);
            Assert.Contains(login.GetEmptyLogin().Domains, d => d.Value.Equals(dsId, StringComparison.OrdinalIgnoreCase));

            // Domain "0" selects database accounts; GetUserType(false, "0") gives the type for a
            // non-guest database sign-in.
            ApplicationUser admin = login.Login("admin", null, "0", login.GetUserType(false, "0"), Form("admin"), WebApp());
            // ErrorStatus is the assert's message, so a failed sign-in reports why.
            Assert.True(admin.IsAuthenticated, admin.ErrorStatus);
            // The built-in admin belongs to the system company, which is also the service company.
            Assert.Equal((AdminID, "AMS_SYSTEM", true), (admin.PersonID, admin.CompanyName, admin.IsServiceCompany));
            Assert.Equal(SystemCompanyID, Service(l => l.LoginService).GetUserCompanyByID(admin.PersonID), StringComparer.OrdinalIgnoreCase);
            // The admin holds the administrators role directly.
            Assert.Contains("00000000-0000-0000-0000-000000000002", Service(l => l.LoginService).GetlogOnuserRoles(admin.PersonID).Cast<string>(), StringComparer.OrdinalIgnoreCase);
            // the permissions of the signed-in user: through his roles, and through the site principal of the forms identity
            Assert.Contains(Service(l => l.LoginService).GetloginUserPermission(admin.PersonID), p => p.Key == (int)WFMEnums.WFM_UI_Permission.Role_Edit && p.Value == "Role_Edit");
            // Same permission check through a forms identity and an explicit role list instead of
            // a person id.
            var identity = new System.Security.Principal.GenericIdentity(admin.PersonID, "Forms");
            Assert.Contains(Service(l => l.LoginService).GetloginUserPermission(identity, new[] { "00000000-0000-0000-0000-000000000002" }), p => p.Key == (int)WFMEnums.WFM_UI_Permission.TIMEOFF_ADMIN);

            // the directory user's password, as posted, binds to the directory
            string jdoe = Guid.NewGuid().ToString();
            // The person row ties jdoe to the saved directory service and to the directory entry's
            // distinguished name, which the login service binds with.
            Exec("INSERT INTO ams_person (PersonID, UserName, FName, LName, CompanyID, Disabled, IsGroup, IsAutoImported, DirectoryServiceID, DistinguishedName) VALUES ('" +
                jdoe + "', 'jdoe', 'John', 'Doe', '" + SystemCompanyID + "', 0, 0, 0, '" + dsId + "', 'CN=John Doe,OU=Users,DC=wfm,DC=local')");
            // Baseline of established connections to the directory port. OpenConnections matches
            // the remote port as four uppercase hex digits: a port of 389 becomes ":0185", state
            // "01".
            int open = OpenConnections();
            // Sign-in against the directory: the domain is the service id, and the password is the
            // directory's real one.
            ApplicationUser john = Service(l => l.LoginService).Login("jdoe", null, dsId, login.GetUserType(false, dsId), Form(DirectoryFixture.Password), WebApp());
            Assert.True(john.IsAuthenticated, john.ErrorStatus);
            Assert.Equal(jdoe, john.PersonID);
            // A wrong password fails the bind, so the user is not authenticated.
            Assert.False(Service(l => l.LoginService).Login("jdoe", null, dsId, EUserType.eutLDAP, Form("not-it"), WebApp()).IsAuthenticated);
            Assert.False(Service(l => l.LoginService).Login("jdoe", null, dsId, EUserType.eutLDAP, Form(""), WebApp()).IsAuthenticated);   // no password: an anonymous bind
            // the directory groups imported with a role each: their members get the roles through the groups' SIDs (tokenGroups, objectSid)
            string packRole = Guid.NewGuid().ToString(), adminRole = "00000000-0000-0000-0000-000000000002";
            // A fresh role, so the Packagers group grants something the admin group does not.
            Exec("INSERT INTO ams_roles (RoleID, RoleName, CompanyID) VALUES ('" + packRole + "', '" + Unique("Packaging") + "', '" + SystemCompanyID + "')");
            // Each directory group is imported as a group account carrying one role.
            foreach (var (cn, role) in new[] { ("WFM Admins", adminRole), ("Packagers", packRole) })
            {
                var group = new AccountsGroupsEditModel { DistinguishedName = "CN=" + cn + ",OU=Groups,DC=wfm,DC=local", DirectoryServiceID = dsId, UserName = cn, IsGroup = 1, CompanyId = SystemCompanyID };
                group.SelectedRoles.Add(role);
                Assert.True(Service(l => l.AccountsGroupsServices).SaveAccountsGroupsSite(group, Admin, AdminID));
            }
            // Lowercased so the comparison below ignores how the service spells the GUIDs.
            string[] roles = Service(l => l.LoginService).GetlogOnuserRoles(jdoe).Cast<string>().Select(r => r.ToLower()).ToArray();
            // jdoe belongs to both groups. Ordering by r != adminRole puts the administrators role
            // first, because false sorts before true, so the assert does not depend on the order
            // the service returns.
            Assert.Equal(new[] { adminRole, packRole }, roles.OrderBy(r => r != adminRole));
            // Roles inherited through groups also yield the administrators' Role_Edit permission.
            Assert.Contains(Service(l => l.LoginService).GetloginUserPermission(new System.Security.Principal.GenericIdentity(jdoe, "Forms"), roles), p => p.Key == (int)WFMEnums.WFM_UI_Permission.Role_Edit);
            // asmith has no person row inserted by this test, yet the directory sign-in succeeds.
            ApplicationUser anna = Service(l => l.LoginService).Login("asmith", null, dsId, EUserType.eutLDAP, Form(DirectoryFixture.Password), WebApp());
            Assert.True(anna.IsAuthenticated, anna.ErrorStatus);
            // She is only in Packagers, so exactly one role comes back: the one granted to that
            // group.
            Assert.Equal(packRole, Assert.Single(Service(l => l.LoginService).GetlogOnuserRoles(anna.PersonID).Cast<string>()), StringComparer.OrdinalIgnoreCase);
            // Uses <= so connections closed by other work in the meantime don't fail the check.
            Assert.True(OpenConnections() <= open);   // the sign-ins close the directory connections they open

            // a guest signs in by name only, as a database account
            Assert.Equal(EUserType.eutGuest, login.GetUserType(true, "0"));
            // A guest posts an empty form: no password and no hash.
            Assert.True(Service(l => l.LoginService).Login("admin", null, "0", EUserType.eutGuest, new LoginViewModel(), WebApp()).IsAuthenticated);
        }

        [Fact]
        public void Login_WrongPasswordAndLockedAccountAreRefused()
        {
            ILoginService login = Service(l => l.LoginService);
            // An SQL account with the wrong password.
            ApplicationUser wrong = login.Login("admin", null, "0", EUserType.eutSQL, Form("wrong"), WebApp());
            Assert.False(wrong.IsAuthenticated);
            // A plain refusal sets no error status; only the locked case below does.
            Assert.Null(wrong.ErrorStatus);
            ApplicationUser nobody = Service(l => l.LoginService).Login("nobody", null, "0", EUserType.eutSQL, Form("admin"), WebApp());
            Assert.False(nobody.IsAuthenticated);
            Assert.Null(nobody.ErrorStatus);   // not locked

            string name = Unique("locked");
            // A disabled account with a valid password, stored as "SHA1" followed by the hash, so
            // the refusal can only come from the lock.
            Exec("INSERT INTO ams_person (PersonID, UserName, Password, CompanyID, Disabled, IsGroup, IsAutoImported) VALUES (UUID(), '" + name + "', 'SHA1" +
                AMSBusinessLayer.PasswordManager.EncodeSha1("secret") + "', '" + SystemCompanyID + "', 1, 0, 0)");
            ApplicationUser locked = Service(l => l.LoginService).Login(name, null, "0", EUserType.eutSQL, Form("secret"), WebApp());
            Assert.False(locked.IsAuthenticated);
            // The locked account gives this error key, unlike a wrong password.
            Assert.Equal("User_is_locked", locked.ErrorStatus);
            // The guest path refuses a locked account too.
            Assert.False(Service(l => l.LoginService).Login(name, null, "0", EUserType.eutGuest, new LoginViewModel(), WebApp()).IsAuthenticated);
        }

        [Fact]
        public void A10_DirectoryServices_TestSaveEditAttributesDelete()
        {
            IActiveDirectoryService svc = Service(l => l.DirectoryService);
            // Binding with a bad password fails, and GetLastError keeps the directory's message.
            Assert.False(svc.TestConnection(NewDirectoryService("bad")));
            Assert.Contains("Invalid Credentials", svc.GetLastError());
            // A fresh service instance with the fixture password connects.
            Assert.True(Service(l => l.DirectoryService).TestConnection(NewDirectoryService()));

            string dsId = SaveDirectoryService();
            DirectoryServiceEdit edit = Service(l => l.DirectoryService).DirectoryServiceEdit(dsId);
            // The saved service reads back with the fixture's port and base DN, can be deleted,
            // and is reported as existing.
            Assert.Equal((ldap.Port, DirectoryFixture.BaseDN, true, true), (edit.HostPort, edit.BaseDN, edit.IsDeleteAllowed, edit.isDirectoryServicesExists));
            // A second service under a name already in use is refused.
            Assert.False(Service(l => l.DirectoryService).Save(new DirectoryServiceEdit { DirectoryServiceName = edit.DirectoryServiceName }));   // name taken

            // attribute mapping: the names come from the directory's schema
            IDirectoryServiceAttribute attrs = Service(l => l.DirectoryAttributeService);
            Assert.Contains(attrs.FetchDirectoryServiceNames(), d => d.Value.Equals(dsId, StringComparison.OrdinalIgnoreCase));
            // Attribute names are read from the directory's schema, so a standard attribute must
            // be offered.
            Assert.Contains(attrs.FetchDirectoryAttributeNames(dsId), a => a.Value == "telephoneNumber");
            var phone = new DirectoryServiceAttributeEdit { AttributeName = "telephoneNumber", AttributeAlias = "Phone", DirectoryServiceName = dsId };
            // Maps telephoneNumber to the alias Phone for this service.
            Assert.True(attrs.Save(phone));
            // After one save, both the name and the alias count exactly one mapping.
            Assert.Equal((1, 1), (Service(l => l.DirectoryAttributeService).GetAttributeNameCount(phone), Service(l => l.DirectoryAttributeService).GetAttributeAliasCount(phone)));
            // Ids are compared as Guid values so their case and text form don't matter.
            int attrId = Service(l => l.DirectoryAttributeService).GridDirectoryServiceAtrributes().Single(a => a.DirectoryServiceID == new Guid(dsId)).AttributeID;
            Assert.True(Service(l => l.DirectoryAttributeService).DeleteDirectoryServiceAttribute(attrId));

            // The attribute was removed first, then the service itself is deleted.
            Assert.True(Service(l => l.DirectoryService).Delete(dsId));
            Assert.DoesNotContain(Service(l => l.DirectoryService).GetDirectoryServices(), d => new Guid(d.DirectoryServiceID) == new Guid(dsId));
        }

        [Fact]
        public void A8_Accounts_BrowseDirectoryImportEditRolesDelete()
        {
            string dsId = SaveDirectoryService();
            IAccountsGroupsService accounts = Service(l => l.AccountsGroupsServices);
            // The accounts page lists the saved service among its choices.
            Assert.Contains(accounts.GetDirectoryServices().DirectoryServiceList, d => d.Value.Equals(dsId, StringComparison.OrdinalIgnoreCase));
            int open = OpenConnections();
            // Browse the directory's users; the second argument set to true, below, lists groups
            // instead.
            var users = Service(l => l.AccountsGroupsServices).GetAccountsByDirectoryService(dsId, false, true, null);
            // Matches on Text or Value, whichever holds the display name.
            var anna = users.Single(u => u.Text.Contains("Anna Smith") || u.Value.Contains("Anna Smith"));
            Assert.Contains(Service(l => l.AccountsGroupsServices).GetAccountsByDirectoryService(dsId, true, true, null), g => g.Value.Contains("Packagers") || g.Text.Contains("Packagers"));
            // the look-ups beneath: a user's groups and mail by his name in the directory, a user by domain\name, the groups named after the directory service
            var util = new AMSBusinessLayer.LdapUtil(new AMSBusinessLayer.DirectoryServiceConnection(AdminStudio.Data.DbProviderFactory.Create(AdminStudio.Trace.WebTrace.Instance), dsId));
            // jdoe's groups come back as full distinguished names.
            string[] groups = util.GetUserGroups("CN=John Doe,OU=Users,DC=wfm,DC=local");
            Assert.Contains("CN=WFM Admins,OU=Groups,DC=wfm,DC=local", groups);
            Assert.Contains("CN=Packagers,OU=Groups,DC=wfm,DC=local", groups);
            Assert.Equal("jdoe@wfm.local", util.GetEmailAddress("CN=John Doe,OU=Users,DC=wfm,DC=local"));
            // Domain\name form finds Anna's entry.
            AMSBusinessLayer.LdapUser found = util.GetLdapUserInfo("WFM\\asmith");
            Assert.Equal(("CN=Anna Smith,OU=Users,DC=wfm,DC=local", "Anna Smith"), (found.DistinguishedName, found.DisplayName));
            // Group keys are prefixed with the directory service's name and a backslash.
            Assert.True(util.GetAllGroups().ContainsKey(Service(l => l.DirectoryService).DirectoryServiceEdit(dsId).DirectoryServiceName + "\\Packagers"));

            // the directory group imported as a group account holding the administrators role: its people are found by role
            var group = new AccountsGroupsEditModel { DistinguishedName = "CN=Packagers,OU=Groups,DC=wfm,DC=local", DirectoryServiceID = dsId, UserName = "Packagers", IsGroup = 1, CompanyId = SystemCompanyID };
            group.SelectedRoles.Add("00000000-0000-0000-0000-000000000002");
            Assert.True(Service(l => l.AccountsGroupsServices).SaveAccountsGroupsSite(group, Admin, AdminID));
            System.Collections.Generic.List<AccountsGroupsList> byRole = null;
            // The look-up runs inside InRequest, with the result captured in byRole.
            InRequest(() => byRole = Service(l => l.DirectoryService).GetAdusersByRoes(SystemCompanyID, "").ToList());
            // Rows with UserType 0 are dropped; the rest are reduced to the part of the account
            // name after the last backslash.
            var members = byRole.Where(p => p.UserType != 0).Select(p => p.AccountName.Split('\\').Last()).ToList();   // Packagers' members (jdoe, if A1 imported him, is an account of his own)
            Assert.Contains("asmith", members);
            // No one outside Packagers' members and jdoe may appear.
            Assert.Empty(members.Except(new[] { "asmith", "jdoe" }));
            Assert.All(byRole, p => Assert.Equal("00000000-0000-0000-0000-000000000002", p.RoleId, StringComparer.OrdinalIgnoreCase));
            Assert.True(OpenConnections() <= open);   // the browse, the look-ups and users by role close the directory connections they open

            // a database account with the administrators role
            string name = Unique("packager");
            // A database account with a password and email, holding the administrators role.
            var model = new AccountsGroupsEditModel { UserName = name, Password = "Secret1", CompanyId = SystemCompanyID, Email = name + "@wfm.local", HiddenPwd = "x" };
            model.SelectedRoles.Add("00000000-0000-0000-0000-000000000002");
            Assert.True(Service(l => l.AccountsGroupsServices).SaveAccountsGroupsSite(model, Admin, AdminID));
            // Saving the same name again is refused.
            Assert.False(Service(l => l.AccountsGroupsServices).SaveAccountsGroupsSite(model, Admin, AdminID));   // duplicate user
            AccountsGroupsList listed = Service(l => l.AccountsGroupsServices).GetAccountsGroupsList(Admin, SystemCompanyID, "0").Single(a => a.AccountName == name);
            // The company's role list for this person marks the granted role as selected.
            var roles = Service(l => l.AccountsGroupsServices).GetRolesForCompany(null, "", name, listed.PersonId.ToString(), AdminID, false, SystemCompanyID);
            Assert.True(roles.Single(r => r.Value.Equals("00000000-0000-0000-0000-000000000002", StringComparison.OrdinalIgnoreCase)).Selected);

            // The edit form loads the account by its person id.
            AccountsGroupsEditModel edit = Service(l => l.AccountsGroupsServices).AccountsGroupsForEdit(new AccountsGroupsEditModel(), Admin, listed.PersonId.ToString(), SystemCompanyID, AdminID);
            Assert.Equal((name, name + "@wfm.local"), (edit.UserName, edit.Email));
            // DeleteAccount is given the person id of the listed row.
            edit.PersonId = listed.PersonId;
            Assert.True(Service(l => l.AccountsGroupsServices).DeleteAccount(edit));
            Assert.DoesNotContain(Service(l => l.AccountsGroupsServices).GetAccountsGroupsList(Admin, SystemCompanyID, "2"), a => a.AccountName == name);
        }
    }
}
