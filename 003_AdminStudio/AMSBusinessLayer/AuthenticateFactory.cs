/*
 * Chooses the authentication class for the selected user type and passes each one only the
 * credentials it uses. AMS users get the encrypted password and salt, LDAP users the plain
 * password and directory service ID, and guests and single sign-on users the user name alone.
 */
using System;


using AdminStudio.Data;

namespace AMSBusinessLayer
{
	public class AuthenticateFactory
	{
		public static IAuthenticateUser GetAuthenticationObject(DBProvider provider, string strUserName, EUserType eSelectedUserType,
			 string strPassword, string strEncryptedPassword, string strPasswordSalt, string strDirectoryServiceID)
		{
			IAuthenticateUser oAuthenticationObject = null;
			if(eSelectedUserType == EUserType.eAMSUser)
			{
				oAuthenticationObject = new AuthenticateAMSUser(provider, strUserName, strEncryptedPassword, strPasswordSalt);
			}
			else if(eSelectedUserType == EUserType.eLdapUser)
			{
				oAuthenticationObject = new AuthenticateLdapUser(provider, strUserName, strPassword, strDirectoryServiceID);
			}
			else if(eSelectedUserType == EUserType.eGuestUser)
			{
				oAuthenticationObject = new AuthenticateGuestUser(provider, strUserName);
			}
			else if(eSelectedUserType == EUserType.eSSOUser)
			{
				oAuthenticationObject = new AuthenticateSingleSignonUser(provider, strUserName);
			}
			else if (eSelectedUserType == EUserType.eSSODBUser)
			{
				oAuthenticationObject = new AuthenticateSingleSignonDbUser(provider, strUserName, strPassword);
			}
			else if (eSelectedUserType == EUserType.eSSOinDBUser)
			{
				string ssoPassword = strPassword;
				// A user name with a backslash after its first character takes the single sign-on
				// path. Any other name takes the database path, with the password passed twice. An
				// unmatched user type returns null.
				if( strUserName.IndexOf('\\') > 0 )
				{
					oAuthenticationObject = new AuthenticateSingleSignonUser(provider, strUserName, ssoPassword);
				}
				else
				{
					oAuthenticationObject = new AuthenticateSingleSignonDbUser(provider, strUserName, strPassword, ssoPassword);
				}
			}
			return oAuthenticationObject;
		}
	}
}
