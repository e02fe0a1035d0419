/*
 * Lists the enabled containers of one parent object whose container type is either application
 * families or deployment sites, returning rows as WorkflowFamilies view models through the
 * inherited GetGridResults. Each public method fills a fixed query with the escaped company ID.
 */
using System;
using System.Collections.Generic;

using AdminStudio.Data;
using DataModel = WFM.Data;
using WFM.Data;
using WFM.DARIntegration;
using AdminStudio.Data.RelationalObjects;

namespace WFM.DataService
{
    public class WFFamilyService : LogicServiceBase<IWFFamilyService>, IWFFamilyService
    {
        #region WFFamilys
       
        /// <summary>
        /// Counts a container as enabled only when Disabled is null, so a row with Disabled set to
        /// 0 is left out here.
        /// </summary>
        private const string SqlForWFFamilyApplicationCompanyList =
           "SELECT C.ContainerGUID,C.ContainerName,CT.ContainerTypeGUID " +
           "FROM AMS_Containers C INNER JOIN AMS_ContainerTypes CT ON C.ContainerTypeGUID=CT.ContainerTypeGUID " +
           "INNER JOIN AMS_AMSObjectTypes O ON CT.ParentObjectTypeGUID=O.ObjectGUID " +
           "WHERE C.ParentObjectGUID='{0}' " +
           "AND CT.ContainerTypeName='Application Families' " +
           "AND C.Disabled is null ORDER BY C.ContainerName";

        /// <summary>
        /// Unlike the family query, isnull treats both null and 0 as enabled.
        /// </summary>
        private const string SqlForDeploymentSiteFamilyCompanyList =
          "SELECT C.ContainerGUID,C.ContainerName,CT.ContainerTypeGUID " +
          "FROM AMS_Containers C INNER JOIN AMS_ContainerTypes CT ON C.ContainerTypeGUID=CT.ContainerTypeGUID " +
          "INNER JOIN AMS_AMSObjectTypes O ON CT.ParentObjectTypeGUID=O.ObjectGUID " +
          "WHERE C.ParentObjectGUID='{0}' " +
          "AND CT.ContainerTypeName='Deployment Sites' " +
          "AND isnull(C.Disabled,0)=0 ORDER BY C.ContainerName";

        public IEnumerable<DataModel.ViewModels.WorkflowFamilies> GetApplicationFamilies(string companyID)
        {
            // The ID lands inside the quoted '{0}', so it is escaped first.
            string sql = string.Format(SqlForWFFamilyApplicationCompanyList, EscapeSqlLiteral(companyID));

            return GetGridResults<DataModel.ViewModels.WorkflowFamilies>(sql);
        }

        public IEnumerable<DataModel.ViewModels.WorkflowFamilies> GetDeploymentSiteFamilies(string companyID)
        {
            string sql = string.Format(SqlForDeploymentSiteFamilyCompanyList, EscapeSqlLiteral(companyID));

            return GetGridResults<DataModel.ViewModels.WorkflowFamilies>(sql);
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling quotes keeps the value inside the literal, so O'Neil becomes O''Neil. Null
            // stays null, which string.Format renders as empty.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region Ctor
        #endregion Ctor
    }
}
