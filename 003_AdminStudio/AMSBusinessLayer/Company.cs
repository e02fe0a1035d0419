/*
 * Represents one company record and loads its name, logo, URL and service-company details lazily
 * from AMS_Company and AMS_ServiceCompanyJoin. Each getter checks only its own field against a
 * not-loaded value, but InitCompany fills all of them at once. The Get* methods each query one
 * table by company ID and return related IDs as strings. Delete wraps InternalDelete in a
 * transaction. InternalDelete first recurses into customer companies and asks Template, Project
 * and Application objects to delete themselves, then removes the company's own rows child-first,
 * so each subquery still finds the rows it joins through.
 */
using System;
using System.Collections;
using System.Data;

using AdminStudio.Data;


namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for Company.
	/// </summary>
	public class Company
	{
		string m_strCompanyID = null;
		string m_strServiceCompanyID = null; //this means that the company has a servicecompany for their redist.		
		string m_strCompanyName = null;
		string m_Companylogo = null;
		DBProvider m_oDbProvider = null;
		string m_CompanyUrl = null;
		/// <summary>
		/// -1 marks the flag as not yet loaded; after a row is read it holds the IsServiceCompany
		/// column, and any value above 0 counts as a service company.
		/// </summary>
		int m_nServicerCompany = -1;
		/// <summary>
		/// Only stores the provider and ID; no database access happens until a lazily loaded
		/// property is read.
		/// </summary>
		public Company(DBProvider dbProvider, string strCompanyID)
		{
			m_oDbProvider = dbProvider;
			m_strCompanyID = strCompanyID;
		}

		public static Company GetInstance(DBProvider dbProvider, string strCompanyID)
		{
			return new Company(dbProvider, strCompanyID);
		}

		public string CompanyID
		{
			get
			{
				return m_strCompanyID;
			}
		}
		public string CompanyName
		{
			get
			{
				// If a field is still null after loading, for example when no row matches, every
				// read of the property queries the database again.
				if (m_strCompanyName == null)
					InitCompany();
				return m_strCompanyName;
			}
		}
		public string CompanyLogo
		{
			get
			{
				if(m_Companylogo == null)
					InitCompany();
				return m_Companylogo;
			}
		}
		public string CompanyUrl
		{
			get
			{
				if(m_CompanyUrl == null)
					InitCompany();
				return m_CompanyUrl;
			}
		}
		public bool IsServiceCompany
		{
			get
			{
				if (m_nServicerCompany == -1)
					InitCompany();
				if (m_nServicerCompany > 0)
					return true;
				return false;
			}
		}
		public string ServicerCompanyID
		{
			get
			{
				// Stays null when the company is a service company, because
				// InitServicerInformation skips the lookup then, or when no join row exists; in
				// both cases each read queries again.
				if (m_strServiceCompanyID == null)
					InitCompany();
				return m_strServiceCompanyID;
			}
		}

		/// <summary>
		/// Unlike the other Get* methods, errors are logged instead of thrown. A failure before the
		/// list is created returns null, and a failure while reading returns the rows read so far.
		/// </summary>
		public ArrayList GetRoles()
		{
			ArrayList roleIDs = null;
			IDataReader dataReader = null;

			try
			{				
				string sSql = "SELECT RoleID FROM AMS_Roles WHERE CompanyID = @CompanyID";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID);
				dataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, sSql, param); 
				roleIDs = new ArrayList();
				while(dataReader!=null && dataReader.Read())
					roleIDs.Add(Convert.ToString(dataReader[0]));
			}
			catch(Exception ex)
			{
				m_oDbProvider.GetTraceObject().LogError("AMSBusinessLayer.Company.GetRoles error " + ex.Message);
				m_oDbProvider.GetTraceObject().LogError(ex);
			}
			finally
			{
				if(dataReader!=null)
					dataReader.Close();
			}

			return roleIDs;
		}
		/// <summary>
		/// Returns true after InternalDelete and Commit succeed. On any exception it logs the
		/// error, rolls back if a transaction was started and returns false. Errors during logging
		/// or rollback are swallowed, so finally still closes the connection.
		/// </summary>
		public bool Delete()
		{
			DBConnection conn = null;
			IDbTransaction trans = null;
			bool bReturn = false;
			try
			{
				conn = m_oDbProvider.GetConnection();
				if (conn.State != ConnectionState.Open)
					conn.Open();
				
				trans = conn.BeginTransaction();
				InternalDelete();
				trans.Commit();
				bReturn = true;
			}
			catch (Exception e)
			{
				try
				{
					m_oDbProvider.GetTraceObject().LogError("AMSBusinessLayer.Company.Delete error " + e.Message);
					m_oDbProvider.GetTraceObject().LogError(e);

					if (trans != null)
						trans.Rollback();
				}
				catch(Exception)
				{
				}
			}
			finally
			{
				if(conn != null)
					conn.Close();
			}
			return bReturn;
		}


		public ArrayList GetTemplates()
		{
			ArrayList templateIDs = null;
			IDataReader dataReader = null;
			try
			{
				// Templates are matched on the SCompanyID column.
				string sSql = "SELECT TemplateID FROM AMS_Templates WHERE SCompanyID = @CompanyID";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID);
				dataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, sSql, param); 
				templateIDs = new ArrayList();
				while(dataReader!= null && dataReader.Read())
					templateIDs.Add(Convert.ToString(dataReader[0]));
			}
			finally
			{
				if (dataReader != null)
					dataReader.Close();
			}

			return templateIDs;
		}

		public ArrayList GetProjects()
		{
			ArrayList projectIDs = null;
			IDataReader dataReader = null;

			try
			{
				// Contracts with IsTestContract = 1 are left out.
				string sSql = "SELECT ContractID FROM AMS_Contracts WHERE CompanyID = @CompanyID AND IsTestContract!=1 ";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID);
				dataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, sSql, param); 
				projectIDs = new ArrayList();
				while(dataReader!=null && dataReader.Read())
					projectIDs.Add(Convert.ToString(dataReader[0]));
			}
			finally
			{
				if(dataReader!=null)
					dataReader.Close();
			}

			return projectIDs;
			
		}


		public ArrayList GetApplications()
		{
			ArrayList appIDs = null;
			IDataReader dataReader = null;
			try
			{
				string sSql = "SELECT ApplicationID FROM AMS_Application WHERE CompanyID = @CompanyID";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID);
				dataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, sSql, param); 
				appIDs = new ArrayList();
				while(dataReader!=null && dataReader.Read())
					appIDs.Add(Convert.ToString(dataReader[0]));
			}
			finally
			{
				if(dataReader != null)
					dataReader.Close();
			}

			return appIDs;
		}

		/// <summary>
		/// Companies for which this one is listed as ServiceCompanyID.
		/// </summary>
		public ArrayList GetCustomerCompanies()
		{
			ArrayList customerCompanyIDs = null;
			IDataReader dataReader = null;
			try
			{
				string sSql = "SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID = @CompanyID";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID);
				dataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, sSql, param); 
				customerCompanyIDs = new ArrayList();
				while(dataReader!=null && dataReader.Read())
					customerCompanyIDs.Add(Convert.ToString(dataReader[0]));
			}
			finally
			{
				if (dataReader != null)
					dataReader.Close();
			}

			return customerCompanyIDs;
		}

		/// <summary>
		/// Opens no transaction of its own and lets exceptions from any step propagate. Dependent
		/// objects are removed first, and customer companies are deleted recursively down the whole
		/// chain.
		/// </summary>
		internal bool InternalDelete()
		{
			ArrayList customerCompanies = GetCustomerCompanies();

			if (customerCompanies != null)
				foreach(string customerCompanyID in customerCompanies)
				{
					Company customerCompany = new Company(m_oDbProvider, customerCompanyID);
					customerCompany.InternalDelete();
				}

			ArrayList templates = GetTemplates();

			if(templates != null)
				foreach (string templateID in templates)
				{
					Template template = new Template(m_oDbProvider, templateID);
					template.InternalDelete();
				}

			ArrayList projects = this.GetProjects();

			if (projects != null)
				foreach (string projectID in projects)
				{
					Project project = new Project(m_oDbProvider, projectID);
					project.InternalDelete();
				}

			ArrayList apps = this.GetApplications();

			if(apps != null)
				foreach(string appID in apps)
				{
					Application app = new Application(m_oDbProvider, appID);
					app.InternalDelete();
				}

			IDataParameter compIDParam = m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID);
			// Entries, then containers, then container types: each statement finds its rows
			// through the next table's CompanyID, so deleting the types first would leave the
			// earlier subqueries matching nothing.
			string sSql = "DELETE FROM AMS_ContainerEntries WHERE ContainerGUID IN (SELECT ContainerGUID from AMS_Containers WHERE ContainerTypeGUID IN (SELECT ContainerTypeGUID from AMS_ContainerTypes WHERE CompanyID = @CompanyID))";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			sSql = @"DELETE FROM AMS_Containers WHERE ContainerTypeGUID IN (SELECT ContainerTypeGUID from AMS_ContainerTypes WHERE CompanyID = @CompanyID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			sSql = @"DELETE FROM AMS_ContainerTypes WHERE CompanyID = @CompanyID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			sSql = "DELETE AMS_CompanyBU WHERE CompanyID = @CompanyID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			// Removes join rows in both directions: where this company is the servicer and where
			// it is a customer.
			sSql = "DELETE AMS_ServiceCompanyJoin WHERE ServiceCompanyID = @CompanyID OR CompanyID = @CompanyID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			// These three deletes must run before AMS_Roles and AMS_Person are cleared, because
			// their subqueries take the IDs from those tables.
			sSql = "DELETE FROM AMS_PersonRole WHERE PersonID IN (SELECT PersonID FROM AMS_Person WHERE CompanyID = @CompanyID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			sSql = "DELETE FROM AMS_RolePermission WHERE RoleID IN (SELECT RoleID FROM AMS_Roles WHERE CompanyID = @CompanyID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			sSql = "DELETE FROM AMS_ReportRoles WHERE RoleID IN (SELECT RoleID FROM AMS_Roles WHERE CompanyID = @CompanyID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			sSql = "DELETE AMS_Roles WHERE CompanyID = @CompanyID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			sSql = "DELETE AMS_Person WHERE CompanyID = @CompanyID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			sSql = "DELETE AMS_Company WHERE CompanyID = @CompanyID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSql, compIDParam);

			return true;
		}

		/// <summary>
		/// The base fields must load first, because InitServicerInformation decides from
		/// m_nServicerCompany whether to look up a servicer.
		/// </summary>
		void InitCompany()
		{
			InitCompanyBase();
			InitServicerInformation();
		}
		void InitCompanyBase()
		{
			// For a trimmed ID of 10 characters or fewer nothing is queried, and the fields keep
			// their not-loaded values.
			if(m_strCompanyID.Trim().Length > 10)
			{
				string sSql = "SELECT CompanyName,IsServiceCompany,Isnull(logofilePath,'') logofilePath, MypageURL AS CompanyUrl FROM AMS_Company WITH (NOLOCK) WHERE CompanyID = @CompanyID";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID);

				using (IDataReader dataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, sSql, param))
				{
					// If several rows match, the last row read wins. logofilePath comes back as an
					// empty string instead of NULL because of the ISNULL in the query.
					while (dataReader != null && dataReader.Read())
					{
						m_strCompanyName = dataReader["CompanyName"].ToString();
						m_nServicerCompany = Convert.ToInt32(dataReader["IsServiceCompany"]);
						m_Companylogo = dataReader["LogoFilePath"].ToString();
						m_CompanyUrl = dataReader["CompanyUrl"].ToString();
					}

					if (dataReader != null)
						dataReader.Close();
				}
			}
		}
		void InitServicerInformation()
		{
			// Runs when the flag is 0 or still -1. Nothing is stored when ExecuteScalar returns
			// null.
			if (m_nServicerCompany <= 0)
			{
				string sSql = "SELECT ServiceCompanyID FROM AMS_ServiceCompanyJoin WITH (NOLOCK) WHERE CompanyID = @CompanyID";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", m_strCompanyID);
				object vRet = m_oDbProvider.ExecuteScalar(CommandType.Text, sSql, param);

				if (vRet != null)
					m_strServiceCompanyID = vRet.ToString(); //customercompany
			}
		}
	}
}
