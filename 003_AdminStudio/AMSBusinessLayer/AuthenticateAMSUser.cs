/*
 * Checks an AMS user's login by comparing a salted hash sent by the client with one built from the
 * stored password. The stored password belongs to the Person that the constructor looks up by user
 * name, and every method uses that lookup's result. When the lookup fails or finds no one,
 * Authenticate and IsLocked return false and GetRoles returns an empty string.
 */
using System;
using System.Collections;
using System.Diagnostics;

using AdminStudio.Data;
using AdminStudio.Trace;

namespace AMSBusinessLayer
{
	public class AuthenticateAMSUser  : IAuthenticateUser
	{
		private string m_strUserName;
		private string m_strPassword;
		private string m_strPasswordSalt;
		private Person m_oPerson;
		private DBProvider m_oDbProvider;

		/// <summary>
		/// Exceptions from the lookup are swallowed, leaving m_oPerson null.
		/// </summary>
		public AuthenticateAMSUser(DBProvider dbProvider, string strUserName, string strPassword, string strPasswordSalt)
		{
			try 
			{
				m_oDbProvider = dbProvider;
				m_strUserName = strUserName;
				m_strPassword = strPassword;
				m_strPasswordSalt = strPasswordSalt;
				m_oPerson = PersonManager.GetUser(m_oDbProvider, m_strUserName, null, "");
			}
			catch
			{
				
			}
		}


		public  bool Authenticate()
		{
			TraceLog log = null; 
			if(m_oPerson != null && !m_oPerson.IsDisabled)
			{
				string strUserPassword = m_oPerson.Password;
				if(strUserPassword != null)
				{
					// A stored value counts as already hashed only when it starts with "SHA1" and
					// is exactly 44 characters long. Anything else is treated as plain text and
					// hashed with the prefix added, so both forms take the same path below.
					if(strUserPassword.StartsWith("SHA1") != true || strUserPassword.Length != 44)
						strUserPassword = "SHA1" + PasswordManager.EncodeSha1(strUserPassword);
					// The four-character prefix is stripped, the salt is appended and the result
					// is hashed again. The client's value must match exactly, since Equals
					// compares ordinally and is case-sensitive.
					string passwordToVerify = PasswordManager.EncodeSha1(strUserPassword.Substring(4, strUserPassword.Length-4) + m_strPasswordSalt);
					if(passwordToVerify.Equals(m_strPassword) == true)
                    {

                        log = GetLogObject();
                        if (log != null)
                        {
                            log.LogInfo(string.Format("AuthenticateAMSUSer::Authenticate(): Returning TRUE, Password matched!"));
                        }
                        return true;
                    }
					else
                    {
                        log = GetLogObject();
                        if (log != null)
                        {
                            log.LogError(string.Format("AuthenticateAMSUSer::Authenticate(): Passwords FAILED to match!!"));
                        }
                    }
				}
			}
            log = GetLogObject();
            if (log != null)
            {
                log.LogError(string.Format("AuthenticateAMSUSer::Authenticate(): Returning FALSE"));
            }
            return false;
		}

        /// <summary>
        /// If reading WebTrace.Instance throws, it is read once more and the level set to Verbose;
        /// an exception on that second read escapes to the caller.
        /// </summary>
        private TraceLog GetLogObject()
        {
            TraceLog log = null;
            try
            {
                log = WebTrace.Instance;
            }
            // at this point, the trace object is not initialized due to the website code side.
            catch (Exception exc)
            {
                // still want the trace object that used for the website code
                log = WebTrace.Instance;

                // switch the log level to Verbose for debug purposes.
                log.TraceLevel = TraceLevel.Verbose;
            }

            return log;
        }

		/// <summary>
		/// Joins roles with commas and no spaces, so roles Admin and User give "Admin,User".
		/// </summary>
		public string GetRoles()
		{
			string strRoles = "";
			if (m_oPerson!=null)
			{
				ArrayList roles=m_oPerson.Roles;
				if (roles!=null)
				{
					foreach(object role in roles )
					{
						if (strRoles.Length>0) strRoles += ",";
						strRoles += role.ToString();
					}
				}
			}
			return strRoles;
		}
		public Person GetUser()
		{
			return m_oPerson;
		}

		public bool IsLocked()
		{
			bool bIsLocked = false;
			if(m_oPerson == null) 
				return bIsLocked;
			return m_oPerson.IsDisabled;
		}
	}

}
