/*
 * Lets a guest sign in by user name alone, with no password check. The Person looked up at
 * construction must exist, be enabled, not be auto-imported and have no directory service ID.
 */
using System.Collections;

using AdminStudio.Data;
using AdminStudio.Trace;

namespace AMSBusinessLayer
{
	public class AuthenticateGuestUser  : IAuthenticateUser
	{
		private string m_strUserName;
		private Person m_oPerson;
		private DBProvider m_oDbProvider;

		/// <summary>
		/// Lookup exceptions are swallowed. A null person makes Authenticate and IsLocked return
		/// false and GetRoles return an empty string.
		/// </summary>
		public AuthenticateGuestUser(DBProvider dbProvider, string strUserName)
		{
			try 
			{
				m_oDbProvider = dbProvider;
				m_strUserName = strUserName;
				m_oPerson = PersonManager.GetUser(m_oDbProvider, m_strUserName, null, "");
			}
			catch
			{
				
			}
		}


		public  bool Authenticate()
		{
			if (m_oPerson != null &&  !m_oPerson.IsDisabled && !m_oPerson.IsAutoImported && m_oPerson.DirectoryServiceID == null) 
			{
				return true;
			}
			return false;

		}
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
