/*
 * Reads and writes deployment sites, which are rows of AMS_Containers whose container type is
 * named 'Deployment Sites', for the companies linked to a person's service company. Reads build
 * SQL by formatting string templates with quote-escaped values, while the insert and update pass
 * their values as SqlParameters. SaveDeploymentSite chooses by site id: an empty Guid adds a site
 * and any other id updates one. Both paths reject a blank name or a name already used within the
 * same container type. When a save is refused for a duplicate name, the company dropdown is loaded
 * onto the passed model again before false is returned.
 */
using AdminStudio.Data.RelationalObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web.Mvc;
using System.Web.UI;
using WFM.Data.ViewModels;
using WFM.Data;


namespace WFM.DataService
{
    public class DeploymentSiteService : LogicServiceBase<IDeploymentSiteService>, IDeploymentSiteService
    {
        /// <summary>
        /// The Format call puts "{0}" back into the first slot and fixes the type name to
        /// 'Deployment Sites', so the stored template still holds one {0} for the person id; rows
        /// whose Disabled or Deployed is 2 are left out, and a 0 reads as 'Active' and 'No'.
        /// </summary>
        private string strQuerySiteList = string.Format("SELECT C.ContainerGuid, C.ContainerName, CO.CompanyName, case C.Disabled when 0 then 'Active' else 'Inactive' end as Disabled, case C.Deployed when 0 then 'No' else 'Yes' end as Deployed FROM AMS_Containers C, AMS_ContainerTypes CT, AMS_Company CO, AMS_ServiceCompanyJoin S WHERE C.ParentObjectGuid=CO.CompanyID AND CO.CompanyID =S.CompanyID AND S.ServiceCompanyID=(SELECT CompanyID From AMS_Person Where PersonID='{0}') and CT.ContainerTypeName='{1}' AND CT.ContainerTypeGuid=C.ContainerTypeGuid and C.Disabled <> 2 and C.Deployed <> 2 ", "{0}", "Deployment Sites");
        /// <summary>
        /// Lists the companies joined through AMS_ServiceCompanyJoin to the given person's company,
        /// and only when that company is flagged as a service company.
        /// </summary>
        private string strSQLCompaniesList = "select c2.companyname, c2.companyid from AMS_company c1, AMS_company c2,  AMS_servicecompanyjoin scj, AMS_Person p where c1.isservicecompany=1 and c1.companyid=scj.servicecompanyid and scj.companyid=c2.companyid and p.CompanyID=c1.CompanyID and p.PersonID='{0}' ";
        /// <summary>
        /// Deployed is inverted on the way out: a stored 0 comes back as 1 and any other value as
        /// 0; the save methods likewise write Deployed as true when ReadyToDeploy is 0.
        /// </summary>
        private string strDeploymentSite = "select ACT.ContainerGUID, ACT.ContainerName, CAST(ACT.Disabled AS INT) AS Disabled,  CAST(case when ACT.Deployed = 0 then 1 else 0 end AS INT) as Deployed, AC.CompanyName from AMS_Containers ACT inner join AMS_Company AC on ACT.parentobjectguid=AC.CompanyID and ACT.containerguid='{0}'";
        /// <summary>
        /// Each company has its own 'Deployment Sites' type row, so the type GUID is looked up per
        /// company.
        /// </summary>
        private string strSQLContainerType = "SELECT CT.ContainerTypeGUID FROM AMS_ContainerTypes CT  WHERE CT.ContainerTypeName='Deployment Sites' AND CT.CompanyID = '{0}'";
        private string strSqlCheckNameOnUpdate = "SELECT ContainerTypeGUID FROM AMS_Containers WHERE ContainerGUID = '{0}'";
        private string strSQLUpdateContainer = "Update ams_containers Set Disabled = @Disabled ,Deployed = @Deployed,ContainerName = @ContainerName WHERE ContainerGUID=@ContainerGUID";
        private string sSQLInsertContainer = "INSERT INTO AMS_Containers(ContainerTypeGUID,ParentObjectGUID,ContainerName,Disabled,Deployed) VALUES(@ContainerTypeGUID, @ParentObjectGUID, @ContainerName,@Disabled,@Deployed)";
        /// <summary>
        /// Counts only enabled rows of the same type with that name and skips the site itself, so
        /// saving a site under its current name passes.
        /// </summary>
        private string sqlCheckNameoOnUpdate = "SELECT count(*) FROM AMS_Containers WHERE ContainerTypeGUID = '{0}' AND Disabled=0 and ContainerName ='{1}' and ContainerGUID!='{2}'";
        /// <summary>
        /// Unlike the update check, this counts every row of the type with that name, disabled ones
        /// included.
        /// </summary>
        private string sqlCheckNameoOnAdd = "SELECT Count(*) FROM AMS_Containers WHERE ContainerTypeGUID = '{0}' AND ContainerName ='{1}'";

