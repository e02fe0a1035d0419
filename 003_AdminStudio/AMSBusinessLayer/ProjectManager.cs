/*
 * Static lookups that return IDs as strings: projects visible to a company, projects across the
 * whole system, and a project's requests whose status is marked active. Each opens a data reader,
 * copies the first column or the named ID column into an ArrayList, and closes the reader in
 * finally. Exceptions are swallowed, so a failed query yields either null or a partial list rather
 * than an error, depending on when each method creates its list.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using AMSBusinessLayer;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;

namespace AMSBusinessLayer
{
    public class ProjectManager
    {
        #region Type Definitions


         public enum EProjectStatusFilter : int
        {
            epsfInactive = 1,
            epsfActive = 0,
            epsfAll = 2,
            Active
        }
        
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// All members are static; an instance carries no state.
        /// </summary>
        public ProjectManager()
        {
        }
      

        #endregion

        #region Public Members
        /// <summary>
        /// Gets all the projects that are available in the given company.
        /// </summary>
        public static ArrayList GetAllProjects(DBProvider dbProvider, string strCompanyID, EProjectStatusFilter eStatusFilter)
        {
            IDataReader dataReader = null;
            ArrayList oStatusList = null;
            try
            {
                string strSQLQuery = null;
                // The company sees its own contracts and those of every company it serves through
                // AMS_ServiceCompanyJoin, ordered by company and then name.
                if (eStatusFilter == EProjectStatusFilter.epsfInactive || eStatusFilter == EProjectStatusFilter.epsfActive)
                {
                    strSQLQuery = "SELECT ContractID FROM AMS_Contracts WHERE (CompanyID=@CompanyID OR CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID=@CompanyID)) AND Disabled=@Status ORDER BY CompanyID, ContractName";
                    IDataParameter param = dbProvider.CreateParameter("@CompanyID", strCompanyID);
                    IDataParameter paramStatus = dbProvider.CreateParameter("@Status", eStatusFilter);
                    dataReader = dbProvider.ExecuteDatareader(System.Data.CommandType.Text, strSQLQuery, param, paramStatus);
                }
                else
                {
                    strSQLQuery = "SELECT ContractID FROM AMS_Contracts WHERE (CompanyID=@CompanyID OR CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID=@CompanyID)) ORDER BY CompanyID, ContractName";
                    IDataParameter param = dbProvider.CreateParameter("@CompanyID", strCompanyID);
                    dataReader = dbProvider.ExecuteDatareader(System.Data.CommandType.Text, strSQLQuery, param);                
                }

                // The list is created only after the query returns, so an exception while querying
                // makes the method return null, while one during reading returns the IDs read so
                // far.
                oStatusList = new ArrayList();
                while (dataReader != null && dataReader.Read())
                {
                    oStatusList.Add(System.Convert.ToString(dataReader[0]));
                }
            }
            catch
            {
                //Do nothing
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return oStatusList;
        }

        /// <summary>
        /// Gets all the projects irrespective of the company.
        /// </summary>
        public static ArrayList GetAllProjectsInSystem(DBProvider dbProvider, EProjectStatusFilter eStatusFilter)
        {
            IDataReader dataReader = null;
            ArrayList oStatusList = null;
            try
            {
                string strSQLQuery = null;
                // Same status mapping as GetAllProjects, but with no company scope and no ORDER
                // BY.
                if(eStatusFilter == EProjectStatusFilter.epsfInactive || eStatusFilter == EProjectStatusFilter.epsfActive)
                {
                    strSQLQuery = "SELECT ContractID FROM AMS_Contracts WHERE Disabled=@Status";

                    IDataParameter paramStatus = dbProvider.CreateParameter("@Status", eStatusFilter);
                    dataReader = dbProvider.ExecuteDatareader(System.Data.CommandType.Text, strSQLQuery, paramStatus);
                }
                else
                {
                    strSQLQuery = "SELECT ContractID FROM AMS_Contracts";
                    dataReader = dbProvider.ExecuteDatareader(System.Data.CommandType.Text, strSQLQuery);                
                }

                // As in GetAllProjects, a failed query returns null and a failure while reading
                // returns a partial list.
                oStatusList = new ArrayList();
                while (dataReader != null && dataReader.Read())
                {
                    oStatusList.Add(System.Convert.ToString(dataReader["ContractID"]));
                }
            }
            catch
            {
                //Do nothing
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return oStatusList;
        }

        //Get only Active applications.
        public static ArrayList GetAllActiveApplication(DBProvider dbProvider ,string ProjectID)
        {
            IDataReader dataReader = null;
            ArrayList oApplicationlList = null;
            try
            {
                // Joins each request to its status row and keeps those with IsActive = 1; requests
                // whose AppStatusID has no status row are left out.
                string strSQLQuery = "Select A.ApplicationID from AMS_Application A, AMS_ApplicationStatus AST " +
                                     " Where A.AppStatusID= AST.StatusID AND AST.IsActive = 1 AND ContractID=@ProjectID";
                // A null project ID is sent as an empty string.
                IDataParameter paramProject = dbProvider.CreateParameter("@ProjectID", (object)ProjectID ?? string.Empty);
                
                // Created before the query, so unlike the project lookups a failure returns an
                // empty or partial list, never null.
                oApplicationlList = new ArrayList();

                dataReader = dbProvider.ExecuteDatareader(System.Data.CommandType.Text, strSQLQuery, new IDataParameter[] { paramProject });
                while (dataReader != null && dataReader.Read())
                {
                    oApplicationlList.Add(System.Convert.ToString(dataReader["ApplicationID"]));
                }
            }
            catch
            {
                //Do nothing
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return oApplicationlList;
        }

        #endregion
    }
}
