/*
 * Builds the T-SQL text for an issue grid and passes it, with the optional search text, to
 * GridQueryHelper.GetGridResults. GetAllIssues picks one of two query templates. It fills their
 * numbered placeholders with the issue type, a company or person filter from GenerateSqlString, an
 * application ID pattern and an active-status filter. Caller strings are quoted through EscapeSql.
 */
using AMSBusinessLayer;
using WFM.Data.ViewModels;
using System.Collections.Generic;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using static WFM.Data.WFMEnums;
using System.Web;
using System;
using System.Linq;

namespace DataService.PersistenceHelper
{
    public static class IssuesHelper
    {

        #region revised approach to get all issues
        /// <summary>
        /// Revised approach for getting the issues for grid results
        /// </summary>
        public static IEnumerable<IssuesList> GetAllIssues(DBProvider dbProvider, int issueType, bool isShowData, string companyId, string personId, string searchText=null, string applicationId=null)
        {
          
            string strSqlPostfix = GenerateSqlString(dbProvider, isShowData, companyId, personId, issueType);
            // Applies only when no application ID is given, limiting the all-issues query to
            // applications with an active status; the per-application template has no {3} slot and
            // ignores it.
            string approvedRejected = " AND (AST.IsActive = 1)";     //Add only for app. from Home-page
            string sqlQueryString = "";
            
            if (!string.IsNullOrEmpty(applicationId))
            {
                sqlQueryString = sqlGetIssuesByApp;
            }
            else
            {
                sqlQueryString = strQryAllIssues;
            }


            // With no application ID the LIKE pattern is "%", which matches every ID; otherwise
            // the given ID becomes the pattern.
            string strQry = string.Format(sqlQueryString, issueType,
                                          strSqlPostfix, string.IsNullOrEmpty(applicationId) ? "%" : EscapeSql(applicationId), string.IsNullOrEmpty(applicationId)? approvedRejected:" ");
            return WFM.DataService.PersistenceHelper.GridQueryHelper.GetGridResults<IssuesList>(dbProvider, strQry,searchText);
        }

        #endregion

        #region private helpers
        /// <summary>
        /// When isShowAllData is true, the filter is by company. A service company sees every
        /// company listed against it in AMS_ServiceCompanyJoin, and any other company sees only its
        /// own rows. Otherwise the filter is by person: issue type 4 filters on who closed the
        /// issue, every other type on who created it. The Company is loaded in both cases.
        /// </summary>
        private static string GenerateSqlString(DBProvider dbProvider, bool isShowAllData, string companyId, string personId, int issueType)
        {
            string strCompany = "";
            bool isServiceCompany = false;

            isServiceCompany = new Company(dbProvider, companyId).IsServiceCompany;

            if (isShowAllData)
            {
                if (isServiceCompany)
                {
                    strCompany = " and A.CompanyID in (Select CompanyId from AMS_ServiceCompanyJoin where ServiceCompanyID='" + EscapeSql(companyId) + "') ";
                }
                else
                {
                    strCompany = " and A.CompanyID='" + EscapeSql(companyId) + "' ";
                }
            }
            else
            {
                if (issueType == 4)
                    strCompany = " and I.closedby='" + EscapeSql(personId) + "'";
                else
                    strCompany = " and I.createdby='" + EscapeSql(personId) + "' ";
            }
            return strCompany;
        }

        /// <summary>
        /// Doubles each single quote, so O'Neil is written as O''Neil inside a quoted literal; null
        /// stays null, which string.Format writes as empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private const string strQryAllIssues =
"DECLARE @IssueType int; SET @IssueType ={0}; " +
"Declare @EmptyGuid uniqueidentifier;  " +
"Set @EmptyGuid = '00000000-0000-0000-0000-000000000000'; " +
"SELECT P.UserName, A.ApplicationLName, I.IssueType, I.CreateDate, I.CreatedBy, I.IssueText, I.IssueAbstract, I.IssueID," +
"case when I.OriginalIssueID =@EmptyGuid  then null else I.OriginalIssueID  end as OriginalIssueID, I.ApplicationID, I.Status, A.ApplicationType, u.ServerFilePath as FilePath," +
"I.DueDate,I.PersonID,P1.UserName Owner " +
" FROM AMS_Issues I INNER JOIN AMS_Application A ON I.ApplicationID = A.ApplicationID " +
" INNER JOIN AMS_Person P ON I.CreatedBy = P.PersonID " +
" INNER JOIN AMS_PERSON P1 ON I.PersonID = P1.PersonID " +
" INNER JOIN AMS_ApplicationStatus AST ON A.AppStatusID = AST.StatusID " +
" LEFT OUTER JOIN AMS_UploadedFiles u ON I.UploadedFileID = u.FileID " +
" WHERE (A.ApplicationType = 1 OR A.ApplicationType = 2) {3} AND ((@IssueType = 0 AND i.Status <>3) " +
" OR (@IssueType = 1 AND i.Status =0) OR (@IssueType = 2 AND (I.IssueType=8 and I.Status=0)) OR (@IssueType = 3 AND (i.IssueType=7)) " +
" OR (@IssueType = 5 AND (i.Status=3)) " + " OR (@IssueType = 4 AND (i.IssueType=3))) {1} and I.ApplicationID like '{2}'";

        private const string sqlGetIssuesByApp = "DECLARE @IssueType int; SET @IssueType ={0}; " +
"Declare @EmptyGuid uniqueidentifier;  " +
"Set @EmptyGuid = '00000000-0000-0000-0000-000000000000'; " +
"SELECT P.UserName, A.ApplicationLName, I.IssueType, I.CreateDate, I.CreatedBy, I.IssueText, I.IssueAbstract, I.IssueID," +
"case when I.OriginalIssueID =@EmptyGuid  then null else I.OriginalIssueID  end as OriginalIssueID, I.ApplicationID, I.Status, A.ApplicationType, u.ServerFilePath as FilePath," +
"I.DueDate,I.PersonID,P1.UserName Owner " +
" FROM AMS_Issues I INNER JOIN AMS_Application A ON I.ApplicationID = A.ApplicationID " +
" INNER JOIN AMS_Person P ON I.CreatedBy = P.PersonID " +
" INNER JOIN AMS_PERSON P1 ON I.PersonID = P1.PersonID " +
" INNER JOIN AMS_ApplicationStatus AST ON A.AppStatusID = AST.StatusID " +
" LEFT OUTER JOIN AMS_UploadedFiles u ON I.UploadedFileID = u.FileID " +
" WHERE (A.ApplicationType = 1 OR A.ApplicationType = 2)  {1} and I.ApplicationID like '{2}'";
        #endregion
    }
}
