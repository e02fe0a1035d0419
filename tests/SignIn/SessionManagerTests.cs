/*
 * Signs in through SessionManager inside a web request and checks what it leaves behind. A wrong
 * password is refused and sets no person. The right one fills the session and writes a forms
 * ticket cookie. The client offset is kept in the session, and Logout clears the person and the
 * cookie value. Login takes the salt and a hash made as SHA-1 of the password's SHA-1 and the
 * salt.
 */
using System.Web;
using System.Web.Security;
using AdminStudio.Data;
using AdminStudio.Web;
using AMSBusinessLayer;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.SignIn
{
    /// <summary>Session manager: a sign-in fills the session and writes the forms ticket; sign-out clears them.</summary>
    [Collection("Database")]
    public class SessionManagerTests
    {
        public SessionManagerTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void I16_SessionManager_LoginFillsSessionLogoutClearsIt()
        {
            InRequest(() =>
            {
                string error = null, salt = "s4lt";
                // Built the same way Login checks it: EncodeSha1 of EncodeSha1("admin") followed
                // by the salt "s4lt".
                string sent = PasswordManager.EncodeSha1(PasswordManager.EncodeSha1("admin") + salt);

                // The hash here belongs to the password "x", which is not admin's, so Login
                // returns false and no person is stored.
                Assert.False(SessionManager.Login("admin", EUserType.eAMSUser, "x", PasswordManager.EncodeSha1("x" + salt), salt, null, ref error));
                Assert.Null(SessionManager.LoggedPersonID);

                Assert.True(SessionManager.Login("admin", EUserType.eAMSUser, "admin", sent, salt, null, ref error));
                Assert.Equal("00000000-0000-0000-0000-000000000003", SessionManager.LoggedPersonID);
                Assert.Equal("AMS_SYSTEM", HttpContext.Current.Session["UserCompanyName"]);
                Assert.True(SessionManager.IsServicerCompanyUser);
                // The ticket is read back by decrypting the forms cookie; its UserData holds a
                // second ID, distinct from the person ID.
                FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName].Value);
                Assert.Equal("admin", ticket.Name);
                Assert.Equal("00000000-0000-0000-0000-000000000002", ticket.UserData);

                // The offset is stored as the string given, with no conversion.
                SessionManager.SetClientOffset("-60");
                Assert.Equal("-60", HttpContext.Current.Session["ClientOffset"]);

                SessionManager.Logout();
                Assert.Null(SessionManager.LoggedPersonID);
                // After Logout the forms cookie remains, with an empty value.
                Assert.Equal("", HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName].Value);
            });
        }
    }
}