        public IEnumerable<DeploymentSiteList> GetDeploymentSiteList(string personId)
        {
            // The escaped person id fills the single placeholder left in the template.
            var querySiteList = string.Format(strQuerySiteList, EscapeSql(personId));

            var deploymentList = GetGridResults<DeploymentSiteList>(querySiteList);
            return deploymentList;


        }

        //method to get data for deployment site edit
        public DeploymentSiteEditModel DeploymentSiteForEdit(string deploymentSiteId, string personId)
        {
            var deploymentSiteQuery = string.Format(strDeploymentSite, EscapeSql(deploymentSiteId));
            DeploymentSiteEditModel deploymentSiteEditModel = new DeploymentSiteEditModel();
            // With no id, the model stays empty apart from the company list, which is the shape
            // used for adding a site.
            if (!string.IsNullOrEmpty(deploymentSiteId))
            {
                deploymentSiteEditModel = RelationFactory.GetObjectResults<DeploymentSiteEditModel>(this.dbProvider, typeof(DeploymentSiteEditModel), deploymentSiteQuery);
            }

            deploymentSiteEditModel.CompaniesList = GetCompaniesByPersonId(personId);

            return deploymentSiteEditModel;
        }

        //method to get list of companies to fill dropdown in deployment site
        public IList<SelectListItem> GetCompaniesByPersonId(string personId)
        {
            // Calling ToString on personId means a null personId throws here rather than reaching
            // the query.
            var companiesListQuery = string.Format(strSQLCompaniesList, EscapeSql(personId.ToString()));

            return dbProvider.ExecuteDataset(CommandType.Text, companiesListQuery).Tables[0].AsEnumerable()
                                                    .Select(item => new SelectListItem()
                                                    {
                                                        Text = item["CompanyName"].ToString(),
                                                        Value = item["CompanyId"].ToString()
                                                    }).ToList();
        }

        //method to Add/Update deployment site
        public bool SaveDeploymentSite(DeploymentSiteEditModel deploymentSiteEditModel, string personId)
        {
            // An empty Guid marks a site that has not been stored yet.
            if (deploymentSiteEditModel.DeploymentSiteId == Guid.Empty)
            {
                return AddDeploymentSite(deploymentSiteEditModel, personId);
            }
            else
            {
                return UpdateDeploymentSite(deploymentSiteEditModel, personId);
            }
        }

