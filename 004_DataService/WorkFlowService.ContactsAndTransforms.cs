/*
 * Looks up the last workflow step of a phase, searches and stores workflow contacts in
 * AMS_ContactData, and lists uploaded integration packages and their transform files for an
 * application. Each method builds SQL text with string.Format, passing string values through
 * SqlText, and runs it either through dbProvider for scalars and writes or through GetGridResults
 * for row lists mapped to view models. Packages offered for publishing are narrowed in memory
 * against the caller's connection list. The class also keeps query templates with numbered
 * placeholders for related applications and a workflow navigation tree.
 */
using AdminStudio.Data;
using AdminStudio.Trace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using WFM.Data;
using WFM.Data.ViewModels;
using static WFM.DataService.PersistenceHelper.GridQueryHelper;
using WFM.DataService.PersistenceHelper;
using System.Data;
using System.Web.Mvc;
using System.Data.SqlClient;
using System.Collections;

namespace WFM.DataService
{
    public partial class WorkFlowService : LogicServiceBase<IWorkFlowService>, IWorkFlowService
    {
        public string GetLastStepforPhase(string phaseId, string appid)
        {
            // Within phase {0} and application {1}, each step gets its highest SortOrder, derived
            // table a takes the largest of these, and joining back on that value picks the step
            // that ends the phase; if several steps share it ExecuteScalar takes the first row,
            // and a null scalar becomes an empty string.
            string sql = string.Format("select b.WFMinorItemID from " +
                                            " (select Max(sortOrder) sortOrder from " +
                                            " (" +
                                            "  select wmn.WFMinorItemID,max(wmn.SortOrder) SortOrder from AMS_ApplicationItem ai inner join " +
                                            "  AMS_WFMinorItemTpl wmn on wmn.WFMinorItemID = ai.ItemID and wmn.WFMajorItemID = '{0}' and ai.ApplicationID = '{1}'  " +
                                            " group by wmn.WFMinorItemID" +
                                            " ) a" +
                                            " ) a " +
                                            " inner join" +
                                            "(select wmn.WFMinorItemID, max(wmn.SortOrder) SortOrder from AMS_ApplicationItem ai inner join " +
                                            "  AMS_WFMinorItemTpl wmn on wmn.WFMinorItemID = ai.ItemID and wmn.WFMajorItemID = '{0}' and ai.ApplicationID = '{1}' " +
                                            " group by wmn.WFMinorItemID) b on a.SortOrder = b.SortOrder  ", SqlText(phaseId), SqlText(appid));
            return Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, sql));
        }



        public List<WFContact> SearchWFContacts(string CompanyId, string searchText)
        {
            // The company set starts with the given company and adds its consumer companies when
            // it is a service company, otherwise its service companies. Contacts of that set whose
            // Name starts with searchText are grouped so identical details appear once with their
            // highest ID, and only the first five by Name come back; for example "Jo" can return
            // John and Joan from both sides of the service relation.
            string sql = string.Format(@"
						DECLARE @InputCompanyID UNIQUEIDENTIFIER = '{0}' 
						DECLARE @CompanyIDs TABLE
						( 
							CompanyID UNIQUEIDENTIFIER 
						) 

						INSERT INTO @CompanyIDs(CompanyID) VALUES(@InputCompanyID) 

						IF EXISTS (SELECT 1 FROM AMS_Company WHERE  CompanyID = @InputCompanyID and IsServiceCompany = 1) -- Servicer company 
							INSERT INTO @CompanyIDs  -- Insert consumer comany 
								SELECT CompanyID  FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID = @InputCompanyID 
						ELSE  -- Consumer company 
							INSERT INTO @CompanyIDs   --Insert servicer comany 
							SELECT ServiceCompanyID AS CompanyID FROM AMS_ServiceCompanyJoin WHERE  CompanyID = @InputCompanyID 

						SELECT TOP 5 (Max(ID)) Id, Name,Email,Phone,Mobile,Username 
						FROM AMS_ContactData c, @CompanyIDs IDs 
						WHERE c.CompanyID = IDs.CompanyID 
							AND Name like '{1}%' 
						GROUP BY Name,Email,Phone,Mobile,Username 
						ORDER BY Name", SqlText(CompanyId), SqlText(searchText));
            return GetGridResults<WFContact>(sql).ToList();
        }

        public List<WFContact> GetWFContact(int id)
        {
            // id is an int formatted into a quoted literal, and the list is empty when no row has
            // that ID.
            string sql = string.Format(@"SELECT * 
						FROM AMS_ContactData c
						WHERE c.ID = '{0}'", id);
            return GetGridResults<WFContact>(sql).ToList();

        }

        public int AddWFContact(WFContact wfContact)
        {
            int returnValue = 0;
            // A blank name returns 0 without touching the database; 0 is also the result when the
            // scalar comes back null.
            if (string.IsNullOrWhiteSpace(wfContact.Name))
            {
                return returnValue;
            }
            // The batch returns the ID of a row matching all six values when one exists; an
            // unmatched lookup leaves @Id NULL, so @Id>0 is not true and a new row is inserted and
            // read back through SCOPE_IDENTITY. The INSERT has no column list, so the table's
            // column order must match arguments {6} to {13}: Name, Email, Phone, Mobile, Username,
            // ApplicationId, CompanyId, ApplicationItemId.
            string sql =
                string.Format(@"DECLARE @Id INT
					SELECT @Id  =  ID 
					FROM AMS_ContactData 
					WHERE 
						Name = '{0}' AND  
						Email =  '{1}' AND  
						Phone =  '{2}' AND  
						Mobile =  '{3}' AND  
						Username =  '{4}' AND
						CompanyID = '{5}' 
					IF @Id>0 
						SELECT @Id
					ELSE 
						BEGIN
							INSERT INTO AMS_ContactData 
							VALUES ('{6}','{7}','{8}','{9}','{10}', 
									'{11}','{12}','{13}')
							SELECT ID FROM AMS_ContactData WHERE ID = SCOPE_IDENTITY()
						END ",
                            SqlText(wfContact.Name),
                            SqlText(wfContact.Email),
                            SqlText(wfContact.Phone),
                            SqlText(wfContact.Mobile),
                            SqlText(wfContact.Username),
                            SqlText(wfContact.CompanyId),
                            SqlText(wfContact.Name),
                            SqlText(wfContact.Email),
                            SqlText(wfContact.Phone),
                            SqlText(wfContact.Mobile),
                            SqlText(wfContact.Username),
                            SqlText(wfContact.ApplicationId),
                            SqlText(wfContact.CompanyId),
                            SqlText(wfContact.ApplicationItemId)
                                  );
            object objVal = dbProvider.ExecuteScalar(CommandType.Text, sql);
            if (objVal != null)
            {
                returnValue = Convert.ToInt32(objVal);
            }
            return returnValue;
        }

        public void UpdateWFContact(WFContact wfContact)
        {
            // Only the five contact fields change; the row is chosen by the integer Id, and no
            // result or row count is returned.
            string sql = string.Format(@"UPDATE AMS_ContactData 
					SET Name = '{0}',Email='{1}',Phone='{2}',Mobile='{3}',
								Username='{4}' 
					WHERE ID ={5}", SqlText(wfContact.Name), SqlText(wfContact.Email), SqlText(wfContact.Phone),
                                SqlText(wfContact.Mobile), SqlText(wfContact.Username), wfContact.Id);
            dbProvider.ExecuteNonQuery(CommandType.Text, sql);
        }
        public IEnumerable<ASUploadPackage> GetUploadedPackages(string appid)
        {
            if (string.IsNullOrEmpty(appid))
            {
                appid = Guid.Empty.ToString();
            }
            string sql = string.Format(@"select * from AMS_ASIntegrationReferencePath where ApplicationID ='{0}'", SqlText(appid));
            return this.GetGridResults<ASUploadPackage>(sql);
        }

        public bool SaveTransformFile(string asrefId, string appid, string itemid, string mstpath)
        {
            WebTrace.Instance.LogInfo("Save Transform files");
            string sql = string.Format(@"INSERT INTO AMS_AsIntegrationTransformFiles (AsTransformId,ASIntRefId,ApplicationID,ApplicationItemID,UploadPath) VALUES( NEWID(),'{0}','{1}','{2}','{3}')", SqlText(asrefId), SqlText(appid), SqlText(itemid), SqlText(mstpath));
            // A positive affected-row count becomes 1 and then true; the new row's key is
            // generated by NEWID in SQL.
            int returnCode = (dbProvider.ExecuteNonQuery(CommandType.Text, sql) > 0) ? 1 : 0;
            WebTrace.Instance.LogInfo("Save Transform status ");
            if (returnCode > 0) 
                return true;
            else
                return false;
        }

        public IEnumerable<TransformFile> GetTransformFilesforAppid(string appid)
        {
            // Lists every transform file saved for the application, matched on ApplicationId.
            string sql = string.Format(@"SELECT * FROM AMS_AsIntegrationTransformFiles WHERE ApplicationId ='{0}'", SqlText(appid));
            return this.GetGridResults<TransformFile>(sql);
        }

        public IEnumerable<TransformFile> GetTransformFilesforPackage(string asRefId)
        {
            // Same lookup keyed by the package reference ASIntRefId, which SaveTransformFile
            // stores from asrefId.
            string sql = string.Format(@"SELECT * FROM AMS_AsIntegrationTransformFiles WHERE ASIntRefId ='{0}'", SqlText(asRefId));
            return this.GetGridResults<TransformFile>(sql);
        }


        public IEnumerable<ASUploadPackage> GetPackagesToPublish(string applicationId, string applicationItemid, IEnumerable<SelectListItem> connections)
        {
            List<ASUploadPackage> packs = null;
            IEnumerable<ASUploadPackage> PackagesToPublish = null;

            // The first query keeps packages whose Distributeconid is the given application item
            // and names the target from that item's datatext.
            string sql = string.Format(@" SELECT apt.*,ai.datatext PublishTo FROM AMS_ASIntegrationReferencePath apt  inner join ams_applicationItem ai on ai.applicationId = apt.applicationid and apt.Distributeconid = ai.ApplicationItemid  where apt.ApplicationID =  '{0}' and apt.Distributeconid = '{1}'", SqlText(applicationId), SqlText(applicationItemid));

            PackagesToPublish = GetGridResults<ASUploadPackage>(sql);
            // Only when none match does the fallback list all packages of the application joined
            // to AMS_PackagePublish, naming the target from DistributioName; both paths go through
            // GetPackGeListForstep, so a list, possibly empty, is returned.
            if (PackagesToPublish.Any())  packs  = GetPackGeListForstep(PackagesToPublish, connections);
            else
            {
                string sql1 = string.Format("SELECT apt.*,ai.DistributioName PublishTo FROM AMS_ASIntegrationReferencePath apt  INNER JOIN AMS_PackagePublish ai on ai.applicationId = apt.applicationid and apt.Distributeconid = ai.PublishId  WHERE apt.ApplicationID = '{0}'", SqlText(applicationId));


                PackagesToPublish = GetGridResults<ASUploadPackage>(sql1);
                packs = GetPackGeListForstep(PackagesToPublish, connections);

            }
            return packs;
        }

        /// <summary>
        /// Packages without a Distributeconid are kept; the rest are kept only when PublishTo is
        /// non-empty and equals, case-sensitively, the Value of some connection. With connection
        /// values Prod and Test, a package publishing to Prod stays and one publishing to Dev is
        /// dropped. Each connection Value must be non-null, since Equals is called on it.
        /// </summary>
        private List<ASUploadPackage> GetPackGeListForstep(IEnumerable<ASUploadPackage> PackagesToPublish, IEnumerable<SelectListItem> connections )
        {
            List<ASUploadPackage> packs = new List<ASUploadPackage>();
            foreach (ASUploadPackage p in PackagesToPublish)
            {
                string connname = string.Empty;
                connname = p.PublishTo;
                if (!string.IsNullOrEmpty(p.Distributeconid))
                {
                    if (connname != null && !string.IsNullOrEmpty(connname.ToString()) && connections.Where(m => m.Value.Equals(connname)).Any())
                    {
                        p.PublishTo = connname.ToString();
                        packs.Add(p);
                    }
                }
                else packs.Add(p);
            }
            return packs;
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside one SQL string literal; a null value
        /// becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// {0} is an application and {1} a person: it lists applications of companies served by the
        /// person's service company, leaving out {0} itself and any application already related to
        /// {0} in either direction; ProjectStatus is Active when Disabled is zero or less.
        /// </summary>
        private string sqlGetRelatedWFListbyPerson = "Select A.ApplicationID, A.CompanyAppSeqNo,A.ApplicationLName, C.CompanyName, AW.WFMajorItemName as WorkFlowPhase,A.StatusSummary, AAS.Status_Text as ApplicationStatus,P.ContractName,CASE WHEN P.Disabled <=0 THEN 'Active' ELSE 'InActive' END  as ProjectStatus" +
       " From AMS_Application A, AMS_Company C,AMS_ServiceCompanyJoin S,AMS_Contracts P, AMS_Person PE, AMS_WFMajorItemTpl AW,AMS_ApplicationStatus AAS" +
           " Where A.ContractID=P.ContractID and A.CompanyID=C.CompanyID and C.CompanyID=S.CompanyID and PE.CompanyID=S.ServiceCompanyID and AW.WFMajorItemId=A.CurrentWFMajorItemID and A.AppStatusID=AAS.StatusID" +
                "\tand PE.PersonID ='{1}' and ApplicationID not in (select Distinct  Related_ApplicationID as RelAppID from AMS_RelatedApplications where ApplicationID = '{0}' UNION" +
                " select Distinct  ApplicationID as RelAppID  from AMS_RelatedApplications  where Related_ApplicationID = '{0}' Union Select ApplicationID from AMS_Application where ApplicationID= '{0}') ";


        /// <summary>
        /// Lists the applications related to {0} in either direction of AMS_RelatedApplications,
        /// with their status text, contract, company and current workflow phase.
        /// </summary>
        private string sqlGetRelatedWFList = "SELECT AMS_Application.ApplicationID, AMS_Application.ApplicationLName, AMS_Application.CompanyAppSeqNo, AMS_ApplicationStatus.Status_Text AS ApplicationStatus, AMS_Contracts.ContractID ,AMS_Contracts.ContractName, CASE WHEN AMS_Contracts.Disabled <=0 THEN 'Active' ELSE 'InActive' END  as ProjectStatus, AMS_Company.CompanyName, " +
                "AMS_WFMajorItemTpl.WFMajorItemName as WorkFlowPhase FROM AMS_Application " +
                "INNER JOIN AMS_ApplicationStatus ON AMS_Application.AppStatusID =   AMS_ApplicationStatus.StatusID INNER JOIN AMS_Company ON AMS_Application.CompanyID =  AMS_Company.CompanyID INNER JOIN AMS_Contracts ON AMS_Application.ContractID =  AMS_Contracts.ContractID AND AMS_Company.CompanyID = AMS_Contracts.CompanyID " +
                "INNER JOIN AMS_WFMajorItemTpl ON AMS_Application.CurrentWFMajorItemID = AMS_WFMajorItemTpl.WFMajorItemID where ApplicationID in (select Distinct  Related_ApplicationID as RelAppID from AMS_RelatedApplications where " +
                "ApplicationID = '{0}' UNION  select Distinct  ApplicationID as RelAppID  from AMS_RelatedApplications where Related_ApplicationID = '{0}') ";

        /// <summary>
        /// Left-joins query {1} onto query {0} by ApplicationID = AppID, so every row of {0} stays
        /// and the columns of {1} are null where nothing matches.
        /// </summary>
        private string sqlMerge = "select * from ({0}) tbl1 left outer join ({1}) tbl2 on tbl1.ApplicationID=tbl2.AppID ";

        private enum AppInfo
        {
            DestAppID,
            DestAppName,
            SrcAppID,
            SrcAppName,
            DestAppShortName,
            SrcAppShortName,
            AppType

        }

        /// <summary>
        /// Builds a three-level tree in a table variable: application {0} as root R, the phases of
        /// its template with WFMajorItemType up to 1000 as P, and each phase's minor-item steps as
        /// S. Phase and step ids come from left joins to AMS_ApplicationItem, so a template item
        /// with no application item gets a null ItemId. Steps join on majorid, which only phase
        /// rows carry, and the final sort puts the root, whose PhaseSortOrder is null, first.
        /// </summary>
        private string strSqlWorkflowNavTree = "DECLARE  @TempTree TABLE" +
         " (ItemId uniqueidentifier,ItemName NVARCHAR(500), ItemParent uniqueidentifier,PhaseSortOrder INT,StepSortOrder INT,NodeType NVARCHAR(10),templateId uniqueidentifier,majorid uniqueidentifier)" +
         " INSERT INTO @TempTree SELECT tmpl.ApplicationID AS ItemId,tmpl.ApplicationLName AS Name, null AS ParentId,null AS PhaseSortOrder,0 AS StepSortOrder,'R' AS NodeType, tmpl.TemplateID, null FROM ams_application AS tmpl WHERE tmpl.ApplicationID ='{0}'" +
         " INSERT into @TempTree SELECT ai.ApplicationItemID AS ItemId,mjrtmp.WFMajorItemName  AS Name, tmpl.ItemId AS ParentId, mjrtmp.SortOrder,0,'P',null, mjrtmp.WFMajorItemID AS majorid from AMS_WFMajorItemTpl AS mjrtmp INNER JOIN @TempTree AS tmpl ON mjrtmp.TemplateID = tmpl.templateId and mjrtmp.WFMajorItemType<=1000 left outer join AMS_ApplicationItem ai on ai.ItemID=mjrtmp.WFMajorItemID and ai.ApplicationID='{0}'" +
         " INSERT into @TempTree SELECT ai.ApplicationItemID AS ItemId,mnirtmp.WFMinorItemDesc AS Name, ai.ParentID  AS ParentId, tmpl.PhaseSortOrder ,mnirtmp.SortOrder,'S',null,null FROM  AMS_WFMinorItemTpl AS mnirtmp INNER JOIN  @TempTree AS tmpl ON mnirtmp.WFMajorItemID = tmpl.majorid left outer join AMS_ApplicationItem ai on ai.ItemID=mnirtmp.WFMinorItemID and ai.ApplicationID='{0}'" +
         " SELECT * FROM @TempTree ORDER BY PhaseSortOrder,StepSortOrder";
    }



}
