/*
 * Holds the single system account stored in AMS_SystemUser: the constructor reads the first row
 * and decrypts its password with an Encryptor keyed by the stored domain and user name. Property
 * setters record changes in a dirty flag, and Update writes them back, re-encrypting the password
 * with the current domain and user name so the next load can decrypt it. Errors are not thrown but
 * stored in ErrorMessage, with Update returning false.
 */
#region NameSpace
using System;
using System.Data;
using System.Web;

using EncryptionUtility;
using AdminStudio.Global;
using AdminStudio.Data;

#endregion

namespace AMSBusinessLayer
{
	public class SystemUser
	{
		/// <summary>
		/// Set by any setter that changes a value; it stays set after a successful Update, so a
		/// later Update writes again.
		/// </summary>
		bool             m_bIsDirty     = false;
		/// <summary>
		/// Null until a row is loaded or an insert succeeds; Update uses it to choose UPDATE over
		/// INSERT.
		/// </summary>
		string           m_strUserID    = null;
        DBProvider m_oDbProvider;
        string           m_strUserName  = "";
        string           m_strDomainName= "";
        string           m_strPassword  = "";
        string           m_strErrorMessage = "";

        public SystemUser(DBProvider dbProvider)
		{
            m_oDbProvider = dbProvider;
			InitObject();
		}

		public string UserID
		{
			get { return m_strUserID; }
		}

		public string UserName
		{
			get { return m_strUserName; }
			set { 
				if(m_strUserName != value)
				{	
					m_strUserName = value; 
					m_bIsDirty	  = true;
				}
			}
		}

		public string Password
		{
			get { return m_strPassword; }
			set {
				if(m_strPassword != value)
				{
					m_strPassword = value; 
					m_bIsDirty	  = true;
				}
			}
		}

		public string Domain
		{
			get { return m_strDomainName; }
			set { 
				if(m_strDomainName != value)
				{	
					m_strDomainName = value; 
					m_bIsDirty	  = true;
				}
			}
		}

		public string ErrorMessage
		{
			get { return m_strErrorMessage; }
		}
		
		private void InitObject()
		{
            IDataReader dataReader = null;

            try
            {
                string sSQL = "SELECT * FROM AMS_SystemUser";
                dataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, sSQL);

                // Only the first row is read; if the table is empty, the fields keep their
                // defaults and UserID stays null, so the next Update inserts.
                if (dataReader != null && dataReader.Read())
                {
                    m_strUserID = Convert.ToString(dataReader["SystemUserID"]);
                    // The as casts turn DBNull columns into null.
                    m_strUserName = dataReader["UserName"] as string;
                    m_strDomainName = dataReader["DomainName"] as string;

                    //decrypt the stored password value
                    String encryptedPassword = dataReader["Password"] as string;
                    Encryptor encryptor = new Encryptor(m_strDomainName, m_strUserName);
                    m_strPassword = encryptor.Decrypt(encryptedPassword);
                }
            }
            catch (Exception excep)
            {
                m_strErrorMessage = excep.Message;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
		}

		/// <summary>
		/// Returns true at once when nothing changed; otherwise it returns true only if the
		/// statement affected a row.
		/// </summary>
		public bool Update()
		{
			try
			{
				if(!m_bIsDirty)
				{
					return true;
				}

				string sSQL	= null;
				string sUserID = null;

				if(m_strUserID != null)
				{
					sUserID = m_strUserID;
					
					sSQL = string.Format(
						@"UPDATE AMS_SystemUser 
						SET UserName = @UserName, DomainName = @DomainName, Password = @Password
						WHERE SystemUserID = @UserID");
				}
				else
				{
					// A new ID is generated for the insert and kept only if the insert succeeds,
					// so a failed insert is retried with a fresh ID.
					sUserID		= Convert.ToString(m_oDbProvider.GetNewID());
					sSQL		=  string.Format(
						@"INSERT INTO AMS_SystemUser (SystemUserID, UserName, Password, DomainName)
							VALUES (@UserID, @UserName, @Password, @DomainName)");
				}

				//encrypt the password
                Encryptor encryptor = new Encryptor(m_strDomainName, m_strUserName);
                string encryptedPassword = encryptor.Encrypt(m_strPassword);

                IDataParameter[] parameters = new IDataParameter[4];
                parameters[0] = m_oDbProvider.CreateParameter("@UserName", m_strUserName);
                parameters[1] = m_oDbProvider.CreateParameter("@DomainName", m_strDomainName);
                parameters[2] = m_oDbProvider.CreateParameter("@Password", encryptedPassword);
                parameters[3] = m_oDbProvider.CreateParameter("@UserID", sUserID);

                
                if(m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSQL, parameters)>0)
				{
					m_strUserID = sUserID;
					return true;
				}
			}
			catch(Exception excep)
			{
				m_strErrorMessage = excep.Message;
			}

			return false;
		}
	}
}
