/*
 * Authenticates a user from the local person table, either by checking a certificate token when
 * one is given or by comparing an already-encrypted password with the stored one. Both
 * constructors run Initialize, which looks the person up by name with no directory service. If
 * Initialize throws, the person stays null, so Authenticate returns false, GetUser returns null
 * and GetRoles returns an empty string.
 */
using System;
using System.Collections;

using AdminStudio.Global;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;

namespace AMSBusinessLayer
{
	// ---------------------------------------------------------------------
	// AuthenticateSingleSignonDbUser :
	// Used in authenticating a Data Base user , using a already encrypted password
	// ---------------------------------------------------------------------
	public class AuthenticateSingleSignonDbUser : IAuthenticateUser
	{
		private string m_strUserName;
		private string m_strEncryptedPassword;
        private Person m_oPerson;
        private DBProvider m_oDbProvider;
        private string cert;

		/// <summary>
		/// The certificate is stored after Initialize; the three-argument constructor leaves it
		/// null, which selects the password check.
		/// </summary>
		public AuthenticateSingleSignonDbUser(DBProvider dbProvider, string strUserName, string strEncryptedPassword, string cert)
		{
            Initialize(dbProvider, strUserName, strEncryptedPassword);
            this.cert = cert;
		}

		public AuthenticateSingleSignonDbUser(DBProvider dbProvider, string strUserName, string strEncryptedPassword)
		{
            Initialize(dbProvider, strUserName, strEncryptedPassword);
        }

        private void Initialize(DBProvider dbProvider, string strUserName, string strEncryptedPassword)
        {
            try
            {
                m_oDbProvider = dbProvider;
                m_strUserName = strUserName;
                m_strEncryptedPassword = strEncryptedPassword;

                // Any exception from the lookup is swallowed here, leaving m_oPerson null.
                m_oPerson = PersonManager.GetUser(m_oDbProvider, m_strUserName, null, "");
            }
            catch
            {
            }
        }

        public bool Authenticate()
		{
            if(m_oPerson != null)
            {
                // disabled users are rejected
                if (!m_oPerson.IsDisabled)
                {
                    // When a certificate is present, the password is not checked. The person must
                    // still exist and be enabled, and the result is only the token's validity.
                    if (cert != null)
                    {
                        return TokenManager.IsValidCertToken(cert);
                    }
                    else
                    {
                        string userPassword = m_oPerson.Password;
                        if (userPassword != null)
                        {
                            // Stored and supplied encrypted strings must match exactly; a null
                            // stored password always fails.
                            if (userPassword.Equals(m_strEncryptedPassword))
                                return true;
                        }
                    }
                }
            }

            return false;
		}

		/// <summary>
		/// Joins the person's roles with commas; it does not check the disabled flag, and a missing
		/// person gives an empty string.
		/// </summary>
		public string GetRoles()
		{
			string sRoles = "";
            if(m_oPerson != null)
            {
                ArrayList roles = m_oPerson.Roles;
                if(roles != null)
                {
                    foreach (object role in roles)
                    {
                        if (sRoles.Length > 0)
                        {
                            sRoles += ",";
                        }
                        sRoles += role.ToString();
                    }
                }
            }
            return sRoles;
        }

        public Person GetUser()
        {
            return m_oPerson;
        }

        /// <summary>
        /// Locked simply means the person's disabled flag is set; an unknown user is reported as
        /// not locked.
        /// </summary>
        public bool IsLocked()
        {
            const bool bIsLocked = false;

            if (m_oPerson == null)
            {
                return bIsLocked;
            }
            return m_oPerson.IsDisabled;
        }
	}
}