        //method to Update deployment site
        private bool UpdateDeploymentSite(DeploymentSiteEditModel deploymentSiteEditModel, string personId)
        {
            if (string.IsNullOrEmpty(deploymentSiteEditModel.DeploymentSiteName))
            {
                return false;
            }
            // The type GUID is read from the stored row, so the duplicate check uses the site's
            // current type and not the company chosen in the model.
            var containerTypeQuery = string.Format(strSqlCheckNameOnUpdate, deploymentSiteEditModel.DeploymentSiteId.ToString());
            object deploySiteTypeGuid = dbProvider.ExecuteScalar(CommandType.Text, containerTypeQuery);
            // Falls back to the provider's zero GUID when the scalar comes back as DBNull.
            string deploymentsiteTypeGuid = Convert.ToString(dbProvider.GetZeroGuid());
            if (!Convert.IsDBNull(deploySiteTypeGuid))
            {
                deploymentsiteTypeGuid = Convert.ToString(deploySiteTypeGuid);
            }
            if (!CheckDuplicateNameOnUpdate(deploymentSiteEditModel.DeploymentSiteName, deploymentsiteTypeGuid, deploymentSiteEditModel.DeploymentSiteId.ToString()))
            {
                SqlParameter[] sqlparam = new SqlParameter[]
                {
                   new SqlParameter("@Disabled",deploymentSiteEditModel.Status==0?false:true),
                   new SqlParameter("@Deployed",deploymentSiteEditModel.ReadyToDeploy==0?true:false),
                   new SqlParameter("@ContainerName",deploymentSiteEditModel.DeploymentSiteName),
                   new SqlParameter("@ContainerGUID",deploymentSiteEditModel.DeploymentSiteId)

                };
                // Only the name, Disabled and Deployed are written; the parent company stays as
                // stored even if the model's Companies differs.
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQLUpdateContainer, sqlparam);
                return true;
            }
            // Reached only for a duplicate name; the dropdown is refilled so the returned model
            // carries it again.
            deploymentSiteEditModel.CompaniesList = GetCompaniesByPersonId(personId);
            return false;
        }

        //method to get container type guid
        private string GetContainerTypeGUID(string companyId)
        {
            var containerTypeQuery = string.Format(strSQLContainerType, EscapeSql(companyId));
            return Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, containerTypeQuery));
        }

        //method to Add deployment site
        private bool AddDeploymentSite(DeploymentSiteEditModel deploymentSiteEditModel, string personId)
        {
            // Companies supplies the parent company id; if that company has no 'Deployment Sites'
            // type row, Convert.ToString yields an empty string and the add returns false.
            string containerTypeGUId = GetContainerTypeGUID(deploymentSiteEditModel.Companies.ToString());
            if (string.IsNullOrEmpty(deploymentSiteEditModel.DeploymentSiteName) || string.IsNullOrEmpty(containerTypeGUId))
            {
                return false;
            }
            if (!CheckDuplicateNameOnAdd(deploymentSiteEditModel.DeploymentSiteName.ToString(), containerTypeGUId))
            {
                SqlParameter[] sqlparam = new SqlParameter[]
                {
                  
                    new SqlParameter ("@ContainerTypeGUID",containerTypeGUId),
                    new SqlParameter ("@ParentObjectGUID",deploymentSiteEditModel.Companies),
                    new SqlParameter("@ContainerName",deploymentSiteEditModel.DeploymentSiteName.ToString()),
                    new SqlParameter("@Disabled",deploymentSiteEditModel.Status==0?false:true),
                    new SqlParameter("@Deployed",deploymentSiteEditModel.ReadyToDeploy==0?true:false)
                };
                dbProvider.ExecuteNonQuery(CommandType.Text, sSQLInsertContainer, sqlparam);
                return true;
            }
            deploymentSiteEditModel.CompaniesList = GetCompaniesByPersonId(personId);
            return false;
        }

        //method to check duplicate names for update
        private bool CheckDuplicateNameOnUpdate(string strSiteName, string strContainerTypeGUID, string strSiteID)
        {
            var checkNameQuery = string.Format(sqlCheckNameoOnUpdate, EscapeSql(strContainerTypeGUID), EscapeSql(strSiteName), EscapeSql(strSiteID));
            // COUNT(*) comes back as an int, so the direct cast matches the scalar type.
            int countDuplicate = (int)dbProvider.ExecuteScalar(CommandType.Text, checkNameQuery);
            if (countDuplicate > 0)
            {
                return true;
            }
            return false;
        }

        //method to check duplicate names for adding new
        private bool CheckDuplicateNameOnAdd(string strSiteName, string strContainerTypeGUID)
        {
            var checkNameQuery = string.Format(sqlCheckNameoOnAdd, EscapeSql(strContainerTypeGUID), EscapeSql(strSiteName));
            int countDuplicate = (int)dbProvider.ExecuteScalar(CommandType.Text, checkNameQuery);
            if (countDuplicate > 0)
            {
                return true;
            }
            return false;
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value stays inside its quoted SQL literal, e.g. it's
            // becomes it''s; null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
